using UnityEngine;


/// <summary>
/// Image and dialog scaling rules; this enum has the same name as UnityEngine.ScaleMode, so callers
/// need to qualify it.
/// </summary>
public enum ScaleMode
{
  /// <summary>
  /// Scales the image, non-proportionally to the actual aspect ratio, to exact width/height of the rect
  /// </summary>
  SCALE_FILL,
  /// <summary>
  /// Dialog is scaled proportionally until it is greater or equal to at least one desired dimension
  /// (width or height) but smaller than the other desired dimension.
  /// </summary>
  ASPECT_FILL,
  /// <summary>
  /// Dialog is scaled proportionally until it fits completely into the desired rectangle.
  /// </summary>
  ASPECT_FIT,
  /// <summary>
  /// Dialog is scaled proportionally until one desired dimension (width or height) is reached.
  /// One dimension will be smaller or equal to the desired rectangle, the other one greater or equal.
  /// </summary>
  ASPECT_FILL_TO_FIT
};


namespace NativeDialogModes
{
  /// <summary>
  /// Native share dialog modes.
  /// </summary>
  public enum eModes
  {
    WEBVIEW_DIALOG_MODE,
    FAST_APP_SWITCH_SHARE_DIALOG,
  }
}
