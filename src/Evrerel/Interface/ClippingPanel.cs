using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// A panel with its own camera that draws only the objects on layerName, cut to the panel's
	/// rectangle on screen.
	/// </summary>
	public class ClippingPanel : Control
	{
		public string layerName = "Clipping";
		protected Camera clippingCamera;

		public override void Awake()
		{
			base.Awake();
			clippingCamera = GetComponent<Camera>();
			if (clippingCamera == null)
				clippingCamera = gameObject.AddComponent<Camera>();
			clippingCamera.orthographic = true;
			clippingCamera.cullingMask = 1 << LayerMask.NameToLayer(layerName);
		}

		public override void OnLayout()
		{
			Rect rect = ScreenClipping(position, size);
			clippingCamera.pixelRect = rect;
			clippingCamera.orthographicSize = rect.height / 2;
		}

		/// <summary>
		/// The screen rectangle (origin bottom left) of a centre-based position and size, cut to the
		/// screen.
		/// </summary>
		public static Rect ScreenClipping(Vector2 position, Vector2 size)
		{
			float x0 = Mathf.Clamp(position.x - size.x / 2 + Screen.width / 2f, 0, Screen.width);
			float y0 = Mathf.Clamp(position.y - size.y / 2 + Screen.height / 2f, 0, Screen.height);
			float x1 = Mathf.Clamp(position.x + size.x / 2 + Screen.width / 2f, x0, Screen.width);
			float y1 = Mathf.Clamp(position.y + size.y / 2 + Screen.height / 2f, y0, Screen.height);
			return Rect.MinMaxRect(x0, y0, x1, y1);
		}
	}
}
