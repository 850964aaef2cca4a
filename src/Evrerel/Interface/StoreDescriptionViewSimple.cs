/*
 * Lays out and drives the store description panel for one entry and an optional secondary entry,
 * such as its parent bundle. Awake creates, from one prefab, the main action button over the item
 * image, a secondary buy button, a RED button and a remove button. LoadData(data) picks the
 * enabled parent as secondary, then LoadData(data, secondary) rewires entry events through
 * ResetStoreEntryDelegates, fills text, colour tags and buttons, starts the movie and sets
 * _needsLayout. OnLayout sizes the image and description, and redoes portrait or landscape
 * placement only when _needsLayout is set or the orientation or size changed.
 */
using System;
using UnityEngine;

namespace Evrerel.Interface
{
	public class StoreDescriptionViewSimple : StoreDescriptionViewBase
	{
		/// <summary>
		/// Gap between image, text and buttons in design units; almost every layout formula below
		/// uses it.
		/// </summary>
		public float X_SPACE;
		/// <summary>
		/// Margin kept above and below the content in portrait.
		/// </summary>
		public float Y_BORDER_SPACE;
		[SerializeField]
		SpriteText itemTitle;
		[SerializeField]
		Sprite9 itemTitleBackground;
		StoreButton actionButton = null;
		StoreButton actionButtonSecondary = null;
		StoreButton REDButton = null;
		/// <summary>
		/// Orientation from the previous OnLayout; together with prevSize it forces placement to be
		/// redone when either changes.
		/// </summary>
		bool _wasPortrait;
		public bool _needsLayout;
		public Button shareButton;
		protected Vector2 prevSize = Vector2.zero;

		public override void Awake() 
		{
			// Set before base.Awake so the movie material and the main action button both attach
			// to the MovieTexture child.
			itemImage = GetChild<Sprite>("MovieTexture");

			base.Awake();			

			UnityEngine.Object prefab = Resources.Load("Prefabs/Interface/Store/StoreButtonBig");

			GameObject obj = (GameObject)Instantiate(prefab);
			// Parented to the image and anchored bottom-centre, so the main action button sits
			// over the preview.
			obj.transform.parent = itemImage.transform;
			actionButton = obj.GetComponent<StoreButton>();
			actionButton.Anchor = new Control.anchor[] { anchor.CENTER, anchor.MIN_SIDE};
			actionButton.name = "ActionButton-Description";
			actionButton.transform.localPosition = new Vector3(0, 0, -1.0f);
			// Read once here, so a later change to X_SPACE does not move this button.
			actionButton.BorderMin.y = X_SPACE;

			obj = (GameObject)Instantiate(prefab);
			obj.transform.parent = transform;
			actionButtonSecondary = obj.GetComponent<StoreButton>();
			actionButtonSecondary.name = "ActionButtonSecondary";
			actionButtonSecondary.transform.localPosition = new Vector3(0, 0, -5.0f );

			obj = (GameObject)Instantiate(prefab);
			obj.transform.parent = transform;
			REDButton = obj.GetComponent<StoreButton>();
			REDButton.name = "REDButton";
			REDButton.transform.localPosition = new Vector3(0, 0, -5.0f);
			REDButton.SetCaption(Localization.Localize("RED_READ_MORE_BUTTON", "store"));
			// This button gets the special colour-tag suffix once; the main action button's suffix
			// is instead toggled per entry in LoadData.
			if (TuneStore.HasSpecialSuffix)
				REDButton.AddColorTagSuffix("_" + TuneStore.SpecialSuffix);

			REDButton.Clicked += (_) =>
			{
				Application.OpenURL("http://www.red.org");
			};

			UnityEngine.Object prefab1 = Resources.Load("Prefabs/Interface/Store/StoreButtonBig");
			obj = (GameObject)Instantiate(prefab1);
			obj.transform.parent = transform;
			obj.name = "REMOVE BUTTON";
			removeButton = obj.GetComponent<StoreButton>();
			// Shares the secondary button's anchor array until OnLayout gives each its own.
			removeButton.Anchor = actionButtonSecondary.Anchor;
			removeButton.transform.localPosition = new Vector3(0, 0, -5.0f);
			((StoreButton)removeButton).SetCaption(Localization.Localize("Remove","store"));
		}

		/// <summary>
		/// One handler serves both entries, so when the same entry is primary and secondary both
		/// buttons update.
		/// </summary>
		void StateChanged(StoreEntry se)
		{
			if(se == _se)
			{
				StoreUtils.UpdateStoreButton(actionButton, _se);
				UpdateRemove();
			}

			if(se == _se_secondary)
			{
				StoreUtils.UpdateStoreButton(actionButtonSecondary, _se_secondary);
				actionButtonSecondary.SetActive(ActivateBuySecondaryButton);
			}
		}

		void ProgressChanged(StoreEntry se, float progress)
		{
			// Only during download does the caption follow progress; other states are redrawn by
			// StateChanged.
			if(se == _se && _se.ButtonState == StoreActionButtonState.Download) 
			{
				var caption = StoreUtils.GetButtonCaption(_se);
				actionButton.SetCaption(caption);
			}
		}

		void SellPriceChanged (StoreEntry se)
		{
			// Finds the button of the entry whose price changed; an event from any other entry is
			// ignored.
			StoreButton button = null;
			if(se == _se)
			{
				button = actionButton;
			} 
			else if(se == _se_secondary) 
			{
				button = actionButtonSecondary;
			}

			if(button == null)
				return;

			if(se.UnlockMode == StoreEntryUnlockMode.LiteVersion && _se.ButtonState == StoreActionButtonState.Buy) 
			{
				button.SetCaption(StoreUtils.GetButtonCaption(_se));
			}
		}

		/// <summary>
		/// Old entries are unsubscribed before being replaced, so a reused view stops reacting to
		/// the previous entry; nulls only detach. The remove click is tied to the primary entry,
		/// and the secondary gets no progress handler.
		/// </summary>
		protected override void ResetStoreEntryDelegates(StoreEntry newEntry, StoreEntry newSecondaryEntry)
		{
			if(_se != null)
			{
				actionButton.Clicked -= _se.PerformAction;
				_se.ProgressChanged -= ProgressChanged;
				_se.StateChanged -= StateChanged;
				_se.SellPriceChanged -= SellPriceChanged;
				removeButton.OnButtonClick -= OnRemoveClick;
			}

			_se = newEntry;

			if(_se != null)
			{
				actionButton.Clicked += _se.PerformAction;
				_se.ProgressChanged += ProgressChanged;
				_se.StateChanged += StateChanged;
				_se.SellPriceChanged += SellPriceChanged;
				removeButton.OnButtonClick += OnRemoveClick;
			}


			if(_se_secondary != null)
			{
				actionButtonSecondary.Clicked -= _se_secondary.PerformAction;
				_se_secondary.StateChanged -= StateChanged;
				_se_secondary.SellPriceChanged -= SellPriceChanged;
			}

			_se_secondary = newSecondaryEntry;

			if(_se_secondary != null)
			{
				actionButtonSecondary.Clicked += _se_secondary.PerformAction;
				_se_secondary.StateChanged += StateChanged;
				_se_secondary.SellPriceChanged += SellPriceChanged;
			}
		}

		public override void OnEnableImplEvrerel()
		{
			base.OnEnableImplEvrerel();
			_needsLayout = true;//@layout
		}

		public override void LoadData(StoreEntry data)
		{
			StoreEntry parent = null;
			// Example: parentIndex 5 with an enabled parent shows that parent as secondary; -1 or
			// a disabled parent shows none.
			if(data.parentIndex != -1)
			{
				parent = StoreProvider.Instance.GetStoreEntryByIndex(data.parentIndex);
				if(!parent.enabled)
					parent = null;
			}

			LoadData(data, parent);
		}

		public override void LoadData(StoreEntry data, StoreEntry secondaryData)
		{
			// Must run first: everything below reads _se and _se_secondary.
			ResetStoreEntryDelegates(data, secondaryData);

			itemDescription.SetExpectedWidthAndHeight(DescriptionWidth, DescriptionHeightLimit);
			itemDescription.Text = FormatString(_se.description);

			itemTitle.Text = _se.title;
			if(TuneStore.HasSpecialSuffix)
			{
				var title_tag_suffix = "_" + TuneStore.SpecialSuffix;
				// Strips a suffix left by the previous entry before possibly adding it again, so
				// it never piles up. Example: with suffix X, tag "T_X" becomes "T", and gets "_X"
				// back only if inappID ends in ".X".
				if(itemTitle.colorTag.EndsWith(title_tag_suffix))
				{
					itemTitle.colorTag = itemTitle.colorTag.Substring(0, itemTitle.colorTag.Length - title_tag_suffix.Length);
					itemTitleBackground.colorTag = itemTitleBackground.colorTag.Substring(0, itemTitleBackground.colorTag.Length - title_tag_suffix.Length);
					actionButton.RemoveColorTagSuffix(title_tag_suffix);
				}

				var suffix = "." + TuneStore.SpecialSuffix;
				if(_se.inappID.EndsWith(suffix))
				{
					shareButton.SetActive(true);
					itemTitle.colorTag += title_tag_suffix;
					itemTitleBackground.colorTag += title_tag_suffix;
					actionButton.AddColorTagSuffix(title_tag_suffix);
				}
				else
				{
					shareButton.SetActive(false);
				}
			}
			else
			{
				shareButton.SetActive(false);
			}
			REDButton.SetActive(TuneStore.HasSpecialSuffix && _se.inappID.EndsWith("." + TuneStore.SpecialSuffix));

			// Title width is the image width minus the title's side borders.
			itemTitle.DesignSize.x = itemImage.GetSize().x - itemTitle.BorderMax.x - itemTitle.BorderMin.x;

			StoreUtils.UpdateStoreButton(actionButton, _se, true);
			if(_se_secondary != null) 
			{
				StoreUtils.UpdateStoreButton(actionButtonSecondary, _se_secondary, true);
				// The message names the relation: the secondary is this entry's parent bundle, its
				// child, or otherwise just shown by title.
				if(_se.Parent == _se_secondary)
					buyBundleMessage.Text = Localization.Localize("BUNDLE_BUTTON", "store").Replace("%bundle_name%", _se_secondary.title);
				else if(_se_secondary.Parent == _se)
					buyBundleMessage.Text = Localization.Localize("CHILD_BUTTON", "store").Replace("%name%", _se_secondary.title);
				else
					buyBundleMessage.Text = _se_secondary.title;
			}

			actionButtonSecondary.SetActive(ActivateBuySecondaryButton);

			// The background shows only if a skeleton texture for this inappID was set.
			skeletonBackground.gameObject.SetActive(skeletonBackground.SetTexture("Textures/Interface/Store/Skeletons", data.inappID));

			UpdateRemove();

			LoadMovie();

			var unsupported = StoreProvider.Instance.UnsupportedByDevice(_se.inappID);

			// ActivateBuySecondaryButton reads this button's active state, so the secondary button
			// set earlier is re-checked in OnLayout.
			actionButton.SetActive(unsupported ? false : actionButton.gameObject.activeSelf);
			_needsLayout = true;//@layout

			UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
		}

		bool ActivateBuySecondaryButton {
			// True only when a secondary entry exists, both entries are Uninstalled and the main
			// action button is visible.
			get { return _se_secondary != null && _se_secondary.State == StoreEntryState.Uninstalled && _se.State == StoreEntryState.Uninstalled && actionButton.gameObject.activeSelf; }
		}

		float DescriptionWidth {
			get {
				// Example landscape: width 1000, X_SPACE 20, image 480 gives 1000 - 60 - 480 =
				// 460; in portrait the text matches the image width.
				return StoreUtils.IsPortrait ? 
					itemImage.DesignSize.x : 
						(GetSize().x - 3.0f * X_SPACE - itemImage.DesignSize.x);
			}
		}

		float DescriptionHeightLimit {
			get {
				if (!StoreUtils.IsPortrait)
					return itemImage.DesignSize.y - actionButtonSecondary.DesignSize.y - X_SPACE;

				// Example portrait: height 1200, Y_BORDER_SPACE 30, button 80, X_SPACE 20 give
				// 1200 - 60 - 80 - 60 = 1040; minus 20 and an image 360 high leaves 660.
				float totalHeight = GetSize().y - 2.0f * Y_BORDER_SPACE - actionButtonSecondary.DesignSize.y - 3.0f * X_SPACE;
				return (totalHeight - X_SPACE - itemImage.DesignSize.y);
			}
		}

		public override void OnLayout()//@layout
		{
			var isEnabled = ActivateBuySecondaryButton;
			actionButtonSecondary.SetActive(isEnabled);
			buyBundleMessage.SetActive(isEnabled);
			var size = GetSize();

			// Half the longer side, capped to fit between the side gaps, at 4:3. Example:
			// 800x1200, X_SPACE 20: min(600, 760) = 600 wide, 450 high.
			itemImage.DesignSize.x = Mathf.Min(Mathf.Max(size.x, size.y) / 2.0f, size.x - 2.0f * X_SPACE);
			itemImage.DesignSize.y = 0.75f * itemImage.DesignSize.x;

			// Text bounds are refreshed on every pass, even when placement is skipped.
			itemDescription.SetExpectedWidthAndHeight(DescriptionWidth, DescriptionHeightLimit);

			if(_wasPortrait != StoreUtils.IsPortrait || prevSize != size) 
			{
				_needsLayout = true;
			}

			if (_needsLayout)
			{
				if(!StoreUtils.IsPortrait) 
				{
					itemImage.Anchor = new Control.anchor[]{ anchor.MIN_SIDE, anchor.CENTER};
					itemImage.BorderMin.x = X_SPACE;
					itemImage.BorderMin.y = itemImage.BorderMax.y = 0;

					itemDescription.Anchor = new Control.anchor[]{ anchor.MIN_SIDE, anchor.MAX_SIDE};
					// The description starts one gap after the image and fills to the right gap;
					// its top matches the vertically centred image.
					itemDescription.BorderMin.x = itemImage.BorderMin.x + itemImage.DesignSize.x + X_SPACE;
					itemDescription.DesignSize.x = size.x - itemDescription.BorderMin.x - X_SPACE;
					itemDescription.BorderMax.y = (size.y - itemImage.DesignSize.y) / 2.0f;
					itemDescription.DesignSize.y = itemImage.DesignSize.y - actionButtonSecondary.DesignSize.y - X_SPACE;
					itemDescription.Layout(itemDescription.gameObject.transform.parent.GetComponent<Control>());

					actionButtonSecondary.Anchor = new Control.anchor[2] { anchor.NONE, anchor.NONE };
					// Centred horizontally in the description column, one gap below the
					// description's top.
					actionButtonSecondary.BorderMin.x = itemDescription.BorderMin.x + (itemDescription.DesignSize.x - actionButtonSecondary.DesignSize.x) / 2.0f;
					actionButtonSecondary.BorderMin.y = itemDescription.BorderMax.y + X_SPACE;
					
					REDButton.Anchor = actionButtonSecondary.Anchor;
					REDButton.BorderMin.x = itemDescription.BorderMin.x + (itemDescription.DesignSize.x - REDButton.DesignSize.x) / 2.0f;
					REDButton.BorderMin.y = itemDescription.BorderMax.y + X_SPACE;

					buyBundleMessage.Anchor = new Control.anchor[]{ anchor.MIN_SIDE, anchor.MAX_SIDE };
					buyBundleMessage.BorderMin.x = itemDescription.BorderMin.x;
					buyBundleMessage.DesignSize.x = itemDescription.DesignSize.x;
					// Top of the bundle message lines up with the bottom of the image.
					buyBundleMessage.BorderMax.y = itemDescription.BorderMax.y + itemImage.DesignSize.y;

					removeButton.Anchor = new Control.anchor[2] { anchor.NONE, anchor.NONE };
					removeButton.BorderMin = actionButtonSecondary.BorderMin;
					removeButton.BorderMin.x = itemDescription.BorderMin.x + (itemDescription.DesignSize.x - removeButton.DesignSize.x) / 2.0f;
				}
				else 
				{
					float totalHeight = size.y - 2.0f * Y_BORDER_SPACE - actionButtonSecondary.DesignSize.y - 3.0f * X_SPACE;
					itemImage.Anchor = new Control.anchor[]{ anchor.CENTER, anchor.MAX_SIDE};
					itemImage.BorderMin.x = itemImage.BorderMax.x = 0;

					itemDescription.Anchor = new Control.anchor[]{ anchor.CENTER, anchor.MAX_SIDE};
					itemDescription.BorderMin.x = itemDescription.BorderMax.x = 0;
					itemDescription.DesignSize.x = itemImage.DesignSize.x;

					float usedSpace = itemImage.DesignSize.y + itemDescription.DesignSize.y + X_SPACE;
					// Centres image plus description vertically in the height left above the
					// bottom buttons.
					itemImage.BorderMax.y = (totalHeight - usedSpace) / 2.0f;
					itemDescription.BorderMax.y = itemImage.BorderMax.y + itemImage.DesignSize.y + X_SPACE;

					actionButtonSecondary.Anchor = new Control.anchor[] { anchor.CENTER, anchor.MIN_SIDE};
					actionButtonSecondary.BorderMin.x = actionButtonSecondary.BorderMax.x = 0;
					// The secondary and RED buttons share one slot above the bundle message, which
					// sits on the bottom border.
					actionButtonSecondary.BorderMin.y = Y_BORDER_SPACE + 2.0f * X_SPACE;
					
					REDButton.Anchor = new Control.anchor[]{ anchor.CENTER, anchor.MIN_SIDE};
					REDButton.BorderMin.x = actionButtonSecondary.BorderMax.x = 0;
					REDButton.BorderMin.y = Y_BORDER_SPACE + 2.0f * X_SPACE;

					buyBundleMessage.Anchor = new Control.anchor[]{ anchor.CENTER, anchor.MIN_SIDE};
					buyBundleMessage.BorderMin.x = buyBundleMessage.BorderMax.x = 0;
					buyBundleMessage.BorderMin.y = Y_BORDER_SPACE;
					buyBundleMessage.DesignSize.x = itemImage.DesignSize.x;

					removeButton.Anchor = new Control.anchor[2] { anchor.CENTER, anchor.MIN_SIDE};
					removeButton.BorderMin = actionButtonSecondary.BorderMin;
					removeButton.BorderMax = actionButtonSecondary.BorderMax;
				}

				itemDescription.SetExpectedWidth (DescriptionWidth);

				if(skeletonBackground.gameObject.activeSelf)
				{
					// Square sized by the shorter screen side, divided by the sprite's PixelScale.
					float sz = Mathf.Min(size.x, size.y) / skeletonBackground.PixelScale;
					skeletonBackground.DesignSize = new Vector2(sz, sz);
				}
			} // if needsLayout
			// Cleared after every pass; LoadData, OnEnable or a change of size or orientation set
			// it again.
			_needsLayout = false;//@layout

			_wasPortrait = StoreUtils.IsPortrait;
			prevSize = size;
		} // of OnLayout
	} // of StoreDescriptionViewSimple
}
