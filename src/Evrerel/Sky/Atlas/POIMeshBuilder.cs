/*
 * Builds a label mesh from text and bends it onto a sphere or a cylinder. BuildPlainTextMesh
 * measures the text with a GUIStyle and lays out one quad per character, with UVs from the font's
 * glyph atlas. MakeSphericalMesh then maps each vertex, by its fraction across the mesh bounds,
 * onto a longitude/latitude patch centred on the feature and pushes it just outside radius 1.
 * MakeMesh runs these two steps in order. UpdateTextMeshUV rewrites UVs on a mesh that already has
 * this four-vertices-per-character layout, and the one static style and content object are reused
 * by every call.
 */
using UnityEngine;

namespace Evrerel.Sky.Atlas
{
    public class POIMeshBuilder
    {
        #region Singleton methods
        static POIMeshBuilder instance;

        POIMeshBuilder()
        {
        }

        /// <summary>
        /// Created on first access; the private constructor keeps other code from creating more
        /// instances.
        /// </summary>
        public static POIMeshBuilder Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new POIMeshBuilder();
                }

                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Shared by BuildPlainTextMesh and UpdateTextMeshUV; each of them resets every setting
        /// before use, so one call's font and size don't carry into the next.
        /// </summary>
        static GUIStyle textGUIStyle;

        /// <summary>
        /// Reused holder whose text is overwritten on each BuildPlainTextMesh call.
        /// </summary>
        static GUIContent myContent = new GUIContent();

        public Mesh MakeMesh(FeatureData data, Font font, int fontSize)
        {
            Mesh textMesh = BuildPlainTextMesh(data.name, font, fontSize);

            MakeSphericalMesh(data, ref textMesh);

            return textMesh;
        }

        public void MakeSphericalMesh(FeatureData data, ref Mesh textMesh)
        {
            float lon = data.lon;
            float lat = data.lat;

            float height = 1.02f;

            float drawSize = data.drawSize;

            // Radius multiplier that moves bigger labels farther out; for example, a drawSize of 2
            // gives 1.015 + 0.02 = 1.035.
            height = 1.015f + (drawSize * 0.01f);

            if (textMesh == null)
            {
                Debug.Log("MESH IS NULL (" + data.name + ")");
            }

            float longitude = lon * Mathf.Deg2Rad;
            float latitude = lat * Mathf.Deg2Rad;

            // After halving, drawSize is used as an angle in radians. Dividing by cos(latitude)
            // widens the longitude span toward the poles, where meridians converge, so the label
            // keeps its width on the surface. The 0.001 floor keeps that divisor from reaching
            // zero at the poles. Example: drawSize 2 becomes 1, and at 60° cos is 0.5, giving a
            // half-span of 1 rad.
            drawSize = drawSize / 2.0f;
            float scaling = Mathf.Max(Mathf.Abs(Mathf.Cos(latitude)), 0.001f);
            float left_right_mesh_distance = drawSize / (2.0f * scaling);
            float longitude_distance_scaling = 1;

            // If the full span would pass half a circle, the half-span is capped at π/2 and the
            // overshoot is kept as a ratio that shrinks the height by the same amount. Example: a
            // half-span of 2 gives a span of 4 > π, so the ratio is 4/π ≈ 1.27.
            if ((2 * left_right_mesh_distance) > (Mathf.PI))
            {
                longitude_distance_scaling = (2 * left_right_mesh_distance) / Mathf.PI;
                left_right_mesh_distance = Mathf.PI / 2;
            }

            float left_lon = longitude - left_right_mesh_distance;
            float right_lon = longitude + left_right_mesh_distance;

            // Half-height in radians is taken from the half-width times the mesh's height/width
            // ratio, so at the equator the label keeps the flat text's aspect.
            float top_bottom_mesh_distance = ((drawSize / 2) * (textMesh.bounds.extents.y / textMesh.bounds.extents.x));
            top_bottom_mesh_distance = top_bottom_mesh_distance / longitude_distance_scaling;

            // With this pairing, the mesh's bottom edge (miny) goes to latitude + distance and its
            // top edge to latitude − distance.
            float upper_lat = latitude - top_bottom_mesh_distance;
            float lower_lat = latitude + top_bottom_mesh_distance;

            float minx = textMesh.bounds.center.x - textMesh.bounds.extents.x;
            float maxx = textMesh.bounds.center.x + textMesh.bounds.extents.x;
            float miny = textMesh.bounds.center.y - textMesh.bounds.extents.y;
            float maxy = textMesh.bounds.center.y + textMesh.bounds.extents.y;

            Vector3[] vertices = textMesh.vertices;

            //Find the percent location of each "corner" (topleft, topright, bottomleft, bottomright)
            for (int i = 0; i < vertices.Length; i++)
            {
                //Find our percent locations
                float percent_x = (vertices[i].x - minx) / (maxx - minx);
                float percent_y = (vertices[i].y - miny) / (maxy - miny);

                //Sphere computations
                float longitude_i = left_lon + (percent_x * (right_lon - left_lon));
                float latitude_i = lower_lat + (percent_y * (upper_lat - lower_lat));
                float pos = Mathf.Cos(latitude_i);
                // Unit sphere point with y up, with longitude turning in the x/z plane; lon 0 and
                // lat 0 give (1, 0, 0).
                vertices[i] = new Vector3(pos * Mathf.Cos(longitude_i), Mathf.Sin(latitude_i), pos * Mathf.Sin(longitude_i));

                vertices[i] = vertices[i] * height;
            }

            textMesh.vertices = vertices;

            // Positions changed, so normals and bounds are recomputed; otherwise bounds would
            // still hold the flat text's box.
            textMesh.RecalculateNormals();
            textMesh.RecalculateBounds();
        }

        /// <summary>
        /// Creates a cylindrical mesh
        /// </summary>
        /// <param name="angleDeg">the angle in degrees</param>
        /// <param name="radius">radius of the planet</param>
        /// <param name="textMesh">the mesh</param>
        public void MakeCylindricalMesh(float angleDeg, float radius, ref Mesh textMesh)
        {
            Vector3[] vertices = textMesh.vertices;

            // A vertex's height above the bounds centre becomes arc length on a circle of the
            // given radius around the x axis, so its angle is the base angle plus dy/radius.
            // Example: radius 10, dy 1 and angleDeg 0 give 0.1 rad, so y ≈ 0.998 and z ≈ −9.95; x
            // is kept.
            for (int i = 0; i < vertices.Length; i++)
            {
                //Cylinder computations
                float angleRad = angleDeg * Mathf.Deg2Rad + (vertices[i].y - textMesh.bounds.center.y) / radius;
                float mcos = Mathf.Cos(angleRad);
                float msin = Mathf.Sin(angleRad);
                vertices[i] = new Vector3(vertices[i].x, msin * radius, -mcos * radius);
            }

            textMesh.vertices = vertices;

            textMesh.RecalculateNormals();
            textMesh.RecalculateBounds();
        }

        public void RequestCharacters(string text, Font font, int fontSize)
        {
            // Only adds the glyphs to the font atlas; no mesh is touched.
            font.RequestCharactersInTexture(text, fontSize);
        }

        public void UpdateTextMeshUV(ref Mesh mesh, string text, Font font, int fontSize)
        {
            //Start our mystyle style
            if (textGUIStyle == null)
            {
                textGUIStyle = new GUIStyle();
            }

            textGUIStyle.alignment = TextAnchor.MiddleCenter;
            textGUIStyle.clipping = TextClipping.Overflow;
            textGUIStyle.fixedHeight = 0;
            textGUIStyle.fixedWidth = 0;
            textGUIStyle.font = font;
            textGUIStyle.fontSize = fontSize;
            textGUIStyle.fontStyle = FontStyle.Normal;
            textGUIStyle.richText = false;
            textGUIStyle.stretchHeight = false;
            textGUIStyle.stretchWidth = false;
            textGUIStyle.wordWrap = false;

            int num_characters = text.Length;

            // Glyphs must be requested at this size before GetCharacterInfo, or lookups for them
            // can fail.
            font.RequestCharactersInTexture(text, textGUIStyle.fontSize);

            Vector2[] uvs = mesh.uv;
            {
                // Expects the mesh to have four UVs per character of this text, in
                // BuildPlainTextMesh order; characters with no glyph keep their previous UVs.
                for (int i = 0; i < num_characters; i++)
                {
                    CharacterInfo characterInfo;
                    bool found = textGUIStyle.font.GetCharacterInfo(text[i], out characterInfo, fontSize);
                    if (found)
                    {
                        uvs[i * 4] = characterInfo.uvTopLeft;
                        uvs[i * 4 + 1] = characterInfo.uvBottomLeft;
                        uvs[i * 4 + 2] = characterInfo.uvTopRight;
                        uvs[i * 4 + 3] = characterInfo.uvBottomRight;
                    }
                }
            }

            mesh.uv = uvs;

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        public Mesh BuildPlainTextMesh(string text, Font font, int fontSize)
        {
            Mesh textMesh = new Mesh();
            //Start our mystyle style
            if (textGUIStyle == null)
            {
                textGUIStyle = new GUIStyle();
            }
            textGUIStyle.alignment = TextAnchor.MiddleCenter;
            textGUIStyle.clipping = TextClipping.Overflow;
            textGUIStyle.fixedHeight = 0;
            textGUIStyle.fixedWidth = 0;
            textGUIStyle.font = font;
            textGUIStyle.fontSize = fontSize;
            textGUIStyle.fontStyle = FontStyle.Normal;
            textGUIStyle.richText = false;
            textGUIStyle.stretchHeight = false;
            textGUIStyle.stretchWidth = false;
            textGUIStyle.wordWrap = false;

            font.RequestCharactersInTexture(text, textGUIStyle.fontSize);

            myContent.text = text;
            // Width comes from CalcSize, and height is recomputed by CalcHeight at that width; the
            // resulting rect is the layout area for per-character cursor positions.
            Vector2 size = textGUIStyle.CalcSize(myContent);
            size.y = textGUIStyle.CalcHeight(myContent, size.x);

            //Create our rect
            Rect rect = Rect.MinMaxRect(0, 0, size.x, size.y);

            int num_characters = text.Length;
            // Arrays are sized for every character, so a character with no glyph leaves its
            // vertices at the origin, which still count in the bounds, and its six indices at 0.
            Vector3[] verts = new Vector3[num_characters * 4];
            int[] triangles = new int[num_characters * 6];

            Vector2[] uv = new Vector2[num_characters * 4];

            for (int i = 0; i < text.Length; i++)
            {
                Vector2 cursor = textGUIStyle.GetCursorPixelPosition(rect, myContent, i);

                CharacterInfo characterInfo;
                bool found = textGUIStyle.font.GetCharacterInfo(text[i], out characterInfo, textGUIStyle.fontSize);

                if (found)
                {
                    // The quad is centred on the text: x is the cursor minus half the width plus
                    // the glyph's left bearing, and y negates the GUI cursor, which grows
                    // downward, then adds the glyph top. The height minY − maxY is negative, so
                    // the second vertex lies below the first.
                    Rect mappingRect = new Rect(cursor.x - (size.x / 2) + characterInfo.minX, -cursor.y + characterInfo.maxY + (size.y / 2), (characterInfo.maxX - characterInfo.minX), (-characterInfo.maxY + characterInfo.minY));

                    // Vertex order top-left, bottom-left, top-right, bottom-right matches the UV
                    // order below and the UV order in UpdateTextMeshUV.
                    verts[i * 4] = new Vector3(mappingRect.x, mappingRect.y);
                    verts[i * 4 + 1] = new Vector3(mappingRect.x, mappingRect.y + mappingRect.height);
                    verts[i * 4 + 2] = new Vector3(mappingRect.x + mappingRect.width, mappingRect.y);
                    verts[i * 4 + 3] = new Vector3(mappingRect.x + mappingRect.width, mappingRect.y + mappingRect.height);

                    uv[i * 4] = characterInfo.uvTopLeft;
                    uv[i * 4 + 1] = characterInfo.uvBottomLeft;
                    uv[i * 4 + 2] = characterInfo.uvTopRight;
                    uv[i * 4 + 3] = characterInfo.uvBottomRight;

                    // Two triangles per quad, (0,3,1) and (0,2,3), using the local corner order
                    // above.
                    triangles[6 * i] = 4 * i;
                    triangles[6 * i + 1] = 4 * i + 3;
                    triangles[6 * i + 2] = 4 * i + 1;
                    triangles[6 * i + 3] = 4 * i;
                    triangles[6 * i + 4] = 4 * i + 2;
                    triangles[6 * i + 5] = 4 * i + 3;
                }
            }

            textMesh.vertices = verts;

            textMesh.uv = uv;
            textMesh.triangles = triangles;

            textMesh.RecalculateNormals();
            textMesh.RecalculateBounds();

            return textMesh;
        }
    }
}
