using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Hands the first touch (else the left mouse button) to the registered Controls. A press goes
	/// to the controls of the topmost open panel that it hits (an open panel takes the taps on it),
	/// there to the active control drawn on top that hits it, preferring one that is still
	/// scrolling (ScrollMousePriority); once the finger moves past its ClickLimit, the nearest
	/// scrollable control from it upwards takes the gesture over as ScrolledControl. A second
	/// finger's move goes to the gesture's control as OnMove2. A release without a move is a
	/// click; after one the control with the gesture gets the last move as a slide.
	/// </summary>
	public static class MouseManager
	{
		static readonly List<Control> controls = new List<Control>();
		static Vector2 startPos, lastPos, lastDelta;
		static bool pressed, moved;

		public static Control FocusControl { get; private set; }
		public static Control ScrolledControl { get; private set; }

		public static void Register(Control control)
		{
			if (!controls.Contains(control))
				controls.Add(control);
		}

		public static void Unregister(Control control)
		{
			controls.Remove(control);
			if (FocusControl == control)
				FocusControl = null;
			if (ScrolledControl == control)
				ScrolledControl = null;
		}

		public static void Update()
		{
			Vector2 pos;
			bool down, up;
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch(0);
				pos = touch.position;
				down = touch.phase == TouchPhase.Began;
				up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			} else {
				pos = Input.mousePosition;
				down = Input.GetMouseButtonDown(0);
				up = Input.GetMouseButtonUp(0);
			}
			if (down)
				Begin(pos);
			else if (pressed && Input.touchCount > 1)
				Move2(Input.GetTouch(0), Input.GetTouch(1));
			else if (pressed) {
				// The move of this frame; a finger held still before it lifts ends with no speed.
				lastDelta = pos - lastPos;
				if (lastDelta != Vector2.zero)
					Move(pos);
			}
			if (up && pressed)
				End(pos);
		}

		static int Depth(Transform t)
		{
			int depth = 0;
			for (; t != null; t = t.parent)
				depth++;
			return depth;
		}

		// Whether a is drawn over b: a child after its parent, a later sibling's branch after an
		// earlier one's.
		static bool DrawnOver(Transform a, Transform b)
		{
			int da = Depth(a), db = Depth(b);
			for (int d = da; d > db; d--)
				a = a.parent;
			for (int d = db; d > da; d--)
				b = b.parent;
			for (; a != b && a.parent != b.parent; a = a.parent, b = b.parent) {}
			if (a == b || a.parent == null)
				return da >= db;
			for (int i = 0; ; i++) {
				Transform child = a.parent.GetChild(i);
				if (child == a || child == b)
					return child == b;
			}
		}

		// The panel opened last is drawn on top: its controls come before those of the panels under
		// it and before those on no panel.
		static int Layer(Control c)
		{
			Panel panel = c.GetComponentInParent<Panel>();
			return panel == null ? 0 : panel.OpenOrder;
		}

		static void Begin(Vector2 pos)
		{
			Control best = null;
			foreach (Control c in controls) {
				if (c == null || !c.gameObject.activeInHierarchy || !c.HitTest(pos))
					continue;
				int layer = Layer(c), bestLayer = best == null ? -1 : Layer(best);
				if (layer > bestLayer || layer == bestLayer && (c.ScrollMousePriority && !best.ScrollMousePriority
					|| c.ScrollMousePriority == best.ScrollMousePriority && DrawnOver(c.transform, best.transform)))
					best = c;
			}
			pressed = true;
			moved = false;
			startPos = lastPos = pos;
			lastDelta = Vector2.zero;
			FocusControl = best;
			// A scrollable control follows the finger from the start, and stops coasting under it.
			ScrolledControl = best != null && best.IsScrollable() ? best : null;
			if (best != null)
				best.OnBegin(pos);
		}

		static void Move(Vector2 pos)
		{
			lastPos = pos;
			if (FocusControl != null && !moved && (pos - startPos).magnitude > FocusControl.ClickLimit()) {
				moved = true;
				Control scrollable = FocusControl;
				while (scrollable != null && !scrollable.IsScrollable())
					scrollable = scrollable.get_parent();
				if (ScrolledControl == null && scrollable != null) {
					// The scroller above takes the gesture over with the whole move so far.
					FocusControl.OnLoseFocus();
					FocusControl = ScrolledControl = scrollable;
					scrollable.OnMove(pos, pos - startPos);
					return;
				}
			}
			Control target = ScrolledControl ?? FocusControl;
			if (target != null)
				target.OnMove(pos, lastDelta);
		}

		// Two fingers: the control that has the gesture gets their move as one, and the release is
		// no click.
		static void Move2(Touch first, Touch second)
		{
			lastPos = first.position;
			lastDelta = Vector2.zero;
			if (first.deltaPosition == Vector2.zero && second.deltaPosition == Vector2.zero)
				return;
			moved = true;
			Control target = ScrolledControl ?? FocusControl;
			if (target != null)
				target.OnMove2(new[] { first.position, second.position }, new[] { first.deltaPosition, second.deltaPosition });
		}

		static void End(Vector2 pos)
		{
			pressed = false;
			Control focus = FocusControl, target = ScrolledControl ?? focus;
			if (focus != null && !moved) {
				focus.OnEnd();
				focus.OnClick(pos);
			} else if (target != null) {
				target.OnSlide(pos, lastDelta, Time.deltaTime);
				target.OnEnd();
			}
			ScrolledControl = null;
			FocusControl = null;
		}
	}
}
