/*
 * Turns a planet's CSV feature list into filtered, sorted FeatureData and Category arrays, writes
 * them as two binary files, and reads those files back from streaming assets. The CSV path runs
 * LoadDataText and then the two Write methods. The runtime path runs LoadDataBinary, whose file
 * suffixes match the ones ConvertDataTextToBinary appends. The three Get helpers each consume one
 * field from the front of a line passed by ref, so they must be called in the CSV's column order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Evrerel.Lib;


namespace Evrerel.Space.Planets {
	public class LocationConverter
	{
		/// <summary>
		/// Returns the text between a leading quote and the next quote, then drops the closing
		/// quote and the one separator after it; e.g. "\"Abc\",1.5" yields Abc and leaves 1.5. If
		/// the line does not start with a quote, it returns empty and consumes nothing.
		/// </summary>
		public static string GetQuotedString(ref string src)  {
			if (src[0] != '\"')
				return string.Empty;
			int i = src.IndexOf ('\"', 1);
			string res = src.Substring (1, i - 1);
			src = src.Substring (i+2);
			return res;
		}
		public static float GetFloat (ref string src) {
			int i = src.IndexOf (',');
			// Invariant culture makes a dot the decimal separator whatever the system locale.
			float res = float.Parse (src.Substring (0, i), CultureInfo.InvariantCulture);
			src = src.Substring (i+1);
			return res;
		}
		public static string GetUnquotedString (ref string src) {
			int i = src.IndexOf (',');
			string res = src.Substring (0, i);
			src = src.Substring (i+1);
			return res;
		}
		public static void ConvertDataTextToBinary (string basePath) {
			FeatureData[] data;
			Category[] categories;
			LoadDataText (basePath + ".csv", out data, out categories);
			WriteFeaturesBinary (basePath + "_features.bin", data);
			WriteCategoriesBinary (basePath + "_categories.bin", categories);
		}
		public static void LoadDataText(string path, out FeatureData[] featureData, out Category[] categoryData)
		{
			List<FeatureData> res = new List<FeatureData> ();
			List<Category> resCat = new List<Category> ();
			using (StreamReader reader = new StreamReader(path)) {
				string line;
				string data = reader.ReadLine ();
				// The first line holds a single size threshold; features smaller than it are
				// dropped below.
				float r = float.Parse (data, CultureInfo.InvariantCulture);
				while ((line = reader.ReadLine ()) != null) {
					FeatureData fd = new FeatureData();
					string argName = GetQuotedString(ref line);
					float argRSize = GetFloat(ref line);
					float argLat = GetFloat(ref line);
					float argLon = GetFloat(ref line);
					string argClassName = GetQuotedString(ref line);
					// A class name such as "Mons, montes" becomes "Montes": the part after ", "
					// with its first letter capitalized. Other forms are kept as written.
					string[] arr = argClassName.Split(new string[]{", "}, StringSplitOptions.RemoveEmptyEntries);
					if (arr.Length == 2) {
						argClassName = arr [1];
						argClassName = Char.ToUpper(argClassName[0]) + argClassName.Substring(1);
					}
					string argClassCode = GetUnquotedString(ref line);
					string argStatus = GetQuotedString(ref line);
					// Two trailing quoted columns are read and discarded.
					GetQuotedString(ref line);
					GetQuotedString(ref line);
					if (argRSize < r)
						continue;
					if (argStatus != "Approved")
						continue;
					if (argClassCode == "SF")
						continue;
					// Drops a name that is the last kept name plus a space and one character, e.g.
					// "Alpha B" right after "Alpha"; it compares only with the previous kept
					// entry.
					if ((res.Count != 0) && argName.StartsWith (res[res.Count-1].name) && (argName.Length==res[res.Count-1].name.Length+2 && 
					    argName[argName.Length-2]== ' ')) // skip multi-peaks
						continue;
					bool categoryFound = false;
					int kind = -1;
					// When no code matches, the loop leaves kind equal to resCat.Count, which is
					// exactly the index the new category gets below, so kind is valid in both
					// cases.
					for (kind = 0; kind < resCat.Count; kind++) {
						Category cat = resCat[kind];
						if (cat.code == argClassCode) {
							categoryFound = true;
							break;
						}
					}
					if (!categoryFound) {
						Category newCat = new Category();
						newCat.code = argClassCode;
						newCat.name = argClassName;
						newCat.index = resCat.Count;
						resCat.Add(newCat);
					}
					fd.name = argName;
					fd.realSize = argRSize;
					fd.lat = argLat;
					fd.lon = argLon;
					fd.loc = (Vector3)MathEx.LonLatDegToDecart (fd.lon, fd.lat - 0.4);
					fd.kind = kind;
					res.Add(fd);
				}
				reader.Close ();
				// After sorting by name, each category's index field still holds its creation
				// order, which serves as the key of categoryMap; e.g. categories created as [B(0),
				// A(1)] sort to [A, B] and map 0→1, 1→0.
				resCat.Sort (new CategoryComparer ());
				int[] categoryMap = new int[resCat.Count];
				string names = string.Empty;
				for (int i=0; i<resCat.Count; i++) {
					categoryMap[resCat[i].index] = i;
					names += resCat[i].name + "\n";
				}
				string fn = Path.GetFileName(path);
				path = Path.GetDirectoryName(path);
				// Also writes the sorted category names, one per line, to a _cat.txt file beside
				// the CSV.
				path = Path.Combine(path, Path.GetFileNameWithoutExtension(fn) + "_cat.txt");
				using (StreamWriter writer = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write))) {
					writer.Write(names);
					writer.Flush();
				}
				for (int i=0; i<res.Count; i++) {
					FeatureData data2 = res[i];
					int oldKind = data2.kind;
					data2.kind = categoryMap[oldKind];
					res[i] = data2;
				}
				// The sort runs after kinds are remapped, so features are grouped by final
				// category position and then by name.
				res.Sort (new FeatureComparer ());
			}
			featureData = res.ToArray ();
			categoryData = resCat.ToArray ();
		}
		public static void LoadFeaturesBinary (string name, out FeatureData[] res)
		{
			string tmpPath = Path.Combine (Path.Combine (Application.streamingAssetsPath, "Atlas"), name);
			using (MemoryStream tmpStream = new MemoryStream(Utils.LoadBinaryFromStreamingAssets(tmpPath)))
			{
				BinaryReader reader = new BinaryReader (tmpStream);
				int count = reader.ReadInt32();
				res = new FeatureData[count];
				// Array elements are variables, so calling Load on res[i] fills the struct in
				// place rather than a copy.
				for (int i=0; i<count; i++)
					res[i].Load(reader);
				reader.Close();
			}
		}
		public static void LoadCategoriesBinary (string name, out Category[] res)
		{
			string tmpPath = Path.Combine (Path.Combine (Application.streamingAssetsPath, "Atlas"), name);
			using (MemoryStream tmpStream = new MemoryStream(Utils.LoadBinaryFromStreamingAssets(tmpPath)))
			{
				BinaryReader reader = new BinaryReader (tmpStream);
				int count = reader.ReadInt32();
				res = new Category[count];
				for (int i=0; i<count; i++)
					res[i].Load(reader);
				reader.Close();
			}
		}
		public static void LoadDataBinary(string planetName, out FeatureData[] featureData, out Category[] categoryData)
		{
			LoadFeaturesBinary (planetName + "_features.bin", out featureData);
			LoadCategoriesBinary (planetName + "_categories.bin", out categoryData);
		}
		public static void WriteFeaturesBinary(string path, FeatureData[] features)
		{
			using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
			{
				// The count comes first and the records follow, which is the layout the Load
				// methods read.
				writer.Write(features.Length);
				foreach (FeatureData feature in features)
				{
					feature.Save(writer);
				}
				writer.Flush();
				writer.Close();
			}
		}
		public static void WriteCategoriesBinary(string path, Category[] categories)
		{
			using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
			{
				writer.Write(categories.Length);
				foreach (Category category in categories)
				{
					category.Save(writer);
				}
				writer.Flush();
				writer.Close();
			}
		}
	}
}
