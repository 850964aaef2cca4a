using System;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	/// <summary>
	/// Base Interface script, provides entry point for updating interface and holds reference to panel manager
	/// </summary>
	public class BaseInterfaceScript : Control
	{
		/// <summary>
		/// Reference to interface camera
		/// </summary>
        public Camera interfaceCamera;

        [SerializeField]
        protected PanelManager panelManager; //Reference to panel manager, responsible for managing panels
		protected int _screenWidth;
		protected int _screenHeight;		

		public event Action OrientationChanged; //Event triggered when screen orientation is changed

		/// <summary>
		/// Update this instance.
		///		1. Check orientation
		///		2. Pass mouse actions to MouseManager
		///		3. Update layout for interface
		/// </summary>
		public virtual void Update()
		{
			// Runs before input and layout so listeners can react to a new screen size within the
			// same frame.
			CheckOrientation();
            // Half the screen height makes one world unit equal one pixel in the orthographic
            // camera.
            interfaceCamera.orthographicSize = Screen.height / 2.0f;
            MouseManager.Update();
            HardwareInputManager.Update();
			
			Layout(null);
		}

		/// <summary>
		/// Checks screen orientation
		/// </summary>
		public virtual void CheckOrientation()
		{
			int sw = Screen.width;
			int sh = Screen.height;
			
			// Any change in width or height counts as an orientation change, including the first
			// frame after the stored values start at zero.
			if (_screenWidth != sw || _screenHeight != sh) {
				_screenWidth = sw;
				_screenHeight = sh;
			
				if(OrientationChanged != null)
                    OrientationChanged();					
			}
		}
	}
}
