/*
 * Lays out a horizontal bar with optional left, center and right controls cloned from prefab
 * objects. Awake runs ForceInit to instantiate and parent them. OnLayout then anchors left and
 * right to their sides and widens the center's horizontal borders so it clears them. The center's
 * borders are captured once at init and added back on each layout, so repeated layouts do not
 * accumulate.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class NavigationBar : Control
	{
		public GameObject leftObject;
		public GameObject centerObject;
		public GameObject rightObject;

		private Control LeftControl;
		/// <summary>
		/// Center borders as read from the fresh clone; OnLayout adds the side widths to these
		/// values, not to the current borders.
		/// </summary>
		private Vector2 originalCenterMinBorder = Vector2.zero;
		private Vector2 originalCenterMaxBorder = Vector2.zero;

		private Control CenterControl;
		private bool isCenterText = false;
		private Control RightControl;

		private bool initDone = false;

		public NavigationBar() : base()
		{ }

		public override void Awake()
		{
			base.Awake();
			ForceInit();
		}

		/// <summary>
		/// The initDone guard means an external call before Awake and the call from Awake create
		/// the clones only once.
		/// </summary>
		public void ForceInit()
		{
			if (initDone) {
				return;
			}

			if (leftObject != null) {
				LeftControl = (Instantiate(leftObject) as GameObject).GetComponent<Control>();
				// Unity appends "(Clone)" to instantiated names; stripping it keeps the child's
				// name equal to the prefab's for lookups by name.
				LeftControl.name = LeftControl.name.Replace("(Clone)", string.Empty);
				LeftControl.transform.parent = transform;
				// Reparenting keeps the world position, which is the prefab's position, so this
				// turns that position into the offset inside the bar.
				LeftControl.transform.localPosition = LeftControl.transform.position;
			}

			if (centerObject != null) {
				CenterControl = (Instantiate(centerObject) as GameObject).GetComponent<Control>();
				CenterControl.name = CenterControl.name.Replace("(Clone)", string.Empty);
				CenterControl.transform.parent = transform;
				CenterControl.transform.localPosition = CenterControl.transform.position;
				isCenterText = (CenterControl as SpriteText) != null;
				originalCenterMinBorder = CenterControl.BorderMin;
				originalCenterMaxBorder = CenterControl.BorderMax;
			}

			if (rightObject != null) {
				RightControl = (Instantiate(rightObject) as GameObject).GetComponent<Control>();
				RightControl.name = RightControl.name.Replace("(Clone)", string.Empty);
				RightControl.transform.parent = transform;
				RightControl.transform.localPosition = RightControl.transform.position;
			}

			// Runs after all clones are parented, so they are under the hierarchy it is given.
			Utils.SetLayerRecursively(gameObject, gameObject.layer);

			initDone = true;
		}

		public override void OnLayout()
		{
			float leftWidth = 0;
			if (LeftControl != null) {
				LeftControl.Anchor[0] = Control.anchor.MIN_SIDE;
				// Width is converted into the bar's pixel scale: a sufficient width of 40 plus a
				// border of 4 at child scale 2 with bar scale 1 gives 88.
				leftWidth = (LeftControl.sufficient_size.x + LeftControl.BorderMin.x) * LeftControl.PixelScale / PixelScale;
			}

			float rightWidth = 0;
			if (RightControl != null) {
				RightControl.Anchor[0] = Control.anchor.MAX_SIDE;
				rightWidth = (RightControl.sufficient_size.x + RightControl.BorderMax.x) * RightControl.PixelScale / PixelScale;
			}
			
			if (CenterControl != null) {
				CenterControl.Anchor[0] = Control.anchor.BOTH_SIDE;
				if (isCenterText) {
					// Text gets the same border on both sides, the larger of the two needs, so it
					// stays centred on the bar: left 30+5 and right 60+5 give 65 on each side.
					float textBorders = Mathf.Max(leftWidth + originalCenterMinBorder.x, rightWidth + originalCenterMaxBorder.x);
					CenterControl.BorderMin.x = textBorders;
					CenterControl.BorderMax.x = textBorders;
				}
				else {
					// Non-text content simply fills the gap between the left and right controls.
					CenterControl.BorderMin.x = leftWidth + originalCenterMinBorder.x;
					CenterControl.BorderMax.x = rightWidth + originalCenterMaxBorder.x;
				}
			}
		}
	}
}
