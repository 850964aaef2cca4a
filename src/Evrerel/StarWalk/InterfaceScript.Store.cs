namespace Evrerel.StarWalk
{
	// The store, the limited-time offer and the account that the store's purchases go with.
	public partial class InterfaceScript
	{
		public static void InitAccountManager()
		{
			AccountManager.Init(AppIdentifier.ApplicationIdentifier, "http://www.company.example", "evrerel");
		}

		partial void RegisterStorePanels()
		{
			panelManager.RegisterPanel<SWStoreView>("Store/SWStoreView");
			panelManager.RegisterPanel<LimitedTimeOfferView>("Store/LimitedTimeOfferView");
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
