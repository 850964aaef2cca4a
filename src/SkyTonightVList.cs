/*
 * Scrolling grid of calendar-event thumbnails with captions and a single selected item. Awake
 * creates the event and image providers. SubscribeAndRequest subscribes once to data updates and
 * requests events; the response is parsed, and on the next Update the content is reset and the
 * first item selected. CreateItem builds a row of PicsInRow entries and records each picture
 * control by event index for highlighting. Selecting an item recolors the old and new entries and
 * raises OnEventPictureClicked. OnReady is raised when a parse turns a missing or empty list into
 * a non-empty one.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Evrerel.Service.Gallery;
using Evrerel.Interface;
using Evrerel.StarWalk;

public class SkyTonightVList : ListControl
{
	[SerializeField] private GameObject imagePrefab;

	public event Action<CalendarEvent> OnEventPictureClicked;

    public event Action OnReady;

	private Evrerel.SkyTonightProvider _provider;

	private GalleryImageProvider _imageProvider;

	/// <summary>
	/// Gap between columns in a row.
	/// </summary>
	private const float XSpace = 4;

	private Vector2 prevSize = Vector2.zero;

	/// <summary>
	/// Keyed by event index and overwritten when rows are rebuilt; ColorizeItem skips entries whose
	/// object was destroyed.
	/// </summary>
	private Dictionary<int, SkyTonightPicture> pictureItems;

    private List<CalendarEvent> events = null;

	private bool _isSubscribed;

	private bool _updated;

	/// <summary>
	/// -1 means nothing is selected.
	/// </summary>
	private int selectedIndex = -1;

	const float YSpace = 28;

	const float PicAspect = 16.0f / 9;

	public override void Awake()
	{
		base.Awake();

		pictureItems = new Dictionary<int, SkyTonightPicture>();

		_imageProvider = new SkyTonightImageProvider(GalleryProvider.Instance);
		_provider = new Evrerel.SkyTonightProvider();
	}

    public void SubscribeAndRequest()
    {
        // The flag keeps repeated calls from adding duplicate handlers.
        if (!_isSubscribed)
        {
            _isSubscribed = true;
            _provider.OnDataUpdated += ProviderDataUpdated;
        }

        RequestEvents();
    }

	public void RequestEvents()
	{
		// Does nothing until SubscribeAndRequest has run.
		if (!_isSubscribed) return;
		_provider.RequestEvents(ParseEventsText);
	}

	void ProviderDataUpdated()
	{
        ResetContent();
	}

	public override void Update()
	{
		base.Update();
		// Parsed data is applied here, in Update, after ParseEventsText sets the flag.
		if (_updated)
		{
			_updated = false;
            SelectItem(0); //reset focus to first item

			ResetContent();
		}
	}

	void OnDestroy()
	{
	}

	private void ParseEventsText(string text)
	{
		var ready = IsReady;
        // Events that list no objects are dropped.
        events = CalendarEvent.FromJSON(text).Where(x => x.Objects.Any()).ToList();
		_updated = true;
		if (!ready && IsReady)
			OnReady.Raise();
    }

	public override int ItemCount(int section)
	{
		// Reports one row when there are no events; CreateItem then returns an empty container. 7
		// events at 3 per row give 3 rows.
		return PicsInRow <= 0 || events == null ? 1 : (events.Count + PicsInRow - 1) / PicsInRow;
	}

    public bool IsReady => events != null && events.Count > 0;

	public override Control CreateItem(int section, int index)
	{
		//create container
		var item_go = new GameObject();
		var item = item_go.AddComponent<Control>();
		item_go.transform.parent = gameObject.transform;
		item.Anchor = new Control.anchor[] { Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE };

		int itemsInRow = PicsInRow;
		Vector2 picSize = PictureSize;

		for (int i = 0; i < itemsInRow; i++)
		{
			int imageIndex = itemsInRow * index + i;

			if (events == null || imageIndex >= events.Count)
				break;

			var ev = events[imageIndex];

            //provide calculated picture size to the image provider
			int width = Mathf.CeilToInt(picSize.x * Utils.PixelScale());
			// The pixel width is shared by all thumbnails: 100 design units at pixel scale 2
			// request 200.
			_imageProvider.targetThumbWidth = width;

			var calEntry = UnityEngine.Object.Instantiate(imagePrefab).GetComponent<Control>();
			calEntry.name = "thumb_" + imageIndex;
			calEntry.transform.parent = item_go.transform;
			// The extra YSpace leaves room for the caption under the picture.
			calEntry.DesignSize = picSize + Vector2.up * YSpace;
			calEntry.BorderMin.x = i * (picSize.x + XSpace);

			//image control
			var imageControl = calEntry.GetComponentInChildren<SkyTonightPicture>();
			imageControl.ImageMode = Evrerel.Interface.ScaleMode.SCALE_FILL;

			var id = _provider.GetId(ev);
			imageControl.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE };
			imageControl.DesignSize = picSize;
			imageControl.Initialize(_imageProvider, id);
			// imageIndex is declared inside the loop, so each closure keeps its own index; the
			// image id is not used.
			imageControl.OnPictureClick = imId => PictureClicked(imageIndex, imId);

			//name control
			var captionControl = calEntry.GetComponentInChildren<SpriteText>();

            captionControl.Text = ev.PublicTitle;

            //set Left alignment so to not cross native share button
            if (captionControl.GetTextWidthForCharacterSize(captionControl.Text, Styles.Instance.FontSizeByKey(captionControl.characterSizeTag)) > picSize.x)
            {
                captionControl.horizontalAlignment = SpriteText.HorizontalAlignment.Left;
                captionControl.BorderMax.x = 2.4f;
            }

			pictureItems[imageIndex] = imageControl;

			// Restores the highlight on rebuilt rows without a recursive recolor; the style pass
			// below applies the colors.
			if (imageIndex == selectedIndex)
				ColorizeItem(imageIndex, true, false);
		}

        //recursive color
		UIUtils.ChangeStyleRecursively(item.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

		return item;
	}

	void PictureClicked(int index, string imageId)
	{
		SelectItem(index);
	}

	void SelectItem(int index)
	{
		// Repeat selections are ignored, so the event is not raised twice.
		if (selectedIndex == index)
			return;

		// With no selection (-1) there is no entry, so nothing is recolored.
		ColorizeItem(selectedIndex, false, true);
		selectedIndex = index;
		ColorizeItem(selectedIndex, true, true);

		//notify parent
		if (index >= 0 && events.Count > index)
			OnEventPictureClicked.Raise(events[index]);
	}

	void ColorizeItem(int index, bool isSelected, bool forceColorize = true)
	{
		SkyTonightPicture item;
		if (pictureItems.TryGetValue(index, out item) && item)
		{
			// Inactive frames are searched only when selecting, because a frame being turned on
			// may still be inactive.
			var frame = item.GetComponentInChildren<Sprite9>(isSelected);
			frame.SetActive(isSelected);

			var title = item.GetComponentInChildren<SpriteText>();
			title.colorTag = isSelected ? "VisibleTonightListSelectedTextColor" : "VisibleTonightListTextColor";

			// Without a forced colorize, the new colorTag takes effect on the next style pass.
			if (forceColorize)
				item.transform.ColorizeRecursively(Styles.Instance.ColorByKey);
		}
	}

	public override float GetItemSpace(int section, int index)
	{
		//return picture size + space
		return PictureSize.y + YSpace;
	}

	public override void OnLayout()
	{
		Vector2 size = get_size();

		// Any size change rebuilds the rows and scrolls back to the top.
		if (this.prevSize != size)
		{
			this.prevSize = size;
			ResetContent();
			ScrollToItem(0);
		}

		base.OnLayout();
	}

    /// <summary>
    /// A square screen counts as portrait.
    /// </summary>
    int PicsInRow => GetPicsInRow(Screen.width <= Screen.height);

    public static int GetPicsInRow(bool isPortrait)
	{
        // Tablets show 3 in portrait and 1 in landscape; phones show 3 in portrait and in
        // landscape either 3 or 2, depending on Device.Aspect.
        if (Evrerel.Device.IsTablet)
		{
			return isPortrait ? 3 : 1;
		}

        if (isPortrait)
            return 3;

        if (Evrerel.Device.Aspect < 1 / 2.111111f)
            return 3;
        return 2;
	}

	public void ResetEvents()
	{
		// Clears the events without resetting the rows; the selection is dropped without a
		// recolor.
		if (events != null) events.Clear();
		selectedIndex = -1;
	}

	public override void OnEnableImplEvrerel()
	{
		clippingPanel.SetActive(true);
		base.OnEnableImplEvrerel();
	}

	public override void OnDisableImplEvrerel()
	{
		clippingPanel.SetActive(false);
		base.OnDisableImplEvrerel();
	}

    Vector2 PictureSize => GetPictureSize(get_size().x, PicsInRow);

    public static Vector2 GetPictureSize(float width, int picsInRow)
	{
		// Subtracts a 4-unit gap per column boundary: a width of 320 at 3 per row gives 104 by
		// 58.5.
		float picWidth = (width - (picsInRow - 1) * 4) / picsInRow;
		return new Vector2(picWidth, picWidth / PicAspect);
	}

	public override bool WillItemDestroy(Control ctrl, int section, int index)
	{
		// find all images and destroy the textures
		var images = ctrl.GetComponentsInChildren<SkyTonightPicture>();
		foreach (var i in images)
		{
			i.DestroyTexture();
		}

		return true;
	}
}
