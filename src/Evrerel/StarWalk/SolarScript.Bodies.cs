using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public partial class SolarScript
    {
        /// <summary>
        /// The bodies that draw the solar objects.
        /// </summary>
        public readonly List<BaseBody> gameObjects = new List<BaseBody>();

        void Start()
        {
            foreach (var solarObject in Objects.Instance.solarObjects)
                gameObjects.Add(CreateSolarGameObject(solarObject));
        }

        /// <summary>
        /// A body for the object from the view Prefabs/Solar/Bodies/(its name), else the one of its
        /// kind.
        /// </summary>
        public BaseBody CreateSolarGameObject(SolarObject solarObject)
        {
            var prefab = (Resources.Load("Prefabs/Solar/Bodies/" + solarObject.name) ?? Resources.Load("Prefabs/Solar/Bodies/" + solarObject.type)) as GameObject;
            var body = Instantiate(prefab, transform).GetComponent<BaseBody>();
            body.name = solarObject.name;
            body.Init(solarObject);
            return body;
        }
    }
}
