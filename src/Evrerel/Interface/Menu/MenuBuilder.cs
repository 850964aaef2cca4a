/*
 * Lazily created singleton that builds menu controls from Resources prefabs. Its constructor makes
 * a hidden holder object that survives scene loads. It also instantiates a fixed set of prefabs
 * under that holder and runs each Control's Layout once, so later requests for those paths clone
 * an already laid-out copy instead of loading the prefab. Create turns a short path into
 * "Prefabs/Interface/…", adding "Disabled" for disabled controls. CreateWithFullPath then clones
 * the object, parents it, and returns the requested Control component.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface.Menu
{
    public class MenuBuilder : IMenuBuilder
    {
        /// <summary>
        /// Keyed by the full resource path and filled only by the constructor.
        /// </summary>
        private Dictionary<string, GameObject> instantiatedObjects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Kept inactive so the cached copies stay hidden. DontDestroyOnLoad keeps them alive
        /// across scene changes.
        /// </summary>
        GameObject objInstances = null;
        static IMenuBuilder _instance;
        
        private MenuBuilder ()
        {
            objInstances = new GameObject();
            objInstances.name = "MenuBuilderCache";
            objInstances.SetActive(false);
            Object.DontDestroyOnLoad(objInstances);

            CacheResourceObject("Prefabs/Interface/ListItem");
            CacheResourceObject("Prefabs/Interface/Switcher");
            CacheResourceObject("Prefabs/Interface/SwitcherDisabled");
            CacheResourceObject("Prefabs/Interface/Menu/Icons/Icon");
        }

        public static IMenuBuilder Instance
        {
            // The first access runs the constructor, so the cost of loading and laying out the
            // cached prefabs falls on that first use.
            get { return _instance ?? (_instance = new MenuBuilder()); }
        }

        private void CacheResourceObject(string path)
        {
            Object prefab = null;
            try
            {
                prefab = Resources.Load(path);
            }
            catch(System.Exception)
            {
                Debug.LogWarning("Unexisting prefab: " + path);
            }
            // A missing prefab is skipped, so requests for that path later fall back to
            // Resources.Load.
            if (prefab == null)
                return;
            GameObject g = (GameObject)GameObject.Instantiate(prefab);
            // Layout is run once on the cached copy with no parent, before it is stored.
            g.GetComponent<Control>().Layout(null);
            // Dictionary.Add throws on a repeated key; the constructor's paths are all distinct.
            instantiatedObjects.Add(path, g);
            g.transform.parent = objInstances.transform;
        }


        public T Create<T>(string path, Control parent, bool isEnabled) where T : Control
        {
            // For example, "Switcher" with isEnabled false becomes
            // "Prefabs/Interface/SwitcherDisabled", which is one of the cached paths.
            string fullpath = "Prefabs/Interface/" + path + (isEnabled ? string.Empty : "Disabled");
            return CreateWithFullPath<T>(fullpath, parent == null ? null : parent.transform, isEnabled);
        }

        public T CreateWithFullPath<T>(string fullpath, Transform parent, bool isEnabled) where T : Control
        {
            GameObject obj;
            if (instantiatedObjects.ContainsKey(fullpath))
            {
                obj = GameObject.Instantiate(instantiatedObjects[fullpath]);
            }
            else
            {
                obj = (GameObject)GameObject.Instantiate(Resources.Load(fullpath));
            }
            if (parent != null)
                obj.transform.SetParent(parent);
            T item = obj.GetComponent<T>();
            // This can only switch mouse control off: a prefab with it already off stays off, and
            // one with it on takes the isEnabled value.
            if (item.MouseControl)
                item.MouseControl = isEnabled;
            return item;
        }
    }
}
