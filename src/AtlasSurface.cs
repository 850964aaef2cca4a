/*
 * Draws text labels for a body's atlas features as one combined mesh. Init builds one label mesh
 * per feature of the current atlas. Each UpdateTransformation call then chooses, per feature,
 * either its label or a shared empty mesh, using view angles and on-screen scale, and merges the
 * chosen meshes into the mesh filter. Show and Hide fade a shader alpha through showAlpha, which
 * Update advances. Font texture rebuilds flag the label UVs for refresh before the next merge.
 */
using System;
using UnityEngine;
using Evrerel.StarWalk;
using Evrerel.Space.Planets;

public class AtlasSurface : BaseSurface
{
	/// <summary>
	/// One slot per feature, index-aligned with poiMeshes and fdata, so its length never changes
	/// after Init; it is refilled on every UpdateTransformation.
	/// </summary>
	private CombineInstance[] combineMeshes;
	private Mesh[] poiMeshes;
	/// <summary>
	/// Shared mesh placed in the slots of hidden features, so the combine array keeps its full
	/// length.
	/// </summary>
	private Mesh emptyMesh;
	private FeatureData[] fdata;
	private bool shouldUpdateUV = false;
	public Font font;
	public int fontSize;
	public string POIName = string.Empty;
	public float alpha = 0f;	
	/// <summary>
	/// Its output is copied into alpha on every Update and sent to the shader as _Alpha.
	/// </summary>
	private AnimatedFloat showAlpha = new AnimatedFloat();
	
	public float animationTime = 1f;

	/// <summary>
	/// font and fontSize must be set before this call, because every label mesh is built here from
	/// them.
	/// </summary>
	public override void Init(SolarObject solarObject)
	{
		base.Init(solarObject);
		var atlas = AtlasProvider.Instance.CurrentAtlas;
		int count = atlas.FeatureDataCount;
		poiMeshes = new Mesh[count];
		fdata = new FeatureData[count];
		emptyMesh = new Mesh();
		combineMeshes = new CombineInstance[count];
		for (int i = 0; i < count; i++) {
			ref FeatureData f = ref fdata[i];
			f = atlas.GetFeatureDataByIndex(i);
			poiMeshes[i] = POIMeshBuilder.Instance.MakeMesh(fdata[i], font, fontSize);
		}
	}

	void Awake()
	{
		this.meshFilter = this.GetComponent<MeshFilter>();
	}
	
	/// <summary>
	/// Forces a UV refresh on enable, because rebuilds of the font texture that happen while
	/// disabled arrive with no callback subscribed.
	/// </summary>
	void OnEnable() {
		font.textureRebuildCallback += MarkUVForRebuild;
		shouldUpdateUV = true;
	}

	void OnDisable() {
		font.textureRebuildCallback -= MarkUVForRebuild;
	}

	void MarkUVForRebuild() {
		shouldUpdateUV = true;
	}

	void UpdateUVS() {
		shouldUpdateUV = false;
		for (int i = 0; i < fdata.Length; i++) {
			POIMeshBuilder.Instance.UpdateTextMeshUV(ref poiMeshes[i], fdata[i].name, font, fontSize);
		}
	}

	/// <summary>
	/// Finishes at once when the object is already active and no fade is running. Otherwise it
	/// activates the object and starts a fade. Assigning OnFinish replaces any pending OnHideDone
	/// from an earlier Hide.
	/// </summary>
	protected override void Show()
	{
		if (gameObject.activeSelf && !showAlpha.Processing) {
			OnShowDone();
		} else {
			gameObject.SetActive(true);
			showAlpha.StartAnimation(1f, alpha, Curve.NonLinear, animationTime);
			showAlpha.OnFinish = OnShowDone;
		}
	}

	/// <summary>
	/// An inactive object with no fade running finishes at once. Otherwise the fade's end runs
	/// OnHideDone, which deactivates the object.
	/// </summary>
	protected override void Hide()
	{
		if (!gameObject.activeSelf && !showAlpha.Processing) {
			OnHideDone();
		} else {
			showAlpha.StartAnimation(0f, alpha, Curve.NonLinear, animationTime);
			showAlpha.OnFinish = OnHideDone;
		}
	}
	
	/// <summary>
	/// Does not call base.Update, so this per-frame tick only advances the fade. Labels are rebuilt
	/// only when UpdateTransformation(Matrix4x4) is called.
	/// </summary>
	protected override void Update()
	{
		alpha = showAlpha.Update(Time.deltaTime);
	}
	
	protected override void UpdateTransformation()
	{
		// While the object is inactive nothing is updated, and a pending UV refresh waits until it
		// is active again.
		if (!gameObject.activeInHierarchy) {
			return;
		}
		base.UpdateTransformation();
		if (shouldUpdateUV) {
			UpdateUVS();
		}
		
		const float angleEps = 0.5f;
		Vector3 axis = transform.position;
		// Example: PixelSize 1920 on a 1920x1080 screen gives 1920 / 3840 = 0.5.
		float pixScale = solarObject.PixelSize / (Mathf.Max(Screen.width, Screen.height) * 2.0f);
		Transform cam = SkyCore.skyViewer.ObserverCamera.transform;
		meshRenderer.material.SetFloat("PSS", pixScale);
		meshRenderer.material.SetFloat("_Alpha", alpha);
		meshRenderer.material.SetColor("_Color", mainColor);
		for (int i = 0; i < fdata.Length; i++) {
			var f = fdata[i];
			// Scene features named "Scene" never get a label; their slot holds the empty mesh.
			if (f.kind == FeatureKind.Scene && f.name.StartsWith("Scene")) {
				combineMeshes[i].mesh = emptyMesh;
				continue;
			}
			var loc = transform.TransformPoint(f.loc);
			var markDir = (loc - axis).normalized;
			var cameraDir = (loc - cam.position).normalized;
			// Cosine between the camera's forward axis and the ray from the camera to the label.
			var orientationAngle = Vector3.Dot(cam.forward, cameraDir);
			// Cosine between the direction from the body center to the camera and the label's
			// outward direction, so labels on the far side fail this test.
			var vcos = Vector3.Dot(-(axis - cam.position).normalized, markDir);
			// Both cosines must be at least 0.5, which means within 60 degrees.
			bool visible = orientationAngle >= angleEps && vcos >= angleEps;
			// Below a pixScale of 2 the angle test is ignored, but the size test below can still
			// hide the label.
			if (pixScale < 2) {
				visible = true;
			}
			var poiScale = f.drawSize * pixScale;
			const float poiFadeNearer = 0.1f;
			const float poiFadeFarther = 1.7f;
			// Example: drawSize 4 at pixScale 0.5 gives 2.0, which is above 1.7, so the label is
			// hidden.
			if (poiScale < poiFadeNearer || poiScale > poiFadeFarther) {
				visible = false;
			}
			if(visible)
			{
				combineMeshes[i].transform = UnityEngine.Matrix4x4.identity;
				combineMeshes[i].mesh = poiMeshes[i];
			} else {
				combineMeshes[i].mesh = emptyMesh;
			}
		}
		// Rebuilds the filter's mesh from every slot, including the empty ones.
		meshFilter.mesh.CombineMeshes(combineMeshes);
	}

	/// <summary>
	/// Always reports ready, and assignments are ignored.
	/// </summary>
	public override bool IsReady {
		get {
			return true;
		}
		protected set { }
	}
}
