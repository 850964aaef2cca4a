using System;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// The device keys: the back key (Escape) raises BackPressed.
	/// </summary>
	public static class HardwareInputManager
	{
		public static event Action BackPressed;

		public static void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && BackPressed != null)
				BackPressed();
		}
	}
}
