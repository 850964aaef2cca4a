/*
 * Loads a news feed of CouchDB-style documents, keeps a copy in the temporary cache, and stores
 * the IDs of read and seen items as plain text files beside it. A feed load first reads the cached
 * file and reports it, then downloads a fresh copy with an ETag and reports again once that
 * download succeeds. A single item is fetched by ID into its own cache file and then read back.
 * Parsing keeps only items that match every configured filter and orders them newest first.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace Evrerel.Service.NewsFeed
{
	public class NewsFeedLoader
	{
		private string applicationIdentifier;
		private string serverURL;
		/// <summary>
		/// Sent as the view's limit parameter, so the server caps how many rows come back.
		/// </summary>
		private int newsLimit = int.MaxValue;
		private string[] filters;

		private readonly string FileName = "NewsFeed.json";
		private readonly string FileNameSingle = "NewsFeed_temp.json";
		/// <summary>
		/// The start and end keys are already URL-encoded, and with descending=true the view
		/// returns rows from newest to oldest.
		/// </summary>
		private readonly string urlTemplate = "{0}/evrerel-gallery-v2/_design/api_v2/_view/media_by_folder_with_timestamp?start_key=%5B\"news\",%7B%7D%5D&end_key=%5B\"news\",\"\"%5D&descending=true&include_docs=true&limit={1}";
		private readonly string singleNewsTemplate = "{0}/evrerel-gallery-v2/medium_2_{1}";

		public NewsFeedLoader(string applicationIdentifier, string serverURL, string[] filters, int newsLimit = int.MaxValue)
		{
			this.applicationIdentifier = applicationIdentifier;
			this.serverURL = serverURL;
			this.filters = filters;
			this.newsLimit = newsLimit;
		}

		public delegate void LoadCompletionHandler(NewsFeedItem[] items);
		/// <summary>
		/// The completion may run twice: once with the cached copy, which is null if there is no
		/// cache, and again after a successful download. The network request is queued only after
		/// the cached result has been delivered.
		/// </summary>
		public void Load(LoadCompletionHandler completion)
		{		
			Dispatcher.Add(() =>
			{
				LoadFromFile(x =>
				{
					completion(x);
					Dispatcher.Add(() =>
					{
						Request(completion);
					});
				});
			});
		}

		/// <summary>
		/// Unlike the feed load, this skips the cache and reports only after the item downloads,
		/// and it stays silent when the download does not reach Loaded.
		/// </summary>
		public void Load(string id, LoadCompletionHandler completion)
		{
			Dispatcher.Add(() =>
			{
				Request(id, completion);
			});			
		}

		private string FilePath
		{
			get
			{
				return Path.Combine(Application.temporaryCachePath, FileName);
			}
		}

		private string FilePathSingle
		{
			get
			{
				return Path.Combine(Application.temporaryCachePath, FileNameSingle);
			}
		}

		private string Url
		{
			get
			{
                // use limit as 'param'
                return string.Format(urlTemplate, serverURL, newsLimit);					
			}
		}

		private string UrlSingle(string id)
		{
			return string.Format(singleNewsTemplate, serverURL, id);
		}

		/// <summary>
		/// Any failure, including a missing cache file or bad JSON, is logged and reported as null
		/// rather than thrown. Single mode wraps the one deserialized document in a one-element
		/// array and does not filter it.
		/// </summary>
		private void LoadFromFile(LoadCompletionHandler completion, bool loadSingleNewsFile = false)
		{
			try
			{
				string data = Utils.ReadAllText(!loadSingleNewsFile ? FilePath : FilePathSingle);
				NewsFeedItem[] items = !loadSingleNewsFile ? ParseData(data) : new NewsFeedItem[] {new NewsFeedItem(Json.Deserialize(data) as Dictionary<string, object>)};
				completion(items);
			}
			catch (Exception e)
			{
				Debug.Log("NewsFeedLoader.LoadFromFile: Can't load news feed: " + e.Message);
				completion(null);
			}
		}

		private void Request(LoadCompletionHandler completion)
		{		
			Network.DownloadFile.LoadWithEtag(new Uri(Url), FilePath, (status) =>
			{
				// Other statuses produce no callback, so the caller keeps whatever the cached read
				// already gave it.
				if (status == Network.DownloadFile.DownloadStatus.Loaded)
				{
					Dispatcher.Add(() =>
					{
						LoadFromFile(completion);
					});
				}
			});
		}

		private void Request(string id, LoadCompletionHandler completion)
		{
			Network.DownloadFile.Load(new Uri(UrlSingle(id)), FilePathSingle, (status) =>
				{
					if (status == Network.DownloadFile.DownloadStatus.Loaded)
					{
						Dispatcher.Add(() =>
							{
								LoadFromFile(completion, true);
							});
					}
				});
		}

		private NewsFeedItem[] ParseData(string data)
		{
		    List<NewsFeedItem> list = new List<NewsFeedItem>();
			
			try
			{
                Dictionary<string, object> jsonObj = Json.Deserialize(data) as Dictionary<string, object>;
			    
			    // each row contains a couchdb doc - our news item
				List<object> rows = jsonObj["rows"] as List<object>;
			    foreach (var row in rows)
			    {
			        // A bad row is logged and skipped, so one malformed document does not drop the
			        // rest.
			        try
			        {
			            var rowDict = row as Dictionary<string, object>;
			            var itemDict = rowDict["doc"] as Dictionary<string, object>;

			            NewsFeedItem item = new NewsFeedItem(itemDict);
						
						if (!Filter(item)) { continue; }
						
						list.Add(item);
                    }
			        catch (Exception e)
			        {
						Debug.LogError("NewsFeedLoader.ParseItem: " + e.Message);
					}
				}
                // Sorts newest first, so timestamps 5, 9, 7 become 9, 7, 5.
                list.Sort((x, y) => y.Timestamp.CompareTo(x.Timestamp));
            }
			catch (Exception e)
			{
				// If the whole document fails to parse, the result is the items collected so far,
				// which may be an empty array.
				Debug.LogError("NewsFeedLoader.ParseData: " + e.Message);
			}
			return list.ToArray();
		}

		/// <summary>
		/// An item is kept only if each filter appears in its Apps or its Tags. With filters
		/// {"a","b"}, an item with Apps {"a"} and Tags {"b"} passes, but it fails if "b" is missing
		/// from both. An empty filter list keeps every item.
		/// </summary>
		private bool Filter(NewsFeedItem item)
		{
			bool found = true;

			foreach (string filter in filters)
			{
				if (!item.Apps.Contains(filter) && !item.Tags.Contains(filter))
				{
					found = false;
				}
			}

			return found;
		}

		private readonly string ReadItemIDsFileName = "NewsFeedReadItems";
		private string ReadItemIDsFilePath
		{
			get
			{
				return Path.Combine(Application.temporaryCachePath, ReadItemIDsFileName);
			}			
		}

		/// <summary>
		/// Reads one ID per line. A missing or unreadable file gives an empty list.
		/// </summary>
		public List<string> LoadReadItemIDs() 
		{
			try 
			{
				var data = File.ReadAllLines(ReadItemIDsFilePath);
				return data.ToList();
			}
			catch (Exception e) 
			{
				Debug.Log("NewsFeedLoader.LoadReadItemIDs: Can't load ReadItemIDs: " + e.Message);
			}

			return new List<string>();
		}

		/// <summary>
		/// Overwrites the whole file with one ID per line.
		/// </summary>
		public void SaveReadItemIDs(List<string> ids)
		{
			try
			{
				File.WriteAllLines(ReadItemIDsFilePath, ids.ToArray());
			}
			catch (Exception e) 
			{
				Debug.Log("NewsFeedLoader.SaveReadItemIDs: Can't save ReadItemIDs: " + e.Message);
			}			
		}
		
		private readonly string SeenItemIDsFileName = "NewsFeedSeenItems";
		private string SeenItemIDsFilePath
		{
			get
			{
				return Path.Combine(Application.temporaryCachePath, SeenItemIDsFileName);
			}
		}
		
		public List<string> LoadSeenItemIDs() 
		{
			try 
			{
				var data = File.ReadAllLines(SeenItemIDsFilePath);
				return data.ToList();
			}
			catch (Exception e) 
			{
				Debug.Log("NewsFeedLoader.LoadSeenItemIDs: Can't load SeenItemIDs: " + e.Message);
			}

			return new List<string>();
		}
		
		public void SaveSeenItemIDs(List<string> ids)
		{
			try
			{
				File.WriteAllLines(SeenItemIDsFilePath, ids.ToArray());
			}
			catch (Exception e) 
			{
				Debug.LogError("NewsFeedLoader.SaveSeenItemIDs: Can't save SeenItemIDs: " + e.Message);
			}			
		}
	}
}
