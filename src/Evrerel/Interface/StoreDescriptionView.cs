/*
 * Shows the detail page of one store entry: a movie frame, a description, an action button for the
 * entry, an optional bundle button for its parent entry, and a remove button. LoadData picks the
 * entry and its enabled parent bundle, and rewires button clicks and entry events to them. Those
 * events then refresh the button states, progress and prices. OnLayout sizes the movie frame from
 * the available area through SetMovieBorderSize. It then places every control differently for
 * landscape (movie at the left, description to its right) and portrait (movie, description and
 * button stacked, bundle controls at the bottom edge).
 */
using System;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;

namespace Evrerel.Interface
{
    public class StoreDescriptionView  : StoreDescriptionViewBase {

        /// <summary>
        /// Created in Awake from a prefab, not assigned in the scene; it is bound to the entry
        /// being shown.
        /// </summary>
        private StoreActionButton actionButton;
        /// <summary>
        /// Bound to the parent bundle entry, if there is one; it is shown only when a bundle
        /// purchase makes sense.
        /// </summary>
        private StoreActionButton actionButtonBundle;
        [SerializeField]
        private Control movieBorder;
        [SerializeField]
        private Control safeZoneControl;

        /// <summary>
        /// Horizontal margin unit for landscape. The movie sits one unit in, the description three
        /// units past the movie, and one unit is left at the right edge.
        /// </summary>
        private float X_SPACE;
        private float Y_BORDER_SPACE;

        public float MOVIE_BORDER = 4f;
        public int TEXT_BORDER_TOP_PORTRAIT = 8;
        public int BUTTON_BORDER_TOP_PORTRAIT = 8;
        public int BUNDLE_BORDER_BOTTOM = 4;
        private static float MOVIE_WIDTH_COEF_PHONE = 0.47f;
        private static float MOVIE_WIDTH_COEF_TABLET = 0.44f;
        public float MOVIE_SCREEN_WIDTH;
        public float MOVIE_SCREEN_HEIGHT;

        private float DescriptionFontCoef
        {
            get
            {
                return StoreHelper.IsTablet || !StoreUtils.IsPortrait ? 0.6f : 0.5f;
            }
        }

        private static float BUY_BUNDLE_FONT_COEF = 0.6f;
        private static float BUTTON_FONT_COEF = 0.8f;

        /// <summary>
        /// With the phone coefficient of 0.47 this is (0.5 - 0.47) * 2 / 3 = 0.02 of the screen
        /// width.
        /// </summary>
        private static float MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE = (0.5f - MOVIE_WIDTH_COEF_PHONE) * 2 / 3;
        private static float MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET = (0.5f - MOVIE_WIDTH_COEF_PHONE) * 2 / 3;
        private static float ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION = 32;
        private static float BUNDLE_BUTTON_CORNER_BORDER = 4;
        private static float NAVIGATION_HEIGHT = 32;

        public override void Awake()
        {
            // All three buttons are parented under safeZoneControl when it is set, so their
            // anchors resolve inside that area rather than the whole view.
            var buttonPrefab = Resources.Load("Prefabs/Interface/Store/StoreActionButton");
            GameObject button = (GameObject)Instantiate(buttonPrefab);
            button.transform.parent = (safeZoneControl ?? this).transform;
            actionButton = button.GetComponent<StoreActionButton>();
            actionButton.Anchor = new[]{ Control.anchor.CENTER, Control.anchor.MIN_SIDE }; 
            actionButton.OpenText = Localization.Localize("Open","store");
            actionButton.MinWidth = (float)170f;
            actionButton.name = "ActionButton";


            button = (GameObject)Instantiate(buttonPrefab);
            button.transform.parent = (safeZoneControl ?? this).transform;
            actionButtonBundle = button.GetComponent<StoreActionButton>();
            actionButtonBundle.MinWidth = (float)170f;
            actionButtonBundle.name = "ActionButtonBundle";

            var textButtonPrefab = Resources.Load("Prefabs/Interface/Buttons/TextButton");
            button = (GameObject)Instantiate(textButtonPrefab);
            button.transform.parent = (safeZoneControl ?? this).transform;
            removeButton = button.GetComponent<TextButton>();
            // The remove button takes its anchors from the bundle button; OnLayout does this again
            // after the bundle anchors change.
            removeButton.Anchor = actionButtonBundle.Anchor;
            ((TextButton)removeButton).Text = Localization.Localize("Remove", "store");
            ((TextButton)removeButton).Color = new Color(0, 1, 1, 1);

            // Serialized references win; otherwise the children are looked up by name. itemImage
            // is searched inside movieBorder, so movieBorder must be found first.
            if (movieBorder == null)
                movieBorder = this.GetChild<Control> ("MovieBorder", false);
            if (itemImage == null)
                itemImage = movieBorder.GetChild<Sprite> ("MovieTexture", false);
            if (itemDescription == null)
                itemDescription = this.GetChild<SpriteText> ("ItemDescription", false);

            // For example, with a 1280 px wide screen and a PixelScale of 1, this is 0.02 * 1280 =
            // 25.6 before WholePixel rounds it.
            X_SPACE = WholePixel((StoreHelper.IsTablet ? MOVIE_BORDER_LEFT_LANDSCAPE_COEF_TABLET : MOVIE_BORDER_LEFT_LANDSCAPE_COEF_PHONE) * Screen.width / PixelScale);
            // Runs last, after the child controls and X_SPACE are ready.
            base.Awake ();
        }

        private void StateChanged(StoreEntry se)
        {
            // The two checks are independent, so an entry that is both the main entry and the
            // bundle refreshes both buttons.
            if (se == _se)
            {
                StoreUtils.UpdateActionButton(actionButton, _se, false);
                UpdateRemove();
            }
            if (se == _se_secondary)
                StoreUtils.UpdateActionButton(actionButtonBundle, _se_secondary, false);
        }

        private void ProgressChanged(StoreEntry se, float progress)
        {
            // Only the main entry's progress is shown; the bundle's progress events are never
            // subscribed.
            if (se == _se)
                actionButton.SetProgress(progress, se.PrevInstalled);
        }

        private void SellPriceChanged(StoreEntry se)
        {
            StoreActionButton button = null;
            if (se == _se)
                button = actionButton;
            else if (se == _se_secondary)
                button = actionButtonBundle;

            if (button == null)
                return;

            // The price label is used only for plain purchases; entries with an unlock mode keep
            // the buy text they already have.
            if (se.UnlockMode == UnlockMode.Undefined)
                button.BuyText = se.SellPrice;
        }

        /// <summary>
        /// Handlers are removed from the old entries before the fields are replaced. Otherwise the
        /// buttons would keep calling the old entry's PerformAction, and its events would keep
        /// updating this view. The remove button follows only the main entry.
        /// </summary>
        protected override void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newBundleEntry)
        {
            if (_se != null)
            {
                actionButton.Clicked -= _se.PerformAction;
                _se.ProgressChanged -= ProgressChanged;
                _se.StateChanged -= StateChanged;
                _se.SellPriceChanged -= SellPriceChanged;
                removeButton.OnButtonClick -= OnRemoveClick;
            }
            _se = newEntry;
            if (_se != null)
            {
                actionButton.Clicked += _se.PerformAction;
                _se.ProgressChanged += ProgressChanged;
                _se.StateChanged += StateChanged;
                _se.SellPriceChanged += SellPriceChanged;
                removeButton.OnButtonClick += OnRemoveClick;
            }
            if (_se_secondary != null)
            {
                actionButtonBundle.Clicked -= _se_secondary.PerformAction;
                _se_secondary.StateChanged -= StateChanged;
                _se_secondary.SellPriceChanged -= SellPriceChanged;
            }
            _se_secondary = newBundleEntry;
            if (_se_secondary != null)
            {
                actionButtonBundle.Clicked += _se_secondary.PerformAction;
                _se_secondary.StateChanged += StateChanged;
                _se_secondary.SellPriceChanged += SellPriceChanged;
            }
        }

        public override void LoadData(StoreEntry data)
        {
            StoreEntry bundleEntry = null;
            // A parentIndex of -1 means no bundle. A disabled bundle entry is treated the same as
            // having none.
            if (data.parentIndex != -1)
            {
                bundleEntry = StoreProvider.Instance.GetStoreEntryByIndex(data.parentIndex);
                if (!bundleEntry.enabled)
                    bundleEntry = null;
            }
            // Must run before the rest of the method, which reads _se and _se_secondary.
            ResetStoreEntryDelegates(data, bundleEntry);

            itemDescription.SetExpectedWidthAndHeight(DescriptionWidth, DescriptionHeightLimit);
            itemDescription.Text = FormatString(_se.description);

            StoreUtils.SetStoreButtonWithStoreEntry(actionButton, _se);
            actionButton.SetProgress(data.Progress, data.PrevInstalled);

            // Hides the bundle button when there is no bundle; OnLayout later narrows visibility
            // further by purchase state.
            actionButtonBundle.SetActive(_se_secondary != null);
            if (_se_secondary != null)
            {
                StoreUtils.SetStoreButtonWithStoreEntry(actionButtonBundle, _se_secondary);
                buyBundleMessage.Text = Localization.Localize("BUNDLE_BUTTON", "store").Replace("%bundle_name%",_se_secondary.title);
            }

            // The background is shown only when SetTexture reports that it loaded a texture for
            // this entry's ID.
            skeletonBackground.gameObject.SetActive(skeletonBackground.SetTexture("Textures/Interface/Store/Skeletons", data.inappID));

            UpdateRemove();

            LoadMovie();

            bool isUnsupportedByDevice = StoreProvider.Instance.UnsupportedByDevice(_se.inappID);
            // Uses activeSelf so that a button already hidden stays hidden; a device that does not
            // support the entry always hides it.
            actionButton.SetActive(!isUnsupportedByDevice && actionButton.gameObject.activeSelf);
        }

        public override void LoadData(StoreEntry data, StoreEntry secondaryData)
        {
            Debug.Log("StoreDescriptionView.LoadData(,): Not implemented. ");
        }

        private void SetMovieBorderSize()
        {
            var parentSize = (safeZoneControl ?? this).size;

            if (!StoreUtils.IsPortrait || StoreHelper.IsTablet)
            {
                // The longer side of the area, capped at 16/9 of the shorter side. For example, a
                // 1024x768 tablet gives min(1024, 1365.3) = 1024, so the width is 0.44 * 1024 =
                // 450.56 and the height is 337.92.
                float size = Mathf.Min(Mathf.Max(parentSize.x, parentSize.y), Mathf.Min(parentSize.x, parentSize.y) * 16 / 9);
                MOVIE_SCREEN_WIDTH = ((StoreHelper.IsTablet) ? MOVIE_WIDTH_COEF_TABLET : MOVIE_WIDTH_COEF_PHONE) * size;

            }
            else
            {
                // Portrait phones use 96% of the shorter side.
                MOVIE_SCREEN_WIDTH = 0.96f * Mathf.Min(parentSize.x, parentSize.y);
            }

            // The movie frame is always 4:3, and MOVIE_BORDER is added on each side.
            MOVIE_SCREEN_HEIGHT = MOVIE_SCREEN_WIDTH * 3 / 4;
            movieBorder.DesignSize.y = WholePixel(MOVIE_SCREEN_HEIGHT + 2 * MOVIE_BORDER);
            movieBorder.DesignSize.x = WholePixel(MOVIE_SCREEN_WIDTH + 2 * MOVIE_BORDER);
            // The top offset of the movie frame, less the navigation bar: 38 on a portrait tablet,
            // 2 on a portrait phone, 28 on a landscape tablet and 0 on a landscape phone.
            movieBorder.BorderMax.y = ((StoreUtils.IsPortrait) ? (StoreHelper.IsTablet ? 70 : 34) : (StoreHelper.IsTablet ? 60 : 32)) - NAVIGATION_HEIGHT;

            actionButton.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            // Buttons are 32 high, at least 96 wide, and have text of 0.8 * 32 = 25.6 before
            // WholePixel.
            actionButton.MinWidth = 3 * actionButton.DesignSize.y;
            actionButton.CharacterSize = WholePixel(BUTTON_FONT_COEF * actionButton.DesignSize.y);
            actionButtonBundle.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            actionButtonBundle.MinWidth = 3 * actionButtonBundle.DesignSize.y;
            actionButtonBundle.CharacterSize = WholePixel(BUTTON_FONT_COEF * actionButtonBundle.DesignSize.y);
            ((TextButton)removeButton).Height = ITEM_BUY_BUTTON_HEIGHT_DESCRIPTION;
            ((TextButton)removeButton).MinWidth = 3 * ((TextButton)removeButton).Height;
            ((TextButton)removeButton).CharacterSize = WholePixel(BUTTON_FONT_COEF * ((TextButton)removeButton).Height);
            buyBundleMessage.DesignSize.x = movieBorder.DesignSize.x;
            buyBundleMessage.BaseCharacterSize = WholePixel(BUY_BUNDLE_FONT_COEF * actionButtonBundle.CharacterSize);
            // The description and bundle message text sizes are derived from the bundle button's
            // text size, so that size has to be set first.
            itemDescription.BaseCharacterSize =  WholePixel(DescriptionFontCoef * actionButtonBundle.CharacterSize);
        }

        public override void OnLayout()
        {
            // The bundle offer appears only if both entries are still purchasable and the main
            // action button is visible.
            var hasBundle = _se_secondary != null && _se_secondary.State == StoreState.Purchasable && _se.State == StoreState.Purchasable && actionButton.gameObject.activeSelf;

            actionButtonBundle.SetActive(hasBundle);
            buyBundleMessage.SetActive(hasBundle);
            itemImage.BorderMax = new Vector2(MOVIE_BORDER, MOVIE_BORDER);
            itemImage.BorderMin = new Vector2(MOVIE_BORDER, MOVIE_BORDER);
            // Must come before the anchoring below and before the DescriptionWidth and
            // DescriptionHeightLimit calls, because they all read the movie frame and button sizes
            // it sets.
            SetMovieBorderSize();

            itemDescription.SetExpectedWidthAndHeight(DescriptionWidth, DescriptionHeightLimit);

            // Snaps the frame width down to a multiple of 4; for example, 459 becomes 456.
            if (movieBorder.DesignSize.x % 4 != 0)
                movieBorder.DesignSize.x -= movieBorder.DesignSize.x % 4;

            if (!StoreUtils.IsPortrait)
            {
                movieBorder.Anchor[0] = Control.anchor.MIN_SIDE;
                movieBorder.BorderMin.x = X_SPACE;

                itemDescription.Anchor[0] = Control.anchor.BOTH_SIDE;
                // Left edge = movie width + 3 * X_SPACE and right edge = X_SPACE. Together with
                // the movie's X_SPACE offset, this gives the width that DescriptionWidth computes:
                // area width - 4 * X_SPACE - movie width.
                itemDescription.BorderMin.x = movieBorder.DesignSize.x + 3 * X_SPACE;
                itemDescription.BorderMax.x = X_SPACE;
                itemDescription.BorderMax.y = movieBorder.BorderMax.y;
                itemDescription.DesignSize.y = WholePixel(itemDescription.DesignSize.y);

                var parentSize = (safeZoneControl ?? this).size;
                actionButton.Anchor[0] = Control.anchor.MAX_SIDE;
                actionButton.Anchor[1] = Control.anchor.MIN_SIDE;
                // Centres the button vertically in the height left over after the movie frame and
                // its offset.
                actionButton.BorderMin.y = WholePixel((parentSize.y - movieBorder.DesignSize.y - movieBorder.BorderMax.y - actionButton.DesignSize.y)/2f);
                // Anchored to the right side; this offset centres the button under the description
                // column.
                actionButton.BorderMax.x = WholePixel(itemDescription.BorderMax.x + itemDescription.size.x/2f - actionButton.DesignSize.x/2);

                actionButtonBundle.Anchor[0] = Control.anchor.MIN_SIDE;
                actionButtonBundle.Anchor[1] = Control.anchor.MIN_SIDE;
                actionButtonBundle.BorderMin.y = WholePixel((parentSize.y - movieBorder.DesignSize.y - movieBorder.BorderMax.y - actionButtonBundle.DesignSize.y) / 2f);
                // The bundle and remove buttons are centred under the movie column, in the same
                // leftover band as the action button.
                actionButtonBundle.BorderMin.x = WholePixel(movieBorder.BorderMin.x + movieBorder.DesignSize.x / 2f - actionButtonBundle.size.x/2);
                removeButton.BorderMin.y = WholePixel((parentSize.y - movieBorder.DesignSize.y - movieBorder.BorderMax.y - removeButton.DesignSize.y) / 2f);
                removeButton.BorderMin.x = WholePixel(movieBorder.BorderMin.x + movieBorder.DesignSize.x / 2f - removeButton.size.x / 2);


                buyBundleMessage.multiline = false;
                buyBundleMessage.ShouldResizeToFit = true;
                buyBundleMessage.Anchor[0] = Control.anchor.MIN_SIDE;
                buyBundleMessage.Anchor[1] = Control.anchor.MIN_SIDE;
                buyBundleMessage.BorderMin.x = WholePixel(movieBorder.BorderMin.x);
                // The message sits just past the bundle button, offset by BUNDLE_BORDER_BOTTOM.
                buyBundleMessage.BorderMin.y = WholePixel(actionButtonBundle.BorderMin.y + actionButtonBundle.DesignSize.y + BUNDLE_BORDER_BOTTOM);
                buyBundleMessage.DesignSize.x = WholePixel(movieBorder.DesignSize.x);

            }
            else
            {
                movieBorder.Anchor[0] = Control.anchor.CENTER;
                movieBorder.BorderMin.x = 0;

                itemDescription.Anchor[0] = Control.anchor.CENTER;
                itemDescription.BorderMin.x = 0;
                itemDescription.BorderMax.x = 0;
                itemDescription.Anchor[1] = Control.anchor.MAX_SIDE;
                // Stacks the description after the movie frame, with a gap of
                // TEXT_BORDER_TOP_PORTRAIT.
                itemDescription.BorderMax.y = movieBorder.DesignSize.y + movieBorder.BorderMax.y + TEXT_BORDER_TOP_PORTRAIT;
                itemDescription.DesignSize.x = movieBorder.DesignSize.x;

                actionButton.Anchor[0] = Control.anchor.CENTER;
                actionButton.BorderMin.x = 0;
                actionButton.BorderMax.x = 0;
                actionButton.Anchor[1] = Control.anchor.MAX_SIDE;
                // Stacks the action button after the description, so this uses the description's
                // current laid-out height.
                actionButton.BorderMax.y = WholePixel(itemDescription.size.y + itemDescription.BorderMax.y + BUTTON_BORDER_TOP_PORTRAIT);

                actionButtonBundle.Anchor[0] = Control.anchor.CENTER;
                actionButtonBundle.Anchor[1] = Control.anchor.MIN_SIDE;
                // In portrait the bundle and remove buttons sit at the anchored edge, and the
                // message is stacked just past the bundle button.
                actionButtonBundle.BorderMin.y = BUNDLE_BUTTON_CORNER_BORDER;
                actionButtonBundle.BorderMin.x = 0;
                removeButton.BorderMin.y = BUNDLE_BUTTON_CORNER_BORDER;
                removeButton.BorderMin.x = 0;

                buyBundleMessage.multiline = true;
                buyBundleMessage.ShouldResizeToFit = false;
                buyBundleMessage.Anchor[0] = Control.anchor.CENTER;
                buyBundleMessage.Anchor[1] = Control.anchor.MIN_SIDE;
                buyBundleMessage.BorderMin.x = 0;
                buyBundleMessage.BorderMin.y = actionButtonBundle.BorderMin.y + actionButtonBundle.DesignSize.y + BUNDLE_BORDER_BOTTOM;
            }

            itemDescription.SetExpectedWidth(DescriptionWidth);

            if (skeletonBackground.gameObject.activeSelf)
            {
                // A square as large as the shorter screen side, in design units.
                float size = Mathf.Min(Screen.width, Screen.height) / skeletonBackground.PixelScale;
                skeletonBackground.DesignSize = new Vector2(size, size);
            }

            // Re-applied here because the bundle anchors were changed above.
            removeButton.Anchor = actionButtonBundle.Anchor;
        }

        private float DescriptionWidth
        {
            get
            {
                // Portrait matches the movie frame width; landscape matches the column set up in
                // OnLayout.
                return StoreUtils.IsPortrait ? movieBorder.DesignSize.x : ((safeZoneControl ?? this).size.x - 4 * X_SPACE - movieBorder.DesignSize.x);
            }
        }

        private float DescriptionHeightLimit
        {
            get
            {
                if (StoreUtils.IsPortrait)
                {
                    // The height that remains after the movie frame and its offset, less room for
                    // four button heights (4 * 32 = 128).
                    return (safeZoneControl ?? this).size.y - movieBorder.BorderMax.y - movieBorder.DesignSize.y - 4 * actionButton.DesignSize.y;
                }
                else
                {
                    return movieBorder.DesignSize.y;
                }
            }
        }
    }
}
