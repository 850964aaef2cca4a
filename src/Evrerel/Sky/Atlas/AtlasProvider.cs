/*
 * Holds the planet atlas currently loaded and answers list queries in one of two modes. When
 * browsing, each category is a section. In search mode there is one section of matching features,
 * stored as indices into the atlas's full feature list. UpdateSearchResults switches between the
 * modes and rebuilds the matches. Instance creates a shared provider on first access. The public
 * constructor still allows separate providers.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evrerel.Sky.Atlas {
public class AtlasProvider {
	private bool searchMode = false;

	/// <summary>
	/// Filled only in search mode, in the atlas's feature order.
	/// </summary>
	private List<int> atlasResults = new List<int>();

	public string planetName = string.Empty;

	public AtlasProvider() {}

	private static AtlasProvider instance = null;

	public static AtlasProvider Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AtlasProvider();
			}
			return instance;
		}
	}

	public bool SearchMode {
		get {
			return searchMode;
		}
	}

	PlanetAtlas _currentAtlas;
	public void LoadAtlasForPlanet(string planetName, float planetRadius)
	{
		this.planetName = planetName;
		_currentAtlas = new PlanetAtlas();
		// The name is kept as given but passed lowercased to the loader.
		_currentAtlas.LoadAtlas(planetName.ToLower(), planetRadius);
	}

	/// <summary>
	/// -1 means no group is open. Every UpdateSearchResults resets it to -1.
	/// </summary>
	int _currentGroup = -1;
	public int CurrentGroup {
		get {
			return _currentGroup;
		}
		set {
			_currentGroup = value;
		}
	}

	public string GroupTitle {
		get {
			return CurrentAtlas.GetCategoryByIndex(CurrentGroup).name;
		}
	}

	/// <summary>
	/// Gives 0 sections before an atlas is loaded and 1 in search mode.
	/// </summary>
	public int GetSectionsCount(int tabIndex) { // ignore tabIndex
		if(CurrentAtlas == null) { // atlas is not available yet
			return 0;
		}

		if(searchMode) {
			return 1;
		}
		
		return CurrentAtlas.CategoriesCount;
	}

	public PlanetAtlas CurrentAtlas {
		get {
			return _currentAtlas;
		}
	}

	public int GetItemsCount(int section) {
		if(CurrentAtlas == null) { // atlas is not available yet
			return 0;
		}

		if(searchMode) {
			return atlasResults.Count;
		}

		return CurrentAtlas.GetItemsCountInCategory(section);
	}

	public FeatureData GetFeatureData(int section, int index) {
		// In search mode the section is ignored and index selects from the matches. Note the
		// (index, section) argument order for the category lookup.
		if(searchMode) {
			return CurrentAtlas.GetFeatureDataByIndex(atlasResults[index]);
		}

		return CurrentAtlas.GetFeatureDataByIndexInCategory(index, section);
	}

	public AtlasItem GetAtlasItem(int section, int index) {
		var res = new AtlasItem();
		if(searchMode) {
			res.Title = CurrentAtlas.GetFeatureDataByIndex(atlasResults[index]).name;
			res.Comment = null;
			res.IsGroup = false;
			res.IsSelectable = true;
			res.Icon = null;
		}
		else {
			res.Title = CurrentAtlas.GetFeatureDataByIndexInCategory(index, section).name;
			res.Comment = null;
			res.IsGroup = false;
			res.IsSelectable = true;
			res.Icon = null;
		}
		return res;
	}

	public AtlasItem GetAtlasSection(int index) {
		AtlasItem res = new AtlasItem();
		res.Title = CurrentAtlas.GetCategoryByIndex(index).name;
		res.Comment = null;
		res.IsGroup = true;
		res.IsSelectable = true;
		res.Icon = null;
		return res;
	}

	public void SelectItem(int section, int index) {
		Debug.Log("AtlasProvider.SelectItem " + section + "-" + index + ", " + GetAtlasItem(section, index).Title);
	}
	
	public bool ShouldOpenGroup(int section, int index) {
		// Only when no group is open and no search is active. The arguments are unused.
		return CurrentGroup == -1 && !searchMode;
	}

	public void UpdateSearchResults(string str) {
		searchMode = !string.IsNullOrEmpty(str);
		_currentGroup = -1;
		atlasResults.Clear();
		if(!searchMode || CurrentAtlas == null) {
			return;
		}

		// The escaped query must start the name or follow whitespace, ignoring case. For example,
		// "mo" matches "Mons Olympus" and "Olympus Mons" but not "Cosmos".
		string regex = "(\\s|^)" + Regex.Escape(str);
		for(int j = 0; j < CurrentAtlas.FeatureDataCount; j++) {
			string name = CurrentAtlas.GetFeatureDataByIndex(j).name;
			// Null and empty names never match.
			if(name != null && name.Length > 0 && Regex.IsMatch(name, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)) {
				atlasResults.Add(j);
			}
		}
	}

}
}
