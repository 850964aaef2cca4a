/*
 * Holds static callbacks assigned from elsewhere that supply screenshot cameras, a sharing link, a
 * sharing tag and promo texts. Each getter calls its callback when one is set and otherwise
 * returns a fallback, so callers can read these values before any callback is registered.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Evrerel.Interface
{
  public static class ShareProvider
  {
    public delegate List<Camera> GetScreenshotCamerasDelegate();
    public delegate string GetSharingMessageLinkDelegate();
    
    public static GetScreenshotCamerasDelegate GetScreenshotCamerasImpl{get;set;}
    public static GetSharingMessageLinkDelegate GetSharingMessageLinkImpl{get;set;}
    public static GetSharingMessageLinkDelegate GetSharingMessageTagImpl{get;set;}
    
    public static Func<string> GetPromoTwitterMessage;
    public static Func<string> GetPromoFacebookMessage;

    /// <summary>
    /// Returns null, not an empty list, when no callback is registered, so callers must check for
    /// null.
    /// </summary>
    public static List<Camera> GetScreenshotCameras ()
    {
      if (GetScreenshotCamerasImpl != null)
      {
        return GetScreenshotCamerasImpl();
      }
      
      return null;
    }
    
    /// <summary>
    /// The link and the tag use the same delegate type, and an unset callback yields an empty
    /// string.
    /// </summary>
    public static string GetSharingMessageLink ()
    {
      if( GetSharingMessageLinkImpl != null ) return GetSharingMessageLinkImpl();
      return string.Empty;
    }
    
    public static string GetSharingMessageTag ()
    {
      if( GetSharingMessageTagImpl != null ) return GetSharingMessageTagImpl();
      return string.Empty;
    }
    
    public static string PromoTwitter {
      get {
        if(  GetPromoTwitterMessage != null) return GetPromoTwitterMessage();
        return string.Empty;
      }
    }
    
    public static string PromoFacebook {
      get {
        if(  GetPromoFacebookMessage != null) return GetPromoFacebookMessage();
        return string.Empty;
      }
    }
  }
}
