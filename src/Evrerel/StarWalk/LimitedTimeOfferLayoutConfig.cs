/*
 * Turns a dictionary of objects into an offer layout: an ID, a background image URL and nine
 * LayoutItems. Each item holds language-keyed text, a font size, three colours and an alignment.
 * Both Parse methods log and return null on malformed input instead of throwing. RequestBackground
 * downloads the background into the temporary cache, and IsReady reports whether that cached file
 * exists, so readiness follows the download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.IO;
using Evrerel.Interface;
using Evrerel.Network;

namespace Evrerel.StarWalk
{
    public class LimitedTimeOfferLayoutConfig
    {
        public string ID { get; private set; }
        public string BackgroundURL { get; private set; }
        /// <summary>
        /// Only the URL's file name is kept, so two URLs ending in the same name share one cache
        /// file; e.g. .../a/bg.png becomes bg.png under the temporary cache path.
        /// </summary>
        public string BackgroundPath { get { return Path.Combine(Application.temporaryCachePath, Path.GetFileName(BackgroundURL)); } }
        public LayoutItem TitleText { get; private set; }
        public LayoutItem TimeText { get; private set; }
        public LayoutItem InappTitleText { get; private set; }
        public LayoutItem InappText { get; private set; }
        public LayoutItem PurchaseButtonText { get; private set; }
        public LayoutItem PurchaseButton { get; private set; }
        public LayoutItem Discount { get; private set; }
        public LayoutItem DiscountText { get; private set; }
        public LayoutItem BottomText { get; private set; }

        public class LayoutItem
        {
            private Dictionary<string, string> texts;

            /// <summary>
            /// Lookup order is the full active language, then its short form, then English, then an
            /// empty string. An entry stored as null is returned as null.
            /// </summary>
            public string Text {
                get {
                    string result;
                    if (texts.TryGetValue(Localization.activeLanguage, out result)) return result;
                    if (texts.TryGetValue(Localization.activeLanguageShort, out result)) return result;
                    if (texts.TryGetValue("en", out result)) return result;
                    return string.Empty;
                }
            }
            public int FontSize { get; private set; }
            public Color MainColor { get; private set; }
            public Color BackgroundColor { get; private set; }
            public Color PressedColor { get; private set; }
            public SpriteText.HorizontalAlignment Alignment { get; private set; }
            /// <summary>
            /// Expects a list of at least four numbers boxed as long, in RGBA order from 0 to 255;
            /// e.g. [255, 128, 0, 255] gives roughly (1, 0.5, 0, 1). A non-list gives null, so the
            /// caller falls back to white. A short list or other element types throw, which Parse
            /// catches, dropping the whole item.
            /// </summary>
            static Color? ColorFromList(object obj)
            {
                var ar = obj as List<object>;
                if (ar == null)
                    return null;
                var r = (long)ar[0] / 255.0f;
                var g = (long)ar[1] / 255.0f;
                var b = (long)ar[2] / 255.0f;
                var a = (long)ar[3] / 255.0f;
                return new Color(r, g, b, a);
            }
            /// <summary>
            /// Missing keys fall back to font size 10, white colours and centre alignment, and any
            /// align value other than "left" or "right" also centres.
            /// </summary>
            public static LayoutItem Parse(object obj)
            {
                if (obj == null) return null;
                var dict = obj as Dictionary<string, object>;
                if (dict == null) return null;
                try {
                    var item = new LayoutItem();
                    object temp;

                    // Convert.ToInt32 accepts the number whether it is boxed as long or as double.
                    item.FontSize = dict.TryGetValue("font_size", out temp) ? Convert.ToInt32(temp) : 10;
                    var mc = dict.TryGetValue("color", out temp) ? ColorFromList(temp) : null;
                    item.MainColor = mc != null ? mc.Value : Color.white;
                    var bc = dict.TryGetValue("background_color", out temp) ? ColorFromList(temp) : null;
                    item.BackgroundColor = bc != null ? bc.Value : Color.white;
                    var pc = dict.TryGetValue("pressed_color", out temp) ? ColorFromList(temp) : null;
                    item.PressedColor = pc != null ? pc.Value : Color.white;

                    var alignStr = dict.TryGetValue("align", out temp) ? temp as string : null;
                    item.Alignment = alignStr == "left" ? SpriteText.HorizontalAlignment.Left : alignStr == "right" ? SpriteText.HorizontalAlignment.Right : SpriteText.HorizontalAlignment.Center;
                    // Text may be a plain string, stored as English, or a dictionary of language
                    // to string. With no "text" key, the item holds an empty English string.
                    var text = dict.TryGetValue("text", out temp) ? temp as string : null;
                    if (text == null) {
                        if (dict.TryGetValue("text", out temp)) {
                            // If "text" is neither a string nor a dictionary, textDict is null and
                            // ToDictionary throws, which is caught below. Non-string values become
                            // null entries.
                            var textDict = temp as Dictionary<string, object>;
                            item.texts = textDict.ToDictionary(pair => pair.Key, pair => pair.Value as string);
                        } else item.texts = new Dictionary<string, string> { { "en", string.Empty } };
                    } else item.texts = new Dictionary<string, string> { { "en", text } };
                    return item;
                }
                catch (Exception ex) {
                    Debug.LogError("Can't parse LayoutItem: " + ex.Message);
                }
                return null;
            }
        }
        /// <summary>
        /// Every listed key must be present, since the indexer throws on a missing one and the
        /// catch returns null. All items except PurchaseButtonText must also parse, and the button
        /// needs text. ID and BackgroundURL become null when they are not strings.
        /// </summary>
        public static LimitedTimeOfferLayoutConfig Parse(Dictionary<string, object> dict) {
            try {
                var res = new LimitedTimeOfferLayoutConfig();
                res.ID = dict["id"] as string;
                res.BackgroundURL = dict["background"] as string;
                var layoutDict = dict["layout"] as Dictionary<string, object>;
                if (layoutDict == null) return null;
                res.TitleText = LayoutItem.Parse(layoutDict["title_text"]);
                res.TimeText = LayoutItem.Parse(layoutDict["time_text"]);
                res.InappTitleText = LayoutItem.Parse(layoutDict["inapp_title_text"]);
                res.InappText = LayoutItem.Parse(layoutDict["inapp_text"]);
                res.PurchaseButton = LayoutItem.Parse(layoutDict["button"]);
                res.PurchaseButtonText = LayoutItem.Parse(layoutDict["button_text"]);
                res.Discount = LayoutItem.Parse(layoutDict["discount_tag"]);
                res.DiscountText = LayoutItem.Parse(layoutDict["discount_tag_text"]);
                res.BottomText = LayoutItem.Parse(layoutDict["bottom_text"]);
                if (res.TitleText == null ||
                    res.TimeText == null ||
                    res.InappTitleText == null ||
                    res.InappText == null ||
                    res.PurchaseButton == null || res.PurchaseButton.Text == null ||
                    res.Discount == null ||
                    res.DiscountText == null ||
                    res.BottomText == null) return null;
                return res;
            } catch(Exception ex) {
                Debug.LogError("Can't parse LimitedTimeOfferLayout: " + ex.Message);
            }
            return null;
        }

        public bool IsReady {
            get {
                return File.Exists(BackgroundPath);
            }
        }

        public void RequestBackground() {
            // Nothing is downloaded without a URL or when the file is already cached, so a cached
            // background is never refreshed here.
            if (string.IsNullOrEmpty(BackgroundURL)) return;
            if (File.Exists(BackgroundPath)) return;
            // The callback only logs on success; IsReady turns true once a file exists at
            // BackgroundPath.
            DownloadFile.LoadWithEtag(new Uri(BackgroundURL), BackgroundPath, (s) => {
                if (s == DownloadFile.DownloadStatus.Completed) Debug.Log("LimitedTimeOffer.Background loaded: " + BackgroundURL);
            }, false);
        }
    }
}
