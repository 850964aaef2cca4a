/*
 * Pads a control's borders by the device's interface safe-zone insets on chosen edges. Each edge
 * is forced on or off by its ForcedState, or else follows an automatic flag. That flag is true
 * only when the parent rectangle touches that screen edge and the control is anchored to that
 * side. OnLayout caches the parent's position and size and the screen size, and only when one of
 * them changes does it rerun UpdateAutomatic and then UpdateBorders. The order matters because
 * UpdateBorders reads the flags that UpdateAutomatic sets.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.Interface
{
    public class SafeZoneControl : Control
    {
        public enum ForcedState
        {
            NotForced, 
            ForcedEnabled,
            ForcedDisabled,
        }
    
        [SerializeField]
        private bool _automatic;
        [SerializeField]
        private ForcedState _forcedLeftSafeZone;
        [SerializeField]
        private ForcedState _forcedRightSafeZone;
        [SerializeField]
        private ForcedState _forcedTopSafeZone;
        [SerializeField]
        private ForcedState _forcedBottomSafeZone;
        
        private bool _leftSafeZoneEnabled;
        private bool _rightSafeZoneEnabled;
        private bool _topSafeZoneEnabled;
        private bool _bottomSafeZoneEnabled;
        private float? _screenWidth;
        private float? _screenHeight;
        private Vector2? _parentPosition;
        private Vector2? _parentSize;

        /// <summary>
        /// Turns NotForced into null so that UpdateBorders can fall back to the automatic flag with
        /// ??.
        /// </summary>
        private static bool? ToNullableBool(ForcedState value)
        {
            if (value == ForcedState.ForcedEnabled)
                return true;
            else if (value == ForcedState.ForcedDisabled)
                return false;

            return null;
        }
        
        public bool Automatic
        {
            get { return _automatic; }
            set
            {
                // Assigning the current value returns early, so the insets are not read again.
                if(_automatic == value)
                    return;
            
                _automatic = value;
                UpdateAutomatic();
                UpdateBorders();
            }
        }

        /// <summary>
        /// A forced state changes only the borders and leaves the automatic flags as they are.
        /// </summary>
        public ForcedState ForcedLeftSafeZone
        {
            get { return _forcedLeftSafeZone; }
            set
            {
                if(_forcedLeftSafeZone == value)
                    return;
            
                _forcedLeftSafeZone = value;
                UpdateBorders();
            }
        }

        public ForcedState ForcedRightSafeZone
        {
            get { return _forcedRightSafeZone; }
            set
            {
                if(_forcedRightSafeZone == value)
                    return;
            
                _forcedRightSafeZone = value;
                UpdateBorders();
            }
        }
        
        public ForcedState ForcedTopSafeZone
        {
            get { return _forcedTopSafeZone; }
            set
            {
                if(_forcedTopSafeZone == value)
                    return;
            
                _forcedTopSafeZone = value;
                UpdateBorders();
            }
        }
        
        public ForcedState ForcedBottomSafeZone
        {
            get { return _forcedBottomSafeZone; }
            set
            {
                if(_forcedBottomSafeZone == value)
                    return;
            
                _forcedBottomSafeZone = value;
                UpdateBorders();
            }
        }

        public override void OnLayout()
        {
            bool parentChanged = false;
            bool screenChanged = false;

            var parent = base.parent;
            // Without a parent nothing is measured, so the caches stay unset and no borders are
            // recomputed.
            if (parent == null)
                return;

            var parentSize = parent.get_size(false);
            var parentPosition = parent.position;
            // On the first pass the caches are null, so this always counts as a change.
            if (!_parentPosition.HasValue || parentPosition != _parentPosition || 
                !_parentSize.HasValue || parentSize != _parentSize)
            {
                _parentPosition = parentPosition;
                _parentSize = parentSize;
                parentChanged = true;
            }

            var screenWidth = Screen.width;
            var screenHeight = Screen.height;
            if (_screenWidth != screenWidth || !_screenWidth.HasValue ||
                _screenHeight != screenHeight || !_screenHeight.HasValue)
            {
                _screenWidth = screenWidth;
                _screenHeight = screenHeight;
                screenChanged = true;
            }

            // When neither the parent nor the screen changed, the insets are not read again this
            // frame.
            if (parentChanged || screenChanged)
            {
                UpdateAutomatic();
                UpdateBorders();
            }
        }

        private void UpdateBorders()
        {
            // Insets are divided by PixelScale to turn them into design units. For example, a top
            // inset of 132 with PixelScale 3 gives BorderMax.y = 44.
            var insets = SafeZones.GetInterfaceSafeZoneInsets();

            // A forced state wins. NotForced falls back to the flag from UpdateAutomatic, which
            // stays false until Automatic has computed it.
            var enabled = ToNullableBool(ForcedLeftSafeZone) ?? _leftSafeZoneEnabled;
            BorderMin.x = enabled ? insets.left / PixelScale : 0;

            enabled = ToNullableBool(ForcedRightSafeZone) ?? _rightSafeZoneEnabled;
            BorderMax.x = enabled ? insets.right / PixelScale : 0;

            enabled = ToNullableBool(ForcedTopSafeZone) ?? _topSafeZoneEnabled;
            // Top goes into BorderMax.y and bottom into BorderMin.y, matching the upward y used by
            // the top test in UpdateAutomatic.
            BorderMax.y = enabled ? insets.top / PixelScale : 0;

            enabled = ToNullableBool(ForcedBottomSafeZone) ?? _bottomSafeZoneEnabled;
            BorderMin.y = enabled ? insets.bottom / PixelScale : 0;
        }

        private void UpdateAutomatic()
        {
            if (!Automatic)
                return;

            // Needs one completed OnLayout pass to fill the caches. Until then the flags keep
            // their values.
            if(!_parentPosition.HasValue || !_parentSize.HasValue || !_screenWidth.HasValue || !_screenHeight.HasValue)
                return;
        
            // The code treats the parent position as an offset from the screen centre. Example:
            // screen width 1000, position x -300 and size x 400 give centre x 200 and half-width
            // 200. The left edge is then at 0, so leftEnabled is true.
            var controlCenter = new Vector2(Screen.width, Screen.height) * 0.5f + _parentPosition.Value;
            var controlSize = _parentSize.Value * 0.5f;

            var leftEnabled = controlCenter.x - controlSize.x <= float.Epsilon;
            // The left inset applies only when the control is anchored to MIN_SIDE or BOTH_SIDE on
            // x and the parent reaches the left screen edge.
            _leftSafeZoneEnabled = (Anchor[0] == anchor.BOTH_SIDE || Anchor[0] == anchor.MIN_SIDE) && leftEnabled;
			
            var rightEnabled = controlCenter.x + controlSize.x >= _screenWidth.Value - float.Epsilon;
            _rightSafeZoneEnabled = (Anchor[0] == anchor.BOTH_SIDE || Anchor[0] == anchor.MAX_SIDE) && rightEnabled;
			
            // Top pairs with MAX_SIDE on axis 1, and bottom with MIN_SIDE.
            var topEnabled = controlCenter.y + controlSize.y >= _screenHeight.Value - float.Epsilon;
            _topSafeZoneEnabled = (Anchor[1] == anchor.BOTH_SIDE || Anchor[1] == anchor.MAX_SIDE) && topEnabled;
			
            var bottomEnabled = controlCenter.y - controlSize.y <= float.Epsilon;
            _bottomSafeZoneEnabled = (Anchor[1] == anchor.BOTH_SIDE || Anchor[1] == anchor.MIN_SIDE) && bottomEnabled;
        }
    }
}
