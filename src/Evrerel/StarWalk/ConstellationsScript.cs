using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// The constellations of the Sky scene ("Sky/Constellations"): for each one of the registry its
    /// name and artwork (ConstellationGameObject) and its figure of stars and lines (StarGraph),
    /// shown as the settings ask.
    /// </summary>
    public class ConstellationsScript : MonoBehaviour
    {
        public Color imageColor = Color.white;

        public readonly Dictionary<Constellation, ConstellationGameObject> gameObjects = new Dictionary<Constellation, ConstellationGameObject>();
        readonly Dictionary<Constellation, StarGraph> starGraphs = new Dictionary<Constellation, StarGraph>();

        void Start()
        {
            var constellationPrefab = Resources.Load("Prefabs/Sky/Constellation") as GameObject;
            var starGraphPrefab = Resources.Load("Prefabs/Sky/StarGraph") as GameObject;
            foreach (var constellation in Objects.Instance.constellations)
            {
                var constellationObject = Instantiate(constellationPrefab, transform).GetComponent<ConstellationGameObject>();
                constellationObject.Create(constellation);
                gameObjects[constellation] = constellationObject;
                var starGraph = Instantiate(starGraphPrefab, transform).GetComponent<StarGraph>();
                starGraph.Set(constellation);
                starGraphs[constellation] = starGraph;
            }
        }

        void Update()
        {
            bool images = States.isConstellationImageVisible && Unlocker.ConstellationsUnlocked();
            foreach (var pair in gameObjects)
            {
                bool selected = pair.Key == SkyCoreBase.SelectedObject || pair.Key == InfoState.skyObject;
                starGraphs[pair.Key].UpdateParameters(States.isConstellationLinesVisible || selected, images || selected, 0);
                pair.Value.UpdateParameters(images || selected, imageColor);
            }
        }

        /// <summary>
        /// The constellation nearest the middle of the view.
        /// </summary>
        public Constellation Nearest
        {
            get
            {
                Constellation nearest = null;
                double best = double.MinValue;
                foreach (var constellation in gameObjects.Keys)
                {
                    double dot = Vector3D.Dot(constellation.GetDirection(SkyCoreBase.Viewer), SkyCoreBase.Viewer.Forward);
                    if (dot > best)
                    {
                        best = dot;
                        nearest = constellation;
                    }
                }
                return nearest;
            }
        }

        /// <summary>
        /// The constellation's figure; none when no constellation is asked for (the info camera
        /// asks for the one it shows, if any).
        /// </summary>
        public StarGraph ConstellationStarGraph(Constellation constellation)
        {
            StarGraph starGraph = null;
            if (constellation != null)
                starGraphs.TryGetValue(constellation, out starGraph);
            return starGraph;
        }
    }
}
