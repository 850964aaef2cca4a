/*
 * Chooses sizes for sky-tonight pictures, ignoring isThumb and taking the smallest width at or
 * above targetThumbWidth; widths 100, 400 and 1024 with a target of 300 give 400.
 */
using Evrerel.MathLib;
using Evrerel.Service.Gallery;

public class SkyTonightImageProvider : GalleryImageProvider {
    public SkyTonightImageProvider(GalleryProvider galleryProvider) : base(galleryProvider) {
    }

    protected override string imageAttachment(MediaItem picData, bool isThumb) {
        int targetWidth = targetThumbWidth;
        var dif = new Vector2I(int.MaxValue, int.MaxValue);
        foreach (Vector2I v in picData.Sizes) {
            int x = v.x - targetWidth;
            if (x >= 0 && x <= dif.x - targetWidth)
                dif = v;
        }
        return string.Format("{0}x{1}", dif.x, dif.y);
    }
}
