/*
 * Lists missions by tag in one section, building each row from a ListItem prefab with a details
 * panel on the right and an optional icon on the left. Rows the list discards go into a small
 * cache and are refilled in CreateItem with fresh text, icon and click handlers. A click forwards
 * its tag to the parent MissionView unless that view is animating. The bottom safe-zone inset is
 * tracked across orientation changes to set maxInset.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel;
using Evrerel.Sky;
using Evrerel.StarWalk;
using Evrerel.Interface;

public class MissionList : ListControl {
	public int tabIndex = 0;
	MissionView missionView;
	List<GameObject> itemCache = new List<GameObject>();

	public List<string> missionItems = null;

	public MissionList() {}

	public override void Awake() {
		base.Awake();
		// MissionView is read from the parent object, so this list must sit directly under it;
		// OrientationChanged runs once here so maxInset is set before any change arrives.
		missionView = transform.parent.gameObject.GetComponent<MissionView>();
		Singleton<Orientation>.Instance.OrientationChanged += OrientationChanged;
		OrientationChanged();
	}

	private void OnDestroy() {
		// HasInstance guards the unsubscribe so teardown does not go through Instance when no
		// Orientation exists.
		if (Singleton<Orientation>.HasInstance) {
			Singleton<Orientation>.Instance.OrientationChanged -= OrientationChanged;
		}
	}

	public override int SectionCount() {
		if (missionItems == null) {
			return 0;
		}
		return 1;
	}

	public override int ItemCount(int section) {
		if (missionItems == null) {
			return 0;
		}
		return missionItems.Count;
	}

	public override bool WillItemDestroy(Control ctrl, int section, int index) {
		// Up to five discarded rows are kept for reuse and false is returned for them; after that,
		// true is returned.
		if (itemCache.Count < 5) {
			itemCache.Add (ctrl.gameObject);
			return false;
		}
		return true;
	}

	public override Control CreateItem(int section, int index) {
		var name = Localization.Localize("name_" + missionItems[index], "name");
		var comment = Localization.Localize("MISSION_TYPE_TAG_VALUE_" + missionItems[index], "info");

		string _prefab = "Prefabs/Interface/ListItem";
		ListItem li;
		GameObject prefab;
		// Cached rows are taken from the front of the list; new rows get a ListItemDetails as
		// their Right control.
		if (itemCache.Count > 0) {
			prefab = itemCache[0];
			itemCache.RemoveAt(0);
			li = prefab.GetComponent<ListItem>();
		} else {
			prefab = GameObject.Instantiate(Resources.Load (_prefab)) as GameObject;
			prefab.transform.position = transform.position;
			li = prefab.GetComponent<ListItem>();

			string prefab2 = "Prefabs/Interface/ListItemDetails";
			ListItemDetails lid = (GameObject.Instantiate(Resources.Load(prefab2)) as GameObject).GetComponent<ListItemDetails>();
			lid.Anchor = new [] {Control.anchor.MAX_SIDE, Control.anchor.CENTER};
			li.Right = lid;

			Vector3 pos = lid.transform.localPosition;
			pos.z = 0;
			lid.transform.localPosition = pos;
		}

		var missionObject = SkyCore.objects.map[SkyObjectType.Mission].Find((SkyObject x) => x.tag == missionItems[index]);
		var texLeft = missionObject != null ? missionObject.Icon : null;

		var leftImage = li.Left as Sprite;
		if (li.Left != null) {
			// An existing left control is destroyed when there is no icon or it is not a Sprite;
			// Left is cleared only in the first case, because in the second a new icon replaces it
			// below.
			if (texLeft == null || li.Left.GetType() != typeof(Sprite)) { // remove image on icon type mismatch (or icon type shouldn't exist)
				li.Left.transform.parent = null;
				GameObject.Destroy(li.Left.gameObject);
				leftImage = null;
				if (texLeft == null) {
					li.Left = leftImage;
				}
			}
		}
		if (texLeft != null) { // icon texture could have changed
			if (leftImage == null) {
				string prefab22 = "Prefabs/Interface/Search/Icon";
				var obj = GameObject.Instantiate(Resources.Load(prefab22)) as GameObject;
				leftImage = obj.GetComponent<Sprite>() ?? obj.GetComponentInChildren<Sprite>();
				Control l = obj.GetComponent<Control>();
				li.Left = l;
			}
			if (leftImage != null) {
				leftImage.SetTexture(texLeft);
			}
		}

		if (li.Left != null) {
			Vector3 pos = li.Left.transform.localPosition;
			pos.z = 0;
			li.Left.transform.localPosition = pos;
		}

		if (li.Right != null) {
			var lid = li.Right.GetComponent<ListItemDetails>();
			if (lid != null) {
				var type = ListItemDetails.ItemDetailsType.None;
				lid.CurrentType = type;
				li.UpdateBorders();

				// Handlers are assigned rather than added, so a reused row drops the closures
				// holding the previous row's section and index.
				lid.OnDetailClick = delegate {OnItemDetailButtonClick(section, index);};
			}
		}

		prefab.GetComponent<Button>().OnButtonClick = delegate {
			OnItemClick(section, index);
		};

		li.Text = name;
		li.Comment = comment;

		Evrerel.Interface.UIUtils.ColorizeRecursively(prefab.transform, (obj) => Styles.Instance.ColorByKey(obj));

		return prefab.GetComponent<Control>();
	}

	public override float GetItemSpace(int section, int index) {
		return 56.0f * 1;
	}

	public override void OnItemClick(int section, int index) {
		Debug.Log ("On item click " + section + " " + index + ", animation = " + missionView.IsProcessingAnimation);
		// Clicks made while a MissionView animation runs are dropped.
		if (missionView.IsProcessingAnimation) {
			return;
		}
		if (missionView.OnMissionItemSelected != null) {
			missionView.OnMissionItemSelected (missionItems [index]);
		}
	}

	public void OnItemDetailButtonClick(int section, int index) {
	}

	void OrientationChanged() {
		// Converts the safe-zone bottom inset into list units by dividing by PixelScale.
		maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
	}
}
