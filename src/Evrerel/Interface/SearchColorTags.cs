/*
 * Holds optional color tags for a search result's title, comment and icon; a null tag leaves that
 * part's current tag unchanged when applied.
 */
using Evrerel.StarWalk;
using Evrerel.Sky;

namespace Evrerel.Interface {
    public struct SearchColorTags {
        public readonly string TitleColorTag;
        public readonly string CommentColorTag;
        public readonly string IconColorTag;

        public SearchColorTags(string titleColorTag, string commentColorTag, string iconColorTag) {
            TitleColorTag = titleColorTag;
            CommentColorTag = commentColorTag;
            IconColorTag = iconColorTag;
        }

        /// <summary>
        /// All three tags are null, so applying this overrides no color.
        /// </summary>
        public static SearchColorTags Empty {
            get { return new SearchColorTags(null, null, null); }
        }
    }
}
