/*
 * Sky object that travels a tilted ellipse around the navigator, facing along its path, with a
 * temporary speed boost and roll started by Accelerate. Update is meant to run every frame. It
 * advances the boost curve and advances a private clock only while the info fade is full. It then
 * stores the position, rotation, scale and direction that the getters and GetDirection return.
 * While the fade is partial, the rotation blends from the viewer's rotation toward the path-facing
 * one. The object reports itself as a UFO type with zero magnitude and gives fixed answers to the
 * info-object queries.
 */
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.Sky
{
    public class Santa : SkyObject, IInfoObject
    {
        /// <summary>
        /// x is the long radius and y the base short radius; Update multiplies y by 5 on the lower
        /// half of the path.
        /// </summary>
        private Vector2 semiAxes;

        /// <summary>
        /// A random yaw picked once per instance in the constructor.
        /// </summary>
        private Quaternion ellipseRotation = Quaternion.identity;
        /// <summary>
        /// Applied last to the rotation, after the path-facing look and any roll.
        /// </summary>
        private Quaternion modelRotation = Quaternion.Euler(-90, 180, 0);
        /// <summary>
        /// Added before the rotations, so the ellipse centre sits 0.2 units forward in the
        /// ellipse's own frame.
        /// </summary>
        private Vector3 ellipseShift;
        private Quaternion _rotation;
        private Vector3 _scale;

        private const float ACCELERATION_TIME = 0.5f;
        private const float DECELERATION_TIME = 5f;
        private const float BOOST_AMPLITUDE = 10f;
        /// <summary>
        /// Seconds left in the current boost. It counts down from 5.5, and a value near zero means
        /// idle.
        /// </summary>
        private float boostTime;
        private float _boost;
        private Vector3 direction;
        /// <summary>
        /// Used for both the reported surface radius and the uniform scale; the position is also
        /// scaled by MagicDistance.
        /// </summary>
        private float _surfaceRadius = 0.025f * Constellation.MagicDistance;
        private float _santaTime;

        public Santa()
            : base()
        {
            name = "Santa";
            ellipseRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);

            semiAxes = new Vector2(5f, 0.5f);
            ellipseShift = Vector3.forward * 0.2f;
        }

        public float boost
        {
            get { return _boost; }
        }

        public override SkyObjectType type
        {
            get { return SkyObjectType.UFO; }
        }

        public override double SurfaceRadius
        {
            get { return _surfaceRadius; }
        }

        public Quaternion rotation
        {
            get { return _rotation; }
        }

        public Vector3 scale
        {
            get { return _scale; }
        }

        public void Update(Vector3D navigatorPosition, QuaternionD navigatorRotation, IViewer viewer)
        {
            float factor = InfoState.infoFade;
            // At a near-zero fade nothing updates: the previous pose is kept and the boost does
            // not progress.
            if (factor <= 0.000001f)
                return;
            UpdateBoost();
            if (factor >= 1f)
                _santaTime += Time.deltaTime * (1f + _boost);
            float time = _santaTime;

            // At 0.04 radians per unit of clock time, one lap takes 2π/0.04 ≈ 157 seconds without
            // a boost.
            var t = Mathf.Repeat(time * 0.04f, Mathf.PI * 2f);
            var c = Mathf.Cos(t);
            var s = Mathf.Sin(t);
            var semiAxesY = semiAxes.y;
            // On the half where sin is negative, the short radius becomes 2.5 instead of 0.5, so
            // that half of the path bulges further.
            if (s < 0f)
                semiAxesY *= 5;
            Vector3 pos = new Vector3(semiAxes.x * c, semiAxesY * s);
            // This is the derivative of pos with respect to t, which gives the travel direction;
            // pos itself serves as the up vector.
            Vector3 speedDir = new Vector3(semiAxes.x * -s, semiAxesY * c);
            Quaternion look = Quaternion.LookRotation(speedDir, pos);
            Quaternion navigatorRot = (Quaternion)navigatorRotation;
            pos = navigatorRot*ellipseRotation*(pos + ellipseShift);
            look = navigatorRot * ellipseRotation * look;
            if (_boost > 0.000001f)
            {
                // t1 runs from 0 at the start of a boost to 1 at its end, eased by SmoothStep, so
                // the roll makes one full turn. Halfway, with boostTime 2.75, t1 is 0.5 and the
                // roll is 180°.
                float t1 = (ACCELERATION_TIME + DECELERATION_TIME - boostTime) / (ACCELERATION_TIME + DECELERATION_TIME);
                t1 = Mathf.SmoothStep(0f, 1f, t1);
                float delta = Mathf.Repeat(t1 * 1f, 1f) * 360f;
                look *= Quaternion.AngleAxis(delta, Vector3.forward);
            }
            look *= modelRotation;
            if (factor < 1f)
                look = Quaternion.Lerp((Quaternion)viewer.Rotation, look, factor);
            Vector3 sc = Vector3.one * _surfaceRadius;

            // The unit-scale position is stored here; its normalized form becomes the direction
            // before the final scaling and offset.
            position = pos;
            pos = pos.normalized;

            _rotation = look;
            _scale = sc;
            direction = pos;

            position = position * Constellation.MagicDistance + navigatorPosition;
        }

        public override Vector3D GetDirection(Vector3D from)
        {
            return direction;
        }

        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            // Always 0, whatever the inputs.
            return 0;
        }

        public void Accelerate()
        {
            // Calls made during an active boost are ignored, so a boost cannot be restarted
            // midway.
            if (boostTime > 0.000001f)
                return;
            boostTime = ACCELERATION_TIME + DECELERATION_TIME;
        }

        private void UpdateBoost()
        {
            if (boostTime < 0.000001f)
                return;
            // During the first 0.5 s, boostTime goes from 5.5 to 5 and t goes from 0 to 1, so the
            // boost rises as 10t² from 0 to 10.
            if (boostTime > DECELERATION_TIME)
            {
                float t = (boostTime - DECELERATION_TIME) / ACCELERATION_TIME;
                t = 1 - t;
                _boost = BOOST_AMPLITUDE * (t * t);
            }
            else
            {
                // Then t = 1 − boostTime/5 and the boost falls as 10(1−t²); at boostTime 2.5, t is
                // 0.5 and the boost is 7.5.
                float t = boostTime / DECELERATION_TIME;
                t = 1 - t;
                _boost = BOOST_AMPLITUDE * (1 - t * t);
            }
            boostTime -= Time.deltaTime;
        }

        public override double TargetFov(Vector3D from, double JD)
        {
            // 1.5 times the screen aspect ratio; a 1920×1080 screen gives about 2.67.
            double maxDim = 1.5 * System.Math.Max(Screen.width, Screen.height) / System.Math.Min(Screen.width, Screen.height);
            // Four times the angle, in radians, that the scaled radius subtends at the given
            // distance, converted to degrees.
            return 4 * System.Math.Atan2(maxDim * SurfaceRadius, Vector3D.Distance(position, from)) * 57.29577951308232;
        }

        public override Texture Icon
        {
            get
            {
                // "@2x" textures are chosen at a pixel scale of 2 or more.
                string post = Utils.PixelScale(1) >= 2.0f ? "@2x" : string.Empty;
                return Resources.Load("Textures/Interface/Search/UFOs/" + name + post) as Texture;
            }
        }

        public override string tag
        {
            get { return "Santa"; }
        }

        public string galleryTag
        {
            get { return tag; }
        }

        public bool Allowed3D
        {
            get { return true; }
        }

        #region IInfoObject implementation

        public string[] GetFactsIdentifiers()
        {
            return new[] { tag };
        }

        public string GetFiguresKind()
        {
            return "Santa";
        }

        public string GetInfographicsKind()
        {
            return null;
        }

        public string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
        {
            return null;
        }

        public bool AtlasAvailability
        {
            get { return false; }
        }

        public System.Collections.Generic.List<string> Missions
        {
            get { return null; }
        }

        #endregion
    }
}
