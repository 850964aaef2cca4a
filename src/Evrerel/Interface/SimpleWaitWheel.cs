/*
 * Spins the sprite clockwise at Speed half-turns per second, snapped to whole degrees.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.Interface
{
	public class SimpleWaitWheel : Sprite
	{
		public float Speed = 1f;

		void Update()
		{
			transform.rotation = Quaternion.AngleAxis(-(int)(Time.time * Speed * 180) % 360, Vector3.forward);
		}
	}
}
