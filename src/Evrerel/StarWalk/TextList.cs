using UnityEngine;
using Evrerel.Interface;
using Localization = Evrerel.Localization.Localization;

namespace Evrerel.StarWalk
{
	[RequireComponent(typeof(BoxCollider))]
	public class TextList : ListControl {

		const float border = 5f;
		SpriteText contentText;
		SpriteText copyrightText;
		string contentString;
		string copyrightLink;
		public System.Action OnItemClickAction;
		bool showReadMore = true;

		public TextList()
		{
		}

		/// <summary>
		/// The two text controls are reused across rebuilds, so the list must not destroy them.
		/// </summary>
		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			return false;
		}

		public override int ItemCount(int section)
		{
			return (string.IsNullOrEmpty(copyrightLink))?1:2;
		}

		public override float GetItemSpace(int section, int index)
		{
			if (index == 0 && !string.IsNullOrEmpty(contentString))
			{
				return ContentText.DesignSize.y;
			}
			if (index == 1 && !string.IsNullOrEmpty(copyrightLink))
			{
				return CopyrightText.DesignSize.y;
			}
			return 0;
		}

		public override Control CreateItem(int section, int index)
		{
			discreteMagnet = false;
			if (index == 0)
			{
				return ContentText;
			}
			if (index == 1)
			{
				CopyrightText.SetActive(true);
				return CopyrightText;
			}
			return null;
		}

		public Evrerel.Interface.SpriteText ContentText
		{
			get
			{
				if (contentText == null)
				{
					string itemPath = "Prefabs/Interface/Info/TextItem";
					GameObject textPrefab = Resources.Load (itemPath) as GameObject;
					GameObject text = Object.Instantiate (textPrefab) as GameObject;
					text.name = "ContentTextItem";
					text.transform.parent = this.transform;
					contentText = text.GetComponent<Evrerel.Interface.SpriteText>();
					// Both sides are inset by border, matching the width set in OnLayout: for a
					// list width of 300, the text wraps at 290.
					contentText.BorderMax.x = contentText.BorderMin.x = border;
					text.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				}
				return contentText;
			}
		}

		public Evrerel.Interface.SpriteText CopyrightText
		{
			get
			{
				if (copyrightText == null)
				{
					string itemPath = "Prefabs/Interface/Info/TextItemClickable";
					GameObject textPrefab = Resources.Load (itemPath) as GameObject;
					GameObject text = Object.Instantiate (textPrefab) as GameObject;
					text.name = "CopyrightTextItem";
					text.transform.parent = this.transform;
					copyrightText = text.GetComponent<Evrerel.Interface.SpriteText>();
					copyrightText.BorderMax.x = copyrightText.BorderMin.x = border;
					Evrerel.Interface.Button button = copyrightText.GetChild<Button>("Button");
					button.OnButtonClick += delegate(Evrerel.Interface.Button who) { Application.OpenURL(copyrightLink); };
					text.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				}
				return copyrightText;
			}
		}

		Vector2 prevSize = Vector2.zero;
		bool _shouldUpdateTexts = false;
		public override void OnLayout ()
		{

			ContentText.SetExpectedWidth(size.x - border*2);
			CopyrightText.SetExpectedWidth(size.x - border*2);

			if(_shouldUpdateTexts)
			{
				_shouldUpdateTexts = false;

				(ContentText as SpriteText).Text = contentString;
				string newLine = string.Empty;
				if(!string.IsNullOrEmpty(contentString)) newLine = "\n";
				if(showReadMore)
				{
					(CopyrightText as SpriteText).Text = newLine + Localization.Localize ("READ_MORE");
				}
				else
				{
					(CopyrightText as SpriteText).Text = newLine + copyrightLink;
				}
				ResetContent();
			}
			// A size change rebuilds the rows and scrolls back to the first item.
			if (prevSize != size)
			{
				prevSize = size;
				ResetContent();
				ScrollToItem(0,0,false);
			}
			base.OnLayout ();
		}

		public string Text
		{
			set
			{
				contentString = value;
				_shouldUpdateTexts = true;
			}
		}
		public string Copyright
		{
			set
			{
				copyrightLink = value;
				CopyrightText.SetActive(false);
				_shouldUpdateTexts = true;
			}
		}

		public bool ShowReadMore
		{
			set
			{
				showReadMore = value;
				CopyrightText.SetActive(false);
				_shouldUpdateTexts = true;
			}
		}

		public override void OnEnableImplEvrerel ()
		{
			clippingPanel.SetActive(true);
			base.OnEnableImplEvrerel ();
		}
		
		public override void OnDisableImplEvrerel ()
		{
			clippingPanel.SetActive(false);
			base.OnDisableImplEvrerel ();
		}

		/// <summary>
		/// Fires for either row.
		/// </summary>
		public override void OnItemClick (int section, int index)
		{
			if (OnItemClickAction != null)
			{
				OnItemClickAction();
			}
		}
	}
}
