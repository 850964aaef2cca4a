/*
 * Holds one planet's features and categories in memory and answers index and name lookups on them.
 * LoadAtlas reads both arrays, builds each category's list of feature indexes from the features'
 * kind values, and sets label draw sizes. The lookups assume LoadAtlas has run.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using Evrerel.Space.Planets;

public class PlanetAtlas {
	FeatureData[] _data;
	Category[] _catData;
	
	public int CategoriesCount { get { return _catData.Length; } }
	public int FeatureDataCount { get { return _data.Length;} }
	public int GetItemsCountInCategory(int index) {
		return _catData[index].fdIndexes.Count;
	}

	public FeatureData GetFeatureDataByIndex(int index) {
		return _data[index];
	}
	public FeatureData GetFeatureDataByIndexInCategory(int index, int catIndex) {
		return GetFeatureDataByIndex(_catData[catIndex].fdIndexes[index]);
	}
	public int GetItemIndexByIndexInCategory(int index, int catIndex) {
		return _catData[catIndex].fdIndexes[index];
	}
	public Category GetCategoryByIndex(int index) {
		return _catData[index];
	}
	public FeatureData GetFeatureDataByName(string name) {
		for (int i=0; i!=_data.Length; i++)
			if (_data[i].name == name)
				return _data[i];
		// No match returns a default record whose name is null.
		return new FeatureData ();
	}
	
	public void LoadAtlas(string planetName, float planetRadius)
	{
			try{
			Evrerel.Space.Planets.LocationConverter.LoadDataBinary(planetName, out _data, out _catData);
			for (int i=0; i<_data.Length; i++)
			{
					// Features arrive sorted by kind and then name, so each category's index list
					// is ascending and in name order.
					_catData[_data[i].kind].fdIndexes.Add(i);
			}
			// The radius is multiplied by 6400 before it is used.
			UpdateLabelSize (planetRadius * 6400);}
			catch (FileLoadException ex) {Debug.Log ("ERROR: LoadAtlas FileNotLoaded with exception" + ex);}
	}

	public void UpdateLabelSize(float planetRadiusKM) {
		for (int i=0; i<_data.Length; i++)
			_data[i].drawSize = Mathf.Max (0.005f, _data[i].realSize / planetRadiusKM);
	}
	public void GetLocationCoordinates(string place, out Vector3 locationCoordinates) {
		locationCoordinates = Vector3.zero;
		// The coordinates stay zero when the name is not found or nothing is loaded.
		for (int i=0; _data!=null && i!=_data.Length; i++)
			if (_data[i].name == place) {
				locationCoordinates = _data[i].loc;
				return;
			}
	}
}
