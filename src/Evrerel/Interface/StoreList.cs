/*
 * A store list that draws its sections for the tab at tabIndex from StoreProvider and destroys
 * every item it scrolls out. Whenever its size changes, it recomputes the bottom inset, rebuilds
 * its content and jumps to the first item before the base layout runs.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreList : ListControl
    {
        public int tabIndex = 0;

        Vector2 prevSize = Vector2.zero;

        public override int SectionCount()
        {
            return StoreProvider.Instance.GetSectionsCount(tabIndex);
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            return true;
        }

        public override void OnLayout()
        {
            Vector2 parentSize = size;
            // prevSize starts at zero, so the first nonzero size always triggers a rebuild.
            if (prevSize != parentSize)
            {
                prevSize = parentSize;

                // The safe-zone inset is divided by PixelScale to turn it into interface units.
                maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
                ResetContent();
                ScrollToItem(0, 0, false);
            }

            base.OnLayout();
        }


    }
}
