/*
 * Input callbacks a control receives: begin, end, click, single and two-point move and slide,
 * wheel, loss of focus, and enable and disable hooks.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public interface IControl {
    void OnBegin(Vector2 pos);
		void OnEnd();
		void OnEnableImplEvrerel();
		void OnDisableImplEvrerel();
		void OnClick(Vector2 pos);
		void OnMove(Vector2 pos, Vector2 deltaPos);
		void OnMove2(Vector2[] pos, Vector2[] deltaPos);
		void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime);
		void OnSlide2(Vector2[] pos, Vector2[] speed);
		void OnWheel(float wheel);
		void OnLoseFocus();
  }
}
