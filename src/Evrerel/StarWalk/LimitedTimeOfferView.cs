/*
 * Shows a time-limited sale panel styled from the current layout config. At wake-up it colors and
 * fills each text, button and sprite from that config, puts the sale and base prices into the
 * template texts and loads a background image from disk. Layout passes square the border, crop the
 * background to the parent's aspect ratio and shrink the in-app texts until they fit the inner
 * border, again on each orientation change. The purchase button goes through the offer engine,
 * while Purchase buys a store entry by ID and shows a congratulation once its state changes.
 */
using System;
using Evrerel.Interface;
using Evrerel.Metrics;
using UnityEngine;
using Time = UnityEngine.Time;
using StoreUtils = Evrerel.Interface.StoreUtils;

namespace Evrerel.StarWalk
{
    public class LimitedTimeOfferView : Panel
    {
        public Button backButton;
        public Control border;
        public Control innerBorder;

        /// <summary>
        /// Seconds accumulated in Update, reset to zero by Open.
        /// </summary>
        private double timer = 0;
        private string place;
        public Sprite background;
        public SpriteText titleText;
        public SpriteText timeText;
        public SpriteText inappTitleText;
        public SpriteText inappText;
        public Button purchaseButton;
        public SpriteText purchaseText;
        public Sprite discountImage;
        public SpriteText discountText;
        public SpriteText bottomText;

        public LimitedTimeOfferView()
        {
        }

        public override void Awake()
        {
            base.Awake();
            // Re-runs the inner fit on each orientation change; OnDestroy removes this handler
            // through Destroy.
            Singleton<Orientation>.Instance.OrientationChanged += UpdateInnerLayout;

            backButton.OnButtonClick = (_) =>
            {
                Audio.PlayClick();
                Close();
            };

            // ApplyLayout must run before UpdateTexts, because it writes the template strings
            // whose %PRICE% and %SALE% placeholders UpdateTexts then fills in.
            var layout = LimitedTimeOfferLayoutProvider.Instance.Current;
            ApplyLayout(layout);
            UpdateTexts();

            purchaseButton.OnButtonClick = (_) => { PurchaseClick(); };
        }

        void Start()
        {
            Layout(parent);
            // Runs after a full layout pass, since the inner fit measures innerBorder against its
            // parent.
            UpdateInnerLayout();
        }

        void Destroy()
        {
            // Unsubscribes only when an Orientation instance exists, so teardown does not touch a
            // missing singleton.
            if (Singleton<Orientation>.HasInstance)
            {
                Singleton<Orientation>.Instance.OrientationChanged -= UpdateInnerLayout;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Destroy();
        }

        public override void Update()
        {
            base.Update();

            timer += Time.deltaTime;
        }

        private void PurchaseClick()
        {
            Audio.PlayClick();
            LimitedTimeOfferEngine.Instance.BuyProductWithSale();
        }

        public void Purchase(string id)
        {
            var store = StoreProvider.Instance;
            var storeEntry = store.GetStoreEntryByInAppID(id);

            if (storeEntry == null)
            {
                return;
            }

            // Subscribing before PerformBasicAction lets a state change raised during that call
            // still reach PurchaseComplete.
            storeEntry.StateChanged += PurchaseComplete;
            storeEntry.PerformBasicAction();
        }

        public void Open(string place)
        {
            // Records where the offer was shown from, logs the current layout's ID and restarts
            // the timer.
            this.place = place;

            Analytics.LogEvent("LimitedTimeOffer", "Open", LimitedTimeOfferLayoutProvider.Instance.Current.ID);
            timer = 0;
        }

        private void PurchaseComplete(StoreEntry se)
        {
            // Any state other than Stored ends tracking: the handler detaches itself, all panels
            // close, and a congratulation alert follows.
            if (se.State != StoreItemState.Stored)
            {
                se.StateChanged -= PurchaseComplete;

                SkyCore.interfaceScript.CloseAllPanelsAndPerformAction(() =>
                {
                    SkyCore.interfaceScript.AlertManager.ShowAlertOk("PurchaseCongrats",
                        Localization.Localize("NAG_SCREEN_CONGRATS_TITLE"),
                        Localization.Localize("NAG_SCREEN_CONGRATS_TEXT"));
                });
            }
        }

        private void ApplyLayout(LimitedTimeOfferLayoutConfig layout)
        {
            ApplyItemLayout(titleText, layout.TitleText);
            ApplyItemLayout(timeText, layout.TimeText);
            ApplyItemLayout(inappTitleText, layout.InappTitleText);
            ApplyItemLayout(inappText, layout.InappText);
            ApplyItemLayout(purchaseButton, layout.PurchaseButton);
            ApplyItemLayout(purchaseText, layout.PurchaseButtonText);
            ApplyItemLayout(discountImage, layout.Discount);
            ApplyItemLayout(discountText, layout.DiscountText);
            ApplyItemLayout(bottomText, layout.BottomText);

            UpdateBackground(layout.BackgroundPath);
        }

        private void UpdateTexts()
        {
            purchaseText.Text = purchaseText.Text.Replace("%PRICE%", LimitedTimeOfferEngine.Instance.SalePrice);
            bottomText.Text = bottomText.Text.Replace("%PRICE%", LimitedTimeOfferEngine.Instance.BasePrice);

            var discountString = StoreUtils.GetDiscountString(
                LimitedTimeOfferEngine.Instance.BasePrice,
                LimitedTimeOfferEngine.Instance.SalePrice);

            // An empty discount string hides the badge and leaves the %SALE% placeholder
            // untouched.
            if (string.IsNullOrEmpty(discountString))
            {
                discountImage.SetActive(false);
                return;
            }

            discountText.Text = discountText.Text.Replace("%SALE%", "-" + discountString);
        }

        private void UpdateBackground(string path)
        {
            // A missing file leaves the background as it is; a read or decode error is logged and
            // the sprite turns black.
            if(!System.IO.File.Exists(path))
            {
                return;
            }

            try
            {
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
                byte[] data = Utils.ReadAllBytes(path);
                tex.LoadImage(data);
                tex.wrapMode = TextureWrapMode.Clamp;
                background.SetTexture(tex);
            }
            catch (System.Exception exc)
            {
                Debug.LogError("Can't load background: " + exc.Message);
                background.color = Color.black;
            }
        }

        private void ApplyItemLayout(SpriteText text, LimitedTimeOfferLayoutConfig.LayoutItem item)
        {
            text.color = item.MainColor;
            text.BaseCharacterSize = item.FontSize;
            text.horizontalAlignment = item.Alignment;
            text.Text = item.Text;
        }

        private void ApplyItemLayout(Button button, LimitedTimeOfferLayoutConfig.LayoutItem item)
        {
            // Each of the three child sprites is colored only if present, so a button lacking one
            // still gets the others.
            var bg = button.GetChild<Sprite9>("background", false);

            if (null != bg)
            {
                bg.color = item.BackgroundColor;
            }

            var main = button.GetChild<Sprite9>("normal", false);

            if (null != main)
            {
                main.color = item.MainColor;
            }

            var pressed = button.GetChild<Sprite9>("pressed", false);

            if (null != pressed)
            {
                pressed.color = item.PressedColor;
            }
        }

        private void ApplyItemLayout(Sprite sprite, LimitedTimeOfferLayoutConfig.LayoutItem item)
        {
            sprite.color = item.MainColor;
        }

        private void FormatTime()
        {
            // Both values are Julian dates, so the difference is elapsed days and the countdown
            // runs over one day: 0.25 elapsed leaves 0.75 days, tsec 64800, shown as 18 : 00 : 00.
            // Past one day it clamps to 00 : 00 : 00.
            var seconds = TimeUtils.GetNowJD() - LimitedTimeOfferEngine.Instance.CurrentOfferStartJD;
            seconds = Math.Max(0, 1.0 - seconds);

            var tsec = (int)(seconds * 24 * 60 * 60);

            var hours = tsec / 3600;
            var minutes = (tsec - hours * 60 * 60) / 60;
            var secondsg = tsec % 60;

            var timeString = string.Format("{0:00} : {1:00} : {2:00}", hours, minutes, secondsg);

            timeText.Text = timeString;
        }

        private void UpdateBackgroundLayout()
        {
            // Crops the UV rect to the parent's aspect ratio and centers it: a 1600x900 parent
            // gives uv_height 0.5625 and uv_top 0.21875, trimming top and bottom equally.
            var ps = get_expected_size(parent, true);

            if (ps.x > ps.y)
            {
                background.uv_width = 1.0f;
                background.uv_height = ps.y / ps.x;
                background.uv_left = 0;
                background.uv_top = (1.0f - background.uv_height) / 2;
            } else
            {
                background.uv_width = ps.x/ ps.y;
                background.uv_height = 1.0f;
                background.uv_left = (1.0f - background.uv_width) / 2;
                background.uv_top = 0.0f;
            }

            background.uv_size = Vector2.one;
            background.UpdateMesh();
        }

        public override void OnLayout()
        {
            base.OnLayout();

            // The border becomes a square with the parent's smaller side, truncated to an int, so
            // 1024x768 gives 768. The countdown text is refreshed only on these layout passes.
            var parentSize = border.parent.get_size(true);
            var size = (int)Mathf.Min(parentSize.x, parentSize.y);

            border.DesignSize = new Vector2(size, size);
            FormatTime();
        }

        private bool FitInner(Vector2 innerSize)
        {
            // Measures title and body as one two-line string at the body's character size, then
            // snaps the width through WholePixel and EvenSize. It fails if that width or the
            // stacked height exceeds the inner size; otherwise both texts are centered with the
            // same left and top margins, the body pushed down by the title's height.
            var width = EvenSize(WholePixel(inappText.GetTextWidthForCharacterSize(inappTitleText.Text + "\n" + inappText.Text, inappText.BaseCharacterSize)));

            if(width > innerSize.x)
            {
                return false;
            }

            inappTitleText.SetExpectedWidth(width);
            inappText.SetExpectedWidth(width);

            if(inappTitleText.DesignSize.y + inappText.DesignSize.y > innerSize.y)
            {
                return false;
            }

            var left = EvenSize(WholePixel((innerSize.x - width) / 2));
            var top = EvenSize(WholePixel((innerSize.y - inappTitleText.DesignSize.y - inappText.DesignSize.y) / 2));
            inappTitleText.BorderMin = new Vector2(left, 0);
            inappTitleText.BorderMax = new Vector2(left, top);

            inappText.BorderMin = new Vector2(left, 0);
            inappText.BorderMax = new Vector2(left, top + inappTitleText.DesignSize.y);

            return true;
        }

        private void UpdateInnerLayout()
        {
            UpdateBackgroundLayout();

            var layout = LimitedTimeOfferLayoutProvider.Instance.Current;
            var innerSize = innerBorder.get_expected_size(innerBorder.parent, true);

            // Both texts restart from the layout's body font size on each pass, so a rotation to a
            // larger area can grow them back.
            inappText.BaseCharacterSize = layout.InappText.FontSize;
            inappTitleText.BaseCharacterSize = layout.InappText.FontSize;

            // Decrease scale until fit it inner border
            while(!FitInner(innerSize))
            {
                // Each failed attempt shrinks both texts by one unit and retries FitInner against
                // the same inner size.
                inappText.BaseCharacterSize -= 1;
                inappTitleText.BaseCharacterSize -= 1;
            }

            // Relayout and mesh rebuilds come after the loop so the final offsets and character
            // sizes are what gets drawn.
            innerBorder.Layout(innerBorder.parent);
            inappText.UpdateMesh();
            inappTitleText.UpdateMesh();
        }

        public override void OnBackButtonPressed()
        {
            // Unlike the back button, hardware back closes without a click sound.
            Close();
        }
    }
}
