using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	// The search over the sky's objects, opened by the search button. Its provider is made when
	// the panel first loads, with the scene's selection, viewer and spotter it acts on.
	public partial class InterfaceScript
	{
		StarWalkSearchProvider searchProvider;

		partial void RegisterSearchPanels();

		partial void RegisterSearchPanels()
		{
			panelManager.RegisterPanel<SearchView>("Search/SearchView");
			panelManager.OnPanelLoaded += OnSearchLoaded;
			this.GetChild<Button>("SearchButton").OnButtonClick = who => OpenSearch();
		}

		public void OpenSearch()
		{
			panelManager.Open<SearchView>();
		}

		void OnSearchLoaded(Panel panel)
		{
			var searchView = panel as SearchView;
			if (searchView == null)
				return;
			searchProvider = new StarWalkSearchProvider();
			searchProvider.SearchView = searchView;
			searchProvider.SelectionScript = SkyCore.selection;
			searchProvider.SpotterSwitcher = SkyCore.spotterSwitcher;
			searchProvider.SkyViewerScript = SkyCore.skyViewer;
			searchProvider.InterfaceScript = this;
			searchProvider.SatellitesScript = FindObjectOfType<SatellitesScript>();
			searchView.SearchProvider = searchProvider;
		}
	}
}
