/*
 * Shows rows built from entries in a JSON file in streaming assets. NagProvider parses the items,
 * and NagList takes the shared provider from SkyCore.interfaceScript in Awake. NagList then
 * creates one NagListItemWithCheckmarks per item, with a localized title, an optional icon and two
 * check marks. Each row splits its width into three parts laid out left to right.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class NagList : ListControl
	{
		public GameObject prefabWithCheckers;
		NagProvider provider;
		
		public NagList()
		{
		}
		
		public override void Awake ()
		{
			base.Awake ();
			provider = SkyCore.interfaceScript.nagProvider;
		}
		
		public override int ItemCount (int section)
		{
			return provider.Count;
		}
		
		public override Control CreateItem (int section, int index)
		{
			GameObject obj = UnityEngine.Object.Instantiate (prefabWithCheckers) as GameObject;
			NagListItemWithCheckmarks x = obj.GetComponent<NagListItemWithCheckmarks> ();
			
			GameObject iconPrefab = provider.IconPrefab (index);
			if (null != iconPrefab)
			{
				x.IconPrefab = iconPrefab;
			}
			
			x.Title.Text = Localization.Localize (provider.Title (index));
			
			x.CheckMark1.SetActive (provider.IsChecked (index, 0));
			x.CheckMark2.SetActive (provider.IsChecked (index, 1));
			
			obj.transform.ColorizeRecursively(Styles.Instance.ColorByKey);
			
			return x;
		}
		
		/// <summary>
		/// Rows share the list height equally: a height of 300 with 3 items gives 100 each.
		/// </summary>
		public override float GetItemSpace (int section, int index)
		{
			return size.y / provider.Count;
		}
	}
	
	public class NagListItem : Control
	{
		public Control Part1;
		public Control Part2;
		public Control Part3;
		public NagListItem()
		{
		}
		
		/// <summary>
		/// Parts 2 and 3 each take a quarter of the width and part 1 takes the rest. For width 400,
		/// part 1 spans 0 to 200, part 2 starts at 200 and part 3 at 300.
		/// </summary>
		public override void OnLayout ()
		{
			Part2.DesignSize.x = size.x / 4;
			Part3.DesignSize.x = size.x / 4;
			
			Part1.DesignSize.x = size.x - Part2.DesignSize.x - Part3.DesignSize.x;
			
			Part2.BorderMin.x = Part1.DesignSize.x;
			Part3.BorderMin.x = Part1.DesignSize.x + Part2.DesignSize.x;
		}
	}
	
	public class NagListItemWithCheckmarks : NagListItem
	{
		public SpriteText Title;
		public Evrerel.Interface.Sprite CheckMark1;
		public Evrerel.Interface.Sprite CheckMark2;
		public Control Icon;
		/// <summary>
		/// Write-only: each assignment instantiates the prefab and parents the copy under Icon, so
		/// setting it twice adds two icons.
		/// </summary>
		public UnityEngine.Object IconPrefab { set {
				GameObject itemIcon = UnityEngine.Object.Instantiate (value) as GameObject;
				itemIcon.transform.parent = Icon.transform;
			}
		}
	}
			
	public class NagProvider : StarWalk.INagProvider
	{
		List<Dictionary<string, object>> items;
		/// <summary>
		/// Reads items, a list of objects with a title, an icon resource path and a checked list.
		/// If the file is missing or can't be parsed, the constructor logs and returns, leaving
		/// items null.
		/// </summary>
		public NagProvider (string jsonName)
		{
			string path = System.IO.Path.Combine (Application.streamingAssetsPath, jsonName);
			string settingsJSON = Utils.LoadTextFromStreamingAssets (path);
			if (null == settingsJSON)
			{
				Debug.LogError ("Can't load NAG settings. File name: " + jsonName);
				return;
			}
			
			Dictionary<string, object> settings = (Dictionary<string, object>)MiniJSON.Json.Deserialize (settingsJSON);
			if (null == settings)
			{
				Debug.LogError ("Can't parse NAG settings. File name: " + jsonName);
				return;
			}
			
			List<object> itemsData = settings ["items"] as List<object>;
			if (null == itemsData)
			{
				Debug.LogError ("Cant' cast NAG settings. File name: " + settingsJSON);
				return;
			}
			
			items = (from x in itemsData select x as Dictionary<string, object>).ToList ();
		}
		
		public int Count { get { return items.Count; } }
		
		public string Title (int index)
		{
			return items [index] ["title"] as string;
		}
		
		public GameObject IconPrefab (int index)
		{
			string iconName = items [index] ["icon"] as string;
			return Resources.Load (iconName) as GameObject;
		}
		
		public bool IsChecked (int index, int group)
		{
			List<object> checks = items [index] ["checked"] as List<object>;
			// Groups 0 and 1 feed CheckMark1 and CheckMark2. A checked list shorter than the group
			// index throws.
			return Convert.ToBoolean (checks [group]);
		}
	}
}
