/*
 * Holds the static state shared during info mode: the object being shown, the object shown before
 * it, and the progress of the transition between them. It turns that state into an opacity for
 * each object. While info mode is on, AnimationAlpha fades the current object in and the previous
 * one out with FlyProgress. Outside info mode it uses the fade value of the object's renderer
 * kind. Missions also take on the alpha of their parent body.
 */
using System;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Sky
{
    public static class InfoState
    {
        static public bool isInfoMode = false;
        static public SkyObject skyObject = null;
        static public SkyObject prevSkyObject = null;

        static public float FlyProgress = 0;
        static public bool IsAnimating = false;

        /// <summary>
        /// Longer screen side divided by the shorter, times 1.5, so the value does not depend on
        /// orientation. Both 1920x1080 and 1080x1920 give 1.5*1920/1080 ≈ 2.67, and a square screen
        /// gives 1.5.
        /// </summary>
        static public double InfoScreenGap
        {
            get
            {
                return ((1.5 * Math.Max(Screen.width, Screen.height)) /
                    Math.Min(Screen.width, Screen.height));
            }
        }

        /// <summary>
        /// The current object fades in as FlyProgress rises, and the previous object fades out as 1
        /// − FlyProgress. Outside info mode the current object is fully opaque, and every other
        /// object uses objInfoFade.
        /// </summary>
        static private float CommonAnimationAlpha(SkyObject obj, float objInfoFade)
        {
            if (skyObject == obj)
            {
                return isInfoMode ? FlyProgress : 1.0f;
            } else if (prevSkyObject == obj)
            {
                return isInfoMode ? (1 - FlyProgress) : objInfoFade;
            } else {
                return objInfoFade;
            }
        }

        public static float infoFade = 1;
        public static float solarInfoFade = 1;

        static public float AnimationAlpha(SkyObject obj)
        {
            // infoFade is overwritten below with the fade of the object's renderer kind. The
            // object's own alpha, and the previous parent's, use the value from before this call;
            // the current parent uses the new one.
            float oldFade = infoFade;
            if (obj is SolarObject)
            {
                infoFade = BaseSurface.infoFade;
            }
            if (obj is Star)
            {
                infoFade = StarMesh.infoFade;
            }
            // A mission is at least as visible as its parent body, the parent that Parent returns
            // for TimeManager.Instance.JD, when that parent is the current or previous info
            // object. The largest of these alphas is returned.
            if (obj.type == SkyObjectType.Mission)
            {
                float missionParentFade = 0;
                SolarObject m = obj as SolarObject;
                SolarObject curParent = skyObject as SolarObject;
                SolarObject prevParent = prevSkyObject as SolarObject;

                if (curParent != null && curParent.baseObject == m.baseObject.Parent(TimeManager.Instance.JD))
                {
                    missionParentFade = CommonAnimationAlpha(curParent, infoFade);
                }
                if (prevParent != null && prevParent.baseObject == m.baseObject.Parent(TimeManager.Instance.JD))
                {
                    missionParentFade = Mathf.Max(missionParentFade,CommonAnimationAlpha(prevParent, oldFade));
                }

                return Mathf.Max(missionParentFade, CommonAnimationAlpha(m, oldFade));
            }
            else
            {
                return CommonAnimationAlpha(obj, oldFade);
            }
        }
    }
}
