/*
 * Builds a label mesh for a feature. BuildPlainTextMesh lays out one quad per character of the
 * name on a flat plane centered at the origin, and MakeSphericalMesh then wraps those vertices
 * onto a sphere around the feature's latitude and longitude. The static GUIStyle and GUIContent
 * are shared by every call and reset each time. UpdateTextMeshUV relies on the same
 * four-vertices-per-character layout to refresh glyph UVs on a mesh built earlier.
 */
using UnityEngine;
using Evrerel.Space.Planets;

public class POIMeshBuilder {
	private static POIMeshBuilder instance;
	private static GUIStyle textGUIStyle;
	
	public static POIMeshBuilder Instance
	{
		get {
			if (instance == null)
				instance = new POIMeshBuilder();
			return instance;
		}
	}
	private POIMeshBuilder() {
	}

		
	private static GUIContent myContent = new GUIContent ();
	
	public Mesh MakeMesh(FeatureData data, Font font, int fontSize) {
		Mesh res = BuildPlainTextMesh (data.name, font, fontSize);
		MakeSphericalMesh (data, ref res);
		return res;
	}
	
	public void MakeSphericalMesh(FeatureData data, ref Mesh textMesh) {
		float lonDeg = data.lon;
		float latDeg = data.lat;
		float r = 1.02f;
		float size = data.drawSize;
		// The radius is 1.015 plus a small share of drawSize, so larger labels sit a little
		// further out than radius 1.
		r = 1.015f + size * 0.01f;
		if (textMesh == null)
			Debug.Log ("MESH IS NULL (" + data.name + ")");
		float lon = lonDeg * Mathf.Deg2Rad;
		float lat = latDeg * Mathf.Deg2Rad;
		size /= 2f;
		// The longitude half-span is divided by |cos lat| so the label keeps its surface width
		// nearer the poles, and the 0.001 floor avoids dividing by zero at a pole; e.g. drawSize
		// 0.04 at 60° gives size 0.02 and angleDx 0.02/2/0.5 = 0.02 rad.
		float abscos = Mathf.Max (Mathf.Abs (Mathf.Cos (lat)), 0.001f);
		float angleDx = size / 2f / abscos;
		float modifier = 1f;
		// If the full span would pass π, it is capped at π and the height is shrunk by the same
		// factor, so the aspect ratio stays.
		if (angleDx * 2 > Mathf.PI) {
			modifier = angleDx * 2 / Mathf.PI;
			angleDx = Mathf.PI / 2;
		}
		float lonL = lon - angleDx;
		float lonH = lon + angleDx;
		// The latitude half-span follows the text's aspect; with extents 50 by 10 and size 0.02,
		// lenX = 0.01·10/50 = 0.002 rad.
		float lenX = size / 2 * textMesh.bounds.extents.y / textMesh.bounds.extents.x;
		lenX /= modifier;
		float latL = lat - lenX;
		float latH = lat + lenX;
		float minX = textMesh.bounds.center.x - textMesh.bounds.extents.x;
		float maxX = textMesh.bounds.center.x + textMesh.bounds.extents.x;
		float minY = textMesh.bounds.center.y - textMesh.bounds.extents.y;
		float maxY = textMesh.bounds.center.y + textMesh.bounds.extents.y;
		Vector3[] newVertices = textMesh.vertices;
		for (int i=0; i<newVertices.Length; i++) {
			// Each vertex is normalized to 0..1 within the flat bounds, mapped into the lon/lat
			// rectangle, then turned into a point with y up and scaled by r.
			float lonK = (newVertices[i].x - minX) / (maxX - minX);
			float latK = (newVertices[i].y - minY) / (maxY - minY);
			float span = lonL + lonK * (lonH - lonL);
			float theta = latL + latK * (latH - latL);
			float cosTheta = Mathf.Cos (theta);
			newVertices[i] = new Vector3((float)(cosTheta*Mathf.Cos(span)), (float)Mathf.Sin(theta), (float)(cosTheta*Mathf.Sin(span)));
			newVertices[i] *= r;
		}
		textMesh.vertices = newVertices;
		textMesh.RecalculateNormals ();
		textMesh.RecalculateBounds ();
	}
	public void RequestCharacters (string text, Font font, int fontSize) {
		// Glyphs must be in the font texture before GetCharacterInfo can report them.
		font.RequestCharactersInTexture (text, fontSize);
	}
	public void UpdateTextMeshUV (ref Mesh mesh, string text, Font font, int fontSize) {
		if (textGUIStyle == null)
			textGUIStyle = new GUIStyle();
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
		
		int len = text.Length;
		font.RequestCharactersInTexture (text, textGUIStyle.fontSize);
		Vector2[] uvs = mesh.uv;
		// Assumes quads come in character order, four vertices each, as BuildPlainTextMesh makes
		// them; characters without glyph info keep their old UVs.
		for (int i = 0; i < len; i++) {
			CharacterInfo ch;
			bool success = textGUIStyle.font.GetCharacterInfo(text[i], out ch, fontSize);
			
			if (success) {
				// Flipped glyphs swap the UVs of corners 0 and 3; corners 1 and 2 are the same
				// either way.
				int tmpId = ch.flipped? 3: 0;
				uvs[i * 4 + tmpId] = new Vector2 (ch.uv.x, ch.uv.y + ch.uv.height);
				uvs[i * 4 + 1] = new Vector2 (ch.uv.x, ch.uv.y);
				uvs[i * 4 + 2] = new Vector2 (ch.uv.x + ch.uv.width, ch.uv.y + ch.uv.height);
				uvs[i * 4 + 3 - tmpId] = new Vector2 (ch.uv.x + ch.uv.width, ch.uv.y);
			}
		}
		mesh.uv = uvs;
		mesh.RecalculateNormals ();
		mesh.RecalculateBounds ();
	}
	public Mesh BuildPlainTextMesh (string text, Font font, int fontSize) {
		Mesh res = new Mesh ();

		if (textGUIStyle == null)
			textGUIStyle = new GUIStyle();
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

		font.RequestCharactersInTexture (text, textGUIStyle.fontSize);
		myContent.text = text;
		Vector2 size = textGUIStyle.CalcSize (myContent);
		// The height is recomputed for the measured width; size then both bounds the cursor
		// positions and centers the quads.
		size.y = textGUIStyle.CalcHeight (myContent, size.x);
		Rect fieldRect = Rect.MinMaxRect (0, 0, size.x, size.y);
		
		int len = text.Length;
		Vector3[] vertices = new Vector3[len * 4];
		int[] triangles	= new int[len * 6];
		Vector2[] uvs = new Vector2[len * 4];
		
		Vector2 prevOffset;
		for (int i = 0; i < text.Length; i++) {
			prevOffset = textGUIStyle.GetCursorPixelPosition(fieldRect, myContent, i);
			CharacterInfo ch;
			bool success = textGUIStyle.font.GetCharacterInfo(text[i], out ch, textGUIStyle.fontSize);
			
			if (success) {
				// GUI y grows downward, so the cursor y is negated; subtracting half the width and
				// adding half the height centers the text on the origin.
				Rect cr = new Rect(prevOffset.x - size.x/2 + ch.vert.x, -prevOffset.y + ch.vert.y + size.y/2, ch.vert.size.x, ch.vert.size.y);
				
				vertices[i * 4] = new Vector3(cr.x, cr.y);
				vertices[i * 4 + 1] = new Vector3(cr.x, cr.y + cr.height);
				vertices[i * 4 + 2] = new Vector3(cr.x + cr.width, cr.y);
				vertices[i * 4 + 3] = new Vector3(cr.x + cr.width, cr.y + cr.height);
				
				int tmpId = ch.flipped? 3: 0;
				uvs[i * 4 + tmpId] = new Vector2 (ch.uv.x, ch.uv.y + ch.uv.height);
				uvs[i * 4 + 1] = new Vector2 (ch.uv.x, ch.uv.y);
				uvs[i * 4 + 2] = new Vector2 (ch.uv.x + ch.uv.width, ch.uv.y + ch.uv.height);
				uvs[i * 4 + 3 - tmpId] = new Vector2 (ch.uv.x + ch.uv.width, ch.uv.y);
				
				// Two triangles per quad, (0,3,1) and (0,2,3); a character whose glyph lookup
				// fails keeps all-zero vertices, a collapsed quad.
				triangles[6 * i] = 4 * i;
				triangles[6 * i + 1] = 4 * i + 3;
				triangles[6 * i + 2] = 4 * i + 1;
				triangles[6 * i + 3] = 4 * i; 
				triangles[6 * i + 4] = 4 * i + 2; 
				triangles[6 * i + 5] = 4 * i + 3;
				
			}
		}
		res.vertices = vertices;
		res.uv = uvs;
		res.triangles = triangles;
		res.RecalculateNormals ();
		res.RecalculateBounds ();
		return res;
	}
	
}
