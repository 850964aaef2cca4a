/*
 * Shows gallery pictures full screen in a paged list, under a fading navigation bar and an
 * optional info text. ShowImage grows the list from a thumbnail rectangle to the full view, and
 * CloseImage shrinks it back. OnLayout advances the three AnimatedFloat fades on each pass and
 * applies them. Judging by the fade calls, StartAnimation takes the target value first and the
 * start value second. When the centered picture changes, or a picture finishes loading,
 * UpdateControls refreshes the title, the info text and which buttons are visible.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.StarWalk;

public class BigGalleryView : Control
{
    private const float animationDuration = 0.3f;
    private Control navigationBar;
    private SpriteText navigationTitle;
    private Button navigationBackButton;
    private Button pictureInfoButton;
    private Button pictureShareButton;
    private BigGalleryList listView;
    
    private TextList infoText;
    public GalleryPictureData[] pictures;

    /// <summary>
    /// Thumbnail rectangle the list grows from and shrinks back to: transitionAnimation at 1 means
    /// the full view, and at 0 means this rectangle.
    /// </summary>
    private Vector2 transitionOrigin;
    private Vector2 transitionSize;
    private AnimatedFloat transitionAnimation = new AnimatedFloat();

    private bool navBarVisible = true;
    private AnimatedFloat navBarAnimation = new AnimatedFloat();
    
    private bool infoTextVisible = true;
    private AnimatedFloat infoTextAnimation = new AnimatedFloat();

    /// <summary>
    /// Starts at -1, so the first layout that finds a centered item at index 0 or more refreshes
    /// the controls.
    /// </summary>
    public int previousIndex = -1;

    public BigGalleryView() {}

    public override void Awake()
    {
        base.Awake();
        
        navigationBar = this.GetChild<Control>("GalleryNavigationBar");
        navigationBar.GetComponent<NavigationBar>().ForceInit();
        Utils.SetLayerRecursively(navigationBar.gameObject, navigationBar.gameObject.layer);
        
        navigationTitle = navigationBar.transform.Find("InfoTitle").GetComponent<SpriteText>();
        navigationBackButton = navigationBar.GetChild<Button>("BackButton");
        navigationBackButton.OnButtonClick = Close;

        pictureInfoButton = navigationBar.GetChild<Button>("GalleryButtons/PictureInfoButton");
        pictureInfoButton.OnButtonClick = OpenInfo;
        
        pictureShareButton = navigationBar.GetChild<Button>("GalleryButtons/ShareButton");
        pictureShareButton.OnButtonClick = Share;
        
        Transform list = transform.Find("BigGalleryList");
        if (list != null)
        {
            listView = list.GetComponent<BigGalleryList>();
            // The list uses this same array; ShowImage assigns it again in case pictures was
            // replaced after Awake.
            listView.pictures = pictures;
            listView.OnPictureClick = OnPictureClick;
            listView.imageUpdated += OnImageUpdated;
        }

        infoText = this.GetChild<TextList>("PictureInfoText");
        infoText.ContentText.transform.localPosition = Vector3.zero;
        infoText.CopyrightText.transform.localPosition = Vector3.zero;
        infoText.ShowReadMore = false;
        Utils.SetLayerRecursively(infoText.ContentText.gameObject, infoText.gameObject.layer);
        Utils.SetLayerRecursively(infoText.CopyrightText.gameObject, infoText.gameObject.layer);
        
        Utils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
    }

    void Update()
    {
        
    }

    public override void OnLayout()
    {
        // Each animation is advanced at most once per layout pass, by the frame's deltaTime.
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
        infoText.alpha = infoTextAnimation.Current;

        if (listView != null)
        {
            // Linear blend: at Current 0.5, with transitionSize (200, 100) and size (1000, 800),
            // DesignSize is (600, 450) and BorderMin is half of transitionOrigin.
            listView.DesignSize = transitionSize + (size - transitionSize) * transitionAnimation.Current;
            listView.BorderMin = transitionOrigin * (1.0f - transitionAnimation.Current);
            listView.AppearProgress = transitionAnimation.Current;
        }

        // Refreshes only when the centered picture changes, so paging through the list updates the
        // title and buttons once per picture.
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
    /// Sets the title, info text and buttons for the centered picture. An out-of-range index leaves
    /// them as they were, but the final visibility rule still applies.
    /// </summary>
    private void UpdateControls()
    {
        if ((index >= 0) && (index < pictures.Length))
        {
            navigationTitle.Text = pictures[index].name;
            
            // The info button is offered only when there is some text to show.
            if (string.IsNullOrEmpty(pictures[index].description) && string.IsNullOrEmpty(pictures[index].copyright))
            {
                pictureInfoButton.SetActive(false);
            }
            else
            {
                pictureInfoButton.SetActive(true);
            }

            string imageFile = GalleryProvider.imagePath(pictures[index].id, false);
            // Sharing attaches the full-size image file, so the share button needs that file on
            // disk.
            if (!System.IO.File.Exists(imageFile))
            {
                pictureShareButton.SetActive(false);
            }
            else
            {
                pictureShareButton.SetActive(true);
            }
            
            Uri link;
            bool copyRight = Uri.TryCreate(pictures[index].copyright, UriKind.Absolute, out link) && (link.Scheme == Uri.UriSchemeHttp);
            if (copyRight)
            {
                infoText.Text = pictures[index].description;
                infoText.Copyright = pictures[index].copyright;
            }
            else
            {
                if (string.IsNullOrEmpty(pictures[index].description))
                {
                    infoText.Text = pictures[index].copyright;
                }
                else
                {
                    infoText.Text = pictures[index].description + "\n\n" + pictures[index].copyright;
                }
                infoText.Copyright = string.Empty;
            }
        }

        // While the info text is shown, both buttons are hidden, overriding the choices made
        // above.
        if (infoTextVisible == true)
        {
            pictureInfoButton.SetActive(false);
            pictureShareButton.SetActive(false);
        }
    }

    /// <summary>
    /// Read from the list on every call, so it needs listView to exist.
    /// </summary>
    public int index
    {
        get { return listView.CenterIndex; }
    }

    /// <summary>
    /// Resets the list to pictures and jumps to imageIndex. It assigns the id so the GalleryPicture
    /// starts loading its thumbnail, then animates from origin and size to the full view.
    /// </summary>
    public void ShowImage(int imageIndex, Vector2 origin, Vector2 size)
    {
        if (listView != null)
        {
            listView.pictures = pictures;
            listView.SimpleResetContent();
            listView.ScrollToItem(0, imageIndex);

            GalleryPicture gp = listView.GetItem(0, imageIndex) as GalleryPicture;
            if (gp != null)
            {
                gp.ImageId = pictures[imageIndex].id;
            }

            transitionSize = size;
            listView.Anchor = new anchor[2];
            transitionOrigin = origin;
        }
        
        navBarAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);
        transitionAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);
        // Target 0 with no duration, so each opening starts with the info text hidden, matching
        // infoTextVisible below.
        infoTextAnimation.StartAnimation(0.0f, 0.0f, Curve.Linear, 0.0f);
        infoTextVisible = false;
    }

    public void CloseImage(Vector2 origin, Vector2 pictureSize)
    {
        // Ignored while the opening transition or a nav bar fade is still running.
        if (transitionAnimation.Processing || navBarAnimation.Processing)
        {
            return;
        }
        
        if (listView != null)
        {
            transitionSize = pictureSize;
            transitionOrigin = origin;
            listView.ScrollToItem(0, listView.FirstVisibleItem.Value);
            
            // Deactivates the view once the shrink ends, then clears itself so that a later
            // ShowImage does not also hide the view when it finishes.
            transitionAnimation.OnFinish = () =>
            {
                SetActive(false);
                transitionAnimation.OnFinish = null;
            };
        }
        
        transitionAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);
        navBarAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);
    }

    void Close(Control who)
    {
        // While the info text is up, Back first hides the info text instead of leaving the
        // gallery.
        if (infoTextVisible == true)
        {
            OpenInfo(who);        
            return;
        }

        GameObject go = GameObject.Find("InfoView");
        if (go != null)
        {
            InfoView iv = go.GetComponent<InfoView>();
            iv.HideBigGallery();
        }
    }

    /// <summary>
    /// Toggles the info text fade from its current alpha and refreshes the buttons, which
    /// UpdateControls hides while the text is shown.
    /// </summary>
    void OpenInfo(Control who)
    {
        if (infoTextVisible == true)
        {
            // Scales duration by the alpha still to cover, so speed stays constant.
            infoTextAnimation.StartAnimation(0.0f, infoText.alpha, Curve.Linear, animationDuration * infoText.alpha);
        }
        else
        {
            FlurryAgent.Instance.logEvent("Info - GalleryPictureInfo");
            infoTextAnimation.StartAnimation(1.0f, infoText.alpha, Curve.Linear, animationDuration * (1.0f - infoText.alpha));
        }

        infoTextVisible = !infoTextVisible;

        UpdateControls();
    }

    void Share(Control who)
    {
        FlurryAgent.Instance.logEvent("Info - GalleryShare");
        
        string message = string.Empty;
        string imageId = pictures[index].id;
        if (!string.IsNullOrEmpty(pictures[index].name))
        {
            message += pictures[index].name + " ";
        }
        if (!string.IsNullOrEmpty(pictures[index].copyright))
        {
            message += pictures[index].copyright + " ";
        }
        message += Localization.Localize("TWITTER_COPYRIGHT_APODS", "share") + " ";
        string link = ShareProvider.GetSharingMessageLink();
        if (!string.IsNullOrEmpty(link))
        {
            message += link;
        }
        Sharing.Instance.ShareActivity(message, Localization.Localize("EmailSubject", "share"), GalleryProvider.imagePath(imageId, false));
    }

    private void OnPictureClick(int index)
    {
        // While both the info text and the nav bar are shown, taps on the picture do nothing, so
        // the bar cannot be hidden under open info text.
        if ((infoTextVisible == true) && (navBarVisible == true))
        {
            return;
        }

        if (navBarVisible == true)
        {
            // Fades the bar out from its current alpha; with alpha 0.5 the fade takes 0.15 s.
            navBarAnimation.StartAnimation(0.0f, navigationBar.alpha, Curve.Linear, animationDuration * navigationBar.alpha);
        }
        else
        {
            // Mirror of the fade-out: duration is proportional to 1 - alpha.
            navBarAnimation.StartAnimation(1.0f, navigationBar.alpha, Curve.Linear, animationDuration * (1.0f - navigationBar.alpha));
        }

        navBarVisible = !navBarVisible;
    }
}
