/*
 * Shows one item at a time along axis Dimension (0 for x, 1 for y) and pages between items. Drag
 * and swipe handlers move scrollPosition. OnEnd calls StartSlideAnimation, which picks a target
 * slide and distance. OnLayout plays that animation and places the item, offset by scrollPosition,
 * inside a clipping panel it creates on demand. Subclasses supply ItemCount and UpdateItem, which
 * must set item. The state moves from NORMAL to DRAG or SWIPE, then SLIDE, then back to NORMAL.
 */
using UnityEngine;
using System;
using Evrerel;
using Evrerel.Interface;
using MathLib = Evrerel.MathLib;


public class SlideView : Control {
	
	protected enum state {
		NORMAL = 0, 
		DRAG = 1,
		SWIPE = 2,
		SLIDE = 3
	}
	protected float slideAnimation = 0;
	protected float slideAnimationTarget = 0.3f;
	protected float distanceToSlide = 0;

	public ClippingPanel clippingPanel;
	public int Dimension = 0;

	protected Control item;
	protected Control nextItem;
	protected float scrollPosition = 0;
	protected float slideStartPosition = 0;
	protected int currentSlide = 0;
	public int CurrentSlide {
		get {
			return currentSlide;
		}
		// Jumps without animation, stops any running slide and raises OnSlideOpen, but only when
		// the value changes.
		set {
			if (currentSlide != value) {
				currentSlide = value;
				targetSlide = currentSlide;
				UpdateItem (currentSlide);
				StopSlideAnimation ();
				if (OnSlideOpen != null)
					OnSlideOpen (currentSlide);
			}
		}
	}
	public Action<int> OnSlideOpen;
	protected int targetSlide = 0;
	protected state currentState = state.NORMAL;
	public override void OnClick (Vector2 pos)
	{
	}

	public override void OnEnd ()
	{
		StartSlideAnimation ();
	}

	public override void OnMove (Vector2 pos, Vector2 deltaPos)
	{
		StopSlideAnimation ();
		currentState = state.DRAG;
		float delta = deltaPos [Dimension] / PixelScale;
		// Past the first or last item the movement is halved, which resists overscroll.
		if ((scrollPosition < 0 && currentSlide == 0) || (scrollPosition >  0 && currentSlide == ItemCount - 1)) delta /= 2;
		// On x the delta is negated, so moving left (negative x) advances to later slides.
		if (Dimension == 0) delta *= -1;
		scrollPosition += delta;
		// Clamped to one item size in each direction, so one gesture can move at most one slide.
		scrollPosition = Mathf.Clamp (scrollPosition, -ItemSize, ItemSize);
		slideStartPosition = scrollPosition;
	}

	public override void OnSlide (Vector2 pos, Vector2 deltaPos, float deltaTime)
	{
		float delta = deltaPos [Dimension] / PixelScale;
		// Zero-delta events return before anything else, so they cannot cancel a running
		// animation.
		if (delta == 0)
			return;
		StopSlideAnimation ();
		currentState = state.SWIPE;
		if ((scrollPosition < 0 && currentSlide == 0) || (scrollPosition > 0 && currentSlide == ItemCount - 1))
			delta /= 2;
		if (Dimension == 0)
			delta *= -1;
		scrollPosition += delta;
		scrollPosition = Mathf.Clamp (scrollPosition, -ItemSize, ItemSize);
		slideStartPosition = scrollPosition;
	}

	public override void OnLayout ()
	{
		if (clippingPanel == null) {
			var GO = new GameObject ("ClippingPanel");
			GO.transform.parent = gameObject.transform;
			clippingPanel = GO.AddComponent<ClippingPanel> ();
			clippingPanel.Anchor = new Control.anchor[]{Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE};
		}
		
		gameObject.layer = LayerMask.NameToLayer (clippingPanel.layerName);

		// The animation advances before positioning, so the item uses this frame's scroll.
		if (currentState == state.SLIDE)
			PlaySlideAnimation ();

		if (item == null && ItemCount > 0) {
			UpdateItem (0);
		}
		if (item != null) {
			item.transform.parent = gameObject.transform;
			Utils.SetLayerRecursively (item.gameObject, LayerMask.NameToLayer (clippingPanel.layerName));
			item.gameObject.SetActive (true);

			// Opposite borders get equal and opposite offsets, which shifts the item against
			// scrollPosition without resizing it. For y the offset goes into BorderMax, and for x
			// into BorderMin.
			if (Dimension == 1) {
				item.BorderMax [Dimension] = WholePixel (-scrollPosition);
				item.BorderMin [Dimension] = -WholePixel (-scrollPosition);
			} else {
				item.BorderMin [Dimension] = WholePixel (-scrollPosition);
				item.BorderMax [Dimension] = -WholePixel (-scrollPosition);
			}
		}
	}

	protected void StartSlideAnimation ()
	{
		float target = 0;
		// && binds tighter than ||. A drag must pass half an item, while a swipe needs any
		// movement. With ItemSize 300, a drag to -120 snaps back but a swipe to -5 goes to the
		// previous slide.
		if (scrollPosition < -ItemSize/2 && currentState == state.DRAG || scrollPosition < 0 && currentState == state.SWIPE) {
			if (currentSlide == 0) {
				target = 0;
				targetSlide = currentSlide;
			} else {
				target = -ItemSize;
				targetSlide = currentSlide - 1;
			}
		} else if (scrollPosition > ItemSize/2 && currentState == state.DRAG || scrollPosition > 0 && currentState == state.SWIPE) {
			// On the last slide target stays 0, so the view snaps back.
			if (currentSlide == ItemCount - 1) {
				targetSlide = currentSlide;
			} else {
				target = ItemSize;
				targetSlide = currentSlide + 1;
			}
		} else {
			target = 0;
			targetSlide = currentSlide;
		}
		distanceToSlide = (float)(target) - scrollPosition;
		slideStartPosition = scrollPosition;
		slideAnimation = 0;
		currentState = state.SLIDE;
	}
	protected void PlaySlideAnimation ()
	{
		// The rate grows as the remaining distance shrinks relative to ItemSize, so half an item
		// gets twice the rate of a full one.
		MathLib.MathEx.go_to (ref slideAnimation, slideAnimationTarget, 0.5f * Time.deltaTime / Mathf.Abs (distanceToSlide / ItemSize));

		scrollPosition = slideStartPosition + distanceToSlide * slideAnimation / slideAnimationTarget;

		if (slideAnimation == slideAnimationTarget) {
			// UpdateItem and OnSlideOpen run only when the slide really changes. scrollPosition
			// then resets because the new item sits at rest.
			if (currentSlide < targetSlide) {
				currentSlide = targetSlide;
				UpdateItem (currentSlide);
				if (OnSlideOpen != null)
					OnSlideOpen (currentSlide);
			}
			if (currentSlide > targetSlide) {
				currentSlide = targetSlide;
				UpdateItem (currentSlide);
				if (OnSlideOpen != null)
					OnSlideOpen (currentSlide);
			}
			scrollPosition = 0;
			distanceToSlide = 0;
			currentState = state.NORMAL;
		}
	}
	protected void StopSlideAnimation ()
	{
		distanceToSlide = 0;
		// Marks the animation finished without changing the slide or scrollPosition, so a new drag
		// continues from the current offset.
		slideAnimation = slideAnimationTarget;
		currentState = state.NORMAL;
	}
	public void Init ()
	{
		// Sets the field directly, bypassing the setter, so OnSlideOpen fires even when the slide
		// was already 0.
		currentSlide = 0;
		if (ItemCount > 0) {
			UpdateItem (currentSlide);
		}
		if (OnSlideOpen != null)
			OnSlideOpen (currentSlide);
	}
	public void Clean ()
	{
		if (item != null) {
			Destroy (item.gameObject);
			item = null;
		}
	}

	protected float ItemSize {
		get {
			// With no item the size is 0, which clamps scrollPosition to 0.
			if (item == null)
				return 0;
			if (Dimension == 1)
				return item.get_size ().y;
			else
				return item.get_size ().x;
		}
	}

	protected virtual int ItemCount {
		get {
			return 0;
		}
	}

	protected virtual void UpdateItem (int index)
	{
	}

	public virtual void UpdateButton (int index)
	{
	}

	public virtual void Update ()
	{
	}
}
