/*
 * Draws the star catalog as several mesh buffers, sets their textures and twinkle keywords, and
 * resizes the stars every frame from the magnitude setting and the viewer's zoom. Awake reads an
 * index file that maps each star id to a packed buffer-and-offset value, and an inverse table
 * turns a buffer offset back into a star. Buffers 0 and 1 share their own texture, twinkle
 * keywords and radius rule. The remaining buffers share a second texture and fade out below a
 * minimum radius. A static view-projection matrix computed in Update reaches each buffer's
 * material through a callback installed in Awake.
 */
using Evrerel.MathLib;
using Evrerel.Metrics;
using UnityEngine;
using System.IO;

namespace Evrerel.Sky
{
/**
 * Outer class, contains vertex buffers.
 */
public class StarsScript : MonoBehaviour
{
	public StarMesh[] stars;
	public Mesh[] starMeshes;
	public int[] starCounts;

	protected int[] bufferMap;
	protected int[] indexMap;

	public StarTrails trails;

	public StarSelectedGameObject starSelectedScript;

	public float scaleFactor = 64;
	public float maxMagnitude = 6;
	public int layerFactor = 6;
	public float minMagnitude = 0;

	public static Matrix4x4 mvp1 = Matrix4x4.identity;

	private bool prevSupportStarTwinkle;

	/// <summary>
	/// On Android the file is read whole into memory through WWW, spinning until the request
	/// finishes; elsewhere it is opened as a read-only file stream. The caller owns and disposes
	/// the returned stream.
	/// </summary>
	private Stream getStreamingAssetsFile (string name)
	{
		string filepath = System.IO.Path.Combine (Application.streamingAssetsPath, System.IO.Path.Combine ("catalogs", name));

		if (Application.platform == RuntimePlatform.Android) {
			var loadingRequest = new WWW (filepath);
			while (!loadingRequest.isDone) {}
			MemoryStream stream = new MemoryStream(loadingRequest.bytes);
			return stream;
		} else {
			var stream = new FileStream (filepath, FileMode.Open, FileAccess.Read);
			return stream;
		}
	}

	public void LoadTextures()
	{
		Texture2D mainTexture = TextureLoader.LoadMipMapedTexture("Textures/Stars/Main/");
		((Renderer)this.stars[0].meshRenderer).material.mainTexture = mainTexture;
		((Renderer)this.stars[1].meshRenderer).material.mainTexture = mainTexture;
		Texture2D secondTexture = TextureLoader.LoadMipMapedTexture("Textures/Stars/Second/");
		// Every buffer after the first two shares the second texture.
		for (int i = 2; i != this.stars.Length; i++)
		{
			((Renderer)this.stars[i].meshRenderer).material.mainTexture = secondTexture;
		}
	}

	/**
 * Initializes stars.
 */
	private void Awake (){
		starMeshes = new Mesh[stars.Length];
		starCounts = new int[stars.Length];
		for (int i = 0; i != stars.Length; i++)
		{
			starMeshes[i] = stars[i].GetComponent <MeshFilter> ().sharedMesh;
			// Star count per buffer is the vertex count divided by four, one group of four
			// vertices per star.
			starCounts[i] = starMeshes[i].vertexCount / 4;

			// Each StarMesh calls back here so the shared mvp1 matrix reaches its material.
			stars[i].SetAdditionalParams = SetAdditionalParams;
		}

		using (var stream = getStreamingAssetsFile ("StarsIndex"))
		{
			// The file is a sequence of 4-byte integers, so its length divided by four is the
			// entry count. Entry i is the packed buffer-and-offset value of star id i.
			var size = (int) (stream.Length / 4);
	
			var br = new BinaryReader(stream);
			bufferMap = new int[size];
			indexMap = new int[147456];
	
			for (int i = 0; i != size; i++)
			{
				var id = br.ReadInt32();
				bufferMap[i] = id;
				// indexMap is the inverse of bufferMap. A packed value beyond its fixed length
				// throws IndexOutOfRangeException here.
				indexMap[id] = i;
			}
		}
	}

	protected virtual void Start ()
	{
		LoadTextures();


		prevSupportStarTwinkle = VisualState.SupportStarTwinkle();
		UpdateStarTwinkle(prevSupportStarTwinkle);
	}

	private void UpdateStarTwinkle(bool supportStarTwinkle)
	{
		((Renderer)this.stars[0].meshRenderer).material.EnableKeyword(supportStarTwinkle ? "TWINKLE_ON" : "TWINKLE_OFF");
		((Renderer)this.stars[0].meshRenderer).material.DisableKeyword(!supportStarTwinkle ? "TWINKLE_ON" : "TWINKLE_OFF");
		
		((Renderer)this.stars[1].meshRenderer).material.EnableKeyword(supportStarTwinkle ? "TWINKLE_ON" : "TWINKLE_OFF");
		((Renderer)this.stars[1].meshRenderer).material.DisableKeyword(!supportStarTwinkle ? "TWINKLE_ON" : "TWINKLE_OFF");
	}

	public static float MinRadius
	{
		get
		{
			return 4.0f * Utils.PixelScale(1);
		}
	}

	public static float MaxRadius
	{
		get
		{
			return 20.0f * Utils.PixelScale(1);
		}
	}

	/**
 * Returns radius to render star at.
 */
	public float RadiusScale (int bufferIndex, float magnitude, float scale)
	{
		// Worked example with the default fields, bufferIndex 3, magnitude 0.5 and scale 0.5:
		// distanceScale is 1.25 × 1.25 = 1.5625, shaderScale is 2 × 6 = 12, levelMagnitude is 3,
		// and scaleValue is 32 + 3 - 12 = 23, so the result is about 35.94 times the pixel scale.
		// Mathf.Lerp clamps magnitude for levelMagnitude, but distanceScale uses it unclamped.
		scale = Mathf.Clamp01 (scale);

		float distanceScale = (1 + scale * scale) * (1 + magnitude * magnitude);

		// zero for first two shaders, then layerFactor per shader, capped at two layers -- 0, 0, 6, 12, 12
		float shaderScale = Mathf.Min ((bufferIndex < 2 ? 0 : bufferIndex - 1), 2) * layerFactor;

		float levelMagnitude = Mathf.Lerp(minMagnitude, maxMagnitude, magnitude);

		float scaleValue = Mathf.Max (0, scaleFactor * scale + levelMagnitude - shaderScale);

		return scaleValue * distanceScale * Utils.PixelScale(1);
	}

	/**
 * Returns limit of star visibility.
 */
	public static float Limit (int bufferIndex, float magnitude, float scale)
	{
		// bufferIndex is not used, so every buffer gets the same limit. With scale 0 and magnitude
		// 0 the factor is 1 and the limit is 10; the limit falls as either input grows.
		var scaleFactor = (1 + Mathf.Pow (Mathf.Abs (scale), 0.5f))
			* (1 + Mathf.Pow (magnitude, 0.6f));
		
		return 20 - scaleFactor * 10;
	}

	public virtual void SetStarParameters (float magnitude, float scale)
	{
		for (int i = 0; i != stars.Length; i++)
		{
			float scaleValue = RadiusScale (i, magnitude, scale);
			// Buffers after the first two fade in below MinRadius: a computed radius of half
			// MinRadius gives alpha 0.5, and the radius is then raised to MinRadius. Buffers 0 and
			// 1 keep the raw radius, and their alpha is not set here.
			if (i > 1) {
				float alpha = 1;
				if (scaleValue <= MinRadius) {
					alpha = Mathf.Max (0, scaleValue / MinRadius);
				}
				stars [i].Alpha = alpha;

				scaleValue = Mathf.Max (MinRadius, scaleValue);
			}
			stars [i].scale = scaleValue;
			stars [i].limit = Limit (i, magnitude, scale);
		}
	}

	public Star GetStar(int buffer, int offset)
	{
		// The packed value holds the buffer index above bit 14 and the offset in the low 14 bits.
		// For example, buffer 2 with offset 5 gives 2 × 16384 + 5 = 32773.
		int i = (buffer << 14) + offset;

		int index = indexMap[i];

		// The star is taken from the loaded objects first and fetched from the database when
		// absent.
		var star = Objects.Instance.StarById (index);
		if (star == null)
		{
			star = ObjectsDB.GetStarObject (index);
		}

		return star;
	}

	public float FirstShaderRadius (float radius)
	{
		// Keeps the radius between MinRadius and eight times MinRadius; a radius equal to
		// MinRadius returns MinRadius.
		if (radius > MinRadius)
		{
			return Mathf.Min (StarsScript.MinRadius * 8, radius);
		}
		return StarsScript.MinRadius;
	}

	public float StarVisualRadius (Star star)
	{
		int i = bufferMap [star.id];
		// The packed value's high bits give the buffer. Stars in the first two buffers scale the
		// buffer radius by half their magnitude index and clamp the result; the rest take the
		// buffer radius as is.
		byte b = (byte) (i >> 14);
		float scale = stars [(int) b].scale;
		if (b < 2)
		{
			return FirstShaderRadius ((float) star.MagnitudeIndex / 2 * scale);
		}
		return scale;
	}

	protected void BaseUpdate ()
	{
		// Only a selected object of star type drives the selection marker, which gets the radius
		// of the buffer that star is drawn in.
		var hasSelectedStar = SkyCoreBase.SelectedObject != null && SkyCoreBase.SelectedObject.type == SkyObjectType.Star;
		if (starSelectedScript != null)
		{
			if (hasSelectedStar) {
				Star star = (SkyCoreBase.SelectedObject as Star);
				starSelectedScript.CurrentStar = star;
				int i = bufferMap [star.id];
				starSelectedScript.scale = stars [(int) (byte) (i >> 14)].scale;
			} else {
				starSelectedScript.CurrentStar = null;
			}
		}
	}

	/**
	 * Moves stars.
	 */
	protected virtual void Update ()
	{
		SkyCoreBase.UpdateMatrix (ref mvp1, Vector3D.zero, Matrix4x4.identity, 0.5, 1d);
		// The stars' sizes and limits follow the magnitude setting and the viewer's zoom.
		SetStarParameters (Evrerel.StarWalk.States.magnitude, SkyCoreBase.Viewer.Scale);

		// The twinkle setting is polled every frame, and the keywords are rewritten only when it
		// changes.
		if (prevSupportStarTwinkle != VisualState.SupportStarTwinkle())
		{
			prevSupportStarTwinkle = VisualState.SupportStarTwinkle();
			UpdateStarTwinkle(prevSupportStarTwinkle);
		}

		if (VisualState.SupportStarTrails() && trails != null) {
			// Trails show only while nothing is tracked. The angle is JDstep times 360, scaled by
			// a factor that is 0 at a field of view of 30 or less, 0.5 at 45, and 1 at 60 or more.
			trails.TailAngle = SkyCoreBase.Viewer.TrackedObject == null ? ((float) TimeManager.Instance.JDstep * 360f *	Mathf.Clamp01 (SkyCoreBase.Viewer.UniversalFieldOfView / 30 - 1)) : 0;
		} else if (trails != null) {
			trails.TailAngle = 0;
		}

		BaseUpdate ();
	}

	protected virtual void SetAdditionalParams(StarMesh who)
	{
		who.meshRenderer.material.SetMatrix ("mvp1", mvp1);
	}
}
}
