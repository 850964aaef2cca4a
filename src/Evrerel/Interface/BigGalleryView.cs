/*
 * Full-screen picture viewer that grows a tapped thumbnail into a paged picture list, then fades
 * in a navigation bar with a title, info and share buttons, and a text panel for the centered
 * picture. ShowImage and CloseImage start chained animations. OnLayout advances them each frame
 * and applies them to the list rectangle and to the alpha of the bar and panel. OnLayout also
 * notices when the list's centered index changes and calls UpdateControls. UpdateControls requests
 * that picture's media data, and its callback rebuilds the title, buttons and panel text.
 */
using System;
using System.IO;
using UnityEngine;
using Evrerel.Metrics;
using Evrerel.Service;
using Evrerel.Service.Gallery;
using Evrerel.Share;

namespace Evrerel.Interface
{
    public class BigGalleryView : Control
    {
        public delegate void Close();

        /// <summary>
        /// Kept here as well as on the list. The setter pushes changes to the list once Awake has
        /// found it, and Awake copies the current value, so it can be set before or after Awake.
        /// </summary>
        private PictureProvider pictureProvider;
        public PictureProvider PictureProvider
        {
            get { return pictureProvider; }
            set {
                if (value != pictureProvider)
                {
                    pictureProvider = value;
                    if (listView != null)
                    {
                        listView.pictureProvider = pictureProvider;
                    }
                }
            }
        }
        /// <summary>
        /// Invoked by the back button only while the info panel is hidden; left null, the back
        /// button does nothing in that state.
        /// </summary>
        public Close CloseDelegate;

        [SerializeField]
        private Control navigationBar = null;
        [SerializeField]
        private Control navigationBarSafeZoneControl = null;
        /// <summary>
        /// These four are looked up by child name under the navigation bar in Awake rather than
        /// serialized.
        /// </summary>
        private SpriteText navigationTitle = null;
        private Button navigationBackButton = null;
        private Button pictureInfoButton = null;
        private Button pictureShareButton = null;

        /// <summary>
        /// Found in Awake as the child named BigGalleryList and may stay null. ShowImage, OnLayout
        /// and CloseImage check for that, while index and the picture lookups need it present.
        /// </summary>
        private BigGalleryList listView = null;
        [SerializeField]
        private TextList infoText = null;
        [SerializeField]
        private Control infoTextHolder = null;


        private ScaleMode imageScaleMode;
        public ScaleMode ImageScaleMode
        {
            get { return imageScaleMode; }
            set {
                // Forwarded to the list only while it exists; Awake does not copy this value the
                // way it copies the provider.
                if (value != imageScaleMode)
                {
                    imageScaleMode = value;
                    if (listView!=null)
                    {
                        listView.imageScaleMode = imageScaleMode;
                    }
                }
            }
        }




        public override void Awake() {
            base.Awake();

            // The bar is initialized before its children are looked up and reparented below.
            navigationBar.GetComponent<NavigationBar>().ForceInit();
            // Applies the bar's own layer to all its descendants, so every child shares it.
            navigationBar.gameObject.SetLayerRecursively(navigationBar.gameObject.layer);

            navigationTitle = navigationBar.transform.Find("InfoTitle").GetComponent<SpriteText>();

            navigationBackButton = navigationBar.GetChild<Button>("BackButton");
            navigationBackButton.OnButtonClick = HandleBackButton;
            Control groupButtons = navigationBar.GetChild<Control>("GalleryButtons");
            pictureInfoButton = groupButtons.GetChild<Button>("PictureInfoButton");
            pictureInfoButton.OnButtonClick = OpenInfo;
            pictureShareButton = groupButtons.GetChild<Button>("ShareButton");
            pictureShareButton.OnButtonClick = Share;

            // With a safe-zone control, the title, back button and button group move under it, and
            // OnLayout then sizes the bar from that control's height plus its BorderMax.y.
            if (navigationBarSafeZoneControl != null)
            {
                navigationTitle.transform.parent = navigationBarSafeZoneControl.transform;
                navigationBackButton.transform.parent = navigationBarSafeZoneControl.transform;
                groupButtons.transform.parent = navigationBarSafeZoneControl.transform;
            }
            
            Transform listTransform = transform.Find("BigGalleryList");
            if (listTransform != null)
            {
                listView = listTransform.GetComponent<BigGalleryList>();
                listView.pictureProvider = pictureProvider;
                listView.pictures = pictures;
                // Taps on the list toggle the navigation bar, and each imageUpdated event from the
                // list refreshes the controls.
                listView.OnPictureClick = OnPictureClick;
                listView.imageUpdated += OnImageUpdated;
            }
            infoText.ContentText.transform.localPosition = Vector3.zero;
            infoText.CopyrightText.transform.localPosition = Vector3.zero;
            infoText.ShowReadMore = false;
            
            // Both text parts sit at the panel's origin and take the panel's layer, so they render
            // with it.
            infoText.ContentText.gameObject.SetLayerRecursively(infoText.gameObject.layer);
            infoText.CopyrightText.gameObject.SetLayerRecursively(infoText.gameObject.layer);

            transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            // Subscribed here and removed in OnDestroy; the direct call sets the bottom inset once
            // for the current orientation.
            Orientation.Instance.OrientationChanged += OrientationChanged;
            OrientationChanged();
        }

        private void OnDestroy()
        {
            // Checked first so that unsubscribing does not go through Instance when no orientation
            // object exists.
            if (Orientation.HasInstance)
            {  
                Orientation.Instance.OrientationChanged -= OrientationChanged;
            }
        }

        /// <summary>
        /// Each Current is read in OnLayout. For transitionAnimation, 0 places the list at the
        /// thumbnail rectangle and 1 at full size, while navBarAnimation and infoTextAnimation are
        /// the alpha of the bar and the panel. animationDuration is in the unit of Time.deltaTime,
        /// seconds.
        /// </summary>
        MathLib.AnimatedFloat transitionAnimation = new MathLib.AnimatedFloat();
        /// <summary>
        /// navBarVisible and infoTextVisible hold the target of each fade and flip when a fade
        /// starts, not when it ends.
        /// </summary>
        bool navBarVisible = true;
        MathLib.AnimatedFloat navBarAnimation = new MathLib.AnimatedFloat();
        bool infoTextVisible = true;
        MathLib.AnimatedFloat infoTextAnimation = new MathLib.AnimatedFloat();
        const float animationDuration = 0.3f;

        void Update()
        {
        }

        /// <summary>
        /// Image ids shown by the list, indexed like the list items; ShowImage reads
        /// pictures[imageIndex].
        /// </summary>
        public string[] pictures;
        /// <summary>
        /// Position and size of the thumbnail that the transition starts from or returns to, set by
        /// ShowImage and CloseImage.
        /// </summary>
        private Vector2 transitionOrigin;
        private Vector2 transitionSize;
        
        /// <summary>
        /// Each animation that is Processing advances by the frame time here, then its value is
        /// applied, so the fades and the transition run only while layout runs.
        /// </summary>
        public override void OnLayout()
        {
            if (navigationBarSafeZoneControl)
            {
                navigationBar.DesignSize.y = navigationBarSafeZoneControl.DesignSize.y + navigationBarSafeZoneControl.BorderMax.y;
            }
            if (navBarAnimation.Processing)
            {
                navBarAnimation.Update(Time.deltaTime);
            }
            if (transitionAnimation.Processing)
            {
                transitionAnimation.Update(Time.deltaTime);
            }
            if (infoTextAnimation.Processing)
            {
                infoTextAnimation.Update(Time.deltaTime);
            }            

            navigationBar.alpha = navBarAnimation.Current;
            (infoTextHolder ?? infoText).alpha = infoTextAnimation.Current;
            if (listView != null)
            {
                // Example: a thumbnail size of (100,100), a get_size(true) of (1000,2000) and
                // Current 0.5 give DesignSize (550,1050), and BorderMin is half the thumbnail
                // origin. At 1 the list takes the full size with a zero offset.
                listView.DesignSize = transitionSize + (get_size(true) - transitionSize) * transitionAnimation.Current;
                listView.BorderMin = transitionOrigin * (1f - transitionAnimation.Current);
                listView.AppearProgress = transitionAnimation.Current;
            }
            // previousIndex starts at -1, so the first layout fills the controls; after that they
            // refresh only when paging changes the centered picture.
            if (index != previousIndex)
            {
                UpdateControls();
                previousIndex = index;
            }
        }

        private void OnImageUpdated()
        {
            UpdateControls();
        }

        /// <summary>
        /// An index outside pictures skips the media request. With the info panel visible, both
        /// buttons are then deactivated and repositioned; with it hidden, only the media data
        /// callback changes them.
        /// </summary>
        private void UpdateControls()
        {
            if (index >= 0 && index < pictures.Length)
            {
                GalleryPicture galleryPicture = listView.GetItem(0, index) as GalleryPicture;
                pictureProvider.mediaData(galleryPicture.ImageId, UpdateControlsByPictureData);
            }
            if (infoTextVisible)
            {
                pictureInfoButton.SetActive(false);
                pictureShareButton.SetActive(false);
                UpdatePictureButtons();
            }
        }

        /// <summary>
        /// Positions the buttons by BorderMin.x. With both active, info sits at 0 and share is
        /// offset by the info button's width. With only one active, that one is offset by the info
        /// button's width. Example: an info width of 40 puts share at 40 when both show.
        /// </summary>
        private void UpdatePictureButtons()
        {
            if (pictureInfoButton.isActiveAndEnabled && pictureShareButton.isActiveAndEnabled)
            {
                pictureShareButton.BorderMin.x = pictureInfoButton.DesignSize.x;
                pictureInfoButton.BorderMin.x = 0;
            }
            else if (pictureInfoButton.isActiveAndEnabled)
            {
                pictureInfoButton.BorderMin.x = pictureInfoButton.DesignSize.x;
            }
            else if (pictureShareButton.isActiveAndEnabled)
            {
                pictureShareButton.BorderMin.x = pictureInfoButton.DesignSize.x;
            }
        }

        /// <summary>
        /// The ID is compared with the picture now centered, so a response for a picture the user
        /// has paged away from is dropped.
        /// </summary>
        private void UpdateControlsByPictureData(MediaItem mediaData)
        {
            GalleryPicture galleryPicture = listView.GetItem(0, index) as GalleryPicture;
            if (galleryPicture.ImageId == mediaData.ID)
            {
                navigationTitle.Text = mediaData.Name;

                if (string.IsNullOrEmpty(mediaData.Description) && string.IsNullOrEmpty(mediaData.Copyright))
                {
                    pictureInfoButton.SetActive(false);
                }
                else
                {
                    pictureInfoButton.SetActive(true);
                }

                // Sharing needs the full image (imagePath with false) as an existing local file,
                // plus the CanBeShared flag.
                String fileName = pictureProvider.imagePath(mediaData.ID, false);
                if (!File.Exists(fileName) || !mediaData.CanBeShared)
                {
                    pictureShareButton.SetActive(false);
                }
                else
                {
                    pictureShareButton.SetActive(true);
                }

                UpdatePictureButtons();

                Uri uri;
                bool isHyperlink = Uri.TryCreate(mediaData.Copyright, UriKind.Absolute, out uri) &&
                                            (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

                if (isHyperlink)
                {
                    infoText.Text = mediaData.Description;
                    infoText.Copyright = mediaData.Copyright;
                }
                else
                {
                    if (string.IsNullOrEmpty(mediaData.Description))
                    {
                        infoText.Text = mediaData.Copyright;
                    }
                    else
                    {
                        infoText.Text = mediaData.Description + "\n\n" + mediaData.Copyright;
                    }

                    infoText.Copyright = string.Empty;
                }
            }
        }

        public int index
        {
            get { return listView.CenterIndex; }
        }

        /// <summary>
        /// The centered index for which OnLayout last refreshed the controls; -1 forces the first
        /// refresh.
        /// </summary>
        public int previousIndex=-1;

        /// <summary>
        /// Refills the list, centers imageIndex and assigns its id, then grows it from the
        /// thumbnail at origin with size. The nav bar fades in only after the transition finishes.
        /// A zero-length animation hides the info panel at once.
        /// </summary>
        public void ShowImage(int imageIndex, Vector2 origin, Vector2 size)
        {
            if (listView != null)
            {
                listView.pictures = pictures;
                listView.SimpleResetContent();
                listView.ScrollToItem(0, imageIndex);

                GalleryPicture galleryPicture = listView.GetItem(0, imageIndex) as GalleryPicture;
                if (galleryPicture != null)
                {
                    galleryPicture.ImageId = pictures[imageIndex];
                }

                transitionSize = size;
                listView.Anchor = new Control.anchor[2];
                transitionOrigin = origin;
            }            
            transitionAnimation.OnFinish = ()=>{
                                                transitionAnimation.OnFinish = null;
                                                navBarAnimation.StartAnimation(1, 0, MathLib.Curve.Linear, animationDuration);
                                            };
            transitionAnimation.StartAnimation(1, 0, MathLib.Curve.Linear, animationDuration);

            infoTextAnimation.StartAnimation(0, 0, MathLib.Curve.Linear, 0);
            infoTextVisible = false;
        }

        public void CloseImage(Vector2 origin, Vector2 pictureSize)
        {
            // Ignored while the opening transition or a bar fade runs, so a close cannot overlap
            // them.
            if (transitionAnimation.Processing || navBarAnimation.Processing)
                return;
            // Reverses ShowImage. The bar fades out first, then the list shrinks back to the
            // thumbnail at origin, and the view deactivates itself when that ends. Each OnFinish
            // clears itself, so it fires once.
            navBarAnimation.OnFinish = () => {
                                            navBarAnimation.OnFinish = null;
                                            if (listView != null)
                                            {
                                                transitionSize = pictureSize;
                                                transitionOrigin = origin;
                                                // FirstVisibleItem needs a value here; the list
                                                // scrolls to it before shrinking.
                                                listView.ScrollToItem(0, listView.FirstVisibleItem.Value);
                                                transitionAnimation.OnFinish = () => {
                                                                                        SetActive(false);
                                                                                        transitionAnimation.OnFinish = null;
                                                                                     };
                                            }
                                            transitionAnimation.StartAnimation(0, 1, MathLib.Curve.Linear, animationDuration);
                                       };
            navBarAnimation.StartAnimation(0, 1, MathLib.Curve.Linear, animationDuration);
        }

        /// <summary>
        /// Back first closes an open info panel; only with the panel hidden does it close the
        /// viewer.
        /// </summary>
        private void HandleBackButton(Control who)
        {
            if (infoTextVisible)
            {
                OpenInfo(who);
            }
            else if (CloseDelegate != null)
            {
                CloseDelegate();
            }
        }

        /// <summary>
        /// Toggles the panel from wherever its fade is now. Example: opening at alpha 0.4 fades to
        /// 1 in 0.3 × 0.6 = 0.18 seconds. Analytics are logged only on opening, and UpdateControls
        /// then sets the buttons for the new state.
        /// </summary>
        private void OpenInfo(Control who)
        {
            if (infoTextVisible)
            {
                // The duration is scaled by the remaining distance, measured from the current alpha,
                // so a reversal midway starts from the panel's present opacity.
                infoTextAnimation.StartAnimation(0f, (infoTextHolder ?? infoText).alpha, MathLib.Curve.Linear, animationDuration * (infoTextHolder ?? infoText).alpha);
            }
            else
            {
                Analytics.LogEvent("InfoGallery", "Info", false);
                infoTextAnimation.StartAnimation(1f, (infoTextHolder ?? infoText).alpha, MathLib.Curve.Linear, animationDuration * (1f - (infoTextHolder ?? infoText).alpha));
            }
            infoTextVisible = !infoTextVisible;

            UpdateControls();
        }

        /// <summary>
        /// The share text is the centered picture's name, when present, followed by a localized
        /// line. The subject is localized, with %APP_NAME% replaced by the product name, and the
        /// link is the media data's ShareURL. This path uses the mediaData overload that returns
        /// its result directly.
        /// </summary>
        private void Share(Control who)
        {
            Analytics.LogEvent("Share", "InfoGallery", false);
            String subject;
            String text = String.Empty;

            GalleryPicture galleryPicture = listView.GetItem(0, index) as GalleryPicture;
            var pictureUrl = pictureProvider.mediaData(galleryPicture.ImageId);

            if (!String.IsNullOrEmpty(pictureUrl.Name))
            {
                text += pictureUrl.Name + " ";
            }
            text += Localization.Localize("TWITTER_COPYRIGHT_APODS", "share");
            subject = Localization.Localize("EmailSubject", "share");
            subject = subject.Replace("%APP_NAME%", Application.productName);

            Sharing.Instance.ShareActivity(text, subject, pictureUrl.ShareURL, ShareProvider.GetSharingMessageTag(), null, "text/plain");
        }

        /// <summary>
        /// Taps do nothing while both the info panel and the bar show; otherwise they toggle the
        /// bar, timed by remaining distance like OpenInfo.
        /// </summary>
        private void OnPictureClick(int index)
        {
            if (infoTextVisible && navBarVisible)
            {
                return;
            }

            
            if (navBarVisible)
            {
                this.navBarAnimation.StartAnimation(0f, navigationBar.alpha, MathLib.Curve.Linear, animationDuration * navigationBar.alpha);
            }
            else
            {
                this.navBarAnimation.StartAnimation(1f, navigationBar.alpha, MathLib.Curve.Linear, animationDuration * (1f - navigationBar.alpha));
            }
            navBarVisible = !navBarVisible;
        }


        #region Orientation Changes

        /// <summary>
        /// The panel's maxInset is the bottom safe-zone inset divided by PixelScale, recomputed on
        /// each orientation change.
        /// </summary>
        private void OrientationChanged()
        {
            infoText.maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / infoText.PixelScale;
        }

        #endregion
    }
}
