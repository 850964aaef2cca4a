/*
 * Once the base layout has run, a zero BorderMax.y takes the value of BorderMin.y.
 */
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.StarWalk {

    public class SkySafeZoneControl : SafeZoneControl {

        public SkySafeZoneControl() {}


        public override void OnLayout() {
            base.OnLayout();

            if (BorderMax.y == 0) {
                BorderMax.y = BorderMin.y;
            }
        }
    }
}
