/*
 * Shared helpers for the photo screens. They cover aspect-fill cropping of a sprite's first or
 * second texture region, reading an image file on a pool thread, rounding and choosing ISO and
 * exposure values for pickers, nearest-value lookup, and the alert shown when the camera cannot be
 * used. The aspect-fill overloads write into the sprite's uv fields by ref and then rebuild its
 * mesh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evrerel.Astronomy;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public static partial class PhotoViewUtils
    {
        public static void ApplyAspectFill(Evrerel.Interface.Sprite sprite, Vector2 spriteSize, Vector2 texSize)
        {
            if (sprite == null) return;
            // Fields are passed by ref, so the private overload writes the crop directly into the
            // sprite.
            ApplyAspectFill(spriteSize, texSize, ref sprite.uv_size, ref sprite.uv_width, ref sprite.uv_height, ref sprite.uv_left, ref sprite.uv_top);
            sprite.UpdateMesh();
        }

        public static void ApplyAspectFillForTexture2(LastPhotoButtonSprite sprite, Vector2 spriteSize, Vector2 texSize)
        {
            if (sprite == null) return;
            ApplyAspectFill(spriteSize, texSize, ref sprite.uv2_size, ref sprite.uv2_width, ref sprite.uv2_height, ref sprite.uv2_left, ref sprite.uv2_top);
            sprite.UpdateMesh();
        }

        /// <summary>
        /// The centre part of a texSize texture with the sprite's aspect, in texture pixels, so the
        /// sprite is covered without stretching; e.g. a 200x100 texture in a square sprite shows
        /// 100x100 from left 50.
        /// </summary>
        static void ApplyAspectFill(Vector2 spriteSize, Vector2 texSize, ref Vector2 uvSize, ref float width, ref float height, ref float left, ref float top)
        {
            // The smaller ratio picks the axis the texture runs out on first; e.g. a 100x300
            // texture in a 50x50 sprite gives scale 2, a 100x100 crop, left 0 and top 100.
            float scale = Mathf.Min(texSize.x / spriteSize.x, texSize.y / spriteSize.y);
            uvSize = texSize;
            width = spriteSize.x * scale;
            height = spriteSize.y * scale;
            left = (texSize.x - width) / 2;
            top = (texSize.y - height) / 2;
        }

        /// <summary>
        /// The completion runs from a Dispatcher.Add callback on every path, even for an empty
        /// path. It receives null when the path is empty or the read returns null.
        /// </summary>
        public static void LoadImageAsync(string path, Action<Texture2D> completion)
        {
            if (string.IsNullOrEmpty(path)) {
                if (completion != null) Dispatcher.Add(() => completion(null));
                return;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(_ => {
                var data = Utils.ReadAllBytesSafe(path);
                Dispatcher.Add(() => {
                    if (data == null) {
                        if (completion != null) completion(null);
                    }
                    else {
                        // The 1x1 size is a placeholder, since LoadImage resizes the texture to
                        // the decoded image. Clamp stops edge pixels from wrapping when sampled.
                        var tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
                        tex.LoadImage(data);
                        tex.wrapMode = TextureWrapMode.Clamp;
                        if (completion != null) completion(tex);
                    }
                });
            }));
        }

        public static string FormatIso(float iso)
        {
            // Rounds half up by adding 0.5 and truncating; e.g. 99.6 gives "100". Truncation goes
            // toward zero, so this rounding holds only for non-negative values.
            return  ((int)(iso + 0.5f)).ToString();
        }

        /// <summary>
        /// Near-zero and negative exposures give an empty string, and one second or longer is
        /// rounded to whole seconds. Shorter exposures are shown as a rounded reciprocal: 0.004
        /// gives "1/250" and 0.3 gives "1/3".
        /// </summary>
        public static string FormatExposure(float exp)
        {
            if (exp <= float.Epsilon) return string.Empty;
            else if (exp >= 1) return ((int)(exp + 0.5f)).ToString();
            exp = 1 / exp;
            return string.Format("1/{0}", (int)(exp + 0.5f));
        }

        public static string FormatExposureWithSeconds(float exp)
        {
            // No space separates the number and the localized unit, and an empty exposure leaves
            // only the unit.
            return string.Format("{0}{1}", PhotoViewUtils.FormatExposure(exp), Localization.Localize("ssecond"));
        }

        public static string[] FormatIso(float[] isoValues)
        {
            var res = new string[isoValues.Length];
            for (int i = 0; i < isoValues.Length; i++) {
                res[i] = FormatIso(isoValues[i]);
            }
            return res;
        }

        public static string[] FormatExposure(float[] expValues) {
            var res = new string[expValues.Length];
            for (int i = 0; i < expValues.Length; i++) {
                res[i] = FormatExposure(expValues[i]);
            }
            return res;
        }

        /// <summary>
        /// Находит ближайший к x элемент массива values. Ничего не возвращает, если values == null.
        /// </summary>
        public static int? FindIndexForNearest(float x, float[] values)
        {
            // An empty array also gives null. The strict comparison keeps the first of equal
            // distances; e.g. x 3 in {1, 4, 5} gives index 1.
            if (values == null) return null;
            int? res = null;
            float minValue = float.MaxValue;
            for (int i = 0; i < values.Length; i++) {
                var dist = Mathf.Abs(x - values[i]);
                if (dist < minValue) {
                    minValue = dist; res = i;
                }
            }
            return res;
        }

        public static float[] ChooseIsoValues(FloatRange range)
        {
            var res = new List<float>();
            int value;

            // 25 and 50 are checked only against Low, then multiples of 100 are added up to High;
            // e.g. Low 40 and High 350 give 50, 100, 200, 300.
            value = 25;
            if (value >= range.Low) res.Add(value);
            value = 50;
            if (value >= range.Low) res.Add(value);

            for (value = 100; value <= range.High; value += 100) {
                if (value >= range.Low) res.Add(value);
            }
            return res.ToArray();
        }

        /// <summary>
        /// Values come out in descending order: whole seconds from the truncated High down to 1
        /// with no Low check, then 1/2 to 1/9, then 1/10 halving down to 1/5120. Fractions above
        /// High are skipped, and the first one below Low ends its loop. E.g. Low 0.01 and High 0.4
        /// give 1/3 to 1/9, then 1/10, 1/20, 1/40 and 1/80.
        /// </summary>
        public static float[] ChooseExposureValues(FloatRange range) {
            var res = new List<float>();
            for (int value = (int)range.High; value >= 1; value--) {
                res.Add(value);
            }
            for (int value = 2; value < 10; value += 1) {
                float exp = 1 / (float)value;
                if (exp > range.High) continue;
                if (exp >= range.Low) res.Add(exp);
                else break;
            }
            for (int value = 10; value <= 10000; value *= 2) {
                float exp = 1 / (float)value;
                if (exp > range.High) continue;
                if (exp >= range.Low) res.Add(exp);
                else break;
            }
            return res.ToArray();
        }

        public static void ShowCameraUnavailableAlert(CameraView.UnavailableReason reason)
        {
            string title = null, message = null;
            if (reason == CameraView.UnavailableReason.NoPermission) {
                title = Localization.Localize("AstrophotoCameraUnavaliableTextShort");
                message = "CameraUnavailable";
            }
            else if (reason == CameraView.UnavailableReason.AndroidLessThan5) {
                title = Localization.Localize("IsRequired").Replace("%%REQUIREMENT%%", "Android 5");
                message = "AstrophotoAndroid5Required";
            }
            // Reasons other than the two above show no alert.
            if (title == null || message == null) return;

            // Only OK is offered when settings cannot be opened, or for the Android version
            // reason; otherwise the OK button opens the settings.
            if (!Singleton<OpenURLManager>.Instance.CanOpenSettings() || (reason == CameraView.UnavailableReason.AndroidLessThan5)) {
                SkyCore.interfaceScript.AlertManager.ShowAlertOk(message, null, title, null);
            }
            else {
                SkyCore.interfaceScript.AlertManager.ShowAlertOkCancel(message, null, title, (x) =>
                {
                    // Cleared whichever button closes the alert.
                    States.shouldShowAugmentedReality = false;
                    if (x == "ButtonOk") {
                        Singleton<OpenURLManager>.Instance.OpenSettings();
                    }
                });
            }
        }
    }
}
