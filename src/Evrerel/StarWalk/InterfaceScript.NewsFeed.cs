using Evrerel.Interface.Menu;
using Evrerel.Interface.NewsFeed;

namespace Evrerel.StarWalk
{
	// The news feed that the menu's news item opens in place of the menu.
	public partial class InterfaceScript
	{
		partial void RegisterNewsFeedPanels()
		{
			panelManager.RegisterPanel<NewsFeedView>("NewsFeed/NewsFeedView");
		}

		partial void OpenNewsFeed()
		{
			panelManager.Close<NewMenuView>();
			panelManager.Open<NewsFeedView>();
		}
	}
}
