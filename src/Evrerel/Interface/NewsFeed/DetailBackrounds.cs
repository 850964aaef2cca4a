using UnityEngine;

namespace Evrerel.Interface.NewsFeed
{
    /// <summary>
    /// Three-part detail background: a top gradient, a nine-sliced middle and a bottom part.
    /// </summary>
    public class DetailBackrounds : Control
    {
        [SerializeField]
        private Sprite top;
        [SerializeField]
        private Sprite9 mid;
        [SerializeField]
        private Sprite bot;

        private float topmidsize;

        public DetailBackrounds()
        {

        }

        public void SetFakeItemSpace(float space)
        {
            // From |##MID##BOT| to |top#####MID##BOT|
            // total size was 8 (##MID##BOT), but will be 10
            // middle is 6, but will be 10
            // top must be 2

            topmidsize = space;

            // Top takes whatever the new space has beyond the middle height, and the middle then
            // sits directly below it.
            top.DesignSize.y = WholePixel(topmidsize - mid.DesignSize.y);
            mid.BorderMax.y = top.DesignSize.y;
            // The bottom fills what is left but never exceeds the control height.
            bot.DesignSize.y = Mathf.Min(WholePixel(size.y - top.DesignSize.y - mid.DesignSize.y), size.y);
        }

        public void SetOffset(float offset)
        {
            //Full parameter really depends to the shape of the top gradient sprite
            // if not equals to 1.0 for offset >= 0.5 then sharp line will appear

            mid.material.SetFloat("_Full", offset);

            top.alpha = offset;

            var oldHasMidSprite = mid.gameObject.activeSelf;

            // At offset 1 or more, top alone covers the middle's area and the middle is hidden.
            if(offset >= 1)
            {
                top.DesignSize.y = WholePixel(topmidsize);
                mid.SetActive(false);
            }
            else
            {
                if(!oldHasMidSprite)
                    top.DesignSize.y = WholePixel(topmidsize - mid.DesignSize.y);
                mid.SetActive(true);
            }

            // When the requested space is smaller than the middle, top's height goes negative and
            // top is hidden.
            if(top.DesignSize.y < 0)
            {
                top.SetActive(false);
            }
            else
            {
                top.SetActive(true);
            }

            // Relayout happens only when the middle's visibility actually changed.
            if(oldHasMidSprite != mid.gameObject.activeSelf)
            {
                top.Layout(top.parent);
                mid.Layout(mid.parent);
                bot.Layout(bot.parent);
            }
        }
    }
}
