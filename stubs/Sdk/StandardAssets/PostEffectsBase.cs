// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects.PostEffectsBase, BlurOptimized): resource checks only; every effect is supported.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class PostEffectsBase : MonoBehaviour
    {
        protected bool isSupported = true;

        // Each effect checks its shaders and materials; true when it can run.
        public virtual bool CheckResources()
        {
            Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
            return isSupported;
        }

        protected void Start()
        {
            CheckResources();
        }

        // The stand-in engine supports every effect, with or without a depth texture.
        protected bool CheckSupport(bool needDepth)
        {
            isSupported = true;
            return true;
        }

        // The material to render with: the given one while it still uses this shader, else a new
        // one; null (and the effect disabled) without a shader.
        protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
        {
            if (s == null)
            {
                Debug.Log("Missing shader in " + ToString());
                enabled = false;
                return null;
            }
            if (m2Create != null && m2Create.shader == s)
            {
                return m2Create;
            }
            Material material = new Material(s);
            material.hideFlags = HideFlags.DontSave;
            return material;
        }

        protected void ReportAutoDisable()
        {
            Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
        }
    }

    // The optimized blur effect; the player only looks it up on its camera.
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class BlurOptimized : PostEffectsBase
    {
        public override bool CheckResources()
        {
            return CheckSupport(false);
        }
    }
}
