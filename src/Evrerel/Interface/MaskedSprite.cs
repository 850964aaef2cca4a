/*
 * Builds a nine-slice mesh for a sprite and sets a second texture on its material. UpdateMesh lays
 * out a 4x4 vertex grid split at the border sizes. It gives uv the atlas coordinates of the sprite
 * and gives uv2 coordinates running 0 to 1 across the whole quad. SetImage loads a resource into
 * the material's _AdditionalTex slot and then rebuilds the mesh and the colors.
 */
using UnityEngine;

namespace Evrerel.Interface {
	public class MaskedSprite : Sprite9 {
		#region Static
		/// <summary>
		/// Eighteen triangles, two per cell of the 3x3 grid. A vertex index is column*4 + row, with
		/// columns running left to right and rows bottom to top, so vertices 5, 6, 9 and 10 form
		/// the centre cell, which is listed last.
		/// </summary>
		private static int[] triangles = {
			0,  1,  4,
			4,  1,  5,

			1,  2,  5,
			5,  2,  6,

			2,  3,  6,
			6,  3,  7,

			4,  5,  8,
			8,  5,  9,

			6,  7,  10,
			10, 7,  11,

			8,  9,  12,
			12, 9, 13,

			9,  10, 13,
			13, 10, 14,

			10, 11, 14,
			14, 11, 15,


			5,  6,  9,
			9,  6,  10
		};
		#endregion

		/// <summary>
		/// When uv_size is zero, the pixel size of the material's main texture is used without
		/// uvScale; for example, a 256x128 texture gives (256,128). With no texture, the result is
		/// zero.
		/// </summary>
		public Vector2 ScaledUVSizeMasked() {
			if (uv_size == Vector2.zero) {
				Material mat = meshRenderer.material;
				if (mat != null) {
					Texture tex = mat.mainTexture;
					if (tex != null) {
						return new Vector2(tex.width, tex.height);
					}
				}
			}
			return uv_size*uvScale;
		}

		public override void UpdateMesh() {
			Vector2 scaledUVSize = ScaledUVSizeMasked();
			float textureWidth = scaledUVSize.x;
			float textureHeight = scaledUVSize.y;
			// A zero dimension would divide by zero in the UV math below, so the existing mesh is
			// left unchanged.
			if (textureWidth == 0 || textureHeight == 0) {
				return;
			}

			// Positions are centred on the origin, and the border pixels are scaled by PixelScale.
			// For example, size (100,40), BorderLeft 8 and PixelScale 1 give left -50, x0 -42 and
			// right 50.
			float bottom = -0.5f*size.y;
			float y0 = bottom + BorderBottom*PixelScale;
			float top = -bottom;
			float y1 = top - BorderTop*PixelScale;

			float left = -0.5f*size.x;
			float x0 = left + BorderLeft*PixelScale;
			float right = -left;
			float x1 = right - BorderRight*PixelScale;

			Mesh mesh = meshFilter.mesh;
			mesh.vertices = new Vector3[16] {
				new Vector3(left,  bottom, 0), new Vector3(left,  y0, 0), new Vector3(left,  y1, 0), new Vector3(left,  top, 0),
				new Vector3(x0,    bottom, 0), new Vector3(x0,    y0, 0), new Vector3(x0,    y1, 0), new Vector3(x0,    top, 0),
				new Vector3(x1,    bottom, 0), new Vector3(x1,    y0, 0), new Vector3(x1,    y1, 0), new Vector3(x1,    top, 0),
				new Vector3(right, bottom, 0), new Vector3(right, y0, 0), new Vector3(right, y1, 0), new Vector3(right, top, 0),
			};
			mesh.triangles = triangles;

			// zn and zp are the atlas rectangle's outer corners and z0 and z1 its inner border
			// corners. They are converted from pixels measured down from uv_top into bottom-up UV
			// space by 1 - y; for example, textureHeight 256, uvScale 1, uv_top 0 and uv_height 64
			// give zn.y 0.75 and zp.y 1.
			Vector2 zn = new Vector2((uv_left)/textureWidth*uvScale,                    1.0f - (uv_top + uv_height)/textureHeight*uvScale);
			Vector2 z0 = new Vector2((uv_left + BorderLeft)/textureWidth*uvScale,       1.0f - (uv_top + uv_height - BorderBottom)/textureHeight*uvScale);
			Vector2 z1 = new Vector2((uv_left + uv_width - BorderRight)/textureWidth*uvScale,  1.0f - (uv_top + BorderTop)/textureHeight*uvScale);
			Vector2 zp = new Vector2((uv_left + uv_width)/textureWidth*uvScale,         1.0f - (uv_top)/textureHeight*uvScale);
			mesh.uv = new Vector2[16] {
				zn, new Vector2(zn.x, z0.y), new Vector2(zn.x, z1.y), new Vector2(zn.x, zp.y),
				new Vector2(z0.x, zn.y), z0, new Vector2(z0.x, z1.y), new Vector2(z0.x, zp.y),
				new Vector2(z1.x, zn.y), new Vector2(z1.x, z0.y), z1, new Vector2(z1.x, zp.y),
				new Vector2(zp.x, zn.y), new Vector2(zp.x, z0.y), new Vector2(zp.x, z1.y), zp
			};

			// uv2 spans 0..1 over the whole quad whatever the atlas is, with inner lines at the
			// border fractions; for example, width 100 with x0 - left = 8 gives w0.x 0.08.
			Vector2 wn =  new Vector2(0, 0);
			Vector2 w0 =  new Vector2((x0 - left)/(right - left), (y0 - bottom)/(top - bottom));
			Vector2 w1 =  new Vector2((x1 - left)/(right - left), (y1 - bottom)/(top - bottom));
			Vector2 wp =  new Vector2(1, 1);
			mesh.uv2 = new Vector2[16] {
				wn,                   new Vector2(wn.x, w0.y), new Vector2(wn.x, w1.y), new Vector2(wn.x, wp.y),
				new Vector2(w0.x, wn.y), w0,                   new Vector2(w0.x, w1.y), new Vector2(w0.x, wp.y),
				new Vector2(w1.x, wn.y), new Vector2(w1.x, w0.y), w1,                   new Vector2(w1.x, wp.y),
				new Vector2(wp.x, wn.y), new Vector2(wp.x, w0.y), new Vector2(wp.x, w1.y), wp
			};

			// Bounds are recomputed because the vertex positions depend on size and borders.
			mesh.RecalculateBounds();
		}

		public bool SetImage(string folder, string name) {
			if (meshRenderer == null || meshRenderer.material == null) {
				Debug.Log("MaskedSprite.SetImage: " + folder + " - " + name + " no mesh renderer");
				return false;
			}

			sharedMaterialAvailable = false;
			float aspect = 0.0f;
			// aspect is filled in by the lookup but is not used further here.
			Texture texture = (Texture) SpriteBase.AppropriateResource(name, folder, PixelScale, ref aspect);
			if (texture == null) {
				Debug.Log("MaskedSprite.SetImage: " + folder + " - " + name + " is null");
				return false;
			}
			// The main texture is left as it is; only _AdditionalTex changes, and the material
			// name records folder plus name.
			meshRenderer.material.SetTexture("_AdditionalTex", texture);
			meshRenderer.material.name = folder + name;

			// Rebuilds geometry and colors so they match the newly set texture.
			UpdateMesh();
			UpdateColors();

			return true;
		}
	}
}
