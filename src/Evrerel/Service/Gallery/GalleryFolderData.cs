/*
 * Holds one gallery folder's id, sort value and name, plus parent and child links for building a
 * tree. The constructor starts with no parent and no children, and derives the path from the
 * URL-unescaped id.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.Service.Gallery
{
    public class GalleryFolderData
    {
        public List<string> pathComponents;
        public GalleryFolderData parentFolder;
        public List<GalleryFolderData> subFolders;
        public string id;
        public string sortOrderValue;
        public string name;

        public GalleryFolderData(string id, string sortOrderValue, string name)
        {
            this.id = id;
            this.sortOrderValue = sortOrderValue;
            this.name = name;

            parentFolder = null;
            subFolders = new List<GalleryFolderData>();
            string unescapedId = Uri.UnescapeDataString(id);
            // Split keeps empty entries, so an unescaped id of "/a/b" gives "", "a", "b".
            pathComponents = new List<string>(unescapedId.Split('/'));
        }
    }
}
