/*
 * Builds a read-only gallery record from a parsed JSON document dictionary. The constructor reads
 * the id, then gets localized names, descriptions and auto flags from the "data" block. English
 * comes from top-level fields and other languages from a "localization" list, and display strings
 * are picked for the active language. It also parses links and scans attachments for pixel sizes
 * and content types. Extension and ContentType later map an attachment's stored type to a file
 * suffix or a MIME type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel.Service.Gallery
{
	public class MediaItem
	{
		public MediaItem(Dictionary<string, object> json)
		{
			// A missing "_id" key throws KeyNotFoundException from the indexer; an empty or
			// non-string value throws the explicit exception.
			var id = json["_id"] as string;
			if (string.IsNullOrEmpty(id))
				throw new Exception("Document id is null");
			
			ID = id;
			MediaID = ID;
			
			// ParseLocalized and ParseLinks return empty results when this block is null.
			var data = json["data"] as Dictionary<string, object>;
			Names = ParseLocalized<string>(data, "name");
			Descriptions = ParseLocalized<string>(data, "description");
			AutoLocalization = ParseLocalized<bool>(data, "auto");
			
			Name = DefaultLocalization(Names);
			Description = DefaultLocalization(Descriptions);
			
			if (data.ContainsKey("copyright"))
				Copyright = data["copyright"] as string;

			Links = ParseLinks(data);
			// If several links are canonical, the last one sets ShareURL.
			for (int i = 0; i < Links.Length; ++i) {
				if (Links[i].IsCanonical) {
					ShareURL = Links[i].Url;
				}
			}
			
			var attachments = json["_attachments"] as Dictionary<string, object>;
			
			var sizes = new List<Vector2I>();
			var types = new Dictionary<string, string>();
			foreach (string imageId in attachments.Keys) {
				// Attachment ids look like width x height: "640x480" gives (640, 480). Ids that do
				// not split into exactly two parts are skipped, type included; two non-numeric
				// parts still record a type but no size.
				string[] tmpDimensions = imageId.Split('x');
				if (tmpDimensions.Length != 2)
					continue;
				
				Vector2I tmpSize = new Vector2I();
				if (int.TryParse(tmpDimensions[0], out tmpSize.x)
				    && int.TryParse(tmpDimensions[1], out tmpSize.y))
					sizes.Add(tmpSize);
				types[imageId] = (attachments[imageId] as Dictionary<string, object>)["content_type"] as string;
			}
			Sizes = sizes.ToArray();
			Types = types;
		}

		public string ID { get; private set;}
		public string MediaID { get; private set;}
		
		public Dictionary<string, string> Names { get; private set;}
		public Dictionary<string, string> Descriptions { get; private set;}
		public Dictionary<string, bool> AutoLocalization { get; private set;}
		
		public string Name { get; private set;}
		public string Description { get; private set;}
		public string Copyright { get; private set;}
		public MediaLink[] Links { get; private set; }
		public string ShareURL {get; private set;}
		
		public Vector2I[] Sizes { get; private set;}
		public Dictionary<string, string> Types { get; private set;}
		
		public bool CanBeShared {get{return !string.IsNullOrEmpty(ShareURL);}}
		public string Extension(string attachmentId)
		{
			var extension = string.Empty;
			var type = Types[attachmentId];
			// "video/mp4" gives ".mp4" and "image/png" gives ".png"; an empty type gives ".jpeg",
			// and any other type gives an empty string.
			if (type.StartsWith("video/")) {
				extension = type.Replace("video/", ".");
			} else if (type.StartsWith("image/")) {
				extension = type.Replace("image/", ".");
			} else if (type.Equals(string.Empty)) {
				extension = ".jpeg";
			}
			return extension;
		}
		public string ContentType(string attachmentId)
		{
			// A null or empty stored type is reported as image/jpeg.
			if (string.IsNullOrEmpty(Types[attachmentId]))
				return "image/jpeg";
			return Types[attachmentId];
		}


		private static Dictionary<string, T> ParseLocalized<T>(IDictionary<string, object> data, string tag)
		{
			if (data == null)
				return new Dictionary<string, T>();

			var dataText = data.GetOrElse(tag, null);
			var result = new Dictionary<string, T>();
			// The top-level value is kept as "en" only if it already has type T, so a string under
			// T=bool is ignored.
			if (dataText is T) {
				result["en"] = (T)dataText;
			}

			if (!data.ContainsKey("localization"))
				return result;


			var localizationBlock = data["localization"] as List<object>;
			if (localizationBlock == null)
				return result;
			
			var localizates = localizationBlock.OfType<Dictionary<string, object>>();
			foreach (var localization in localizates) {
				var lang = localization.GetOrElse("language", null) as string;
				var text = localization.GetOrElse(tag, null);
				// Entries with no language or a value of the wrong type are skipped; a later entry
				// overwrites an earlier one for the same language, including the top-level "en".
				if (string.IsNullOrEmpty(lang) || !(text is T))
					continue;
				result[lang] = (T)text;
			}
			return result;
		}

		private static string DefaultLocalization(Dictionary<string, string> localization)
		{
			// Tries the active short language code first, then "en", and finally returns null.
			var trustedLang = Localization.activeLanguageShort;
			string result;
			if (localization.TryGetValue(trustedLang, out result))
				return result;
			
			if (localization.TryGetValue("en", out result))
				return result;
			
			return null;
		}

		private static MediaLink[] ParseLinks(Dictionary<string, object> data) {
			var result = new List<MediaLink>();
			if (data != null && data.ContainsKey("links")) {
				var dataLinks = data["links"] as List<object>;
				if (dataLinks != null)
					foreach (var item in dataLinks) {
						// A link that fails to construct is dropped on its own, so one bad entry
						// does not discard the others.
						try
						{
							var link = new MediaLink(item as Dictionary<string, object>);
							result.Add(link);
						}
						catch { }
					}
			}
			return result.ToArray();
		}

		protected static string[] ParseTags(Dictionary<string, object> data, string tag)
		{
			if (!data.ContainsKey(tag))
				return new string[0];

			var tagString = data[tag] as string;
			if (string.IsNullOrEmpty(tagString))
				return new string[0];
			// Splits on single spaces, so consecutive spaces yield empty entries.
			return tagString.Split(' ');
		}
	}
}
