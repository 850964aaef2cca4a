/*
 * Removes link tags from rich text while keeping Unity's own tags, and reports where the tags and
 * links are. Process visits each '<' once. Openings of b, i, size, color and material go on a
 * stack and are recorded only when a matching closing tag pops them, while quads are recorded at
 * once. <a ...> and </a> are cut from the output and become HrefInfo entries. Kept tag positions
 * are in output-string coordinates, while link Start and Length count only visible characters,
 * with every tag removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Evrerel.Interface
{
    public class TagProcessing
    {
        private enum tagType
        {
            B,
            I,
            SIZE,
            COLOR,
            MATERIAL,
            QUAD,
            A
        }
        
        /// <summary>
        /// Start is measured in the output string, that is, after removing the link tags seen so
        /// far.
        /// </summary>
        private struct tagRange
        {
            public tagType type;
            public int start;
            public int length;
            
            public tagRange(tagType type, int start, int length)
            {
                this.type = type;
                this.start = start;
                this.length = length;
            }
        }

        /// <summary>
        /// Start and Length index the text with every tag removed; StartTag is the raw index of
        /// "&lt;a" in the input, and Length stays 0 if no &lt;/a&gt; closes the link.
        /// </summary>
        public class HrefInfo
        {
            public int Start { get; set; }
            public int Length { get; set; }
            public string Href { get; set; }
            public int StartTag { get; set; }
            public System.Collections.Generic.IList<Rect> Frames { get { return _frames; } }
            private List<Rect> _frames = new List<Rect>();
        }

        public struct TagProcessingResult {
            /// <summary>
            /// One flag per character of StringWithoutNonUnityTags, true where that character
            /// belongs to a matched tag pair or a quad.
            /// </summary>
            public bool[] IsTagMapWithoutNonUnityTags;
            public ICollection<HrefInfo> Hrefs;
            public string StringWithoutNonUnityTags;
        }
        
        public static TagProcessingResult Process (string str)
        {
            List<HrefInfo> hrefsArray = new List<HrefInfo> ();
            StringBuilder sb = new StringBuilder (str.Length);
            Stack<tagRange> tagStack = new Stack<tagRange> ();
            List<tagRange> resultTags = new List<tagRange> ();
            // unitytagsLength sums recorded Unity tags, which stay in the output, and
            // nonUnitytagsLength sums removed link tags. Subtracting the second maps an input
            // index to the output, and subtracting both maps it to the visible text.
            int unitytagsLength = 0;
            int nonUnitytagsLength = 0;
            int tagStartPos = str.IndexOf ("<", 0);
            int startCopyPos = 0;
            // обработка закрывающих тегов
            Func<tagType, string, bool> closingTagString = (type, tag) => 
            {
                // IndexOf from tagStartPos returns tagStartPos only when the tag starts exactly
                // there, so this is a prefix test. It returns true whenever the text matches, even
                // if the stack top is another type, and that closing tag is then left unrecorded.
                if (str.IndexOf (tag, tagStartPos) == tagStartPos
                    && tagStack.Count > 0)
                {
                    tagRange stackTag = tagStack.Peek ();
                    if (stackTag.type == type)
                    {
                        tagStack.Pop ();
                        // The opening range is added only here, so an opening tag that never
                        // closes is never marked in the map.
                        resultTags.Add (stackTag);
                        tagRange closingTag = new tagRange (type, tagStartPos - nonUnitytagsLength, tag.Length);
                        resultTags.Add (closingTag);
                        unitytagsLength += closingTag.length;
                    }

                    return true;
                }
                
                return false;
            };
            // теги вида <TAG attr>
            Func<tagType, string, bool> tagWithAttrs = (type, tag) =>
            {
                if (str.IndexOf (tag, tagStartPos) == tagStartPos
                    && str.IndexOf (">", tagStartPos) >= tagStartPos)
                {
                    // The tag ends at the first '>' after it, so "<size=20>" has length 9.
                    tagRange t = new tagRange (type, tagStartPos - nonUnitytagsLength, str.IndexOf (">", tagStartPos) + 1 - tagStartPos);
                    tagStack.Push (t);
                    unitytagsLength += t.length;
                    return true;
                }
                return false;
            };
            // теги вида <TAG>
            Func<tagType, string, bool> singleTag = (type, tag) =>
            {
                if (str.IndexOf (tag, tagStartPos) == tagStartPos)
                {
                    tagRange t = new tagRange (type, tagStartPos - nonUnitytagsLength, tag.Length);
                    tagStack.Push (t);
                    unitytagsLength += t.length;
                    return true;
                }
                return false;
            };
            
            while (tagStartPos >= 0)
            {
                if (str.IndexOf ("<quad", tagStartPos) == tagStartPos  
                    && str.IndexOf ("/>", tagStartPos) >= tagStartPos){
                    // Quad is self-closing, so it is recorded at once, with its length running to
                    // the first "/>".
                    tagRange t = new tagRange (tagType.QUAD, tagStartPos - nonUnitytagsLength, str.IndexOf ("/>", tagStartPos) + 2 - tagStartPos);
                    resultTags.Add (t);
                    unitytagsLength += t.length;
                } else if (!(singleTag (tagType.B, "<b>")
                             || singleTag (tagType.I, "<i>")
                             || tagWithAttrs (tagType.SIZE, "<size")
                             || tagWithAttrs (tagType.COLOR, "<color")
                             || tagWithAttrs (tagType.MATERIAL, "<material")))
                {
                    if (str.IndexOf ("<a ", tagStartPos) == tagStartPos
                             && str.IndexOf (">", tagStartPos) >= tagStartPos)
                    {
                        // Pushed so that </a> can match it, but counted as removed rather than
                        // kept.
                        tagRange t = new tagRange (tagType.A, tagStartPos - nonUnitytagsLength, str.IndexOf (">", tagStartPos) + 1 - tagStartPos);
                        tagStack.Push (t);
                        nonUnitytagsLength += t.length;
                        string href = null;
                        string hrefStr = "href=\"";
                        // The search is limited to the tag's own characters, and the value runs to
                        // the next quote inside the tag; a link without href=" or without a
                        // closing quote keeps a null Href and is dropped from the result.
                        int hrefPos = str.IndexOf (hrefStr, tagStartPos, t.length);
                        if (hrefPos >= 0)
                        {
                            int hrefStart = hrefPos + hrefStr.Length;
                            int hrefLength = t.length - (hrefStart - tagStartPos);
                            int hrefEnd = str.IndexOf ("\"", hrefStart, hrefLength);
                            if (hrefEnd >= 0)
                            {
                                href = str.Substring (hrefStart, hrefEnd - hrefStart);
                            }
                        }
                        // Example: in "<b>x</b><a href=\"u\">link</a>" the link tag ends at 20,
                        // and 20 - (7 + 12) = 1 is the index of "l" in the visible text "xlink".
                        hrefsArray.Add (new HrefInfo{ Start = tagStartPos + t.length - (unitytagsLength + nonUnitytagsLength),
                            StartTag = tagStartPos, Href = href});
                        // Copies the text before the link tag and then skips past it; Unity tags
                        // are never skipped, so they stay in the output.
                        sb.Append (str.Substring (startCopyPos, tagStartPos - startCopyPos));
                        startCopyPos = tagStartPos + t.length;  
                    } else if (!(closingTagString (tagType.B, "</b>")
                                 || closingTagString (tagType.I, "</i>")
                                 || closingTagString (tagType.SIZE, "</size>")
                                 || closingTagString (tagType.COLOR, "</color>")
                                 || closingTagString (tagType.MATERIAL, "</material>")))
                    {
                        if (str.IndexOf ("</a>", tagStartPos) == tagStartPos
                                 && tagStack.Count > 0)
                        {
                            // If an unclosed tag sits above the link on the stack, this </a> stays
                            // in the output as plain text.
                            if (tagStack.Peek ().type == tagType.A)
                            {
                                tagStack.Pop ();
                                tagRange t = new tagRange (tagType.A, tagStartPos - nonUnitytagsLength, "</a>".Length);
                                nonUnitytagsLength += t.length;
                                HrefInfo lastHrefInfo = null;
                                if (hrefsArray.Count > 0)
                                {
                                    lastHrefInfo = hrefsArray[hrefsArray.Count - 1];
                                }
                                if (lastHrefInfo != null)
                                {
                                    // Sets the length of the most recently added link. In the
                                    // example above, 28 - (7 + 16) - 1 = 4, the length of "link".
                                    lastHrefInfo.Length = tagStartPos + t.length - (unitytagsLength + nonUnitytagsLength) - lastHrefInfo.Start;
                                }
                                sb.Append (str.Substring (startCopyPos, tagStartPos - startCopyPos));
                                startCopyPos = tagStartPos + t.length;  
                            }
                        }
                    }
                }
                
                // The search resumes one character after the current '<', and stepping from the
                // last character ends the loop.
                if (tagStartPos + 1 >= str.Length) {
                    tagStartPos = -1;
                } else {
                    tagStartPos = str.IndexOf ("<", tagStartPos + 1);
                }
            }
            
            sb.Append (str.Substring (startCopyPos));
            // Sized to the output, since only link tags were removed; the recorded ranges are
            // already in output coordinates, so they index the array directly.
            bool[] isTag = new bool[str.Length - nonUnitytagsLength];
            for (int i = 0; i < resultTags.Count; i++)
            {
                int pos = resultTags[i].start;
                while (pos < resultTags[i].start + resultTags[i].length)
                {
                    isTag[pos] = true;
                    pos++;
                }
            }

            var russianizedText = sb.ToString ();
            
            return new TagProcessingResult {
                IsTagMapWithoutNonUnityTags = isTag,
                Hrefs = hrefsArray.Where (hi => hi.Href != null).ToArray (),
                StringWithoutNonUnityTags = russianizedText
            };
        }
    }
}
