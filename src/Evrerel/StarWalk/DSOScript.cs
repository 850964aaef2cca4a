using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// The deep-sky objects of the Sky scene ("Sky/DeepSpaceObjects"): one DeepSpaceGameObject
    /// (the view Prefabs/Sky/DeepSpaceObject) for each of the registry, shown while the store's
    /// deep-sky pack is bought and the object is on the screen.
    /// </summary>
    public class DSOScript : MonoBehaviour
    {
        public readonly Dictionary<DeepSpaceObject, DeepSpaceGameObject> gameObjects = new Dictionary<DeepSpaceObject, DeepSpaceGameObject>();

        StoreEntry storeEntry;

        public bool IsBought
        {
            get { return storeEntry.State != StoreItemState.Stored; }
        }

        void Start()
        {
            storeEntry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.DSO");
            var prefab = Resources.Load("Prefabs/Sky/DeepSpaceObject") as GameObject;
            foreach (var dso in Objects.Instance.deepSpaceObjects)
            {
                var gameObject = Instantiate(prefab, transform).GetComponent<DeepSpaceGameObject>();
                gameObject.dso = dso;
                gameObjects[dso] = gameObject;
            }
        }

        void Update()
        {
            foreach (var pair in gameObjects)
                pair.Value.ShowVisibily(IsBought && SkyCoreBase.Viewer.IsVisible(pair.Key));
        }
    }
}
