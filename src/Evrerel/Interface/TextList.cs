using UnityEngine;
using System;

namespace Evrerel.Interface
{
	public class TextList : ListControl
	{
		private SpriteText contentText;
		private SpriteText copyrightText;

		private string contentString;
		private string copyrightLink;
		public Action OnItemClickAction;

		private const float border = 5;
		private bool _shouldUpdateTexts;

		public TextList() : base()
		{
		}

		/// <summary>
		/// Items are the two cached SpriteText objects, reused on every rebuild, so the list must
		/// not destroy them.
		/// </summary>
		public override bool WillItemDestroy (Control ctrl, int section, int index)
		{
			return false;
		}

		public override int ItemCount(int section)
		{
			// The content item is always counted, even when its text is empty (it then takes zero
			// space); the second item is counted only when a link is set.
			return string.IsNullOrEmpty(copyrightLink) ? 1 : 2;
		}

		public override float GetItemSpace (int section, int index)
		{
			if (index == 0 && !string.IsNullOrEmpty(contentString)) {
				return ContentText.DesignSize.y;
			}

			if (index == 1 && !string.IsNullOrEmpty(copyrightLink)) {
				return CopyrightText.DesignSize.y;
			}
			return 0;
		}

		public override Control CreateItem (int section, int index)
		{
			discreteMagnet = false;
			if (index == 0) {
				return ContentText;
			} else if (index == 1) {
				// modify clickable control
				CopyrightText.SetActive (true);
				return CopyrightText;
			}
			return null;
		}

		public SpriteText ContentText {
			get {
				if (contentText == null) {
					const string prefabPath = "Prefabs/Interface/Info/TextItem";
					GameObject prefab = (GameObject)Resources.Load(prefabPath);
					GameObject instance = GameObject.Instantiate(prefab) as GameObject;
					instance.name = "ContentTextItem";
					instance.transform.parent = transform;
					contentText = instance.GetComponent<SpriteText>();
					// The same border on both sides matches the 2 * border that OnLayout subtracts
					// from the width.
					contentText.BorderMax.x = contentText.BorderMin.x = border;
					UIUtils.ChangeStyleRecursively(contentText.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				}
				return contentText;
			}
		}

		public SpriteText CopyrightText {
			get {
				if (copyrightText == null) {
					const string prefabPath = "Prefabs/Interface/Info/TextItemClickable";
					GameObject prefab = (GameObject)Resources.Load(prefabPath);
					GameObject instance = GameObject.Instantiate(prefab) as GameObject;
					instance.name = "CopyrightTextItem";
					instance.transform.parent = transform;
					copyrightText = instance.GetComponent<SpriteText>();
					copyrightText.BorderMax.x = copyrightText.BorderMin.x = border;
					Button b = copyrightText.GetChild<Button>("Button");
					b.OnButtonClick += (who) => Application.OpenURL(copyrightLink);;
					UIUtils.ChangeStyleRecursively(copyrightText.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				}
				return copyrightText;
			}
		}

		public override void OnLayout ()
		{
			// Widths are set on every layout, before any new text is assigned, so the text is
			// measured against the current width.
			ContentText.SetExpectedWidth (size.x - 2 * border);
			CopyrightText.SetExpectedWidth (size.x - 2 * border);

			if (_shouldUpdateTexts) {
				_shouldUpdateTexts = false;
				ContentText.Text = contentString;
				string newLine = string.Empty;
				if (!string.IsNullOrEmpty(contentString)) {
					// The newline separates the second item from the content only when there is
					// content above it.
					newLine = "\n";
				}
				if (showReadMore) {
					CopyrightText.Text = newLine + Localization.Localize("READ_MORE");
				}
				else {
					CopyrightText.Text = newLine + copyrightLink;
				}
				ResetContent();
			}

			// prevSize starts at zero, so the first layout with a nonzero size also rebuilds and
			// scrolls to item 0 of section 0.
			if (prevSize != size) {
				prevSize = size;
				ResetContent();
				ScrollToItem(0, 0, false);
			}
			
			base.OnLayout ();
		}
		
		public string Text
		{
			set {
				contentString = value;
				_shouldUpdateTexts = true;
			}
		}

		public string Copyright
		{
			set {
				copyrightLink = value;
				CopyrightText.SetActive(false);
				_shouldUpdateTexts = true;
			}
		}

		private bool showReadMore = true;
		public bool ShowReadMore
		{
			set {
				showReadMore = value;
				CopyrightText.SetActive(false);
				_shouldUpdateTexts = true;
			}
		}

		public override void OnEnableImplEvrerel()
		{
			// The clipping panel follows the list's enabled state.
			clippingPanel.SetActive(true);
			base.OnEnableImplEvrerel();
		}
		
		public override void OnDisableImplEvrerel()
		{
			clippingPanel.SetActive(false);
			base.OnDisableImplEvrerel();
		}

		private Vector2 prevSize = Vector2.zero;

		#region implemented abstract members of ListControl
		public override void OnItemClick (int section, int index)
		{
			if (OnItemClickAction != null) {
				OnItemClickAction();
			}
		}
		#endregion


	}

}
