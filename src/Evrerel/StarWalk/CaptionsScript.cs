using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// The names written under the selectable solar objects and the brightest stars (the view
    /// Prefabs/Sky/Caption), shown while captions are on and the object is on the screen and
    /// visible there (a moon only once it stands apart from its planet).
    /// </summary>
    public class CaptionsScript : MonoBehaviour
    {
        public float starMagnitudeLimit = 1.5f;

        public readonly Dictionary<SkyObject, Caption> Captions = new Dictionary<SkyObject, Caption>();

        void Start()
        {
            var prefab = Resources.Load("Prefabs/Sky/Caption") as GameObject;
            var objects = Objects.Instance.solarObjects.Where(x => x.IsSelectable).Cast<SkyObject>()
                .Concat(Objects.Instance.map[SkyObjectType.Star].Where(x => x.magnitude < starMagnitudeLimit));
            foreach (var obj in objects)
            {
                var caption = Instantiate(prefab, transform).GetComponent<Caption>();
                caption.captionedObject = obj;
                // The style's colour and text size first, so the caption takes the size of its text.
                UIUtils.ChangeStyleRecursively(caption.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                caption.Text = obj.Title;
                Captions[obj] = caption;
            }
        }

        void Update()
        {
            var viewer = SkyCore.skyViewer;
            foreach (var pair in Captions)
            {
                var direction = pair.Key.GetDirection(viewer);
                var point = viewer.WorldToScreenCenteredPoint(ref direction);
                var caption = pair.Value;
                bool shown = States.isCaptions && point.z > 0 && Math.Abs(point.x) < Screen.width / 2 && Math.Abs(point.y) < Screen.height / 2 && viewer.IsVisible(pair.Key);
                caption.Alpha = shown ? InfoState.infoFade : 0;
                // Centred just under the object.
                caption.BorderMin = new Vector2((float)point.x + Screen.width / 2f, (float)point.y + Screen.height / 2f) / caption.PixelScale
                    - new Vector2(caption.DesignSize.x / 2, caption.DesignSize.y * 1.5f);
                caption.Layout(null);
            }
        }
    }
}
