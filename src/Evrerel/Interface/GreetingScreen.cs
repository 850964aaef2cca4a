/*
 * Chooses the greeting screen style for the active short language code from a JSON map in
 * StreamingAssets, read on first use. It falls back to Picture when the file is missing or
 * unreadable, or when it lacks the language.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;

namespace Evrerel.Interface
{
	public static class GreetingScreen
	{
		public enum GreetingScreenType
		{
			Background = 0,
			Picture,
			Blur
		}

		private const GreetingScreenType DefaultGreetingScreenType = GreetingScreenType.Picture;

		private static Dictionary<string, GreetingScreenType> _config;

		private static Dictionary<string, GreetingScreenType> Config
		{
			get
			{
				// A failed read leaves _config null, so every later access reads the file again.
				if (_config == null)
				{
					ReadConfig();
				}

				return _config;
			}
		}

		private static void ReadConfig()
		{
			var path = Path.Combine(Application.streamingAssetsPath, "greeting_screen.json");

			if (!File.Exists(path))
			{
				Debug.LogError("File not found: " + path);

				return;
			}

			try
			{
				var dictionary = Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;

				if (dictionary == null)
				{
					Debug.LogError("File can not be loaded: " + path);

					return;
				}

				// Each JSON value is converted to the enum by number; a non-numeric value throws
				// and is logged, leaving _config null.
				_config = dictionary.ToDictionary(x => x.Key, x => (GreetingScreenType)Enum.ToObject(typeof(GreetingScreenType), x.Value));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public static GreetingScreenType CurrentType
		{
			get
			{
				var wholeLanguage = Localization.activeLanguageShort;

				var type = Config == null ? DefaultGreetingScreenType : Config.GetOrElse(wholeLanguage, GreetingScreenType.Picture);
				
				return type;
			}
		}
	}
}
