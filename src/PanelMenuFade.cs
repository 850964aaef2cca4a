/*
 * Fades the edges of a scroll view and shows arrow buttons where content lies beyond its start or
 * end. Each frame, Update derives on/off targets from the scroll position and eases begValue and
 * endValue toward them. The eased values drive the clipping fades on the scroll axis and the arrow
 * alphas, and an arrow click scrolls to one end.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

public class PanelMenuFade : MonoBehaviour {
	public FadeClippingPanel clippingPanel;
	public ScrollView scrollView;

	public float begTarget;
	public float endTarget;

	public float begValue;
	public float endValue;

	public float MAX_BORDER_VALUE = 50.0f;
	public float animationSpeed = 10.0f;

	public float begLimit = 26.0f;
	public float endLimit = 26.0f;

	public float displacement;

	public SpriteBase arrowLeft;
	public SpriteBase arrowRight;
	public SpriteBase arrowTop;
	public SpriteBase arrowBottom;

	public Button btnLeft;
	public Button btnRight;
	public Button btnTop;
	public Button btnBottom;

	void Start() {
		btnLeft.OnButtonClick += OnArrowClick;
		btnRight.OnButtonClick += OnArrowClick;
		btnTop.OnButtonClick += OnArrowClick;
		btnBottom.OnButtonClick += OnArrowClick;
	}

	void Update () {
		displacement = scrollView.Displacement;
		// The start target is on once displacement falls below -begLimit: -30 with begLimit 26
		// gives -4, so begTarget is 1.
		if (displacement + begLimit < 0) {
			begTarget = 1.0f;
		} else {
			begTarget = 0;
		}

		// The end target is on while content past the visible size exceeds endLimit.
		if (scrollView.ContentSize + displacement - scrollView.Size > endLimit) {
			endTarget = 1.0f;
		} else {
			endTarget = 0;
		}

		MathEx.go_to(ref begValue, begTarget, Time.deltaTime * animationSpeed);
		MathEx.go_to(ref endValue, endTarget, Time.deltaTime * animationSpeed);
		
		// Dimension 1 fades top and bottom, and 0 fades left and right.
		clippingPanel.topFade = (scrollView.Dimension == 1) ? MAX_BORDER_VALUE*begValue : 0;
		clippingPanel.bottomFade = (scrollView.Dimension == 1) ? MAX_BORDER_VALUE*endValue : 0;
		clippingPanel.leftFade = (scrollView.Dimension == 0) ? MAX_BORDER_VALUE*begValue : 0;
		clippingPanel.rightFade = (scrollView.Dimension == 0) ? MAX_BORDER_VALUE*endValue : 0;

		if (arrowLeft != null) arrowLeft.color.a = begValue;
		if (arrowRight != null) arrowRight.color.a = endValue;
		
		if (arrowTop != null) arrowTop.color.a = begValue;
		if (arrowBottom != null) arrowBottom.color.a = endValue;
	
		// Buttons follow the targets at once, while arrow alphas follow the eased values.
		btnLeft.SetActive(begTarget == 1);
		btnRight.SetActive(endTarget == 1);
		btnTop.SetActive(begTarget == 1);
		btnBottom.SetActive(endTarget == 1);
	}

	void OnArrowClick(Button who) 
	{
		Debug.Log ("Arrow " + who.name + " pressed");
		// Left and top scroll to 0, and any other button scrolls to ContentSize.
		scrollView.ScrollToPos((who == btnLeft || who == btnTop) ? 0 : scrollView.ContentSize);
	}
}
