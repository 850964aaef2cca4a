/*
 * Drives intro pages from the inspector slides. Awake hides the second slide, keeps the first and
 * third, and builds one page-indicator dot per kept slide. Drag and swipe handlers are emptied, so
 * pages change only through Next or CurrentSlide. UpdateItem shows the chosen slide, lights its
 * dot and restarts a fade-in that OnLayout advances each frame.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using MathLib = Evrerel.MathLib;

public class IntroSlideView: SlideView {
	protected float appearAnimation = 0;
	protected float appearAnimationTarget = 0.6f;

	public Control[] slides;
	public GameObject pageIndicatorDotPrefab;
	public Control pageIndicator;

	[SerializeField]
	float dotDistance = 14;

	CheckBox[] dots;

	public override void Awake(){
		base.Awake ();
		// Needs at least three slides assigned. Index 1 is deactivated and dropped.
		slides[1].SetActive (false);
		slides = new Control[]{
			slides[0],
			slides[2],
		};

		if (pageIndicatorDotPrefab != null && pageIndicator != null){
			dots = new CheckBox[slides.Length];
			for (int i = 0; i < dots.Length; i++){
				dots[i] = GameObject.Instantiate(pageIndicatorDotPrefab, pageIndicator.transform).GetComponent<CheckBox>();
				dots[i].Anchor = new Control.anchor[]{Control.anchor.MIN_SIDE, Control.anchor.CENTER};
				dots[i].BorderMin.x = i * (dotDistance + dots[i].DesignSize.x);
				dots[i].mouseControl = false;
			}
			pageIndicator.DesignSize.x = dots.Length * dots[0].DesignSize.x + (dots.Length - 1) * dotDistance;
		}
	}

	public override void OnLayout(){
		base.OnLayout ();

		MathLib.MathEx.go_to (ref appearAnimation, appearAnimationTarget, Time.deltaTime);
		if (item != null){
			// Alpha is the fade progress over its 0.6 target, so it reaches 1 when appearAnimation
			// reaches the target.
			item.alpha = appearAnimation / appearAnimationTarget;
		}
	}

	protected override void UpdateItem (int index)
	{
		if (slides == null)
			return;

		// Dots and slides share the index, and Awake makes their lengths equal.
		item = slides[index];
		foreach(Control C in slides){
			C.SetActive (false);
		}
		if (dots != null){
			foreach(CheckBox Q in dots){
				Q.SetOn(false);
			}
			dots[index].SetOn(true);
		}

		item.SetActive (true);
		appearAnimation = 0;
	}

	public override void UpdateButton(int index){
		if (item == null)
			return;
		// The current item must be a TutorialSlide for the next lines to run.
		var tutorialSlide = item as TutorialSlide;
		tutorialSlide.Button.SetActive (false);
		tutorialSlide.ButtonIcon.SetTexture (null);
	}


	protected override int ItemCount {
		get {
			return slides != null ? slides.Length : 0;
		}
	}

	public override void OnMove (Vector2 pos, Vector2 deltaPos)
	{
	}

	public override void OnSlide (Vector2 pos, Vector2 deltaPos, float deltaTime)
	{
	}

	public void Next(){
		// SWIPE with a positive scroll makes StartSlideAnimation target the next slide, or snap
		// back on the last one.
		currentState = state.SWIPE;
		scrollPosition = 1;
		StartSlideAnimation ();
	}

	/// <summary>
	/// With the two slides Awake keeps, this is false. IsNotificationsSlide is then false and
	/// IsBundleSlide means slide 1.
	/// </summary>
	public bool NotificationsSlideExists{get{return slides.Length > 2;}}
	public bool IsNotificationsSlide{get{return NotificationsSlideExists ? CurrentSlide == 1 : false;}}
	public bool IsLocationSlide{get{return CurrentSlide == 0;}}
	public bool IsBundleSlide{get{return NotificationsSlideExists ? CurrentSlide == 2 : CurrentSlide == 1;}}
}
