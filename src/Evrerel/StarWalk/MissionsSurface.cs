/*
 * Adds and removes mission objects in the solar scene when this surface is turned on or off.
 * Enabling fills this body's mission list if it is empty and creates a game object for each
 * mission not yet present. A mission whose tag matches the selected object is skipped, and
 * trajectories are shown unless the info camera is animating. Disabling applies only to a
 * non-mission body with missions listed. It destroys each mission game object, hides its
 * trajectory, clears a selection pointing at it, and empties the list.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class MissionsSurface : BaseSurface
    {
        public MissionsSurface() : base()
        {
        }

        public override void OnEnableSurface()
        {
            Debug.Log("OnEnableMissionsSurface: " + solarObject.name);

            if (SkyCore.objects.missionObjects.Count == 0)
                SkyCore.objects.FillMissionObjects(solarObject);

            SkyObject sel = SkyCore.selection.GetSelectedObject;

            foreach (MissionSolarObject mission in SkyCore.objects.missionObjects) {
                // The tag check skips a mission already shown as the selected object, and Exists
                // prevents duplicate game objects on repeated enables.
                if ((sel == null || sel.tag != mission.tag) && !SkyCore.solar.gameObjects.Exists(x => (x.solarObject == mission)))
                    SkyCore.solar.gameObjects.Add(SkyCore.solar.CreateSolarGameObject(mission));
            }

            Debug.Log("OnEnableMissionsSurface: FillMissionObjects result = " + SkyCore.objects.missionObjects.Count);

            if (!SkyCore.infoCamera.IsAnimating) {
                foreach (MissionSolarObject mission in SkyCore.objects.missionObjects)
                    SkyCore.ShowTrajectory(mission, SkyCore.navigator.JD);
            }
        }

        public override void OnDisableSurface()
        {
            Debug.Log("OnDisableMissionsSurface: " + solarObject.name);

            SkyObject sel = SkyCore.selection.GetSelectedObject;
            
            // Mission bodies skip the cleanup, so disabling a mission's own surface keeps the set.
            if (solarObject.type != SkyObjectType.Mission && SkyCore.objects.missionObjects.Count != 0) {
                Debug.Log("Remove Missions");

                SkyCore.solar.gameObjects.RemoveAll((gameObj) => {
                    // Unity's implicit bool is false for destroyed entries, so those are kept in
                    // the list rather than removed here.
                    if (gameObj && gameObj.solarObject.type == SkyObjectType.Mission) {
                        Object.Destroy(gameObj.gameObject);
                        SkyCore.HideTrajectory(gameObj.solarObject);

                        if (sel == gameObj.solarObject)
                            SkyCore.selection.Unselect();

                        return true;
                    }
                    return false;
                });

                SkyCore.objects.ClearMissionObjects(solarObject);
            }
        }

        /// <summary>
        /// Nothing to transform, because the surface only adds and removes other objects.
        /// </summary>
        protected override void UpdateTransformation()
        {
        }

        /// <summary>
        /// Always ready, since this surface loads no resources.
        /// </summary>
        public override bool IsReady
        {
            get {
                return true;
            }
            protected set {}
        }
    }
}
