/*
 * Each frame, a hidden copy of the attached camera renders into a quarter-screen temporary
 * texture, which is then blurred with shader passes 1 and 2. After the main render, the texture is
 * drawn with pass 4 into a quarter-size rectangle at the bottom left. The texture taken in Update
 * is released in OnPostRender, so the two must run in that order each frame.
 */
using UnityEngine;

public class Test : MonoBehaviour {
	private Camera maskCamera;

	public Shader effectShader;
	
	private Material effectMaterial;

	public int  blurIterations = 2;
	public float blurSize = 0.01f;

	private RenderTexture tex;
	
	void Start () {
		Application.targetFrameRate = 120;

		var go = new GameObject("MaskCamera", typeof(Camera));
		maskCamera = go.GetComponent<Camera>();
		// Disabled so it renders only when Render is called explicitly.
		maskCamera.enabled = false;
		maskCamera.name = "MaskCamera";
		maskCamera.gameObject.hideFlags = HideFlags.HideInHierarchy;

		effectMaterial = new Material(effectShader);
	}

	private void Blur(RenderTexture source)
	{
		var rt1 = source;
		// The scratch texture is half the source size, so each pass pair goes down into it and
		// back up into the source.
		var rt2 = RenderTexture.GetTemporary(source.width/2, source.height/2, 0, RenderTextureFormat.Default );
		
		for(int i = 0; i < blurIterations; i++)
		{
			// The offset grows by one per iteration: with blurSize 0.01 and a 480-wide source it
			// is 4.8, then 5.8.
			effectMaterial.SetVector("_Parameter", new Vector4(blurSize * rt1.width + i, blurSize * rt1.height + i, 0, 1));
			
			//вертикальный
			effectMaterial.mainTexture = rt1;

			Graphics.Blit(rt1, rt2, effectMaterial, 1);

			effectMaterial.mainTexture = rt2;

			Graphics.Blit(rt2, rt1, effectMaterial, 2);
			
		}

		RenderTexture.ReleaseTemporary(rt2);
	}

	void Update()
	{
		var width = Screen.width/4;
		var height = Screen.height/4;

		tex = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.Default);
		maskCamera.CopyFrom(GetComponent<Camera>());
		maskCamera.clearStencilAfterLightingPass = false;
		maskCamera.renderingPath = RenderingPath.VertexLit;
		maskCamera.backgroundColor = new Color(0,0,0,0);
		maskCamera.clearFlags = CameraClearFlags.SolidColor;
		maskCamera.targetTexture = tex;
		maskCamera.Render();
		maskCamera.targetTexture = null;

		Blur(tex);
	}

	void OnPostRender()
	{
		var width = Screen.width/4;
		var height = Screen.height/4;

		var brt  = RenderTexture.active;
		RenderTexture.active = GetComponent<Camera>().targetTexture;
	
		GL.PushMatrix();
		GL.LoadPixelMatrix(0, GetComponent<Camera>().pixelWidth,
		 0, GetComponent<Camera>().pixelHeight);
		
		effectMaterial.mainTexture = tex;
		effectMaterial.SetPass(4);
		
		GLExt.DrawQuad(new Rect(0, 0, width, height));
		
		GL.PopMatrix();
		RenderTexture.active = brt;
		RenderTexture.ReleaseTemporary(tex);
	}
}
