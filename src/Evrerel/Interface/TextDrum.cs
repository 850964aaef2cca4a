using System;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A drum of text rows turning about its horizontal axis. Row i shows GetString(i); indices are
	/// endless, so GetString folds them into its range. The row in the middle is CurrentIndex, and
	/// OnIndexChanged(index, prevIndex) tells of every change, by the user or by code.
	/// </summary>
	public class TextDrum : CurveRoll
	{
		public SpriteText itemPrefab;
		public float drumRadius = 120;
		public Func<int, string> GetString;
		public Action<int, int> OnIndexChanged;

		int currentIndex;
		bool turnedByUser;

		public int CurrentIndex
		{
			get { return currentIndex; }
			set { SetIndex(value, false); }
		}

		public void ScrollToIndex(int index)
		{
			SetIndex(index, true);
		}

		void SetIndex(int index, bool animated)
		{
			turnedByUser = false;
			ScrollToItem(index - VisibleCount / 2, animated);
			Changed(index);
		}

		void Changed(int index)
		{
			int prevIndex = currentIndex;
			currentIndex = index;
			if (index != prevIndex && OnIndexChanged != null)
				OnIndexChanged(index, prevIndex);
		}

		public void Stop()
		{
			StopScrolling();
			if (turnedByUser)
				Changed(Mathf.RoundToInt(scrollPosition) + VisibleCount / 2);
			turnedByUser = false;
		}

		/// <summary>
		/// Makes the rows again, for a GetString that now gives other texts.
		/// </summary>
		public void Invalidate()
		{
			ResetContent();
		}

		public override Control CreateItem(int index)
		{
			SpriteText text = Instantiate(itemPrefab);
			text.gameObject.SetActive(true);
			text.Text = GetString != null ? GetString(index) : index.ToString();
			return text;
		}

		public override void OnItemClick(int index)
		{
			ScrollToIndex(index);
		}

		/// <summary>
		/// Rows lie on the front of the drum: progress 0 to 1 (top to bottom) turns from 45 degrees
		/// above the middle to 45 below, so the curve never folds back over the -0.5 to 1.5 that
		/// CurveRoll searches. Offsets are in points from the bottom left corner; each row is one arc
		/// step high, foreshortened away from the middle.
		/// </summary>
		static float Angle(float progress)
		{
			return (progress - 0.5f) * Mathf.PI / 2;
		}

		public override Vector2 CurveOffset(float progress)
		{
			Vector2 s = get_size(true);
			return new Vector2(s.x / 2, s.y / 2 - drumRadius * Mathf.Sin(Angle(progress)));
		}

		public override Vector2 CurveSize(float progress)
		{
			return new Vector2(get_size(true).x, drumRadius * Mathf.PI / 2 / VisibleCount * Mathf.Cos(Angle(progress)));
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			turnedByUser = true;
			base.OnMove(pos, deltaPos);
		}

		public override void Update()
		{
			base.Update();
			if (turnedByUser) {
				// While the user turns it, the row nearest the middle is the current one; the turn
				// ends when the drum rests on a whole row.
				Changed(Mathf.RoundToInt(scrollPosition) + VisibleCount / 2);
				if (MouseManager.ScrolledControl != this && scrollPosition == (float)Math.Round(scrollPosition))
					turnedByUser = false;
			}
		}
	}
}
