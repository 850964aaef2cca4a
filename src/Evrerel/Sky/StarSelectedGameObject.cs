/*
 * Draws the selection marker for one star as a single quad whose four vertices all sit at the
 * star's world position. The corners differ only in uv2, so the quad's size comes from how the
 * material uses uv2 and _Scale. Setting CurrentStar rebuilds the mesh and restarts the selection
 * clock, which Update passes to the material with the colour, scale and matrix each frame. Faint
 * stars use the Second texture; bright stars use a region of the Main atlas picked by colour type.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class StarSelectedGameObject : MonoBehaviour
	{
		public Material material;
		private MeshRenderer meshRenderer;
		private MeshFilter meshFilter;
		private Star currentStar;
		private Texture2D secondStarTexture;
		private Texture2D firstStarTexture;
		protected float selectionTime;
		public float scale = 1;

		public Star CurrentStar
		{
			get
			{
				return currentStar;
			}
			set
			{
				if(currentStar == value)
					return;
				// Another Star object with the same id counts as the same star, so the mesh and
				// animation are not restarted.
				if(currentStar != null && value != null && currentStar.id == value.id)
					return;
				currentStar = value;
				UpdateMesh();
				selectionTime = Time.realtimeSinceStartup;
			}
		}

		private void Awake()
		{
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if(meshRenderer == null)
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshFilter = gameObject.GetComponent<MeshFilter>();
			if(meshFilter == null)
				meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.mesh = new Mesh();
			meshFilter.mesh.MarkDynamic();
		}

		private static Vector2[] uvTemplate = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1)};
		/// <summary>
		/// The Vector3 literals convert to Vector2, dropping z; they give each corner's direction
		/// from the centre.
		/// </summary>
		private static Vector2[] normalsTemplate = { new Vector3(-1, -1), new Vector3(-1, 1), new Vector3(1, -1), new Vector3(1, 1)};
		private static int[] triangles = { 0, 1, 2, 2, 1, 3 };


		private void Start()
		{
			// Mesh vertices are world positions, so the object sits at the origin to leave them
			// unshifted.
			transform.position = Vector3.zero;
		}

		protected virtual void Update()
		{
			if(currentStar == null)
				return;
			meshRenderer.material.SetFloat("_Alpha", 1);
			meshRenderer.material.SetFloat("_Scale", scale * 1.2f);
			meshRenderer.material.SetColor("_Color", VisualState.GetColorByKey("object", null) * InfoState.infoFade);
			meshRenderer.material.SetFloat("_AnimationTime", Time.realtimeSinceStartup - selectionTime);
			meshRenderer.material.SetFloat("_MaxRadius", StarsScript.MaxRadius);
			meshRenderer.material.SetMatrix("mvp1", StarsScript.mvp1);
		}

		protected virtual Vector3 GetStarPositionForMesh(Star currentStar)
		{
			return (Vector3)SkyUtils.RaDecToWorld(currentStar.ra, currentStar.dec);
		}

		private void UpdateMesh()
		{
			if(currentStar == null)
			{
				meshRenderer.enabled = false;
				return;
			}
			meshRenderer.enabled = true;				
			// Magnitude 0 gives 50, clamped to 32, while magnitude 7 gives about 1.99, raised to
			// 2.
			float quadRadius = Mathf.Clamp(Mathf.Pow(10, -currentStar.magnitude / 5) * 50, 2, 32);
			// The 3.35 cut falls near magnitude 5.9; fainter stars take this branch with unit-size
			// corners.
			var isSubStar = quadRadius < 3.35;
			if(isSubStar)
			{
				meshRenderer.material = material;
				if(secondStarTexture == null)
					secondStarTexture = TextureLoader.LoadMipMapedTexture("Textures/Stars/Second/");

				meshRenderer.material.mainTexture = secondStarTexture;
				meshFilter.mesh.Clear();
				var pos = GetStarPositionForMesh(currentStar);
				var positions = new[] {pos, pos, pos, pos};
				meshFilter.mesh.vertices = positions;
				meshFilter.mesh.uv = uvTemplate;
				meshFilter.mesh.uv2 = normalsTemplate;
				meshFilter.mesh.triangles = triangles;
			}
			else
			{
				meshRenderer.material = material;
				if(firstStarTexture == null)
					firstStarTexture = TextureLoader.LoadMipMapedTexture("Textures/Stars/Main/");
				meshRenderer.material.mainTexture = firstStarTexture;
				meshFilter.mesh.Clear();
				var pos = GetStarPositionForMesh(currentStar);
				var positions = new[]{ pos, pos, pos, pos };
				meshFilter.mesh.vertices = positions;
				//	Get the type of star
				//	We have colors in file main.png
				//	colors: O B A F G K M S
				//	id: 0 1 2 3 4 5 6 7
				var type = SkyUtils.ColorIndexFromBV(currentStar.bv) / 16;

				// Halving turns the clamped size into the corner distance, so a magnitude 0 star
				// gets corners at plus or minus 16.
				quadRadius /= 2;
				var uvs = new Vector2[4];
				var quadsData = new Vector2[4];
				for(int i = 0; i < 4; i++)
				{
					//	it is texture quad that we need in main.png
					//	actually it has small margins, but we will use entire area
					var coords = new Vector2(0.5f * (uvTemplate[i].x + type / 4), 0.25f * (uvTemplate[i].y + 3 - type % 4));
					uvs[i] = coords;
					quadsData[i] = normalsTemplate[i] * quadRadius;
				}
				meshFilter.mesh.uv = uvs;
				meshFilter.mesh.uv2 = quadsData;
				meshFilter.mesh.triangles = triangles;
			}
		}
	}
}
