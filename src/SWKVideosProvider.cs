/*
 * Builds a list of video items by joining a bundled JSON config, which names each video, with a
 * per-language video listing fetched from the Vimeo API and cached under the temporary cache
 * folder. CheckVideoServerInfo downloads the listing, reports the result to every caller waiting
 * on it, and then triggers LoadItemsAsync. LoadItemsAsync parses both files on a thread-pool
 * thread and hops back through Dispatcher to replace Items and raise ItemsChanged. Thumbnails are
 * downloaded per item on request, cached by item name and decoded into textures on the main
 * thread. Instance stays null until InitializeInstance runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Evrerel;
using Evrerel.Network;

public class SWKVideosProvider 
{
	public event Action<SWKVideosProvider, List<SWKVideoItem>> ItemsChanged;

	public List<SWKVideoItem> Items
	{
		get;
		private set;
	}

	/// <summary>
	/// Languages the listing query is run for; any other language falls back to "en".
	/// </summary>
	private static readonly HashSet<string> AvailableLanguages = new HashSet<string> { "es", "zh", "ko", "pt", "it", "fr", "ja", "de", "ru", "en" };

	private string _accessToken;

	/// <summary>
	/// Screen width captured when loading starts. ChooseVideoUrl aims for it on the worker thread.
	/// </summary>
	private long _desiredVideoWidth;

	/// <summary>
	/// Callbacks waiting on the current listing download. Non-null means a download is already in
	/// flight.
	/// </summary>
	private Action<bool> _checkVideoServerInfoCompletions = null;

	private static SWKVideosProvider _instance = null;
	public static SWKVideosProvider Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// The first call creates the instance; later calls are ignored along with their token.
	/// </summary>
	public static void InitializeInstance(string accessToken)
	{
		if (_instance != null)
		{
			return;
		}

		var provider = new SWKVideosProvider(accessToken);
		_instance = provider;
	}

	private SWKVideosProvider(string accessToken)
	{
		_accessToken = accessToken;
	}

	private static string Language()
	{
		// For example, "DE" becomes "de", and a language outside the set, such as "nl", becomes
		// "en".
		string language = Localization.activeLanguageShort.ToLower();
		if (!AvailableLanguages.Contains(language))
		{
			language = "en";
		}

		return language;
	}

	#region Loading Items and info from Vimeo

	private string CombineItemsConfigPath()
	{
		return Path.Combine(UnityEngine.Application.streamingAssetsPath, "SWKVideos.json");
	}

	private string CombineVideoServerInfoUrl(string language)
	{
		// Asks for album videos whose query matches "_" plus the language, limited to the listed
		// fields and 100 results per page.
		return string.Format("https://api.vimeo.com/me/albums/3589843/videos?fields=name,pictures.sizes.width,pictures.sizes.height,pictures.sizes.link,files&query=_{0}&per_page=100", language);
	}

	private string CombineVideoServerInfoPath(string language)
	{
		// One cached listing file per language.
		return Path.Combine(Path.Combine(UnityEngine.Application.temporaryCachePath, "SWKVideos"), string.Format("Vimeo_{0}.json", language));
	}

	private void LoadItemsAsync()
	{
		// Paths and screen width are read before queueing, so the worker uses only captured values
		// and files.
		string videoServerInfoPath = CombineVideoServerInfoPath(Language());
		string itemsConfigPath = CombineItemsConfigPath();
		_desiredVideoWidth = UnityEngine.Screen.width;

		ThreadPool.QueueUserWorkItem(new WaitCallback((object obj) =>
		{
			// Parsing JSON on background thread

			var parsedVideoServerInfo = LoadAndParseVideoServerInfo(videoServerInfoPath);
			List<SWKVideoItem> items = LoadAndParseItemsConfig(itemsConfigPath, parsedVideoServerInfo);

			// An empty or null result keeps the previous Items and only logs an error.
			Dispatcher.Add(() =>
			{
				// Back to main thread to update UI and data

				if (items != null && items.Count > 0)
				{
					Items = items;
					if (ItemsChanged != null)
					{
						ItemsChanged(this, Items);
					}
				}
				else
				{
					UnityEngine.Debug.LogError("SWKVideosProvider.LoadItemsAsync: No parsed items. ");
				}
			});
		}));
	}

	/// <summary>
	/// Requests the listing with a bearer token and writes the response to the language's cache
	/// file. An empty response reports LoadingError; a successful write reports Complete.
	/// </summary>
	private void DownloadVideoServerInfo(Action<DownloadFile.DownloadStatus> completion)
	{
		string language = Language();
		string url = CombineVideoServerInfoUrl(language);
		string path = CombineVideoServerInfoPath(language);

		Directory.CreateDirectory(Path.GetDirectoryName(path));

		var headers = new Dictionary<string, string>();
		headers["Authorization"] = string.Format("Bearer {0}", _accessToken);

		Dispatcher.Add(BaseConnectionPool.SendRequest(url, headers, string.Empty,
			new BaseConnectionPool.CompleteDelegate(
				(BaseConnectionPool.RequestStatus status, System.Collections.IDictionary dict) =>
				{
					// returned headers
				}),
			new BaseConnectionPool.ParseDelegate(
				(string text, BaseConnectionPool.CompleteDelegate responseComplete) =>
				{
					// returned text

					if (string.IsNullOrEmpty(text))
					{
						// Wrong empty response
						if (completion != null)
						{
							completion(DownloadFile.DownloadStatus.LoadingError);
						}
					}
					else
					{
						if (Utils.WriteAllTextSafe(path, text) && completion != null)
						{
							completion(DownloadFile.DownloadStatus.Complete);
						}
					}
				})));
	}

	/// <summary>
	/// Returns null if either input is missing or the config cannot be read or parsed. Each config
	/// name gets the current language as a suffix and is looked up in the listing; for example,
	/// "Moon" under German looks up "Moon_de". Entries with no name or no listing match are
	/// skipped.
	/// </summary>
	private List<SWKVideoItem> LoadAndParseItemsConfig(string path, Dictionary<string, Dictionary<string, string>> parsedVideoServerInfo)
	{
		if (string.IsNullOrEmpty(path) || parsedVideoServerInfo == null)
		{
			return null;
		}

		string jsonText = Utils.LoadTextFromStreamingAssets(path);
		if (jsonText == null)
		{
			UnityEngine.Debug.LogError("SWKVideosProvider.LoadAndParseItemsConfig: File with items is not found. ");
			// Error
			return null;
		}

		var parsedJson = MiniJSON.Json.Deserialize(jsonText);
		if (parsedJson == null)
		{
			UnityEngine.Debug.LogError("SWKVideosProvider.LoadAndParseItemsConfig: JSON parsing error. ");
			// Error
			return null;
		}

		var jsonArray = parsedJson as System.Collections.IList;

		if (jsonArray == null)
		{
			return null;
		}

		List<SWKVideoItem> items = new List<SWKVideoItem>();

		for (int i = 0; i < jsonArray.Count; ++i)
		{
			var jsonDict = jsonArray[i] as Dictionary<string, object>;

			if (jsonDict == null)
			{
				continue;
			}

			object nameObj;
			jsonDict.TryGetValue("name", out nameObj);

			object locNameKeyObj;

			jsonDict.TryGetValue("localization_tag", out locNameKeyObj);

			object bgColorObj;
			jsonDict.TryGetValue("localization_list", out bgColorObj);

			string name = nameObj as string;
			string localizationNameKey = locNameKeyObj as string;
			string localizationListKey = bgColorObj as string;

			if (string.IsNullOrEmpty(name))
			{
				continue;
			}

			string vimeoName = string.Format("{0}_{1}", name, Language());

			Dictionary<string, string> serverInfoDict = null;
			if (!parsedVideoServerInfo.TryGetValue(vimeoName, out serverInfoDict))
			{
				continue;
			}

			SWKVideoItem item = new SWKVideoItem(name, localizationNameKey, localizationListKey, serverInfoDict["ThumbImageUrl"], serverInfoDict["Url"]);
			items.Add(item);
		}

		return items;
	}

	/// <summary>
	/// Reads the cached listing's "data" array into a map keyed by video name. Entries that fail to
	/// parse are skipped, and a repeated name keeps the last entry.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> LoadAndParseVideoServerInfo(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return null;
		}

		string jsonText = Utils.ReadAllTextSafe(path);
		if (jsonText == null)
		{
			UnityEngine.Debug.LogError("SWKVideosProvider.LoadAndParseVideoServerInfo: File with items is not found. ");
			// Error
			return null;
		}

		var parsedJson = MiniJSON.Json.Deserialize(jsonText);
		if (parsedJson == null)
		{
			UnityEngine.Debug.LogError("SWKVideosProvider.LoadAndParseVideoServerInfo: JSON parsing error. ");
			// Error
			return null;
		}

		var jsonDict = parsedJson as Dictionary<string, object>;

		if (jsonDict == null)
		{
			return null;
		}

		object dataObj = null;
		jsonDict.TryGetValue("data", out dataObj);

		var jsonArray = dataObj as System.Collections.IList;

		if (jsonArray == null)
		{
			return null;
		}

		Dictionary<string, Dictionary<string, string>> items = new Dictionary<string, Dictionary<string, string>>();

		for (int i = 0; i < jsonArray.Count; ++i)
		{
			var itemDict = jsonArray[i] as Dictionary<string, object>;

			var parsedItemDictionary = ParseVideoServerItemDictionary(itemDict);
			if (parsedItemDictionary == null)
			{
				continue;
			}

			items[parsedItemDictionary["Name"]] = parsedItemDictionary;
		}

		return items;
	}

	/// <summary>
	/// Returns the name plus the chosen thumbnail and video URLs, or null when any of the three is
	/// missing.
	/// </summary>
	private Dictionary<string, string> ParseVideoServerItemDictionary(Dictionary<string, object> itemDict)
	{
		if (itemDict == null)
		{
			return null;
		}

		object nameObj;
		itemDict.TryGetValue("name", out nameObj);
		string name = nameObj as string;

		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		object picturesObj = null;
		itemDict.TryGetValue("pictures", out picturesObj);

		var picturesDict = picturesObj as Dictionary<string, object>;

		string chosenImageUrl = ChooseThumbImageUrl(picturesDict);
		if (chosenImageUrl == null)
		{
			return null;
		}

		object filesObj = null;
		itemDict.TryGetValue("files", out filesObj);

		IList filesList = filesObj as IList;

		string chosenVideoUrl = ChooseVideoUrl(filesList);
		if (chosenVideoUrl == null)
		{
			return null;
		}

		return new Dictionary<string, string>
		{
			{ "Name", name },
			{ "ThumbImageUrl", chosenImageUrl },
			{ "Url", chosenVideoUrl }
		};
	}

	/// <summary>
	/// Picks the size whose width is closest to 250. Because the comparison is &gt;=, a tie goes to
	/// the later entry. For example, widths 100, 200 and 295 are 150, 50 and 45 away, so 295 wins.
	/// </summary>
	private string ChooseThumbImageUrl(Dictionary<string, object> picturesDict)
	{
		if (picturesDict == null)
		{
			return null;
		}

		object sizesObj = null;
		picturesDict.TryGetValue("sizes", out sizesObj);

		var sizesList = sizesObj as IList;
		if (sizesList == null)
		{
			return null;
		}

		string chosenUrl = null;
		long prevWidth = 0;
		long desiredWidth = 250;

		for (int i = 0; i < sizesList.Count; ++i)
		{
			var itemDict = sizesList[i] as Dictionary<string, object>;
			if (itemDict == null)
			{
				continue;
			}

			object widthObj;
			object urlObj;

			itemDict.TryGetValue("width", out widthObj);
			itemDict.TryGetValue("link", out urlObj);

			// Only widths that MiniJSON stored as long pass this cast; any other entry is skipped.
			var width = widthObj as long?;
			var url = urlObj as string;

			if (width == null || string.IsNullOrEmpty(url))
			{
				continue;
			}

			if (chosenUrl == null || Math.Abs(desiredWidth - prevWidth) >= Math.Abs(desiredWidth - width.Value))
			{
				prevWidth = width.Value;
				chosenUrl = url;
			}
		}

		if (chosenUrl != null)
		{
			// The chosen thumbnail URL is rewritten to the http scheme.
			chosenUrl = chosenUrl.Replace("https://", "http://");
		}

		return chosenUrl;
	}

	/// <summary>
	/// Same closest-width rule as for thumbnails, using link_secure against the captured screen
	/// width. For example, a screen width of 1080 with files of 640, 1280 and 1920 picks 1280,
	/// which is 200 away.
	/// </summary>
	private string ChooseVideoUrl(IList filesList)
	{
		if (filesList == null)
		{
			return null;
		}

		string chosenUrl = null;
		long prevWidth = 0;
		long desiredWidth = _desiredVideoWidth;

		for (int i = 0; i < filesList.Count; ++i)
		{
			var itemDict = filesList[i] as Dictionary<string, object>;
			if (itemDict == null)
			{
				continue;
			}

			object urlObj;
			object widthObj;

			itemDict.TryGetValue("link_secure", out urlObj);
			itemDict.TryGetValue("width", out widthObj);

			var url = urlObj as string;
			var width = widthObj as long?;

			if (string.IsNullOrEmpty(url))
			{
				continue;
			}

			if (width == null)
			{
				continue;
			}

			if (chosenUrl == null || Math.Abs(desiredWidth - prevWidth) >= Math.Abs(desiredWidth - width.Value))
			{
				prevWidth = width.Value;
				chosenUrl = url;
			}
		}

		return chosenUrl;
	}

	/// <summary>
	/// Concurrent calls share one download. Later callers only add their callback, and each
	/// callback gets true on Complete or NotModified before the list is cleared. Items reload after
	/// a fresh download, or after NotModified when nothing has been loaded yet.
	/// </summary>
	public void CheckVideoServerInfo(Action<bool> completion)
	{
		bool alreadyDone = !(_checkVideoServerInfoCompletions == null);
		_checkVideoServerInfoCompletions += (bool res) =>
		{
			if (completion != null)
			{
				completion(res);
			}
		};

		if (alreadyDone)
		{
			return;
		}

		DownloadVideoServerInfo((DownloadFile.DownloadStatus downloadRes) =>
		{
			if (_checkVideoServerInfoCompletions != null)
			{
				_checkVideoServerInfoCompletions(downloadRes == DownloadFile.DownloadStatus.Complete || downloadRes == DownloadFile.DownloadStatus.NotModified);
				_checkVideoServerInfoCompletions = null;
			}

			if (downloadRes == DownloadFile.DownloadStatus.Complete || (Items == null && downloadRes == DownloadFile.DownloadStatus.NotModified))
			{
				LoadItemsAsync();
			}
		});
	}
	#endregion

	#region Caching Thumb Images
	private string CombineThumbImagePath(string name)
	{
		return Path.Combine(Path.Combine(UnityEngine.Application.temporaryCachePath, "SWKVideos"), name);
	}

	/// <summary>
	/// Reads the file on a worker thread and builds the texture on the main thread. The 1×1 texture
	/// is resized by LoadImage, and null is reported when the read fails.
	/// </summary>
	private void LoadThumbImageAsync(string path, Action<UnityEngine.Texture2D> completion)
	{
		if (string.IsNullOrEmpty(path) && completion != null)
		{
			Dispatcher.Add(() =>
			{
				completion(null);
			});
			return;
		}

		ThreadPool.QueueUserWorkItem(new WaitCallback((object obj) =>
		{
			// Reading image data on background thread
			byte[] data = Utils.ReadAllBytesSafe(path);

			Dispatcher.Add(() =>
			{
				// Back to main thread to update UI and data
				if (data == null && completion != null)
				{
					completion(null);
					return;
				}

				UnityEngine.Texture2D result = new UnityEngine.Texture2D(1, 1, UnityEngine.TextureFormat.RGB24, false);
				UnityEngine.ImageConversion.LoadImage(result, data);
				result.wrapMode = UnityEngine.TextureWrapMode.Clamp;

				if (completion != null)
				{
					completion(result);
				}
			});
		}));
	}

	/// <summary>
	/// Downloads the thumbnail into a cache file named after the item. Even when the download
	/// fails, an existing cached copy is still loaded.
	/// </summary>
	public void GetThumbImageAsync(SWKVideoItem item, Action<UnityEngine.Texture2D> completion)
	{
		string path = CombineThumbImagePath(item.Name);

		DownloadFile.LoadWithDate(new Uri(item.ThumbImageUrl), path, (DownloadFile.DownloadStatus downloadRes) =>
		{
			if (downloadRes == DownloadFile.DownloadStatus.Complete || downloadRes == DownloadFile.DownloadStatus.NotModified || File.Exists(path))
			{
				LoadThumbImageAsync(path, completion);
			}
			else
			{
				if (completion != null)
				{
					completion(null);
				}
			}
		});
	}
	#endregion
}
