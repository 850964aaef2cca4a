/*
 * Detail screen for one news item: a picture, an info panel, a navigation bar with a share button,
 * and a full-screen button. SetNews loads the image, stores the item and shows it translated. The
 * translate toggle flips isTranslated and redraws the info panel. Without a video, the full-screen
 * button fades the bar and the info panel together through an AnimatedFloat that OnLayout steps;
 * with a video, it plays the video. The picture size follows the image's aspect ratio and is
 * recomputed when the image is set, when it updates, and when the view is resized.
 */
using System;
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Metrics;
using Evrerel.Service;
using Evrerel.Service.Gallery;
using Evrerel.Service.NewsFeed;
using Evrerel.Share;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedDetailView : Control
    {
        [SerializeField]
        private NewsFeedDetailPicture pictureControl;
        [SerializeField]
        private NewsFeedDetailInfo infoControl;
        [SerializeField]
        private NavigationBar bar;
        [SerializeField]
        private Button fullScreenButton;

        private NewsFeedItem item;
        private Button shareButton;
        private Control detailBarRightContainer;
        [SerializeField]
        private float imageAspect = 0.5625f;

        /// <summary>
        /// Drives the shared alpha of the bar and the info panel.
        /// </summary>
        private AnimatedFloat fullScreenAnimation;
        /// <summary>
        /// The last size handled by OnLayout, so the picture is resized only when the view's size
        /// changes.
        /// </summary>
        private Vector2 prevSize;

        private bool isTranslated;
        
        public NewsFeedDetailView()
        {
        }

        public override void Awake()
        {
            base.Awake();
            pictureControl.imageUpdated += OnImageUpdated;

            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            bar.ForceInit();
            InitBarButtons();
            fullScreenAnimation = new AnimatedFloat();
            // Sets the shared image provider's thumbnail width in pixels from a base value scaled
            // by the pixel scale.
            NewsFeedProvider.Instance.ImageProvider.targetThumbWidth = (int)(102 * Utils.PixelScale(1));
            infoControl.OnTranslateClicked += OnTranslateButtonClick;
        }

        void OnDestroy()
        {
            // Checked because the info control may already have been destroyed when this view is.
            if (infoControl)
            {
                infoControl.OnTranslateClicked -= OnTranslateButtonClick;
            }
        }

        private void InitBarButtons()
        {
            detailBarRightContainer = bar.GetChild<Control>("DetailNavigationRight");

            shareButton = detailBarRightContainer.GetChild<Button>("ShareButton");
            shareButton.OnButtonClick = delegate { OnShareButtonClick(); };
            fullScreenButton.OnButtonClick = delegate { OnFullScreenButtonClick(); };
            // Starts with the original text. UpdateTranslation also forces this when the view is
            // inactive, and it redraws only when the view is active and has an item.
            isTranslated = false;
            UpdateTranslation();
        }

        private void UpdateTranslateButton()
        {
            if (item == null)
            {
                return;
            }
            var showTranslateButton = NewsFeedFormatter.IsTranslated(item);
            detailBarRightContainer.DesignSize.x = shareButton.DesignSize.x;
        }

        public void SetNews(NewsFeedProvider provider, NewsFeedItem item)
        {
            // An empty MediaID is treated as having no image.
            string imageId = !string.IsNullOrEmpty(item.MediaID) ? item.MediaID : null;
            SetImage(provider.ImageProvider, imageId);
            this.item = item;
            
            // A new item is shown translated first, and the info panel receives that flag
            // directly.
            isTranslated = true;
            UpdateTranslateButton();
            var key = isTranslated ? "LocalizationOriginal" : "LocalizationTranslate";
            infoControl.SetNews(item, isTranslated);
            shareButton.SetActive(item.CanBeShared);
        }

        public void FreeResources()
        {
            pictureControl.DestroyTexture();
        }

        void UpdateTranslation()
        {
            // While the view is inactive, the translation state falls back to the original text.
            if (!isActiveAndEnabled)
            {
                isTranslated = false;
            }
            var key = isTranslated ? "LocalizationOriginal" : "LocalizationTranslate";
            if (isActiveAndEnabled && item != null)
            {
                infoControl.SetNews(item, isTranslated);
            }
        }
        
        void OnTranslateButtonClick()
        {
            Audio.PlayClick();
            // The state is flipped before redrawing, and the analytics event reports the state
            // that is now shown.
            isTranslated = !isTranslated;
            UpdateTranslation();
            Analytics.LogEvent("NewsFeed", "Translate", isTranslated ? "ShowTranslated" : "ShowOriginal", false);
        }

        void OnShareButtonClick()
        {
            Audio.PlayClick();

			string email_text = Localization.Localize("NewsFeedEmailSubject");
            // Fills the localized subject's placeholders with the app name and the news title.
            email_text = email_text.Replace("%APP_NAME%", Application.productName).Replace("%NEWS_TITLE%", item.Name);
            Sharing.Instance.ShareActivity(item.Name, email_text, item.ShareURL, ShareProvider.GetSharingMessageTag(), null, "text/plain");
        }

        private void OnFullScreenButtonClick()
        {
            if (item == null)
            {
                return;
            }
            // A second click while a fade is running is ignored.
            if (fullScreenAnimation.Processing)
            {
                return;
            }
            if (string.IsNullOrEmpty(item.VideoURL))
            {
                // The endpoints 0 and 1 are ordered by whether the bar is visible now; OnLayout
                // then steps the animation and applies its value as the alpha.
                var curTarget = IsBarShown ? 1 : 0;
                fullScreenAnimation.StartAnimation(1 - curTarget, curTarget, Curve.Linear, 0.25f);
            }
            else
            {
                Handheld.PlayFullScreenMovie(item.VideoURL, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
            }
        }

        private float FullScreenAlpha
        {
            get { return bar.alpha; }
            set
            {
                bar.alpha = value;
                infoControl.alpha = value;
            }
        }

        private bool IsBarShown
        {
            // Any nonzero alpha counts as shown, so a bar that is partly faded counts as shown.
            get { return FullScreenAlpha != 0f; }
        }

        /// <summary>
        /// Recomputes the aspect ratio from the loaded image. In a landscape-shaped picture, the
        /// width is derived from the height; otherwise the height is derived from the width,
        /// truncated to a whole number. Example: a 400×600 picture with an 800×600 image gives an
        /// aspect of 0.75 and a size of 400×300. With no image, the picture collapses to zero size.
        /// </summary>
        private void OnImageUpdated()
        {
            
            if (pictureControl.ImageId != null)
            {
                var size = pictureControl.get_size();
                Vector2 realSize = pictureControl.ImageSize;
                imageAspect = realSize.y / realSize.x;
                
                if (size.x > size.y)
                {
                    pictureControl.DesignSize = new Vector2((int)(size.y / imageAspect), size.y);
                }
                else
                {
                    pictureControl.DesignSize = new Vector2(size.x, (int)(size.x * imageAspect));
                }
                
            }
            else
            {
                pictureControl.DesignSize = Vector2.zero;
            }
            
        }

        public override void OnDisableImplEvrerel()
        {
            base.OnDisableImplEvrerel();
            // On disable, a zero-length animation ending at 1 is started and the alpha is forced
            // to 1, so the bar and the info panel are visible when the view returns.
            fullScreenAnimation.StartAnimation(1, fullScreenAnimation.Current, Curve.Linear, 0);
            FullScreenAlpha = 1;
        }

        private void SetImage(GalleryImageProvider provider, string imageId)
        {
            pictureControl.Initialize(provider, imageId);
            pictureControl.ImageMode = ScaleMode.ASPECT_FIT;
            // The ratio is read right after Initialize. OnImageUpdated repeats this sizing when
            // the picture reports an update.
            var image_size = pictureControl.ImageSize;
            imageAspect = image_size.y / image_size.x;
            
            if (pictureControl.ImageId != null)
            {
                var size = pictureControl.get_size();
                if (size.x > size.y)
                {
                    pictureControl.DesignSize = new Vector2((int)(size.y / imageAspect), size.y);
                }
                else
                {
                    pictureControl.DesignSize = new Vector2(size.x, (int)(size.x * imageAspect));
                }
            }
            else
            {
                pictureControl.DesignSize = Vector2.zero;
            }
        }

        public override void OnLayout()
        {
            base.OnLayout();
            if (fullScreenAnimation.Processing)
            {
                FullScreenAlpha = fullScreenAnimation.Update(Time.deltaTime);
            }
            // Each layout, the picture's mode progress follows the info panel's offset.
            pictureControl.modeProgress = infoControl.FakeOffset;

            Vector2 size = get_size();
            if (prevSize != size)
            {
                // In a landscape view, the picture fills the whole view with no bottom border. In
                // a portrait view, its height comes from the aspect ratio, for example 360 ×
                // 0.5625 ≈ 202 for a 360-wide view.
                if (size.x > size.y)
                {
                    pictureControl.DesignSize = size;
                    pictureControl.BorderMax.y = 0;
                }
                else
                {
                    pictureControl.DesignSize = new Vector2(size.x, (int)(size.x * imageAspect));
                    pictureControl.BorderMax.y = 32;  // move image on 32 px to see the lines between photo and news again
                }
                prevSize = size;
            } else if (Mathf.Abs(BorderMin.x) < 0.01f)
            {
                pictureControl.IsThumb = false;
            }
        }
    }
}
