/*
 * Adds news-feed fields to a media item, read from the JSON's "data" dictionary: app and tag
 * lists, a timestamp, and an optional start and end date.
 */
using System.Collections.Generic;
using System;
using Evrerel.Service.Gallery;

namespace Evrerel.Service.NewsFeed
{
    public class NewsFeedItem : MediaItem
    {
		public string[] Tags { get; private set; }
        public string[] Apps { get; private set; }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        public DateTime Timestamp { get; private set; }
        public string VideoURL { get; private set; }

        public string ShortID
        {
            get
            {
                // For "a_b_c_d" this returns "c"; IDs with fewer than three underscore-separated
                // parts are returned whole.
                string[] arr = ID.Split('_');
                if (arr.Length > 2)
                    return arr[2];
                return ID;
            }
        }

        

        public NewsFeedItem(Dictionary<string, object> json) : base(json)
        {
            var data = json["data"] as Dictionary<string, object>;

            Apps = ParseTags(data, "apps");
            Tags = ParseTags(data, "tags");

            // The timestamp is required; if it fails to parse, the constructor throws.
            Timestamp = DateTime.Parse(data["timestamp"] as string);

            // The dates are optional, and a failure is swallowed. If startDate parses but endDate
            // does not, StartDate keeps its value and EndDate stays default.
            try
            {
                StartDate = DateTime.Parse(data["startDate"] as string);
                EndDate = DateTime.Parse(data["endDate"] as string);
            }
            catch
            { }
        }
    }
}
