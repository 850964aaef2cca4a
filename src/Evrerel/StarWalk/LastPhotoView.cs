/*
 * Shows one photo in the _image sprite, cropped to fill the view, with a navigation bar whose back
 * button raises BackClicked. Init hooks the button once, on first enable. SetImage assigns the
 * texture and clears _prevSize, so the next OnLayout applies aspect fill through PhotoViewUtils.
 */
using UnityEngine;
using System;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// Экран, показывающий последнее фото
    /// </summary>
    public class LastPhotoView : Evrerel.Interface.Control
    {
        [SerializeField]
        private NavigationBar _bar;
        [SerializeField]
        private Evrerel.Interface.Sprite _image;

        /// <summary>
        /// View size that the last aspect fill was computed for; zero forces a new one.
        /// </summary>
        private UnityEngine.Vector2 _prevSize;
        private bool _isInitialized;

        protected override void OnEnable() {
            base.OnEnable();
            if (!_isInitialized) Init();
        }

        public override void OnLayout()
        {
            base.OnLayout();
            var viewSize = size;
            var tex = _image.optionalTexture;
            // Aspect fill is recomputed here when the view size changes; SetImage clears the size
            // so the next layout reapplies it for a new image.
            if (viewSize != _prevSize && tex != null) {
                _prevSize = viewSize;
                PhotoViewUtils.ApplyAspectFill(_image, viewSize, new Vector2(tex.width, tex.height));
            }
        }

        private void Init()
        {
            _bar.ForceInit();
            var backButton = _bar.GetChild<Button>("BackButton");
            backButton.OnButtonClick = (_) => OnBackClicked();
            _isInitialized = true;
        }

        public void SetImage(Texture2D tex)
        {
            if (_image == null) return;
            if (tex == null) {
                // A null texture hides the image with zero alpha, and the old texture stays
                // assigned.
                _image.color = new Color(0, 0, 0, 0);
                return;
            }
            if (_image.material == null || _image.material.name != "SimpleColored") {
                // Instantiate copies the loaded material, so changes made through the sprite do
                // not alter the resource asset.
                var mat = (Material)Instantiate(Resources.Load("Materials/SimpleColored"));
                _image.SetMaterial(mat);
            }
            _image.SetTexture(tex);
            _prevSize = Vector2.zero;
            // Opaque white restores visibility after an earlier null call.
            _image.color = new Color(1f, 1f, 1f, 1f);
        }

        public event Action<LastPhotoView> BackClicked;
        protected void OnBackClicked()
        {
            // With no subscribers, nothing happens.
            if (BackClicked != null) BackClicked(this);
        }
    }
}
