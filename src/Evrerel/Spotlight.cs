/*
 * Wraps item indexing behind one singleton and static entry points. Each public action first
 * passes CheckAvailability, marks the instance busy, stores a single pending completion and hands
 * OnActionComplete to the entry point. OnActionComplete later clears the busy flag and invokes the
 * stored completion once. Only one action can be pending at a time, because a call made while busy
 * is refused with completion(false). Items are pushed attribute by attribute through AddItem
 * before the index call is issued.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel {
    public class Spotlight : Singleton<Spotlight> {
        /// <summary>
        /// Completion for the action in flight; null when nothing is pending or once
        /// OnActionComplete has consumed it.
        /// </summary>
        private OnIndexActionComplete currentCompletion = null;

        protected Spotlight() { }

        public bool IsBusy { get; private set; }
        public bool IsIndexingAvailable {
            get {
                return __IsIndexingAvailable();
            }
        }

        /// <summary>
        /// Resets the busy flag and pending completion when the component awakes.
        /// </summary>
        private void Awake() {
            IsBusy = false;
            currentCompletion = null;
        }

        /// <summary>
        /// Adds every item and its attributes before requesting indexing, so items must be
        /// non-null.
        /// </summary>
        public void IndexItems(Item[] items, OnIndexActionComplete completion) {
            if (!CheckAvailability(completion)) return;

            IsBusy = true;

            foreach (var item in items) {
                AddItem(item);
            }

            // Stored after the items are added and before the index call, so a completion reported
            // synchronously by the entry point still finds it.
            currentCompletion = completion;

            __IndexItems(OnActionComplete);
        }

        public void DeleteAllItems(OnIndexActionComplete completion) {
            if (!CheckAvailability(completion)) return;

            IsBusy = true;

            currentCompletion = completion;

            __DeleteAllItems(OnActionComplete);
        }

        /// <summary>
        /// The array length is passed alongside the array, so identifiers must not be null.
        /// </summary>
        public void DeleteItems(string[] identifiers, OnIndexActionComplete completion) {
            if (!CheckAvailability(completion)) return;

            IsBusy = true;

            currentCompletion = completion;

            __DeleteItems(identifiers, identifiers.Length, OnActionComplete);
        }

        /// <summary>
        /// Registers the item, then its name, description, alternate names, keywords and thumbnail,
        /// each keyed by Identifier. A null Names sends the single Name string. Otherwise the
        /// dictionary's values and keys go as two parallel arrays with the count, and since a
        /// Dictionary enumerates Values and Keys in matching order, entry i of one pairs with entry
        /// i of the other.
        /// </summary>
        private void AddItem(Item item) {
            __AddItem(item.Identifier, item.Domain);

            if (item.name != null) {
                if (item.name.Names == null)
                    __AddNameAttribute(item.Identifier, item.name.Name);
                else
                    __AddNameAttributeLocalized(item.Identifier, item.name.Names.Values.ToArray(), item.name.Names.Keys.ToArray(), item.name.Names.Count);
            }

            if (item.description != null) {
                if (item.description.Names == null)
                    __AddDescriptionAttribute(item.Identifier, item.description.Name);
                else
                    __AddDescriptionAttributeLocalized(item.Identifier, item.description.Names.Values.ToArray(), item.description.Names.Keys.ToArray(), item.description.Names.Count);
            }

            if (item.alternateNames != null) {
                foreach (var name in item.alternateNames) {
                    if (name.Names == null)
                        __AddAlternateNameAttribute(item.Identifier, name.Name);
                    else
                        __AddAlternateNameAttributeLocalized(item.Identifier, name.Names.Values.ToArray(), name.Names.Keys.ToArray(), name.Names.Count);
                }
            }

            if (item.keywords != null) {
                foreach (var keyword in item.keywords) {
                    if (keyword.Names == null)
                        __AddKeywordAttribute(item.Identifier, keyword.Name);
                    else
                        __AddKeywordAttributeLocalized(item.Identifier, keyword.Names.Values.ToArray(), keyword.Names.Keys.ToArray(), keyword.Names.Count);
                }
            }

            // A thumbnail is sent only for a non-empty path; null or "" sends nothing.
            if (string.IsNullOrEmpty(item.thumbnailPath) == false)
                __AddThumbnailAttribute(item.Identifier, item.thumbnailPath);
        }

        /// <summary>
        /// Succeeds only when indexing is available and no action is pending; on refusal it reports
        /// false through completion, if given, and the caller returns without touching state.
        /// </summary>
        private bool CheckAvailability(OnIndexActionComplete completion) {
            if (IsIndexingAvailable && !IsBusy) {
                return true;
            }
            else {
                if (completion != null) completion(false);
                return false;
            }
        }

        public delegate void OnIndexActionComplete(bool status);

        /// <summary>
        /// Holds either one plain string or a dictionary of strings; the property the constructor
        /// did not set stays null, which AddItem uses to pick the plain or localized call.
        /// </summary>
        public class LocalizedAttribute {

            public LocalizedAttribute(string name) {
                Name = name;
            }

            public LocalizedAttribute(Dictionary<string, string> names) {
                Names = names;
            }

            public string Name { get; private set; }
            public Dictionary<string, string> Names { get; private set; }
        }

        public class Item {
            /// <summary>
            /// Without a domain, the application identifier followed by ".searchobjects" is used.
            /// </summary>
            public Item(string identifier)
                : this(identifier, Application.identifier + ".searchobjects") { }

            public Item(string identifier, string domain) {
                Identifier = identifier;
                Domain = domain;
            }

            public LocalizedAttribute name;
            public LocalizedAttribute description;
            public LocalizedAttribute[] alternateNames;
            public LocalizedAttribute[] keywords;
            public string thumbnailPath;

            public string Identifier { get; private set; }
            public string Domain { get; private set; }
        }

        /// <summary>
        /// Static and marked as a platform-invocation callback, so it reaches state through
        /// Instance. The completion is copied and the field cleared before invoking it, so a
        /// completion that starts a new action keeps its own stored completion.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnIndexActionComplete))]
        public static void OnActionComplete(bool status) {
            Instance.IsBusy = false;

            if (Instance.currentCompletion != null) {
                OnIndexActionComplete tmp = Instance.currentCompletion;

                Instance.currentCompletion = null;

                tmp(status);
            }
        }

        private static bool __IsIndexingAvailable() { return false; }

        private static void __DeleteItems(string[] identifiers, int size, OnIndexActionComplete completion) { }

        private static void __DeleteAllItems(OnIndexActionComplete completion) { }

        private static void __IndexItems(OnIndexActionComplete completion) { }

        private static void __AddItem(string identifier, string domain) { }

        private static void __AddNameAttribute(string identifier, string name) { }

        private static void __AddNameAttributeLocalized(string identifier, string[] name, string[] languages, int size) { }

        private static void __AddDescriptionAttribute(string identifier, string description) { }

        private static void __AddDescriptionAttributeLocalized(string identifier, string[] description, string[] languages, int size) { }

        private static void __AddAlternateNameAttribute(string identifier, string name) { }

        private static void __AddAlternateNameAttributeLocalized(string identifier, string[] name, string[] languages, int size) { }

        private static void __AddKeywordAttribute(string identifier, string keyword) { }

        private static void __AddKeywordAttributeLocalized(string identifier, string[] keyword, string[] languages, int size) { }

        private static void __AddThumbnailAttribute(string identifier, string path) { }
    }
}

public class MonoPInvokeCallbackAttribute : System.Attribute {
    private System.Type type;
    public MonoPInvokeCallbackAttribute(System.Type t) { type = t; }
}
