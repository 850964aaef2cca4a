/*
 * Base MonoBehaviour for a body's rendered surface. Launch routes to Show or Hide. Their
 * completion goes through OnShowDone or OnHideDone, which raise VisibilityChangeFinished. Each
 * Update sends the stored mvp1 matrix to the material, and UpdateTransformation(Matrix4x4)
 * replaces that matrix first.
 */
using System;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public class BaseSurface : MonoBehaviour
	{
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		public SolarObject solarObject;
		public System.Action VisibilityChangeFinished;
		/// <summary>
		/// Stays identity until UpdateTransformation(Matrix4x4) supplies a matrix.
		/// </summary>
		protected Matrix4x4 mvp1 = Matrix4x4.identity;
		public Color mainColor;
		public float opacity = 1;
		
		public virtual void Init(SolarObject solarObject)
		{
			this.solarObject = solarObject;
			ConfigureLoader();
		}

		/// <summary>
		/// OnEnableSurface runs before Show, and OnDisableSurface before Hide.
		/// </summary>
		public void Launch(bool open)
		{
			if (open) {
				OnEnableSurface();
				Show();
			} else {
				OnDisableSurface();
				Hide();
			}
		}
		
		protected virtual void Show()
		{			
			gameObject.SetActive(true);
			OnShowDone();
		}
		
		/// <summary>
		/// The base Hide has no animation, so deactivation and notification happen immediately.
		/// </summary>
		protected virtual void Hide()
		{			
			OnHideDone();
		}

		/// <summary>
		/// Does not change the active state, so callers activate the object beforehand.
		/// </summary>
		protected void OnShowDone()
		{
			if (VisibilityChangeFinished != null) {
				VisibilityChangeFinished();
			}
		}
		
		protected void OnHideDone()
		{
			// The object is deactivated before the callback runs, so listeners already see it
			// inactive.
			gameObject.SetActive(false);
			if (VisibilityChangeFinished != null) {
				VisibilityChangeFinished();
			}
		}
		
		protected virtual void UpdateMaterial()
		{
			
		}

		protected virtual void ConfigureLoader() {}
		
		public virtual void LoadResources() {}
		
		public virtual void UnloadResources() {}

		public virtual bool IsReady { get; protected set; }
		
		protected virtual void Update()
		{
			UpdateTransformation();
		}
		
		public virtual void UpdateTransformation(Matrix4x4 mvp1)
		{
			this.mvp1 = mvp1;
			UpdateTransformation();
		}

		protected virtual void UpdateTransformation()
		{
			meshRenderer.material.SetMatrix("mvp1", mvp1);
		}
		
		public virtual void OnEnableSurface()
		{
			
		}

		public virtual void OnDisableSurface()
		{
			
		}
	}
}
