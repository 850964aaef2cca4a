using System;
using Evrerel.Service.NewsFeed;
using UnityEngine;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedDetailInfo : ListControl
    {
        public static NewsFeedCustomizer customizer = null;

        [SerializeField] Button fakeControlItem;
        [SerializeField] Control viewControlItem;
        [SerializeField] Control textContainer;
        [SerializeField] SpriteText titleControl;
        [SerializeField] SpriteText dateControl;
        [SerializeField] Control arrowControl;
        [SerializeField] Control buttonsContainer;
        [SerializeField] Button[] buttons;
        [SerializeField] GameObject[] iconPrefabs;
        [SerializeField] Control textControlItem;
        [SerializeField] SpriteText textControl;
        [SerializeField] Control copyrightControlItem;
        [SerializeField] SpriteText copyrightControl;
        [SerializeField] Button copyrightButton;
        [SerializeField] Material specialMaterial;
        [SerializeField] private DetailBackrounds backgrounds;
        [SerializeField] private GameObject starWalkIconPrefab;
        [SerializeField] private GameObject solarWalkIconPrefab;

        /// <summary>
        /// Body text before link highlighting. OnLayout pushes it into textControl only while
        /// shouldUpdateText is set.
        /// </summary>
        string text;
        string newsID;
        bool shouldUpdateText;
        /// <summary>
        /// View size seen by the previous layout pass. Both OnLayout and LayoutLinks compare
        /// against it, and OnLayout updates it only after LayoutLinks has run, so both see the same
        /// resize.
        /// </summary>
        Vector2 prevSize;

        string copyright;
        bool shouldUpdateCopyright;

        bool shouldUpdateLinks = false;

        /// <summary>
        /// The tagged-text material is instantiated once, on the first text update, and reused
        /// after that.
        /// </summary>
        bool materialSet = false;

        public event Action OnTranslateClicked;

        public override void Awake()
        {
            base.Awake();
            textControl.OpenHref += OnOpenHref;
            copyrightControl.OpenHref += OnOpenHref;
            copyrightButton.OnButtonClick = (button) =>
            {
                if (!string.IsNullOrEmpty(copyright))
                {
                    Application.OpenURL(copyright);
                }
            };
            Orientation.Instance.OrientationChanged += OrientationChanged;
            OrientationChanged();
        }

        /// <summary>
        /// Marks the text dirty so the next layout re-applies style colors and link highlighting.
        /// Nothing in this class subscribes it.
        /// </summary>
        void OnColorModeChanged()
        {
            shouldUpdateText = true;
        }

        /// <summary>
        /// SetTexts runs first so the new row sizes exist before ResetContent rebuilds the rows.
        /// The list then scrolls back to position 0.
        /// </summary>
        public void SetNews(NewsFeedItem news, bool translated)
        {
            SetTexts(news, translated);
            ResetContent();
            ScrollToPos(0, false, false);
        }

        private void OnDestroy()
        {
            if (textControl != null)
            {
                textControl.OpenHref -= OnOpenHref;
            }
            // HasInstance is checked first so teardown does not touch Orientation.Instance when
            // there is none.
            if (Orientation.HasInstance)
            {
                Orientation.Instance.OrientationChanged -= OrientationChanged;
            }
        }

        void SetTexts(NewsFeedItem news, bool translated)
        {
            // When translated is false, the original-language title is shown.
            string titleText = !translated ? news.FormatOriginalName() : news.FormatName();
            titleControl.Text = titleText;
            if (string.IsNullOrEmpty(titleText))
            {
                // An empty title collapses to zero height, so the date moves up and the header
                // shrinks.
                titleControl.DesignSize = new Vector2(titleControl.DesignSize.x, 0);
            }

            string dateText = news.FormatDate();
            dateControl.Text = dateText;
            if (string.IsNullOrEmpty(dateText))
            {
                dateControl.DesignSize = new Vector2(dateControl.DesignSize.x, 0);
            }

            // The date sits 2 units below the title's bottom edge.
            dateControl.BorderMax.y = titleControl.DesignSize.y + 2f + titleControl.BorderMax.y;

            // The header height is title plus date plus 18 of padding, with a floor of 64. For
            // example, 30 + 20 + 18 = 68 is used as is, while 20 + 0 + 18 = 38 becomes 64. In
            // portrait, LayoutLinks later overwrites this value.
            viewControlItem.DesignSize.y = Mathf.Max(titleControl.DesignSize.y + dateControl.DesignSize.y + 18f, 64f);

            if (news.IsAutoTranslated())
            {
                text = string.Format("<a href=\"self://translate\">{0}</a>\n\n", Localization.Localize(translated ? "NEWSFEED_SHOW_ORIGINAL" : "NEWSFEED_SHOW_TRANSLATED"));
            }
            else
            {
                text = string.Empty;
            }
            text += !translated ? news.FormatOriginalDescription() : news.FormatDescription();

            shouldUpdateText = true;
            // Passed to NewsFeedProvider.OpenUrl when a link in the text or a button without a
            // title is opened.
            newsID = news.ShortID;

            if (customizer != null)
            {
                copyright = customizer.FormatCopyright(news);
            }
            else
            {
                copyright = news.Copyright;
            }

            shouldUpdateCopyright = true;

            SetLinks(news);
        }

        /// <summary>
        /// Returns the first index at or after index whose link IsRelated, or -1 if there is none.
        /// For links [related, unrelated, related], index 1 gives 2 and index 3 gives -1.
        /// </summary>
        private int NextAvailableLinkIndex(NewsFeedItem news, int index)
        {
            if (index >= news.Links.Length)
            {
                return -1;
            }
            for (int i = index; i < news.Links.Length; i++)
            {
                if (news.Links[i].IsRelated)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Buttons are filled in order, each taking the next related link, and the buttons left
        /// over are hidden. For example, three buttons and links [A related, B unrelated, C
        /// related] show A and C and hide the third button.
        /// </summary>
        void SetLinks(NewsFeedItem news)
        {
            if (customizer != null)
            {
                customizer.SetLinks(news, buttons, iconPrefabs);
                shouldUpdateLinks = true;
                return;
            }

            int linkIndex = -1;
            for (int i = 0; i < buttons.Length; i++)
            {
                linkIndex = NextAvailableLinkIndex(news, linkIndex + 1);
                bool hasLink = linkIndex != -1;
                if (!hasLink)
                {
                    // Setting linkIndex to Length makes the next lookup start at Length + 1, so it
                    // returns -1 at its first check and every later button stays hidden.
                    linkIndex = news.Links.Length;
                }
                Button button = buttons[i];
                button.SetActive(hasLink);
                if (hasLink)
                {
                    var link = news.Links[linkIndex];
                    var text = button.GetComponentsInChildren<SpriteText>(true)[0];
                    text.Text = NewsFeedFormatter.FormatLinkTitle(link);
                    var textWidth = text.GetTextWidth(text.Text);

                    var icon = button.GetChild<Sprite>("Icon");
                    // Left indent for the label. It stays at 10 only when the button has no icon
                    // and the link names none.
                    float bonusOffset = 10;
                    var iconName = link.FormatIcon();

                    // An existing icon with no icon name for the link is removed, and its left
                    // border is kept as the label indent.
                    if (icon != null && string.IsNullOrEmpty(iconName))
                    {
                        bonusOffset = icon.BorderMin.x;
                        Destroy(icon.gameObject);
                    }
                    else if (!string.IsNullOrEmpty(iconName))
                    {
                        if (icon != null)
                        {
                            Destroy(icon.gameObject);
                        }

                        // Only the name "StarWalk2" selects starWalkIconPrefab; any other
                        // non-empty name gets solarWalkIconPrefab.
                        var prefab = (iconName == "StarWalk2") ? starWalkIconPrefab : solarWalkIconPrefab;
                        icon = prefab.CreateComponent<Sprite>();
                        icon.name = "Icon";
                        icon.transform.parent = button.transform;
                        icon.transform.localPosition = Vector3.back;
                        // The label starts just past the icon: the icon's left border plus its
                        // width plus its right border.
                        bonusOffset = icon.BorderMax.x + icon.BorderMin.x + icon.DesignSize.x;

                        icon.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                    }

                    text.BorderMin.x = bonusOffset;
                    // The closure captures this link. It reads newsID at click time, which fills
                    // in for an empty link title.
                    button.OnButtonClick = (Button b) =>
                    {
                        Audio.PlayClick();
                        NewsFeedProvider.OpenUrl(link.Url, "ButtonOld", string.IsNullOrEmpty(link.Title) ? newsID : link.Title);
                    };
                }
            }
            // Makes LayoutLinks re-measure the buttons on the next layout even if the size is
            // unchanged.
            shouldUpdateLinks = true;
        }

        public override void OnLayout()
        {
            base.OnLayout();
            var currSize = size;

            var maxWidth = currSize.x;

            bool sizeChanged = currSize != prevSize;

            // The spacer row is ceil(EndPoint) tall, via GetItemSpace, and that pushes the header
            // down the screen.
            fakeControlItem.DesignSize.y = GetItemSpace(0, 0);

            float offset = FakeOffset;

            backgrounds.SetFakeItemSpace(fakeControlItem.DesignSize.y + fakeControlItem.BorderMax.y);
            backgrounds.SetOffset(offset);

            float bottomSafe = SafeZones.GetInterfaceSafeZoneInsets().bottom;
            // With a bottom safe-area inset, the arrow is always hidden.
            if (bottomSafe > 0)
            {
                arrowControl.alpha = 0;
            }
            else
            {
                // The alpha is ((offset − 0.5)·2)^4. An offset of 0 or 1 gives 1, 0.75 gives
                // 0.0625 and 0.5 gives 0. The alpha is forced to 0 when the content cannot scroll.
                arrowControl.alpha = Mathf.Pow((offset - 0.5f) * 2, 4) * (CanScrollContent ? 1 : 0);
            }

            // Below an offset of 0.5 the arrow is flipped vertically; Mathf.Sign returns 1 at
            // exactly 0.5.
            arrowControl.transform.localScale = new Vector3(1, Mathf.Sign(offset - 0.5f), 1);

            // Text wraps to the view width minus the control's horizontal borders.
            textControl.SetExpectedWidth(maxWidth - textControl.BorderMin.x - textControl.BorderMax.x);

            // Row height is rounded to whole, even pixels. GetItemSpace recomputes the same height
            // for rows 2 and 3, so a reset picks up text assigned below.
            var textHeight = EvenSize(WholePixel(textControl.DesignSize.y + textControl.BorderMin.y + textControl.BorderMax.y));
            textControlItem.DesignSize = new Vector2(textControlItem.DesignSize.x, textHeight);

            LayoutLinks();

            // A change in view size alone forces the rows to be rebuilt and scrolled back.
            var forceReset = sizeChanged;

            if (shouldUpdateText || sizeChanged)
            {
                shouldUpdateText = false;

                // The text is re-tagged and re-styled only when dirty or resized, not on every
                // layout pass.
                textControl.Text = HightlightHrefs(text);
                if (!materialSet)
                {
                    // Loaded from Resources and given the font's texture so the tagged text
                    // renders with that font's glyphs.
                    textControl.TextMaterial = Instantiate(Resources.Load("Materials/TaggedTextWithAlpha") as Material);
                    textControl.TextMaterial.SetTexture("_MainTex", textControl.font.material.mainTexture);
                    materialSet = true;
                }
                textControl.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                if (string.IsNullOrEmpty(text))
                {
                    // Empty text collapses the row to zero height.
                    textControl.DesignSize = new Vector2(textControl.DesignSize.x, 0);
                }
                forceReset = true;
            }

            copyrightControl.SetExpectedWidth(maxWidth - copyrightControl.BorderMin.x - copyrightControl.BorderMax.x);

            var copyrightHeight = EvenSize(WholePixel(copyrightControl.DesignSize.y + copyrightControl.BorderMin.y + copyrightControl.BorderMax.y));
            copyrightControlItem.DesignSize = new Vector2(copyrightControlItem.DesignSize.x, copyrightHeight);

            if (shouldUpdateCopyright || sizeChanged)
            {
                shouldUpdateCopyright = false;

                copyrightControl.Text = HightlightHrefs(copyright);
                copyrightControl.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                if (string.IsNullOrEmpty(copyright))
                {
                    copyrightControl.DesignSize = new Vector2(copyrightControl.DesignSize.x, 0);
                }
                forceReset = true;
            }

            if (prevSize != currSize)
            {
                prevSize = currSize;
            }

            // Rebuilds the rows with the new heights and returns to the first item.
            if (forceReset)
            {
                ResetContent();
                ScrollToItem(0, 0, false);
            }
        }

        /// <summary>
        /// Wraps the visible part of each anchor in a color tag built from the "linkColor" style,
        /// leaving the &lt;a&gt; tags in place. It returns an empty string for null or empty input,
        /// and the input unchanged when TagProcessing finds no hrefs.
        /// </summary>
        private string HightlightHrefs(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            TagProcessing.TagProcessingResult processResult = TagProcessing.Process(text);

            if (processResult.Hrefs.Count == 0)
            {
                return text;
            }

            // StartTag positions refer to the unmodified text, so each insertion shifts later
            // anchors. For example, "<color=#RRGGBB>" (15 chars) plus "</color>" (8) adds 23 per
            // link.
            int textIncrease = 0;

            Color hrefColor = Styles.Instance.ColorByKey("linkColor");

            // Each channel is scaled to 0–255, cast to byte and written as two hex digits; alpha
            // is not used.
            string colorHex = string.Format("#{0:X2}{1:X2}{2:X2}", (byte)(255f * hrefColor.r), (byte)(255f * hrefColor.g), (byte)(255f * hrefColor.b));

            string startColorTag = string.Format("<color={0}>", colorHex);
            string endColorTag =  "</color>";

            int increase = startColorTag.Length + endColorTag.Length;

            foreach (var item in processResult.Hrefs)
            {
                // From the tag start, the first ">" ends the opening <a ...> and "</a>" ends the
                // anchor. If either is missing, that anchor is left as is.
                int beginHrefAnchor = text.IndexOf(">", item.StartTag + textIncrease);
                int endHrefAnchor = text.IndexOf("</a>", item.StartTag + textIncrease);

                if (beginHrefAnchor >= 0 && endHrefAnchor >= 0)
                {
                    var beginPart = text.Substring(0, beginHrefAnchor + 1);
                    var middlePart = text.Substring(beginHrefAnchor + 1, endHrefAnchor - beginHrefAnchor - 1);
                    var endPart = text.Substring(endHrefAnchor, text.Length - endHrefAnchor);

                    text = beginPart + startColorTag + middlePart + endColorTag + endPart;

                    textIncrease += increase;
                }
            }
         
            return text;
        }

        /// <summary>
        /// Widths are recomputed only on a resize or after SetLinks. Button positions, the
        /// container width and the header size are updated on every call.
        /// </summary>
        void LayoutLinks()
        {
            var size = this.size;
            if (size != prevSize || shouldUpdateLinks)
            {
                shouldUpdateLinks = false;
                // Landscape caps a button at a quarter of the view width, portrait at half.
                float maxWidth = size.x > size.y ? size.x / 4 : size.x / 2;
                float biggest = 0;

                foreach (var button in buttons)
                {
                    if (button.gameObject.activeSelf)
                    {
                        var text = button.GetComponentsInChildren<SpriteText>(true)[0];
                        var textWidth = text.GetTextWidth(text.Text);

                        var textWidthEven = EvenSize(WholePixel(textWidth));

                        // Each active button is at least 140 wide, capped at maxWidth. For
                        // example, with a portrait width of 600 the cap is 300, and buttons
                        // needing 120 and 200 become 140 and 200.
                        var curr = Mathf.Max(140, button.GetSufficientSize().x);

                        button.DesignSize.x = EvenSize(WholePixel(Mathf.Min(curr, maxWidth)));
                        biggest = Mathf.Max(biggest, button.DesignSize.x);
                        var textValue = text.Text;
                        text._text = string.Empty;
                        text.Text = textValue;
                    }
                }
                // Every active button then takes the widest width, so in the example above both
                // become 200.
                foreach (var button in buttons)
                {
                    if (!button.gameObject.activeSelf)
                    {
                        continue;
                    }
                    button.DesignSize.x = biggest;
                }
            }

            float buttonsWidth = 0;

            // Each active button's right border is the total width of the active buttons before
            // it, placing them side by side. The sum becomes the container width.
            foreach (var button in buttons)
            {
                if (button.gameObject.activeSelf)
                {
                    button.BorderMax.x = buttonsWidth;
                    buttonsWidth += button.DesignSize.x;
                }
            }
            buttonsContainer.DesignSize.x = buttonsWidth;

            // In landscape the buttons sit at the container's corner, the header is fixed at 64,
            // and the text takes the width the buttons leave.
            if (size.x > size.y)
            {
                buttonsContainer.BorderMax = Vector2.zero;
                viewControlItem.DesignSize.y = 64;
                textContainer.DesignSize.x = size.x - buttonsContainer.DesignSize.x;
            }
            else
            {
                // In portrait the buttons are centred and placed below the text container. For
                // example, a width of 600 with buttons totalling 400 leaves 100 on each side.
                var emptySpace = (size.x - buttonsWidth) / 2;
                float realX = WholePixel(emptySpace);
                float textContainerHeight = textContainer.DesignSize.y + textContainer.BorderMin.y + textContainer.BorderMax.y;
                buttonsContainer.BorderMax = new Vector2(realX, textContainerHeight);
                // The header grows by the button row's height only when at least one button is
                // active.
                var viewHeight = 64 + (buttonsWidth == 0 ? 0 : 1) * buttonsContainer.DesignSize.y;
                viewControlItem.DesignSize.y = viewHeight;
                textContainer.DesignSize.x = size.x;
            }
        }

        /// <summary>
        /// Clamps the header's BorderMax.y between min and EndPoint and maps that range to 1 down
        /// to 0. For example, with min 200 and EndPoint 600, a position of 400 gives 0.5. The width
        /// is the view height in landscape and 0.5625 (9/16) of the view width in portrait.
        /// </summary>
        public float FakeOffset
        {
            get
            {
                var size = this.size;
                var width = size.x > size.y ? size.y : size.x * 0.5625f;

                float bias = EndPoint;

                float minOffset = width * 0.5f;
                // If the three rows fit in less than half of that width, half the width sets the
                // lower bound instead.
                float maxOffset = width - viewControlItem.DesignSize.y - textControlItem.DesignSize.y - copyrightControlItem.DesignSize.y;

                // Листание информации о новости.
                float min = Mathf.Max(minOffset, maxOffset);
                float clamped = Mathf.Clamp(viewControlItem.BorderMax.y, min, bias);

                var normalized = (clamped - min) / (bias - min);
                var result = 1f - normalized;
                return result;
            }
        }

        void OnOpenHref(object obj, OpenHrefEventsArg arg)
        {
            // Any href containing "translate" counts as the toggle link. It does not reach
            // OpenUrl.
            if (arg.Href.Contains("translate"))
            {
                OnTranslateClicked.Raise();
            }
            else
            {
                NewsFeedProvider.OpenUrl(arg.Href, "TextHref", newsID);
            }
        }

        public Button FullScreenButton
        {
            get
            {
                return fakeControlItem;
            }
        }

        /// <summary>
        /// Always four rows; indexes 0–3 match GetItemSpace and CreateItem.
        /// </summary>
        public override int ItemCount(int section)
        {
            return 4;
        }

        /// <summary>
        /// Distance from the top at which the header starts when scrolled back. In landscape it is
        /// the view height minus the header height, for example 600 − 64 = 536. In portrait it
        /// works out to 0.5625 × width, for example 337.5 for a width of 600.
        /// </summary>
        float EndPoint
        {
            get
            {
                var size = this.size;
                var offset = size.x > size.y ? viewControlItem.DesignSize.y : size.y - size.x * 0.5625f;
                return size.y - offset;
            }
        }

        public override float GetItemSpace(int section, int index)
        {
            float val = 0;
            switch (index)
            {
                case 0:
                    val = Mathf.CeilToInt(EndPoint);
                    break;
                case 1:
                    val = Mathf.CeilToInt(viewControlItem.DesignSize.y);
                    break;
                case 2:
                    // Rows 2 and 3 recompute their heights here and store them on the row
                    // controls, so the list gets current heights even before OnLayout runs.
                    var textHeight = EvenSize(WholePixel(textControl.DesignSize.y + textControl.BorderMin.y + textControl.BorderMax.y));
                    textControlItem.DesignSize = new Vector2(textControlItem.DesignSize.x, textHeight);
                    val = textControlItem.DesignSize.y;
                    break;
                case 3:
                    var copyrightHeight = EvenSize(WholePixel(copyrightControl.DesignSize.y + copyrightControl.BorderMin.y + copyrightControl.BorderMax.y));
                    copyrightControlItem.DesignSize = new Vector2(copyrightControlItem.DesignSize.x, copyrightHeight);
                    val = copyrightControlItem.DesignSize.y;
                    break;
            }
            return val;
        }

        /// <summary>
        /// Returns the same existing controls for each row and never instantiates new ones. An
        /// index outside 0–3 gives null.
        /// </summary>
        public override Control CreateItem(int section, int index)
        {
            Control ctrl = null;
            switch (index)
            {
                case 0:
                    ctrl = fakeControlItem;
                    break;
                case 1:
                    ctrl = viewControlItem;
                    break;
                case 2:
                    ctrl = textControlItem;
                    break;
                case 3:
                    ctrl = copyrightControlItem;
                    break;
            }
            return ctrl;
        }

        /// <summary>
        /// False keeps the reused row controls alive when the list drops them.
        /// </summary>
        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            return false;
        }

        /// <summary>
        /// Converts the bottom safe-area inset to layout units by dividing by PixelScale.
        /// </summary>
        void OrientationChanged()
        {
            maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
        }
    }
}
