/*
 * Lays out a bundle entry: its title, a list of the titles of its children, and a bottom button.
 * After the base layout, it fits the title to its own width and sizes the list to its full
 * content. Its own height is then derived from the list and the bottom button, and the bottom
 * button is placed under the list.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class SWStoreItemBundle : Control
    {
        [SerializeField] SpriteText title;
        [SerializeField] SWStoreItemBundleList list;
        [SerializeField] SWStoreBundleButton bottom;
        [SerializeField] Button detailButton;

        public Action OnDetailButtonClicked;
        
        public void LoadData(StoreEntry main)
        {
            title.Text = main.title;

            bottom.LoadData(main);
            list.ReloadData(main);
            // Each load replaces the click handler, which raises OnDetailButtonClicked only when
            // the button is pressed.
            detailButton.OnButtonClick = (_) => OnDetailButtonClicked.Raise();
        }

        public override void OnLayout()
        {
            base.OnLayout();

            float parentWidth = this.size.x;
            title.SetExpectedWidth(parentWidth);
            title.DesignSize.x = parentWidth - title.BorderMax.x - title.BorderMin.x;

            list.DesignSize.y = list.TotalSpace;

            // Example: with a list 200 high, a border of 16 and an active bottom 60 high, the
            // height is 276. With the bottom inactive, it is 216.
            float b = this.bottom.isActiveAndEnabled ? this.bottom.DesignSize.y : 0f;
            this.DesignSize.y = list.DesignSize.y + list.BorderMax.y + b;

            // Adjust bottom sizes
            bottom.BorderMax.y = list.DesignSize.y + list.BorderMax.y;


        }
    }
}
