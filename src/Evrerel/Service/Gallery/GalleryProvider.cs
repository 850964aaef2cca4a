/*
 * Caches gallery metadata and image files, both on disk and in memory, through one lazily created
 * shared instance. Each Request method hands back cached data at once when it has it. Otherwise it
 * queues the caller's callback under a key and starts a download only when none is flagged for
 * that key. On completion it parses the file from the Gallery folder under
 * Application.temporaryCachePath, stores the result, then invokes and clears the queued callbacks.
 * Tags map to folder ids, folders list media ids, and media items describe attachments. An
 * attachment's file path needs its media item, so RequestMediaData for an image must complete
 * before RequestMediaAttachment can name the file.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Evrerel.Network;
using MiniJSON;
using UnityEngine;

namespace Evrerel.Service.Gallery
{
    public class GalleryProvider
    {
        private static GalleryProvider instance = null;

        /// <summary>
        /// True from the start of a tags download until its completion callback runs. While it is
        /// set, further requests only add their callback to tagsDownloaded.
        /// </summary>
        private bool downloadingTags = false;
        /// <summary>
        /// Multicast delegate that collects every caller waiting on the pending tags download. It
        /// is cleared only after the file has been parsed.
        /// </summary>
        private Action<Dictionary<string, string>> tagsDownloaded;

        private bool downloadingFolders = false;
        private Action<List<GalleryFolderData>> foldersDownloaded;

        private string _galleryDir;

        private string newServerUrl = "http://gallery.example/-/";
        private string cdnUrl = "http://cdn.gallery.example/gallery-v2/";

        private Dictionary<string, string> galleryTags = new Dictionary<string, string>();

        private List<GalleryFolderData> galleryFolders = new List<GalleryFolderData>();
        /// <summary>
        /// Maps a folder id to its ordered media ids; filled by RequestGalleryFolderMedia.
        /// </summary>
        private Dictionary<string, List<string>> galleryFolderMedia = new Dictionary<string, List<string>>();

        /// <summary>
        /// Maps a media id to its parsed item. An entry can hold null when its JSON failed to
        /// parse, and such an entry still counts as cached.
        /// </summary>
        private Dictionary<string, MediaItem> media = new Dictionary<string, MediaItem>();

        /// <summary>
        /// These per-key flag and callback-queue pairs follow the same pattern as the tags pair,
        /// keyed by folder id, media id and attachment file path respectively.
        /// </summary>
        private Dictionary<string, bool> downloadingFolderMedia = new Dictionary<string, bool>();
        private Dictionary<string, Action<List<string>>> folderMediaDownloaded = new Dictionary<string, Action<List<string>>>();

        private Dictionary<string, bool> downloadingMediaData = new Dictionary<string, bool>();
        private Dictionary<string, Action<MediaItem>> mediaDataDownloaded = new Dictionary<string, Action<MediaItem>>();

        private Dictionary<string, bool> downloadingMediaAttachment = new Dictionary<string, bool>();
        private Dictionary<string, Action<string>> mediaAttachmentDownloaded = new Dictionary<string, Action<string>>();

        public static GalleryProvider Instance
        {
            get
            {
                // Created on first access and never replaced, so cached data persists for as long
                // as the static field lives.
                if (instance == null)
                {
                    instance = new GalleryProvider();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns the folder id stored for a tag, already percent-escaped by ParseTagsJSON.
        /// Returns null before the tags load or for an unknown tag.
        /// </summary>
        public string getFolderId(string tag)
        {
            string result = null;

            if (galleryTags.ContainsKey(tag))
            {
                result = galleryTags[tag];
            }

            return result;
        }

        public bool hasTags()
        {
            bool result = false;
            if (galleryTags != null && galleryTags.Count > 0)
            {
                result = true;
            }

            return result;
        }

        public List<string> getFolderMedia(string folderId)
        {
            List<string> result = null;

            // Returns null until RequestGalleryFolderMedia has completed for this folderId.
            if (galleryFolderMedia.ContainsKey(folderId))
            {
                result = galleryFolderMedia[folderId];
            }

            return result;
        }

        public MediaItem getMedia(string mediaId)
        {
            MediaItem result = null;

            if (media.ContainsKey(mediaId))
            {
                result = media[mediaId];
            }

            return result;
        }

        // Tags
        public void RequestGalleryTags(Action<Dictionary<string, string>> tagsUpdated)
        {
            // An empty cache counts as not loaded, so a download that yielded no tags is retried
            // on the next request.
            if (galleryTags == null || galleryTags.Count == 0)
            {
                string serverUrl = newServerUrl + "tags/";

                string tagPath = Path.Combine(GalleryDir(), "tags");

                // The callback is queued before the flag check, so a caller arriving during a
                // pending download is served by that download's completion.
                tagsDownloaded += tagsUpdated;

                if (!downloadingTags)
                {
                    downloadingTags = true;

                    DownloadFile.LoadWithEtag(new Uri(serverUrl), tagPath, new DownloadFile.CompleteDelegate((DownloadFile.DownloadStatus status) =>
                    {
                        // The file is parsed whenever it exists, even after a failed download, so
                        // a copy left by an earlier run is used. With no file, callbacks stay
                        // queued and the flag below resets, so the next request starts a new
                        // download that also serves them.
                        if (status == DownloadFile.DownloadStatus.Done ||
                        status == DownloadFile.DownloadStatus.NotModified ||
                        File.Exists(tagPath))
                        {
                            // parse tags JSON
                            galleryTags = ParseTagsJSON();

                            tagsDownloaded(galleryTags);

                            tagsDownloaded = null;
                        }

                        downloadingTags = false;
                    }), false);
                }
            }
            else
            {
                tagsUpdated(galleryTags);
            }
        }

        // folders
        public void RequestGalleryFolders(Action<List<GalleryFolderData>> foldersUpdated)
        {
            // Same flow as the tags request; an empty folder list is fetched again on every
            // request.
            if (galleryFolders == null || galleryFolders.Count == 0)
            {
                string serverUrl = newServerUrl + "folders";

                string path = Path.Combine(GalleryDir(), "folders");

                foldersDownloaded += foldersUpdated;

                if (!downloadingFolders)
                {
                    downloadingFolders = true;

                    DownloadFile.LoadWithEtag(new Uri(serverUrl), path, new DownloadFile.CompleteDelegate((DownloadFile.DownloadStatus status) =>
                    {
                        if (status == DownloadFile.DownloadStatus.Done ||
                        status == DownloadFile.DownloadStatus.NotModified ||
                        File.Exists(path))
                        {
                            // parse folders JSON
                            galleryFolders = ParseFoldersJSON();

                            foldersDownloaded(galleryFolders);
                            foldersDownloaded = null;
                        }

                        downloadingFolders = false;
                    }), false);
                }
            }
            else
            {
                foldersUpdated(galleryFolders);
            }
        }

        // folder Media
        public void RequestGalleryFolderMedia(string folderId, Action<List<string>> folderUpdated)
        {
            // A folder whose media list came back empty is treated as uncached and is downloaded
            // again.
            if (!galleryFolderMedia.ContainsKey(folderId) || galleryFolderMedia[folderId].Count == 0)
            {
                string serverUrl = newServerUrl + "folders/" + folderId;

                // FolderPath throws ArgumentException for an id that resolves outside the gallery
                // directory, before any callback is queued or any flag is set.
                string path = FolderPath(folderId);

                // A missing or cleared entry starts a fresh delegate; otherwise the callback joins
                // the queue for the pending download.
                if(!folderMediaDownloaded.ContainsKey(folderId) || folderMediaDownloaded[folderId] == null)
                {
                    folderMediaDownloaded[folderId] = new Action<List<string>>(folderUpdated);
                }
                else
                {
                    folderMediaDownloaded[folderId] += folderUpdated;
                }

                if (!downloadingFolderMedia.ContainsKey(folderId) || !downloadingFolderMedia[folderId])
                {
                    downloadingFolderMedia[folderId] = true;

                    Uri uri = new Uri(serverUrl);

                    UriHelper.ForceCanonicalPathAndQuery(uri);

                    DownloadFile.LoadWithEtag(uri, path, new DownloadFile.CompleteDelegate((DownloadFile.DownloadStatus status) =>
                    {
                        if (status == DownloadFile.DownloadStatus.Done ||
                        status == DownloadFile.DownloadStatus.NotModified ||
                        File.Exists(path))
                        {
                            // parse folder JSON
                            galleryFolderMedia[folderId] = ParseFolderJSON(folderId);

                            // Every queued caller for this folder receives the same list instance
                            // that stays in galleryFolderMedia.
                            folderMediaDownloaded[folderId](galleryFolderMedia[folderId]);
                            folderMediaDownloaded[folderId] = null;
                        }

                        downloadingFolderMedia[folderId] = false;
                    }), false);
                }
            }
            else
            {
                folderUpdated(galleryFolderMedia[folderId]);
            }
        }

        // media
        public void RequestMediaData(string mediaId, Action<MediaItem> mediaDataUpdated, Action errorLoading = null)
        {
            // Any present key, including one mapped to null after a failed parse, is answered from
            // memory without touching disk or network.
            if (!media.ContainsKey(mediaId))
            {
                string serverUrl = newServerUrl + Uri.EscapeDataString(mediaId);

                string path = CachePath(mediaId);

                if (!mediaDataDownloaded.ContainsKey(mediaId) || mediaDataDownloaded[mediaId] == null)
                {
                    mediaDataDownloaded[mediaId] = new Action<MediaItem>(mediaDataUpdated);
                }
                else
                {
                    mediaDataDownloaded[mediaId] += mediaDataUpdated;
                }

                if (!downloadingMediaData.ContainsKey(mediaId) || !downloadingMediaData[mediaId])
                {
                    // A JSON file already on disk is parsed synchronously with no download. Queued
                    // callers are therefore called before this method returns, and on this path
                    // the file is never fetched again.
                    if(File.Exists(path))
                    {
                        media[mediaId] = ParseMediaJSON(mediaId);
                        mediaDataDownloaded[mediaId](media[mediaId]);
                        mediaDataDownloaded[mediaId] = null;
                    }
                    else
                    {
                        downloadingMediaData[mediaId] = true;

                        DownloadFile.LoadWithEtag(new Uri(serverUrl), path, new DownloadFile.CompleteDelegate((DownloadFile.DownloadStatus status) =>
                        {
                            // Done and NotModified parse the file. LoadingError reports through
                            // errorLoading and still parses an older file if one exists. Any other
                            // status leaves the callbacks queued for a later request.
                            bool loadCompleted = false;

                            if(status == DownloadFile.DownloadStatus.Done || status == DownloadFile.DownloadStatus.NotModified)
                            {
                                loadCompleted = true;
                            }
                            else if(status == DownloadFile.DownloadStatus.LoadingError)
                            {
                                // Only the errorLoading of the request that started this download
                                // is captured. Callers that joined the queue later get no error
                                // notification.
                                if(errorLoading != null)
                                {
                                    errorLoading();
                                }

                                if(File.Exists(path))
                                {
                                    loadCompleted = true;
                                }
                            }

                            if (loadCompleted)
                            {
                                // parse Media JSON
                                media[mediaId] = ParseMediaJSON(mediaId);

                                mediaDataDownloaded[mediaId](media[mediaId]);
                                mediaDataDownloaded[mediaId] = null;                                
                            }

                            downloadingMediaData[mediaId] = false;
                        }), false);
                    }
                }
            }
            else
            {
                mediaDataUpdated(media[mediaId]);
            }
        }

        // media Attachment
        public void RequestMediaAttachment(string imageId, string attachmentId, Action<string> mediaAttachmentUpdated)
        {
            // This is null when RequestMediaData has not yet stored an item for imageId, since the
            // file extension comes from that item.
            string imagePath = ImagePath(imageId, attachmentId);

            // Example: imageId abc, attachmentId thumb and an Extension of .jpg give
            // abc_thumb.jpg, a temporary abc_thumb.jpg_tmp, and the legacy name abc_thumb with no
            // extension.
            string imagePathLegacy = ImagePathLegacy(imageId, attachmentId);
            string imagePathTemp = imagePath + "_tmp";

            string serverUrl = ImageUrl(imageId, attachmentId);

            // A file under the legacy extensionless name is renamed to the current name, or
            // deleted when the current file already exists, so each attachment ends up in a single
            // file.
            if (File.Exists(imagePathLegacy))
            {
                if (!File.Exists(imagePath))
                {
                    File.Move(imagePathLegacy, imagePath);
                }
                else
                {
                    File.Delete(imagePathLegacy);
                }
            }
            
            if (!File.Exists(imagePath))
            {
                if (!mediaAttachmentDownloaded.ContainsKey(imagePath) || mediaAttachmentDownloaded[imagePath] == null)
                {
                    mediaAttachmentDownloaded[imagePath] = new Action<string>(mediaAttachmentUpdated);
                }
                else
                {
                    mediaAttachmentDownloaded[imagePath] += mediaAttachmentUpdated;
                }

                if (!downloadingMediaAttachment.ContainsKey(imagePath) || !downloadingMediaAttachment[imagePath])
                {
                    downloadingMediaAttachment[imagePath] = true;

                    // The download writes to the temporary path and is moved into place only after
                    // Done. So imagePath exists only for completed downloads, and the File.Exists
                    // check above never picks up a partial file.
                    DownloadFile.Load(new Uri(serverUrl), imagePathTemp, new DownloadFile.CompleteDelegate((DownloadFile.DownloadStatus status) =>
                    {
                        if (status == DownloadFile.DownloadStatus.Done)
                        {
                            // If the move throws, for example because a file already sits at
                            // imagePath, the error is logged and the queued callbacks stay queued.
                            try
                            {
                                if (File.Exists(imagePathTemp))
                                {
                                    File.Move(imagePathTemp, imagePath);

                                    mediaAttachmentDownloaded[imagePath](imagePath);
                                    mediaAttachmentDownloaded[imagePath] = null;
                                }
                            }
                            catch (Exception)
                            {
                                Debug.LogError("RequestMediaAttachment: " + imagePathTemp);
                            }
                        }

                        // The flag is reset for every status, so a failed download can be retried
                        // by the next request.
                        downloadingMediaAttachment[imagePath] = false;
                    }));
                }
            }
            else
            {
                mediaAttachmentUpdated(imagePath);
            }
        }

        // Helpers
        private Dictionary<string, string> ParseTagsJSON()
        {
            // Expects a root object whose rows list holds objects with key (the tag) and id (the
            // folder). Any exception, such as a missing file, bad JSON or a row without an id,
            // stops parsing and returns the tags read so far.
            string path = Path.Combine(GalleryDir(), "tags");

            Dictionary<string, string> galleryTags = new Dictionary<string, string>();

            string jsonPath = null;

            try
            {
                jsonPath = Utils.ReadAllText(path);

                IDictionary rootJson = Json.Deserialize(jsonPath) as Dictionary<string, object>;
                IList rows = rootJson["rows"] as List<object>;

                if (rows != null)
                {
                    foreach (IDictionary rowJSON in rows)
                    {
                        string tag = rowJSON["key"] as string;
                        string id = rowJSON["id"] as string;

                        if (id.StartsWith("folder_2_")) // remove new folders prefix
                        {
                            id = id.Remove(0, "folder_2_".Length);
                        }

                        // Example: key moon with id folder_2_a b stores moon -> a%20b, so the id
                        // can be concatenated into a URL and a file name by
                        // RequestGalleryFolderMedia. A repeated key keeps its last row.
                        galleryTags[tag] = Uri.EscapeDataString(id);
                    }
                }
            }
            catch (Exception)
            {
                Debug.Log("Gallery provider: can't parse tags");
            }

            return galleryTags;
        }

        private List<GalleryFolderData> ParseFoldersJSON()
        {
            // Each row's id, key and value become the folder's id, key and tag; unlike
            // ParseTagsJSON, the id is not escaped. A parse error returns the folders read so far.
            string path = Path.Combine(GalleryDir(), "folders");

            List<GalleryFolderData> galleryFolders = new List<GalleryFolderData>();

            string jsonPath = null;

            try
            {
                jsonPath = Utils.ReadAllText(path);

                IDictionary rootJson = Json.Deserialize(jsonPath) as Dictionary<string, object>;
                IList rows = rootJson["rows"] as List<object>;

                if (rows != null)
                {
                    foreach (IDictionary rowJSON in rows)
                    {
                        string key = rowJSON["key"] as string;
                        string tag = rowJSON["value"] as string;
                        string id = rowJSON["id"] as string;

                        if (id.StartsWith("folder_2_")) // remove new folders prefix
                        {
                            id = id.Remove(0, "folder_2_".Length);
                        }

                        galleryFolders.Add(new GalleryFolderData(id, key, tag));
                    }
                }
            }
            catch (Exception)
            {
                Debug.Log("Gallery provider: can't parse tags");
            }

            return galleryFolders;
        }

        private List<string> ParseFolderJSON(string folderID)
        {
            string path = FolderPath(folderID);
            // Collects row ids in file order, duplicates included. The result is empty, not null,
            // when the file is missing or malformed.
            List<string> folderMedia = new List<string>();
            string jsonPath = null;

            try
            {
                jsonPath = Utils.ReadAllText(path);

                IDictionary rootJson = Json.Deserialize(jsonPath) as Dictionary<string, object>;
                IList rows = rootJson["rows"] as List<object>;

                if (rows != null)
                {
                    foreach (IDictionary rowJSON in rows)
                    {
                        string id = rowJSON["id"] as string;

                        folderMedia.Add(id);
                    }
                }
            }
            catch (Exception)
            {
                Debug.Log("Gallery provider: can't parse folder json");
            }

            return folderMedia;
        }

        private MediaItem ParseMediaJSON(string mediaId)
        {
            // Reads the same file that RequestMediaData downloads, since both resolve
            // CachePath(mediaId). Returns null on any exception.
            string path = ImagePath(mediaId);

            MediaItem item = null;

            string jsonPath = null;

            try
            {
                jsonPath = Utils.ReadAllText(path);

                Dictionary<string, object> data = Json.Deserialize(jsonPath) as Dictionary<string, object>;

                item = new MediaItem(data);
            }
            catch (Exception ex)
            {
                Debug.LogError("Gallery provider: can't parse folder json " + ex.Message);
            }

            return item;
        }

        private string GalleryDir()
        {
            // The directory is computed and created only once; if it is removed later, this method
            // does not recreate it.
            if(_galleryDir == null)
            {
                _galleryDir = Path.Combine(Application.temporaryCachePath, "Gallery");

                if (!Directory.Exists(_galleryDir))
                {
                    Directory.CreateDirectory(_galleryDir);
                }
            }

            return _galleryDir;
        }

        private string CachePath(string name)
        {
            // Both paths are normalized before comparing, so a name with .. segments or a rooted
            // name cannot leave the gallery directory. Example: base /c/Gallery and name ../x
            // resolve to /c/x, which lacks the prefix /c/Gallery/ and throws. The trailing
            // separator also rejects a sibling such as /c/Gallery2/x.
            string baseDir = Path.GetFullPath(GalleryDir());
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, name));

            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid gallery item name: " + name);
            }

            // The returned path is the combination before normalization, which points to the same
            // file that was checked.
            return Path.Combine(GalleryDir(), name);
        }

        public string ImageUrl(string imageId, string attachmentId)
        {
            // Plain concatenation; neither id is escaped here.
            return cdnUrl + imageId + "/" + attachmentId;
        }

        public string ImagePath(string imageId)
        {
            return CachePath(imageId);
        }

        public string ImagePath(string imageId, string attachmentId)
        {
            // The extension comes from the cached item, so this returns null until
            // RequestMediaData has stored it.
            if(media.ContainsKey(imageId))
            {
                return CachePath(imageId + "_" + attachmentId + media[imageId].Extension(attachmentId));
            }

            return null;
        }

        public string ImagePathLegacy(string imageId, string attachmentId)
        {
            return CachePath(imageId + "_" + attachmentId);
        }

        public string FolderPath(string id)
        {
            return CachePath(id);
        }
    }
}
