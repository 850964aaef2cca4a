/*
 * Lays out a scrolling roll of items along a curve that subclasses define through CurveOffset and
 * CurveSize, where progress 0 to 1 spans VisibleCount item slots. OnLayout creates items lazily
 * through CreateItem as their slots come into range, sizes and places them on the curve, and drops
 * those that leave it. Drags map pointer positions back to curve progress with NearestProgress and
 * shift scrollPosition. Drag, scroll and stop calls record a release state, which Update turns
 * into an exponentially decaying glide while MouseManager reports no control scrolling this one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evrerel;

namespace Evrerel.Interface
{
	public class CurveRoll : Control, ICurveRoll
	{
		public int VisibleCount = 5;
		public float scrollPosition;
		public float ColliderMargin = 20;
		
		private float scrollSpeed;
		/// <summary>
		/// Items keyed by item index; a null from CreateItem is stored too, so that index is not
		/// created again while it stays in range.
		/// </summary>
		private Dictionary<int, Control> visibleItems = new Dictionary<int, Control>();
		private const float scrollFriction = 5;
		private float releasePosition;
		private float releaseSpeed;
		/// <summary>
		/// Seconds since the last release state was saved; -1 means no glide is running and Update
		/// leaves the position alone.
		/// </summary>
		private float scrollTime = -1;
		
		public CurveRoll()
		{
		}

		public virtual Control CreateItem(int index)
		{
			return null;
		}

		public virtual bool WillItemDestroy(Control ctrl, int index)
		{
			return true;
		}
		
		public virtual void OnItemClick(int index)
		{

		}

		public virtual Vector2 CurveOffset(float progress)
		{
			return Vector2.zero;
		}
		
		public virtual Vector2 CurveSize(float progress)
		{
			return Vector2.zero;
		}

		/// <summary>
		/// Searches from coarse to fine. The first pass samples progress -0.5 to 1.5 in steps of
		/// 0.1 around the start value 0.5. Each later pass searches within one previous step either
		/// side of the best sample, using a step ten times smaller. Points are compared in
		/// coordinates centered on the screen, and squared distances are enough because only their
		/// order matters.
		/// </summary>
		public float NearestProgress(Vector2 pos)
		{
			Vector2 mousePos = pos - new Vector2(Screen.width, Screen.height) / 2;
			
			float sz = size.magnitude;
			
			float best = 0.5f;
			
			float min_dist = float.PositiveInfinity;
			for(int i = 0; i != 5; ++i)
			{
				float pow = Mathf.Pow(10, -i - 1);
				float st = Mathf.Clamp(best - Mathf.Pow(10, -i), -0.5f, 1.5f);
				float end = Mathf.Clamp(best + Mathf.Pow(10, -i), -0.5f, 1.5f);
				for(float t = st; t <= end; t += pow)
				{
					Vector2 pt = CurveOffset(t) * PixelScale + position - size / 2;
					float dist = (pt - mousePos).sqrMagnitude;
					if(dist < min_dist)
					{
						min_dist = dist;
						best = t;
					}
				}
				
				// Stops refining once one step of progress times the control's diagonal is under
				// one unit; e.g. a diagonal of 500 stops after the pass with step 0.001.
				if(sz * pow < 1)
					break;
			}

			return best;
		}

		public float DistanceToCurve(Vector2 pos)
		{
			float progress = NearestProgress(pos);
			Vector2 pt = CurveOffset(progress) * PixelScale + position - size / 2;
			Vector2 curve_size = CurveSize(progress) * PixelScale;
			
			Vector2 mousePos = pos - new Vector2(Screen.width, Screen.height) / 2;
			
			// Distance to the nearest curve point minus half the item diagonal there, so it is
			// negative when pos falls within a circle of that diameter.
			return (pt - mousePos).magnitude - curve_size.magnitude / 2;
		}
		
		/// <summary>
		/// Chooses the visible item whose position is closest to the click; with no visible items,
		/// the ContainsKey check below skips the call.
		/// </summary>
		public override void OnClick(Vector2 pos)
		{
			Vector2 mousePos = pos - new Vector2(Screen.width, Screen.height) / 2;
			
			int best = 0;
			float min_dist = float.PositiveInfinity;
			
			foreach(int i in visibleItems.Keys)
			{
				Control ctrl = visibleItems[i];
				
				float dist = (ctrl.position - mousePos).sqrMagnitude;
				if(dist < min_dist)
				{
					min_dist = dist;
					best = i;
				}
			}
			
			if(visibleItems.ContainsKey(best))
				OnItemClick(best);
		}

		void SaveReleaseState()
		{
			releasePosition = scrollPosition;
			releaseSpeed = scrollSpeed;
			scrollTime = 0;
		}

		/// <summary>
		/// Moving the pointer toward lower progress raises scrollPosition, and a change of one
		/// whole curve (progress 1) scrolls VisibleCount items. Speed is estimated from this
		/// frame's movement so that a later release can glide.
		/// </summary>
		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			float prev = NearestProgress(pos - deltaPos);
			float next = NearestProgress(pos);
			
			float diffPos = (prev - next) * VisibleCount;
			
			scrollPosition += diffPos;
			
			if(diffPos != 0 && Time.deltaTime != 0)
			{
				scrollSpeed = diffPos / Time.deltaTime;
			}

			// Restarts the glide clock on every move, so Update glides from here once the control
			// is no longer being scrolled.
			SaveReleaseState();
		}

		/// <summary>
		/// Where a glide at the current speed would settle (scrollPosition + speed / friction),
		/// rounded to the nearest item; e.g. position 2.3 and speed 4 give 3.1, so 3.
		/// </summary>
		float TargetPos()
		{
			float curPos = scrollPosition + (scrollSpeed / scrollFriction);
			return Mathf.Floor(curPos + 0.5f);
		}
		
		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{	
			float prev = NearestProgress(pos - deltaPos);
			float next = NearestProgress(pos);
			
			if(prev != next && deltaTime != 0)
			{
				scrollSpeed = (prev - next) * VisibleCount / deltaTime;
			}

			// Replaces the measured speed with one whose glide ends exactly on TargetPos, because
			// Update settles at releasePosition + releaseSpeed / scrollFriction. The measured
			// speed above only feeds TargetPos.
			scrollSpeed = (TargetPos() - scrollPosition) * scrollFriction;
			
			SaveReleaseState();
		}
		
		public override bool IsScrollable()
		{
			return true;
		}
		
		public override void OnLayout()
		{
			int i_scroll = (int)System.Math.Floor(scrollPosition);
			// Slots count as visible while their center progress is less than half a slot outside
			// 0..1; with VisibleCount 5, that means strictly between -0.1 and 1.1.
			float h = -0.5f / VisibleCount;
			float hs = 1 + 0.5f / VisibleCount;

			for(int i = i_scroll; i <= i_scroll + VisibleCount; ++i)
			{
				// Center of slot i on the curve; e.g. scrollPosition 2.3 and VisibleCount 5 put
				// item 3 at (3.5 - 2.3) / 5 = 0.24.
				float progress = (i + 0.5f - scrollPosition) / VisibleCount;

				if(progress <= h || progress >= hs)
					continue;

				if(!visibleItems.ContainsKey(i))
				{
					visibleItems[i] = CreateItem(i);
					
					if(visibleItems[i] != null)
						visibleItems[i].transform.parent = gameObject.transform;

					if(visibleItems[i] != null)
						Utils.SetLayerRecursively(visibleItems[i].gameObject, gameObject.layer);
				}

				if(visibleItems[i] != null)
				{
					visibleItems[i].Anchor = new anchor[2];
					visibleItems[i].DesignSize = CurveSize(progress);
					
					Vector2 item_size = visibleItems[i].get_expected_size(this, true);
					// Subtracting half the laid-out size centers the item on the curve point.
					visibleItems[i].BorderMin = CurveOffset(progress) - item_size / 2;
					
					ICurveRollItem curveRollItem = visibleItems[i] as ICurveRollItem;
					if(curveRollItem != null)
					{
						curveRollItem.VisualProgressDidChanged(progress);
					}
				}

			}
			
			// Indices to remove are collected first, because the dictionary cannot change while
			// its keys are being enumerated.
			List<int> removeItems = new List<int>();

			foreach(int i in visibleItems.Keys)
			{
				float progress = (i + 0.5f - scrollPosition) / VisibleCount;

				if(progress <= h || progress >= hs)
				{
					removeItems.Add(i);
				}
			}
			
			for(int i = 0; i != removeItems.Count; ++i)
			{
				int index = removeItems[i];
				if(visibleItems.ContainsKey(index))
				{
					// WillItemDestroy can keep the game object alive, but the entry is dropped
					// either way.
					if(visibleItems[index] != null && WillItemDestroy(visibleItems[index], index))
					{
						UnityEngine.Object.Destroy(visibleItems[index].gameObject);
					}
					visibleItems.Remove(index);
				}
			}
		}


		public virtual void Update()
		{			
			// The glide runs only while this control is not the one MouseManager reports as
			// scrolled and a release state exists.
			if(MouseManager.ScrolledControl != this && scrollTime >= 0)
			{			
				// Each frame adds at most 0.025 s, so one long frame advances the glide by a
				// bounded step.
				scrollTime += Mathf.Min(Time.deltaTime, 0.025f);
				
				scrollSpeed = releaseSpeed * Mathf.Exp(-scrollFriction * scrollTime);
				
				// Converts speed in items per second to roughly points per second: width plus
				// height in points (at least 1) divided by VisibleCount. Below half a point per
				// second, the glide ends.
				float ss = Mathf.Max(1, (size.x + size.y) / PixelScale) / VisibleCount;
				
				if(Mathf.Abs(scrollSpeed) * ss < 0.5f)
				{
					scrollSpeed = 0;
					// Snaps to the glide's limit, so the final position is exact rather than
					// wherever the decay stopped.
					scrollPosition = releasePosition + releaseSpeed / scrollFriction;
					scrollTime = -1;
				}
				else
				{
					// Integral of the decaying speed: the position moves by releaseSpeed /
					// scrollFriction times (1 - e^(-friction * time)).
					scrollPosition = releasePosition + releaseSpeed / scrollFriction * (1 - Mathf.Exp(-scrollFriction * scrollTime));
				}
			}
		}

		public Control GetItem(int index)
		{
			if (visibleItems.ContainsKey (index)) {
				return visibleItems [index];
			}
			return null;
		}

		public void ResetContent()
		{
			foreach(int i in visibleItems.Keys)
			{
				if(visibleItems[i] != null && WillItemDestroy(visibleItems[i], i))
				{
					UnityEngine.Object.Destroy(visibleItems[i].gameObject);
				}
			}
			visibleItems.Clear();
		}
				
		/// <summary>
		/// Animated scrolling starts a glide whose limit is index, since distance times friction
		/// divided back by friction gives the distance. Without animation, the zero release speed
		/// makes the next Update stop at once at index.
		/// </summary>
		public void ScrollToItem(int index, bool animated)
		{
			if(animated)
			{
				float d = index - scrollPosition;
				scrollSpeed = d * scrollFriction;
			}
			else
			{
				scrollPosition = index;
				scrollSpeed = 0;
			}
			
			SaveReleaseState();
		}
		
		public void StopScrolling()
		{
			scrollSpeed = 0;
			scrollPosition = TargetPos();
			SaveReleaseState();
		}
				
		protected override void OnDisable()
		{
			base.OnDisable();
			StopScrolling();
		}
		
		/// <summary>
		/// The enlarged bounding rectangle is checked first, so the curve search in DistanceToCurve
		/// only runs for points near the control.
		/// </summary>
		public override bool HitTest(Vector2 pos)
		{
			return InRect(position, size + Vector2.one * ColliderMargin * PixelScale, pos)
				&& DistanceToCurve(pos) < ColliderMargin * PixelScale;
		}

	}

}
