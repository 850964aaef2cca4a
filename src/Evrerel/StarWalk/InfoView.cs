/*
 * Runs the information panel for the sky object currently in focus: a navigation bar with back and
 * share buttons, a menu of sections, a sliding panel that shows one content view at a time, and a
 * strip of short facts. Choosing a menu entry goes through OnButtonClick to MenuButtonClicked,
 * which picks the content view and moves the slider between hidden, closed and opened states.
 * Three AnimatedFloat fields drive all motion: switchAnimation slides the panel, factAnimation
 * shows or hides the facts, and switchObjectAnimation fades everything while one object is swapped
 * for another. OnLayout advances the slider and object-switch animations and then positions every
 * part; ShortFactsLayout advances the fact animation. InfoProvider supplies the data and the stack
 * of opened objects, and calls back through ShowPanel when its camera move ends.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Metrics;
using Evrerel.Sky.Atlas;

namespace Evrerel.StarWalk
{
    /// <summary>
    /// Panel for one info object; Awake wires child controls, Start does the deferred init, and
    /// OnLayout runs the per-frame geometry.
    /// </summary>
    public class InfoView : Evrerel.Interface.Panel
    {
        /// <summary>
        /// Receives the full menu name (such as "MenuGallery") of a section being opened, or null
        /// when the current object is being removed in RollBack.
        /// </summary>
        public delegate void OnInfoItemOpenDelegate(string infoItem);
        public OnInfoItemOpenDelegate OnInfoItemOpen;
        /// <summary>
        /// Height of one menu entry; MenuLayout adds a 2-unit gap between entries.
        /// </summary>
        const int menuItemHeight = 50;
        const float animationDuration = 0.3f;
        const float infoTouchTimeLimit = 2.0f; // in seconds
        const float sliderPanelOpenBorderLandscape = 58f;
        const float sliderPanelOpenBorderPortrait = 88f;
        /// <summary>
        /// Arrow rotation for the selected menu entry while the slider is not opening; OnLayout
        /// sets it to 0 in landscape and 270 in portrait.
        /// </summary>
        private float arrowAngleClosed;
        private float arrowAngleOpened = 180f;

        /// <summary>
        /// Overlap subtracted from the slider and menu placement in OnLayout so neighbouring panels
        /// can share an edge.
        /// </summary>
        public float BorderOverlay = 0;
  
        /// <summary>
        /// Set once the wiki page has been requested for the current object, so MenuButtonClicked
        /// loads it only on the first wiki selection; Prepare clears it.
        /// </summary>
        private bool wikiLoaded;
        /// <summary>
        /// Web views whose visibility Update syncs with the big gallery; only webWiki is added.
        /// </summary>
        private List<WebView> webViewList = new List<WebView>();

        [SerializeField]
        private Control safeZoneControl;
        [SerializeField]
        private Control navigationBar;
        [SerializeField]
        private Control navigationBarSafeZoneControl;

        private Control sliderPanel;
        private Control sliderLandscape;
        private Control sliderPortrait;

        [SerializeField]
        private Control menuPanel;
        [SerializeField]
        private Control menuPanelSafeZoneControl;
        [SerializeField]
        private Control menuPanelFadeIcons;
        private Control menuLandscape;
        private Control menuPortrait;
        private Control slideButtonView;

        [SerializeField]
        private Control mainView;
        private Control mainLandscape;
        private Control mainPortrait;
    
        [SerializeField]
        private Control factView;
        [SerializeField]
        private Control factViewSafeZoneControl;
        private InfoCaptions infoCaptions;
        [SerializeField]
        private InteriorView interiorView;

    
        private DynamicButton infoButton;
        
        [SerializeField]
        private ScrollView menuScrollView;
        /// <summary>
        /// Visible menu entries keyed by their index in infoProvider.availableItems, so MenuLayout
        /// places them in the provider's order, not in scroll-view child order.
        /// </summary>
        private SortedDictionary<int, GameObject> menuDict = new SortedDictionary<int, GameObject>();
        private SpriteText navigationTitle;
        private Evrerel.Interface.Sprite factShadow;

        /// <summary>
        /// Child of mainView that UpdateSliderActiveView leaves active; null means no content view
        /// (the plain object view).
        /// </summary>
        private GameObject activeSliderGameObject;
        /// <summary>
        /// Slider offset at progress 0 of switchAnimation; SliderLayout interpolates from here to
        /// sliderPosEnd.
        /// </summary>
        private float sliderPosBegin;
        private float sliderPosEnd;
        /// <summary>
        /// Slider visibility from 0 to 1 derived by SliderLayout, used by ShortFactsLayout to push
        /// the facts away as the slider comes in.
        /// </summary>
        private float sliderProgress;
        /// <summary>
        /// Drives the slider slide; its Current is the interpolation weight in SliderLayout.
        /// </summary>
        private AnimatedFloat switchAnimation = new AnimatedFloat();
        private AnimatedFloat factAnimation = new AnimatedFloat();
        /// <summary>
        /// Object-switch fade; its Current multiplies the appearance progress and the info button
        /// alpha, so 0 hides the whole panel content.
        /// </summary>
        private AnimatedFloat switchObjectAnimation = new AnimatedFloat();

        private GalleryVList galleryVList;
        private BigGalleryView bigGalleryView;
        private TextList genInfoList;
        private TextList interiorList;
        private TextList mythList;
        private TableList tableList;
        private Control atlasView;
        private Control missionView;
        private ClippingPanel clippingPanel;

        /// <summary>
        /// Size at the last full layout pass; OnLayout redoes orientation-dependent geometry only
        /// when get_size() differs.
        /// </summary>
        private Vector2 infoSize = Vector2.zero;

        private WebView webWiki;

        [SerializeField]
        private SpriteText factText;

        /// <summary>
        /// Fact view height from the prefab, used by ShortFactsLayout as the minimum height.
        /// </summary>
        private float defaultFactViewHeight;
        private float _appearanceProgress = 0;
        InfoProvider infoProvider = InfoProvider.Instance;

        private Button slideButton;
        /// <summary>
        /// Full menu name of the current section; the empty string means none, so the next click is
        /// not taken as a repeat click.
        /// </summary>
        private string selectedItem;
        private string prevItem;
        /// <summary>
        /// Current slider state; the X2Y values mark a running slide from X to Y and the
        /// animation's OnFinish sets the final state.
        /// </summary>
        private SliderState sliderState;
        private float factProgress = 1f; // 1 - visible, 0 - invisible
        private Button backButton;
        /// <summary>
        /// Mission name to pick once the missions view becomes the active view; Update consumes it
        /// and then sets it back to null.
        /// </summary>
        public string missionToSelect;

        private void Start()
        {
            // Awake has already run by now, so DoInit can rely on the reparented navigation
            // buttons.
            DoInit();
            OnEnableImplEvrerel();
        }
        
        //in Awake info object is being added to game, so we need to do init only in Start
        private void DoInit()
        {
            // Zero-duration animation that pins switchObjectAnimation.Current at 1, so the
            // appearance progress is not scaled down to 0 before any object switch.
            switchObjectAnimation.StartAnimation(1f, 1f, Curve.Linear, 0);

            // The info button goes under the safe-zone control when one is assigned, so it stays
            // clear of screen insets.
            infoButton = InterfaceScript.CreateButton("InfoButton", Control.anchor.CENTER, Control.anchor.MIN_SIDE, safeZoneControl != null ? safeZoneControl.transform : transform, OnButtonClick) as DynamicButton;
            // Starts invisible and inactive; Update fades it in only when the provider asks for
            // it.
            infoButton.SetAlpha(0, true);
            infoButton.SetActive(false);
            infoButton.interfaceAnimationSpeed = 10f;

            UIUtils.ChangeStyleRecursively(infoButton.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            // Awake moved BackButton and ShareButton under navigationBarSafeZoneControl when that
            // control exists, so they are looked up there first.
            backButton = (navigationBarSafeZoneControl ?? navigationBar).GetChild<Button>("BackButton");
            backButton.OnButtonClick = BackButonClick;
            Button button = (navigationBarSafeZoneControl ?? navigationBar).GetChild<Button>("ShareButton");
            // Share sends the current object's title with no image.
            button.OnButtonClick = (sender) =>
            {
                Audio.PlayClick();
                Evrerel.Metrics.Analytics.LogEvent("Share", "InfoHeader");
                SkyCore.interfaceScript.Share(infoProvider.Title, null);
            };

            navigationBar.SetActive(true);
        }
        
        /// <summary>
        /// Goes back one object: after the fade-out, RollBack either reveals the previous object
        /// or, when none is left, calls the completion with true and the panel closes.
        /// </summary>
        private void BackButonClick(Button who)
        {
            // Ignored while any object-switch, slider or camera animation runs, so stacked
            // transitions cannot interleave.
            if (switchObjectAnimation.Processing || switchAnimation.Processing || infoProvider.CameraAnimationProcessing) {
                return;
            }
            Audio.PlayClick();
            // A completion of false (previous object shown) does nothing here, so one press steps
            // back exactly one object.
            RollBack((x) =>
            {
                if (x) Opened = false;
            });
        }

        /// <summary>
        /// Completion kept across the camera move; ShowPanel calls it with false once the previous
        /// object is shown again.
        /// </summary>
        private Action<bool> rollBackCompletion;
        
        /// <summary>
        /// Fades the panel out, pops the current object from the provider and either re-prepares
        /// for the previous one or reports that the stack is empty.
        /// </summary>
        private void RollBack(Action<bool> completion)
        {
            // Clears any completion from an earlier step so only the one stored in this step can
            // fire.
            rollBackCompletion = null;
            switchObjectAnimation.OnFinish = () =>
            {
                // Tells listeners that no section is open while the object changes.
                OnInfoItemOpen(null);
                
                //remove currently opened info object
                bool returnToPrevious = infoProvider.RemoveInfoObject();
                // RemoveInfoObject returns true when a previous object remains to return to.
                if (returnToPrevious) {
                    rollBackCompletion = completion;
                    // The panel stays faded out until the provider signals the end of its camera
                    // move; ShowPanel then fades it back in.
                    infoProvider.ShowPanelOnCameraAnimationDone += ShowPanel;
                    Prepare();
                } else {
                    if (completion != null) {
                        completion(true);
                    }
                }
                // Detaches the handler so later runs of switchObjectAnimation do not repeat the
                // removal.
                switchObjectAnimation.OnFinish = null;
            };
            // Fades switchObjectAnimation with the non-linear curve over 0.3 s; the removal
            // happens only when it finishes.
            switchObjectAnimation.StartAnimation(0f, 1f, Curve.NonLinear, animationDuration);
        }
        
        /// <summary>
        /// Unwinds every opened object: each completion of false (a previous object was shown)
        /// starts another RollBack, and the first true closes the panel.
        /// </summary>
        public void ExternalClose()
        {
            if (switchObjectAnimation.Processing || switchAnimation.Processing || infoProvider.CameraAnimationProcessing) {
                return;
            }
            Action<bool> completion = null;
            // The lambda refers to itself through the local, so it is declared before being
            // assigned. With two objects stacked, the first RollBack shows the older one (false),
            // the second finds none left (true) and closes.
            completion = (x) =>
            {
                if (x) Opened = false;
                else RollBack(completion);
            };
            RollBack(completion);
        }
        
        /// <summary>
        /// Registers this view with the provider and wires the captions, interior view, navigation
        /// bar, shadows, fact view, slider, menu and content views; infoProvider.Init runs last,
        /// once all of these exist.
        /// </summary>
        public override void Awake()
        {
            infoProvider.MainInfoView = this;
            base.Awake();
            // The captions control is handed to the sky selection as well as to this view.
            infoCaptions = this.GetChild<InfoCaptions>("InfoCaptions");
            infoCaptions.SetProvider(infoProvider);
            ((SelectionScript) SkyCore.selection).infoCaptions = infoCaptions;

            interiorView.ownerView = this;
            interiorView.SetProvider(infoProvider);

            
            // ForceInit runs before the child lookups below so the navigation bar's children are
            // in place.
            navigationBar.GetComponent<NavigationBar>().ForceInit();
            navigationTitle =  navigationBar.transform.Find("InfoTitle").GetComponent<SpriteText>();
            // With a safe-zone control, the back button, title and share button move under it,
            // which is why DoInit searches there.
            if (navigationBarSafeZoneControl != null) {
                navigationBar.transform.Find("BackButton").parent = navigationBarSafeZoneControl.transform;
                navigationTitle.transform.parent = navigationBarSafeZoneControl.transform;
                navigationBar.transform.Find("ShareButton").parent = navigationBarSafeZoneControl.transform;
            }
            
            // The navigation bar and the portrait menu get a vertical shadow, the landscape menu a
            // plain one, placed at z 100 under their parent.
            var shadow = (GameObject)Instantiate(Resources.Load ("Prefabs/Interface/PanelShadowVertical"));
            shadow.transform.parent = navigationBar.gameObject.transform;
            shadow.transform.localPosition = new Vector3(0, 0, 100);
            
            menuLandscape = menuPanel.GetChild<Control>("BackViewLandscape");
            var shadow2 = (GameObject)Instantiate(Resources.Load ("Prefabs/Interface/PanelShadow"));
            shadow2.transform.parent = menuLandscape.gameObject.transform;
            shadow2.transform.localPosition = new Vector3(0,0,100);
            
            menuPortrait = menuPanel.GetChild<Control>("BackViewPortrait");
            var shadow3 = (GameObject)Instantiate(Resources.Load ("Prefabs/Interface/PanelShadowVertical"));
            shadow3.transform.parent = menuPortrait.gameObject.transform;
            shadow3.transform.localPosition = new Vector3(0,0,100);

            var shadow4 = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));
            shadow4.transform.parent = factView.gameObject.transform;
            shadow4.transform.localPosition = new Vector3(0,0,100);
            // The fact shadow is turned 180 degrees so it casts upward from the fact view's top
            // edge.
            shadow4.transform.localEulerAngles = new Vector3(0,0,180);
            factShadow = shadow4.GetComponent<Evrerel.Interface.Sprite>();
            // Anchored across the width and to the max side; its vertical borders are swapped to
            // match the rotation, keeping the old BorderMin.y as BorderMax.y.
            factShadow.Anchor = new [] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
            factShadow.BorderMax.y = factShadow.BorderMin.y;
            factShadow.BorderMin.y = 0;
            // Captured before any ShortFactsLayout call changes DesignSize.y.
            defaultFactViewHeight = factView.DesignSize.y;
            // Tapping the facts shows another fact, or starts the unlock flow when the object is
            // locked.
            factView.gameObject.GetComponent<Button>().OnButtonClick += delegate(Button b)
            {
                if (infoProvider.ObjectLocked()) {
                
                    OnUnlockClick(factView);
                    return;
                }
                factText.Text = infoProvider.GetFact();
            };
            
            sliderPanel = this.GetChild<Control>("PanelSlider");

            sliderLandscape = sliderPanel.GetChild<Control>("BackViewLandscape");           
            sliderPortrait = sliderPanel.GetChild<Control>("BackViewPortrait");
            slideButtonView = sliderPanel.GetChild<Control>("SlideButtonView");
            // Zero size until OnLayout sets its thickness to 42 in the orientation's sliding axis.
            slideButtonView.DesignSize = Vector2.zero;
            
            mainLandscape = mainView.GetChild<Control>("BackViewLandscape");           
            mainPortrait = mainView.GetChild<Control>("BackViewPortrait");


            slideButton = slideButtonView.GetChild<Button>("SlideButton");
            clippingPanel = mainView.GetChild<ClippingPanel>("GalleryListClippingPanel");
            // Toggles only between OPENED and CLOSED; a press while HIDDEN or mid-slide does
            // nothing.
            slideButton.OnButtonClick = delegate
            {
                if (sliderState == SliderState.OPENED) {
                    CloseSlider(true);
                } else if (sliderState == SliderState.CLOSED) {
                    OpenSlider(true);
                }
            };


            // Every child of the scroll view whose name starts with "Menu" is a section button;
            // its name is the key passed to OnButtonClick.
            Transform itemTransform = menuScrollView.transform;
            foreach (Transform child in itemTransform) {
                GameObject obj = child.gameObject;
                if (obj.name.StartsWith("Menu")) {
                    obj.GetComponent<Button>().OnButtonClick += OnButtonClick;
                }
            }

            genInfoList = mainView.GetChild<TextList>("TextList");
            mythList = mainView.GetChild<TextList>("MythList");
            tableList = mainView.GetChild<TableList>("TableList");
            interiorList = mainView.GetChild<TextList>("InteriorList");


            // A tap inside a text or table list repeats its menu key; as that section is already
            // selected, OnButtonClick toggles the slider.
            genInfoList.OnItemClickAction += () => { OnButtonClick("MenuGenInfo");};
            mythList.OnItemClickAction += () => { OnButtonClick("MenuMyth"); };
            tableList.OnItemClickAction += () => { OnButtonClick("MenuFigures"); };
            interiorList.OnItemClickAction += () => { OnButtonClick("MenuInterior"); };

            webWiki = mainView.GetChild<WebView>("WebWiki");

            // The wiki web view is the only entry of webViewList, so WebViewInit and the
            // visibility sync in Update cover it.
            webViewList.Add(webWiki);

            foreach (WebView wv in webViewList) {
                WebViewInit(wv);
            }

            galleryVList = mainView.GetChild<GalleryVList>("GalleryList");
            // The gallery list and the big gallery share the provider's gallery picture source.
            galleryVList.pictureProvider = infoProvider.infoGalleryProvider;
            
            galleryVList.SetActive(false);

            // The atlas and mission views are created from prefabs under mainView, so
            // UpdateSliderActiveView switches them like the other content views.
            atlasView = (Instantiate(Resources.Load("Prefabs/Interface/Info/Atlas/AtlasView")) as GameObject).GetComponent<Control>();
            atlasView.transform.parent = mainView.transform;
            atlasView.SetActive(false);
            atlasView.GetComponent<AtlasView>().SetAtlasProvider(AtlasProvider.Instance);
            // Picking an atlas feature closes the slider to its button strip before the provider
            // acts on the feature.
            atlasView.GetComponent<AtlasView>().OnAtlasItemSelected += delegate(FeatureData item)
            {
                CloseSlider(true);
                infoProvider.AtlasItemSelected(item);
            };

            missionView = (Instantiate(Resources.Load("Prefabs/Interface/Info/MissionView")) as GameObject).GetComponent<Control>();
            missionView.transform.parent = mainView.transform;
            missionView.SetActive(false);
            // Picking a mission closes the slider before the provider acts on the mission.
            missionView.GetComponent<MissionView>().OnMissionItemSelected += delegate (string item) {
                CloseSlider(true);
                infoProvider.MissionItemSelected(item);
            };

            bigGalleryView = this.GetChild<BigGalleryView>("BigGallery");
            bigGalleryView.transform.parent = transform;
            bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FILL_TO_FIT;
            // The big gallery starts hidden; its close button routes to HideBigGallery so the
            // image returns to its thumbnail.
            if (bigGalleryView != null) {
                bigGalleryView.SetActive(false);
                bigGalleryView.PictureProvider = infoProvider.infoGalleryProvider;
                bigGalleryView.CloseDelegate = HideBigGallery;
            }

            // Sizes the fact view once from its current text before the first OnLayout.
            ShortFactsLayout();

            menuPanel.SetActive(true);
            sliderPanel.SetActive(true);

            // The provider is initialised last, after every control it may reach is wired.
            infoProvider.Init(this);
        }

        /// <summary>
        /// Each web view is initialised and kept active but not visible; Update and PrepareWebView
        /// decide when it shows.
        /// </summary>
        void WebViewInit(WebView wv)
        {
            wv.Init();
            wv.SetVisibility(false);
            wv.SetActive(true);
        }
        
        /// <summary>
        /// Per-frame info button fade, web view visibility, menu entry colours and arrow, and
        /// hand-off of a pending mission.
        /// </summary>
        public override void Update() {
            base.Update();
            
            // Alpha target is switchObjectAnimation.Current only when the provider wants the
            // button, the missions view is active and the slider is CLOSED or HIDDEN; otherwise 0.
            infoButton.SetAlpha(infoProvider.ShowInfoButton && activeSliderGameObject == missionView.gameObject && (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDDEN) ? 1f * switchObjectAnimation.Current : 0f, false);
            
  
            // Accepts touches only once more than half faded in.
            infoButton.MouseControl = infoButton.alpha > 0.5f;
            // Stays active while either the target or the current alpha is nonzero, so a fade-out
            // can finish before deactivation.
            infoButton.SetActive(infoButton.TargetAlpha != 0 || infoButton.alpha != 0);
            // Caption width limited to the panel width minus 100 units.
            infoButton.WidthLimit = get_size().x - 100;
            if (infoProvider.ShowInfoButton) {
                infoButton.CaptionText = infoProvider.InfoButtonCaption;
            }


            // A web view is shown only while it is active in the hierarchy and the big gallery
            // exists and is not on screen.
            foreach (WebView wv in webViewList) {
                wv.SetVisibility(wv.gameObject.activeInHierarchy && bigGalleryView != null && !bigGalleryView.gameObject.activeInHierarchy);
            }


            Transform itemTransform = menuScrollView.transform;
            foreach (Transform child in itemTransform) {
                GameObject obj = child.gameObject;
                if (obj.name.StartsWith("Menu")) {
                    foreach (Transform t in obj.transform) {
                        SpriteBase sb = t.GetComponent<SpriteBase>();
                        // Lock badges keep their own colour.
                        if (sb == null || sb.name == "locked") {
                            continue;
                        }
                        // Each sprite of the selected entry takes the selected colour key; the
                        // others take the unselected one.
                        sb.colorTag = obj.name == selectedItem ? "infoSelectedSectionTextColor" : "infoUnselectedSectionTextColor";
                        if (sb.name == "arrow") {
                            
                            if (obj.name == selectedItem) {
                                // The arrow points open while the slider is OPENED or sliding
                                // toward open (HIDE2OPEN, CLOSE2OPEN), closed in any other state.
                                sb.transform.rotation = Quaternion.AngleAxis((sliderState == SliderState.OPENED || sliderState == SliderState.HIDE2OPEN || sliderState == SliderState.CLOSE2OPEN) ? this.arrowAngleOpened : this.arrowAngleClosed, Vector3.forward);
                            }
                            // Only the selected entry shows its arrow.
                            sb.alpha = obj.name == selectedItem ? 1 : 0;
                        }
                        // Sprites whose colour tag is null or empty are left untouched.
                        if (sb != null && sb.colorTag != null && "" != sb.colorTag) {
                            sb.color = Styles.Instance.ColorByKey(sb.colorTag);
                        }
                    }
                }
            }

            // A pending mission is delivered only after the missions view has become the active
            // content view, and is then cleared so it fires once.
            if (!String.IsNullOrEmpty(missionToSelect) && activeSliderGameObject == missionView.gameObject) {
                (missionView as MissionView).OnMissionItemSelected(missionToSelect);
                missionToSelect = null;
            }
        }

        /// <summary>
        /// Resets the panel for the object the provider now holds: data, captions, slider, menu and
        /// selection.
        /// </summary>
        public void Prepare()
        {
            // When the panel is inactive, switchObjectAnimation is pinned at 1 so the panel
            // appears fully once opened.
            if (!gameObject.activeSelf) {
                switchObjectAnimation.StartAnimation(1f, 1f, Curve.Linear, 0);
            }
            // Forces the wiki to reload for the new object.
            wikiLoaded = false;
            infoProvider.UpdateData();
            infoCaptions.RecreateCaptions();

            Analytics.LogEvent("Object", "Info", infoProvider.AnalyticsTag);
            factProgress = 1f;
            // The slider starts HIDDEN at minus its full size on both ends, then HideSlider(false)
            // runs a zero-length hide to settle the state. Example: a 600-wide landscape slider
            // sits at -600.
            sliderState = SliderState.HIDDEN;

            if (Screen.width >= Screen.height) {
                sliderPosBegin = sliderPosEnd = -sliderPanel.get_size().x;
            }
            else {
                sliderPosBegin = sliderPosEnd = -sliderPanel.get_size().y;
            }
            HideSlider(false);
            // Fills every section for the new object and selects the initial one.
            UpdateOnEnabled();


            // A pending mission opens the missions section. The direct MenuButtonClicked call
            // makes missions the active view even if OnButtonClick returns early while
            // switchObjectAnimation is running.
            if (!string.IsNullOrEmpty(missionToSelect) && infoProvider.availableItems.Contains("Missions")) {
                MenuButtonClicked("MenuMissions");
                OnButtonClick("MenuMissions");
            }
        }

        /// <summary>
        /// Ends the app-indexing view action for the current title as the panel opens.
        /// </summary>
        public override void WillOpen()
        {
            AppIndexing.EndAction(AppIndexing.Action.VIEW_ACTION, infoProvider.Title, "https://" + AppIndexingDomain.appIndexingDomain + "/");
            base.WillOpen();
            // The object shows through the screen: a press beside its controls goes to the sky's
            // root, which turns and zooms the object.
            MouseControl = false;
            // A big gallery left open by the previous visit is hidden.
            if (bigGalleryView != null) {
                bigGalleryView.SetActive(false);
            }
        }
        
        /// <summary>
        /// Loads the provider's data into every content view, rebuilds the menu and picks the first
        /// selection.
        /// </summary>
        private void UpdateOnEnabled()
        {
            // The object entry shows icon when 3D is allowed and iconNo3D otherwise.
            Button b = menuScrollView.transform.Find("MenuObject").GetComponent<Button>();
            if (b != null) {
                SpriteBase icon = b.GetChild<SpriteBase>("icon");
                SpriteBase icon3D = b.GetChild<SpriteBase>("iconNo3D");
                icon.SetActive(infoProvider.Allowed3D);
                icon3D.SetActive(!infoProvider.Allowed3D);
            }
            
            genInfoList.Text = infoProvider.generalInfoBody;
            genInfoList.Copyright = string.Empty;
            interiorList.Text = infoProvider.interiorBody;
            interiorList.Copyright = string.Empty;
            mythList.Text = infoProvider.mythBody;
            mythList.Copyright = infoProvider.mythLink;

            tableList.UpdateTable(infoProvider.figureData);
            if (atlasView) {
                // The atlas view is activated just for its Prepare with the object's tag and
                // radius, then left inactive; UpdateSliderActiveView decides whether it shows.
                if (infoProvider.availableItems.Contains("Atlas")) {
                    atlasView.SetActive(true);
                    atlasView.GetComponent<AtlasView>().Prepare(infoProvider.Tag, infoProvider.Radius);
                    atlasView.SetActive(false);
                } else {
                    atlasView.SetActive(false);
                }
            }
            
            // Same pattern for missions: prepared with the provider's mission tags while active,
            // then left inactive.
            if (missionView) {
                if (infoProvider.availableItems.Contains("Missions")) {
                    missionView.SetActive(true);
                    missionView.GetComponent<MissionView>().Prepare(infoProvider.missionTags);
                    missionView.SetActive(false);
                } else {
                    missionView.SetActive(false);
                }
            }

            navigationTitle.Text = infoProvider.Title;

            // Rebuilds and lays out the menu, then scrolls it to the start.
            UpdateMenuItems();
            menuScrollView.ScrollToItem(0,0,false);

            // The fact strip is active only when the provider has facts.
            if (infoProvider.FactsAvailable) {
                factText.Text = infoProvider.GetFact();
                factView.SetActive(true);
            }
            else {
                factView.SetActive(false);
            }


            // Cleared so the selection below is not taken as a repeat click, which would toggle
            // the slider instead.
            selectedItem = string.Empty;
            // InfoMode holds a full menu name; Substring(4) drops "Menu" to match availableItems.
            // Example: "MenuAtlas" is honoured only if "Atlas" is available.
            if (!string.IsNullOrEmpty(infoProvider.InfoMode) && infoProvider.availableItems.Contains(infoProvider.InfoMode.Substring(4))) {
                OnButtonClick(infoProvider.InfoMode);

                // Scrolls the menu to the preselected entry using the same coordinate MenuLayout
                // set for it (BorderMax.y in landscape, BorderMin.x in portrait), minus the
                // displacement MenuLayout added.
                foreach (int num in menuDict.Keys) {
                    Control c = menuDict[num].GetComponent <Control>();
                    if (c.name == infoProvider.InfoMode) {
                        menuScrollView.ScrollToPos((Screen.width >= Screen.height ? c.BorderMax.y : c.BorderMin.x)  - menuScrollView.Displacement, false, false);
                    }
                }
            }else if (infoProvider.availableItems.Count > 0) {
                // With no usable InfoMode, the first available item is selected; with an empty
                // list nothing is selected.
                string name = infoProvider.availableItems[0];
                OnButtonClick("Menu" + name);
            }

            // Applies the chosen active view and loads the gallery thumbnails.
            UpdateSliderActiveView();
            PopulateGallery();

        }


        /// <summary>
        /// On disable all web views are hidden and every content view is deactivated by clearing
        /// the active view.
        /// </summary>
        public override void OnDisableImplEvrerel()
        {
            foreach (WebView wv in webViewList) {
                wv.SetVisibility(false);
            }
            activeSliderGameObject = null;
            UpdateSliderActiveView();
        }

        /// <summary>
        /// Shows only the menu buttons whose item the provider lists, indexes them by that list and
        /// lays them out.
        /// </summary>
        private void UpdateMenuItems()
        {
            // Rebuilt from scratch; two menu buttons with the same suffix would give Add a
            // duplicate key, which throws.
            menuDict.Clear();
            Transform itemTransform = menuScrollView.transform;
            foreach (Transform child in itemTransform) {
                var obj = child.gameObject;
                if (obj.name.StartsWith ("Menu")) {
                    // Drops the four-character "Menu" prefix; "MenuMyth" becomes "Myth".
                    var menuItemName = obj.name.Substring(4);
                    // FindIndex returns -1 for items the provider does not list, so those buttons
                    // are hidden below.
                    var idx = infoProvider.availableItems.FindIndex(s => { return s == menuItemName; });

                    if (idx >= 0 && idx <= infoProvider.availableItems.Count) {
                        obj.SetActive (true);
                        menuDict.Add (idx, obj);

                        // A child named "locked" shows while the provider reports the item locked.
                        Transform locker = obj.transform.Find("locked");
                        if (locker) {
                            locker.gameObject.SetActive(infoProvider.ItemLocked(menuItemName));
                        }

                    } else {
                        obj.SetActive (false);
                    }
                }
            }
            // Resets the scroll content before MenuLayout recomputes the size and positions.
            menuScrollView.ResetContent();
            MenuLayout();
        }

        /// <summary>
        /// Rebuilds the menu after gallery pictures are found, so the gallery entry can appear.
        /// </summary>
        private void AddGalleryItem()
        {
            menuDict.Clear();
            UpdateMenuItems();
        }
        
        /// <summary>
        /// Loads the wiki URL into the web view; any other menu name is ignored. A web view that is
        /// not active is made active but kept not visible first.
        /// </summary>
        private void PrepareWebView(WebView wv, string menuName)
        {
            if (menuName == "MenuWiki") {
                if (!wv.isActiveAndEnabled) {
                    wv.SetActive(true);
                    wv.SetVisibility(false);
                }
                wv.LoadURL(infoProvider.wikiUrlString);
                wikiLoaded = true;
            }
        }
        
        /// <summary>
        /// Sets the menu scroll size and places each visible entry in menuDict order at 52-unit
        /// steps: stacked vertically in landscape, in a row in portrait.
        /// </summary>
        public void MenuLayout()
        {
            // n entries take n*52-2 units, with no gap after the last. Example: 5 entries give
            // 258.
            var contentSize = menuDict.Keys.Count * (menuItemHeight + 2) - 2;
            menuScrollView.ContentSize = contentSize;
            // Scroll dimension 0 in portrait, 1 in landscape.
            menuScrollView.Dimension = Screen.width < Screen.height ? 0 : 1;
            float begin = menuScrollView.Displacement;
            if (Screen.width < Screen.height) {
                // In portrait a short row is centred. Example: a 375-unit-wide screen and 258
                // units of content add (375-258)/2 = 58.5; a row wider than the screen adds 0.
                begin += Mathf.Max((Screen.width / PixelScale - contentSize) / 2, 0);
            }
            // The start offset is passed through WholePixel before the entries are placed.
            begin = WholePixel(begin);
            foreach (int key in menuDict.Keys) {
                Control c = menuDict[key].GetComponent<Control>();

                // Landscape entries are placed from the top with BorderMax.y; portrait ones from
                // the left with BorderMin.x. The other border is reset to 0.
                if (Screen.width >= Screen.height) {
                    c.Anchor = new [] {Control.anchor.CENTER, Control.anchor.MAX_SIDE};
                    c.BorderMax.y = begin;
                    c.BorderMin.x = 0;
                } else {
                    c.Anchor = new[] {Control.anchor.MIN_SIDE, Control.anchor.CENTER};
                    c.BorderMin.x = begin;
                    c.BorderMax.y = 0;
                }

                // Entries are moved to the scroll view's item layer when not already on it.
                if (c.gameObject.layer != menuScrollView.ItemLayer) {
                    c.gameObject.SetLayerRecursively(menuScrollView.ItemLayer);
                }
                begin += menuItemHeight + 2;
            }
        }
        
        /// <summary>
        /// Places the slider from switchAnimation and derives sliderProgress for the fact strip.
        /// </summary>
        public void SliderLayout()
        {
            
            float progress = switchAnimation.Current;
            // Linear blend of the two ends. Example: begin -600, end 0 and progress 0.25 give
            // -450.
            float slider = (1.0f - progress) * sliderPosBegin + progress * sliderPosEnd;

            if (Screen.width >= Screen.height) {
                // The slider can be no further in than the panel's appearance allows. Example:
                // appearance 0.5 on a 600-wide slider caps it at -300.
                sliderPanel.BorderMax.x = Mathf.Min(slider, (this._appearanceProgress - 1.0f) * sliderPanel.DesignSize.x);
            } else {
                sliderPanel.BorderMin.y = Mathf.Min(slider, (_appearanceProgress - 1.0f) * sliderPanel.DesignSize.y);
            }

            // For hide-bound and HIDDEN states sliderProgress is 1 - progress; in every other
            // state it is progress.
            if (sliderState == SliderState.OPEN2HIDE || sliderState == SliderState.CLOSE2HIDE || sliderState == SliderState.HIDDEN) {
                sliderProgress = 1 - progress;
            }
            else {
                sliderProgress = progress;
            }

        }


        /// <summary>
        /// Advances the fact animation while the slider is HIDDEN, resizes the fact view to its
        /// text and slides it out as the slider appears.
        /// </summary>
        public void ShortFactsLayout()
        {

            if (sliderState == SliderState.HIDDEN) {

                // factAnimation is advanced only here and only while HIDDEN; its OnFinish,
                // including the one set by HideFactsAndOpenSlider, depends on this.
                if (factAnimation.Processing) {
                    factAnimation.Update(Time.deltaTime);
                }
                else {
                    // A camera action less than 2 s ago counts as busy. Example: last action at
                    // 10.0 s and now 11.5 s gives 1.5 < 2, so the facts go away.
                    bool faster = Time.realtimeSinceStartup - infoProvider.infoCameraLastActionTime < infoTouchTimeLimit;
                    // Only from a fully hidden state does an idle camera bring the facts back,
                    // with a newly picked fact.
                    if (!faster && factProgress == 0) {
                        factAnimation.StartAnimation(1f, 0f, Curve.Linear, animationDuration);
                        factText.Text = infoProvider.GetFact();
                    } else if (faster && factProgress == 1f) {
                        factAnimation.StartAnimation(0f, 1f, Curve.Linear, animationDuration);
                    }

                }
                if (factAnimation.Processing) {
                    factProgress = factAnimation.Current;
                }
                
            } else {
                // Facts do not animate while the slider is anywhere but HIDDEN; factProgress keeps
                // its last value.
                factAnimation.StopAnimation();
            }
            Control parent = factText.get_parent();
            // Text width is the parent's expected width minus the text's side borders;
            // SetExpectedWidth then lets the text's height follow its wrapped content.
            float width = parent.get_expected_size(parent.get_parent()).x - factText.BorderMin.x - factText.BorderMax.x;
            factText.SetExpectedWidth(width);
            float expSize = factText.DesignSize.y + factText.BorderMin.y + factText.BorderMax.y;
            // Height is the larger of the text plus its borders and the prefab height, plus the
            // safe-zone control's bottom border when one exists.
            factView.DesignSize.y = Mathf.Max(expSize, defaultFactViewHeight) + (factViewSafeZoneControl != null ? factViewSafeZoneControl.BorderMin.y : 0);

            // Offset is (min(1 - sliderProgress, factProgress) * appearance - 1) * (height +
            // shadow). Example: fully shown gives 0; 0.5 with a 100 view and 10 shadow gives -55;
            // 0 moves both the view and its shadow off screen.
            factView.BorderMin.y = (Mathf.Min(1f - sliderProgress, factProgress) * _appearanceProgress - 1.0f) * (factView.DesignSize.y + factShadow.DesignSize.y);
        }

  
        /// <summary>
        /// Relays out for the current orientation, runs the panel's appearance offsets, advances
        /// the slide and fade animations, then places the slider, facts and menu.
        /// </summary>
        public override void OnLayout()
        {
            // True in landscape; the landscape backgrounds and geometry are chosen when it is set.
            bool landscapeHidden = !Device.IsPortrait;
            // The orientation-dependent geometry is recomputed only when the panel size has
            // changed since the last pass.
            if (get_size() != this.infoSize) {
                
                    // The bar grows by the top safe-area inset, converted to design units by
                    // dividing by PixelScale.
                    if (navigationBarSafeZoneControl != null) {
                        navigationBar.DesignSize.y = navigationBarSafeZoneControl.DesignSize.y +
                                                     SafeZones.GetInterfaceSafeZoneInsets().top / navigationBarSafeZoneControl.PixelScale;
                    }

                    // Landscape: the menu is a left column and the slider slides in from the left
                    // beside it.
                    if (landscapeHidden) {
                        //verticalpanel Landscape-Vertical
                        menuPanel.Anchor = new Control.anchor[2];
                        menuPanel.BorderMax.x = 0;
                        // Column width is 60 plus the left safe-area inset when a safe-zone
                        // control exists.
                        menuPanel.DesignSize.x = 60 + (menuPanelSafeZoneControl != null ? SafeZones.GetInterfaceSafeZoneInsets().left / menuPanelSafeZoneControl.PixelScale : 0);
                        menuPanel.DesignSize.y = get_size().y - navigationBar.DesignSize.y;

                        //infopanel Landscape-Vertical
                        sliderPanel.Anchor = new [] {Control.anchor.MAX_SIDE, Control.anchor.BOTH_SIDE};
                        // The slider begins below the navigation bar, overlapping it by
                        // BorderOverlay.
                        sliderPanel.BorderMax.y = navigationBar.DesignSize.y - BorderOverlay;
                        sliderPanel.BorderMin.y = 0;

                        slideButtonView.Anchor = new[] {Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE};
                        slideButtonView.DesignSize.x = 42;

                        mainView.BorderMin.x = 0;
                        mainView.BorderMax.y = 0;

                        // The fact strip starts to the right of the menu column.
                        factView.BorderMin.x = menuPanel.DesignSize.x;

                        //SlideButton Landscape-Vertical
                        slideButtonView.transform.localEulerAngles = new Vector3(0, 0, 0);

                        // The slider takes the width left after the menu column and overlap.
                        sliderPanel.DesignSize.x = get_size().x - menuPanel.DesignSize.x - this.BorderOverlay;

                        // Both slide ends become one value so a running slide shows no motion
                        // after a resize: open states pin to 0, all others to minus the slider
                        // width.
                        if (sliderState == SliderState.HIDDEN || sliderState == SliderState.CLOSE2HIDE || sliderState == SliderState.OPEN2HIDE) {
                            sliderPosEnd = sliderPosBegin = -sliderPanel.DesignSize.x;
                        } else if (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDE2CLOSE || sliderState == SliderState.OPEN2CLOSE) {
                            sliderPosEnd = sliderPosBegin = -sliderPanel.DesignSize.x;
                        } else if (sliderState == SliderState.OPENED || sliderState == SliderState.HIDE2OPEN || sliderState == SliderState.CLOSE2OPEN) {
                            sliderPosEnd = sliderPosBegin = 0;
                        }

                        Transform itemTransform = menuScrollView.transform;
                        // Landscape arrows point at 0 degrees when closed and 180 when open,
                        // anchored to the right side.
                        arrowAngleClosed = 0;
                        arrowAngleOpened = 180f;
                        foreach (Transform child in itemTransform) {
                            GameObject obj = child.gameObject;
                            if (obj.name.StartsWith("Menu")) {
                                foreach (Transform t in obj.transform) {
                                    SpriteBase sb = t.GetComponent<SpriteBase>();
                                    if (sb == null) {
                                        continue;
                                    }

                                    if (sb.name == "arrow") {
                                        sb.Anchor = new [] {Control.anchor.MAX_SIDE, Control.anchor.CENTER};
                                    }
                                }
                            }
                        }

                        // The menu column keeps the bottom safe-area inset clear.
                        menuScrollView.maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / menuScrollView.PixelScale;
                    } else {

                        // Portrait: the menu is a 60-high row across the top and the slider slides
                        // up from the bottom; its button strip is turned -90 degrees.
                        menuPanel.Anchor = new [] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
                        menuPanel.BorderMin.x = 0;
                        menuPanel.BorderMax.x = 0;
                        menuPanel.DesignSize.y = 60;

                        sliderPanel.Anchor = new[] {Control.anchor.BOTH_SIDE, Control.anchor.MIN_SIDE};
                        sliderPanel.BorderMax.y = 0;
                        sliderPanel.BorderMin.x = sliderPanel.BorderMax.x = 0;

                        slideButtonView.Anchor = new[] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
                        slideButtonView.DesignSize.y = 42;

                        mainView.BorderMax.y = 0;
                        mainView.BorderMin.x = 0;

                        factView.BorderMin.x = 0;

                        slideButtonView.transform.localEulerAngles = new Vector3(0, 0, -90);

                        // Slider height is what remains under the navigation bar and menu row,
                        // minus the overlap.
                        sliderPanel.DesignSize.y = get_size().y - menuPanel.DesignSize.y - navigationBar.DesignSize.y - this.BorderOverlay;

                        // Same pinning as landscape, measured on height.
                        if (sliderState == SliderState.HIDDEN || sliderState == SliderState.CLOSE2HIDE || sliderState == SliderState.OPEN2HIDE) {
                            sliderPosEnd = sliderPosBegin = -sliderPanel.DesignSize.y;
                        } else if (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDE2CLOSE || sliderState == SliderState.OPEN2CLOSE) {
                            sliderPosEnd = sliderPosBegin = -sliderPanel.DesignSize.y;
                        } else if (sliderState == SliderState.OPENED || sliderState == SliderState.HIDE2OPEN || sliderState == SliderState.CLOSE2OPEN) {
                            sliderPosEnd = sliderPosBegin = 0;
                        }

                        Transform itemTransform = menuScrollView.transform;
                        // Portrait arrows point at 270 degrees when closed and 90 when open,
                        // anchored to the bottom.
                        arrowAngleClosed = 270;
                        arrowAngleOpened = 90;
                        foreach (Transform child in itemTransform) {
                            GameObject obj = child.gameObject;
                            if (obj.name.StartsWith("Menu")) {
                                foreach (Transform t in obj.transform) {
                                    SpriteBase sb = t.GetComponent<SpriteBase>();
                                    if (sb == null) {
                                        continue;
                                    }

                                    if (sb.name == "arrow") {
                                        sb.Anchor = new [] {Control.anchor.CENTER, Control.anchor.MIN_SIDE};
                                    }
                                }
                            }
                        }

                        // In portrait the menu row needs no bottom inset.
                        menuScrollView.maxInset = 0;
                    }

                    // Cached so the next pass skips this block unless the size changes.
                    infoSize = get_size();

                    // The icon fade overlay copies the menu panel's anchor and size and sits below
                    // the navigation bar.
                    menuPanelFadeIcons.Anchor = menuPanel.Anchor;
                    menuPanelFadeIcons.DesignSize = menuPanel.DesignSize;
                    menuPanelFadeIcons.BorderMax.y = navigationBar.DesignSize.y;
                    menuPanelFadeIcons.BorderMin.x = 0;

                    //Info scrollviews
                    var bottomInset = SafeZones.GetInterfaceSafeZoneInsets().bottom;
                    // Every content list keeps the bottom safe-area inset clear, converted to its
                    // own design units.
                    galleryVList.maxInset = bottomInset / galleryVList.PixelScale;

                    genInfoList.maxInset = bottomInset / genInfoList.PixelScale;
                    interiorList.maxInset = bottomInset / interiorList.PixelScale;
                    mythList.maxInset = bottomInset / mythList.PixelScale;
                    tableList.maxInset = bottomInset / tableList.PixelScale;
            }

            // Background variants are switched each pass, not only on resize.
            menuLandscape.SetActive(landscapeHidden);
            menuPortrait.SetActive(!landscapeHidden);

            sliderLandscape.SetActive(landscapeHidden);
            sliderPortrait.SetActive(!landscapeHidden);

            mainLandscape.SetActive(landscapeHidden);
            mainPortrait.SetActive(!landscapeHidden);

            // Appearance offsets: (progress - 1) * size. Example: 0.5 on a 60-wide menu column
            // gives -30.
            if (landscapeHidden) {
                menuPanel.BorderMin.x = (_appearanceProgress - 1.0f) * (menuPanel.DesignSize.x);
                navigationBar.BorderMax.y = (_appearanceProgress - 1.0f) * navigationBar.DesignSize.y;
            } else {
                // In portrait the bar slides by its own height plus the menu row so both move
                // together; the menu row hangs from the bar's bottom. Example: 0.5, bar 64, row 60
                // give -62 for the bar and 2 - BorderOverlay for the row.
                navigationBar.BorderMax.y = (_appearanceProgress - 1.0f) * (navigationBar.DesignSize.y + menuPanel.DesignSize.y);
                menuPanel.BorderMax.y = navigationBar.BorderMax.y + navigationBar.DesignSize.y - this.BorderOverlay;
            }
            

            // The slide and fade animations advance here, before the layouts below read their
            // Current values.
            if (switchAnimation.Processing) {
                switchAnimation.Update(Time.deltaTime);
            }
            if (switchObjectAnimation.Processing) {
                switchObjectAnimation.Update(Time.deltaTime);
            }
            SliderLayout();
            ShortFactsLayout();
            MenuLayout();
        }

        /// <summary>
        /// Activates only the mainView child that is the active view; the "border" child and
        /// clipping panels keep their state.
        /// </summary>
        private void UpdateSliderActiveView()
        {
            foreach (Transform tr in mainView.transform) {
                if (tr.name == "border" || tr.gameObject.GetComponent<ClippingPanel>() != null) {
                    continue;
                }

                bool itemEnabled = tr.gameObject == activeSliderGameObject;
                tr.gameObject.SetActive(itemEnabled);

            }
            // The clipping panel is switched on when the active view is a ListControl.
            if (activeSliderGameObject != null && activeSliderGameObject.GetComponent<ListControl>() != null) {
                clippingPanel.SetActive(true);
            }
        }
        
        /// <summary>
        /// Switches to the chosen view first, then slides from the current position to 0.
        /// </summary>
        private void OpenSlider(bool animated)
        {
            UpdateSliderActiveView();
            switchAnimation.OnFinish = () =>
            {
                sliderState = SliderState.OPENED;
            };

            // The state leaves CLOSED as HIDE2OPEN and any other state as CLOSE2OPEN; OnFinish
            // sets OPENED.
            sliderState = sliderState == SliderState.CLOSED ? SliderState.HIDE2OPEN : SliderState.CLOSE2OPEN;

            // Starting from the current border means the slide begins where the panel is now,
            // without a jump.
            if (Screen.width >= Screen.height) {
                sliderPosBegin = sliderPanel.BorderMax.x;
            } else {
                sliderPosBegin = sliderPanel.BorderMin.y;
            }
            sliderPosEnd= 0;
            // With animated false the duration is 0.
            switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animated ? animationDuration : 0);
        }

        /// <summary>
        /// Slides in from wherever it is until only the slide button strip is left showing.
        /// </summary>
        public void CloseSlider(bool animated)
        {

            switchAnimation.OnFinish = () =>
            {
                sliderState = SliderState.CLOSED;
            };

            // OPENED leads to OPEN2CLOSE, any other state to HIDE2CLOSE; OnFinish sets CLOSED.
            sliderState = sliderState == SliderState.OPENED ? SliderState.OPEN2CLOSE : SliderState.HIDE2CLOSE;

            if (Screen.width >= Screen.height) {
                sliderPosBegin = sliderPanel.BorderMax.x;
                // Closed offset leaves the button strip visible. Example: a 600-wide slider and a
                // 42-wide strip close to -558.
                sliderPosEnd = -sliderPanel.get_size().x + slideButtonView.get_size().x;
            } else {
                sliderPosBegin = sliderPanel.BorderMin.y;
                sliderPosEnd = -sliderPanel.get_size().y + slideButtonView.get_size().y;
            }
            
            switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animated ? animationDuration : 0);
        }

        /// <summary>
        /// Moves the slider fully out of view; OnFinish sets HIDDEN.
        /// </summary>
        private void HideSlider(bool animated)
        {
            switchAnimation.OnFinish = () =>
            {
            
                sliderState = SliderState.HIDDEN;
            };

            // OPENED leads to OPEN2HIDE, any other state to CLOSE2HIDE.
            sliderState = sliderState == SliderState.OPENED ? SliderState.OPEN2HIDE : SliderState.CLOSE2HIDE;

            if (Screen.width >= Screen.height) {
                sliderPosBegin = sliderPanel.BorderMax.x;
                // Unlike CloseSlider, the full size is used, so the button strip goes too.
                sliderPosEnd = -sliderPanel.get_size().x;
            } else {
                sliderPosBegin = sliderPanel.BorderMin.y;
                sliderPosEnd = -sliderPanel.get_size().y;
            }
            switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animated ? animationDuration : 0);
        }

        /// <summary>
        /// Closes to the button strip, swaps the content view while closed, then reopens or stays
        /// closed.
        /// </summary>
        private void CloseAndOpenSlider(bool doOpenSlider)
        {
            Debug.Log("CLOSE AND OPEN slider");
            // The view swap waits for the close to finish, so content never changes while the
            // slider is fully open.
            switchAnimation.OnFinish = () =>
            {
                UpdateSliderActiveView();
                if (doOpenSlider) {
                    // OnFinish is replaced inside its own handler for the second phase, which ends
                    // in OPENED.
                    switchAnimation.OnFinish = () =>
                    {
                        sliderState = SliderState.OPENED;
                    };
                    sliderState = SliderState.CLOSE2OPEN;
                    if (Screen.width >= Screen.height) {
                        sliderPosBegin = sliderPanel.BorderMax.x;
                    } else {
                        sliderPosBegin = sliderPanel.BorderMin.y;
                    }
                    sliderPosEnd = 0;
                    switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);
                } else {
                    CloseSlider(false);
                }
            };

            // Begins the first phase as a close from the current position.
            sliderState = SliderState.OPEN2CLOSE;
                
            if (Screen.width >= Screen.height) {
                sliderPosBegin = sliderPanel.BorderMax.x;
                // Same closed offset as CloseSlider: the slider size minus the button strip.
                sliderPosEnd = -sliderPanel.get_size().x + slideButtonView.get_size().x;
            } else {
                sliderPosBegin = sliderPanel.BorderMin.y;
                sliderPosEnd = -sliderPanel.get_size().y + slideButtonView.get_size().y;
            }
            switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);
            
        }

        /// <summary>
        /// Hides the fact strip first, then swaps the content view and either slides the slider
        /// open or closes it instantly to its strip.
        /// </summary>
        private void HideFactsAndOpenSlider(bool doOpenSlider)
        {
            // A fact animation already in progress is stopped before the new finish handler is
            // installed.
            factAnimation.StopAnimation();
            factAnimation.OnFinish = () =>
            {
                UpdateSliderActiveView();
                // The handler removes itself so later fact cycling does not repeat the slider
                // move.
                factAnimation.OnFinish = null;
                if (doOpenSlider) {
                    if (Screen.width >= Screen.height) {
                        sliderPosBegin = sliderPanel.BorderMax.x;
                    } else {
                        sliderPosBegin = sliderPanel.BorderMin.y;
                    }
                    sliderPosEnd = 0;
                    // Opens from HIDDEN, so the state is HIDE2OPEN until OnFinish sets OPENED.
                    sliderState = SliderState.HIDE2OPEN;
                    switchAnimation.OnFinish = () =>
                    {
                        sliderState = SliderState.OPENED;
                    };
                    switchAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);
                } else {
                    this.CloseSlider(false);
                }
            };
            // Runs through ShortFactsLayout, which advances it only while the slider is HIDDEN;
            // that is the state MenuButtonClicked requires before calling here.
            factAnimation.StartAnimation(0f, 1f, Curve.Linear, animationDuration);
        }

        //get/set
        public bool Opened
        {
            // True while the panel's GameObject is active.
            get
            {
                return gameObject.activeSelf;
            }
            // Only false has an effect, closing the panel; setting true does nothing.
            set{
                if (this.Opened == value) {
                    return;
                } else {
                    if (value == false) {
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// The device back key closes the big gallery first, if it is showing; otherwise it steps
        /// back one object.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            if (bigGalleryView != null && bigGalleryView.gameObject.activeSelf) {
                HideBigGallery();  
            } else {
                BackButonClick(null);
            }
        }
        
        /// <summary>
        /// Hides the info camera as the panel starts closing.
        /// </summary>
        public override void WillClose()
        {
            base.WillClose();
            SkyCore.infoCamera.Hide();
        }

        /// <summary>
        /// After closing, the selection is cleared and the web views are deactivated.
        /// </summary>
        public override void DidClose()
        {
            base.DidClose();
            selectedItem = string.Empty;
            prevItem = string.Empty;

            foreach (WebView wv in webViewList) {
                wv.SetActive(false);
            }
        }

        /// <summary>
        /// Loads the gallery's media ids for the provider's gallery tag and, when there are any,
        /// rebuilds the menu; an empty gallery tag skips all of it.
        /// </summary>
        public void PopulateGallery()
        {
            if (galleryVList && !string.IsNullOrEmpty(InfoProvider.Instance.GalleryTag)) {
                galleryVList.galleryMediaIds = infoProvider.infoGalleryProvider.MediaListByObjectTag(infoProvider.GalleryTag);
                galleryVList.ResetContent();
                if (galleryVList.galleryMediaIds.Count > 0) {
                    AddGalleryItem();
                }
            }
        }

        /// <summary>
        /// Button presses are routed by GameObject name, which is the menu key.
        /// </summary>
        private void OnButtonClick(Button sender)
        {
            OnButtonClick(sender.name);
        }
        
        /// <summary>
        /// Fades the panel back in after the provider's camera move, then reports false to any
        /// pending rollback completion.
        /// </summary>
        private void ShowPanel()
        {
            switchObjectAnimation.OnFinish = () =>
            {
                switchObjectAnimation.OnFinish = null;
                if (rollBackCompletion != null) rollBackCompletion(false);
            };
            // Fades switchObjectAnimation back in with the non-linear curve over 0.3 s.
            switchObjectAnimation.StartAnimation(1, 0f, Curve.NonLinear, animationDuration);
            // Unsubscribes itself so each subscription shows the panel once.
            infoProvider.ShowPanelOnCameraAnimationDone -= ShowPanel;
        }

        
        /// <summary>
        /// Handles a menu key: opens a related object for "InfoButton", toggles the slider on a
        /// repeat click, sends locked items to the store, and otherwise selects the section.
        /// </summary>
        public void OnButtonClick(string senderName)
        {
            // Ignored while an object switch is fading.
            if (switchObjectAnimation.Processing) {
                return;
            }
            // Fades out, pushes a new info object onto the provider, prepares for it, and waits
            // for the camera move before ShowPanel fades back in.
            if (senderName == "InfoButton") {
                switchObjectAnimation.OnFinish = () =>
                {
                    switchObjectAnimation.OnFinish = null;
                    infoProvider.ShowPanelOnCameraAnimationDone += ShowPanel;
                    infoProvider.AddInfoObject();
                    Prepare();
                };
                switchObjectAnimation.StartAnimation(0f, 1f, Curve.NonLinear, animationDuration);
                return;
            }

            // A repeat click acts like the slide button, toggling between OPENED and CLOSED.
            if (selectedItem == senderName) {
                slideButton.OnButtonClick(slideButton);
                // Re-clicking Missions while its view is shown refreshes the mission list.
                if (selectedItem == "MenuMissions" && activeSliderGameObject == missionView.gameObject) {
                    missionView.GetComponent<MissionView>().Prepare(infoProvider.missionTags);
                }
                return;
            }
            // Keys carry the four-character "Menu" prefix; the lock check uses the bare item name.
            var itemName = senderName.Substring(4);
            // A locked item steps back one object and opens the store instead of selecting the
            // section.
            if (infoProvider.ItemLocked(itemName)) {
                backButton.OnButtonClick(backButton);
                infoProvider.OpenStore();
                return;
            }
            if (OnInfoItemOpen != null) {
                OnInfoItemOpen(senderName);
            }
            // prevItem keeps the previous key so MenuButtonClicked can tell a first selection (the
            // empty string) from a change.
            prevItem = selectedItem;
            selectedItem = senderName;
            MenuButtonClicked(senderName);
        }

        /// <summary>
        /// Maps a menu key to its web view: "MenuWiki" gives webWiki, any other key null.
        /// </summary>
        private WebView GetWebForButtonName(string btnName)
        {
            if (btnName == "MenuWiki") {
                return webWiki;
            }
            return null;
        }

        /// <summary>
        /// Picks the content view for a menu key, runs the matching slider move and updates the
        /// title and menu layout.
        /// </summary>
        public void MenuButtonClicked(string btnName)
        {
            // Section choices are logged only while the panel is open.
            if (IsOpened) {
                Analytics.LogEvent("InfoModeSelect", "Open", btnName);
            }
            bool show = false;
            // The object entry shows no content view, only the object and its facts, and picks a
            // new fact.
            if (btnName == "MenuObject") {
                activeSliderGameObject = null;
                factText.Text = infoProvider.GetFact();
                show = false;
            } else if (btnName == "MenuGallery") {
                activeSliderGameObject = galleryVList.gameObject;
                galleryVList.ScrollToItem(0,0,false);
                show = true;
            } else if (btnName == "MenuGenInfo") {
                activeSliderGameObject = genInfoList.gameObject;
                genInfoList.ScrollToItem(0,0,false);
                show = true;
            } else if (btnName == "MenuInterior") {
                activeSliderGameObject = interiorList.gameObject;
                interiorList.ScrollToItem(0,0,false);
                show = true;
            } else if (btnName == "MenuAtlas") {
                activeSliderGameObject = atlasView.gameObject;
                show = true;
            } else if (btnName == "MenuMissions") {
                activeSliderGameObject = missionView.gameObject;
                show = true;
            } else if (btnName == "MenuMyth") {
                activeSliderGameObject = mythList.gameObject;
                mythList.ScrollToItem(0,0,false);
                show = true;
            } else if (btnName == "MenuFigures") {
                activeSliderGameObject = tableList.gameObject;
                tableList.ScrollToItem(0,0,false);
                show = true;
            } else {
                // Any other key is treated as a web view; the wiki is loaded only the first time
                // after each Prepare.
                WebView wv = GetWebForButtonName(btnName);
                if (btnName == "MenuWiki" && !wikiLoaded) {
                    PrepareWebView(webWiki, "MenuWiki");
                }
                activeSliderGameObject = wv.gameObject;
                show = true;
            }

            // Atlas, Interior and Missions are shown with the slider closed to its strip; the
            // other sections open it.
            if (show) {
                bool doOpenSlider = (btnName != "MenuAtlas" && btnName != "MenuInterior" && btnName != "MenuMissions");
                // From HIDDEN with the facts at least partly shown, the facts are hidden first.
                if (sliderState == SliderState.HIDDEN && this.factProgress != 0 && factView.isActiveAndEnabled) {
                    this.HideFactsAndOpenSlider(doOpenSlider);
                } else if (sliderState == SliderState.CLOSED || sliderState == SliderState.HIDDEN) {
                    if (doOpenSlider) {
                        OpenSlider(true);
                    } else {
                        UpdateSliderActiveView();
                        CloseSlider(false);
                    }
                } else {
                    // Open or mid-slide: close, swap the view, then reopen or stay closed.
                    this.CloseAndOpenSlider(doOpenSlider);
                }

            } else if (sliderState != SliderState.HIDDEN) {
                // The hide is animated unless there was no previous section. Example: the first
                // selection after UpdateOnEnabled has prevItem "", so the slider hides instantly.
                HideSlider(prevItem != string.Empty);
            }

            // Title becomes "Title - LocalizedSection" for every section except the object entry,
            // which shows the bare title.
            navigationTitle.Text = infoProvider.Title + (selectedItem != "MenuObject" ? " - " + infoProvider.LocalizeItem(selectedItem) : string.Empty);
            
            // Re-lays out the menu after the selection change.
            this.MenuLayout();
        }

        /// <summary>
        /// Opens the full-screen gallery at the given picture, starting from that thumbnail's
        /// position and size in the list.
        /// </summary>
        public void ShowBigGallery(int imageIndex)
        {
            if (bigGalleryView != null) {
                // Fetches the media list again for the current gallery tag as an array.
                bigGalleryView.pictures = infoProvider.infoGalleryProvider.MediaListByObjectTag(infoProvider.GalleryTag).ToArray();
                bigGalleryView.SetActive(true);
                bigGalleryView.ShowImage(imageIndex, galleryVList.GetPicturePos(imageIndex, bigGalleryView), galleryVList.PictureSize);
            }
        }

        /// <summary>
        /// Scrolls the list to the picture's row and lays it out before asking for the thumbnail
        /// position, so the image closes onto where the thumbnail now is.
        /// </summary>
        public void HideBigGallery()
        {
            if (bigGalleryView != null) {
                // Row is index / PicsInRow. Example: picture 7 with 3 per row scrolls to row 2.
                galleryVList.ScrollToItem(0, bigGalleryView.index / galleryVList.PicsInRow, false);
                galleryVList.Layout(mainView);
                bigGalleryView.CloseImage(galleryVList.GetPicturePos(bigGalleryView.index, bigGalleryView), galleryVList.PictureSize);
            }
        }

        /// <summary>
        /// Combines the panel's open animation with the object-switch fade. Example: 0.8 open and
        /// 0.5 fade give 0.4, which OnLayout turns into offsets of -0.6 times each part's size.
        /// </summary>
        public override void UpdateAppearanceProgress(float animationState)
        {
            _appearanceProgress = animationState * this.switchObjectAnimation.Current;
        }

        /// <summary>
        /// Always reports a Custom horizontal anchor.
        /// </summary>
        public override PanelAnchorType PanelAnchorX
        {
            get
            {
                return PanelAnchorType.Custom;
            }
        }
        
        /// <summary>
        /// Same path as a locked menu item: step back one object, then open the store.
        /// </summary>
        private void OnUnlockClick(Control c)
        {
            backButton.OnButtonClick(backButton);
            infoProvider.OpenStore();
        }
    }
}
