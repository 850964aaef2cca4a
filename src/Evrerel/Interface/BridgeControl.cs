/*
 * Relays input and lifecycle events that land on this control to another Control, so a separate
 * object reacts to touches, drags, wheel and focus changes received here. Each event handler
 * override passes its arguments unchanged to destination, and ScrollMousePriority and ClickLimit
 * are also read from destination, while IsScrollable reports false on its own.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class BridgeControl : Control {
		/// <summary>
		/// Target of the forwarded calls; it must be assigned before any event arrives, because the
		/// forwarding overrides dereference it without a null check.
		/// </summary>
		public Control destination;
		
		public BridgeControl() {
		}
		
		#region Event handlers
		public override void OnBegin(Vector2 pos) {
			destination.OnBegin(pos);
		}
		
		public override void OnEnd() {
			destination.OnEnd();
		}
		
		public override void OnEnableImplEvrerel() {
			destination.OnEnableImplEvrerel();
		}
		
		public override void OnDisableImplEvrerel() {
			destination.OnDisableImplEvrerel();
		}
		
		public override void OnClick(Vector2 pos) {
			destination.OnClick(pos);
		}
		
		public override void OnMove(Vector2 pos, Vector2 deltaPos) {
			destination.OnMove(pos, deltaPos);
		}
		
		public override void OnMoveRight(Vector2 pos, Vector2 deltaPos) {
			destination.OnMoveRight(pos, deltaPos);
		}
		
		public override void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
			destination.OnMove2(pos, deltaPos);
		}
		
		public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
			destination.OnSlide(pos, deltaPos, deltaTime);
		}
		
		public override void OnSlide2(Vector2[] pos, Vector2[] speed) {
			destination.OnSlide2(pos, speed);
		}
		
		public override void OnWheel(float wheel) {
			destination.OnWheel(wheel);
		}
		
		public override void OnLoseFocus() {
			destination.OnLoseFocus();
		}
		#endregion

		#region Main
		/// <summary>
		/// Answers false without consulting destination, unlike the two members below, so this
		/// control itself is not reported as scrollable.
		/// </summary>
		public override bool IsScrollable() {
			return false;
		}
		
		public override bool ScrollMousePriority {
			get { return destination.ScrollMousePriority; }
		}

		public override float ClickLimit() {
			return destination.ClickLimit();
		}
		#endregion
	}
}
