using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.StarWalk
{
	// A tap that no control below the UI root takes is a tap on the sky: it picks the object
	// there, or clears the selection. In the info mode a drag or a pinch there turns or zooms the
	// object through the info camera.
	public partial class InterfaceScript
	{
		public override void OnClick(Vector2 pos)
		{
			SkyCore.selection.OnClick(pos);
		}

		public override void OnBegin(Vector2 pos)
		{
			if (InfoState.isInfoMode)
				SkyCore.infoCamera.OnBegin(pos);
		}

		public override void OnEnd()
		{
			if (InfoState.isInfoMode)
				SkyCore.infoCamera.OnEnd();
		}

		public override void OnMove(Vector2 pos, Vector2 deltaPos)
		{
			if (InfoState.isInfoMode)
				SkyCore.infoCamera.OnMove(pos, deltaPos);
		}

		public override void OnMove2(Vector2[] pos, Vector2[] deltaPos)
		{
			if (InfoState.isInfoMode)
				SkyCore.infoCamera.OnMove2(pos, deltaPos);
		}

		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
		{
			if (InfoState.isInfoMode)
				SkyCore.infoCamera.OnSlide(pos, deltaPos, deltaTime);
		}
	}
}
