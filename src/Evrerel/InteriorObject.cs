/*
 * Plain settable data record holding a name, parent id, layer, radius and angle, with no logic.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel
{
	namespace Sky {
		public class InteriorObject {
			public  string name {get; set;}
			public int parentID {get; set;}
			public int layer {get; set;}
			public float radius {get; set;}
			public float angle {get; set;}

			public InteriorObject() {}
		}
	}
}
