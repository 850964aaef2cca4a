using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
	// The info screen: the info button carries the name of the selected object, and a tap on it
	// opens the object's info while the info camera flies to it; closing the screen flies back.
	public partial class InterfaceScript
	{
		DynamicButton infoButton;

		partial void RegisterInfoPanels();

		partial void RegisterInfoPanels()
		{
			panelManager.RegisterPanel<InfoView>("Info/InfoView");
			infoButton = CreateButton("InfoButton", Control.anchor.CENTER, Control.anchor.MIN_SIDE, transform, who => OpenInfo()) as DynamicButton;
			infoButton.SetAlpha(0, true);
		}

		public override void Update()
		{
			base.Update();
			UpdateInfoButton();
		}

		/// <summary>
		/// The button shows while an object is selected, no screen is open and the camera is at the
		/// observer.
		/// </summary>
		void UpdateInfoButton()
		{
			var selected = SkyCore.selection.SelectedObject as IInfoObject;
			bool shown = selected != null && !InfoState.isInfoMode && !InfoState.IsAnimating && !panelManager.IsAnyOpened;
			if (selected != null)
				infoButton.CaptionText = selected.Title;
			infoButton.SetAlpha(shown ? 1 : 0, false);
			infoButton.MouseControl = shown;
			infoButton.WidthLimit = get_size().x - 100;
		}

		/// <summary>
		/// The info screen of the selected object, filled before it opens; the camera flies to the
		/// object meanwhile.
		/// </summary>
		public void OpenInfo()
		{
			var info = panelManager.GetPanel<InfoView>();
			info.Prepare();
			SkyCore.infoCamera.Show(SkyCore.selection.SelectedObject);
			info.Open();
		}
	}
}
