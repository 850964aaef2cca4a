/*
 * Fetches gallery metadata and images over HTTP and caches them as files in a Gallery folder under
 * Unity's temporary cache path. Each Request method first checks an in-memory cache and answers at
 * once if it has data. Otherwise it queues the caller's callback and starts a download only if
 * none is running for that key. On success (or NotModified for the ETag loads) the saved file is
 * parsed, every queued callback gets the result and the queue is cleared. Attachment paths need
 * the image's media data, so RequestMediaData must complete before RequestMediaAttachment or
 * ImagePath(imageId, attachmentId) is used.
 */
namespace Evrerel {

	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using MiniJSON;
	using Evrerel.Network;

    public class GalleryProvider {
		/// <summary>
		/// Shared instance, created on the first read of Instance.
		/// </summary>
		private static GalleryProvider instance;
		public static GalleryProvider Instance {
			get {
				if (instance == null) {
					instance = new GalleryProvider();
				}
				return instance;
			}
		}

		/// <summary>
		/// Base for all metadata requests: tags, folders, folder contents and media JSON are
		/// fetched relative to this.
		/// </summary>
		private const string newServerUrl = "http://media-server.example/-/";

		/// <summary>
		/// Base for attachment images; ImageUrl appends the image id and attachment id.
		/// </summary>
		private const string cdnUrl = "http://media-cdn.example/images-v2/";

		// fetch tags
		// url: server/tags
		// json: file://<device path>/tags
		//// tags
		private Dictionary<string, string> galleryTags = new Dictionary<string, string>();
		/// <summary>
		/// True while the tags download runs, so later requests only add their callback. It is
		/// reset when the download ends, whatever the status.
		/// </summary>
		private bool downloadingTags = false;
		/// <summary>
		/// Multicast delegate of callers waiting for tags. It is invoked once and cleared on
		/// success, but kept on failure, so those callers are answered by a later successful
		/// request.
		/// </summary>
		private Action<Dictionary<string, string>> tagsDownloaded;
		/// <summary>
		/// Returns null for an unknown tag, which includes every tag before the tags are loaded.
		/// Values are folder ids as stored by ParseTagsJSON, already URI-escaped.
		/// </summary>
		public string getFolderId(string tag) {
			string folderId = null;
			if(galleryTags.ContainsKey(tag)) {
				folderId = galleryTags[tag];
			}
			return folderId;
		}
		/// <summary>
		/// False before the first successful load, and also when that load parsed nothing, because
		/// a parse error still stores an empty dictionary.
		/// </summary>
		public bool hasTags() {
			bool has = false;
			if(galleryTags != null && galleryTags.Count > 0) {
				has = true;
			}
			return has;
		}

		// fetch folders
		// url: server/folders
		// json: file://<device path>/folders
		//// folder
		private List<GalleryFolderData> galleryFolders = new List<GalleryFolderData>();
		private bool downloadingFolders = false;
		private Action<List<GalleryFolderData>> foldersDownloaded;

		// fetch folder media
		// url: server/folders/{folder_id}
		// json: file://<device path>/{folder_id} 
		//// folder media
		private Dictionary<string, List<string>> galleryFolderMedia = new Dictionary<string, List<string>>();
		/// <summary>
		/// Per-folder download flags and callback queues, following the same scheme as the tags
		/// fields but keyed by folder id.
		/// </summary>
		private Dictionary<string, bool> downloadingFolderMedia = new Dictionary<string, bool>();
		private Dictionary<string, Action<List<string>>> folderMediaDownloaded = new Dictionary<string, Action<List<string>>>();
		/// <summary>
		/// Null until RequestGalleryFolderMedia has stored a list for this folder id.
		/// </summary>
		public List<string> getFolderMedia(string folderId) {
			List<string> media = null;
			if(galleryFolderMedia.ContainsKey(folderId)) {
				media = galleryFolderMedia[folderId];
			}
			return media;
		}

		// fetch media
		// url: server/{media_id}
		// json: file://<device path>/{media_id}
		//// media
		private Dictionary<string, GalleryPictureData> media = new Dictionary<string, GalleryPictureData>();
		/// <summary>
		/// Per-media-id download flags and callback queues.
		/// </summary>
		private Dictionary<string, bool> downloadingMediaData = new Dictionary<string, bool>();
		private Dictionary<string, Action<GalleryPictureData>> mediaDataDownloaded = new Dictionary<string, Action<GalleryPictureData>>();
		/// <summary>
		/// Null when the id was never loaded, and also when it was loaded but its JSON failed to
		/// parse, because RequestMediaData stores that null result.
		/// </summary>
		public GalleryPictureData getMedia(string mediaId) {
			GalleryPictureData mediaData = null;
			if(media.ContainsKey(mediaId)) {
				mediaData = media[mediaId];
			}
			return mediaData;
		}

		// fetch media attachment (full size picture)
		private Dictionary<string, bool> downloadingMediaAttachment = new Dictionary<string, bool>();
		/// <summary>
		/// Keyed by local image path rather than id, so each attachment of an image has its own
		/// flag and queue.
		/// </summary>
		private Dictionary<string, Action<string>> mediaAttachmentDownloaded = new Dictionary<string, Action<string>>();
		

		// get gallery tags 
		public void RequestGalleryTags(Action<Dictionary<string, string>> tagsUpdated) {
			if(galleryTags == null || galleryTags.Count == 0) {

                var tagsURL = newServerUrl + "tags/";
                var savedTagsPath = Path.Combine (GalleryDir(), "tags");
				
				// The callback is queued before the in-flight check, so a caller arriving during a
				// download is still answered when it finishes.
				tagsDownloaded += tagsUpdated;
				if(!downloadingTags) {
					downloadingTags = true;
                    DownloadFile.LoadWithEtag(new Uri(tagsURL), savedTagsPath, delegate(DownloadFile.DownloadStatus status) {
                        if(status == DownloadFile.DownloadStatus.Success || status == DownloadFile.DownloadStatus.NotModified) {
							// ParseTagsJSON reads the file at savedTagsPath, so on NotModified the
							// copy already on disk is parsed.
							galleryTags = ParseTagsJSON();
							tagsDownloaded(galleryTags);
							tagsDownloaded = null;
						}
						// Cleared on any status. On failure the queued callbacks remain, and the
						// next request starts a new download that answers them too.
						downloadingTags = false;
                    });
				} 
			} else {
				tagsUpdated(galleryTags);
			}	
		}

		// get gallery folders 
		public void RequestGalleryFolders(Action<List<GalleryFolderData>> foldersUpdated) {
			// Same scheme as the tags: an empty list triggers a download, and callers that arrive
			// while it runs are queued.
			if(galleryFolders == null || galleryFolders.Count == 0) {

                var foldersURL = newServerUrl + "folders";
                var savedFoldersPath = Path.Combine (GalleryDir(), "folders");

				foldersDownloaded += foldersUpdated;
				if(!downloadingFolders) {
					downloadingFolders = true;
                    DownloadFile.LoadWithEtag (new Uri(foldersURL), savedFoldersPath, delegate(DownloadFile.DownloadStatus status) {
                        if(status == DownloadFile.DownloadStatus.Success || status == DownloadFile.DownloadStatus.NotModified) {
							galleryFolders = ParseFoldersJSON();
							foldersDownloaded(galleryFolders);
							foldersDownloaded = null; 
						}
						downloadingFolders = false;
					});
				}
			} else {
				foldersUpdated(galleryFolders);
			}
		}

		public void RequestGalleryFolderMedia(string folderId, Action<List<string>> folderUpdated) {
			// A folder whose stored list is empty is fetched again on every call.
			if(!galleryFolderMedia.ContainsKey(folderId) || galleryFolderMedia[folderId].Count == 0) {

                var folderURL = newServerUrl + "folders/" + folderId;
                var savedFolderPath = FolderPath(folderId);

				// Covers the first callback for a folder and a queue cleared to null by an earlier
				// success; otherwise the callback is combined into the existing multicast
				// delegate.
				if(!folderMediaDownloaded.ContainsKey(folderId) || folderMediaDownloaded[folderId] == null) {
					folderMediaDownloaded[folderId] = folderUpdated;
				} else {
					folderMediaDownloaded[folderId] = folderMediaDownloaded[folderId] + folderUpdated;
				}

				if(!downloadingFolderMedia.ContainsKey(folderId) || !downloadingFolderMedia[folderId]) {
					downloadingFolderMedia[folderId] = true;

                    var newUrl = new System.Uri(folderURL);
                    UriHelper.ForceCanonicalPathAndQuery(newUrl);

                    DownloadFile.LoadWithEtag(newUrl, savedFolderPath, delegate(DownloadFile.DownloadStatus status) {
                        if(status == DownloadFile.DownloadStatus.Success || status == DownloadFile.DownloadStatus.NotModified) {
							// Replaces any earlier list. ParseFolderJSON reads
							// FolderPath(folderId), the same file the download wrote.
							galleryFolderMedia[folderId] = ParseFolderJSON(folderId);
							folderMediaDownloaded[folderId](galleryFolderMedia[folderId]); 
							folderMediaDownloaded[folderId] = null;
						}
						downloadingFolderMedia[folderId] = false;
					});
				}

			} else {
				folderUpdated(galleryFolderMedia[folderId]);
			}

		}

		// get media data by id 
		public void RequestMediaData(string mediaId, Action<GalleryPictureData> mediaDataUpdated) {
			// Only key presence is checked, so once an id has an entry, even a null one from a
			// failed parse, callers get it without a new download.
			if(!media.ContainsKey(mediaId)) {

                // The id is escaped for the URL but used raw as the local file name.
                // GalleryFilePath throws if that name resolves outside the gallery folder.
                var mediaURL = newServerUrl + Uri.EscapeDataString (mediaId);
                var savedPicturePath = GalleryFilePath(mediaId);

				if(!mediaDataDownloaded.ContainsKey(mediaId) || mediaDataDownloaded[mediaId] == null) {
					mediaDataDownloaded[mediaId] = mediaDataUpdated;
				} else {
					mediaDataDownloaded[mediaId] = mediaDataDownloaded[mediaId] + mediaDataUpdated;
				}

				if(!downloadingMediaData.ContainsKey(mediaId) || !downloadingMediaData[mediaId]) {
					downloadingMediaData[mediaId] = true;

                    DownloadFile.LoadWithEtag(new Uri(mediaURL), savedPicturePath, delegate(DownloadFile.DownloadStatus status) {
                        if(status == DownloadFile.DownloadStatus.Success || status == DownloadFile.DownloadStatus.NotModified) {
							// ParseMediaJSON reads ImagePath(mediaId), which resolves to the same
							// file as savedPicturePath.
							media[mediaId] = ParseMediaJSON(mediaId);
							mediaDataDownloaded[mediaId](media[mediaId]);
							mediaDataDownloaded[mediaId] = null;
						}
						downloadingMediaData[mediaId] = false;
					});
				}
            } else {
                mediaDataUpdated (media[mediaId]);
            }
		}

		// get media attachments by image id and attachment id (full size picture)
		public void RequestMediaAttachment(string imageId, string attachmentId, Action<string> mediaAttachmentUpdated) {

            // ImagePath reads media[imageId] to get the extension, so this throws unless
            // RequestMediaData has already stored non-null data for imageId.
            var imagePath = ImagePath(imageId, attachmentId);
            
            // Older cached files had no extension; this path finds them so they can be migrated.
            var legacyPath = ImagePathLegacy(imageId, attachmentId);

            var imagePathTemp = imagePath + "_tmp";
            var imageUrl = ImageUrl(imageId, attachmentId);
                        
            // A legacy file is renamed to the new path, or deleted if the new file already exists,
            // so only imagePath is used below.
            if(File.Exists(legacyPath)) {
                if(!File.Exists(imagePath)) {
                    File.Move(legacyPath, imagePath);
                } else {
                    File.Delete(legacyPath);
                }
            }

			// The presence of the final file is the only cache test; attachments have no in-memory
			// store.
			if(!File.Exists(imagePath)) {

                if(!mediaAttachmentDownloaded.ContainsKey(imagePath) || mediaAttachmentDownloaded[imagePath] == null) {
					mediaAttachmentDownloaded[imagePath] = mediaAttachmentUpdated;
				} else {
					mediaAttachmentDownloaded[imagePath] = mediaAttachmentDownloaded[imagePath] + mediaAttachmentUpdated;
				}
				if(!downloadingMediaAttachment.ContainsKey(imagePath) || !downloadingMediaAttachment[imagePath]) {
					downloadingMediaAttachment[imagePath] = true;

                    // Plain Load without an ETag. Data goes to the _tmp file and is moved to
                    // imagePath only on Success, so imagePath exists only after a finished
                    // download and a failure lets the next call retry.
                    DownloadFile.Load(new Uri(imageUrl), imagePathTemp, delegate(DownloadFile.DownloadStatus status) {
                        
						if(status == DownloadFile.DownloadStatus.Success) {
                            File.Move(imagePathTemp, imagePath);
                            mediaAttachmentDownloaded[imagePath](imagePath);
							mediaAttachmentDownloaded[imagePath] = null;
                        }
						
						downloadingMediaAttachment[imagePath] = false;
					});
				}

			} else {
                // Cached file: the callback runs synchronously, before this method returns.
                mediaAttachmentUpdated (imagePath);
            }
		}


		/* Additional functions */

		#region Additional functions

		private Dictionary<string, string> ParseTagsJSON() {
			// Expects an object whose rows array holds objects with key (the tag) and id. Bad JSON
			// or a missing piece throws, is logged, and yields only the rows added before the
			// error.
			var tagsPath = Path.Combine(GalleryDir(), "tags");
			Dictionary<string, string> tags = new Dictionary<string, string>();
			string json = null;
			try {
				json = Utils.ReadAllText(tagsPath);
				var dict = Json.Deserialize(json) as Dictionary<string, object>;
				var rows = dict["rows"] as List<System.Object>;
				if(rows != null) {
					foreach(IDictionary row in rows) {
						string tag = row["key"] as string;
						string id = row["id"] as string;
						// Example: "folder_2_abc def" loses its prefix and is escaped to
						// "abc%20def".
						if(id.StartsWith("folder_2_")) {
							id = id.Remove(0, "folder_2_".Length);
						}
						// If a tag appears twice, the last row's id wins.
						tags[tag] = Uri.EscapeDataString(id);
					}
				}

			} catch (Exception ) {
				UnityEngine.Debug.Log("Gallery provider: can't parse tags");
			}
			return tags;
		}


		/// <summary>
		/// Each row gives a folder: id (with the same prefix stripped), key as its tag and value as
		/// its cover id.
		/// </summary>
		private List<GalleryFolderData> ParseFoldersJSON() {
			var foldersPath = Path.Combine(GalleryDir(), "folders");
			List<GalleryFolderData> folders = new List<GalleryFolderData>();
			string json = null;
			try {
                
                json = Utils.ReadAllText(foldersPath);

				var dict = Json.Deserialize(json) as Dictionary<string, object>;
				var rows = dict["rows"] as List<System.Object>;
				
				if(rows != null) {
					foreach(IDictionary row in rows) {

						string tag  	 = row["key"]   as string;
						string coverId   = row["value"] as string;
						string id 		 = row["id"] as string;
						

						if(id.StartsWith("folder_2_")) {
							id = id.Remove(0, "folder_2_".Length);
						}

						folders.Add(new GalleryFolderData(id, tag, coverId));
					}
				}

			} catch (Exception ) {
				UnityEngine.Debug.Log("Gallery provider: can't parse tags");
			}
			return folders;
		}

		/// <summary>
		/// Keeps each row's id in file order, with duplicates kept.
		/// </summary>
		private List<string> ParseFolderJSON(string folderID) {
			var folderPath = FolderPath(folderID);
			List<string> folderMedia = new List<string>();
			string json = null;
			try {
                json = Utils.ReadAllText(folderPath);

				var dict = Json.Deserialize(json) as Dictionary<string, object>;

				var rows = dict["rows"] as List<System.Object>;
				if(rows != null) {
					foreach(IDictionary row in rows) {

						string imageId = row["id"] as string;

						folderMedia.Add(imageId);
					}
				}
			} catch (Exception ) {
				UnityEngine.Debug.Log("Gallery provider: can't parse folder json");
			}
			return folderMedia;
		}

		private GalleryPictureData ParseMediaJSON(string mediaId) {
            // ImagePath(id) is GalleryFilePath(id), the file RequestMediaData saved to.
            var mediaPath = ImagePath(mediaId);

			GalleryPictureData mediaData = null;
			string json = null;
			try {
                json = Utils.ReadAllText(mediaPath);

				var dict = Json.Deserialize(json) as Dictionary<string, object>;

				// description data

                var data = dict["data"] as Dictionary<string, object>;

                // The keys of _attachments name the formats, and each value must be an object
                // holding content_type.
                var attachments = dict["_attachments"] as Dictionary<string, object>;

                var photoId = dict["_id"] as string;

				string name =  null;
				string description = null;
				string copyright = null;  

				if(data.ContainsKey("name")) {
					name = data["name"] as string;
				}
				if(data.ContainsKey("description")) {
					description = data["description"] as string;
				}
				if(data.ContainsKey("copyright")) {
					copyright = data["copyright"] as string;
				}

				List<Evrerel.MathLib.Vector2I> formats = new List<Evrerel.MathLib.Vector2I>();
                var formatToContentType = new Dictionary<string, string>();
				foreach (string formatName in attachments.Keys) {
					
					// "640x480" gives size (640,480). A key without exactly one 'x' is skipped
					// entirely, and "axb" gets a content type but no size.
					var dims = formatName.Split('x');

					if(dims.Length != 2) {
						continue;
					}

					Evrerel.MathLib.Vector2I size = new Evrerel.MathLib.Vector2I();
					if(Int32.TryParse(dims[0], out size.x) && Int32.TryParse(dims[1], out size.y)) {
						formats.Add(size);
					}

                    // A format value that is not an object, or has no content_type, throws. The
                    // whole result is then logged and returned as null.
                    formatToContentType[formatName] = (attachments[formatName] as Dictionary<string, object>)["content_type"] as string;

				}

                // Reached only when every attachment key was processed without error.
                mediaData = new GalleryPictureData(photoId, formats.ToArray(), formatToContentType, name, description, copyright); 

			} catch (Exception e) {
				UnityEngine.Debug.Log("Gallery provider: can't parse folder json "+e.Message);
			}
			return mediaData;
		}

		private string _galleryDir = null;
		/// <summary>
		/// The path is computed and the folder created once, then reused for every later call.
		/// </summary>
		private string GalleryDir() {
			if(_galleryDir == null) {
				_galleryDir    = Path.Combine (UnityEngine.Application.temporaryCachePath, "Gallery");
				if(!Directory.Exists(_galleryDir)) { 
					Directory.CreateDirectory (_galleryDir);
				}
			}
			
			return _galleryDir;
		}

        public  string ImageUrl(string imageId, string attachmentId)
        {
            return cdnUrl + imageId + "/" + attachmentId;
        }

        public string ImagePath(string imageId)
        {
            return GalleryFilePath(imageId);
        }

        public string ImagePath(string imageId, string attachmentId)
        {
           // The extension comes from the loaded media data for imageId, so this overload requires
           // that entry to be present and non-null in media.
           return GalleryFilePath(imageId + "_" + attachmentId + media[imageId].Extension(attachmentId));
        }

        public string ImagePathLegacy(string imageId, string attachmentId)
        {
            // Same name without the extension, as files were stored before.
            return GalleryFilePath(imageId + "_" + attachmentId);
        }

        public string FolderPath(string id)
        {
            return GalleryFilePath(id);
        }

        /// <summary>
        /// Throws ArgumentException unless the name resolves strictly inside the gallery folder.
        /// "../x" escapes the folder, and "." resolves to the folder itself, which is no longer
        /// than dir. The trailing separator on dir keeps a sibling such as Gallery2 from passing
        /// the prefix test.
        /// </summary>
        private string GalleryFilePath(string name)
        {
            var dir = Path.GetFullPath(GalleryDir()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(GalleryDir(), name));
            if (!fullPath.StartsWith(dir, StringComparison.Ordinal) || fullPath.Length <= dir.Length) {
                throw new ArgumentException("Gallery file name points outside the gallery folder: " + name);
            }
            // Returns the combined path, not the normalised one used for the check.
            return Path.Combine(GalleryDir(), name);
        }

		#endregion
    }

}
