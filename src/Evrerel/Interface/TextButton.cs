/*
 * Implements a text button that sizes itself to its label, with an optional unlock-mode icon taken
 * from a sprite atlas. Any change to the text, font size or unlock mode recomputes the width. The
 * width is the measured text plus the cached text margins, a fixed padding and the icon size,
 * never below MinWidth and snapped to a 4-unit grid. OnLayout reserves room for the icon at the
 * text's right margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
	public class TextButton : Button
	{

        /// <summary>
        /// Horizontal UV offset of each unlock mode's icon in the atlas; V_OFFSET gives the row.
        /// Undefined has no entry because that mode hides the icon.
        /// </summary>
        private static readonly Dictionary<UnlockMode, float> U_OFFSETS = new Dictionary<UnlockMode, float> {
            {UnlockMode.Buy, 0f},
            {UnlockMode.Facebook, 128f},
            {UnlockMode.Twitter, 160f},
            {UnlockMode.Subscribe, 192f}};
        private float borderMax;
        private float borderMin;
		private UnlockMode _mode;
        private SpriteText _text;
        private SpriteBase _border;
        private SpriteBase _iconSprite;
        private const float BORDERS = 16f;
        private const float V_OFFSET = 320f;

		public TextButton ()
		{
		}

		public override void Awake ()
		{
			base.Awake ();

            _text = this.GetChild<SpriteText>("Text", false);
            // The text's original horizontal margins are cached before anything changes them.
            // OnLayout rebuilds BorderMax.x from this value plus the icon size.
            borderMax = _text.BorderMax.x;
            borderMin = _text.BorderMin.x;
            _border = this.GetChild<SpriteBase>("Border", false);
            _iconSprite = this.GetChild<SpriteBase>("Icon", false);
            // Buttons default to the Buy icon until a caller changes the unlock mode.
            UnlockMode = UnlockMode.Buy;
		}
			 
        private void Start()
        {
            UpdateWidth();
        }

        public float MinWidth{get; set;}

		public string Text{
			get{ return _text.Text;}
            set { 
                if (_text != null) {
                    _text.Text = value;
                    UpdateWidth();
                } else 
                    Debug.LogError ("Error: _text is null in TextButton");
            }
		}

		public Color Color{
            get { return _text.color; }
			set {
                _text.color = value;
                _border.color = value;
                if (HasIcon)
                    _iconSprite.color = value;
			}
		}

        public UnlockMode UnlockMode
        {
            get { return _mode; }
            set { 
                _mode = value;
                // Without an icon sprite, the mode is only stored and the width is not recomputed
                // here.
                if (_iconSprite != null) {
                    if (_mode == UnlockMode.Undefined) {
                        _text.BorderMax.x = 0;
                        _iconSprite.SetActive(false);
                    } else {
                        _iconSprite.SetActive(true);
                        // Indexing throws for any mode that has no U_OFFSETS entry.
                        _iconSprite.uv_left = U_OFFSETS[value];
                        _iconSprite.uv_top = V_OFFSET;
                        _iconSprite.UpdateMesh();
                    }
                    UpdateWidth();
                }
            }
        }

        public override void OnLayout()
        {
            // An inactive icon takes no space, so the text's right margin falls back to the cached
            // value.
            var iconSize = IsIconActive ? IconSize : 0;
            _text.BorderMax.x = iconSize + borderMax;
            if (HasIcon)
            {
                _iconSprite.DesignSize.x = iconSize; 
                _iconSprite.DesignSize.y = iconSize;
            }
        }

        private void UpdateWidth()
        {
            Width = DesiredWidth;
        }

        public float IconSize
        {
            // The icon is drawn no larger than the text's character size.
            get { return HasIcon ? Mathf.Min(CharacterSize, _iconSprite.DesignSize.y) : 0f; }
        }

        public float DesiredWidth
        {
            get { return GetDesiredWidth(Text, IsIconActive); }
        }

        public float TextAlpha
        {
            get { return _text.alpha;}
            set {
                _text.alpha = value;
				if (HasIcon)
                _iconSprite.alpha = value;
            }
        }

        public float BorderAlpha
        {
            get { return _border.alpha; }
            set { _border.alpha = value; }
        }

        public float Width
        {
            get { return DesignSize.x; }
            // For example, 173 becomes 172, and then MinWidth 170 still allows 172; 150 becomes
            // 148 and is raised to 170.
            set { DesignSize.x = Mathf.Max(MinWidth, value - value % 4); } //4px grid
        }

        public float Height
        {
            get { return DesignSize.y; }
            set { DesignSize.y = value; }         
        }

        public float CharacterSize {
            get { return _text.BaseCharacterSize; }
            set {
                _text.BaseCharacterSize = value;
                UpdateWidth();
            }
        }

        protected float GetTextWidth(string text)
        {
            return EvenSize(_text.GetTextWidth(text));
        }

        protected float GetDesiredWidth(string text, bool hasIcon)
        {
            // For example, text measuring 100 with margins of 8 and 8 and no icon needs 100 + 16 +
            // 16 = 132, so a MinWidth of 170 wins.
            return Math.Max(MinWidth, GetTextWidth(text) + borderMax + borderMin +
                GetBorders(hasIcon));
        }

        private float GetBorders(bool hasIcon) {
            return BORDERS + (hasIcon ? IconSize : 0);
        }

        public bool HasIcon {
            get { return _iconSprite != null; }
        }

        public bool IsIconActive {
            // Reports whether the icon is shown now, so it can be false even when HasIcon is true.
            get { return HasIcon && _iconSprite.gameObject.activeSelf; }
            protected set { _iconSprite.SetActive(value); }
        }
    }
	
}
