/*
 * Shows a texture in a child Sprite, scaled and cropped to this control's size according to
 * CropMode. The crop is done lazily in OnLayout. A size change, a mode change or a new texture
 * sets cropRequired, and the crop runs only once the sprite has a real texture; until then it is
 * retried on later layouts. Crop picks a texture region and a sprite size for the mode, then
 * writes them as centered UV coordinates and a design size.
 */
using UnityEngine;
using Evrerel;

namespace Evrerel.Interface
{
    public class CroppedSprite : Control
    {
        public CropMode CropMode;

        /// <summary>
        /// The mode applied by the last successful crop. OnLayout compares it with the public
        /// CropMode so that changing the mode triggers a new crop.
        /// </summary>
        private CropMode LastCropMode;

        /// <summary>
        /// Texture size in pixels, refreshed by PrepareTextureSize just before each crop.
        /// </summary>
        private float _tWidth, _tHeight;

        private string _textureFolder, _textureName;

        private Sprite _sprite;

        private Renderer _spriteRenderer;


        /// <summary>
        /// Starts true so that the first layout with a loaded texture crops.
        /// </summary>
        private bool cropRequired = true;
        private Vector2 _prevSize = Vector2.zero;

        public CroppedSprite()
        {
        }

        public override void Awake()
        {
            base.Awake();
            _sprite = this.GetChild<Sprite>("Sprite");
            // The sprite shows the whole texture until the first crop replaces the UVs.
            _sprite.uv_size = new Vector2(1, 1);
        }

        public override void OnLayout()
        {
            Vector2 new_size = get_size();
            if (_prevSize != new_size || CropMode != LastCropMode)
            {
                cropRequired = true;
                _prevSize = new_size;
            }
            // If the texture is not ready yet, the flag stays set and the crop is retried on the
            // next layout.
            if (cropRequired)
            {
                if (PrepareTextureSize())
                {
                    Crop();
                    cropRequired = false;
                    LastCropMode = CropMode;
                }
            }
        }

        private bool PrepareTextureSize()
        {
            Texture texture = _sprite.RealTex;
            if (texture != null)
            {
                _tWidth = texture.width;
                _tHeight = texture.height;
                return true;
            }
            return false;
        }

        public bool SetTexture(string folder, string name)
        {
            cropRequired = true;
            return _sprite.SetTexture(folder, name);
        }
        
        public bool SetTexture(Texture2D texture)
        {
            cropRequired = true;
            return _sprite.SetTexture(texture);
        }

        private void Crop()
        {
            float new_tex_width = 0;
            float new_tex_height = 0;
            float new_width = 0;
            float new_height = 0;

            // CropAny shows a centered region of PixelScale × size texture pixels, one texture
            // pixel per screen pixel, while both texture sides are large enough. Example: a
            // 400×300 texture, PixelScale 2 and a 100×100 control give a centered 200×200 region.
            if (CropMode == CropMode.CropAny)
            {
                new_tex_width = Mathf.Min(_tWidth, PixelScale * get_size().x);
                new_tex_height = Mathf.Min(_tHeight, PixelScale * get_size().y);

                var _Wscale = _tWidth / (PixelScale * get_size().x);
                var _Hscale = _tHeight / (PixelScale * get_size().y);
                var Cr = get_size().x / get_size().y;
                var Tr = _tWidth / _tHeight;
                // If the texture is smaller than that region on some side, the region is shrunk to
                // the control's aspect ratio, keeping the full texture along the tighter side.
                // Example: a 150×300 texture with PixelScale 2 and a 100×100 control gives Wscale
                // 0.75 and a 150×150 region.
                if (Mathf.Min(_Wscale, _Hscale) < 1)
                {
                    if (_Hscale < _Wscale)
                    {
                        new_tex_width = PixelScale * get_size().x * _Hscale;
                        new_tex_height = _tHeight;
                    }
                    else
                    {
                        new_tex_height = PixelScale * get_size().y * _Wscale;
                        new_tex_width = _tWidth;
                    }
                }

                new_width = get_size().x;
                new_height = get_size().y;
            }
            else if (CropMode == CropMode.CropY)
            {
                new_width = get_size().x;
                var c_height = get_size().y;
                var res = _tWidth / _tHeight;
                new_height = Mathf.Min(c_height, new_width / res);
                new_tex_height = new_height / new_width * _tWidth;
                new_tex_width = _tWidth;
            }
            else if (CropMode == CropMode.CropX)
            {
                new_height = get_size().y;
                var c_width = get_size().x;
                var res = _tWidth / _tHeight;
                new_width = Mathf.Min(c_width, new_height * res);
                new_tex_width = new_width / new_height * _tHeight;
                new_tex_height = _tHeight;
            }
            else if (CropMode == CropMode.HorizontalBanner)
            {
                new_height = get_size().y;
                new_width = get_size().x;

                // The larger ratio makes the texture cover both axes, and the excess is cut from
                // the center. Example: a 1000×500 texture in a 300×300 control gives a scale of
                // 0.6 and a 500×500 region.
                var scale_factor = Mathf.Max(new_height / _tHeight, new_width / _tWidth);
                new_tex_height = new_height / scale_factor;
                new_tex_width = new_width / scale_factor;
            }

            // Half of the cut-away rows and columns are removed from each side. For example, a
            // 150-row region of a 300-row texture gives uv_top 0.25 and uv_height 0.5. Any other
            // CropMode value leaves all four sizes at zero, so the sprite gets a zero design size.
            _sprite.uv_top = (_tHeight - new_tex_height) / (2 * _tHeight);
            _sprite.uv_height = new_tex_height / _tHeight;
            _sprite.uv_left = (_tWidth - new_tex_width) / (2 * _tWidth);
            _sprite.uv_width = new_tex_width / _tWidth;
            _sprite.DesignSize = new Vector2(new_width, new_height);
            _sprite.UpdateMesh();
        }

        /// <summary>
        /// Returns the sprite size chosen by the last crop, or the sprite's own design size before
        /// any crop.
        /// </summary>
        public Vector2 ImageSize
        {
            get { return _sprite.DesignSize; }
        }
    }
}
