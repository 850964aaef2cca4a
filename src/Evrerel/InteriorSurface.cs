using UnityEngine;
using System;
using System.IO;
using Evrerel.MathLib;
using Evrerel.Sky;
#if UNITY_EDITOR
using Evrerel.Sky.Editor;
using UnityEditor;
#endif

namespace Evrerel
{
	namespace Sky {
		public class InteriorSurface: BaseSurface {
			public BaseSurface	 owner;
			public GameObject o1;
			public GameObject o2;
			private Renderer o1Renderer;
			private Renderer o2Renderer;
			public float angle = 100f;
			public float animationTime = 2f;

			protected LodResource<Mesh> mesh1;
			protected LodResource<Mesh> mesh2;
			protected LodResource<Texture> tex1;
			protected LodResource<Texture> tex2;

			AnimatedQuaternion rotAnim = new AnimatedQuaternion();
			AnimatedVector3 posAnim = new AnimatedVector3();
			bool shown;

			int countLoaded = -1;
			int loadGeneration = 0;

			private bool hasEffect;

			public InteriorSurface() {}

			void InitSurfaces() {
				o1Renderer = o1.GetComponent<Renderer>();
				o1Renderer.material = owner.meshRenderer.sharedMaterial;

				o2Renderer = o2.GetComponent<Renderer>();
				o2Renderer.material = owner.meshRenderer.sharedMaterial;
				o2Renderer.material.SetFloat("_OffsetFactor", 1);

				hasEffect = owner.GetComponent<EffectSun>() != null;
				if (hasEffect) {
					o2Renderer.material.shader = Shader.Find("SunSurface2");
				}

				o1.GetComponent<EffectSun>().enabled = hasEffect;
				o1Renderer.material.SetTexture("shadowTexture", null);
				o2Renderer.material.SetTexture("shadowTexture", null);
			}

			public override void Init(SolarObject solarObject) {
				base.Init(solarObject);
				if (owner == null) {
					BaseBody parent = transform.parent.GetComponent<BaseBody>();
					if (parent != null) {
						owner = parent.GetSurface(parent.mainSurfaceNames [0]);
						InitSurfaces();
					}
				}
				mainColor = owner.mainColor;
			}

			public Vector2 LocalPointToScreenCentered(Vector3 w) {
				Vector3D rel_pos = MathEx.TransformPoint(w, solarObject.position, transform.rotation, transform.lossyScale);

				return (Vector2)MathEx.WorldToScreenCenteredPoint (rel_pos - SkyCoreBase.Viewer.Position, SkyCoreBase.Viewer.Rotation, SkyCoreBase.Viewer.Tan);
			}

			public Vector3D TransformPoint(Vector3 w) {
				return MathEx.TransformPoint(w, solarObject.position, transform.rotation, transform.lossyScale);
			}

			public Vector3D InverseTransformPoint(Vector3 w) {
				return MathEx.InverseTransformPoint(w, solarObject.position, transform.rotation, transform.lossyScale);
			}

			protected override void Show() {
				if (gameObject.activeSelf && !rotAnim.Processing) {
					OnShowDone();
				} else {
					gameObject.SetActive(true);
					shown = true;
					InitSurfaces();

					rotAnim.StartAnimation(Quaternion.Euler(0, angle, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
					Vector3 dir = (Vector3)(-solarObject.realPosition).normalized;
					Vector3 viewerDir = (Vector3)(SkyCoreBase.Viewer.Position - solarObject.position).normalized;
					if (posAnim.Processing) {
						posAnim.StartAnimation(viewerDir, posAnim.Update(Time.deltaTime), Curve.NonLinear, animationTime / 2);
					} else {
						posAnim.StartAnimation(viewerDir, dir, Curve.NonLinear, animationTime / 2);
					}

					rotAnim.OnFinish = delegate {OnShowDone();};
					UpdateTransformation();
				}
			}

			protected override void Hide() {
				if (!gameObject.activeSelf && !rotAnim.Processing) {
					OnHideDone();
				} else {
					shown = false;
					rotAnim.StartAnimation(Quaternion.Euler(0, 0, 0), o2.transform.localRotation, Curve.NonLinear, animationTime);
					Vector3 dir = (Vector3)(-solarObject.realPosition).normalized;
					posAnim.StartAnimation(dir, posAnim.Update(Time.deltaTime), Curve.NonLinear, animationTime / 2);
					rotAnim.OnFinish = OnHideDone;
				}
			}

			protected override void UpdateMaterial() {
				float relSize = (SkyCoreBase.SelectedObject == solarObject) ? (float)solarObject.MinAllowablePixelSize : (float)SkyCoreBase.Viewer.PixelSize (solarObject);
				Color col = mainColor;
				col.a *= opacity;
				if (InfoState.skyObject != solarObject) {
					col.a *= infoFade;
				}
				if (shown) {
					posAnim.target = ((Vector3)(SkyCoreBase.Viewer.Position - solarObject.position)).normalized;
				}
				Vector3 pos = posAnim.Update(Time.deltaTime);
				 
				foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>()) {
					Vector3 dir = mr.gameObject.transform.InverseTransformDirection(pos);
					foreach (Material m in mr.sharedMaterials) {
						m.SetFloat("_Scale", relSize / Screen.height);
						m.SetColor("_Color", col);
						m.SetVector("_LightDir", dir);
					}
				}
			}

			protected override void Update() {
				base.Update();
				o2.transform.localRotation = rotAnim.Update(Time.deltaTime);
				UpdateMaterial();
			}

			public override bool IsReady {
				get { return countLoaded == 3; }
			}

			public override void LoadResources() {
				if (countLoaded < 0) {
					countLoaded = 0;
					int generation = ++loadGeneration;
					string resourceDir = PathManager.InteriorSurfacePathPrefix ();
					var resourceSource = PathManager.UseStreamingAssets() ? ResourceSourceType.Streaming : ResourceSourceType.AssetBundle;
					Action<LodResource<Mesh>> onLoad = (meshRes) => {
							if (countLoaded < 0 || generation != loadGeneration || meshRes == null) {
								return;
							}
							mesh1 = meshRes;
							o1.GetComponent<MeshFilter>().mesh = meshRes.Asset;
							countLoaded++;
						};
					var res1 = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(resourceDir, Path.Combine("Interiors", solarObject.name + 0)), null, onLoad, resourceSource);
					if (res1.IsCompleted) {
						onLoad(res1.LoadedResource);
					}
					onLoad = (meshRes) => {
							if (countLoaded < 0 || generation != loadGeneration || meshRes == null) {
								return;
							}
							mesh2 = meshRes;
							o2.GetComponent<MeshFilter>().mesh = meshRes.Asset;
							countLoaded++;
						};
					var res2 = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(resourceDir, Path.Combine("Interiors", solarObject.name + 1)), null, onLoad, resourceSource);
					if (res2.IsCompleted) {
						onLoad(res2.LoadedResource);
					}

					Action<LodResource<Texture>> onTextureLoad = (textureRes) => {
							if (countLoaded < 0 || generation != loadGeneration || textureRes == null) {
								return;
							}
							tex1 = textureRes;
							o1Renderer.materials[1].mainTexture = textureRes.Asset;
							o2Renderer.materials[1].mainTexture = textureRes.Asset;
							if (o1Renderer.materials.Length > 2) {
								o1Renderer.materials[2].mainTexture = textureRes.Asset;
							}
							countLoaded++;
						};
					var resTexture = LodResourceLoader.MainLoader.LoadTextureAsync(Path.Combine(resourceDir, Path.Combine("Interiors/Textures" ,solarObject.name)), null, onTextureLoad, resourceSource);
					if (resTexture.IsCompleted) {
						onTextureLoad(resTexture.LoadedResource);
					}
				}
			}

			public override void UnloadResources() {
				countLoaded = -1;
				mesh1 = null;
				mesh2 = null;
				tex1 = null;
				tex2 = null;
			}

			public override void UpdateTransformation(Matrix4x4 mvp) {
				UpdateTransformation();
			}

			protected override void UpdateTransformation () {
				float dtx = o2.transform.localRotation.eulerAngles.y / -360.0f;
				o2Renderer.materials [0].mainTextureOffset = new Vector2(dtx, 0f);
				if (hasEffect) {
					float p = 0.3f;
					double t = Time.timeSinceLevelLoad / 20.0;
					float d = (float)Math.IEEERemainder(p * t, 1.0);
					o2Renderer.materials [0].SetTextureOffset ("_DetailLTex", new Vector2 (dtx + d, 0f));
					o2Renderer.materials [0].SetTextureOffset ("_DetailRTex", new Vector2 (dtx - d, 0f));

					o1Renderer.materials [0].SetTextureOffset ("_DetailLTex", new Vector2 (d, 0f));
					o1Renderer.materials [0].SetTextureOffset ("_DetailRTex", new Vector2 (-d, 0f));
				}

				{
					float p = 0.07f;
					double t = Time.timeSinceLevelLoad / 20.0;
					float d = (float)Math.IEEERemainder(p * t, 1.0);
					o2Renderer.materials [0].SetTextureOffset ("_CloudsTex", new Vector2 (dtx + d, 0f));

					o1Renderer.materials [0].SetTextureOffset ("_CloudsTex", new Vector2 (d, 0f));
				}
				foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>()) {
					BaseBody.CalculateMatrix(ref mvp1, solarObject, mr.gameObject.transform, Vector3D.zero);
					foreach (Material m in mr.materials) {
						m.SetMatrix("mvp1", mvp1);
					}
				}
			}
		}
	}
}
