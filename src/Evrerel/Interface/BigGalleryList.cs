/*
 * A horizontal, paged picture gallery built on ListControl, with one GalleryPicture for each id in
 * pictures, each as wide as the list itself. CreateItem builds each item from a prefab and
 * subscribes it to imageUpdated. WillItemDestroy frees the item's texture and drops that
 * subscription. ScrollToItem records the requested index. After the list's size changes, OnLayout
 * scrolls back to that index, or else to the item that spans the horizontal middle. While the size
 * stays the same, OnLayout switches an item that has come to rest at offset zero from its
 * thumbnail to its full image.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface {
    using Service.Gallery;

public class BigGalleryList : ListControl {

  public PictureProvider pictureProvider;
  public string[]        pictures;

  public Action<int> OnPictureClick;

  public event Action imageUpdated;

  void OnImageUpdated() {
    if (imageUpdated != null) {
      imageUpdated();
    }
  }

  public ScaleMode imageScaleMode;
  /// <summary>
  /// Index last asked for through ScrollToItem, or found resting at offset zero in OnLayout; while
  /// it is null, OnLayout falls back to the centered item after a resize.
  /// </summary>
  private Int32? targetIndex = null;

  private float appearProgress = -1.0f;
  public float AppearProgress {
    get { return appearProgress; }
    set {
      // An unchanged value skips the loop; otherwise the progress and image id are pushed to each
      // item that exists, and the Unity bool check skips missing ones.
      if (appearProgress != value) {
        appearProgress = value;
        for (int i = 0; i < pictures.Length; i++) {
          var item = GetItem(0, i) as GalleryPicture;
          if (item) {
            item.modeProgress = appearProgress;
            item.ImageId = pictures[i];
          }
        }
      }
    }
  }

  public override void Awake() {
    base.Awake();
  }


  // Cell delegates.
  public override int ItemCount(int section) {
    // A null pictures array counts as an empty list.
    if (pictures != null) {
      return pictures.Length;
    }
    return 0;
  }

  #region Utils

  private void SetItemTexture(Sprite sprite, Texture2D texture) {
    if (sprite != null) {
      if (sprite.material && sprite.material.name != "SimpleColored") {
        Material material = (Material)Instantiate(Resources.Load("Materials/SimpleColored"));
        sprite.SetMaterial(material);
      }
      sprite.SetTexture(texture);
    }
  }

  #endregion

  public override Control CreateItem(int section, int index)
  {
    // Each item is a new prefab instance under the list, with its transform reset so it starts at
    // the list's origin.
    GameObject pic = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Info/GalleryPicture"));
    pic.name = "pic_" + index;
    pic.transform.parent = gameObject.transform;
    pic.transform.localPosition = Vector3.zero;
    pic.transform.localRotation = Quaternion.identity;
    pic.transform.localScale = Vector3.one;
    Control result = pic.GetComponent<GalleryPicture>();
    var sprite = result as GalleryPicture;
    sprite.Initialize(pictureProvider, pictures[index]);
    sprite.mouseControl = false;
    sprite.ImageMode = imageScaleMode;
    // Items created later get the current appearProgress, so they match the items already shown.
    sprite.modeProgress = appearProgress;
    sprite.IsThumb = true;
    sprite.Anchor = new anchor[] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
    // This pairs with the unsubscribe in WillItemDestroy; without that unsubscribe, destroyed
    // items would stay in the event's invocation list.
    sprite.imageUpdated += OnImageUpdated;
    return result;
  }

  public override float GetItemSpace(int section, int index) {
    // Every item is the list's width rounded up, so one picture fills one page; for example, a
    // width of 1023.4 gives 1024.
    return Mathf.Ceil(get_size(true).x);
  }

  public override void OnItemClick(int section, int index) {
    if (OnPictureClick != null) {
      OnPictureClick(index);
    }
  }

  public override bool WillItemDestroy(Control ctrl, int section, int index) {
    GalleryPicture galleryPic = ctrl as GalleryPicture;
    if (galleryPic) {
      galleryPic.DestroyTexture();
      galleryPic.imageUpdated -= OnImageUpdated;
    }
    return true;
  }

  public void ScrollToItem(int section, int index, bool animated) {
    // Remembered so that OnLayout can return to this item after a resize.
    targetIndex = index;
    base.ScrollToItem(section, index, animated);
  }

  public int CenterIndex {
    get {
      Vector2 screenSz = get_size(true);
      for(int i = 0; i != ItemCount(0); ++i) {
        var item = GetItem(0, i);
        if(item == null) continue;
        // The comparison is strict, so an edge sitting exactly on the midpoint does not count. For
        // example, with width 1000, an item whose left edge is at 400 and width is 1000 spans
        // 400..1400, which contains 500, so its index is returned; -1 means no item matched.
        if(item.BorderMin.x < screenSz.x/2.0f && item.BorderMin.x + item.DesignSize.x > screenSz.x/2.0f) {
          return i;
        }
      }
      return -1;
    }
  }

  private Vector2? prevSize;

  public override void OnLayout () {
        var screenSz = get_size(true);
    // Only a real size change rebuilds the content and re-scrolls without animation; the first
    // layout, where prevSize is null, goes to the else branch.
    if (prevSize != null && prevSize != screenSz) {
          SimpleResetContent();
          if(targetIndex == null) {
            int centerIndex = -1;
            for(int i = 0; i != ItemCount(0); ++i) {
              var item = GetItem(0, i);
              if(item == null) continue;
              // Same test as CenterIndex, keeping the first match, but run after the content
              // reset.
              if(centerIndex == -1 && item.BorderMin.x < screenSz.x/2.0f && item.BorderMin.x + item.DesignSize.x > screenSz.x/2.0f) {
                centerIndex = i;
              }
            }
            if(centerIndex != -1) {
              ScrollToItem(0, centerIndex, false);
            }
          } else {
            ScrollToItem(0, targetIndex.Value, false);
          }
      } else {
        // Once the first visible item has settled within 0.01 of offset zero, it gets its full
        // image and becomes the target for the next resize.
        var firstVisible = GetItem(0, FirstVisibleItem.Value) as GalleryPicture;
        if(firstVisible != null) {
          if (Mathf.Abs(firstVisible.BorderMin.x) < 0.01f) {
            firstVisible.IsThumb = false;
            targetIndex = FirstVisibleItem.Value;
          }
        }
      }
      // Stored before base.OnLayout, so the next call compares against this size.
      prevSize = screenSz;
      base.OnLayout();
    }

    public bool IsStopped {
      get {
        var item = GetItem(0, FirstVisibleItem.Value);
        // Exact equality, unlike the 0.01 tolerance that OnLayout uses.
        return item.BorderMin.x == 0.0f;
      }
    }
}
}
