/*
 * Shows one StoreEntry in detail: a video, a title, a description, and an action button whose
 * caption follows the entry's state. LoadData creates the action button on first use and moves
 * event subscriptions from the previous entry to the new one. It fills in the content, hides the
 * button when the device does not support the item or when in plain mode, and flags a relayout.
 * OnLayout recomputes heights when the size changes or a relayout is pending, and then raises
 * OnRelayout. Entry events refresh the caption until the entry is replaced or the control is
 * destroyed.
 */
using System;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class SWStoreItemDescription : Control
    {
        [SerializeField] SWStoreItemMovie movie;
        [SerializeField] SpriteText itemTitle;
        [SerializeField] Control titleControl;
        [SerializeField] StoreButton actionButton;
        [SerializeField] SpriteText itemDescription;
        [SerializeField] GameObject buttonPrefab;
        [SerializeField] float Y_SPACE;
        public Action OnRelayout;

        bool needRelayout;
        StoreEntry se;
        bool isPlain;
        Vector2 prevSize = Vector2.zero;

        public override void Awake()
        {
            base.Awake();
        }

        void OnDestroy()
        {
            // Passing null unsubscribes from the current entry. Nothing is touched if no entry was
            // ever loaded.
            ResetStoreEntryDelegates(null);
        }

        void InitButtons()
        {
            GameObject actionButtonObject = UnityEngine.Object.Instantiate(buttonPrefab) as GameObject;
            // The button hangs under the movie, anchored to its centre and minimum side, and
            // offset by Y_SPACE.
            actionButtonObject.transform.parent = movie.transform;
            actionButton = actionButtonObject.GetComponent<StoreButton>();
            // Its caption is fitted to the parent's width before the button is first laid out.
            actionButton.parent = movie;
            actionButton.Anchor = new[] {anchor.CENTER, anchor.MIN_SIDE};
            actionButton.name = "ActionButton-Description";
            actionButton.transform.localPosition = Vector3.back;
            actionButton.BorderMin.y = Y_SPACE;
            // This colourises the whole subtree, including the button that was just created.
            UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
        }

        #region API

        public void LoadData(StoreEntry se, bool plain)
        {
            isPlain = plain;

            // The button must exist before ResetStoreEntryDelegates, which subscribes its Clicked
            // event. A button assigned in the inspector skips creation.
            if (actionButton == null)
                InitButtons();

            // The old entry is unsubscribed first, so reloading never leaves handlers attached to
            // two entries or doubled on one entry.
            ResetStoreEntryDelegates(se);

            movie.Load(se.VideoTag);
            itemTitle.Text = se.title;
            itemDescription.Text = se.description;
            StoreUtils.UpdateStoreButton(actionButton, se, true);

            // Plain mode hides the button whether or not the item is supported.
            bool unavailable = StoreProvider.Instance.UnsupportedByDevice(se.inappID) || plain;
            actionButton.SetActive(!unavailable);

            titleControl.SetActive(!plain);

            OnRelayout.Raise();
            // OnRelayout fires now and again after the next layout pass, once the heights are
            // known.
            needRelayout = true;
        }

        public override void OnLayout()
        {
            base.OnLayout();

            Vector2 parentSize = size;

            // While the width is zero, nothing is sized and needRelayout stays set until a real
            // width arrives.
            if (parentSize.x > 0)
            {
                if (prevSize != parentSize || needRelayout)
                {
                    float availableWidth = parentSize.x;
                    // Example: a width of 400 gives a 4:3 movie 300 high. The description then
                    // starts 300 + Y_SPACE down, and the total height is 300 + the description
                    // height + Y_SPACE.
                    movie.DesignSize.y = availableWidth * 3.0f / 4.0f;
                    itemDescription.SetExpectedWidth(availableWidth);
                    itemDescription.BorderMax.y = movie.DesignSize.y + Y_SPACE;
                    DesignSize.y = movie.DesignSize.y + itemDescription.DesignSize.y + Y_SPACE;

                    OnRelayout.Raise();

                    prevSize = parentSize;
                    needRelayout = false;
                }
            }
        }

        public float Space
        {
            get
            {
                // This returns the height computed by the last relayout in OnLayout.
                return DesignSize.y;
            }
        }

        #endregion

        #region events

        void ResetStoreEntryDelegates(StoreEntry entry)
        {
            if (se != null)
            {
                actionButton.Clicked -= se.PerformAction;
                se.ProgressChanged -= ProgressChanged;
                se.StateChanged -= StateChanged;
                se.SellPriceChanged -= SellPriceChanged;
            }
            se = entry;
            if (se != null)
            {
                actionButton.Clicked += se.PerformAction;
                se.ProgressChanged += ProgressChanged;
                se.StateChanged += StateChanged;
                se.SellPriceChanged += SellPriceChanged;
            }
        }

        void StateChanged(StoreEntry entry)
        {
            // In plain mode, state changes leave the button alone.
            if (!isPlain)
            {
                StoreUtils.UpdateStoreButton(actionButton, se, false);
            }
        }

        void ProgressChanged(StoreEntry entry, float progress)
        {

            // Progress updates the caption only while the button is in the Download state.
            if (se.ButtonState == StoreActionButtonState.Download)
            {
                actionButton.SetCaption(StoreUtils.GetButtonCaption(se), true);
            }
        }

        void SellPriceChanged(StoreEntry entry)
        {
            // The price refreshes the caption only for entries in Buy unlock mode whose button is
            // in the Buy state.
            if (se.UnlockMode == UnlockMode.Buy && se.ButtonState == StoreActionButtonState.Buy)
            {
                actionButton.SetCaption(StoreUtils.GetButtonCaption(se), true);
            }
        }
        #endregion

    }
}
