/*
 * Loads a style table from a JSON file in streaming assets into one lazily created instance, then
 * answers color and font-size lookups for the current mode. Load reads the top-level "colors" and
 * "fontSizes" objects into named tags first, then reads "modes". Each mode maps keys to a literal
 * RGBA list, a number, or the name of a tag. That order matters because UpdateMode resolves names
 * against the tag dictionaries. Setting CurrentModeTag switches later lookups and raises
 * OnModeChanged; missing data makes lookups log and return yellow or 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MiniJSON;


public class Styles
{
	const string StyleTablePath = "styles.json";

	
	private class Mode {
		public Dictionary<string,Color> colors;
		public Dictionary<string,int> fontSize;
		
		public Mode()
		{
			colors = new Dictionary<string, Color>();
			fontSize = new Dictionary<string, int>();
		}
	}
	
	private static Styles _instance = null;
	private Dictionary<string,Color> colorTags = null;
	private Dictionary<string,int> fontSizeTags = null;
	private Dictionary<string,Mode> modes = null;
	
	private string _currentModeTag = null;
	/// <summary>
	/// Set only after colors, font sizes and modes all loaded, so a partial load leaves every
	/// lookup on its fallback path.
	/// </summary>
	private bool isLoaded = false;
	
	public event Action OnModeChanged = null;


	Styles() {
	}

	public static Styles Instance {
		get {
			// First access creates, loads and selects "normal". If loading failed, the setter
			// rejects "normal" with a logged error, so the mode stays null and lookups return
			// defaults.
			if (_instance == null)
			{
				_instance = new Styles ();
				_instance.Load (StyleTablePath);
				_instance.CurrentModeTag = "normal";
			}
			
			return _instance;
		}
	}

	public string CurrentModeTag {
		get 
		{
			return _currentModeTag;
		}
		set 
		{
			// Reassigning the current mode raises no event. An unknown mode or an unloaded table
			// is logged and keeps the previous mode.
			if (value == _currentModeTag)
				return;
			if (!isLoaded || !modes.ContainsKey(value))
			{
				Debug.LogError(string.Format("Styles Error: mode {0} not loaded",value));
				return;
			}
			_currentModeTag = value;
			if (OnModeChanged != null)
				OnModeChanged();
		}
	}
	
	void Load(string fileName)
	{
		var path = Path.Combine(Application.streamingAssetsPath, fileName);
		var jsonData = Utils.LoadTextFromStreamingAssets(path);
		if (string.IsNullOrEmpty(jsonData))
		{
			Debug.LogError("Styles Error: can't load");
			return;
		}
		
		var djson = Json.Deserialize(jsonData) as Dictionary<string, object>;
		if (djson == null)
		{
			Debug.LogError("Styles Error: can't parse");
			return;
		}
		
		// Tags must load before modes, since mode entries may name them. The first failing section
		// stops loading with isLoaded still false.
		if (!LoadColorTags (djson))
		{
			Debug.LogError("Styles Error: can't load color tags");
			return;
		}
		
		if (!LoadFontSizeTags (djson))
		{
			Debug.LogError("Styles Error: can't load fontSize tags");
			return;
		}
		
		if (!LoadModes (djson))
		{
			Debug.LogError("Styles Error: can't load modes");
			return;
		}

		isLoaded = true;
	}

	bool LoadColorTags(Dictionary<string, object> djson)
	{
		var colors = djson.ContainsKey ("colors") ? djson ["colors"] as Dictionary<string, object> : null;
		if (colors == null)
		{
			return false;
		}

		colorTags = new Dictionary<string, Color>();
		foreach (var k in colors.Keys)
		{
			// An entry that is not a valid RGBA list is logged and skipped; the section still
			// counts as loaded.
			var color = ColorFromList(colors[k]);
			if (color != null)
			{
				colorTags[k] = (Color)color;
			}
			else
			{
				Debug.LogError(string.Format("Styles Error: tag {0} isn't color",k));
			}
		}

		return true;
	}
	
	bool LoadFontSizeTags(Dictionary<string, object> djson)
	{
		var fontSizes = djson.ContainsKey ("fontSizes") ? djson ["fontSizes"] as Dictionary<string, object> : null;
		if (fontSizes == null)
		{
			return false;
		}

		fontSizeTags = new Dictionary<string, int>();
		foreach (var p in fontSizes)
		{
			try
			{
				fontSizeTags[p.Key] = Convert.ToInt32(p.Value);
			}
			catch
			{
				continue;
			}
		}
		
		return (null != this.fontSizeTags);
	}

	bool LoadModes(Dictionary<string,object> djson)
	{
		var modesJson = djson.ContainsKey ("modes") ? djson ["modes"] as Dictionary<string,object> : null;
		if (modesJson == null)
		{
			return false;
		}

		modes = new Dictionary<string, Mode>();
		foreach(var k in modesJson.Keys)
		{
			// A mode whose value is not a JSON object is skipped silently, so CurrentModeTag will
			// later reject its name.
			var modeJson = modesJson [k] as Dictionary<string,object>;
			if (modeJson == null)
			{
				continue;
			}

			var mode = new Mode();

			foreach(var m in modeJson.Keys)
			{
				UpdateMode(m, modeJson[m], ref mode);
			}
			modes.Add (k, mode);
		}
		
		return true;
	}
	
	/// <summary>
	/// Tries, in order, a literal color list, a number, then a string naming a font-size tag and
	/// finally a color tag. With the font-size tag "big": 24, the entry "title": "big" stores 24
	/// under "title" in mode.fontSize.
	/// </summary>
	void UpdateMode(string key, object obj, ref Mode mode)
	{
		var color = ColorFromList (obj);
		if (color != null)
		{
			mode.colors[key] = (Color)color;
			return;
		}
		
		try
		{
			// A numeric string such as "14" also converts here, so it becomes a size before any
			// tag lookup; a JSON null converts to 0.
			mode.fontSize[key] = Convert.ToInt32(obj);
			return;
		}
		catch {}
		
		var tag = obj as string;
		if (tag == null)
		{
			Debug.LogError(string.Format("Styles Error: color tag {0} isn't tag or color",key));
			return;
		}

		int fsize;
		if (fontSizeTags.TryGetValue (tag, out fsize))
		{
			mode.fontSize[key] = fsize;
			return;
		}

		Color tcolor;
		if (colorTags.TryGetValue (tag, out tcolor))
		{
			mode.colors[key] = tcolor;
			return;
		}

		Debug.LogError(string.Format("Styles Error: there isn't tag {0}",tag));
	}

	public Color ColorByKey(string key)
	{
		if (!isLoaded || CurrentModeTag == null)
			return Color.yellow;

		Color c;
		if (modes [CurrentModeTag].colors.TryGetValue (key, out c))
		{
			return c;
		}

		Debug.LogError(string.Format("Styles Error: color tag {0} not exist",key));
		return Color.yellow;
	}

	/// <summary>
	/// Probing overload: reports a missing key only through the return value, without logging, and
	/// sets c to yellow.
	/// </summary>
	public bool ColorByKey(string key, out Color c)
	{
		if (isLoaded && CurrentModeTag != null && modes [CurrentModeTag].colors.TryGetValue (key, out c))
		{
			return true;
		}
		
		c = Color.yellow;
		return false;
	}
	
	/// <summary>
	/// Falls back to defaultKey in the same mode and logs only when both keys are missing, naming
	/// the first one.
	/// </summary>
	public Color ColorByKey(string key, string defaultKey)
	{
		if (!isLoaded || CurrentModeTag == null) {
			return Color.yellow;
		}

		Color c;
		if (modes [CurrentModeTag].colors.TryGetValue (key, out c))
		{
			return c;
		}
		
		if (modes [CurrentModeTag].colors.TryGetValue (defaultKey, out c))
		{
			return c;
		}

		Debug.LogError(string.Format("Styles Error: color tag {0} not exist",key));
		return Color.yellow;
	}

	/// <summary>
	/// Uses 100 as the fallback size in the same cases where colors fall back to yellow.
	/// </summary>
	public int FontSizeByKey(string key)
	{
		if (!isLoaded || CurrentModeTag == null)
			return 100;

		int size;
		if (modes [CurrentModeTag].fontSize.TryGetValue (key, out size))
		{
			return size;
		}
		
		Debug.LogError(string.Format("Styles Error: font tag {0} not exist",key));
		return 100;
	}

	/// <summary>
	/// Reads four integers from a MiniJSON list and scales them from 0..255 to 0..1, e.g. [255,
	/// 128, 0, 255] gives (1, 0.502, 0, 1). A non-list gives null. Fewer than four items, or an
	/// item that is not an Int64 (such as 0.5), throws and also gives null.
	/// </summary>
	Color? ColorFromList(object obj)
	{
		float r = 0, g = 0, b = 0, a = 0;

		var list = obj as List<object>;
		if (list == null)
		{
			return null;
		}
		
		try
		{
			r = (Int64)list [0] / 255f;
			g = (Int64)list [1] / 255f;
			b = (Int64)list [2] / 255f;
			a = (Int64)list [3] / 255f;
		}
		catch
		{
			return null;
		}

		return new Color (r, g, b, a);
	}
}
