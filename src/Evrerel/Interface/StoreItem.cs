/*
 * Displays one store entry either as a list cell or, when the Image child holds a Banner, as a
 * wide banner with its own texture and a larger button. Awake reads the prefab's children, sizes
 * them and creates the action button, so it must run before LoadData. LoadData binds a StoreEntry:
 * it fills text and images, wires the cell and button clicks, and subscribes to the entry's change
 * events. The event handlers then refresh the button, the crossed base price and the discount
 * bubbles, and act only for the bound entry. Subscriptions are dropped on rebind and in OnDestroy,
 * so a cell listens to one entry at a time.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreItem : Control
	{
		private StoreActionButton actionButton;
		private Button itemButton;

		private SpriteText itemTitle;
		private SpriteText itemInfo;
		private MaskedSprite itemIcon;
		private CroppedSprite _banner;
		private SpriteBase _bannerBorder;

		private Control border;
		private Control image;
		private CrossedText basePrice;
		private SpriteBase _borderSprite;
		
		private StoreEntry _se;
		private Bubble _band;
		private Bubble _star;
		/// <summary>
		/// Kept so the exact delegate added to the button in LoadData can be removed again on
		/// rebind or destroy.
		/// </summary>
		private Action<string> _actionClicked;
		
		/// <summary>
		/// Cell body height without its border; the full cell adds ITEM_BACKGROUND_BORDER on both
		/// sides, e.g. 70 + 2*4 = 78 on phones.
		/// </summary>
		public static float ITEM_BACKGROUND_HEIGHT_PHONE = 70;
		public static float ITEM_BACKGROUND_HEIGHT_TABLET = 92;
		
		public static float ITEM_BACKGROUND_BORDER = 4;
		private static float BANNER_BACKGROUND_BORDER= 16;
		
		private static float ITEM_BUY_BUTTON_HEIGHT = 24;
		private static float BANNER_BUY_BUTTON_HEIGHT_PHONE = 24;
		private static float BANNER_BUY_BUTTON_HEIGHT_TABLET = 32;
		
		private static float ITEM_BUY_BUTTON_MIN_WIDTH = 68;
		private static float BANNER_BUY_BUTTON_MIN_WIDTH_PHONE = 68;
		private static float BANNER_BUY_BUTTON_MIN_WIDTH_TABLET = 100;
		
		private static float BUY_BUTTON_BORDER = 4;
		
		private static float ITEM_IMAGE_HEIGHT_PHONE = 66;
		private static float ITEM_IMAGE_HEIGHT_TABLET = 84;

		private static float ITEM_IMAGE_BORDER = 4;

		public StoreItem() {}
		/// <summary>
		/// Any state change clears both bubbles and hides the base price, since passing null to
		/// UpdateBubbles only hides them, then rebuilds the button from the entry.
		/// </summary>
		void StateChanged(StoreEntry se)
		{
			UpdateBubbles(null);
			
			if (basePrice != null)
			{
				basePrice.SetActive(false);
			}

			StoreUtils.UpdateActionButton(actionButton, se, false);
		}
		
		void ProgressChanged(StoreEntry se, float progress)
		{
			StoreActionButton b = null;
			// Events from an entry other than the bound one leave b null, so the method returns
			// without touching the button.
			if (se == _se)
			{
				b = actionButton;
			}
			
			if (b == null)
			{
				return;
			}
			
			b.SetProgress(progress, se.PrevInstalled);
		}

		void SellPriceChanged(StoreEntry se)
		{
			StoreActionButton b = null;
			if (se == _se)
			{
				b = actionButton;
			}
			
			if (b == null)
			{
				return;
			}

			// Only entries unlocked by purchase show a price on the button.
			if (se.UnlockMode == StoreItemUnlockMode.Buy)
			{
				b.BuyText = se.SellPrice;
			}
		}

		void BasePriceChanged(StoreEntry se)
		{
			CrossedText b = null;
			if (se == _se)
			{
				b = basePrice;
			}
			
			if (b == null)
			{
				return;
			}

			if (se.UnlockMode == StoreItemUnlockMode.Buy)
			{
				b.Text = se.BasePrice;
				// The crossed base price shows only while activeStoreIDIndex is nonzero and the
				// button is in its Buy state.
				b.SetActive(se.activeStoreIDIndex != 0 && se.ButtonState == StoreActionButtonState.Buy);
			}
		}

		public override void Awake()
		{   
			base.Awake();
			GameObject actionButtonObject = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Interface/Store/StoreActionButton"));
			
			Vector3 pos = actionButtonObject.transform.localPosition;
			pos.z = -15;
			actionButtonObject.transform.localPosition = pos;

			// Same value GetStoreItemHeight returns.
			DesignSize.y = (StoreHelper.IsTablet ? ITEM_BACKGROUND_HEIGHT_TABLET : ITEM_BACKGROUND_HEIGHT_PHONE) + ITEM_BACKGROUND_BORDER*2;

			border = this.GetChild<Control>("Border");
			itemTitle = border.GetChild<SpriteText>("StoreItemTitle");
			itemInfo = border.GetChild<SpriteText>("StoreItemInfo");
			itemIcon = border.GetChild<MaskedSprite>("StoreItemIcon");
			image = border.GetChild<Control>("Image");

			// IsBanner just tests _banner, so this lookup decides every banner branch below and in
			// LoadData and OnLayout.
			if (image != null)
			{
				_banner = image.GetChild<CroppedSprite>("Banner");
				_banner.DesignSize.y = StoreHelper.IsTablet ? ITEM_IMAGE_HEIGHT_TABLET : ITEM_IMAGE_HEIGHT_PHONE;
				_bannerBorder = image.GetChild<SpriteBase>("Border");
			}
			
			actionButtonObject.transform.parent = border.gameObject.transform;
			actionButton = actionButtonObject.GetComponent<StoreActionButton>();
			// Pins the button to Border's max-x, min-y corner, inset BUY_BUTTON_BORDER on those
			// two sides.
			actionButton.Anchor = new Control.anchor[] { anchor.MAX_SIDE, anchor.MIN_SIDE };
			actionButton.BorderMax.x = BUY_BUTTON_BORDER;
			actionButton.BorderMin.y = BUY_BUTTON_BORDER;

			// Banner: text is 80% of the button height, e.g. a 32 tablet button gives WholePixel
			// of 25.6, and the image stretches with insets of button height plus two borders on
			// min-y (32 + 8 = 40) and title size plus two borders on max-y.
			if (IsBanner)
			{
				border.BorderMax = new Vector2(BANNER_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				border.BorderMin = new Vector2(BANNER_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				
				actionButton.DesignSize.y = StoreHelper.IsTablet ? BANNER_BUY_BUTTON_HEIGHT_TABLET : BANNER_BUY_BUTTON_HEIGHT_PHONE;
				actionButton.CharacterSize = WholePixel(0.8f * actionButton.DesignSize.y);
				actionButton.MinWidth = StoreHelper.IsTablet ? BANNER_BUY_BUTTON_MIN_WIDTH_TABLET : BANNER_BUY_BUTTON_MIN_WIDTH_PHONE;
				
				image.Anchor = new [] { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
				image.BorderMin.y = actionButton.DesignSize.y + 2*BUY_BUTTON_BORDER;
				itemTitle.BaseCharacterSize = actionButton.CharacterSize;
				image.BorderMax.y = (int) (itemTitle.BaseCharacterSize + 2*BUY_BUTTON_BORDER);
			}
			else
			{
				border.BorderMax = new Vector2(ITEM_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				border.BorderMin = new Vector2(ITEM_BACKGROUND_BORDER, ITEM_BACKGROUND_BORDER);
				
				actionButton.DesignSize.y = ITEM_BUY_BUTTON_HEIGHT;
				actionButton.MinWidth = ITEM_BUY_BUTTON_MIN_WIDTH;
				itemTitle.BaseCharacterSize = WholePixel(1.2f * actionButton.CharacterSize);

				itemInfo.Anchor[1] = anchor.MAX_SIDE;
				itemInfo.BorderMax.y = itemTitle.BaseCharacterSize + itemTitle.BorderMax.y + BUY_BUTTON_BORDER;
				itemInfo.BaseCharacterSize = actionButton.CharacterSize;
			}

			actionButton.OpenText = Localization.Localize("Open", "store");

			Vector2 newSize = Vector2.zero;
			// The icon is a 4:3 box filling the cell height minus its inset on both sides, e.g.
			// phone: 70 - 8 = 62 high and 82.67 wide.
			newSize.y = (StoreHelper.IsTablet ? ITEM_BACKGROUND_HEIGHT_TABLET : ITEM_BACKGROUND_HEIGHT_PHONE) - 2 * ITEM_IMAGE_BORDER; 
			newSize.x = 4*newSize.y/3;
			
			itemIcon.DesignSize = newSize;
			itemIcon.BorderMin.x = ITEM_IMAGE_BORDER;
			itemIcon.BorderMin.y = ITEM_IMAGE_BORDER;
			itemIcon.BorderMax.y = ITEM_IMAGE_BORDER;

			itemIcon.Anchor = new [] { anchor.MIN_SIDE, anchor.BOTH_SIDE };

			if (!IsBanner)
			{
				// Title and info start after the icon plus its inset on both sides.
				itemTitle.BorderMin.x = itemIcon.DesignSize.x + 2 * ITEM_IMAGE_BORDER;			
				itemInfo.BorderMin.x = itemIcon.DesignSize.x + 2 * ITEM_IMAGE_BORDER;
			}

			itemButton = border.GetChild<Button>("StoreItemButton");
			basePrice = border.GetChild<CrossedText>("CrossedText");	
			_borderSprite = border.GetChild<SpriteBase>("StoreItemBorder");
			// Either bubble may be absent from the prefab; UpdateBubbles checks each for null.
			_band = border.GetChild<Bubble>("Band");
			_star = border.GetChild<Bubble>("Star");
		}

		public void LoadData(StoreEntry data)
		{
			// A null entry leaves the current binding and display as they are.
			if (data == null)
			{
				return;
			}

			// Detach from the previous entry first so its events stop updating this cell.
			if (_se != null)
			{
				_se.StateChanged -= StateChanged;
				_se.ProgressChanged -= ProgressChanged;
				_se.SellPriceChanged -= SellPriceChanged;
				_se.BasePriceChanged -= BasePriceChanged;
				actionButton.Clicked -= _se.PerformAction;
				actionButton.Clicked -= _actionClicked;
			}

			_se = data;

			itemTitle.Text = data.title;

			if (IsBanner)
			{
				itemIcon.gameObject.SetActive(false);
				// Texture name is the inapp id, "_banner" and the banner index; the banner is
				// shown only if SetTexture reports success.
				_banner.SetActive(_banner.SetTexture("Textures/Interface/Store/Icons", data.inappID + "_banner" + data.bannerIndex));
			}
			else
			{
				itemIcon.SetActive(itemIcon.SetImage("Textures/Interface/Store/Icons", data.inappID));

				// Info is the localized "<inappID>_info" string, with the data size appended on a
				// new line when nonzero; the newline is left out when the localized string is
				// empty.
				string infoString = Localization.Localize(_se.inappID + "_info", "store");
				if (data.dataSize != 0)
				{
					if (infoString != string.Empty)
					{
						infoString += "\n";
					}

					infoString += Utils.GetSizeString(data.dataSize);
				}

				itemInfo.Text = infoString;
			}
			
			// Walks up the parents to the nearest StoreView and asks it to open this entry; with
			// no StoreView above, only the click sound plays.
			itemButton.OnButtonClick = delegate (Button who) {
				Audio.PlayClick();
				for(Transform t = transform.parent; t != null; t = t.parent)
				{
					StoreView sv = t.GetComponent<StoreView>();
					if (sv != null)
					{
						sv.OpenItem(data.entryIndex, false);
						break;
					}
				}
			};

			StoreUtils.SetStoreButtonWithStoreEntry(actionButton, _se);
			// The name, e.g. "StoreActionButton_banner1_" followed by the inapp id for a banner,
			// is what the click handler passes to PerformAction.
			actionButton.name = "StoreActionButton_" + (IsBanner ? "banner" + _se.bannerIndex + "_" : string.Empty) + _se.inappID;
			actionButton.SetProgress(data.Progress, data.PrevInstalled);
			// Captures data, not _se, so the handler always targets the entry bound by this call.
			_actionClicked = delegate(string _)
			{
				Audio.PlayClick();
				data.PerformAction(actionButton.name);
			};
			actionButton.Clicked += _actionClicked;


			data.StateChanged += StateChanged;
			data.ProgressChanged += ProgressChanged;

			data.SellPriceChanged += SellPriceChanged;
			data.BasePriceChanged += BasePriceChanged;

			_borderSprite.SetActive(data.BorderEnabled);

			if (IsBanner)
			{
				// On banners the crossed price needs a purchasable entry, a nonzero store id
				// index, the Buy state and an available base price.
				basePrice.SetActive(data.UnlockMode == StoreItemUnlockMode.Buy && data.activeStoreIDIndex != 0 && data.ButtonState == StoreActionButtonState.Buy && data.BasePriceAvailable);
	
				if (basePrice.gameObject.activeSelf)
				{
					basePrice.SetCharacterSize(actionButton.CharacterSize);
					basePrice.Text = data.BasePrice;
				}
			}

			UpdateBubbles(data);

			// Unsupported inapps hide the price and button; combining with activeSelf can only
			// hide, never re-show, an element.
			bool isUnsupported = StoreProvider.Instance.UnsupportedByDevice(_se.inappID);

			// Unity's object-to-bool conversion, false for null or destroyed objects.
			if ((bool)basePrice)
			{
				basePrice.SetActive(!isUnsupported && basePrice.gameObject.activeSelf);
			}

			actionButton.SetActive(!isUnsupported && actionButton.gameObject.activeSelf);
		}
		
		/// <summary>
		/// Clears both bubbles, then for an active entry with a bubble type and both prices shows
		/// the matching one with the discount string prefixed by "-"; an empty discount string
		/// leaves both hidden.
		/// </summary>
		private void UpdateBubbles(StoreEntry data)
		{
			if (_band != null)
			{
				_band.SetActive(false);
			}

			if (_star != null)
			{
				_star.SetActive(false);
			}

			if (data != null)
			{
				if (data.State == InappState.Active && data.bubbleType != BubbleType.None && !String.IsNullOrEmpty(data.BasePrice) && !String.IsNullOrEmpty(data.SellPrice))
				{
					string bubbleText = StoreUtils.GetDiscountString(data.BasePrice, data.SellPrice);
					if (!String.IsNullOrEmpty(bubbleText))
					{
						bubbleText = "-" + bubbleText;
						switch (data.bubbleType)
						{
							case BubbleType.Band:
								if (_band != null)
								{
									_band.SetActive(true);
									_band.Text = bubbleText;
								}
								break;
							case BubbleType.Star:
								if (_star != null)
								{
									_star.SetActive(true);
									_star.Text = bubbleText;
								}
								break;
						}
					}
				}
			}
		}

		private void OnDestroy()
		{
			if (_se != null)
			{
				_se.StateChanged -= StateChanged;
				_se.ProgressChanged -= ProgressChanged;
				_se.SellPriceChanged -= SellPriceChanged;
				_se.BasePriceChanged -= BasePriceChanged;
				actionButton.Clicked -= _se.PerformAction;
				actionButton.Clicked -= _actionClicked;
			}

			_se = null;
		}

		private void Start()
		{
			return;
		}

		private void Update()
		{	
			return;
		}

		bool IsBanner
		{
			get
			{
				return _banner != null;
			}
		}
		
		/// <summary>
		/// Runs on each layout pass so banner and price positions follow the current sizes.
		/// </summary>
		public override void OnLayout()
		{
			base.OnLayout();

			if (IsBanner)
			{
				_banner.DesignSize = image.size;
				// The frame takes the size the texture ends up drawn at, not the control size.
				_bannerBorder.DesignSize = _banner.ImageSize;
			}

			if (basePrice != null)
			{
				// Places the crossed price past the button from the max-x side with two extra
				// borders of gap, and centers it vertically on the button, e.g. button 24 and
				// price 16 give 4 + 12 - 8 = 8.
				basePrice.BorderMax.x = actionButton.BorderMax.x + actionButton.DesignSize.x + 2*BUY_BUTTON_BORDER;
				basePrice.BorderMin.y = BUY_BUTTON_BORDER + actionButton.DesignSize.y/2 - basePrice.size.y/2;
			}

			// Text widths are limited to the expected width minus Border's horizontal insets.
			itemTitle.SetExpectedWidth(itemTitle.get_expected_size(this).x - border.BorderMax.x - border.BorderMin.x);

			if (itemInfo)
			{
				itemInfo.SetExpectedWidth(itemInfo.get_expected_size(this).x - border.BorderMax.x - border.BorderMin.x);
				// Recomputed from the title's laid-out height, so info stays just past the title.
				itemInfo.BorderMax.y = itemTitle.DesignSize.y + itemTitle.BorderMax.y + BUY_BUTTON_BORDER;
			}
		}

		public static float GetStoreItemHeight()
		{
			return (StoreHelper.IsTablet ? ITEM_BACKGROUND_HEIGHT_TABLET : ITEM_BACKGROUND_HEIGHT_PHONE) + ITEM_BACKGROUND_BORDER*2;
		}
	}
}
