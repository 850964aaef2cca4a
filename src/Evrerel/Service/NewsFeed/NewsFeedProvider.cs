/*
 * Keeps the news feed's item list and the stored lists of read and seen item IDs, and routes links
 * opened from feed items. Init must run first: it sets the formatter's self scheme, creates the
 * loader, reads the stored ID lists and starts a full load whose callback merges the results into
 * Items. Single-item loads go through the same merge and then raise a completion event. The read
 * and seen lists are saved through the loader when they change, and listeners hear about changes
 * in the new-item count through OnNewItemsCountChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evrerel.Metrics;
using Evrerel.Service.Gallery;
using Evrerel.Service.Apps;

namespace Evrerel.Service.NewsFeed
{
    public sealed class NewsFeedProvider : Singleton<NewsFeedProvider>
    {
        public event Action OnItemsLoaded;
        public event Action OnSingleItemRequestComplete;
        public event Action<int> OnNewItemsCountChanged;
        public event Action<string> OnRedirectInternalURL;
 
        public NewsFeedItem[] Items { get; private set; }

        private List<string> readItemIDs, seenItemIDs;
        private NewsFeedLoader loader;
        /// <summary>
        /// Set when a full-load callback gets null; the next non-null result then marks every item
        /// read and seen, so the items present at that point don't count as new.
        /// </summary>
        private bool doInit;

        public GalleryImageProvider ImageProvider { get; private set; }
        public GalleryImageProvider ThumbnailProvider { get; private set; }

        public void Init(string[] filters, int newsLimit = int.MaxValue)
        {
            // Stored with "://" appended so that OpenInternalURL can check the prefix with
            // StartsWith.
            NewsFeedFormatter.selfScheme = AppIds.Instance.SelfScheme + "://";
            
            ImageProvider = new GalleryImageProvider(GalleryProvider.Instance);
            ThumbnailProvider = new GalleryImageProvider(GalleryProvider.Instance);

            // Starts empty rather than null so that NewItemCount and MergeItems work before the
            // first load returns.
            Items = new NewsFeedItem[0];
            
            loader = new NewsFeedLoader(AppIdentifier.ApplicationIdentifier, Paths.CouchServerURL, filters, newsLimit);
            readItemIDs = loader.LoadReadItemIDs();
            seenItemIDs = loader.LoadSeenItemIDs();

            loader.Load(OnRefreshItems);
        }

        public void Load(string id)
        {
            loader.Load(id, OnRefreshItemsSingle);
        }

        public int NewItemCount
        {
            // Relies on readItemIDs holding only IDs of items in Items, which MergeItems keeps
            // true; for example, 5 items with 2 read gives 3.
            get { return Items.Length - readItemIDs.Count; }
        }

        public NewsFeedItem[] NewItems
        {
            get { return Items.ToList().Where(x => !readItemIDs.Contains(x.ID)).ToArray(); }
        }

        public void MarkAsRead(NewsFeedItem item)
        {
            // Returning early keeps each ID in the list once and skips the save and the event.
            if (readItemIDs.Contains(item.ID))
                return;

            readItemIDs.Add(item.ID);
            loader.SaveReadItemIDs(readItemIDs);
            OnNewItemsCountChanged.Raise(NewItemCount);
        }

        public void MarkAllAsRead()
        {
            foreach (var item in Items)
            {
                if (readItemIDs.Contains(item.ID))
                    continue;

                readItemIDs.Add(item.ID);
            }

            // Saves and raises once after the loop rather than once per item.
            loader.SaveReadItemIDs(readItemIDs);
            OnNewItemsCountChanged.Raise(NewItemCount);
        }

        public void MarkAsSeen(NewsFeedItem item)
        {
            if (seenItemIDs.Contains(item.ID))
                return;

            seenItemIDs.Add(item.ID);
            loader.SaveSeenItemIDs(seenItemIDs);
        }

        public void MarkAllAsSeen()
        {
            foreach (var item in Items)
            {
                MarkAsSeen(item);
            }
        }

        public bool IsItemRead(NewsFeedItem item)
        {
            return readItemIDs.Contains(item.ID);
        }

        public bool IsAnyUnseen
        {
            get 
            {
                foreach (var item in Items)
                {
                    if(!seenItemIDs.Contains(item.ID))
                        return true;
                }
                
                return false;
            }
        }

        void OnRefreshItems(NewsFeedItem[] newItems)
        {
            if (newItems == null) {
                doInit = true;
                return;
            }

            MergeItems(newItems);
            if (doInit) {
                MarkAllAsRead();
                MarkAllAsSeen();
            }

            doInit = false;
        }

        void OnRefreshItemsSingle(NewsFeedItem[] newItems)
        {
            // Null results are dropped here, so a failed single-item request never sets doInit,
            // but the completion event is still raised.
            if (newItems != null)
                OnRefreshItems(newItems);
            OnSingleItemRequestComplete.Raise();
        }

        void MergeItems(NewsFeedItem[] newItems)
        {
            if (newItems == null)
                return;

            // Taken before Items and readItemIDs are replaced, so the comparison below can tell
            // whether the merge changed the count.
            var newItemCount = NewItemCount;

            if (Items == null) {
                Items = newItems;
            } else {
                // A new item whose ShortID matches an existing one is skipped, so existing entries
                // win. The combined list is then sorted newest first. For example, old A and B
                // plus new B2 and C, where B2 has B's ShortID, gives A, B and C ordered by
                // Timestamp.
                Items = Items.Concat(newItems.Where(newItem => Items.All(oldItem => oldItem.ShortID != newItem.ShortID)))
                            .OrderByDescending(x => x.Timestamp)
                            .ToArray();
            }

            // cleaning up the read and seen lists, so that deleted items are removed from them as well
            var validatedReadItemIDs = new List<string>();
            var validatedSeenItemIDs = new List<string>();

            // Rebuilds both lists in Items order, keeping only the IDs that match a current item.
            for (int i = 0; i != Items.Length; ++i) {
                var id = Items[i].ID;
                if (readItemIDs.Contains(id))
                    validatedReadItemIDs.Add(id);

                if (seenItemIDs.Contains(id))
                    validatedSeenItemIDs.Add(id);
            }

            readItemIDs = validatedReadItemIDs;
            loader.SaveReadItemIDs(validatedReadItemIDs);
            
            loader.SaveSeenItemIDs(validatedSeenItemIDs);

            // Raised before the count check, so count listeners run after the merged Items are in
            // place.
            OnItemsLoaded.Raise();
            
            if (newItemCount != NewItemCount)
            {
                OnNewItemsCountChanged.Raise(NewItemCount);
            }
        }
        
        public static void OpenUrl(string url, string source, string linkIdentifier)
        {
            // A non-empty source becomes a suffix on the analytics event name, for example
            // "OpenExternalURL-banner"; otherwise nothing is appended.
            if (!String.IsNullOrEmpty(source))
            {
                source = "-" + source;
            }
            else
            {
                source = string.Empty;
            }
            
            if (!NewsFeedFormatter.IsInternalUrl(url))
            {
                Analytics.LogEvent("NewsFeed", "OpenExternalURL" + source, url, false);
                NewsFeedProvider.Instance.OpenExternalURL(url);
            }
            else
            {
                string formattedUrl = NewsFeedFormatter.FormatInternalUrl(url);
                if(!String.IsNullOrEmpty(formattedUrl))
                { 
                    Analytics.LogEvent("NewsFeed", "OpenInternalURL" + source, formattedUrl, false);
                    NewsFeedProvider.Instance.OpenInternalURL(formattedUrl);
                }
                else 
                {
                    // An internal URL with no formatted form is tried as a store parameter; if
                    // that is also empty, nothing is opened or logged.
                    var storeParam = NewsFeedFormatter.FormatInternalStoreParam(url);
                    
                    if(!String.IsNullOrEmpty(storeParam))
                    {
                        Analytics.LogEvent("NewsFeed", "OpenMarket" + source, storeParam, false);
                        // The tag passed to the store is "newsfeed", or "newsfeed-" followed by
                        // linkIdentifier when one is given.
                        Market.OpenMarket(storeParam, true, AppIdentifier.ApplicationIdentifier, "newsfeed" + (String.IsNullOrEmpty(linkIdentifier) ? string.Empty : "-" + linkIdentifier), false);
                    }
                }
            }
        }
        
        public void OpenInternalURL(string url) {
            
            // Sends a URL to the redirect event only when a handler is subscribed and the URL
            // starts with this app's own scheme; any other URL goes to the platform URL opener.
            if (OnRedirectInternalURL != null && !String.IsNullOrEmpty(NewsFeedFormatter.selfScheme) && url.StartsWith(NewsFeedFormatter.selfScheme))
               OnRedirectInternalURL(url);
            else
               UnityEngine.Application.OpenURL(url);
        }

        public void OpenExternalURL(string url) {
            UnityEngine.Application.OpenURL(url);
        }
    }
}
