/*
 * Loads a picture gallery description from a server and caches picture files in a folder under the
 * app's temporary cache. UpdateGallery needs the tag table, which maps a gallery name to an id.
 * UpdateGalleryTags fetches that table into galleryTags, and UpdateGallery then downloads the
 * gallery's JSON, which ParseJSONGallery turns into galleryDescription entries before raising
 * galleryUpdated. DownloadIfRequired looks a picture up in galleryDescription, picks a size
 * through imageUrl, downloads to a temporary path, renames the file to its final path and calls
 * every waiting callback. Static helpers size thumbnails, placeholders and full images from the
 * device type and screen shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using Evrerel.Interface;
using Evrerel.Network;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class GalleryProvider
    {

        /// <summary>
        /// Filled by ParseJSONGallery and cleared by each UpdateGallery call. imageUrl looks
        /// pictures up here by id, so a picture must be listed before it can be downloaded.
        /// </summary>
        public List<GalleryPictureData> galleryDescription = new List<GalleryPictureData>();
        /// <summary>
        /// Maps a gallery name to the id string used in the gallery request path. An empty table
        /// makes UpdateGallery fetch the tags first.
        /// </summary>
        public Dictionary<string, string> galleryTags = new Dictionary<string, string>();
        string newServerUrl = "http://gallery.example/-/";
        string cdnUrl = "http://cdn.example/-/";


        // hashset содержит пути на файлы загружаемые в настоящее время. чтобы не стригернуть загрузку дважды
        public HashSet<string> downloadingItems = new HashSet<string>();
        /// <summary>
        /// Keyed by the temporary file path, like downloadingItems. Entries are kept after their
        /// download finishes and collect callbacks for any later download of the same path.
        /// </summary>
        public Dictionary<string, PictureDownloadCallback> downloadCompleteCallbacks = new Dictionary<string, PictureDownloadCallback>();

        public Action galleryTagsUpdated;
        /// <summary>
        /// ParseJSONGallery calls this directly, so a handler must be attached before a gallery is
        /// parsed.
        /// </summary>
        public Action<string> galleryUpdated;
        /// <summary>
        /// Holds the deferred UpdateGallery call currently hooked to galleryTagsUpdated, so that a
        /// newer call can unhook it.
        /// </summary>
        private Action pendingGalleryUpdate;

        //singleton
        private static GalleryProvider instance;
        public static GalleryProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GalleryProvider();
                }
                return instance;
            }
        }

        /// <summary>
        /// Clears the tag table at once. It is refilled only when the download completes; any other
        /// status leaves it empty.
        /// </summary>
        public void UpdateGalleryTags()
        {
            galleryTags.Clear();
            string tag_url = newServerUrl + "tags/";
            string tag_path = Path.Combine(GalleryDir(), "tags");
            DownloadFile.EnqueueLoad(new Uri(tag_url), tag_path, delegate(DownloadFile.DownloadStatus status)
            {
                if (status == DownloadFile.DownloadStatus.COMPLETE)
                {
                    ParseJSONGalleryTags(tag_path);
                }
            }
                );
        }


        /// <summary>
        /// Expects an object whose rows array holds entries with key and value. A numeric value
        /// such as 42 becomes the string 42, and a later duplicate key overwrites the earlier one.
        /// Any exception, such as a missing key or a row that is not an object, is logged and stops
        /// parsing; the tags read so far are kept and galleryTagsUpdated is not raised.
        /// </summary>
        void ParseJSONGalleryTags(string path)
        {
            string json = null;
            try
            {
                json = Utils.ReadAllText(path);
                Dictionary<string, object> tagsList = Json.Deserialize(json) as Dictionary<string, object>;
                if (tagsList == null) return;
                List<object> rows = tagsList["rows"] as List<object>;
                if (rows != null)
                {
                    foreach (Dictionary<string, object> item in rows)
                    {
                        string key = item["key"] as string;
                        string value = Convert.ToInt32(item["value"]).ToString();
                        galleryTags[key] = value;
                    }
                }
                // Raised even when rows is missing or empty.
                if (galleryTagsUpdated != null) { galleryTagsUpdated(); }
            }
            catch (Exception)
            {
                Debug.Log("Gallery provider: can't parse tags");
            }
        }


        /// <summary>
        /// Clears the picture list first, so listeners see an empty list until the new gallery has
        /// been parsed.
        /// </summary>
        public void UpdateGallery(string objectGalleryName)
        {
            galleryDescription.Clear();
            // Without tags the gallery id can't be resolved, so it re-runs itself once tags
            // arrive. Only the latest call while tags are empty stays registered, and it removes itself when run.
            if (galleryTags.Count == 0)
            {
                if (pendingGalleryUpdate != null) { galleryTagsUpdated -= pendingGalleryUpdate; }
                pendingGalleryUpdate = (() => { galleryTagsUpdated -= pendingGalleryUpdate; pendingGalleryUpdate = null; UpdateGallery(objectGalleryName); });
                galleryTagsUpdated += pendingGalleryUpdate;
                UpdateGalleryTags();
                return;
            }
            // A name that is missing from the tag table ends the call silently: the list stays
            // empty and galleryUpdated is not raised.
            if (galleryTags.ContainsKey(objectGalleryName))
            {
                string gallery_url = newServerUrl + "inodes/" + galleryTags[objectGalleryName];
                // The gallery JSON is cached as the gallery name plus .json in the gallery folder
                // and is parsed from that file.
                string json_path = Path.Combine(GalleryDir(), objectGalleryName + ".json");
                DownloadFile.EnqueueLoad(new Uri(gallery_url), json_path, delegate(DownloadFile.DownloadStatus status)
                {
                    if (status == DownloadFile.DownloadStatus.COMPLETE)
                    {
                        ParseJSONGallery(json_path, objectGalleryName);
                    }
                }
                    );
            }
        }



        void ParseJSONGallery(string path, string objectGalleryName)
        {
            string json = null;
            try
            {
                json = Utils.ReadAllText(path);
                Dictionary<string, object> fullGallery = Json.Deserialize(json) as Dictionary<string, object>;
                if (fullGallery == null) return;
                List<object> rows = fullGallery["rows"] as List<object>;
                if (rows != null)
                {
                    foreach (Dictionary<string, object> item in rows)
                    {
						Dictionary<string, object> doc = item.ContainsKey("doc") ? item["doc"] as Dictionary<string, object> : null;
						Dictionary<string, object> attachments = (doc != null && doc.ContainsKey("_attachments")) ? doc["_attachments"] as Dictionary<string, object> : null;
						if (attachments == null) {
                            continue;
                        }
						if (attachments.ContainsKey("video")) {
                            continue;
                        }
                        string id = item["id"] as string;
                        // A null id skips this check, so the row is kept with a null id.
                        if (id != null && !IsInGalleryDir(id))
                        {
                            continue;
                        }
                        string name = null;
                        string description = null;
                        string copyright = null;
                        if (doc.ContainsKey("name"))
                        {
                            name = doc["name"] as string;
                        }
                        if (doc.ContainsKey("description"))
                        {
                            description = doc["description"] as string;
                        }
                        if (doc.ContainsKey("copyright"))
                        {
                            copyright = doc["copyright"] as string;
                        }
                        // Attachment keys name the stored sizes. The key 1024x768 splits into 1024
                        // and 768. A key such as original has one part and is skipped, and ax768
                        // fails to parse and is skipped.
                        List<int[]> sizes = new List<int[]>();
                        foreach (string s in attachments.Keys)
                        {
                            string[] s2 = s.Split(new char[] { 'x' });
                            if (s2.Length != 2)
                            {
                                continue;
                            }
                            int[] size = new int[2];
                            if (int.TryParse(s2[0], out size[0]) && int.TryParse(s2[1], out size[1]))
                            {
                                sizes.Add(size);
                            }
                        }
                        if (sizes.Count == 0)
                        {
                            continue;
                        }
                        galleryDescription.Add(new GalleryPictureData(id, sizes.ToArray(), name, description, copyright));
                    }
                }
                galleryUpdated(objectGalleryName);
            }
            catch (Exception)
            {
                Debug.Log("Gallery provider: can't parse json");
            }
        }


        /// <summary>
        /// Builds the path from the id. For id abc this gives abc.jpg for the full image and
        /// abc_thumb.jpg for the thumbnail, or abc_temp.jpg and abc_thumb_temp.jpg while
        /// downloading. Thumbnails and full images are therefore cached independently.
        /// </summary>
        public static string imagePath(string imageId, bool isThumb, bool isTemp)
        {
            string p = Path.Combine(GalleryDir(), imageId);
            if (isThumb)
            {
                if (isTemp)
                {
                    p += "_thumb_temp.jpg";
                }
                else
                {
                    p += "_thumb.jpg";
                }
            }
            else
            {
                if (isTemp)
                {
                    p += "_temp.jpg";
                }
                else
                {
                    p += ".jpg";
                }
            }
            return p;
        }


        /// <summary>
        /// Returns true only when the name, resolved against the gallery folder, stays inside it.
        /// The base path gets exactly one trailing separator, so a sibling folder such as Gallery2
        /// fails the prefix test. A name like ../x resolves outside and fails, and paths that
        /// GetFullPath rejects also return false.
        /// </summary>
        static bool IsInGalleryDir(string name)
        {
            try
            {
                string baseDir = Path.GetFullPath(GalleryDir()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(GalleryDir(), name));
                return full.StartsWith(baseDir, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }


        static string _galleryDir;
		/// <summary>
		/// Resolved once under Application.temporaryCachePath and created if missing. Later calls
		/// reuse the cached path.
		/// </summary>
		static string GalleryDir()
        {
            if (_galleryDir == null)
            {
				_galleryDir = Path.Combine(Application.temporaryCachePath, "Gallery");
                if (!Directory.Exists(_galleryDir))
                {
                    Directory.CreateDirectory(_galleryDir);
                }
            }
            return _galleryDir;
        }


        private static Vector2? _thumbSize;
        /// <summary>
        /// Thumbnail edge in design units: 119 on tablets and 98 otherwise, fixed at first access.
        /// imageUrl scales it by Utils.PixelScale(1) to get pixels.
        /// </summary>
        public static Vector2 ThumbSize
        {
            get
            {
                if (_thumbSize == null)
                {

                    float thumbSize = 0;
                    if (Device.IsTablet)
                    {
                        thumbSize = 119;
                    }
                    else
                    {
                        thumbSize = 98;
                    }
                    _thumbSize = new Vector2(thumbSize, thumbSize);
                }
                return _thumbSize.Value;
            }
        }

        private static Vector2? _dummythumbSize;
        /// <summary>
        /// Placeholder thumbnail size, chosen from ScreenProportions at first access. Its width
        /// also names the thumbnail placeholder resource.
        /// </summary>
        public static Vector2 DummyThumbSize
        {
            get
            {
                if (_dummythumbSize == null)
                {
                    switch (ScreenProportions)
                    {
                        case 0:
                            _dummythumbSize = new Vector2(210, 158);
                            break;
                        case 1:
                            _dummythumbSize = new Vector2(142, 94);
                            break;
                        case 2:
                            _dummythumbSize = new Vector2(168, 94);
                            break;
                        default:
                            _dummythumbSize = Vector2.zero;
                            break;
                    }
                }
                return _dummythumbSize.Value;
            }
        }

        private static Vector2? imageSize;
        /// <summary>
        /// Screen size ordered as (long side, short side), so orientation doesn't matter: 1080x1920
        /// gives (1920, 1080). It is taken at first access and kept.
        /// </summary>
        public static Vector2 ImageSize
        {
            get
            {
                if (imageSize == null)
                {
                    int longSide = Math.Max(Screen.width, Screen.height);
                    int shortSide = Math.Min(Screen.width, Screen.height);
                    imageSize = new Vector2(longSide, shortSide);
                }
                return imageSize.Value;
            }
        }


        /// <summary>
        /// For a full image, picks the largest-area size that fits the screen on both its long and
        /// short side, or else the smallest size. For a thumbnail, it then takes the size whose
        /// short side is nearest the thumbnail pixel edge, among sizes whose width/height ratio is
        /// within 0.05 of that choice. imageId must be in galleryDescription; otherwise FindIndex
        /// returns -1 and indexing throws.
        /// </summary>
        string imageUrl(string imageId, bool isThumb)
        {
            int i = galleryDescription.FindIndex((item) => item.id == imageId);
            GalleryPictureData gpd = galleryDescription[i];
            int maxArea = 0;
            int minArea = int.MaxValue;
            int[] biggestSize = null;
            int[] smallestSize = null;
            int area;
            foreach (int[] size in gpd.sizes)
            {
                if (size.Length != 2) continue;
                area = size[0] * size[1];
                // With ImageSize (1920, 1080) and sizes 2048x1536, 1024x768 and 320x240, the first
                // is too large, 1024x768 wins by area and 320x240 becomes the smallest.
                if (Math.Max(size[0], size[1]) <= Math.Max(ImageSize[0], ImageSize[1]))
                {
                    if (Math.Min(size[0], size[1]) <= Math.Min(ImageSize[0], ImageSize[1]))
                    {
                        if (area > maxArea)
                        {
                            biggestSize = size;
                            maxArea = area;
                        }
                    }
                }
                if (area < minArea)
                {
                    smallestSize = size;
                    minArea = area;
                }
            }
            // можем пройти мимо. смотрим на самую маленькую картинку.
            if (biggestSize == null)
            {
                biggestSize = smallestSize;
            }
            // for preview request images with close aspect ratio
            if (isThumb)
            {
                // Continuing the example, ar is 1024/768 = 1.333. If the thumbnail edge is 196
                // pixels, 1024x768 has diff 572 and 320x240 has diff 44, so 320x240 is requested.
                // Because the test uses <=, a later size with an equal diff replaces an earlier
                // one.
                float ar = (float)biggestSize[0] / (float)biggestSize[1];
                int thumbSizeShortEdge = (int)(ThumbSize.x * Utils.PixelScale(1));
                int minimumDiff = int.MaxValue;

                foreach (int[] size in gpd.sizes)
                {
                    if (size.Length != 2) continue;
                    int diff = Math.Abs(Math.Min(size[0], size[1]) - thumbSizeShortEdge);
                    if (diff <= minimumDiff && Math.Abs(((float)size[0] / (float)size[1]) - ar) < 0.05f)
                    {
                        biggestSize = size;
                        minimumDiff = diff;
                    }
                }
            }

            string s = cdnUrl + imageId + "/" + biggestSize[0].ToString() + "x" + biggestSize[1].ToString();
            return s;
        }


        /// <summary>
        /// Collects the callbacks waiting for one file; the add and remove accessors are
        /// synchronized on the instance. FireEvent calls every subscriber once and then drops them
        /// all, so a later download of the same path notifies only callbacks added afresh.
        /// </summary>
        public class PictureDownloadCallback
        {
            public event Action<string> PictureDownloaded
            {
                [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    pw += value;
                }
                [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    pw -= value;
                }
            }
            Action<string> pw = null;
            public void FireEvent(string imageId)
            {
                if (pw != null)
                {
                    pw(imageId);
                }
                pw = null;
            }
        }


        /// <summary>
        /// Calls complete at once if the final file exists. Otherwise it subscribes complete for
        /// the temp path and starts a download unless one for that path is already running. The
        /// file is written to the temp path and moved to the final path only on COMPLETE, so an
        /// existing final file means a finished one. imageUrl runs before the cache check, so the
        /// id must be listed even when the file is cached.
        /// </summary>
        public void DownloadIfRequired(string imageId, bool isThumb, Action<string> complete)
        {
            string _imageId = imageId.ToString();
            string imagePathFinal = imagePath(_imageId, isThumb, false);
            string imagePathTemp = imagePath(_imageId, isThumb, true);
            string imageURL = imageUrl(imageId, isThumb);


            if (File.Exists(imagePathFinal))
            {
                if (complete != null) { complete(imageId); }
                return;
            }
            if (downloadCompleteCallbacks.ContainsKey(imagePathTemp))
            {
                downloadCompleteCallbacks[imagePathTemp].PictureDownloaded += complete;
            }
            else
            {
				downloadCompleteCallbacks[imagePathTemp] = new PictureDownloadCallback();
                downloadCompleteCallbacks[imagePathTemp].PictureDownloaded += complete;
            }
            // A download already running for this path will fire the callback that was just
            // subscribed.
            if (downloadingItems.Contains(imagePathTemp)) return;
            downloadingItems.Add(imagePathTemp);
            DownloadFile.EnqueueLoad(new Uri(imageURL), imagePathTemp,
                delegate(DownloadFile.DownloadStatus status)
                {
                    if (status == DownloadFile.DownloadStatus.COMPLETE)
                    {
                        File.Move(imagePathTemp, imagePathFinal);
                        downloadCompleteCallbacks[imagePathTemp].FireEvent(imageId);
                    }
                    // Removed on every status, so the next call can retry a failed download. Its
                    // subscribers stay and are fired by the next success.
                    downloadingItems.Remove(imagePathTemp);
                }
                );
        }



        /// <summary>
        /// Thumbnails use the DummyThumbSize width, for example dummy_210 for proportion class 0.
        /// Full images use dummy_1024, dummy_480 or dummy_568 by class.
        /// </summary>
        public static string dummyResourcePath(bool isThumb)
        {
            if (isThumb)
            {
                return "Textures/Gallery/dummy_" + DummyThumbSize.x;
            }
            switch (ScreenProportions)
            {
                case 0:
                    return "Textures/Gallery/dummy_" + 1024;
                case 1:
                    return "Textures/Gallery/dummy_" + 480;
                case 2:
                    return "Textures/Gallery/dummy_" + 568;
                default:
                    return "Textures/Gallery/dummy_" + 480;
            }
        }


        /// <summary>
        /// Sorts the screen into three classes by long/short ratio, with boundaries midway between
        /// 4:3, 3:2 and 16:9: below 1.4167 gives 0, below 1.6389 gives 1, and anything else gives
        /// 2. For example, 1024x768 (1.333) gives 0, 960x640 (1.5) gives 1 and 1920x1080 (1.778)
        /// gives 2. It is recomputed on every access.
        /// </summary>
        public static int ScreenProportions
        {
            get
            {
                float longSide = Math.Max(Screen.width, Screen.height);
                float shortSide = Math.Min(Screen.width, Screen.height);
                float ar = longSide / shortSide;
                const double aspectRatio43 = 4.0 / 3.0;
                const double aspectRatio35 = 3.0 / 2.0;
                const double aspectRatio169 = 16.0 / 9.0;
                if (ar < (aspectRatio43 + aspectRatio35) / 2) return 0;
                if (ar < (aspectRatio35 + aspectRatio169) / 2) return 1;
                return 2;
            }
        }

    }
}
