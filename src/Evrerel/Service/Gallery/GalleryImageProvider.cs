/*
 * Chooses which stored size of a gallery image to load and which bundled placeholder texture to
 * show. It also lists the media ids in a gallery folder by tag, either asynchronously through two
 * chained requests or synchronously from folders GalleryProvider already knows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Service.Gallery {
    public class GalleryImageProvider : PictureProvider {
        public int targetThumbWidth = 1;

        public GalleryImageProvider(GalleryProvider galleryProvider) {
            this.galleryProvider = galleryProvider;
        }

        private GalleryImageProvider() {
        }

        public void MediaListByObjectTag(string tag, Action<List<string>> mediaListUpdated) {
            galleryProvider.RequestGalleryTags(delegate(Dictionary<string, string> tags) {
                // A tag missing from the tag map still calls back, with an empty list.
                if (tags.ContainsKey(tag))
                    galleryProvider.RequestGalleryFolderMedia(tags[tag], delegate (List<string> mediaList) {
                        mediaListUpdated(mediaList);
                    });
                else
                    mediaListUpdated(new List<string>());
            });
        }

        public List<string> MediaListByObjectTag(string tag) {
            List<string> list = null;
            if (galleryProvider.getFolderId(tag) != null)
                list = galleryProvider.getFolderMedia(galleryProvider.getFolderId(tag));
            return list ?? new List<string>();
        }

        protected override string imageAttachment(MediaItem picData, bool isThumb) {
            Vector2I? bestSize = null;
            Vector2I? fallbackSize = null;
            int targetWidth = Math.Max(Screen.width, Screen.height);
            // The first pass takes the width nearest the larger screen side, with later sizes
            // winning ties; widths 100, 400, 1024 and 2048 on a 1920-wide screen give 2048.
            foreach (Vector2I candidate in picData.Sizes) {
                int widthDiff = Math.Abs(candidate.x - targetWidth);
                if (bestSize == null || widthDiff <= Math.Abs(bestSize.Value.x - targetWidth))
                    bestSize = candidate;
                if (fallbackSize != null && widthDiff > Math.Abs(fallbackSize.Value.x - targetWidth))
                    continue;
                fallbackSize = candidate;
            }
            if (isThumb) {
                targetWidth = targetThumbWidth;
                // The thumbnail pass starts from that choice and moves to a smaller width still at
                // least targetThumbWidth. With the default target of 1 the widths above end at
                // 100; with a target of 300 they end at 400.
                foreach (Vector2I candidate in picData.Sizes) {
                    int widthDiff = candidate.x - targetWidth;
                    if (bestSize == null || (widthDiff >= 0 && widthDiff <= bestSize.Value.x - targetWidth))
                        bestSize = candidate;
                    if (fallbackSize != null && (widthDiff < 0 || widthDiff >= fallbackSize.Value.x - targetWidth))
                        continue;
                    fallbackSize = candidate;
                }

                if (bestSize == null)
                    bestSize = fallbackSize;
            }
            return string.Concat(bestSize.Value.x, "x", bestSize.Value.y);
        }

        public override string dummyResourcePath(bool isThumb) {
            // Thumbnails use 200 scaled by PixelScale and full images the larger screen side. A
            // scale of 1 gives dummy_210, and a 1920 screen gives dummy_1024.
            float num = isThumb ? Utils.PixelScale() * 200f : Mathf.Max(Screen.width, Screen.height);
            if (num < 158f)
                return "Textures/Gallery/dummy_" + 142;
            if (num < 320f)
                return "Textures/Gallery/dummy_" + 210;
            if (num < 768f)
                return "Textures/Gallery/dummy_" + 480;
            return "Textures/Gallery/dummy_" + 1024;
        }
    }
}
