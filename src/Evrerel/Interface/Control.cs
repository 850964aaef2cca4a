/*
 * Lays out a tree of UI objects in pixel coordinates measured from the screen center, and gives
 * them empty input hooks to override. Layout sets an object's alpha, scale type, pixel size and
 * position from its parent, writes its transform, then calls Layout on each active child Control
 * with itself as parent. A child's finalAlpha and finalScaleType are therefore only valid once its
 * parent's Layout has run. While enabled, an object with mouse control on registers with
 * MouseManager. Child Control lookups are cached per Transform.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel.Interface
{
   public class Control : MonoBehaviour {

		public enum anchor {
			MIN_SIDE,
			MAX_SIDE,
			BOTH_SIDE,
			CENTER,
			RATIO,
			NONE,
			/// <summary>
			/// The aliases share values, so left and SIDE_LEFT act exactly as MIN_SIDE, and right,
			/// up and SIDE_RIGHT act exactly as MAX_SIDE.
			/// </summary>
			left = MIN_SIDE, right = MAX_SIDE, up = MAX_SIDE, SIDE_LEFT = MIN_SIDE, SIDE_RIGHT = MAX_SIDE
		};

		public enum idx { X, Y };

		/// <summary>
		/// Layout adds the value to the parent's scale type and clamps the sum to 0..1.
		/// InverseScale instead flips the parent's type (1 - parent).
		/// </summary>
		public enum RelativeScaleType {
			as_parent = 0,
			small = -1,
			big = 1,
			InverseScale = 2,
		};

		/// <summary>
		/// Starts at infinity so that Layout's first comparison always differs and the transform is
		/// written on the first pass.
		/// </summary>
		protected Vector3 local_position = Vector3.one * float.PositiveInfinity;
		public bool keepProportions;
		public bool roundPixel;
		public RelativeScaleType relativeScale;
		[HideInInspector]
		public float forcedScale;
		public bool mouseControl;

		/// <summary>
		/// Index 0 is the X axis and 1 is the Y axis. Layout and sizing read both indexes, so the
		/// array needs at least two entries.
		/// </summary>
		public anchor[] Anchor = new anchor[]{anchor.CENTER, anchor.CENTER};

		public Vector2 DesignSize = Vector2.zero;

		[HideInInspector]
		public Vector2 InitialSize = Vector2.zero;
		public Vector2 BorderMin = Vector2.zero;
		public Vector2 BorderMax = Vector2.zero;

		/// <summary>
		/// Held in pixels; get_size divides by PixelScale to return points.
		/// </summary>
		public Vector2 size = Vector2.zero;
		/// <summary>
		/// Offset in pixels from the screen center, as InRect shows.
		/// </summary>
		public Vector2 position = Vector2.zero;

		public float alpha = 1;
		/// <summary>
		/// Alpha multiplied down the ancestor chain, set by Layout.
		/// </summary>
		protected float finalAlpha = 1;
		public float FinalAlpha {
			get {
				return finalAlpha;
			}
		}

		protected int finalScaleType = 1;
		public int ScaleType {
			get {
				if (relativeScale == RelativeScaleType.as_parent || relativeScale == RelativeScaleType.InverseScale) 
					return finalScaleType;
				// Fixed types ignore the parent. small gives 1 + (-1) = 0, and big gives 1 + 1 =
				// 2, clamped to 1.
				return Math.Min (1, Math.Max (0, 1 + (int)relativeScale));
			}
		}

		public float PixelScale {
			get {
				if (forcedScale != 0)
					return forcedScale;
				return Utils.PixelScale (ScaleType);
			}
		}

		public bool MouseControl {
			get { 
				return mouseControl;
			}
			set {
				// When the object is inactive, only the flag changes, and OnEnable registers the
				// object later if the flag is set.
				if (mouseControl == value)
					return;
				mouseControl = value;
				if (gameObject.activeSelf)
					if (value)
						MouseManager.Register (this);
					else
						MouseManager.Unregister (this);
			}
		}

		private Dictionary<Transform, Control> components = new Dictionary<Transform, Control>();

		/// <summary>
		/// A null result is cached as well, so a Transform is queried only once.
		/// </summary>
		public Control GetComponent(Transform tr) {
			Control comp;
			if (!components.TryGetValue (tr, out comp))
				components [tr] = comp = tr.GetComponent<Control> ();
			return comp;
		}

		private float _moveSensitivity = 20f;

		public virtual void Awake() {
		}

		private void Register () {
			MouseManager.Register (this);
		}

		private void Unregister () {
			MouseManager.Unregister (this);
		}

		/// <summary>
		/// On activation, the object is laid out against its current parent, because a parent's
		/// Layout skips inactive children.
		/// </summary>
		public void SetActive (bool active) {
			GameObject self = this.gameObject;
			if (active == self.activeSelf)
				return;
			self.SetActive (active);
			if (active) 
				Layout (get_parent ());
		}

		protected virtual void OnEnable () {
			// The design size becomes the reference size on the first enable. get_ratio and
			// keepProportions divide by it.
			if (InitialSize == Vector2.zero)
				InitialSize = DesignSize;
			parent = get_parent ();
			if (mouseControl)
				Register ();
			OnEnableImplEvrerel ();
		}

		protected virtual void OnDisable () {
			// Runs whether or not mouseControl is set.
			Unregister ();
			OnDisableImplEvrerel ();
		}

		public virtual void OnBegin (Vector2 pos) {}
		public virtual void OnEnd () {}

		public virtual void On3DTouch (Vector2 pos, float pressure, float maxPressure) {}

		public virtual void OnEnableImplEvrerel () {}
		public virtual void OnDisableImplEvrerel () {}

		public virtual void OnClick (Vector2 pos) {}

		public virtual void OnMove (Vector2 pos, Vector2 deltaPos) {}
		public virtual void OnMoveRight (Vector2 pos, Vector2 deltaPos) {}

		public virtual void OnMove2 (Vector2[] pos, Vector2[] deltaPos) {}

		public virtual void OnSlide (Vector2 pos, Vector2 deltaPos, float deltaTime) {}
		public virtual void OnSlide2 (Vector2[] pos, Vector2[] speed) {}

		public virtual void OnWheel (float wheel) {}

		public virtual void OnLoseFocus () {}

		public virtual bool IsScrollable () {
			return false;
		}

		public virtual bool ScrollMousePriority {
			get {
				return false;
			}
		}

		public float MoveSensitivity {
			get {
				return _moveSensitivity;
			}
			set {
				_moveSensitivity = value;
			}
		}

		public virtual float ClickLimit () {
			// The distance scales with screen density. For example, sensitivity 20 at 200 dpi
			// gives 20 * 2 = 40. With dpi 0 it falls back to the pixel scale for type 1.
			return MoveSensitivity * (Device.dpi == 0 ? Utils.PixelScale (1) : Device.dpi / 100);
		}

		public virtual Vector2 get_size (bool in_points = true) {
			return in_points ? size / PixelScale : size;
		}

		public Vector2 GetSize (bool in_points = true) { return get_size (in_points); }
		public Vector2 expected_size { get { return get_expected_size (parent, true); } }
		public Vector2 sufficient_size { get { return get_sufficient_size (true, true); } }
		public Vector2 GetSufficientSize () { return get_sufficient_size (true, true); }

		public Vector2 get_expected_size (Control parent, bool in_points = true) {
			return get_expected_size (parent.size, parent.get_ratio (), in_points);
		}

		/// <summary>
		/// Each axis is handled on its own. BOTH_SIDE stretches to the parent minus the scaled
		/// borders: parent 1000, borders 10 and 10, scale 2 gives 1000 - 40 = 960. RATIO scales the
		/// design size by the parent's growth ratio. Every other anchor uses the design size.
		/// </summary>
		public Vector2 get_expected_size (Vector2 parent_size, Vector2 parent_ratio, bool in_points) {
			Vector2 real_size = Vector2.zero;
			for (int i = 0; i != 2; i++) {
				if (Anchor [i] == anchor.BOTH_SIDE)
					real_size [i] = parent_size [i] - (BorderMin [i] + BorderMax [i]) * PixelScale;
				else if (Anchor [i] == anchor.RATIO)
					real_size [i] = DesignSize [i] * PixelScale * parent_ratio [i];
				else
					real_size [i] = DesignSize [i] * PixelScale;
			}
			// Scales InitialSize uniformly by the smaller axis ratio so the result fits inside the
			// computed box. For example, InitialSize (100,50) against (300,100) gives ratios 3 and
			// 2, so the result is (200,100). A zero InitialSize axis borrows the other axis's
			// ratio.
			if (keepProportions && InitialSize != Vector2.zero) {
				float w_ratio = InitialSize.x > 0 ? real_size.x / InitialSize.x : real_size.y / InitialSize.y;
				float h_ratio = InitialSize.y > 0 ? real_size.y / InitialSize.y : w_ratio;
				real_size = InitialSize * Mathf.Min (w_ratio, h_ratio);
			}
			return in_points ? real_size / PixelScale : real_size;
		}

		/// <summary>
		/// Per axis, returns the largest of the object's own design size and, for each active child
		/// Control, that child's recursive sufficient size plus its scaled borders. The work is
		/// done in pixels and converted at the end.
		/// </summary>
		public Vector2 get_sufficient_size (bool self_include = true, bool in_points = true) {
			Vector2 max_size = self_include ? DesignSize * PixelScale : Vector2.zero;
			for (int i = 0; i != transform.childCount; i++) {
				Transform child = transform.GetChild (i);
				if (!child.gameObject.activeSelf)
					continue;
				Control control = this.GetComponent (child);
				if (control == null)
					continue;
				max_size = Vector2.Max (max_size, control.get_sufficient_size (true, false) + 
					(control.BorderMin + control.BorderMax) * PixelScale);
			}
			return in_points ? max_size / PixelScale : max_size;
		}

		/// <summary>
		/// Shows how far the current size has grown from the reference size in points, per axis. An
		/// axis whose reference size is zero stays at 1.
		/// </summary>
		public Vector2 get_ratio () {
			Vector2 size_ratio = Vector2.one;
			for (int i = 0; i != 2; i++)
				if (InitialSize [i] != 0)
					size_ratio [i] = size [i] / PixelScale / InitialSize [i];
			return size_ratio;
		}

		public Vector2 get_position () {
			return position;
		}

		public Vector2 GetPosition () { return position; }

		/// <summary>
		/// The parent Control as of the last enable or Layout.
		/// </summary>
		[HideInInspector]
		public Control parent;

		public T GetChild<T> (string childName, bool canBeMissing = false) where T : Component {
			return ControlExtensions.GetChild<T> (this, childName, canBeMissing);
		}

		public Control get_parent () {
			return transform.parent != null ? GetComponent(transform.parent) : null;
		}

		public virtual void Layout(Control parent = null) { 
			this.parent = parent;
			float _alpha = parent == null ? alpha : parent.finalAlpha * alpha;
			// Skips the whole subtree when it was already invisible and stays invisible, so
			// positions are not recomputed.
			if (finalAlpha == 0 && _alpha == 0)
				return;
			finalAlpha = _alpha;
			int parent_type;
			Vector2 parent_size, parent_ratio, parent_position;
			if (parent == null) {
				// The root takes the full screen, scale type 1 and the screen center as its parent
				// frame.
				parent_type = 1;
				parent_size = new Vector2 (Screen.width, Screen.height);
				parent_ratio = Vector2.one;
				parent_position = Vector2.zero;
			} else {
				parent_type = parent.ScaleType;
				parent_size = parent.size;
				if (Anchor [0] == anchor.RATIO || Anchor [1] == anchor.RATIO)
					parent_ratio = parent.get_ratio ();
				else 
					parent_ratio = Vector2.one;
				parent_position = parent.position;
			}
			// Set before size is computed, so PixelScale in the lines below already uses the new
			// type. For example, parent type 1 with small gives 0, and parent type 1 with
			// InverseScale also gives 0.
			finalScaleType = relativeScale == RelativeScaleType.InverseScale ? 1 - parent_type : Math.Min (1, Math.Max (0, (int)relativeScale + parent_type));
			size = get_expected_size (parent_size, parent_ratio, false);
			Vector2 delta_position = Vector2.zero;
			// MIN_SIDE puts the object's min edge at the parent's min edge plus the border. For
			// example, parent 1000, size 200, BorderMin 10, scale 1 gives -500 + 100 + 10 = -390.
			// MAX_SIDE mirrors this, and CENTER or BOTH_SIDE shift by half the border difference.
			for (int i = 0; i != 2; i++)
				if (Anchor [i] == anchor.MIN_SIDE)
					delta_position [i] = -parent_size [i] / 2 + size [i] / 2 + BorderMin [i] * PixelScale;
				else if (Anchor [i] == anchor.MAX_SIDE)
					delta_position [i] = parent_size [i] / 2 - size [i] / 2 - BorderMax [i] * PixelScale;
				else if (Anchor [i] == anchor.BOTH_SIDE || Anchor [i] == anchor.CENTER)
					delta_position [i] = (BorderMin [i] / 2 - BorderMax [i] / 2) * PixelScale;
				else if (Anchor [i] == anchor.RATIO)
					delta_position [i] = -parent_size [i] / 2 + (DesignSize [i] / 2 + BorderMin [i]) * PixelScale * parent_ratio[i];
			position = parent_position + delta_position;
			// Rounds in screen-pixel space with the origin at a corner, then converts back to
			// center-relative coordinates.
			if (roundPixel) {
				Vector2 center = new Vector2 (Screen.width, Screen.height) / 2;
				Vector2 px_position = position + center;
				px_position = new Vector2 (Mathf.FloorToInt (px_position.x + 0.5f), Mathf.FloorToInt (px_position.y + 0.5f));
				position = px_position - center;
			}
			Vector3 local_pos = new Vector3 (position.x, position.y, transform.localPosition.z);
			// Subtracts the parent transform's world X and Y to turn the center-relative position
			// into a local one. The root leaves it unchanged.
			if (parent != null) {
				local_pos.x -= transform.parent.position.x;
				local_pos.y -= transform.parent.position.y;
			}
			// Writes the transform only when the value changed.
			if (this.local_position != local_pos) {
				this.local_position = local_pos;
				transform.localPosition = local_pos;
			}
			OnLayout();
			// Children are laid out after OnLayout, so a subclass can adjust its own state before
			// the children read it.
			for (int i = 0, count = transform.childCount; i != count; i++) {
				Transform child = transform.GetChild (i);
				if (!child.gameObject.activeSelf)
					continue;
				Control control = this.GetComponent (child);
				if (control == null)
					continue;
				control.Layout (this);
			}
		}

		public virtual void OnLayout () {}

		/// <summary>
		/// Converts the screen point to center-relative coordinates and tests a half-open box, so
		/// the left and bottom edges count as hits and the right and top edges do not.
		/// </summary>
		public bool InRect (Vector2 position, Vector2 size, Vector2 screenPos) {
			Vector2 xy = screenPos - new Vector2 (Screen.width, Screen.height) / 2;
			return  xy.x >= position.x - size.x / 2 && 
					xy.x <  position.x + size.x / 2 &&
					xy.y >= position.y - size.y / 2 &&
					xy.y <  position.y + size.y / 2; 
		}

		public virtual bool HitTest (Vector2 pos) {
			return InRect (position, size, pos);
		}

		private void OnDestroy () {}

		/// <summary>
		/// Rounds x so that x * PixelScale lands on a whole pixel. For example, scale 2 and x 3.3
		/// give 6.6, rounded to 7, so the result is 3.5. Values already on a whole pixel are
		/// returned as they are.
		/// </summary>
		public float WholePixel (double x) {
			double px = x * PixelScale;
			if (((float)px) == ((int)px))
				return (float)x;
			return (float)(Math.Floor (px + 0.5) / PixelScale);
		}

		/// <summary>
		/// With scale 1 and x 5, WholePixel(3) is 3, so the result is 6.
		/// </summary>
		public float EvenSize (double x) {
			return WholePixel (x / 2 + 0.5) * 2;
		}

		public Vector2 WholeVector (double x, double y) {
			return new Vector2 (WholePixel (x), WholePixel (y));
		}

		public Vector2 WholeVector (Vector2 v) {
			return WholeVector (v.x, v.y);
		}

	}
}
