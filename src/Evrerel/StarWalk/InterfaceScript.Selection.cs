using UnityEngine;

namespace Evrerel.StarWalk
{
	// A tap that no control below the UI root takes is a tap on the sky: it picks the object
	// there, or clears the selection.
	public partial class InterfaceScript
	{
		public override void OnClick(Vector2 pos)
		{
			SkyCore.selection.OnClick(pos);
		}
	}
}
