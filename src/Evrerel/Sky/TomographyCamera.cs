/*
 * After its camera renders, draws the assigned mesh with the material's first pass into
 * renderTexture. The texture is cleared first. isReady becomes true once both mesh and material
 * are set.
 */
using UnityEngine;

namespace Evrerel.Sky {
	public class TomographyCamera : MonoBehaviour
    {
        public Material material;
        public Mesh mesh;
        public RenderTexture renderTexture;
        public bool isReady;

		void Start()
		{
			transform.position = new Vector3(0, 0, -2.0f);
			transform.rotation = Quaternion.LookRotation(Vector3.forward);
			GetComponent<Camera>().aspect = 1f;
		}

		private void OnPostRender()
		{
			if (material != null && mesh != null)
			{
				isReady = true;
				Graphics.SetRenderTarget(renderTexture);
				// Clears colour only and keeps depth.
				GL.Clear(false, true, Color.clear);
				material.SetPass(0);
				Graphics.DrawMeshNow(mesh, Vector3.zero, Quaternion.identity);
			}
		}
    }
}
