/*
 * Builds a nine-slice quad from a 4x4 grid of vertices. Its first UV set maps a bordered region of
 * the main texture, and its second UV set maps a region of an additional texture for a mask
 * shader. UpdateMesh combines the inherited size, border, PixelScale and uv_* values with the
 * uv2_* fields declared here. It writes the vertices, the shared index table, uv and uv2, then
 * refreshes the bounds. SetTexture2 binds the second texture to the material and rebuilds the
 * mesh; PhotoViewUtils.ApplyAspectFillForTexture2 sets the uv2_* fields and also rebuilds it.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class LastPhotoButtonSprite : Sprite9
    {
        /// <summary>
        /// Pixel offset and size of the shown part of the second texture. UpdateMesh divides each
        /// by uv2_size, so with the default uv2_size of one they are already fractions and the
        /// whole texture is shown.
        /// </summary>
        public float uv2_left = 0, uv2_top = 0;
        public float uv2_width = 1, uv2_height = 1;
        public Vector2 uv2_size = Vector2.one;

        /// <summary>
        /// Eighteen triangles, two per cell of the 3x3 grid. A vertex index is column * 4 + row,
        /// with columns running left to right and rows bottom to top, matching the order of the
        /// vertices, uv and uv2 arrays in UpdateMesh. The last pair fills the centre cell.
        /// </summary>
        static int[] triangles = {
            0,  1,  4,  4,  1,  5,
            1,  2,  5,  5,  2,  6,
            2,  3,  6,  6,  3,  7,
            4,  5,  8,  8,  5,  9,
            6,  7,  10, 10, 7,  11,
            8,  9,  12, 12, 9,  13,
            9,  10, 13, 13, 10, 14,
            10, 11, 14, 14, 11, 15,
            5,  6,  9,  9,  6,  10
        };

        /// <summary>
        /// uv_width and uv_height for when the texture has mask (for simplicity, the mask goes from top to bottom)
        /// </summary>
        public Vector2 ScaledUVSizeMasked()
        {
            // With no uv_size set, the main texture's pixel size is used unscaled. If the material
            // or texture is missing, the result is zero, which UpdateMesh treats as nothing to
            // build.
            if (uv_size == Vector2.zero) {
                var m = meshRenderer.material;
                if (m != null) {
                    var mt = m.mainTexture;
                    if (mt != null) return new Vector2(mt.width, mt.height);
                }
            }
            return uv_size * uvScale;
        }

        public override void UpdateMesh()
        {
            var uvs = ScaledUVSizeMasked();
            var sizeU = uvs.x;
            var sizeV = uvs.y;
            // A zero texture size would divide by zero in the UV maths, so the mesh is left as it
            // was.
            if (sizeU == 0 || sizeV == 0) return;

            // The *U values are vertical positions taken from size.y, and the *V values are
            // horizontal positions from size.x. Both are centred on the origin, with borders inset
            // by PixelScale; e.g. width 100, BorderLeft 10 and PixelScale 1 give lowV -50 and
            // lowVOffV -40.
            var lowU = -0.5f * size.y;
            var lowUOffU = lowU + BorderBottom * PixelScale;
            var high__U = -lowU;
            var high_UOffU = high__U - BorderTop * PixelScale;
            var lowV = -0.5f * size.x;
            var lowVOffV = lowV + BorderLeft * PixelScale;
            var high__V = -lowV;
            var high_VOffV = high__V - BorderRight * PixelScale;

            // Update the vertices
            var m = meshFilter.mesh;
            m.vertices = new[]{
                new Vector3(lowV   , lowU   , 0),
                new Vector3(lowV   , lowUOffU, 0),
                new Vector3(lowV   , high_UOffU, 0),
                new Vector3(lowV   , high__U, 0),
                new Vector3(lowVOffV, lowU   , 0),
                new Vector3(lowVOffV, lowUOffU, 0),
                new Vector3(lowVOffV, high_UOffU, 0),
                new Vector3(lowVOffV, high__U, 0),
                new Vector3(high_VOffV, lowU   , 0),
                new Vector3(high_VOffV, lowUOffU, 0),
                new Vector3(high_VOffV, high_UOffU, 0),
                new Vector3(high_VOffV, high__U, 0),
                new Vector3(high__V, lowU   , 0),
                new Vector3(high__V, lowUOffU, 0),
                new Vector3(high__V, high_UOffU, 0),
                new Vector3(high__V, high__U, 0)
            };
            m.triangles = triangles;

            // Update the UVs
            var    vertUV = new Vector2((uv_left) * uvScale / sizeU, 1f - (uv_top + uv_height) * uvScale / sizeV);
            // With vertUV above as the outer lower-left corner, these are the inner and outer
            // corners in normalized texture space. Pixels counted from the top are flipped with 1
            // minus, since v grows upward; e.g. uv_top 0, uv_height 64, sizeV 128 and uvScale 1
            // put the outer bottom at v 0.5.
            var lowerLeftUV = new Vector2((uv_left + BorderLeft) * uvScale / sizeU, 1f - (uv_top + uv_height - BorderBottom) * uvScale / sizeV);
            var  upperRgtUV = new Vector2((uv_left + uv_width - BorderRight) * uvScale / sizeU, 1f - (uv_top + BorderTop) * uvScale / sizeV);
            var    holzUV = new Vector2((uv_left + uv_width) * uvScale / sizeU, 1f - (uv_top) * uvScale / sizeV);

            // Each entry pairs the x of one corner column with the y of one corner row, in the
            // same column-major order as the vertices.
            m.uv = new[]{
                vertUV, new Vector2(vertUV.x, lowerLeftUV.y), new Vector2(vertUV.x, upperRgtUV.y), new Vector2(vertUV.x, holzUV.y),
                new Vector2(lowerLeftUV.x, vertUV.y)    , lowerLeftUV, new Vector2(lowerLeftUV.x, upperRgtUV.y), new Vector2(lowerLeftUV.x, holzUV.y),
                new Vector2(upperRgtUV.x, vertUV.y)    , new Vector2(upperRgtUV.x, lowerLeftUV.y), upperRgtUV, new Vector2(upperRgtUV.x, holzUV.y),
                new Vector2(holzUV.x    , vertUV.y  )  , new Vector2(holzUV.x    , lowerLeftUV.y),   new Vector2(holzUV.x, upperRgtUV.y), holzUV
            };

            // Setting up uv2 for mask shader
            var   vertUV2 = new Vector2(0f, 0f);
            // The second UV set ignores texture borders. Its inner corners sit at the fraction of
            // the quad where the border lines fall, so the second texture spans the quad evenly;
            // with the numbers above, (-40 + 50) / 100 = 0.1.
            var lowUV2 = new Vector2(((lowVOffV - lowV) / (high__V - lowV)), ((lowUOffU - lowU) / (high__U - lowU)));
            var high_UV2 = new Vector2(((high_VOffV - lowV) / (high__V - lowV)), ((high_UOffU - lowU) / (high__U - lowU)));
            var holzUV2 = new Vector2(1f, 1f);

            // Each fraction f becomes (uv2_left + f * uv2_width) / uv2_size, and uv2_top is added
            // without the 1 minus flip used for uv. E.g. uv2_size 200x100, uv2_left 50 and
            // uv2_width 100 map f 0 and 1 to 0.25 and 0.75.
            vertUV2 = new Vector2((uv2_left + vertUV2.x * uv2_width) / uv2_size.x, (uv2_top + vertUV2.y * uv2_height) / uv2_size.y);
            lowUV2 = new Vector2((uv2_left + lowUV2.x * uv2_width) / uv2_size.x, (uv2_top + lowUV2.y * uv2_height) / uv2_size.y);
            high_UV2 = new Vector2((uv2_left + high_UV2.x * uv2_width) / uv2_size.x, (uv2_top + high_UV2.y * uv2_height) / uv2_size.y);
            holzUV2 = new Vector2((uv2_left + holzUV2.x * uv2_width) / uv2_size.x, (uv2_top + holzUV2.y * uv2_height) / uv2_size.y);

            m.uv2 = new Vector2[] {
                vertUV2, new Vector2(vertUV2.x, lowUV2.y), new Vector2(vertUV2.x, high_UV2.y), new Vector2(vertUV2.x, holzUV2.y),
                new Vector2(lowUV2.x, vertUV2.y)    , lowUV2, new Vector2(lowUV2.x, high_UV2.y)    , new Vector2(lowUV2.x, holzUV2.y),
                new Vector2(high_UV2.x, vertUV2.y), new Vector2(high_UV2.x, lowUV2.y)         , high_UV2, new Vector2(high_UV2.x, holzUV2.y),
                new Vector2(holzUV2.x, vertUV2.y)    , new Vector2(holzUV2.x, lowUV2.y)    , new Vector2(holzUV2.x, high_UV2.y)    , holzUV2
            };

            // Bounds are recomputed because the vertices changed, and Unity culls the mesh by
            // them.
            m.RecalculateBounds();
        }

        public bool SetTexture2(Texture2D texture)
        {
            if (meshRenderer == null || meshRenderer.material == null) {
                Debug.LogError("LastPhotoButtonSprite.SetTexture2: no mesh renderer");
                return false;
            }
            // Cleared before the texture check, so a call with a null texture still leaves it
            // false.
            sharedMaterialAvailable = false;
            if (texture == null) {
                Debug.LogError("LastPhotoButtonSprite.SetTexture2: texture is null");
                return false;
            }
            // Renderer.material returns this renderer's own material instance, so other sprites
            // sharing the original material do not get this texture.
            meshRenderer.material.SetTexture("_AdditionalTex", texture);
            // Rebuilt so the second UV set matches the current uv2_* fields for the new texture.
            UpdateMesh();
            UpdateColors();
            return true;
        }
    }
}
