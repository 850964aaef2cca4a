/*
 * Keeps the scene's list of bodies that draw solar objects and creates one from a prefab for each
 * object at start. It registers with SkyCoreBase, so that when a surface view is enabled the
 * planet's mission bodies are added. When the view is disabled, those mission bodies are destroyed
 * and the mission list is cleared.
 */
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
            SkyCoreBase.SurfaceEnabled = MissionsEnabled;
            SkyCoreBase.SurfaceDisabled = MissionsDisabled;
            foreach (var solarObject in Objects.Instance.solarObjects)
                gameObjects.Add(CreateSolarGameObject(solarObject));
        }

        /// <summary>
        /// A body for the object from the view Prefabs/Solar/Bodies/(its name), else the one of its
        /// kind.
        /// </summary>
        public BaseBody CreateSolarGameObject(SolarObject solarObject)
        {
            // Resources.Load gives null when no asset exists at a path, so the object's own prefab
            // wins and the prefab named after its type is the fallback; for example, an object
            // named Mars with no Mars prefab uses the prefab for its type.
            var prefab = (Resources.Load("Prefabs/Solar/Bodies/" + solarObject.name) ?? Resources.Load("Prefabs/Solar/Bodies/" + solarObject.type)) as GameObject;
            var body = Instantiate(prefab, transform).GetComponent<BaseBody>();
            body.name = solarObject.name;
            body.Init(solarObject);
            return body;
        }

        /// <summary>
        /// The planet's missions come in with their bodies once, the selected one aside.
        /// </summary>
        void MissionsEnabled(BaseSurface surface)
        {
            // Missions are loaded for the surface's object only while the list is empty, so later
            // calls reuse the list.
            if (Objects.Instance.missionObjects.Count == 0)
                Objects.Instance.FillMissionObjects(surface.solarObject);
            var selected = SkyCoreBase.SelectedObject;
            foreach (var mission in Objects.Instance.missionObjects)
            {
                // Skips the mission that shares the selected object's tag, and any mission that
                // already has a body, so repeated calls add no duplicates.
                if ((selected == null || selected.tag != mission.tag) && !gameObjects.Exists(x => x.solarObject == mission))
                    gameObjects.Add(CreateSolarGameObject(mission));
            }
        }

        void MissionsDisabled(BaseSurface surface)
        {
            // Nothing is removed while the surface belongs to a mission itself, or when no
            // missions were loaded.
            if (surface.solarObject.type == SkyObjectType.Mission || Objects.Instance.missionObjects.Count == 0)
                return;
            gameObjects.RemoveAll(body =>
            {
                // Entries whose Unity object is already destroyed, and bodies that are not
                // missions, stay in the list.
                if (!body || body.solarObject.type != SkyObjectType.Mission)
                    return false;
                Destroy(body.gameObject);
                // A removed mission that was selected is deselected, so the selection does not
                // point at a destroyed body.
                if (SkyCoreBase.SelectedObject == body.solarObject)
                    SkyCore.selection.SelectedObject = null;
                return true;
            });
            Objects.Instance.ClearMissionObjects(surface.solarObject);
        }
    }
}
