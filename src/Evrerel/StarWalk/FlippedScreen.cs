using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	// Renders the target cameras into a screen-sized texture shown on the flipped screen sprite while telescope mirror mode is active
	public class FlippedScreen : MonoBehaviour
	{
		public RenderTexture targetTexture = null;
		public Camera[] cameras; // The target cameras to be rendered to the screen
		public Evrerel.Interface.Sprite sprite; // Flipped screen UI element

		// Blur effect display
		public GameObject blurScreen;

		private void Awake()
		{
			// Hidden until mirror mode creates a texture for it.
			sprite.SetActive(false);
		}

		private void LateUpdate()
		{
			// Create the target texture if it doesn't exist
			if ((targetTexture == null) && (SkyCore.skyViewer.IsTelescopeMirrorModeActive))
			{
				CreateTargetTexture();
			}

			// if we have already created texture and changed orientation we need to update the render texture dimensions
			if (targetTexture != null)
			{
				// Rotation or resize changes the rendering size; the old texture is released and a
				// new texture of the new size replaces it.
				if (targetTexture.width != Display.main.renderingWidth || targetTexture.height != Display.main.renderingHeight)
				{
					targetTexture.Release();
					Destroy(targetTexture);
					CreateTargetTexture();
				}
			}

			// Destroy the target texture if no longer required
			if ((targetTexture != null) && (!SkyCore.skyViewer.IsTelescopeMirrorModeActive))
			{
				// Runs after the size check, so a frame that leaves mirror mode may first build a
				// texture and then drop it.
				DestroyTargetTexture();
			}
		}

		private void CreateTargetTexture ()
		{
			if (blurScreen != null)
			{
				blurScreen.SetActive(false);
			}

			// Create a texture to hold the results of rendering
			targetTexture = new RenderTexture(Display.main.renderingWidth, Display.main.renderingHeight, 24);
			foreach (Camera camera in cameras)
			{
				// Null check
				if (camera == null)
				{
					// Null or inactive cameras keep their current target and never draw into the
					// texture.
					continue;
				}

				// Inactive check
				if (!camera.gameObject.activeSelf)
				{
					continue;
				}

				// Setup target texture
				camera.targetTexture = targetTexture;
			}

			// Update the sprite
			sprite.SetTexture(targetTexture);
			sprite.SetActive(true);
		}

		private void DestroyTargetTexture ()
		{
			sprite.SetActive(false);
			sprite.SetTexture(null);

			foreach (Camera camera in cameras)
			{
				// Null check
				if (camera == null)
				{
					// Every non-null camera is reset here, including inactive ones that were never
					// redirected.
					continue;
				}

				// Reset camera target texture
				camera.targetTexture = null;
			}

			// The RenderTexture is released and destroyed before the reference is dropped.
			targetTexture.Release();
			Destroy(targetTexture);
			targetTexture = null;


			if (blurScreen != null)
			{
				blurScreen.SetActive(true);
			}

		}
	}
}
