/*
 * Wraps a GalleryProvider to choose which stored size of a media item to load and which
 * placeholder texture to show. Sizes derived from the screen (thumb side, screen size as long by
 * short side, and aspect class) are computed on first read and then cached, so later screen
 * changes are not picked up. Media lists per tag come either synchronously from folder lookups or
 * through chained async requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Evrerel.Service.Gallery;

using Evrerel;
using MathLib = Evrerel.MathLib;

public class InfoGalleryProvider : PictureProvider {

  public InfoGalleryProvider( GalleryProvider galleryProvider) {
    this.galleryProvider = galleryProvider;
  }

  private InfoGalleryProvider() {
  }

  public List<string> galleryDescription = new List<string>();

  /// <summary>
  /// Requests the tag map first and then the media of the tag's folder. An unknown tag reports an
  /// empty list, so the callback still runs.
  /// </summary>
  public void MediaListByObjectTag(string tag, Action<List<string>> mediaListUpdated ) {
    galleryProvider.RequestGalleryTags( (tags) => {
      if( tags.ContainsKey( tag)) {
        galleryProvider.RequestGalleryFolderMedia( tags[ tag], (mediaList) => {
          mediaListUpdated( mediaList);
        });
      }
      else
      {
        mediaListUpdated(new List<string>());
      }
    });
  }

  /// <summary>
  /// A missing folder id or missing folder media both yield an empty list, never null.
  /// </summary>
  public List<string> MediaListByObjectTag( string tag) {
    List<string> mediaIds = null;
    string folderid = galleryProvider.getFolderId(tag);
    if (folderid != null) {
      mediaIds = galleryProvider.getFolderMedia( folderid);
    }
    if( mediaIds == null)
      mediaIds =  new List<string>();
    return mediaIds;
  }

  public Vector2 ThumbSize {
    get
    {
      if (!_thumbSize.HasValue) {
        float sizeThumb = 0;
        if (Device.IsTablet) {
          sizeThumb = 119;
        } else {
          sizeThumb = 98;
        }
        _thumbSize = new Vector2(sizeThumb, sizeThumb);
      }
      return _thumbSize.Value;
    }
  }

  public Vector2 DummyThumbSize {
    get
    {
      if (!_dummythumbSize.HasValue) {
        switch( ScreenProportions) {
        case 0:
          _dummythumbSize = new Vector2(210, 158);
          break;
        case 1:
          _dummythumbSize = new Vector2(142, 94);
          break;
        case 2:
          _dummythumbSize = new Vector2(168, 94);
          break;
        default:
          _dummythumbSize = Vector2.zero;
          break;
        }
      }
      return _dummythumbSize.Value;
    }
  }

  public Vector2 ImageSize {
    get
    {
      if (!imageSize.HasValue) {
        // Stored as long side by short side whatever the orientation, so the fit checks compare
        // sides by rank, not by axis.
        imageSize = new Vector2(Math.Max(Screen.width, Screen.height), Math.Min( Screen.width, Screen.height));
      }
      return imageSize.Value;
    }
  }


  private int ScreenProportions {
    get {
      if (!screenProportions.HasValue) {
        float displayMax = Mathf.Max( Screen.width, Screen.height);
        float displayMin = Mathf.Min( Screen.width, Screen.height);
        // Compares against the midpoints between the ratios: below about 1.417 gives 0, below
        // about 1.639 gives 1, and anything higher gives 2. A 1920 by 1080 screen (1.778) gives 2.
        float prop = displayMax / displayMin;
        double sizeProp705070 = 4.0 / 3.0;
        double sizeProp528080 = 1.5;
        double sizeProp169 = 16.0 / 9.0;
        if( prop < (sizeProp705070 + sizeProp528080) / 2) {
          screenProportions = 0;
        }
        else if( prop < (sizeProp528080 + sizeProp169) / 2) {
          screenProportions = 1;
        }
        else {
          screenProportions = 2;
        }
      }
      return screenProportions.Value;
    }
  }

  private Vector2? _thumbSize;
  private Vector2? _dummythumbSize;
  private Vector2? imageSize;
  private int? screenProportions;

  /// <summary>
  /// Picks the largest-area size whose long and short sides both fit the screen, or the
  /// smallest-area size if none fits. On a 1920 by 1080 screen with sizes 2048x1536, 1024x768 and
  /// 320x240, 2048x1536 is too long, so 1024x768 wins.
  /// </summary>
  protected override string imageAttachment(MediaItem picData, bool isThumb) 
  {
    int maxPictureArea = 0;
    int minPictureArea = int.MaxValue;
    MathLib.Vector2I? maxArea = null;
    MathLib.Vector2I? minArea = null;
    foreach (MathLib.Vector2I s in picData.Sizes) 
    {
      int square = s.x * s.y;
      if( Math.Max( s.x, s.y) <= Math.Max( ImageSize.x, ImageSize.y))
      {
        if( Math.Min( s.x, s.y) <= Math.Min( ImageSize.x, ImageSize.y) && square > maxPictureArea) 
        {
          maxArea = s;
          maxPictureArea = square;
        }
      }

      if( square < minPictureArea)
      {
        minArea = s;
        minPictureArea = square;
      }
    }

    if (maxArea == null)
      maxArea = minArea;

    // re-assigne picture by thumb for minimal projection with same inserted proportions
    if ( isThumb)
    {
      // Among sizes within 0.05 of the chosen aspect ratio, takes the one whose short side is
      // nearest the thumb side in pixels, and a later tie wins. At PixelScale 2 the target is 196,
      // so 320x240 (off by 44) replaces 1024x768.
      float picProp = (float)maxArea.Value.x / (float)maxArea.Value.y;
      int minSideThumb = (int)(ThumbSize.x * Utils.PixelScale());
      int curSizeDiff = int.MaxValue;
      foreach (MathLib.Vector2I s in picData.Sizes)
      {
        int sizeDiff = Math.Abs(Math.Min(s.x, s.y) - minSideThumb);
        if( sizeDiff <= curSizeDiff && Mathf.Abs((float)s.x / (float)s.y - picProp) < 0.05f)
        {
          maxArea = s;
          curSizeDiff = sizeDiff;
        }
      }
    }

    return ((MathLib.Vector2I)maxArea).x.ToString() + "x" + ((MathLib.Vector2I)maxArea).y.ToString();
  }

  /// <summary>
  /// Thumb placeholders step with the thumb side in pixels, so 98 at PixelScale 2 gives 196 and
  /// lands on dummy_210. Full images follow the aspect class and fall back to dummy_480.
  /// </summary>
  public override string dummyResourcePath( bool isThumb)
  {
    if (isThumb) {
      float minSize = ThumbSize.x * Utils.PixelScale();
      if( minSize < 158)
        return "Textures/Gallery/dummy_" + 142;

      if( minSize < 320)
        return "Textures/Gallery/dummy_" + 210;

      if( minSize < 768)
        return "Textures/Gallery/dummy_" + 480;

      return "Textures/Gallery/dummy_" + 1024;
    } else {
      switch( ScreenProportions) {
      case 0:
        return "Textures/Gallery/dummy_" + 1024;
      case 1:
        return "Textures/Gallery/dummy_" + 480;
      case 2:
        return "Textures/Gallery/dummy_" + 568;
      }
      return "Textures/Gallery/dummy_" + 480;
    }
  }

}
