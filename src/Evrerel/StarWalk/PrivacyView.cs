/*
 * A consent panel that captions its title and two buttons and fills its list from the entry under
 * menuTag in the streaming-assets menu.json. Both buttons route to one handler. Accepting records
 * the choice in States and closes the panel; refusing or pressing back quits the application.
 */
using System;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using System.IO;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class PrivacyView : Panel
    {
		[SerializeField]
		private NavigationBar navigation;

		[SerializeField]
		private PrivacyList listControl;

		[SerializeField]
		private Button agreeButton;

		[SerializeField]
		private Button refuseButton;

		/// <summary>
		/// Serves both as the shown title and as the key looked up in menu.json, so the two must
		/// match.
		/// </summary>
		[SerializeField]
		private string menuTag = "利用規約";



		public override void Awake()
		{
			base.Awake ();

			navigation.ForceInit ();

			var title = navigation.GetChild<SpriteText>("Title", false  );
			title.Text = menuTag;

			var agree =  agreeButton.GetChild<SpriteText>("caption", false);
			agree.Text = "同意する";

			var refuse =  refuseButton.GetChild<SpriteText>("caption", false);
			refuse.Text = "同意しない";

			agreeButton .OnButtonClick = OnButtonClicked;
			refuseButton.OnButtonClick = OnButtonClicked;

			LoadItems ();
		
		
		}

		private void LoadItems()
		{
			string menuJsonPath = Path.Combine(Application.streamingAssetsPath, "menu.json");
			var menu = new JsonMenuDescription(menuJsonPath);
			// Expects menuTag to map to a list whose first element holds an "items" list of
			// objects with "text". A missing key or a wrong shape throws here and is logged,
			// leaving the list uninitialized. The JsonMenuDescription constructor above sits
			// outside this try.
			try
			{
				var menuSelected = (menu.DJson[menuTag] as System.Collections.Generic.List<object>);
				var menuStructure = menuSelected [0] as System.Collections.Generic.Dictionary<string, object>;

				var  items = (menuStructure ["items"] as System.Collections.Generic.List<object>);

				var texts = new System.Collections.Generic.List <string>();

				foreach (var listItem in items)
				{
					var dic = listItem as System.Collections.Generic.Dictionary<string, object>;

					var itemText = dic ["text"] as string;

					texts.Add (itemText);
				}

				listControl.Init (texts.ToArray ());


			}
			catch(Exception e)
			{
				Debug.LogError ("PrivacyView.LoadItems: can't parse items " + e.Message);
				return;
			}


		}

		 void OnButtonClicked(Button who)
		{
			Audio.PlayClick ();

			// Any button other than the agree button counts as refusal.
			if (who == agreeButton)
			{
				States.isPrivacyAccepted = true;
				States.Save ();
				Close ();
			}
			else
			{
				Application.Quit ();
			}

		}

		public override void OnBackButtonPressed()
		{
			Application.Quit ();
		}
	}
    
}
