/*
 * Shows gallery pictures in a horizontal list where each item is as wide as the control.
 * CreateItem instantiates and configures a GalleryPicture and subscribes to its imageUpdated
 * event. WillItemDestroy releases the texture and unsubscribes, so the relayed event follows live
 * items only. OnLayout keeps the same picture in view when the control is resized, using the index
 * recorded by ScrollToItem or else the item under the midpoint.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk {
	public class BigGalleryList : ListControl
	{
		public GalleryPictureData[] pictures;

		public event System.Action imageUpdated = delegate{};
		private void OnImageUpdated() {
			imageUpdated();
		}

		private float appearProgress = -1;
		public float AppearProgress {
			set {
				// Pushes only on change; items not created yet come back null from GetItem and
				// pick the value up in CreateItem.
				if (appearProgress != value) {
					appearProgress = value;
					for (int i=0; i<pictures.Length; i++) {
						GalleryPicture tmp = GetItem(0,i) as GalleryPicture;
						if (tmp != null) {
							tmp.modeProgress = appearProgress;
							tmp.ImageId = pictures[i].id;
						}
					}
				}
			}
			get {
				return appearProgress;
			}
		}

		public override void Awake ()
		{
			base.Awake ();
			// One cloned placeholder material, shared by every picture this list creates.
			dummyMaterial = (Material)GameObject.Instantiate (Resources.Load ("Materials/SimpleColoredAlpha"));
			dummyMaterial.mainTexture = (Texture2D)Resources.Load (GalleryProvider.dummyResourcePath (false));
		}
		public override int ItemCount (int section)
		{
			if (pictures != null)
				return pictures.Length;
			return 0;
		}
		
		private void SetItemTexture(Evrerel.Interface.Sprite sprite, Texture2D texture) {
			if (sprite != null) {
				if (sprite.material && sprite.material.name != "SimpleColored") {
					Material mat = (Material)GameObject.Instantiate(Resources.Load ("Materials/SimpleColored"));
					sprite.SetMaterial(mat);
				}
				sprite.SetTexture(texture);
			}
		}

		private Material dummyMaterial;
		public override Control CreateItem (int section, int index)
		{
			GameObject tmpObject = (GameObject)GameObject.Instantiate (Resources.Load ("Prefabs/Interface/Info/GalleryPicture"));
			tmpObject.name = "pic_" + index;
			tmpObject.transform.parent = gameObject.transform;
			tmpObject.transform.localPosition = Vector3.zero;
			tmpObject.transform.localRotation = Quaternion.identity;
			tmpObject.transform.localScale = Vector3.one;
			Control ctrl = tmpObject.GetComponent<GalleryPicture> ();
			GalleryPicture pic = ctrl as GalleryPicture;
			pic.DummyMaterial = dummyMaterial;
			pic.ImageMaterial = (Material)GameObject.Instantiate (Resources.Load ("Materials/SimpleColored"));
			pic.ImageId = pictures[index].id;
			pic. mouseControl = false;
			pic.ImageMode = ScaleMode.ASPECT_FILL_TO_FIT;
			pic.modeProgress = appearProgress;
			pic.IsThumb = true;
			pic.Anchor = new Control.anchor[]{Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE};
			// Balanced by the unsubscribe in WillItemDestroy.
			pic.imageUpdated += OnImageUpdated;
			return ctrl;
		}
		public override float GetItemSpace (int section, int index)
		{
			// One item per viewport width, rounded up to a whole unit.
			return Mathf.Ceil(size.x);
		}
		public System.Action<int> OnPictureClick;
		public override void OnItemClick (int section, int index)
		{
			if (OnPictureClick != null)
				OnPictureClick(index);
		}
		public override bool WillItemDestroy (Control ctrl, int section, int index)
		{
			GalleryPicture pic = ctrl as GalleryPicture;
			if (pic) {
				pic.DestroyTexture();
				pic.imageUpdated -= OnImageUpdated;
			}
			return true;
		}

		private int? targetIndex;
		/// <summary>
		/// Hides the base method so the requested index is remembered and OnLayout can restore it
		/// after a resize.
		/// </summary>
		public new void ScrollToItem (int section, int index, bool animated)
		{
			targetIndex = index;
			base.ScrollToItem (section, index, animated);
		}
		public int CenterIndex {
			get {
				Vector2 vp = size;
				for (int i = 0; i != ItemCount(0); i++) {
					Control c = GetItem(0, i);
					if (c == null)
						continue;
					// Picks the first created item whose span crosses the horizontal midpoint;
					// e.g. width 300 gives 150, and an item starting at 100 with width 300 covers
					// it. Returns -1 if none does.
					if (c.BorderMin.x < (vp.x / 2) && (c.BorderMin.x + c.DesignSize.x) > (vp.x / 2)) {
						return i;
					}
				}
				return -1;
			}
		}

		private Vector2? prevSize;
		public override void OnLayout ()
		{
			Vector2 vp = size;
			// A size change re-lays out content and re-scrolls, without animation, to the
			// remembered or centered item; the first layout, with prevSize still null, takes the
			// else branch.
			if (prevSize != null && prevSize != vp) {
				SimpleResetContent ();
				if (targetIndex == null) {
					int currentIndex = -1;
					for (int i = 0; i != ItemCount(0); i++) {
						Control c = GetItem(0, i);
						if (c == null)
							continue;
						if (currentIndex == -1 && c.BorderMin.x < (vp.x / 2) && (c.BorderMin.x + c.DesignSize.x) > (vp.x / 2)) {
							currentIndex = i;
						}
					}
					if (currentIndex != -1)
						ScrollToItem (0, currentIndex, false);
				}else{
					ScrollToItem(0, (int)targetIndex, false);
				}
			} else {
				GalleryPicture first = GetItem(0, (int)FirstVisibleItem) as GalleryPicture;
				// Once the first visible item settles at the left edge, it switches from thumbnail
				// and its index is remembered for the next resize.
				if (first != null && Mathf.Abs(first.BorderMin.x) < 0.01f) {
					first.IsThumb = false;
					targetIndex = FirstVisibleItem;
				}
			}
			prevSize = vp;
			base.OnLayout ();
		}
		public bool IsStopped {
			get {
				Control first =  GetItem(0, (int)FirstVisibleItem);
				// Exact comparison: true only when the first visible item is aligned exactly on
				// the left edge.
				return (first.BorderMin.x == 0);
			}
		}
	}
}
