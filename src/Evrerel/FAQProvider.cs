/*
 * Downloads an FAQ JSON file into a cache folder under the temporary cache path and turns the FAQ
 * data into a menu section. LoadFAQ reads the cached faq.json first. If that text is empty or does
 * not parse to a dictionary, it falls back to the copy under the streaming assets FAQ folder.
 * CreateFAQ reads the "FAQ" list of question/answer objects, overwrites the shared item count, and
 * builds one section that holds every question item followed by every answer item. FAQItemsCount
 * starts at 8 and reflects the loaded data only after CreateFAQ has run.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Evrerel.Interface.Menu;
using Evrerel.Network;
using MiniJSON;
using Object = UnityEngine.Object;
using UnityEngine;

namespace Evrerel
{
    public class FAQProvider
    {
        /// <summary>
        /// Null means the folder path has not been resolved yet; FAQDir fills it on first access.
        /// </summary>
        private static string _faqDir    = null;
        /// <summary>
        /// Reading FAQItemsCount before CreateFAQ runs gives this starting value of 8; CreateFAQ
        /// then replaces it with the number of parsed entries.
        /// </summary>
        private static int _faqItems = 8;
        public static int FAQItemsCount{ get{ return _faqItems;}}

        private static string FAQDir
        {
            get
            {
                // Only the first access builds the path and creates the folder; later accesses
                // return the stored string without checking the folder again.
                if (_faqDir == null)
                {
                    _faqDir = Path.Combine(Application.temporaryCachePath, "FAQ");
                    if (!Directory.Exists(_faqDir))
                    {
                        Directory.CreateDirectory(_faqDir);
                    }
                }
                return _faqDir;
            }
        }

        public static void PrepareFAQ(string url)
        {
            string baseURI = "http://static.faqhost.example/FAQ/";
            // The url argument is appended directly to the fixed base, with no separator added.
            string FAQUrl = baseURI + url;
            string localPath = Path.Combine(FAQDir, "faq.json");
            // The download target is the same faq.json that LoadFAQ reads first, so a completed
            // download changes what the next CreateFAQ shows.
            DownloadFile.LoadWithDate(new System.Uri(FAQUrl), localPath, (status) => {
                if (status == DownloadFile.DownloadStatus.NotModified)
                    return;
            });
        }

        private static Dictionary<string, object> LoadFAQ()
        {
            string localPath = Path.Combine(FAQDir, "faq.json");
            string jsonString = Utils.LoadTextFromStreamingAssets(localPath);
            Dictionary<string, object> FAQData = null;
            if (!string.IsNullOrEmpty(jsonString))
            {
                FAQData = Json.Deserialize(jsonString) as Dictionary<string, object>;
                if (FAQData != null)
                    return FAQData;
            }
            // Fallback used when the cached text is empty or does not deserialize to a dictionary.
            jsonString = Utils.LoadTextFromStreamingAssets(Path.Combine(Path.Combine(Application.streamingAssetsPath, "FAQ"), "faq.json"));
            FAQData = Json.Deserialize(jsonString) as Dictionary<string, object>;
            return FAQData;
        }

        public static List<SectionDescription> CreateFAQ(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            List<string> questions = new List<string>();
            List<string> answers = new List<string>();
            List<SectionDescription> FAQ = new List<SectionDescription>();
            Dictionary<string, object> FAQData = LoadFAQ();
            List<IMenuItem> FAQItems = new List<IMenuItem>();
            // The section is created up front around the list that the two loops below fill.
            var FAQDescr = new SectionDescription(string.Empty, FAQItems);

            // With no data at all, the result is an empty list rather than a section with no
            // items, and the item count keeps its previous value.
            if (FAQData == null)
                return FAQ;
            var QAData = FAQData["FAQ"] as List<object>;
            if (QAData != null)
            {
                // A missing key or a non-string value gives a null question or answer, which is
                // still added so that both lists stay the same length.
                foreach (IDictionary QAItem in QAData)
                {
                    string question = QAItem["question"] as string;
                    string answer = QAItem["answer"] as string;
                    questions.Add(question);
                    answers.Add(answer);
                }
            }

            // Both loops then run once per parsed entry, so 3 entries produce 6 menu items.
            _faqItems = questions.Count;

            // add questions
            for (int i = 0; i != FAQItemsCount; i++)
            {
                // The last argument is the index of the matching answer item in FAQItems. With 3
                // questions, q1..q3 get 3, 4 and 5, which are the positions where a1..a3 are
                // appended by the next loop.
                IMenuItem item = new FAQItem("q" + (i + 1), questions[i], string.Empty, i + FAQItemsCount);
                item.Init(controller, builder, parent);
                FAQItems.Add(item);
            }
            
            // add answers
            for (int i = 0; i != FAQItemsCount; i++)
            {
                // Answer items also carry the question text, and their last argument is always 0.
                IMenuItem item = new FAQItem("a" + (i + 1), questions[i], answers[i], 0);
                item.Init(controller, builder, parent);
                FAQItems.Add(item);
            }
            
            FAQ.Add(FAQDescr);
            
            return FAQ;
        }
    }
}
