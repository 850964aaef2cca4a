/*
 * Implements a draggable slider whose Progress value, from 0 to 1, follows the pointer along one
 * axis: the x axis when horizontal is true, otherwise the y axis. Pointer callbacks turn the
 * screen position into Progress and report it through OnChanged. OnEnd also raises OnSlideEnd.
 * OnLayout then moves the "normal" thumb, and the optional "pressed" thumb, to the Progress point.
 * It stretches the optional "track" child up to that same point.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class Slider : Control
	{
		public delegate void OnSliderDelegate(Slider who, float progress, bool moving);
		public OnSliderDelegate OnChanged;
		
		public delegate void OnSlideEndDelegate(Slider who);
		public OnSlideEndDelegate OnSlideEnd;
		
		public float Progress = 0.5f;
		
		protected Control normal;
		protected Control pressed;
		private Control track;
		
		public bool horizontal = true;
		
		public override void Awake()
		{
			base.Awake();
			
			normal = transform.Find("normal").GetComponent<Control>();
			normal.gameObject.SetActive(true);
			
			int dim = horizontal ? 0 : 1;
			// Anchoring the thumb to the start side makes BorderMin, which OnLayout sets, measure
			// from the slider's start.
			normal.Anchor[dim] = anchor.MIN_SIDE;
			
			var p = transform.Find("pressed");
			if (p != null)
				pressed = p.GetComponent<Control>();
			
			if (pressed != null)
			{
				pressed.gameObject.SetActive(false);
				pressed.Anchor[dim] = anchor.MIN_SIDE;
			}
			
			var t = transform.Find("track");
			if (t != null)
				track = t.GetComponent<Control>();
			
			mouseControl = true;
		}
		
		public override void OnBegin( Vector2 pos )
		{
			normal.gameObject.SetActive(false);
			if (pressed != null)
				pressed.gameObject.SetActive(true);
		
			SetProgressByPos(pos);
		
			if (OnChanged != null)
				OnChanged(this, Progress, false);
		}
		
		/// <summary>
		/// Shifts pos from screen space to the slider's own start corner. For example, with size.x
		/// 200 and relPos.x 50, Progress becomes 0.25. A zero size leaves Progress unchanged and
		/// avoids a division by zero.
		/// </summary>
		private void SetProgressByPos(Vector2 pos)
		{
			Vector2 relPos = pos - new Vector2(Screen.width, Screen.height) / 2 - (position - size / 2);
			
			int dim = horizontal ? 0 : 1;
			if (size[dim] > 0)
				Progress = Mathf.Clamp01(relPos[dim] / size[dim]);
		}
		
		public override void OnEnd()
		{
			normal.gameObject.SetActive(true);
			if (pressed != null)
				pressed.gameObject.SetActive(false);
			
			if (OnChanged != null)
				OnChanged(this, Progress, false);
			
			if (OnSlideEnd != null)
				OnSlideEnd(this);
		}

		public override void OnMove( Vector2 pos, Vector2 deltaPos )
		{
			SetProgressByPos(pos);

			if (OnChanged != null)
				OnChanged(this, Progress, true);
		}
		
		public override bool IsScrollable()
		{
			return true;
		}
		
		public override void OnLayout()
		{
			Vector2 normalOffset = normal.BorderMin + normal.DesignSize / 2;
			
			// calc for normal.position
			int dim = horizontal ? 0 : 1;
			// Converts pixels to design units and places the thumb's centre at the Progress point.
			// For example, Progress 0.5, size 400 and PixelScale 2 give 100. A thumb 20 wide then
			// gets BorderMin 90. The clamp covers Progress values set from outside the 0 to 1
			// range.
			normalOffset[dim] = Mathf.Clamp(Progress * size[dim], 0, size[dim]) / PixelScale;
			
			normal.BorderMin[dim] = normalOffset[dim] - normal.DesignSize[dim] / 2;
			
			if (pressed != null)
				pressed.BorderMin[dim] = normal.BorderMin[dim];
			
			if (track != null)
				track.DesignSize[dim] = normalOffset[dim];
		}
		
		public override bool HitTest(Vector2 pos)
		{
			Vector2 normalSize = size;
			int dim = horizontal ? 0 : 1;
			
			// Widens the hit area along the slide axis by the thumb's pixel size, so the thumb
			// stays clickable where it extends past the slider.
			normalSize[dim] += normal.DesignSize[dim] * PixelScale;
			
			return InRect(position, normalSize, pos);
		}
	}
}
