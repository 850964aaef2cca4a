/*
 * Lays out child controls side by side horizontally, giving each one a share of this control's
 * width. Shares come from the serialized or assigned Portions array; when there is none, equal
 * shares are generated and regenerated as the child count changes. An explicitly assigned array is
 * used only when its length matches the child count. OnLayout sets each child's anchors, borders
 * and design size, and it runs again whenever children are added or removed.
 */
using Evrerel.Interface;
using System.Linq;
using UnityEngine;

public class PortionsControl : Control
{
	[SerializeField]
	float[] _portions;

	/// <summary>
	/// True while _portions holds generated equal shares, which may be replaced when the child
	/// count changes; the Portions setter clears it.
	/// </summary>
	bool _isPortionsAutoset = false;

	void OnTransformChildrenChanged () {
		Layout(GetComponentInParent<Control>());
	}

	public override void OnLayout ()
	{
		base.OnLayout ();

		int n = gameObject.transform.childCount;

		// && binds tighter than ||, so generated shares are replaced only on a count mismatch. A
		// user-set array of the wrong length is kept and leads to the early return below.
		if (_portions == null || _portions.Length == 0 || _isPortionsAutoset && n != _portions.Length) {
			SetEqualPortions (n);
			_isPortionsAutoset = true;
		}

		if (_portions == null || _portions.Length != n) {
			return;
		}

		// A single child fills the whole area, whatever its portion is.
		if (n == 1) {
			Transform child = transform.Cast<Transform> ().FirstOrDefault ();
			LayoutTheOnlyChildControl (child.GetComponent<Control> ());
		} else {
			int offset = 0;
			int total = transform.childCount;
			for (int i = 0; i < total; i++) {
				Transform child = transform.GetChild (i);
				float portion = _portions [i];
				Control childControl = child.GetComponent<Control> ();
				// offset adds up the integer widths, so each child starts where the previous one
				// ended.
				int oneLayoutExtent = LayoutChildControl (childControl, portion, offset, i == n - 1);
				offset += oneLayoutExtent;
			}
		}
	}

	public float[] Portions {
		get { return _portions; }
		set {
			_portions = value;
			_isPortionsAutoset = false;
		}
	}

	void LayoutTheOnlyChildControl (Control child) {
		if (child == null) {
			return;
		}
		child.Anchor = new []{Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE};
		child.BorderMin = Vector2.zero;
		child.BorderMax = Vector2.zero;
	}

	int LayoutChildControl (Control child, float portion, int offset, bool isLast) {
		if (child == null) {
			return 0;
		}
		Vector2 parentSize = get_size (true);

		// A value of 1 or more is an absolute pixel width, and a smaller value is a fraction of
		// the parent width; for example, width 300 with 0.25 gives 75. Truncating to int can leave
		// pixels unused.
		int layoutExtent = (int) (portion >= 1f? portion : parentSize.x*portion);

		if (isLast) {
			// need the last one to take care of the pixel rounding blanks.
			int remainingExtent = (int) parentSize.x - offset;
			layoutExtent = remainingExtent;
		}

		child.Anchor = new []{Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE};
		child.BorderMin = new Vector2 (offset, 0);
		// The right border is whatever width remains after offset plus this child's width.
		child.BorderMax = new Vector2 (parentSize.x - (offset + layoutExtent), 0);
		child.DesignSize = new Vector2 (layoutExtent, parentSize.y);
		return layoutExtent;
	}

	void SetEqualPortions (int n)
	{
		if (n <= 0) {
			_portions = null;
			return;
		}

		// For example, 4 children get 0.25 each.
		float portion = (float)1 / n;

		float[] unassigned = new float[n];
		for (int i = 0; i < n; i++) {
			unassigned [i] = portion;
		}

		_portions = unassigned;
	}
}
