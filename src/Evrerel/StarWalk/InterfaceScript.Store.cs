using Evrerel.Interface;
using Evrerel.Interface.Menu;

namespace Evrerel.StarWalk
{
	// The store, the limited-time offer and the account that the store's purchases go with, and
	// the videos screen that the menu's videos item opens.
	public partial class InterfaceScript
	{
		partial void OpenSWKVideos();

		public static void InitAccountManager()
		{
			AccountManager.Init(AppIdentifier.ApplicationIdentifier, "http://www.company.example", "evrerel");
		}

		partial void RegisterStorePanels()
		{
			panelManager.RegisterPanel<SWStoreView>("Store/SWStoreView");
			panelManager.RegisterPanel<LimitedTimeOfferView>("Store/LimitedTimeOfferView");
			panelManager.RegisterPanel<SWKVideosView>("SWKVideos/SWKVideosView");
		}

		partial void OpenSWKVideos()
		{
			panelManager.Close<NewMenuView>();
			panelManager.Open<SWKVideosView>();
		}

		/// <summary>
		/// The store, at the entry of the in-app that unlocks what was asked for.
		/// </summary>
		public void OpenStore(string inappID)
		{
			panelManager.Open<SWStoreView>();
			panelManager.GetPanel<SWStoreView>().OpenItem(inappID, true);
		}

		public void OpenStoreFromInfo(string inappID)
		{
			OpenStore(inappID);
		}

		/// <summary>
		/// The running limited-time offer (the search's sale item asks for it).
		/// </summary>
		public void OpenOffer(string source)
		{
			panelManager.Open<LimitedTimeOfferView>();
		}
	}
}
