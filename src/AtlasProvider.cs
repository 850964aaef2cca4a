/*
 * Serves one planet's feature atlas to a list UI, either as category sections or as one flat
 * section of search hits. LoadAtlasForPlanet must run first; until then the count methods return
 * 0. UpdateSearchResults sets searchMode, and every count and item lookup branches on that flag.
 * In search mode the UI's row index is first mapped through atlasResults to a global feature index
 * before PlanetAtlas is asked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Space.Planets;

public class AtlasProvider {
	private static AtlasProvider instance;
	public static AtlasProvider Instance {
		get {
			if (instance == null)
				instance = new AtlasProvider ();
			return instance;
		}
	}
	private bool searchMode = false;
	public bool SearchMode { get { return searchMode; } }

	PlanetAtlas _currentAtlas;
	/// <summary>
	/// Global feature indexes that match the current query, in ascending atlas order; only read
	/// while searchMode is true.
	/// </summary>
	List<int> atlasResults = new List<int> ();

	public string planetName = string.Empty;
	public void LoadAtlasForPlanet(string planetName, float planetRadius) {
		this.planetName = planetName;
		_currentAtlas = new PlanetAtlas ();
		// Only the lookup name is lowercased, so the binary files are looked up under a lowercase
		// name while planetName keeps the caller's casing.
		_currentAtlas.LoadAtlas (planetName.ToLower (), planetRadius);
	}


	/// <summary>
	/// -1 means no category is opened; GroupTitle indexes the categories with this value, so it
	/// needs a real group selected.
	/// </summary>
	private int _currentGroup = -1;

	public int CurrentGroup {
		get { return _currentGroup;}
		set { _currentGroup = value;}
	}
	public string GroupTitle {
		get {
			return CurrentAtlas.GetCategoryByIndex (CurrentGroup).name;		
		}
	}
	public int GetSectionsCount(int tabIndex) {
		if (CurrentAtlas == null)
			return 0;
		// tabIndex is not used; search shows all hits in a single section.
		return searchMode ? 1 : CurrentAtlas.CategoriesCount;
	}

	public PlanetAtlas CurrentAtlas { get { return _currentAtlas;} }
	
	public int GetItemsCount(int section) {
		if (CurrentAtlas == null)
			return 0;
		if (searchMode)
			return atlasResults.Count;
		else
			return CurrentAtlas.GetItemsCountInCategory (section);
	}
	public FeatureData GetFeatureData(int section, int index) {
		if (searchMode) {
			// The row index points into atlasResults, not into the atlas itself.
			return CurrentAtlas.GetFeatureDataByIndex (atlasResults [index]);
		} else
			return CurrentAtlas.GetFeatureDataByIndexInCategory (index, section);
	}
	public AtlasItem GetAtlasItem(int section, int index) {
		AtlasItem it = new AtlasItem ();

		if (searchMode) {
			it.Title = CurrentAtlas.GetFeatureDataByIndex (atlasResults [index]).name;
			it.Comment = null;
			it.IsGroup = false;
			it.IsSelectable = true;
			it.Icon = null;
		} else {
			it.Title = CurrentAtlas.GetFeatureDataByIndexInCategory (index, section).name;
			it.Comment = null;
			it.IsGroup = false;
			it.IsSelectable = true;
			it.Icon = null;
		}
		return it;
	}
	public AtlasItem GetAtlasSection(int index) {
		AtlasItem it = new AtlasItem ();
		it.Title = CurrentAtlas.GetCategoryByIndex(index).name;
		it.Comment = null;
		it.IsGroup = true;
		it.IsSelectable = true;
		it.Icon = null;
		return it;
	}
	public void SelectItem(int section, int index) {
		Debug.Log ("AtlasProvider.SelectItem " + section + "-" + index + ", " + GetAtlasItem (section, index).Title);
	}
	public bool ShouldOpenGroup(int section, int index) {
		// Arguments are ignored: a row opens a group only from the top category list, never while
		// searching or already inside a group.
		return CurrentGroup == -1 && !searchMode;
	}
	public void UpdateSearchResults(string str) {
		searchMode = !String.IsNullOrEmpty (str);
		// Any new query, even an empty one, closes the opened group and drops old hits.
		_currentGroup = -1;
		atlasResults.Clear ();
		if (!searchMode || CurrentAtlas == null)
			return;
		// The query is escaped so its characters match literally, and it must sit at the name's
		// start or after whitespace; e.g. "mons" matches "Olympus Mons" but not "Lemons".
		string pat = "(\\s|^)"+System.Text.RegularExpressions.Regex.Escape (str);
		for (int i=0; i<CurrentAtlas.FeatureDataCount; i++) {
			string str1 = CurrentAtlas.GetFeatureDataByIndex (i).name;
			if (str1!=null && str1.Length>0 && System.Text.RegularExpressions.Regex.IsMatch (str1, pat, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)) {
				atlasResults.Add (i);
			}
		}
	}
}
