/*
 * Runs a panel's open and close lifecycle and the slide or fade that shows its progress. Open and
 * Close start the Will steps only when the panel is not already headed that way. Each Will step
 * starts the shared animation toward 1 or 0 from its current value and registers the matching Did
 * step as the finish callback. Update advances that animation by Time.deltaTime and passes the
 * value to UpdateAppearanceProgress. Events are raised at every step.
 */
using System;
using UnityEngine;

using Evrerel.MathLib;

namespace Evrerel.Interface
{
	public abstract class Panel : Control
	{
        public enum PanelState
        {
            Closed,
            Opened,
            Closing,
            Opening
        }
        
        public const float CLOSED = 0;
        public const float OPENED = 1;
                
        [UnityEngine.SerializeField]
        string	_notificationTag;

        /// <summary>
        /// PanelWidth switches to full screen width once the default width in pixels exceeds this
        /// fraction of Screen.width.
        /// </summary>
        private static float fullScreenKoef = 0.6666667f;

        public static float MaxWidth = 1f;

        public event Action<Panel> OnWillOpen;
		public event Action<Panel> OnDidOpen;
		public event Action<Panel> OnWillClose;
		public event Action<Panel> OnDidClose;

        public string NotificationTag
        {
            get { return _notificationTag; }
        }

        static float? _defaultSize;
        /// <summary>
        /// Computed on first read and cached for all panels: 400 on tablets, 320 otherwise.
        /// </summary>
        static float defaultSize
        {
            get
            {
                if ( _defaultSize == null)
                    _defaultSize = Device.IsTablet ? 400 : 320;
                
                return (float)_defaultSize;
            }
        }

        public Panel.PanelState State	{ get; private set; }

        /// <summary>
        /// Static, so the count is shared by every panel and a higher OpenOrder always means a
        /// later opening.
        /// </summary>
        static int openCount;

        /// <summary>
        /// Counts the openings: the panel opened last is on top of the others.
        /// </summary>
        public int OpenOrder { get; private set; }

        [UnityEngine.SerializeField]
        protected float _openingTime = 0.25f;
	    protected AnimatedFloat _animation = new AnimatedFloat();
        
	    public virtual void Update()
	    {
		    float animationState = _animation.Update( Time.deltaTime );
            UpdateAppearanceProgress(animationState);
	    }

	    public bool IsOpened	{ get { return State == PanelState.Opened; } }
	    public bool IsClosed	{ get { return State == PanelState.Closed; } }
	    public bool IsOpening	{ get { return State == PanelState.Opening; } }
	    public bool IsClosing	{ get { return State == PanelState.Closing; } }
	    public bool IsAnimating	{ get { return IsOpening || IsClosing; } }

        public void Open()
	    {
		    if(!IsOpened && !IsOpening)
                WillOpen();
	    }

		public virtual void WillOpen()
		{
			State = PanelState.Opening;
			// Pre-increment, so the first opening gets 1.
			OpenOrder = ++openCount;
			// The open panel takes the taps on it, so none falls through to what lies under it.
			mouseControl = true;

			SetActive(true);

            InitSize();
            // Applies progress 0 so the panel starts from its closed look before Update applies
            // animation values.
            InitAppearance();

			// Set before starting, replacing any pending DidClose when a closing panel is
			// reopened.
			_animation.OnFinish = DidOpen;
			// Starting from Current lets an interrupted close reverse from its present position
			// instead of jumping.
			_animation.StartAnimation( 
                OPENED, 
				_animation.Current, 
				Curve.NonLinear, _openingTime );

		    Extensions.Raise(OnWillOpen, this);
		}

		public virtual void DidOpen()
		{
			State = PanelState.Opened;

            Extensions.Raise(OnDidOpen, this);
		}

		public virtual void WillClose()
		{
			State = PanelState.Closing;

			_animation.OnFinish = DidClose;
			_animation.StartAnimation( 
				CLOSED, 
				_animation.Current, 
				Curve.NonLinear, _openingTime );

		    Extensions.Raise(OnWillClose, this);
		}

		public virtual void DidClose()
		{
			State = PanelState.Closed;

			// Deactivation waits for the close animation to finish, since DidClose is its finish
			// callback.
			SetActive(false);

            Extensions.Raise(OnDidClose, this);
		}


        public virtual void OnBackButtonPressed()
        {
            Close();
        }

        public virtual void Close()
		{
			// A panel that is still opening can be closed, which reverses its animation.
			if(!IsClosing && !IsClosed)
                WillClose();
		}

        public enum PanelAnchorType { Left, Right, Full, Custom };
        
        public virtual PanelAnchorType PanelAnchorX
        {
            get
            {
                // Only the horizontal anchor (index 0) decides the slide direction.
                if (Anchor[0] == anchor.BOTH_SIDE)
                    return PanelAnchorType.Full;
                if (Anchor[0] == anchor.MIN_SIDE)
                    return PanelAnchorType.Left;
                if (Anchor[0] == anchor.MAX_SIDE)
                    return PanelAnchorType.Right;
                return PanelAnchorType.Custom;
            }
        }

        public virtual void InitSize()
        {
            switch (PanelAnchorX)
            {
                case PanelAnchorType.Left:
                    // Adds the safe-zone inset on the anchored side, divided by PixelScale to turn
                    // pixels into design units.
                    DesignSize.x = PanelWidth + SafeZones.GetInterfaceSafeZoneInsets().left / PixelScale;
                    break;
                case PanelAnchorType.Right:
                    DesignSize.x = PanelWidth + SafeZones.GetInterfaceSafeZoneInsets().right / PixelScale;
                    break;
                default:
                    break;
            }
        }
        public virtual void UpdateAppearanceProgress(float animationState)
        {
            PanelAnchorType anchorX = PanelAnchorX;
            var panelWidth = PanelWidth;
            switch (anchorX)
            {
                case PanelAnchorType.Left:
                    // Slides the left edge off screen: with width 320, state 0 gives -320
                    // (hidden), 0.5 gives -160 and 1 gives 0.
                    BorderMin = new Vector2((animationState - 1) * panelWidth, BorderMin.y);
                    break;
                case PanelAnchorType.Right:
                    // The right-anchored panel offsets its max border the same way.
                    BorderMax = new Vector2((animationState - 1) * panelWidth, BorderMax.y);
                    break;
                case PanelAnchorType.Full:
                    // Full-width panels fade instead of sliding.
                    alpha = animationState;
                    break;
                default:
                    break;
            }
        }

        public virtual bool NeedRedraw(float animationState)
        {
            // True only for custom anchoring, which UpdateAppearanceProgress does not handle.
            if (PanelAnchorX == PanelAnchorType.Custom)
                return true;
            return false;
        }
        
        public virtual void InitAppearance()
        {
            UpdateAppearanceProgress(0);
        }
        
        public static float PanelWidth
        {
            get
            {
                float width = defaultSize;
                float pixelScale = Utils.PixelScale(0);
                // Example: tablet width 400 at pixel scale 2 is 800 px; on a 1080 px screen the
                // threshold is 720, so width becomes 540.
                if (width * pixelScale > Screen.width * fullScreenKoef)
                    width = (int)(Screen.width / pixelScale);
                // MaxWidth caps the result as a fraction of screen width; at 1 the example above
                // stays 540.
                return Mathf.Min(MaxWidth * Screen.width/ pixelScale, width);
            }
        }
        
        public virtual void OnDestroy()
        {
        }
    }
}
