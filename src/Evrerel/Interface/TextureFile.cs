using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
  public enum CropMode
  {
    CropAll,
    CropX,
    CropY,
    HorizontalBanner,
    StoreBanner,
    CropAny,
  }

  public enum TruncateMode
  {
    Truncate,
    Resize,
    DoNothing,
    Simple,
  }

  /// <summary>
  /// This ScaleMode sits in Evrerel.Interface and clashes with UnityEngine.ScaleMode wherever both
  /// namespaces are imported.
  /// </summary>
  public enum ScaleMode
  {
    SCALE_FILL,
    ASPECT_FILL,
    ASPECT_FIT,
    ASPECT_FILL_TO_FIT,
    ASPECT_FILL_TO_FIT_CALINFO,

    ASPECT_FILLPIXELPERF,
    ASPECT_FILLPIXELPERF_TO_FIT,
    ASPECT_FILLPIXELPERF_TO_FIT_CALINFO,
    STRETCH,
  }
}
