namespace Evrerel.StarWalk
{
	// The astrophoto screen that the menu's "OpenAstrophoto" action opens.
	public partial class InterfaceScript
	{
		partial void RegisterPhotoPanels();
		partial void OpenAstrophoto();

		partial void RegisterPhotoPanels()
		{
			panelManager.RegisterPanel<PhotoView>("Photo/PhotoView");
		}

		partial void OpenAstrophoto()
		{
			panelManager.Open<PhotoView>();
		}
	}
}
