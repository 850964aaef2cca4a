/*
 * Builds and animates the 3D view of one constellation: its stars, the lines between them and a
 * cloud of random background stars. Set must run before Update. It loads the star graph and maps
 * each star's parsec distance to a scene distance, using one linear scale below the median
 * distance and another above it. It then gives each star a reveal depth by breadth-first search
 * from the star nearest the view direction, and bakes positions, sizes, colour-atlas UVs and
 * reveal times into three meshes. Each frame, Update moves the object to the navigator position
 * and sends fades, scales, widths and elapsed animation times to the three materials.
 * UpdateParameters sets the fade target, delay and size factor that Update reads.
 */
using Evrerel.MathLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
    public class StarGraph : MonoBehaviour
    {


        protected Constellation constellation;
        /// <summary>
        /// Set places it on the view axis, halfway between the scaled distances of the nearest and
        /// farthest stars.
        /// </summary>
        protected Vector3D constellationCenter = Vector3D.zero;
        /// <summary>
        /// Set places it halfway between constellationCenter and the point at
        /// Constellation.MagicDistance along the view direction.
        /// </summary>
        [HideInInspector]
        public Vector3D rotationCenter = Vector3D.zero;
        /// <summary>
        /// Set finds this child and the other two by name, so "Vertices", "Lines" and "FakeStars"
        /// must exist under this transform.
        /// </summary>
        private Transform Vertices;
        protected Renderer verticesRenderer;
        private Transform Lines;
        protected Renderer linesRenderer;
        private Transform FakeStars;
        protected Renderer fakeStarsRenderer;
        /// <summary>
        /// Half the span between the scaled distances of the nearest and farthest stars.
        /// </summary>
        protected double constellationRadius;

        private Graph<Star> graph;

        /// <summary>
        /// Scene position of each star: its direction times FakeDistance of its parsec distance.
        /// </summary>
        private Dictionary<Star, Vector3> starPos = new Dictionary<Star, Vector3>();
        /// <summary>
        /// Reveal level of each star, from 0 at the start star up to Depth once Set has normalised
        /// it.
        /// </summary>
        private Dictionary<Star, int> starOrder = new Dictionary<Star, int>();
        /// <summary>
        /// Holds star ids, so Contains matches a star by id rather than by reference.
        /// </summary>
        private HashSet<int> starIds = new HashSet<int>();
        private double minParsecDistance = double.PositiveInfinity;
        private double maxParsecDistance = 0;
        private double medianParsecDistance = 0;
        /// <summary>
        /// Holds negated magnitudes, so larger values mean brighter stars.
        /// </summary>
        private double minMagnitude = double.PositiveInfinity;
        private double maxMagnitude = double.NegativeInfinity;
        /// <summary>
        /// Scene units per parsec below the median distance; distanceCoef2 is the same for
        /// distances above it.
        /// </summary>
        private double distanceCoef1 = 0;
        private double distanceCoef2 = 0;
        /// <summary>
        /// realtimeSinceStartup when alpha last reached 1, or 0 if the animation has not started;
        /// selectionAnimationTime works the same way for selection.
        /// </summary>
        protected float visibilityAnimationTime = 0;
        protected float selectionAnimationTime = 0;
        protected float AnimationTime = 1.5f;
        protected float StepTime = 0.15f;
        /// <summary>
        /// Time between reveal levels. Example: Depth 14 gives 1.5 / 15 = 0.1, which is below
        /// StepTime 0.15, so 0.1 is used.
        /// </summary>
        private float stepTime;
        private int Depth;
        /// <summary>
        /// Last reveal step for which a sound was played; Update only plays a sound when the step
        /// count grows past it.
        /// </summary>
        private int soundTrack;
        private float _alpha;
        /// <summary>
        /// Seconds subtracted from both elapsed animation times; UpdateParameters sets 0.25 while
        /// the image is visible.
        /// </summary>
        private float delay;

        /// <summary>
        /// Corner UVs, in the same order as the four vertices of each star quad.
        /// </summary>
        private Vector2[] uvTemplate = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1f, 0), new Vector2(1f, 1f) };

        private float magCoef = 1f;

        public float starBaseScale = 5;
        public float starSelectedScale = 20;
        public float starInfoScale = 24;
        /// <summary>
        /// Star size ranges from 1 - starVariance for the faintest star to 1 + starVariance for the
        /// brightest.
        /// </summary>
        public double starVariance = 0.5;
        public float lineBaseWidth = 1.5f;
        public float lineSelectedWidth = 3f;
        public float lineBaseAlpha = 0.4f;
        public float lineInfoAlpha = 0.2f;
        public float lineOffset = 4;
        public float lineFade = 40;
        public int fakeStarNumber = 100;
        public float fakeStarScale = 24;
        public float fakeStarDegree = 4;

        public StarGraph()
        {
        }

        /// <summary>
        /// Rebuilds all per-constellation state and the three meshes. The graph must have at least
        /// one vertex, since the median lookup indexes the sorted distance list. Every arc endpoint
        /// must also be a vertex, or the starOrder and starPos lookups throw.
        /// </summary>
        public virtual void Set(Constellation constellation)
        {
            this.constellation = constellation;
            this.graph = ObjectsDB.GetStarsPairs(constellation);
            Vertices = transform.Find("Vertices");
            verticesRenderer = Vertices.GetComponent<Renderer>();
            Lines = transform.Find("Lines");
            linesRenderer = Lines.GetComponent<Renderer>();
            FakeStars = transform.Find("FakeStars");
            fakeStarsRenderer = FakeStars.GetComponent<Renderer>();
            int n = graph.vertices.Count;
            int m = graph.arcs.Count;




            // Calculate the scaling factors

            // Calculate the min and max distance from the center
            minParsecDistance = double.PositiveInfinity;
            maxParsecDistance = 0;
            // Calculate the min and max magnitudes
            minMagnitude = Double.PositiveInfinity;
            maxMagnitude = Double.NegativeInfinity;
            var distances = new List<double>();
            for (int i = 0; i != n; i++)
            {
                var p = graph.vertices[i];
                var dist = p.distance;
                minParsecDistance = Math.Min(minParsecDistance, dist);
                maxParsecDistance = Math.Max(maxParsecDistance, dist);
                distances.Add(dist);
                // Negated so that min and max track faintest and brightest the same way they track
                // near and far.
                var mag = -p.magnitude;
                minMagnitude = Math.Min(minMagnitude, mag);
                maxMagnitude = Math.Max(maxMagnitude, mag);
            }

            // Math.Sign keeps the comparison correct for fractional differences that a plain int
            // cast would truncate to 0.
            distances.Sort((x, y) => Math.Sign(x - y));
            medianParsecDistance = distances[n / 2];
            // min - median - max  -->  0 - median - maxRadius ~  -1 - 0 - 1 
            var distance1 = (medianParsecDistance - minParsecDistance);
            var distance2 = maxParsecDistance - medianParsecDistance;
            var radius = 2 * constellation.RadiusInScene;
            distanceCoef1 = radius / (distance1 > 0 ? distance1 : 1);
            distanceCoef2 = radius / (distance2 > 0 ? distance2 : 1);


            starPos.Clear();
            starIds.Clear();
            // Directions are kept apart from positions so the nearest-star search compares
            // directions only, ignoring distance.
            var starDir = new Dictionary<Star, Vector3>();
            for (var i = 0; i != n; i++)
            {
                var s = graph.vertices[i];
                starDir[s] = (Vector3)s.direction;
                starPos[s] = starDir[s] * (float)FakeDistance(s.distance);
                starIds.Add(s.id);
            }
            // FakeDistance grows with distance, so these two values are the extremes of the scaled
            // star distances.
            var minDist2 = FakeDistance(minParsecDistance);
            var maxDist2 = FakeDistance(maxParsecDistance);
            var viewVector = constellation.direction;
            constellationCenter = viewVector * ((minDist2 + maxDist2) / 2);
            constellationRadius = (maxDist2 - minDist2) / 2;
            var starsCenter = viewVector * (double)Constellation.MagicDistance;
            rotationCenter = (starsCenter + constellationCenter) / 2;
            // Select the star closest to the view direction
            var bounds = new Bounds((Vector3)constellationCenter, (Vector3)(Vector3D.one * 10 * constellationRadius));
            Star best = null;
            var minDist = float.PositiveInfinity;
            var viewDir = (Vector3)viewVector;
            // Picks the star with the smallest squared difference between its direction and the
            // view direction; it becomes reveal level 0.
            foreach (var star in starPos.Keys)
            {
                var dist = (viewDir - starDir[star]).sqrMagnitude;
                if (minDist > dist)
                {
                    minDist = dist;
                    best = star;
                }
            }

            starOrder.Clear();
            Depth = 0;
            if (best != null)
            {
                starOrder[best] = 0;
            }
            if (best != null && n > 1)
            {
                // Set animation times

                int prevCount = 1;

                // Each pass raises Depth and gives that level to any unvisited neighbour of a star
                // whose level is below Depth. Stars labelled in the current pass have level equal
                // to Depth, so they do not spread further until the next pass. Example: in chain
                // A–B–C with A first, B gets 1 and C gets 2.
                while (prevCount < n)
                {
                    Depth++;
                    foreach (var arc in graph.arcs)
                    {
                        if (starOrder.ContainsKey(arc.Key) && starOrder[arc.Key] < Depth && !starOrder.ContainsKey(arc.Value))
                        {
                            starOrder[arc.Value] = Depth;
                        }
                        if (starOrder.ContainsKey(arc.Value) && starOrder[arc.Value] < Depth && !starOrder.ContainsKey(arc.Key))
                        {
                            starOrder[arc.Key] = Depth;
                        }
                    }
                    // No new star was reached, so the graph is disconnected; the first unvisited
                    // vertex in list order is seeded at the current Depth and the search continues
                    // from it.
                    if (starOrder.Count == prevCount)
                    {
                        foreach (var star in graph.vertices)
                        {
                            if (!starOrder.ContainsKey(star))
                            {
                                starOrder[star] = Depth;
                                break;
                            }
                        }

                    }
                    prevCount = starOrder.Count;

                }
                // Reorders the graph's own vertex list by reveal level, so GetStars and the mesh
                // loops see stars in reveal order.
                graph.vertices.Sort((x, y) => Math.Sign(starOrder[x] - starOrder[y]));
                // Normalize depths
                var neededDepht = Math.Min(8, n - 1);
                Depth = 0;
                var prevDepth = 0;
                for (int i = 0; i != n; i++)
                {
                    var star = graph.vertices[i];
                    var starLinearDepth = starOrder[star];
                    // Integer division, done before the assignment to float.
                    float starLocalDepth = i * neededDepht / (n - 1);
                    if (starLinearDepth > prevDepth || starLocalDepth > Depth)
                    {
                        Depth++;
                    }
                    starOrder[star] = Depth;
                    prevDepth = starLinearDepth;
                }
            }
            // Spreads all levels over at most AnimationTime, while never making a step longer than
            // StepTime.
            stepTime = Mathf.Min(StepTime, AnimationTime / (Depth + 1));
            visibilityAnimationTime = selectionAnimationTime = 0;
            soundTrack = 0;



            // Create stars mesh
            MeshFilter vfilter = Vertices.GetComponent<MeshFilter>();
            // An existing mesh is cleared and refilled, so repeated Set calls do not allocate new
            // meshes.
            if (vfilter.mesh == null)
            {
                vfilter.mesh = new Mesh();
            }
            else
            {
                vfilter.mesh.Clear();
            }
            // Each star is a quad whose four vertices share one position. The normals carry the
            // corner offset (±scale) in x and y and the reveal time in z.
            var varr0 = new Vector3[4 * n];
            var varr1 = new Vector3[4 * n];
            var varr2 = new Vector2[4 * n];
            var itri = new int[6 * n];
            for (int i = 0; i != n; ++i)
            {
                var star = graph.vertices[i];
                var p = starPos[star];
                varr0[i * 4] = p;
                varr0[i * 4 + 1] = p;
                varr0[i * 4 + 2] = p;
                varr0[i * 4 + 3] = p;
                float scale = 1;
                // Example with starVariance 0.5: the brightest star gets 1.5, the faintest 0.5,
                // and a star midway gets 1. If every star has the same magnitude, all get 1.
                if (maxMagnitude > minMagnitude)
                    scale = (float)(1 - starVariance + 2 * starVariance * (-star.magnitude - minMagnitude) / (maxMagnitude - minMagnitude));
                // Reveal time of the star. Example: level 2 with stepTime 0.1 gives 0.3.
                var sv = (starOrder[star] + 1) * stepTime;
                varr1[i * 4] = new Vector3(-scale, -scale, sv);
                varr1[i * 4 + 1] = new Vector3(-scale, scale, sv);
                varr1[i * 4 + 2] = new Vector3(scale, -scale, sv);
                varr1[i * 4 + 3] = new Vector3(scale, scale, sv);
                // Read as a cell in an atlas two cells wide and four tall: ci / 4 picks the column
                // and ci % 4 the row, counted from the top. Example: cell 5 gives u 0.5–1 and v
                // 0.5–0.75.
                var ci = SkyUtils.ColorIndexFromBV(star.bv) / 16;
                for (int k = 0; k != 4; k++)
                {
                    varr2[i * 4 + k] = new Vector2(0.5f * (uvTemplate[k].x + ci / 4), 0.25f * (uvTemplate[k].y + 3 - ci % 4));
                }
            }
            for (int i = 0; i != n; ++i)
            {
                // Two triangles per quad, (0,1,2) and (2,1,3), covering the four corners.
                itri[6 * i] = 4 * i;
                itri[6 * i + 1] = 4 * i + 1;
                itri[6 * i + 2] = 4 * i + 2;
                itri[6 * i + 3] = 4 * i + 2;
                itri[6 * i + 4] = 4 * i + 1;
                itri[6 * i + 5] = 4 * i + 3;
            }
            vfilter.mesh.vertices = varr0;
            vfilter.mesh.normals = varr1;
            vfilter.mesh.uv = varr2;
            vfilter.mesh.triangles = itri;
            vfilter.mesh.bounds = bounds;

            // Create lines mesh
            MeshFilter lfilter = Lines.GetComponent<MeshFilter>();
            if (lfilter.mesh == null)
            {
                lfilter.mesh = new Mesh();
            }
            else
            {
                lfilter.mesh.Clear();
            }
            var larr0 = new Vector3[4 * m];
            var larr1 = new Vector3[4 * m];
            var larr2 = new Vector2[4 * m];
            var larr3 = new Vector2[4 * m];
            var lind = new int[6 * m];
            for (int i = 0; i != m; ++i)
            {
                var star0 = graph.arcs[i].Key;
                var star1 = graph.arcs[i].Value;
                // Swapping the ends makes every line start at the star revealed first.
                if (starOrder[star0] > starOrder[star1])
                {
                    star0 = graph.arcs[i].Value;
                    star1 = graph.arcs[i].Key;
                }
                var pos0 = starPos[star0];
                larr0[i * 4] = pos0;
                larr0[i * 4 + 1] = pos0;
                larr0[i * 4 + 2] = pos0;
                larr0[i * 4 + 3] = pos0;

                var pos1 = starPos[star1];
                larr1[i * 4] = pos1;
                larr1[i * 4 + 1] = pos1;
                larr1[i * 4 + 2] = pos1;
                larr1[i * 4 + 3] = pos1;

                larr2[i * 4] = new Vector2(-1, -1);
                larr2[i * 4 + 1] = new Vector2(-1, 1);
                larr2[i * 4 + 2] = new Vector2(1, -1);
                larr2[i * 4 + 3] = new Vector2(1, 1);
                // Example: ends at levels 1 and 2 with stepTime 0.1 give (0.2, 0.3).
                var lv = new Vector2((starOrder[star0] + 1), (starOrder[star1] + 1)) * stepTime;
                larr3[i * 4] = lv;
                larr3[i * 4 + 1] = lv;
                larr3[i * 4 + 2] = lv;
                larr3[i * 4 + 3] = lv;
            }
            for (int i = 0; i != m; ++i)
            {
                lind[6 * i] = 4 * i;
                lind[6 * i + 1] = 4 * i + 1;
                lind[6 * i + 2] = 4 * i + 2;
                lind[6 * i + 3] = 4 * i + 2;
                lind[6 * i + 4] = 4 * i + 1;
                lind[6 * i + 5] = 4 * i + 3;
            }
            lfilter.mesh.vertices = larr0;
            lfilter.mesh.normals = larr1;
            lfilter.mesh.uv = larr2;
            lfilter.mesh.uv2 = larr3;
            lfilter.mesh.triangles = lind;
            lfilter.mesh.bounds = bounds;

            // Create fake stars mesh
            MeshFilter ffilter = FakeStars.GetComponent<MeshFilter>();
            if (ffilter.mesh == null)
            {
                ffilter.mesh = new Mesh();
            }
            else
            {
                ffilter.mesh.Clear();
            }
            // Twice tan(half of targetFov) times the camera distance along the view axis. Example:
            // a 60° field gives about 1.155 × that distance.
            var fakeStarRad = (float)(2.0 * Math.Tan(constellation.targetFov / 2 * (Math.PI / 180.0)) * FunCameraDistance(viewVector));
            var center = (Vector3)rotationCenter;
            var farrarr0 = new Vector3[4 * fakeStarNumber];
            var farrarr2 = new Vector2[4 * fakeStarNumber];
            var farlind = new int[6 * fakeStarNumber];

            for (int i = 0; i != fakeStarNumber; i++)
            {
                // Positions are random, so each Set call produces a different background layout.
                var p = center + UnityEngine.Random.insideUnitSphere * fakeStarRad;
                farrarr0[i * 4] = p;
                farrarr0[i * 4 + 1] = p;
                farrarr0[i * 4 + 2] = p;
                farrarr0[i * 4 + 3] = p;

                // With fakeStarDegree 4, any draw below about 0.669 is clamped to 0.2. About two
                // thirds of fake stars therefore get size 0.2 × fakeStarScale, which is 4.8 by
                // default.
                var r = fakeStarScale * Mathf.Clamp(Mathf.Pow(UnityEngine.Random.Range(0.0f, 1.0f), fakeStarDegree), 0.2f, 1.0f);
                farrarr2[i * 4] = new Vector2(-r, -r);
                farrarr2[i * 4 + 1] = new Vector2(-r, r);
                farrarr2[i * 4 + 2] = new Vector2(r, -r);
                farrarr2[i * 4 + 3] = new Vector2(r, r);

            }
            for (int i = 0; i != fakeStarNumber; ++i)
            {
                farlind[6 * i] = 4 * i;
                farlind[6 * i + 1] = 4 * i + 1;
                farlind[6 * i + 2] = 4 * i + 2;
                farlind[6 * i + 3] = 4 * i + 2;
                farlind[6 * i + 4] = 4 * i + 1;
                farlind[6 * i + 5] = 4 * i + 3;
            }
            ffilter.mesh.vertices = farrarr0;
            // Fake stars carry their corner offsets in uv, not in the normals, and use bounds
            // computed from their positions.
            ffilter.mesh.uv = farrarr2;
            ffilter.mesh.triangles = farlind;
            ffilter.mesh.RecalculateBounds();
        }

        /// <summary>
        /// Piecewise-linear map: distances up to the median scale by distanceCoef1 from the
        /// minimum, and any excess scales by distanceCoef2. The result is offset by MagicDistance,
        /// enlarged by 25% of constellation.scale.
        /// </summary>
        private double FakeDistance(double distance)
        {
            var d1 = Math.Min(distance, medianParsecDistance);
            var d2 = distance - d1;
            d1 -= minParsecDistance;
            d1 *= distanceCoef1;
            d2 *= distanceCoef2;
            var magicScale = 1 + constellation.scale * 0.25;
            return d1 + d2 + Constellation.MagicDistance * magicScale;
        }

        public float alpha
        {
            get
            {
                return _alpha;
            }
        }

        public void UpdateParameters(bool targetVisible, bool imageVisible, float magnitude)
        {
            // Passes _alpha to MathEx.go_to with target 1 or 0 and a rate of at least 0.05, so the
            // fade changes even in very short frames.
            MathEx.go_to(ref _alpha, targetVisible ? 1 : 0, Mathf.Max(0.05f, Time.deltaTime));
            delay = imageVisible ? 0.25f : 0f;
            // Example: magnitude 2 makes every star 1.5 times its base size.
            this.magCoef = 1 + 0.25f * magnitude;
        }

        public virtual void Update()
        {


            // Position the object optimally

            transform.position = (Vector3)SkyCoreBase.NavigatorPosition;

            // Getting color prefix

            var colorPrefix = VisualState.GetColorByKey("FilterColor", null);

            // Calculate alpha

            var infoAlpha = InfoState.infoFade;
            // Fade rises linearly from 0 at a field of view of 0.01 to 1 at 1.0, then is
            // multiplied by the constellation's own fade. Example: 0.5 gives about 0.495.
            var alpha = Mathf.Clamp01((float)((SkyCoreBase.Viewer.UniversalFieldOfView - 0.01) / (1.0 - 0.01))) * this.alpha;
            var scale = constellation.ScaleBrightness(SkyCoreBase.Viewer.UniversalFieldOfView) * this.alpha;
            var another = 0f;
            // While this constellation is the info subject and info is fading in, stars and lines
            // move toward full strength and fake stars rise toward 0.8. Otherwise the fourth power
            // of infoAlpha dims everything quickly; 0.5 gives 0.0625.
            if (infoAlpha < 1.0f && InfoState.skyObject == constellation)
            {

                alpha = alpha * InfoState.infoFade + (1 - InfoState.infoFade);
                scale = scale * infoAlpha + (1 - InfoState.infoFade);
                another = 0.8f * (1f - infoAlpha);
            }
            else
            {
                var ia = Mathf.Pow(infoAlpha, 4);
                alpha = alpha * ia;
                scale = scale * ia;
            }
            bool selected = constellation == SkyCoreBase.SelectedObject;
            // The start time is set once, when the fade is exactly 1 and the constellation is
            // selected, and cleared when it is hidden or deselected.
            if ((this.alpha == 1f) && selected && (selectionAnimationTime == 0))
            {
                selectionAnimationTime = Time.realtimeSinceStartup;
            }
            else if ((this.alpha == 0f) || !selected)
            {
                selectionAnimationTime = 0;
            }
            if ((this.alpha == 1f) && (visibilityAnimationTime == 0))
            {
                visibilityAnimationTime = Time.realtimeSinceStartup;
            }
            else if ((this.alpha == 0f) && (visibilityAnimationTime > 0))
            {
                visibilityAnimationTime = 0;
            }

            // Elapsed seconds since each animation started, less the delay. The value is negative
            // during the delay and 0 when the animation has not started.
            var vTime = visibilityAnimationTime > 0 ? Time.realtimeSinceStartup - visibilityAnimationTime - delay : 0f;
            var sTime = selectionAnimationTime > 0 ? Time.realtimeSinceStartup - selectionAnimationTime - delay : 0f;
            var mag = MathEx.clamp(maxMagnitude, -1, 1);
            // Moves from 1 when the brightest star's negated magnitude is -1 to 1.25 when it is 1;
            // 0 gives 1.125.
            var starMagScale0 = (1.25 * (mag + 1) + 1 * (1 - mag)) / 2;
            var starMagScale = (1 + 2.5 * SkyCoreBase.Viewer.Scale) * Utils.PixelScale();
            starMagScale0 *= starMagScale * magCoef;
            var scaleBase = starBaseScale * starMagScale0;
            var scaleSel = starSelectedScale * starMagScale0;
            var scaleInfo = starInfoScale * starMagScale;
            // Selected stars use scaleSel at infoAlpha 1 and blend to scaleInfo as infoAlpha falls
            // to 0.
            var scaleFin = scaleSel * infoAlpha + scaleInfo * (1 - infoAlpha);
            // Position the star dots
            verticesRenderer.material.SetFloat("_BaseScale", (float)scaleBase);
            verticesRenderer.material.SetFloat("_SelectedScale", (float)scaleFin);
            verticesRenderer.material.SetFloat("_MinStar", (float)infoAlpha);
            verticesRenderer.material.SetFloat("_AnimationTime", sTime);
            verticesRenderer.material.SetColor("_Color", colorPrefix * alpha);

            // Lines start 1.75 times wider when revealed and ease back to normal width; at t = 1
            // the factor is 1.375. Negative t, during the delay, keeps it at 1.
            var baseWidth = lineBaseWidth * ((vTime > 0) ? (1.75f + vTime) / (1.0f + vTime) : 1.0f);
            // The selection boost starts at 2.25 and is 1.625 at t = 1.
            var selectedWidth = lineSelectedWidth * ((sTime > 0) ? (2.25f + sTime) / (1.0f + sTime) : 1.0f);
            linesRenderer.material.SetFloat("_BaseWidth", baseWidth * Utils.PixelScale());
            linesRenderer.material.SetFloat("_SelectedWidth", selectedWidth * Utils.PixelScale());
            linesRenderer.material.SetFloat("_StarOffset", lineOffset * Utils.PixelScale());
            linesRenderer.material.SetFloat("_StarFade", lineFade * Utils.PixelScale());

            var cdir = (Vector3)SkyCoreBase.Viewer.Forward;
            linesRenderer.material.SetVector("_CameraDir", cdir);
            var center = (Vector3)constellationCenter;
            linesRenderer.material.SetVector("_Center", center);
            linesRenderer.material.SetFloat("_Radius", (float)constellationRadius);
            linesRenderer.material.SetFloat("_InfoFade", (float)infoAlpha);
            var fin = lineBaseAlpha * infoAlpha + lineInfoAlpha * (1 - infoAlpha);
            linesRenderer.material.SetFloat("_Alpha", fin);
            linesRenderer.material.SetFloat("_VisibilityTime", vTime);
            linesRenderer.material.SetFloat("_SelectionTime", sTime);
            linesRenderer.material.SetColor("_Color", colorPrefix * scale);

            fakeStarsRenderer.material.SetFloat("_Scale", (float)starMagScale);
            fakeStarsRenderer.material.SetColor("_Color", colorPrefix * another);

            if (sTime > 0 && stepTime > 0)
            {
                // Counts reveal steps elapsed, up to Depth + 1. Example: sTime 0.35 with stepTime
                // 0.1 gives 3. At most one sound plays per frame, even if several steps passed.
                var track = Math.Min((int)(sTime / stepTime), Depth + 1);
                if (soundTrack < track)
                {
                    Audio.PlayOneOfCategory("Stars");
                }
                soundTrack = track;
            }
        }

        public System.Collections.Generic.List<Star> GetStars()
        {
            // Returns the graph's own list, which Set has sorted into reveal order.
            return graph.vertices;
        }

        public Vector3D GetStarPos(Star s)
        {
            // Throws for a star not in the graph; the stored position is single precision.
            return (Vector3D)starPos[s];
        }

        public bool Contains(Star s)
        {
            // Matches by id, so a different Star object with the same id counts as present.
            return starIds.Contains(s.id);
        }

        /// <summary>
        /// Projects constellationCenter onto the line through rotationCenter along ray, treating
        /// ray as a unit vector. It adds the chord from that foot point to the sphere of radius
        /// |constellationCenter| through the origin, and caps the result at 1.25 ×
        /// |rotationCenter|.
        /// </summary>
        public virtual double FunCameraDistance(Vector3D ray)
        {
            var dist = constellationCenter.magnitude;
            var spt = Vector3D.Dot(constellationCenter - rotationCenter, ray);
            var center = rotationCenter + spt * ray;
            var deltaSquared = (constellationCenter - center).sqrMagnitude;
            return Math.Min(rotationCenter.magnitude * 1.25, spt + Math.Sqrt(dist * dist - deltaSquared));
        }
    }
}
