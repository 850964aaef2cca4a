/*
 * Holds a link's title, URL and lowercase relation words, taken either from a JSON dictionary or
 * from a title and URL. The JSON form needs "href" and "rel" keys; "title" is optional. Each
 * relation flag also requires a non-empty URL.
 */
using System.Linq;
using System.Collections.Generic;
using System;

namespace Evrerel.Service.Gallery
{
    public class MediaLink
    {
        public string[] Relations { get; private set; }
        public string Title { get; private set; }
        public string Url { get; private set; }
        public MediaLink(Dictionary<string, object> json)
        {
            if (json.ContainsKey("title"))
                Title = json["title"] as string;

            Url = json["href"] as string;
            var rel = json["rel"] as string;

            // "Canonical Related" becomes ["canonical", "related"].
            Relations = rel.ToLower().Split(' ');
        }
        public MediaLink(string title, string url)
        {
            Title = title;
            Url = url;
            // No relations, so every flag is false.
            Relations = new string[0];
        }

        public bool IsCanonical { get { return !string.IsNullOrEmpty(Url) && Relations.Contains("canonical"); } }
        public bool IsRelated { get { return !string.IsNullOrEmpty(Url) && Relations.Contains("related"); } }
        public bool IsAuthor { get { return !string.IsNullOrEmpty(Url) && Relations.Contains("author"); } }
    }
}
