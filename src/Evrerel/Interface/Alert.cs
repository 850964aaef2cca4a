/*
 * Runs a modal alert panel with a title, a message and up to two buttons, and resizes its box to
 * fit the text. Awake connects each button to OnAlert, or to Close when no handler is set. It then
 * records the designed sizes and enables UpdateLayout. The Title and Text setters call
 * UpdateLayout, which hides an empty title row and recomputes the message area and box height from
 * those recorded sizes. The caption setters also copy their text onto the pressed-state label and
 * center a lone button.
 */
using UnityEngine;
using System;

namespace Evrerel.Interface
{
	public class Alert : Panel {
		/// <summary>
		/// Receives the clicked button's GameObject name. When a handler is set, the buttons no
		/// longer close the panel, so the handler has to call Close itself.
		/// </summary>
		public Action<string> OnAlert;
		
		public string type;
		
		public SpriteText alertTitle;
		public SpriteText alertText;
		
		public Button buttonOk;
		public SpriteText buttonOkCaption;
		
		public Button buttonCancel;
		public SpriteText buttonCancelCaption;
		
		public Control boxControl;
		public Control titleControl;
		public Control messageControl;
		
		public float noTitleBorder = 10;
		
		protected Vector2 initialTitleDesignSize;
		protected Vector2 initialBoxDesignSize;
		protected Vector2 initialTextBorderMax;
		
		protected float _appearanceProgress;
		
		/// <summary>
		/// UpdateLayout does nothing until this is set, because the setters can run before Awake
		/// has recorded the initial sizes. Awake then runs the layout once at its end.
		/// </summary>
		protected bool awakeComplete;
		
		public override void Awake() {
			base.Awake();
			
			if(null != buttonOk) {
				buttonOk.OnButtonClick = delegate(Button   button) {
					if(null != OnAlert) { OnAlert(buttonOk.name); } else {
						Close();
					}
				};
			}
			
			if(null != buttonCancel) {
				buttonCancel.OnButtonClick = delegate(Button button) {
					if(null != OnAlert) { OnAlert(buttonCancel.name); } else { Close(); }
				};
			}
			
			// Recorded only once, so every later layout is computed from the designed sizes and
			// repeated calls do not pile up changes.
			initialTitleDesignSize = titleControl.DesignSize;
			initialBoxDesignSize = boxControl.DesignSize;
			initialTextBorderMax = alertText.BorderMax; // used in UpdateLayout as the base for the text border
			
			alertTitle.SetExpectedWidthAndHeight(
				boxControl.DesignSize.x - alertTitle.BorderMin.x - alertTitle.BorderMax.x,
				initialTitleDesignSize.y - alertTitle.BorderMin.y - alertTitle.BorderMax.y
			);
			
			awakeComplete = true;
			
			UpdateLayout();
		}
		
		public override void WillOpen() {
			base.WillOpen();
			Layout(parent);
		}
		
		public override void WillClose() {
			base.WillClose();
			_animation.StopAnimation();
		}
		
		/// <summary>
		/// Back goes through the Cancel button's handler, or Ok's when there is no Cancel, so
		/// OnAlert gets the same name it would get from a click.
		/// </summary>
		public override void OnBackButtonPressed() {
			if(null != buttonCancel) {
				buttonCancel.OnButtonClick(buttonCancel);
			} else if(null != buttonOk) {
				buttonOk.OnButtonClick(buttonOk);
			} else {
				Close();
			}
		}
		
		public string Title
		{
			get { return null == alertTitle ? null : alertTitle.Text; }
			set {
				if(null != alertTitle) {
					// Null becomes empty, and UpdateLayout then treats the title as absent.
					alertTitle.Text = string.IsNullOrEmpty(value) ? string.Empty : value;
					
					UpdateLayout();
				}
			}
		}
		
		public string Text
		{
			get { return null == alertText ? null : alertText.Text; }
			set {
				if(null != alertText) {
					alertText.Text = value;
					
					UpdateLayout();
				}
			}
		}
		
		public string OkTitle
		{
			get { return null == buttonOkCaption ? null : buttonOkCaption.Text; }
			set {
				if(null != buttonOkCaption) {
					buttonOkCaption.Text = value;
					if (buttonOk && buttonOk.pressed)
					{
						SpriteText pressedLabel = buttonOk.pressed.gameObject.GetComponent<SpriteText>();
						if(pressedLabel)
						{
							pressedLabel.Text = value;
						}
					}
					
					// Centers a single button inside the box. With a box 300 wide, a rounded text
					// width of 100 and caption borders of 10 on each side, each side border is
					// Floor((300 - 120) * 0.5) = 90.
					if(null == buttonCancel && HasSpriteChildren(buttonOk)) {
						// manually set for single buttons
						float newWidth = EvenSize(WholePixel(buttonOkCaption.GetTextWidth(buttonOkCaption.Text)));
						buttonOk.BorderMin.x = buttonOk.BorderMax.x = Mathf.Floor((boxControl.DesignSize.x - (newWidth + buttonOkCaption.BorderMin.x + buttonOkCaption.BorderMax.x)) * 0.5f);
					}
				}
			}
		}
		
		public string CancelTitle
		{
			get { return null == buttonCancelCaption ? null : buttonCancelCaption.Text; }
			set {
				if(null != buttonCancelCaption) {
					buttonCancelCaption.Text = value;
					if (buttonCancel && buttonCancel.pressed)
					{
						SpriteText pressedLabel = buttonCancel.pressed.gameObject.GetComponent<SpriteText>();
						if(pressedLabel)
						{
							pressedLabel.Text = value;
						}
					}
					
					if(null == buttonOk && HasSpriteChildren(buttonCancel)) {
						// manually set for single buttons
						float newWidth = EvenSize(WholePixel(buttonCancelCaption.GetTextWidth(buttonCancelCaption.Text)));
						buttonCancel.BorderMin.x = buttonCancel.BorderMax.x = Mathf.Floor((boxControl.DesignSize.x - (newWidth + buttonCancelCaption.BorderMin.x + buttonCancelCaption.BorderMax.x)) * 0.5f);
					}
				}
			}
		}

		/// <summary>
		/// True when the control or any of its children has a Sprite or a Sprite9.
		/// </summary>
		private bool HasSpriteChildren(Control control) {
			return null != control.GetComponentInChildren<Sprite>() || null != control.GetComponentInChildren<Sprite9>();
		}
		
		protected void UpdateLayout() {
			if(!awakeComplete) { return; }
			
			// affect message positioning
			bool hasTitle = !string.IsNullOrEmpty(alertTitle.Text);
			titleControl.SetActive(hasTitle);
			// The message reserves the title's designed height at its top only while the title is
			// shown.
			messageControl.BorderMax.y = (hasTitle ? initialTitleDesignSize.y : 0);
			
			if(hasTitle) {
				alertTitle.SetExpectedWidthAndHeight(
					boxControl.DesignSize.x - alertTitle.BorderMin.x - alertTitle.BorderMax.x,
					initialTitleDesignSize.y - alertTitle.BorderMin.y - alertTitle.BorderMax.y
				);
			}
			
			// affect box size/position
			if(!string.IsNullOrEmpty(Text)) {
				// The space left for the text. For example, a box 200 high with a 40-high title
				// and an alertText BorderMin.y of 10 leaves 150. Without a title, noTitleBorder
				// takes the title's place and is added to the text's BorderMax.y.
				float newHeight = WholePixel(initialBoxDesignSize.y - (hasTitle ? titleControl.DesignSize.y : noTitleBorder) - alertText.BorderMin.y);
				alertText.BorderMax.y = initialTextBorderMax.y + (hasTitle ? 0 : noTitleBorder);
				
				alertText.SetExpectedWidthAndHeight(
					WholePixel(boxControl.DesignSize.x - alertText.BorderMax.x - alertText.BorderMin.x),
					newHeight
				);
				
				// The box height is set to the title plus the measured text plus both text
				// borders. If Text is empty, the box keeps its current height.
				float totalHeight = (hasTitle ? titleControl.DesignSize.y : 0)
					+ alertText.DesignSize.y
					+ alertText.BorderMin.y
					+ alertText.BorderMax.y;
				
				boxControl.DesignSize.y = WholePixel(totalHeight);
			}
		}

		/// <summary>
		/// Redraws on every animation step. The progress value is only stored for later use.
		/// </summary>
		public override bool NeedRedraw(float animationState)
		{
			return true;
		}

		public override void UpdateAppearanceProgress(float animationState)
		{
			_appearanceProgress = animationState;
		}
	}
}
