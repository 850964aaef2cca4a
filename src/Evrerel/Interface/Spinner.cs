/*
 * A vertical spinner drawn as a single textured quad; scrolling changes only the quad's UV offset,
 * not its geometry. Drag callbacks move sliderPos and record a speed. Update then applies inertia
 * on frames when this control is not the one being scrolled. SetUV turns the position into a
 * texture offset that repeats every repeat_height and picks a blur column from the speed.
 * UpdateMesh must succeed first, because it sets texWidth and texHeight, which SetUV divides by.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
	/// <summary>
	/// Integer spinner that scrolls with momentum. (Work in main thread, works on MonoBehaviour(periodic redraw after event)-MeshRenderer-MeshFilter)
	/// It does not use any scene objects - 
	/// Nested into other component by static methods. Mesh size in world units.
	/// </summary>
	public class Spinner : SpriteBase
	{
		/// <summary>
		/// SLOWDOWN slows down by sliderSlowdown per second and then snaps to a step; NO_INNERTION
		/// stops as soon as the drag ends; INFINITE_INNERTION keeps its speed until it reaches a
		/// bound.
		/// </summary>
		public enum PhysicsType
		{
			INFINITE_INNERTION,
			SLOWDOWN,
			NO_INNERTION
		};

		public delegate void OnSpinnerDelegate(Spinner who, double pos, double deltaPos);
		public OnSpinnerDelegate OnChanged = null;

		// clip-space properties
		public float repeat_height = 80;
		/// <summary>
		/// The highest blur column SetUV may shift to; 0 turns blur off.
		/// </summary>
		public int uv_blur_levels = 0;

		/// <summary>
		/// Rectangle for the background, in texture pixels; it goes into uv2 and does not move with
		/// the position.
		/// </summary>
		public float back_uv_left = 0;
		public float back_uv_top = 0;
		public float back_uv_width = 48;
		public float back_uv_height = 640;

		private float texWidth;
		private float texHeight;

		/// <summary>
		/// Insets in pixels, scaled by PixelScale, that pull each edge of the quad inward.
		/// </summary>
		public Vector2 insetMin = Vector3.zero;
		public Vector2 insetMax = Vector3.zero;

		// physical simulation brake value at 1 second
		private const double sliderSlowdown = 600;

		private Vector3[] vertices = new Vector3[4];
		/// <summary>
		/// Two triangles over corners ordered bottom-left, bottom-right, top-left, top-right.
		/// </summary>
		private int[] triIndices = new int[] { 0, 1, 2, 3, 2, 1 };
		private Vector2[] UVs = new Vector2[4];
		private Vector2[] UV2s = new Vector2[4];

		// current position and speed
		public double sliderPos;
		[HideInInspector]
		public double sliderSpeed;

		// discretization if significant
		public double discretization;

		// for double-check inertion
		private const double MaxSpeed = 1000; // px/sec
		/// <summary>
		/// Time of the last drag step that moved the spinner; for 0.1 s after it, a still frame
		/// keeps the fling speed.
		/// </summary>
		private double releaseTime; // don not use shifted Time.time that resets at restart or reimport
		public PhysicsType physicsType = PhysicsType.SLOWDOWN;
		public double maximalPos = double.PositiveInfinity;
		public double minimalPos = double.NegativeInfinity;
		const double MinSpeed = 100;  // px/sec
		/// <summary>
		/// Speeds at or below this count as stopped when InertionTarget projects the final
		/// position.
		/// </summary>
		const double ZeroSpeed = 0.00390625;

		// prevent freezing after inertion completion
		private double prevSliderSpeed;
		/// <summary>
		/// Saved by Stop and restored by Continue; Update overwrites prevSliderPos on every frame.
		/// </summary>
		private double prevSliderPos;

		public Spinner() : base()
		{
		}

		// bounds change callback
		public override void OnBegin(Vector2 pos)
		{
			// A new touch stops any motion and snaps to a step.
			Stop();
		}

		// bounds change callback
		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			OnSlide(pos, deltaPos, Time.deltaTime);
		}

		// bounds change callback
		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			// Only the vertical part of the drag is used, converted from pixels to world units.
			Vector2 v = deltaPos / PixelScale;

			// deltaScreenPos is the movement left after clamping, so pushing against a bound
			// records no speed.
			double newSliderPos = MathEx.clamp(sliderPos + v.y, minimalPos, maximalPos);
			double deltaScreenPos = (newSliderPos - sliderPos);
			sliderPos = newSliderPos;

			if (deltaScreenPos != 0 && deltaTime != 0)
			{
				// For example, a 20-pixel move in 0.016 s gives 1250 px/s, which is clamped to
				// 1000.
				sliderSpeed = MathEx.clamp(deltaScreenPos / deltaTime, -MaxSpeed, MaxSpeed);
				releaseTime = Time.time;
			}
			else
				if (Time.time > releaseTime + 0.1f)
					sliderSpeed = 0;

			SetUV(); // it is not really necessary and hardly redraw expensive

			if (OnChanged != null)
				OnChanged(this, sliderPos, deltaScreenPos);
		}

		public override bool IsScrollable()
		{
			return true;
		}

		/// <summary>
		/// Turns a rectangle in pixels into normalized UVs, flipping v so that the pixel top edge
		/// sits at 1 - top/hh; the corner order matches the vertex order.
		/// </summary>
		private static void FillUV(Vector2[] uvs, float uv_left_, float uv_top_, float uv_width_, float uv_height_, float ww, float hh)
		{
			uvs[0] = new Vector2(uv_left_ / ww, 1.0f - (uv_height_ + uv_top_) / hh);
			uvs[1] = new Vector2((uv_left_ + uv_width_) / ww, 1.0f - (uv_height_ + uv_top_) / hh);
			uvs[2] = new Vector2(uv_left_ / ww, 1.0f - uv_top_ / hh);
			uvs[3] = new Vector2((uv_left_ + uv_width_) / ww, 1.0f - uv_top_ / hh);
		}

		/// innertion at discretization
		private double InertionTarget()
		{
			double v = sliderPos;
			// Projects where the spinner stops under constant deceleration: the distance is
			// v·|v|/(2·600), so 600 px/s travels 300 further. Only SLOWDOWN projects.
			if (Math.Abs(sliderSpeed) > ZeroSpeed)
				if (physicsType == PhysicsType.SLOWDOWN)
					v = MathEx.clamp(v + sliderSpeed * Math.Abs(sliderSpeed) / (2 * sliderSlowdown), minimalPos, maximalPos);

			if (discretization == 0)
				return v;

			double discretized = v / discretization;
			int discretizedFloor = (int)Math.Floor(discretized);

			// Within 0.1 of a step, the target snaps to that step. For example, with
			// discretization 10, 23 gives 2.3, which is not close, so it rounds to 30 when the
			// speed is positive and to 20 otherwise.
			if (discretized - discretizedFloor < 0.1)
				return discretizedFloor * discretization;

			if (discretizedFloor + 1 - discretized < 0.1)
				return (discretizedFloor + 1) * discretization;

			int discretizedCeil = sliderSpeed > 0 ? discretizedFloor + 1 : discretizedFloor;
			return discretizedCeil * discretization;
		}

		public void Stop()
		{
			prevSliderSpeed = sliderSpeed;
			prevSliderPos = sliderPos;

			sliderSpeed = 0;
			// Speed is set to zero before this call, so no projection happens and any in-between
			// position rounds down to the lower step, for example 17 becomes 10.
			sliderPos = InertionTarget();

			SetUV(); // self live changes

			if (OnChanged != null)
				OnChanged(this, sliderPos, 0);
		}

		public void Continue()
		{
			sliderSpeed = prevSliderSpeed;
			sliderPos = prevSliderPos;

			SetUV(); // self live changes

			if (OnChanged != null)
				OnChanged(this, sliderPos, 0);
		}

		// inertial work
		void Update()
		{
			// Inertia runs only while the user is not dragging this control.
			if (MouseManager.ScrolledControl != this)
			{
				double oldPos = sliderPos;
				double oldSpeed = sliderSpeed;

				if (physicsType == PhysicsType.SLOWDOWN)
				{
					if (Math.Abs(sliderSpeed) > MinSpeed) // no snap always
					{
						// Linear slowdown with trapezoid integration; for example, 400 px/s over
						// 0.1 s becomes 340 px/s and moves (400+340)/2·0.1 = 37.
						sliderSpeed = Math.Sign(sliderSpeed) * Math.Max(Math.Abs(sliderSpeed) - sliderSlowdown * Time.deltaTime, 0);
						sliderPos = MathEx.clamp(sliderPos + ((sliderSpeed + oldSpeed) / 2 * Time.deltaTime), minimalPos, maximalPos);
					}
					else if (discretization > 0) // small fly-away or freeze
					{
						// Below MinSpeed, the spinner creeps toward the snap target by max(0.5,
						// min(100·dt, distance/10)) per frame.
						double target = InertionTarget();
						double greaterTarget = target - sliderPos;
						// Comparing as float treats a tiny leftover double difference as already
						// arrived.
						if ((float)greaterTarget != 0)
						{
							int sign = Math.Sign(greaterTarget);
							// The small signed speed makes InertionTarget keep rounding in the
							// same direction while the spinner creeps.
							sliderSpeed = sign * ZeroSpeed;
							sliderPos = MathEx.clamp(sliderPos + sign * Math.Max(0.5, Math.Min(((double)MinSpeed) * Time.deltaTime, System.Math.Abs(greaterTarget) / 10)), minimalPos, maximalPos);
							// Crossing the target in either direction ends the snap exactly on it.
							if (oldPos <= target && sliderPos >= target || oldPos >= target && sliderPos <= target)
							{
								sliderPos = target;
								sliderSpeed = 0;
							}
						}
						else
						{
							sliderPos = target;
							sliderSpeed = 0;

						}
					}
					else
						sliderSpeed = 0;
				}
				else if (physicsType == PhysicsType.NO_INNERTION)
				{
					sliderSpeed = 0;
				}
				else
				{
					// Moves at constant speed and stops only when it hits a bound.
					sliderPos = oldPos + sliderSpeed * Time.deltaTime;
					if (sliderPos > maximalPos || sliderPos < minimalPos)
					{
						sliderPos = MathEx.clamp(sliderPos, minimalPos, maximalPos);
						sliderSpeed = 0;
					}
				}

				// A speed change alone also needs a redraw, because the blur column depends on the
				// speed.
				if (sliderPos != oldPos || sliderSpeed != oldSpeed)
					SetUV(); // forced redraw needed

				if (OnChanged != null && sliderPos != oldPos)
					OnChanged(this, sliderPos, sliderPos - oldPos);
			}

			// Runs even while dragging, so Continue after a drag restores the latest position.
			prevSliderPos = sliderPos;
		}

		void SetUV()
		{
			float blur = 0;

			if (uv_blur_levels > 0)
			{
				int[] breakpoints = { -400, -100, 100, 400 };
				// Speed buckets: below -400 uses level 4, below -100 level 3, below 100 level 0,
				// below 400 level 1, and anything else level 2. For example, 250 px/s with
				// uv_blur_levels 1 moves u one uv_width to the left.
				int[] levels = { 4, 3, 0, 1, 2 };
				int i = 0;
				for (; i < breakpoints.Length; i++)
					if (sliderSpeed < breakpoints[i])
						break;
				blur = -Math.Min(levels[i], uv_blur_levels) * uv_width;
			}

			// The position is reduced modulo repeat_height, so the texture strip repeats as the
			// spinner scrolls.
			float remainder = (float)MathEx.Remainder(WholePixel(sliderPos), repeat_height);
			FillUV(UVs, (uv_left + blur) * uvScale, (uv_top + remainder) * uvScale, uv_width * uvScale, uv_height * uvScale, texWidth, texHeight);
			FillUV(UV2s, back_uv_left * uvScale, back_uv_top * uvScale, back_uv_width * uvScale, back_uv_height * uvScale, texWidth, texHeight);
			meshFilter.mesh.uv = UVs;
			meshFilter.mesh.uv2 = UV2s;
		}

		// call on setPosRange, setValue, setBounds
		public override void UpdateMesh()
		{
			// On either early return the mesh is left as it was, and texWidth and texHeight keep
			// their earlier values, which start at 0.
			Texture tex = meshRenderer.sharedMaterial.mainTexture;
			if (tex == null)
			{
				Debug.Log("spinner:" + gameObject.name + " no _MainTex_ texture");
				return;
			}

			Vector2 uvSize = ScaledUVSize();
			texWidth = uvSize.x;
			texHeight = uvSize.y;

			if (texWidth == 0 || texHeight == 0)
			{
				Debug.Log("spinner:" + gameObject.name + " zero size texture");
				return;
			}

			// RT corder of material
			float sizeX2 = 0.5f * size.x;
			float sizeY2 = 0.5f * size.y;

			// The quad is centered on the object and shrunk by the insets converted to world
			// units.
			float minus_x = -sizeX2 + insetMin.x * PixelScale;
			float plus_x = +sizeX2 - insetMax.x * PixelScale;
			float minus_y = -sizeY2 + insetMin.y * PixelScale;
			float plus_y = +sizeY2 - insetMax.y * PixelScale;

			// form quad positions
			vertices[0] = new Vector3(minus_x, minus_y, 0);
			vertices[1] = new Vector3(plus_x, minus_y, 0);
			vertices[2] = new Vector3(minus_x, plus_y, 0);
			vertices[3] = new Vector3(plus_x, plus_y, 0);

			Mesh mesh = meshFilter.mesh;
			mesh.vertices = vertices;
			mesh.triangles = triIndices;

			SetUV();
			// Needed after new vertices are set so that culling uses the new extent.
			mesh.RecalculateBounds();
		}
	}
}
