/*
 * Base for mesh sprites. It picks the material and texture variant that matches the screen's pixel
 * scale by loading resources named with an @scale suffix. It then hands mesh building to the
 * subclass's UpdateMesh and paints every vertex with the final color. When relativeScale is
 * InverseScale, setting a texture or material only records it and raises a dirty flag. OnLayout
 * later applies the material first, then the texture, and rebuilds the mesh only when the world
 * size or the UV base size has changed; otherwise it refreshes colors only when the final color
 * differs.
 */
using UnityEngine;
using System.Globalization;

namespace Evrerel.Interface {

	public abstract class SpriteBase : Colored {
		public delegate Color GetFinalColor();
		
		public float uv_left;
		public float uv_top;
		public float uv_width;
		public float uv_height;

		public Vector2 uv_size = Vector2.zero;

		/// <summary>
		/// Scale of the resource variant actually loaded; it multiplies uv_size in ScaledUVSize.
		/// </summary>
		protected float uvScale = 1f;

		public Material material;

		public Texture optionalTexture;
		public string textureName;
		public string textureFolder;

		protected MeshFilter meshFilter;
		protected MeshRenderer meshRenderer;

		protected Vector2 prevWorldSize = Vector2.zero;
		protected Vector2 prevBaseSize = Vector2.zero;

		/// <summary>
		/// While this is true, the material goes to sharedMaterial. Texture setters clear it
		/// because they write through MeshRenderer.material, which Unity gives each renderer as its
		/// own copy.
		/// </summary>
		protected bool sharedMaterialAvailable = true;
		
		private bool textureDirty;
		private bool materialDirty;

		public GetFinalColor GetSpriteFinalColorDelegate;
		
		public override void Awake() {
			base.Awake();

			if (material != null) {
				SetMaterial(material);
			}
			// Empty strings become null so the null checks in OnLayout and OptionalTexture treat
			// them as unset.
			if (textureFolder == string.Empty) {
				textureFolder = null;
			}
			if (textureName == string.Empty) {
				textureName = null;
			}

			if (optionalTexture != null)
				SetTexture(optionalTexture);
		}

		protected void CheckMesh() {

			if (meshFilter == null) {
				meshFilter = gameObject.GetComponent<MeshFilter>();
				if (meshFilter == null) {
					meshFilter = gameObject.AddComponent<MeshFilter>();
				}
			}

			if (meshFilter.mesh == null) {
				meshFilter.mesh = new Mesh();
			}

			if (meshRenderer == null) {
				meshRenderer = gameObject.GetComponent<MeshRenderer>();
				if (meshRenderer == null) {
					meshRenderer = gameObject.AddComponent<MeshRenderer>();
				}
			}
		}

		public void UpdateColors() {

			var final = GetSpriteFinalColorDelegate == null ? ColorWithFinalAlpha : GetSpriteFinalColorDelegate();
			// Stored even when there is no mesh, so OnLayout can compare it against the current
			// color.
			finalColor = final;

			if (meshFilter == null || meshFilter.mesh == null) {
				return;
			}
			var mesh = meshFilter.mesh;
			var colors = new Color[mesh.vertexCount];
			for (int i = 0; i != colors.Length; i++) {
				colors[i] = finalColor;
			}
			mesh.colors = colors;
		}

		public bool SetTexture(string folder, string name) {

			sharedMaterialAvailable = false;

			CheckMesh();

			// With InverseScale the texture is only queued for OnLayout, and false means it is not
			// yet applied.
			if (relativeScale == RelativeScaleType.InverseScale) {
				SetTextureAsync(folder, name);
				return false;
			}
			
			return SetTextureSync(folder, name);
		}
		
		bool SetTextureSync(string folder, string name) {
			
			sharedMaterialAvailable = false;

			CheckMesh();

			if (meshRenderer.material == null) {
				meshRenderer.material = material;
			}

			if (meshRenderer.material != null) {
				// The name is looked up as folder/name@scale, and uvScale is set to the scale of
				// the variant found.
				var tmpTexture = (Texture) AppropriateResource(name, folder, PixelScale, ref uvScale);
				optionalTexture = tmpTexture;

				if (tmpTexture != null) {
					
					meshRenderer.material.mainTexture = tmpTexture;
					UpdateMesh();
					UpdateColors();
					return true;
				}
			}
			return false;
		}

		public bool SetTexture(Texture texture, bool? sync = null) {

			sharedMaterialAvailable = false;

			optionalTexture = texture;

			CheckMesh();

			// An explicit sync value overrides the relativeScale choice.
			if (sync.HasValue) {
				if (sync.Value) {
					SetTextureSync(texture);
					return true;
				}
				else {
					SetTextureAsync(texture);
					return false;
				}
			}

			if (relativeScale == RelativeScaleType.InverseScale) {
				SetTextureAsync(texture);
				return false;
			}
			
			return SetTextureSync(texture);
		}
		
		bool SetTextureSync(Texture texture) {

			sharedMaterialAvailable = false;

			CheckMesh();

			if (meshRenderer.material == null) {
				meshRenderer.material = AppropriateInterfaceMaterial(material, PixelScale, ref uvScale);
			}

			if (meshRenderer.material != null && texture != null) {
				var tmpTexture = AppropriateInterfaceTexture(texture, PixelScale, ref uvScale);
				if (tmpTexture != null) {
					meshRenderer.material.mainTexture = tmpTexture;
					UpdateMesh();
					UpdateColors();
					return true;
				}
			}
			return false;
		}

		public bool SetMaterial(Material material) {
			
			this.material = material;
			
			if (relativeScale == RelativeScaleType.InverseScale) {

				SetMaterialAsync(material);
				return false;
			} else {
				
				return SetMaterialSync(material);
			}
		}
		
		bool SetMaterialSync(Material material) {
			
			CheckMesh();
			
			var tmpMaterial = AppropriateInterfaceMaterial(material, PixelScale, ref uvScale);
			if (tmpMaterial != null) {	
				
				// Assigning the new material drops the current texture from the renderer, so a
				// held texture is marked for OnLayout to apply again.
				if (optionalTexture == null) {
					textureDirty = false;
				} else {
					textureDirty = true;
				}
				
				if (sharedMaterialAvailable) {
					meshRenderer.sharedMaterial = tmpMaterial;
				} else {
					meshRenderer.material = tmpMaterial;
				}
				UpdateMesh();
				UpdateColors();
				
				return true;
			}
			
			return false;
		}
		
		void SetTextureAsync(string folder, string name) {
			
			textureDirty = true;
			textureName = name;
			textureFolder = folder;
			// Cleared so OnLayout reloads the texture from the new name.
			optionalTexture = null;
		}
		
		void SetTextureAsync(Texture texture) {
			
			textureDirty = true;
			optionalTexture = texture;
		}
		
		void SetMaterialAsync(Material material) {
			
			materialDirty = true;
			textureDirty = true;
			this.material = material;
		}

		private static Object AppropriateResource(Object origin, string folder, float currentPixelScale, ref float scale) {
			
			// Names shorter than two characters, and pixel scales of 1 or less, keep the original
			// and leave scale untouched.
			if (origin == null || origin.name == null || origin.name.Length < 2) {
				return origin;
			}
			
			var currentScale = currentPixelScale;
			if (currentScale <= 1) {
				return origin;
			}

			var prefix = origin.name.Substring(0, origin.name.Length - 2);
			var postfix = origin.name.Substring(origin.name.Length - 2, 2);
			// Only names ending in @1 are swapped. With "button@1" at pixel scale 2, the string
			// overload looks for folder/button@2 and its fallbacks, and if none loads, the
			// original is returned.
			if (postfix == "@1") {
				var resource = AppropriateResource(prefix, folder, currentPixelScale, ref scale);
				if (resource)
				{
					return resource;
				}
			}

			return origin;
		}

		public static Object AppropriateResource(string prefix, string folder, float currentPixelScale, ref float scale) {
			
			if (prefix == null) {
				return null;
			}

			float currentScale = currentPixelScale;
			// Invariant culture keeps 1.5 written as 1.5 in the path whatever the device locale.
			var path = folder + "/" + prefix + "@" + currentScale.ToString(CultureInfo.InvariantCulture);
			var resource = Resources.Load(path);
			if (resource != null) {
				scale = currentScale;
				return resource;
			}
			
			scale = 1;
			// Fallback scan in half steps from 1 up to just below twice the target, keeping the
			// last variant found and stopping at the first one at or above the target. For
			// example, at scale 3 with only @1, @2 and @4, it records 1, then 2, then 4 and stops
			// with scale 4. If nothing is found, it returns null with scale 1.
			for (float current = 1; current < currentScale * 2; current += 0.5f) {
				path = folder + "/" + prefix + "@" + current.ToString(CultureInfo.InvariantCulture);
				var loaded = Resources.Load(path);
				if (loaded != null) {
					scale = current;
					resource = loaded;
					if (current >= currentScale) {
						break;
					}
				}
			}
			return resource;
		}

		public static Material AppropriateInterfaceMaterial(Material origin, float currentPixelScale, ref float scale) {
			return (Material)AppropriateResource(origin, "Materials/Interface", currentPixelScale, ref scale);
		}
		public static Texture AppropriateInterfaceTexture(Texture origin, float currentPixelScale, ref float scale) {
			return (Texture)AppropriateResource(origin, "Textures/Interface", currentPixelScale, ref scale);
		}

		Material ActualMaterial() {
			
			if (meshRenderer == null) {
				return null;
			}

			return sharedMaterialAvailable ? meshRenderer.sharedMaterial : meshRenderer.material;
		}
		
		public virtual Vector2 ScaledUVSize() {

			// A zero uv_size means the texture's pixel size, not multiplied by uvScale.
			if (uv_size == Vector2.zero) {

				var tmpMaterial = ActualMaterial();
				if (tmpMaterial != null && tmpMaterial.mainTexture != null) {

					return new Vector2(tmpMaterial.mainTexture.width, tmpMaterial.mainTexture.height);
				}
			}

			return uv_size * uvScale;
		}
		
		public override void OnLayout() {

			// A texture known only by name is resolved first so the texture step below has
			// something to apply.
			if (optionalTexture == null && textureName != null && textureFolder != null)
			{
				textureDirty = true;
				optionalTexture = (Texture) AppropriateResource(textureName, textureFolder, PixelScale, ref uvScale);
			}
			
			// Material goes before texture, since applying a material marks the texture dirty
			// again. Each flag clears only on success, so a failed step is retried on the next
			// layout.
			if (materialDirty) {
				if (SetMaterialSync(material)) {
					materialDirty = false;
				}
			}

			if (textureDirty) {
				if (SetTextureSync(optionalTexture)) {
					textureDirty = false;
				}
			}

			var uvSize = ScaledUVSize();

			if (prevWorldSize != size || prevBaseSize != uvSize) {

				prevWorldSize = size;
				prevBaseSize = uvSize;

				UpdateMesh();
				UpdateColors();
			}
			else {
				
				// With sizes unchanged, colors are rewritten only if the final color has changed.
				var actualFinalColor = GetSpriteFinalColorDelegate == null ? ColorWithFinalAlpha : GetSpriteFinalColorDelegate();
				if (finalColor != actualFinalColor) {

					UpdateColors();
				}
			}
		}

		Color ColorWithFinalAlpha {
			get {
				return new Color(color.r,color.g,color.b,color.a * FinalAlpha);
			}
		}
		
		protected Texture OptionalTexture {
			get {
				
				if (optionalTexture != null) {
					return optionalTexture;
				}
				
				// A throwaway scale keeps this lookup from changing uvScale.
				var scale = 0f;
				if (textureName != null && textureFolder != null) {
					return (Texture)AppropriateResource(textureName, textureFolder, PixelScale, ref scale);
				}

				return null;
			}
		}
		
		/// <summary>
		/// Subclasses build the mesh here; it runs after each applied texture or material and
		/// whenever the sizes change in OnLayout.
		/// </summary>
		public abstract void UpdateMesh();
		
	}
}
