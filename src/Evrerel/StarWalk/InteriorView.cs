/*
 * Draws labelled callouts for the internal layers of a body's interior surface. SetProvider
 * subscribes to surface and info-mode changes. When the "Interior" surface appears in MenuInterior
 * mode, it rebuilds one Layer per interior object, each with a marker sprite, a leader line and a
 * clickable label. Each LateUpdate stacks the labels and places the first marker at its single
 * point. Every other marker goes where a ray from its label crosses that layer's projected
 * outline. All labels then fade in or out together, depending on camera alignment and the body's
 * apparent size.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.StarWalk;
using Evrerel;

namespace Evrerel.StarWalk
{
	public class InteriorView : Evrerel.Interface.Control
	{
		public InfoView ownerView;
		public Control safeZoneControl;

		InfoProvider infoProvider;

		InteriorSurface interiorSurface;

		/// <summary>
		/// Returns 2*count+1 points on radius r starting at (0,r,0). The first half sweeps 180
		/// degrees to the bottom around an axis turned by +angle about Y. The second half sweeps
		/// back to the top around an axis turned by -angle. With count 20 this gives 41 points.
		/// </summary>
		Vector3[] GeneratePoints(float r, float angle, int count)
		{
			Vector3 temp = new Vector3(0, r, 0);

			Vector3 p = Quaternion.AngleAxis(angle, temp) * new Vector3(-r, 0, 0);

			List<Vector3> res = new List<Vector3>();
			for (int i = 0; i <= count; i++)
			{
				res.Add(Quaternion.AngleAxis(180.0f / count * i, p) * temp);
			}

			p = Quaternion.AngleAxis(-angle, temp) * new Vector3(-r, 0, 0);
			for (int i = 1; i <= count; i++)
			{
				res.Add(Quaternion.AngleAxis(180.0f - 180.0f / count * i, p) * temp);
			}

			return res.ToArray();
		}

		/// <summary>
		/// One callout owned by the view: a sprite marker, a line from the marker to the label, and
		/// the label text with its button.
		/// </summary>
		class Layer
		{
			public Vector3[] points;
			public Vector2 point;

			public Sprite sprite;
			public InteriorLine line;
			public SpriteText text;
			public Button button;

			public float textWidth;

			public Layer(InteriorView ownerView, string name, Vector3[] points)
			{
				this.points = points;

				sprite = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/InteriorSprite")).GetComponent<Sprite>();
				sprite.transform.parent = ownerView.transform;
				UIUtils.ColorizeRecursively(sprite.transform, Styles.Instance.ColorByKey);

				line = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/InteriorLine")).GetComponent<InteriorLine>();
				line.transform.parent = ownerView.transform;

				text = GameObject.Instantiate((GameObject)Resources.Load("Prefabs/InteriorText")).GetComponent<SpriteText>();
				button = text.GetComponentInChildren<Button>();
				// Clicking any label forwards "MenuInterior" to the owning InfoView.
				button.OnButtonClick = delegate(Button who) { ownerView.ownerView.OnButtonClick("MenuInterior"); };
				text.characterSizeTag = "objectPlanetTextSize";
				UIUtils.ChangeStyleRecursively(text.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				text.Text = name;
				text.alpha = 1;
				// Labels go under the safe zone control when one is set, otherwise under the view
				// itself.
				text.transform.parent = (ownerView.safeZoneControl ?? ownerView).transform;

				textWidth = text.GetTextWidth(name);

				Styles.Instance.OnModeChanged += ModeChanged;
				ModeChanged();

				// Starts with target 0, so a label fades in only once LateUpdate asks for it.
				visibilityAnimation.target = 0;
				UpdateVisibility();
			}

			void ModeChanged()
			{
				if (line != null) line.meshRenderer.material.color = Styles.Instance.ColorByKey("objectInteriorLine");
			}

			public void Destroy()
			{
				GameObject.Destroy(sprite.gameObject);
				GameObject.Destroy(line.gameObject);
				GameObject.Destroy(text.gameObject);
			}

			public void SetVisibility(bool show)
			{
				const float _show = 1;
				const float _hide = 0;

				float show1 = show ? _show : _hide;

				// Returning on an unchanged target keeps a running fade from restarting every
				// frame.
				if (visibilityAnimation.target == show1) return;

				visibilityAnimation.StartAnimation(show1, visibilityAnimation.Current, Curve.NonLinear, 0.3f);
			}

			public void UpdateVisibility()
			{
				// One alpha is shared by sprite, text and line, so all three fade together.
				float alfa = visibilityAnimation.Update(Time.deltaTime);

				sprite.alpha = alfa;

				Color c = text.color;
				c.a = alfa;
				text.color = c;

				c = line.meshRenderer.material.color;
				c.a = alfa;
				line.meshRenderer.material.color = c;
			}

			private AnimatedFloat visibilityAnimation = new AnimatedFloat();

			public void UpdateCenterPoint(InteriorSurface o, Vector3 dir, Vector3 B)
			{
				// The centre layer has a single point, so the marker simply sits on that point's
				// screen projection.
				point = o.LocalPointToScreenCentered(points[0]);
				sprite.BorderMin = point / sprite.PixelScale;
				sprite.BorderMax = -point / sprite.PixelScale;
				sprite.Layout(sprite.parent);

				line.DrawLine(sprite.transform.position, B);
			}

			/// <summary>
			/// Tests each consecutive outline segment against the ray from B to B2 and keeps the
			/// crossing nearest B. With 41 points that is 40 segments. If none cross, point keeps
			/// its last value and false is returned.
			/// </summary>
			public bool UpdatePoint(InteriorSurface o, Vector3 dir, Vector2 B, Vector2 B2)
			{
				float minDist = float.MaxValue;
				bool found = false;
				for (int i = 1; i < points.Length; i++)
				{
					Vector2 A = o.LocalPointToScreenCentered(points[i - 1]);
					Vector2 A1 = o.LocalPointToScreenCentered(points[i]);
					Vector2 R = B;
					Vector2 R2 = B2;
					Vector2 P = Vector2.zero;
					if (!Mathfx.LineIntersection(A, A1, R, R2, ref P)) continue;

					found = true;
					float d = (P - B).magnitude;
					if (d < minDist)
					{
						minDist = d;
						point = P;
					}
				}
				sprite.BorderMin = point / sprite.PixelScale;
				sprite.BorderMax = -point / sprite.PixelScale;
				sprite.Layout(sprite.parent);

				line.DrawLine(sprite.transform.position, B);


				return found;
			}
		}

		List<Layer> layers = new List<Layer>();

		/// <summary>
		/// Clearing interiorSurface also stops LateUpdate from touching layers.
		/// </summary>
		void DestroyInterface()
		{
			interiorSurface = null;
			foreach (var l in layers) l.Destroy();
			layers.Clear();
		}

		float maxTextWidth = 0;
		void CreateInterface()
		{
			// The first object is treated as the core: it gets a single point at z = -radius,
			// while later ones get 41-point outlines.
			var objs = ObjectsDB.GetInteriorObjectsBySolarObject(interiorSurface.solarObject);
			int k = 0;
			maxTextWidth = 0;
			foreach (var o in objs)
			{
				string key = string.Format("interior_{0}_0{1}", interiorSurface.solarObject.name, o.layer);
				// The key is localized in the "info" table, and the result is localized again in
				// the same table.
				string name1 = Localization.Localize(Localization.Localize(key, "info"), "info");

				Layer l;
				if (k == 0)
				{
					l = new Layer(this, name1, new Vector3[] { new Vector3(0, 0, -o.radius) });
				}
				else
				{
					l = new Layer(this, name1, GeneratePoints(o.radius, o.angle, 20));
				}
				if (l.textWidth > maxTextWidth) maxTextWidth = l.textWidth;

				layers.Add(l);
				k++;
			}

		}

		public void SetProvider(InfoProvider provider)
		{
			infoProvider = provider;

			BaseBody.OnSurfaceChanged += delegate(BaseBody body, string arg2)
			{
				// Leaving MenuInterior tears the callouts down; surfaces other than "Interior" are
				// ignored.
				if (infoProvider.InfoMode != "MenuInterior")
				{
					DestroyInterface();
					return;
				}
				if (arg2 != "Interior") return;
				if (!body.HasSurface("Interior")) return;

				DestroyInterface();
				interiorSurface = body.GetSurface("Interior") as InteriorSurface;

				// The as-cast yields null for another surface type, which skips building.
				if (interiorSurface) CreateInterface();
			};

			InfoProvider.OnInfoModeChanged += delegate(string A_1)
			{
				DestroyInterface();
			};
		}

		void LateUpdate()
		{
			if (interiorSurface == null) return;

			Vector3 dir;
			{
				Vector3 l = SkyCore.skyViewer.ObserverCamera.transform.position - interiorSurface.transform.position;
				dir = l.normalized;
			}
			if (layers == null || layers.Count == 0) return;

			// Label width is the smaller of a third of the screen width in design units and the
			// widest label. For example, a width of 1080 with PixelScale(1) of 2 caps it at 180.
			float maxTextWidth_actual = Screen.width / (3f * Utils.PixelScale(1));

			float maxTextWidth = Mathf.Min(maxTextWidth_actual, this.maxTextWidth);

			layers[0].text.DesignSize.x = maxTextWidth;
			layers[0].text.Layout(layers[0].text.parent);
			Vector2 B = layers[0].button.position;
			// B is the button's left edge, where the leader line attaches.
			B.x -= layers[0].button.size.x / 2;
			layers[0].UpdateCenterPoint(interiorSurface, dir, B);

			// The direction from the first label to the core marker is stretched 100 times, so
			// every deeper layer casts a parallel ray long enough to reach its outline.
			Vector2 dB = (layers[0].point - B) * 100;

			Vector3D camPos0 = interiorSurface.InverseTransformPoint(SkyCore.skyViewer.ObserverCamera.transform.position);

			Vector3D V0 = (Vector3D)layers[0].points[0];

			Vector3D camPos0_P_XZ = camPos0;
			Vector3D V0_P_XZ = V0;
			// Camera and core point are projected onto two planes, one with y zeroed and one with
			// x zeroed, so each angle measures misalignment along one axis.
			camPos0_P_XZ.y = 0;
			V0_P_XZ.y = 0;

			Vector3D camPos0_P_XY = camPos0;
			Vector3D V0_P_XY = V0;
			camPos0_P_XY.x = 0;
			V0_P_XY.x = 0;

			double aY = Vector3D.Angle(camPos0_P_XZ, V0_P_XZ);
			double aX = Vector3D.Angle(camPos0_P_XY, V0_P_XY);

			float pixelSizeY = SkyCore.skyViewer.PixelSize(this.interiorSurface.solarObject) / SkyCore.skyViewer.ObserverCamera.pixelHeight;
			float pixelSizeX = SkyCore.skyViewer.PixelSize(this.interiorSurface.solarObject) / SkyCore.skyViewer.ObserverCamera.pixelWidth;

			// Labels show only when both angles are below 0.8 and the body's pixel size is less
			// than the camera's pixel height and width.
			bool showLabels = (aX < 0.8 && aY < 0.8) && pixelSizeY < 1.0f && pixelSizeX < 1.0f;

			for (int i = 1; i < layers.Count; i++)
			{
				layers[i].text.DesignSize.x = maxTextWidth;
				// Each label sits 18 units below the one before it.
				layers[i].text.BorderMin.y = layers[i - 1].text.BorderMin.y + 18;
				layers[i].text.Layout(layers[i].text.parent);
				B = layers[i].button.position;
				B.x -= layers[i].button.size.x / 2;

				Vector3 B_ = B + dB;

				// If any layer's ray misses its outline, all labels are hidden.
				showLabels &= layers[i].UpdatePoint(interiorSurface, dir, B, B_);
			}

			foreach (var l in layers)
			{
				l.SetVisibility(showLabels);
				l.UpdateVisibility();
			}
		}
	}
}
