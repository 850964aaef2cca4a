/*
 * One table row split into a left and a right text part, each with its own background. The part
 * widths come from leftRatio, and Height is the taller text plus rowDistance, rounded with
 * WholePixel.
 */
namespace Evrerel.StarWalk
{
	using UnityEngine;

	using Evrerel;
	using Evrerel.MathLib;
	using Evrerel.Interface;


	public class TableRow : Control 
	{
		SpriteText left, right;
		Sprite9 leftBack, rightBack;
		Control leftPart, rightPart;

		public float leftRatio;
		public float rowDistance;

		public TableRow():base()
		{
		}

		public override void Awake()
		{
			base.Awake();

			leftPart = this.GetChild<Control>("LeftPart");
			left = leftPart.GetChild<SpriteText>("Left");
			rightPart = this.GetChild<Control>("RightPart");
			right = rightPart.GetChild<SpriteText>("Right");
			leftBack = leftPart.GetChild<Sprite9>("background");
			rightBack = rightPart.GetChild<Sprite9>("background");
		}

		/// <summary>
		/// Example with w=300 and leftRatio=0.4, if WholePixel leaves whole numbers unchanged:
		/// leftWidth is 120 and rightWidth 180, so leftPart.BorderMax.x becomes 181 and
		/// rightPart.BorderMin.x becomes 121. Each text width then subtracts delta and its own
		/// borders.
		/// </summary>
		public void SetExpectedWidth(float w)
		{
			int leftWidth = (int)WholePixel(leftRatio*w);
			int rightWidth = (int)WholePixel(w-leftWidth);

			int delta = 1;

			leftPart.BorderMax.x = rightWidth + delta; // inverse
			rightPart.BorderMin.x = leftWidth + delta; // inverse

			left.SetExpectedWidth(leftWidth - delta - left.BorderMax.x - left.BorderMin.x);
			right.SetExpectedWidth(rightWidth - delta - right.BorderMax.x - right.BorderMin.x);
			
		}

		public void SetTexts(string s1, string s2)
		{
			left.Text = s1;
			right.Text = s2;
		}

		public float Height 
		{
			get { return WholePixel(Mathf.Max(left.DesignSize.y, right.DesignSize.y) + rowDistance); }
		}
		
		public void Colorize(Color c)
		{
			leftBack.color = c;
			rightBack.color = c;

			// Styles are reapplied to the whole row after the colours are set.
			this.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey,Styles.Instance.FontSizeByKey);
		}
	}
}
