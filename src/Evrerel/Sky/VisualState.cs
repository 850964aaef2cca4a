/*
 * Static hooks the host assigns: a two-key color lookup, feature-support queries and a
 * style-change callback that StyleChanged invokes only when one has been assigned.
 */
using System;
using UnityEngine;

namespace Evrerel.Sky {
    public class VisualState {
        public delegate bool GetBool();

        public static Func<string, string, Color> GetColorByKey;
        public static Action OnStyleChanged;
        public static GetBool SupportStarTwinkle;
        public static GetBool SupportStarTrails;
        public static GetBool SupportSunEffect;
        public static GetBool SupportPreloadSelectedObject;

        public static void StyleChanged() {
            if (OnStyleChanged != null) {
                OnStyleChanged();
            }
        }
    }
}
