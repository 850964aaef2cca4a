/*
 * Lays out gallery thumbnails as a vertical list of rows, where each row is a plain container
 * holding as many pictures as fit across the current width. ItemCount computes the row count and
 * caches the pictures per row, which CreateItem then uses to create and position the thumbnails.
 * Both record each picture's global index, so clicks and GetPicturePos can map back to it. A size
 * change seen in OnLayout rebuilds all rows and scrolls back to the top.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

using Evrerel.Interface;

namespace Evrerel.StarWalk {
  public class GalleryVList: ListControl {

    [SerializeField] private GameObject imagePrefab;

    /// <summary>
    /// Maps a media id to its global index; for a duplicate id, the row built last decides the
    /// index.
    /// </summary>
    private Dictionary<string, int> imageIndices;
    private Dictionary<int, GalleryPicture> pictureItems;
    public InfoGalleryProvider pictureProvider;

    public List<string> galleryMediaIds;
    float X_SPACE = 6;
    float X_BORDER_SPACE = 60;

    int _picsInRow;
    Vector2 prevSize = Vector2.zero;
    private float thumbSizeX;

    public override void Awake() {
      base.Awake();
      imageIndices = new Dictionary<string, int>();
      pictureItems = new Dictionary<int, GalleryPicture>();
    }

    /// <summary>
    /// Uses ceiling division, so 10 ids with 3 per row give (10 + 2) / 3 = 4 rows. It also
    /// refreshes _picsInRow, so it must run before CreateItem.
    /// </summary>
    public override int ItemCount(int section) {
      _picsInRow = PicsInRow;
      int n = (galleryMediaIds.Count + _picsInRow - 1) / _picsInRow;
      return n;
    }

    private Vector2? pictureSize;

    public Vector2 PictureSize {
      get {
        if(!pictureSize.HasValue) {
          pictureSize =  pictureProvider.ThumbSize;
        }

        return pictureSize.Value;
      }
    }

    public override Control CreateItem(int section, int index) {

      GameObject row = new GameObject();
      Control itemTemplate = row.AddComponent<Control>();
      row.transform.parent = this.gameObject.transform;
      itemTemplate.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE,Control.anchor.MAX_SIDE };

      float pictureWidthSpace = PictureSize.x + X_SPACE;
      float pictureBorderSpace = 0;

      // In landscape, X_BORDER_SPACE is also subtracted and the margin is clamped at zero, while
      // in portrait it is not clamped. For example, width 330 with 3 slots of 98 + 6 gives (330 -
      // 312) / 2 = 9 in portrait, and max(-42 / 2, 0) = 0 in landscape.
      if( Screen.width > Screen.height)
        pictureBorderSpace = Math.Max((int)(get_size().x - pictureWidthSpace * _picsInRow - X_BORDER_SPACE) / 2, 0);
      else
        pictureBorderSpace = (int)(get_size().x - pictureWidthSpace * _picsInRow) / 2;

      for (int i = 0; i < _picsInRow; ++i) {
        int n = _picsInRow * index + i;
        if (n >= galleryMediaIds.Count)
          break;
        var imageID = galleryMediaIds[n];

        imageIndices[imageID] = n;
        
        var go = (GameObject)Instantiate( Resources.Load( "Prefabs/Interface/Info/GalleryPicture"));
        go.name = "thumb_" + n;
        go.transform.parent = row.transform;
        var gp = go.GetComponent<GalleryPicture> ();
        gp.Initialize( pictureProvider, imageID);
        gp.ImageMode = Evrerel.Interface.ScaleMode.ASPECT_FILL;
        gp.IsThumb = true;
        gp.OnPictureClick = PictureClicked;
        gp.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.CENTER };
        // Each picture starts at the margin plus i slot widths, shifted right by half the spacing.
        gp.BorderMin.x = pictureBorderSpace + (float)i * (pictureWidthSpace) + X_SPACE / 2;
        gp.DesignSize = PictureSize;
        pictureItems[n] = gp;
      }

      return itemTemplate;
    }

    /// <summary>
    /// The index must belong to a row that CreateItem has already built. The result is the
    /// picture's offset from the big view's centre, divided by that view's PixelScale.
    /// </summary>
    public Vector2 GetPicturePos( int index, BigGalleryView bigGalleryView)
    {
      var galleryPictureView = pictureItems[ index];
      var galleryPictureSize = galleryPictureView.size;
      var galleryPicturePos = galleryPictureView.position;
      var bigGalleryView_pixelScale =  bigGalleryView.position;
      var bigGalleryView_size     = bigGalleryView.size;
      return ( galleryPicturePos - bigGalleryView_pixelScale + bigGalleryView_size * 0.5f - galleryPictureSize * 0.5f) / bigGalleryView.PixelScale;
    }
 
    private void PictureClicked(string imageId) {
      var infoViewObj = GameObject.Find ("InfoView");
      if (infoViewObj != null) {
        InfoView infoView = infoViewObj.GetComponent<InfoView> ();
        infoView.ShowBigGallery (imageIndices [imageId]);
      }
    }

    public override float GetItemSpace(int section, int index) {
      return (PictureSize.y + X_SPACE);
    }

    public override void OnItemClick(int section, int index) {

    }

    /// <summary>
    /// Rows have the pictures per row and the margins built into them, so any size change must
    /// rebuild every row.
    /// </summary>
    public override void OnLayout() {
      Vector2 currSize = this.size;
      if (prevSize != currSize) {
        prevSize = currSize;
        ResetContent();
        ScrollToItem(0, 0, false);
      }
      
      base.OnLayout();
    }

    public int PicsInRow {
      get {
        if (this.size.x > 0) {
          // For example, width 330 with 98-wide pictures gives floor((330 + 6) / (98 + 6)) = 3,
          // and the result is never below one per row.
          return Mathf.Max(1, Mathf.FloorToInt((get_size().x + X_SPACE) / (PictureSize.x  + X_SPACE)));
        }
        else {
          return 1;
        }
      }
    }
 
    public override void OnEnableImplEvrerel() {
      clippingPanel.SetActive(true);
      base.OnEnableImplEvrerel();
    }

    public override void OnDisableImplEvrerel() {
      clippingPanel.SetActive(false);
      base.OnDisableImplEvrerel();
    }
  }
}
