/*
 * Holds a planet's named surface features, grouped into categories, for lookup by index, by
 * position within a category, or by name. LocationConverter parses a CSV export, filters the rows,
 * assigns each feature a category, sorts both sets and writes them as two binary files.
 * PlanetAtlas.LoadAtlas reads those files back, rebuilds each category's list of feature indexes
 * from every feature's kind, and derives draw sizes from the planet radius. Each binary file is a
 * 32-bit count followed by the records' Save output, so the Save and Load methods of a record type
 * must read and write fields in the same order.
 */
using Evrerel.MathLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Evrerel.Sky.Atlas
{
public class PlanetAtlas
{
    #region Private Fields

    /// <summary>
    /// Feature records; each record's kind is an index into _catData. When the files were built by
    /// ConvertDataTextToBinary, the records are sorted by kind and then by name.
    /// </summary>
    private FeatureData[] _data;
    /// <summary>
    /// Categories in file order. fdIndexes is filled only by LoadAtlas, because Category.Load
    /// creates it empty.
    /// </summary>
    private Category[] _catData;

    #endregion

    #region Properties

    /// <summary>
    /// Both counts read the arrays directly, so they throw until LoadAtlas has filled them.
    /// </summary>
    public int CategoriesCount { get { return _catData.Length; } }
    public int FeatureDataCount { get { return _data.Length; } }

    #endregion

    #region Public Methods and Operators

    public int GetItemsCountInCategory(int index)
    {
        return _catData[index].fdIndexes.Count;
    }

    public FeatureData GetFeatureDataByIndex(int index)
    {
        return _data[index];
    }

    /// <summary>
    /// Converts a position within the category into a position in the full feature array through
    /// fdIndexes, then returns that feature.
    /// </summary>
    public FeatureData GetFeatureDataByIndexInCategory(int index, int catIndex)
    {
        return GetFeatureDataByIndex(_catData[catIndex].fdIndexes[index]);
    }

    public int GetItemIndexByIndexInCategory(int index, int catIndex)
    {
        return _catData[catIndex].fdIndexes[index];
    }

    public Category GetCategoryByIndex(int index)
    {
        return _catData[index];
    }

    /// <summary>
    /// Linear search for an exact name match, where the first match wins. When no name matches, the
    /// result is a default-valued FeatureData, not null.
    /// </summary>
    public FeatureData GetFeatureDataByName(string name)
    {
        for (int i = 0; i != _data.Length; i++)
        {
            if(_data[i].name == name)
            {
                return _data[i];
            }
        }
        return new FeatureData();
    }

    /// <summary>
    /// Loads the binary files named after planetName from the Atlas folder under streaming assets.
    /// Only FileLoadException is caught and logged; any other failure propagates to the caller.
    /// </summary>
    public void LoadAtlas(string planetName, float planetRadius)
    {
        try
        {
            LocationConverter.LoadDataBinary(planetName, out _data, out _catData);

            for (int i = 0; i < _data.Length; i++)
            {
                // Features are visited in array order, so each category's list ends up in
                // ascending index order. _catData is freshly loaded on every call, so calling
                // LoadAtlas again does not duplicate entries.
                _catData[_data[i].kind].fdIndexes.Add(i);
            }

            // planetRadius is multiplied by 6371 (Earth's mean radius in km), so it is taken in
            // Earth radii; for example, 0.5 gives 3185.5 km.
            UpdateLabelSize((float)(planetRadius * 6371));
        }
        catch(FileLoadException ex)
        {
            UnityEngine.Debug.Log("ERROR: LoadAtlas FileNotLoaded with exception" + ex);
        }
    }
    /// <summary>
    /// drawSize is realSize divided by the planet radius, with a floor of 0.005. On a 3000 km
    /// planet, a 60 km feature gets 0.02, while a 6 km feature gets 0.005 instead of 0.002.
    /// </summary>
    public void UpdateLabelSize(float planetRadiusKM)
    {
        for(int i = 0; i < _data.Length; i++)
        {
            _data[i].drawSize = Mathf.Max(0.005f, (float)_data[i].realSize / planetRadiusKM);
        }
    }

    /// <summary>
    /// Unlike the other lookups, this one tolerates an unloaded atlas. It returns Vector3.zero both
    /// when no data is loaded and when no feature has that name.
    /// </summary>
    public void GetLocationCoordinates(string place, out Vector3 locationCoordinates)
    {
        locationCoordinates = Vector3.zero;
        for(int i = 0; _data != null && i != _data.Length; i++)
        {
            if(_data[i].name == place)
            {
                locationCoordinates = _data[i].loc;
                return;
            }
        }
    }
    #endregion
}

/// <summary>
/// Only name and code are persisted. index is set only during text conversion and reads back as 0
/// from the binary file.
/// </summary>
public struct Category
{
    public string name;
    public int index;
    public string code;
    public List<int> fdIndexes;

    /// <summary>
    /// Field order must match Load: name, then code.
    /// </summary>
    internal void Save(BinaryWriter writer)
    {
        writer.Write(name);
        writer.Write(code);
    }

    internal void Load(BinaryReader reader)
    {
        name = reader.ReadString();
        code = reader.ReadString();
        fdIndexes = new List<int>();
    }
}

/// <summary>
/// Orders features by category index, then by name using string.CompareTo, which is
/// culture-sensitive.
/// </summary>
public class FeatureComparer : IComparer<FeatureData>
{
    public int Compare(FeatureData x, FeatureData y)
    {
        if (x.kind > y.kind)
        return 1;
        if (x.kind < y.kind)
        return -1;
        else
        return (x.name.CompareTo(y.name));
    }
}

public class CategoryComparer : IComparer<Category>
{
    public int Compare(Category x, Category y)
    {
        return (x.name.CompareTo(y.name));
    }
}
    
public class LocationConverter
{
    #region Private parse text data methods

    /// <summary>
    /// Returns the text between a leading double quote and the next quote, then removes that field
    /// and the one separator character after it. For example, "\"Ab\",1.5,..." returns Ab and
    /// leaves "1.5,...". If src does not start with a quote, it returns empty and removes nothing.
    /// A missing closing quote makes Substring throw.
    /// </summary>
    public static string GetQuotedString(ref string src)
    {
        if(src[0] != '\"') return string.Empty;
        int index = src.IndexOf('\"', 1);
        string res = src.Substring(1, index - 1);
        src = src.Substring(index + 2);
        return res;
    }

    /// <summary>
    /// Reads the text up to the next comma as a float and removes it together with the comma. A
    /// field with no following comma makes Substring throw.
    /// </summary>
    public static float GetFloat(ref string src)
    {
        int index = src.IndexOf(',');
        // Single.Parse uses the invariant culture, so the decimal separator does not depend on locale.
        float res = Single.Parse(src.Substring(0, index), CultureInfo.InvariantCulture);
        src = src.Substring(index+1);
        return res;
    }

    /// <summary>
    /// Returns the raw text up to the next comma and removes it with the comma; it also throws if
    /// no comma follows.
    /// </summary>
    public static string GetUnquotedString(ref string src)
    {
        int index = src.IndexOf(',');
        string res = src.Substring(0, index);
        src = src.Substring(index+1);
        return res;
    }
    #endregion


    /// <summary>
    /// Reads basePath.csv and writes basePath_features.bin and basePath_categories.bin.
    /// LoadDataText also writes a _cat.txt file next to the CSV.
    /// </summary>
    public static void ConvertDataTextToBinary(string basePath)
    {
        FeatureData[] featureData;
        Category[] categoryData;

        LoadDataText(basePath + ".csv", out featureData, out categoryData);

        WriteFeaturesBinary(basePath + "_features.bin", featureData);
        WriteCategoriesBinary(basePath + "_categories.bin", categoryData);
    }

    /// <summary>
    /// The first line holds the minimum feature size. Each following line must contain,
    /// comma-separated: a quoted name, the size, latitude and longitude, a quoted category name, an
    /// unquoted category code, a quoted approval status, and quoted info and url fields.
    /// </summary>
    public static void LoadDataText(string path, out FeatureData[] featureData, out Category[] categoryData)
    {
        byte[] bytes = Utils.LoadBinaryFromStreamingAssets(path);
        
        List<FeatureData> tempFeatureData = new List<FeatureData>();
        List<Category> tempCategoryData = new List<Category>();

        using (var stream = new MemoryStream(bytes))
        using (var reader = new StreamReader(stream))
        {
            string lodStr = reader.ReadLine();
            float lod = Single.Parse(lodStr, CultureInfo.InvariantCulture);

            while (true)
            {

                string str = reader.ReadLine();
                if (str == null) break; 
                FeatureData featureData1 = new FeatureData();
                string name = GetQuotedString(ref str);
                float realSize = GetFloat(ref str);
                float lat = GetFloat(ref str);
                float lon = GetFloat(ref str);
                string categoryName = GetQuotedString(ref str);
                // When the category name splits into exactly two ", "-separated parts, only the
                // second part is kept, with its first letter capitalised. For example, "Crater,
                // craters" becomes "Craters".
                string[] catNames = categoryName.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                if (catNames.Length == 2)
                {
                    categoryName = catNames[1];
                    categoryName = Char.ToUpper(categoryName[0]) + categoryName.Substring(1);
                }

                string categoryCode = GetUnquotedString(ref str);
                string approved = GetQuotedString(ref str);

                string info = GetQuotedString(ref str);
                string url = GetQuotedString(ref str);


                // Rows are skipped if smaller than the first-line size, not "Approved", or coded
                // SF. All fields are parsed before these checks, so a malformed row throws even if
                // it would have been skipped.
                if (realSize < lod) continue;
                if (approved != "Approved") continue;
                if (categoryCode == "SF") continue;
                // Drops a name that equals the previous kept name plus a space and one character,
                // such as "Ab C" right after "Ab". Only the last kept feature is compared.
                if (tempFeatureData.Count != 0)
                {
                    string lastName = tempFeatureData[tempFeatureData.Count - 1].name;
                    if (name.StartsWith(lastName) && name.Length == lastName.Length + 2 && name[name.Length - 2] == ' ')
                        continue;
                }
                // Searches the categories by code. When the code is absent, the loop leaves
                // catIndex equal to the old Count, which becomes the new category's index, so kind
                // is correct in both cases. Each category's name comes from the first row seen
                // with that code.
                bool bFound = false;
                int catIndex = -1;
                for (catIndex = 0; catIndex < tempCategoryData.Count; catIndex++)
                {
                    if (tempCategoryData[catIndex].code == categoryCode)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    Category category1 = new Category();
                    category1.code = categoryCode;
                    category1.name = categoryName;
                    category1.index = tempCategoryData.Count;
                    tempCategoryData.Add(category1);
                }
                featureData1.name = name;
                featureData1.realSize = realSize;
                featureData1.lat = lat;
                featureData1.lon = lon;
                // The latitude is shifted by -0.4 degrees before the longitude and latitude are
                // converted to a Cartesian point.
                featureData1.loc = (Vector3)MathEx.LonLatDegToDecart(featureData1.lon, featureData1.lat - 0.4);
                featureData1.kind = catIndex;
                tempFeatureData.Add(featureData1);
            }
            // After categories are sorted by name, convert maps each creation index to its sorted
            // position. For example, codes created as B(0) and A(1) sort to A, B, giving convert =
            // [1, 0].
            tempCategoryData.Sort(new CategoryComparer());
            int[] convert = new int[tempCategoryData.Count];
            
            string categoryDescription = string.Empty;
            
            for (int i = 0; i < tempCategoryData.Count; i++)
            {
                convert[tempCategoryData[i].index] = i;
                categoryDescription += tempCategoryData[i].name + "\n";
            }

            // Writes the sorted category names, one per line, to name_cat.txt in the CSV's
            // directory, overwriting any existing file.
            string fileName = Path.GetFileName(path);
			path = Path.GetDirectoryName(path);
			path = Path.Combine(path, Path.GetFileNameWithoutExtension(fileName) + "_cat.txt");
            
			using (var categoryWriter = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
			{
				categoryWriter.Write(categoryDescription);
				categoryWriter.Flush();
			}


			// Kinds are remapped to sorted category positions before sorting, so FeatureComparer
			// groups features in category-name order.
			for (int i = 0; i < tempFeatureData.Count; i++)
            {
                FeatureData curData = tempFeatureData[i];
                int oldKind = curData.kind;
                curData.kind = convert[oldKind];
                tempFeatureData[i] = curData;
            }
            tempFeatureData.Sort(new FeatureComparer());
      
        }

        featureData = tempFeatureData.ToArray();
        categoryData = tempCategoryData.ToArray();
        
    }


    /// <summary>
    /// Reads a 32-bit count, then that many records through FeatureData.Load, from
    /// streamingAssets/Atlas/name.
    /// </summary>
    public static void LoadFeaturesBinary(string name, out FeatureData[] res)
    {
		string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, "Atlas"), name);
		byte[] bytes = Utils.LoadBinaryFromStreamingAssets(path);

		using(var stream = new MemoryStream(bytes))
			using(var reader = new BinaryReader(stream))
		{
			int count = reader.ReadInt32();
			res = new FeatureData[count];
			for(int i = 0; i < count; i++)
			{
				res[i].Load(reader);
			}
		}
    }

    /// <summary>
    /// Same layout as the feature file; each category comes back with an empty fdIndexes list and
    /// index 0.
    /// </summary>
    public static void LoadCategoriesBinary(string name, out Category[] res)
    {
		string path = Path.Combine(Path.Combine(Application.streamingAssetsPath, "Atlas"), name);
		byte[] bytes = Utils.LoadBinaryFromStreamingAssets(path);

		using(var stream = new MemoryStream(bytes))
			using(var reader = new BinaryReader(stream))
		{
			int count = reader.ReadInt32();
			res = new Category[count];
			for(int i = 0; i < count; i++)
			{
				res[i].Load(reader);
			}
		}
    }

    public static void LoadDataBinary(string planetName, out FeatureData[] featureData, out Category[] categoryData)
    {       
        LoadFeaturesBinary(planetName + "_features.bin", out featureData);
        LoadCategoriesBinary(planetName + "_categories.bin", out categoryData);
    }

    /// <summary>
    /// Writes directly to path with FileStream, overwriting any existing file, in the layout
    /// LoadFeaturesBinary expects.
    /// </summary>
    public static void WriteFeaturesBinary(string path, FeatureData[] features)
    {
		using (var writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
		{
			writer.Write(features.Length);
			foreach(var fd in features)
			{
				fd.Save(writer);
			}
			writer.Flush();
		}
    }

    /// <summary>
    /// Mirrors WriteFeaturesBinary for categories; only name and code reach the file.
    /// </summary>
    public static void WriteCategoriesBinary(string path, Category[] categories)
    {
        using (var writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
        {
            writer.Write(categories.Length);
            foreach(var fd in categories)
            {
                fd.Save(writer);
            }
            writer.Flush();
        }
    }
}
}
