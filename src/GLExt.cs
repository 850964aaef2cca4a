using UnityEngine;

public static class GLExt  {

	public static Matrix4x4 MVP(Camera cam, Transform tr)
	{
		// Direct3D is detected by name in the graphics device version string.
		bool d3d = SystemInfo.graphicsDeviceVersion.IndexOf("Direct3D") > -1;
		var model = tr.localToWorldMatrix;
		var view = cam.worldToCameraMatrix;
		var proj = cam.projectionMatrix;
		if (d3d)
		{
			// Both Direct3D 9 and Direct3D 11 have to have their Y axes
			// flipped when rendering to a texture. Since in that case a RT
			// is used as a target and the same view and projection matrices
			// are used, Y axes have to be flipped.
			
			for (var i = 0; i < 4; i++)
				proj[1,i] = -proj[1,i];
			
			// Texture coordinates on flipped projection matrices have to be
			// flipped too.
			
			for (var i = 0; i < 4; i++){
				// Row 2 becomes the average of rows 2 and 3, so clip z becomes (z + w) / 2. Depth
				// -w maps to 0 and w stays w, moving the -1..1 range to 0..1.
				proj[2,i] = proj[2,i] * 0.5f + proj[3,i] * 0.5f;
			}			
		}
		// Applied right to left: model first, then view, then projection.
		return proj * view * model;
	}
	
	/// <summary>
	/// srcRect supplies texture coordinates and dstRect supplies positions. Corners go top-left,
	/// top-right, bottom-right, bottom-left, all at z 0.1.
	/// </summary>
	public static void DrawQuad(Rect srcRect, Rect dstRect)
	{
		GL.Begin(GL.QUADS);
		
		GL.TexCoord2(srcRect.xMin, srcRect.yMax);
		GL.Vertex3(dstRect.xMin, dstRect.yMax, 0.1f);
		GL.TexCoord2(srcRect.xMax, srcRect.yMax);
		GL.Vertex3(dstRect.xMax, dstRect.yMax, 0.1f);
		GL.TexCoord2(srcRect.xMax, srcRect.yMin);
		GL.Vertex3(dstRect.xMax, dstRect.yMin, 0.1f);
		GL.TexCoord2(srcRect.xMin, srcRect.yMin);
		GL.Vertex3(dstRect.xMin, dstRect.yMin, 0.1f);
		GL.End();
	}

	public static void DrawQuad(Rect srcRect1, Rect srcRect2, Rect dstRect)
	{		
		
		GL.Begin(GL.QUADS);
		
		// At each corner, channel 0 reads srcRect1 and channel 1 reads srcRect2.
		GL.MultiTexCoord2 (0, srcRect1.xMin, srcRect1.yMax);
		GL.MultiTexCoord2 (1, srcRect2.xMin, srcRect2.yMax);
		GL.Vertex3(dstRect.xMin, dstRect.yMax, 0.1f);

		GL.MultiTexCoord2 (0, srcRect1.xMax, srcRect1.yMax);
		GL.MultiTexCoord2 (1, srcRect2.xMax, srcRect2.yMax);
		GL.Vertex3(dstRect.xMax, dstRect.yMax, 0.1f);

		GL.MultiTexCoord2 (0, srcRect1.xMax, srcRect1.yMin);
		GL.MultiTexCoord2 (1, srcRect2.xMax, srcRect2.yMin);
		GL.Vertex3(dstRect.xMax, dstRect.yMin, 0.1f);

		GL.MultiTexCoord2 (0, srcRect1.xMin, srcRect1.yMin);
		GL.MultiTexCoord2 (1, srcRect2.xMin, srcRect2.yMin);
		GL.Vertex3(dstRect.xMin, dstRect.yMin, 0.1f);
		
		GL.End();
	}

	/// Draws a quad with uvs from 0, 0 to 1, 1
    public static void DrawQuad(Rect dstRect) {
        
        GL.Begin(GL.QUADS);

        GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(dstRect.xMin, dstRect.yMax, 0.1f);
        GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(dstRect.xMax, dstRect.yMax, 0.1f);
        GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(dstRect.xMax, dstRect.yMin, 0.1f);
        GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(dstRect.xMin, dstRect.yMin, 0.1f);
      
        GL.End();
    }
	public static Mesh CreateQuadMesh(Rect dstRect)
	{
		// Vertices run bottom-left, top-left, bottom-right, top-right. The two triangles share the
		// edge between indices 1 and 2.
		var quadMesh = new Mesh() { 
			vertices = new Vector3[]{ new Vector3(dstRect.xMin, dstRect.yMin, 0.1f), 
			new Vector3(dstRect.xMin, dstRect.yMax, 0.1f), new Vector3(dstRect.xMax, dstRect.yMin, 0.1f), 
			new Vector3(dstRect.xMax, dstRect.yMax, 0.1f) },
			triangles = new int[]{ 0, 1, 2, 2, 1, 3 },
			uv = new Vector2[]{ new Vector2(0,0), new Vector2(0,1), new Vector2(1,0), new Vector2(1,1) }
		};

		return quadMesh;
	}

	/* Creates quad mesh that draws screen

	    NOTE, in GLExt you can only use math if went through DrawQuad() and MVP calls, otherwisee you would 
	    need to apply some custom transformations to match camera */
	public static Mesh CreateIdentityQuadMesh()
	{
		// Unit square from 0 to 1, so each UV equals its vertex position.
		var quadMesh = new Mesh() { 
			vertices = new Vector3[]{ new Vector3(0, 0, 0.1f), 
			new Vector3(0, 1, 0.1f), new Vector3(1, 0, 0.1f), 
			new Vector3(1, 1, 0.1f) },
			triangles = new int[]{ 0, 1, 2, 2, 1, 3 },
			uv = new Vector2[]{ new Vector2(0,0), new Vector2(0,1), new Vector2(1,0), new Vector2(1,1) }
		};

		return quadMesh;
	}

	public static void RoundToInt(this ref Rect rect)
	{
		var x = rect.x;
		var y = rect.y;
		var width = rect.width;
		var height = rect.height;

		rect.x = Mathf.RoundToInt(x);
		rect.y = Mathf.RoundToInt(y);
		rect.width = Mathf.RoundToInt(width);
		rect.height = Mathf.RoundToInt(height);
	}
}
