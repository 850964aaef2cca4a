/*
 * Combines a user on/off choice with a set of named blocks. The effective IsOn value is true only
 * when the user turned it on and no block is held. UpdateBlock and the IsUserOn setter both record
 * IsOn before changing anything. They raise Changed only when that effective value flips.
 */
using System;
using System.Collections.Generic;

namespace Evrerel.StarWalk
{
    public class BlockableState
    {
        public event Action Changed;
        
        private bool _isUserOn;
        /// <summary>
        /// Block names are kept distinct, because UpdateBlock ignores adding a name already present
        /// and removing one that is absent.
        /// </summary>
        private readonly List<string> _blocks = new List<string>();

        public BlockableState(bool isSelected)
        {
            // Going through the property runs the change check, but no handler can be attached yet
            // during construction.
            IsUserOn = isSelected;
        }

        public bool IsBlocked{ get { return _blocks.Count > 0;} }

        public void UpdateBlock(string block, bool add)
        {
            var wasOn = IsOn;
            bool contains = _blocks.Contains(block);
            if (add && !contains)
            {
                _blocks.Add(block);
            }
            else if (!add && contains)
            {
                _blocks.Remove(block);
            }
            // For example, with the user on, adding the first block turns IsOn off and raises
            // Changed, while adding a second block raises nothing.
            CheckIfChanged(wasOn);
        }
        
        public bool IsUserOn
        {
            get { return _isUserOn; }
            set
            {
                var wasOn = IsOn;
                _isUserOn = value;
                CheckIfChanged(wasOn);
            }
        }

        public bool IsOn{ get { return IsUserOn && !IsBlocked; } }

        private void CheckIfChanged(bool wasOn)
        {
            if (wasOn != IsOn && Changed != null)
            {
                Changed();
            }
        }
    }
}
