/*
 * Builds a flat textured quad for a UI sprite from the size and UV rectangle kept in SpriteBase,
 * and finds which texture the sprite actually shows.
 */
using UnityEngine;

namespace Evrerel.Interface {
	public class Sprite : SpriteBase {
		public override void UpdateMesh() {
			Vector2 uvSize = ScaledUVSize();
			float scaled_width = uvSize.x;
			float scaled_height = uvSize.y;
			// A zero scaled size would divide by zero in every UV below, so the mesh is left
			// unchanged.
			if (scaled_width == 0.0f || scaled_height == 0.0f)
				return; // avoid NaN in uv mapping
			if (meshFilter == null)
				return;
			Mesh m = meshFilter.mesh;

			float half_width = 0.5f * size.x;
			float half_height = 0.5f * size.y;
			m.vertices = new[] {
				new Vector3(-half_width, -half_height, 0.0f),
				new Vector3(-half_width, half_height, 0.0f),
				new Vector3(half_width, -half_height, 0.0f),
				new Vector3(half_width, half_height, 0.0f)
			};
			// Pixel rect to normalized UV, with V flipped because uv_top counts from the top.
			// Example: left 0, top 0, width 64, height 32, uvScale 1, scaled 128x128 gives corners
			// (0,0.75), (0,1), (0.5,0.75), (0.5,1).
			m.uv = new[] {
				new Vector2(uv_left * uvScale / scaled_width, 1.0f - (uv_height + uv_top) * uvScale / scaled_height),
				new Vector2(uv_left * uvScale / scaled_width, 1.0f - uv_top * uvScale / scaled_height),
				new Vector2((uv_left + uv_width) * uvScale / scaled_width, 1.0f - (uv_height + uv_top) * uvScale / scaled_height),
				new Vector2((uv_left + uv_width) * uvScale / scaled_width, 1.0f - uv_top * uvScale / scaled_height)
			};
			m.triangles = new[] {0, 1, 2, 2, 1, 3};
			m.RecalculateBounds();
		}

	    /// <summary>
	    /// OptionalTexture wins, then the renderer material's main texture, otherwise null.
	    /// </summary>
	    public Texture RealTex
	    {
	        get
	        {
	            if (null != OptionalTexture)
	                return OptionalTexture;

                var renderer = this.GetComponent<Renderer>();
                if (null != renderer && null != renderer.material && null != renderer.material.mainTexture)
                    return renderer.material.mainTexture;

                return null;
	        }
	    }
	}
}
