/*
 * Surface that registers with SkyCoreBase when enabled and unregisters when disabled; it applies
 * no transformation and always reports ready.
 */
using UnityEngine;

namespace Evrerel.Sky {
    public class MissionsSurface : BaseSurface {
        public override void OnEnableSurface() {
            SkyCoreBase.SurfaceEnabled(this);
        }

        public override void OnDisableSurface() {
            SkyCoreBase.SurfaceDisabled(this);
        }

        protected override void UpdateTransformation() {
            
        }

        public override bool IsReady => true;
    }
}
