/*
 * Each callback takes a result string and converts it to a number. It casts that number to
 * Sharing.SharingResult and forwards it to the matching method on the assigned Sharing instance.
 */
using UnityEngine;

using System;
using Evrerel.Share;

public class SharingDispatcher : MonoBehaviour {
  /// <summary>
  /// Must be assigned before any callback arrives, or the forwarding call throws
  /// NullReferenceException.
  /// </summary>
  public Sharing sharing;

  #region Email
  public void SharingEmailCallback(string result) {

    Debug.Log("SharingEmailCallback");

    // Convert.ToInt16 turns "1" into result value 1. It throws on non-numeric text or values
    // beyond Int16 range, and a null string gives 0.
    sharing.SharingEmailCallback((Sharing.SharingResult)Convert.ToInt16(result));
  }
  #endregion

  #region Twitter
  public void SharingTwitterCallback(string result) {

    Debug.Log("SharingTwitterCallback");

    sharing.SharingTwitterCallback((Sharing.SharingResult)Convert.ToInt16(result));
  }

  #endregion

  #region Facebook
  public void SharingFacebookCallback (string result) {

    Debug.Log("SharingFacebookCallback");

    sharing.SharingFacebookCallback((Sharing.SharingResult)Convert.ToInt16(result));
  }
  #endregion

  #region Instagram
  public void SharingInstagramCallback(string result) {

    Debug.Log("SharingInstagramCallback");

    sharing.SharingInstagramCallback((Sharing.SharingResult)Convert.ToInt16(result));
  }
  #endregion

  #region Gallery
  public void SharingGalleryCallback(string result) {

    Debug.Log("SharingGalleryCallback");

    sharing.SharingGalleryCallback((Sharing.SharingResult)Convert.ToInt16(result));
  }
  #endregion

  #region Activity
  public void SharingActivityCallback(string result) {

    Debug.Log("SharingActivityCallback");

    sharing.SharingActivityCallback((Sharing.SharingResult)Convert.ToInt16(result));
  }
  #endregion

  #region Store
  public void OpenStoreCallback(string result) {

    Debug.Log("OpenStoreCallback");

    // The result string is logged by name only and is not passed on.
    sharing.OpenStoreCallback();
  }
  #endregion
}
