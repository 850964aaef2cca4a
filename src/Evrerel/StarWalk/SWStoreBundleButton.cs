/*
 * Binds one bundle store entry to a split buy button, with the left half showing the summed price
 * of the bundle's child entries. LoadData subscribes to the entry's state, progress and price
 * events, and to each child's price event. Before that, it drops the handlers of any entry bound
 * earlier. OnDestroy removes all of these handlers and the orientation handler. The event handlers
 * refresh the button's captions and state, then set a flag, and OnLayout does the caption and
 * height layout once per flagged change.
 */
using UnityEngine;
using System.Linq;
using Evrerel;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class SWStoreBundleButton : Control
	{
		[SerializeField]
		Control captions;
		[SerializeField]
		SpriteText leftCaption;
		[SerializeField]
		SpriteText rightCaption;
		[SerializeField]
		SplittedStoreButton button;
		[SerializeField]
		SpriteText leftButtonCaption;
		[SerializeField]
		SpriteText rightButtonCaption;
		/// <summary>
		/// The entry currently bound. It is null before the first LoadData and after OnDestroy, and
		/// its handlers must be detached before it is replaced.
		/// </summary>
		StoreEntry main;

		/// <summary>
		/// Starts true so the first OnLayout with a real size lays out the captions.
		/// </summary>
		bool needRelayout = true;

		override public void Awake()
		{
			base.Awake();
			leftCaption.Text = Localization.Localize("BuySeparateCaption", "store");
			rightCaption.Text = Localization.Localize("BuyAtOnceCaption", "store");
			Orientation.Instance.OrientationChanged += Relayout;
		}

		public void LoadData(StoreEntry main)
		{
			// Must run first: the button name and UpdateStoreButton both read this.main.
			InitStoreEntries(main);
			button.name = "StoreActionButton_" + this.main.inappID;
			UpdateStoreButton();
		}

		void InitStoreEntries(StoreEntry main)
		{
			// Detaching the old entry and its children keeps a reloaded control from also reacting
			// to the previous bundle.
			if (this.main != null)
			{
				this.main.StateChanged -= StateChanged;
				this.main.ProgressChanged -= ProgressChanged;
				this.main.SellPriceChanged -= SellPriceChanged;
				button.Clicked -= this.main.PerformAction;
				foreach (var child in this.main.children)
				{
					child.SellPriceChanged -= SellPriceChanged;
				}
			}
			this.main = main;
			this.main.StateChanged += StateChanged;
			this.main.ProgressChanged += ProgressChanged;
			this.main.SellPriceChanged += SellPriceChanged;
			button.Clicked += this.main.PerformAction;
			// Child price changes matter too, because the left caption is the sum of child prices.
			foreach (var child in this.main.children)
			{
				child.SellPriceChanged += SellPriceChanged;
			}
		}

		void OnDestroy()
		{
			if (main != null)
			{
				main.StateChanged -= StateChanged;
				main.ProgressChanged -= ProgressChanged;
				main.SellPriceChanged -= SellPriceChanged;
				button.Clicked -= main.PerformAction;
				foreach (var child in main.children)
				{
					child.SellPriceChanged -= SellPriceChanged;
				}
			}
			main = null;
			if(Orientation.HasInstance)
			{
				Orientation.Instance.OrientationChanged -= Relayout;
			}
		}

		void UpdateStoreButton()
		{
			StoreUtils.UpdateStoreButton(button, main, true);
			// This control's active state copies the button's, so when the button is hidden the
			// whole bundle control is hidden.
			SetActive(button.gameObject.activeSelf);
			// Split only while the entry is Available and in the Buy state; a Stored entry, for
			// example, gets a single unsplit button.
			button.IsSplitted = (main.State == StoreItemState.Available && main.ButtonState == StoreActionButtonState.Buy);
			button.LeftCaption = CombinedPrice;
			var isStored = main.State == StoreItemState.Stored;
			captions.SetActive(isStored);
			needRelayout = true;
		}

		void Relayout()
		{
			needRelayout = true;
		}

		public override void OnLayout()
		{
			base.OnLayout();
			var wsize = size;
			// Waits for a non-zero size so widths are not computed from an unlaid-out control;
			// clearing the flag at the end limits this to one pass per change.
			if (wsize.x > 0 && wsize.y > 0 && needRelayout)
			{
				// Each caption gets half the captions area: an expected width of 301 gives 150.5,
				// which WholePixel snaps to a whole pixel.
				var halfWidth = WholePixel(captions.expected_size.x / 2.0f);
				leftCaption.DesignSize.x = halfWidth;
				rightCaption.DesignSize.x = halfWidth;
				leftCaption.SetExpectedWidth(halfWidth);
				rightCaption.SetExpectedWidth(halfWidth);
				leftCaption.parent.DesignSize = leftCaption.DesignSize;
				rightCaption.parent.DesignSize = rightCaption.DesignSize;
				rightCaption.parent.BorderMin.x = halfWidth;
				captions.DesignSize.y = Mathf.Max(leftCaption.DesignSize.y, rightCaption.DesignSize.y);
				var hasLabels = captions.isActiveAndEnabled;
				// Space under the button covers the caption height only while captions are shown,
				// plus twice the captions' border: height 40 and border 8 give 56, or 16 when
				// hidden.
				button.BorderMax.y = (hasLabels ? captions.DesignSize.y : 0) + 2.0f * captions.BorderMax.y;
				DesignSize.y = button.DesignSize.y + button.BorderMax.y;
				needRelayout = false;
			}
		}

		string CombinedPrice
		{
			get
			{
				// Any child with a negative base price makes the whole result empty; with no
				// children the sum stays 0. Children at 1.99 and 2.99 give 4.98, styled after
				// main.BasePrice.
				double value = 0;
				foreach (var child in main.children)
				{
					var childPriceValue = child.BasePriceValue;
					if (childPriceValue < 0)
						return string.Empty;
					value += childPriceValue;
				}
				var styledPrice = StoreUtils.ReplacePrice(main.BasePrice, value);
				return styledPrice ?? string.Empty;
			}
		}

		void StateChanged(StoreEntry se)
		{
			UpdateStoreButton();
		}

		void ProgressChanged(StoreEntry se, float progress)
		{
			// Progress only rewrites the caption while downloading or paused.
			if (se.ButtonState == StoreActionButtonState.Download || se.ButtonState == StoreActionButtonState.Pause)
			{
				button.SetCaption(StoreUtils.GetButtonCaption(se));
			}
		}

		void SellPriceChanged(StoreEntry se)
		{
			// The main caption is refreshed only for the bundle's own entry while it is buyable,
			// but the combined price is recomputed for any main or child price change.
			if (se == main && se.UnlockMode == UnlockMode.Buy && se.ButtonState == StoreActionButtonState.Buy)
			{
				button.SetCaption(StoreUtils.GetButtonCaption(se));
			}
			button.LeftCaption = CombinedPrice;
		}
	}
}
