/*
 * Camera that, after each render, clears renderTexture to transparent and draws one mesh with the
 * given material into it. isReady becomes true on the first frame both material and mesh are set.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class TomographyCamera : MonoBehaviour
    {
        public Material material;
        public Mesh mesh;
        public RenderTexture renderTexture;

        public bool isReady;

        void Start()
        {
            // Sits two units back on the z axis looking toward the origin, with a square aspect.
            this.transform.position = new Vector3(0,0,-2);
            this.transform.rotation = Quaternion.LookRotation(Vector3.forward);
            this.camera.aspect = 1;
        }

        void OnPostRender()
        {
            if (material != null && mesh != null)
            {
                isReady = true;
                Graphics.SetRenderTarget(renderTexture);
                GL.Clear(false, true, Color.clear);
                // Only pass 0 is drawn, at the origin with identity rotation.
                material.SetPass (0);
                Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
            }
        }
    }
}
