/*
 * Lays out a two-column text row. Awake finds the left and right parts, their texts and their
 * backgrounds among the children, so it must run before the other members are used.
 * SetExpectedWidth splits a width by leftRatio, SetTexts fills both cells, Height reports the
 * taller cell plus spacing, and Colorize tints both backgrounds and reapplies styles.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.Interface
{
    public class TableRow : Control
    {
        SpriteText left;
        SpriteText right;
        Sprite9 leftBack;
        Sprite9 rightBack;
        Control leftPart;
        Control rightPart;

        public float leftRatio;
        public float rowDistance = 0;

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

       public void SetExpectedWidth(float w)
        {
            // The right width takes what remains after the left, so together they cover w; with
            // leftRatio 0.25 and w 200, the left gets about 50 and the right about 150.
            int leftW = (int)WholePixel(leftRatio * w);
            int rightW = (int)WholePixel(w - leftW);
            int difBorder = 1;
            // Each part's far border is the other part's width plus one, so the left part ends
            // just before the right part begins and a small gap separates them.
            leftPart.BorderMax.x = rightW + difBorder;
            rightPart.BorderMin.x = leftW + difBorder;
            // The text width is what is left inside its part after the gap and the text's own
            // borders are subtracted.
            left.SetExpectedWidth(leftW - difBorder - left.BorderMax.x - left.BorderMin.x);
            right.SetExpectedWidth(rightW - difBorder - right.BorderMax.x - right.BorderMin.x);
        }

        public void SetTexts(string s1, string s2)
        {
            left.Text = s1;
            right.Text = s2;
        }

        public float Height {
            get{
                return WholePixel(Mathf.Max(left.DesignSize.y, right.DesignSize.y) + rowDistance);
            }
        }

        public void Colorize(Color c)
        {
            leftBack.color = rightBack.color = c;
            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
        }

    }
}
