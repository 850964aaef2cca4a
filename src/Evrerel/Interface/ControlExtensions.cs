/*
 * Extension helpers on Control: one forwards to the control's own expected-size calculation, and
 * two find a descendant transform by name and return its component of type T, or null when no
 * child with that name exists.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evrerel.Interface
{
	public static class ControlExtensions
	{
		public static Vector2 expected_size(this Control control, Control parent, bool in_points)
		{
			return control.get_expected_size(parent, in_points);
		}

		public static T GetChild<T>(this Control control, string childName, bool canBeMissing = false) where T : Component
		{
			Transform child = control.transform.Find(childName);
			return (child != null) ? child.GetComponent<T>() : null;
		}

		/// <summary>
		/// Breadth-first search: every direct child of a dequeued transform is checked before any
		/// grandchild, so the shallowest match wins, and among siblings the lowest index wins. The
		/// control's own name is never compared.
		/// </summary>
		public static T GetChildRecursively<T>(this Control control, string childName) where T : Component
		{
			Queue<Transform> queue = new Queue<Transform>();
			queue.Enqueue(control.transform);
			
			Transform childTransform = null;
			
			while (queue.Count > 0) {
				var item = queue.Peek();
				queue.Dequeue();
				
				for (int i = 0, size = item.childCount; i < size; ++i) {
					Transform child = item.GetChild(i);
					if (child.name == childName) {
						childTransform = child;
						break;
					}
					queue.Enqueue(child);
				}
				
				if (childTransform != null)
					break;
			}
			
			return (childTransform != null) ? childTransform.GetComponent<T>() : null;
		}
	}
}
