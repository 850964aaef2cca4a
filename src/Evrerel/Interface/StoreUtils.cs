/*
 * Static helpers for store screens. They parse displayed price strings into numbers, build rounded
 * discount labels, and replace the number inside a price string while keeping the text around it.
 * They also choose the caption and visibility of store buttons from a store entry's state. The
 * price helpers log exceptions and return null or -1 instead of throwing.
 */
using System;
using System.Globalization;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Interface {
	public class StoreUtils {
		public StoreUtils() {
		}

		public static string GetDiscountString(string basePrice, string salePrice) {
			string retval = null;
			try {
				double currentPrice = GetPriceValue(salePrice);
				double basicPrice  = GetPriceValue(basePrice);
				// GetPriceValue returns -1 on failure, so a negative value means that a price
				// could not be parsed.
				if (currentPrice < 0 || basicPrice < 0) {
					return null;
				}
				double delta = basicPrice - currentPrice;
				double discount = delta / basicPrice;
				// Rounds to the nearest percent. For example, base 10 and sale 6.5 give 0.35,
				// which becomes 35.
				int percentDiscount = (int)(discount * 100 + 0.5);

				// Floors to a multiple of ten and clamps to 10..90, so 35 becomes 30. Any result
				// below 10, including a zero or negative difference, shows as 10%.
				percentDiscount = (int)Mathf.Clamp(percentDiscount - percentDiscount % 10, 10, 90);
				retval = String.Format("{0}%", percentDiscount);
			} catch (Exception ex) {
				NativeLog.Log("GetdDiscountString: exception: " + ex.Message + "\n" + ex.StackTrace);
			}
			return retval;
		}

		public static double GetPriceValue(string price) {
			try {
				// Keeps the span from the first digit to the last, dropping symbols at either end
				// but keeping separators inside. Non-breaking spaces are removed, and the rest is
				// parsed in currency style with the current culture. For example, "$1,299.99"
				// becomes 1299.99 under an en-US culture.
				int startIndex = price.IndexOfAny("01234567890".ToCharArray());
				int endIndex = price.LastIndexOfAny("01234567890".ToCharArray());
				price = price.Substring(startIndex, endIndex - startIndex + 1).Replace("\u00A0", String.Empty);
				var priceValue = double.Parse(price, NumberStyles.Currency);
				return priceValue;
			} catch(Exception ex) {
				NativeLog.Log("GetPrice: exception: " + ex.Message + "\n" + ex.StackTrace);
			}
			// Also returned when the string has no digits, because Substring then throws.
			return -1;
		}

		public static string ReplacePrice(string price, double newPriceValue) {
			string retval = null;
			try {
				int priceStartIndex = price.IndexOfAny("01234567890".ToCharArray());
				int priceEndIndex = price.LastIndexOfAny("01234567890".ToCharArray());
				if (priceStartIndex < 0 || priceEndIndex < 0) {
					return null;
				}
				// Uses the system language's culture, with underscores turned into hyphens (e.g.
				// en_US becomes en-US). If that culture cannot be created, the current culture is
				// kept.
				string localizationCode = Localization.systemLanguage.Replace("_", "-");
				var culture = CultureInfo.CurrentCulture;
				try {
					culture = CultureInfo.CreateSpecificCulture(localizationCode);
				} catch {
				}
				// With an empty currency symbol, only the number is formatted, and the symbol
				// around it in the original string is kept.
				culture.NumberFormat.CurrencySymbol = String.Empty;
				var newPriceString = newPriceValue.ToString("C", culture);
				// Keeps the text before the first digit and after the last one. For example,
				// "$1.99" with 2.5 under en-US gives "$2.50".
				retval = price.Substring(0, priceStartIndex) + newPriceString  + price.Substring(priceEndIndex + 1, price.Length - priceEndIndex - 1);
			} catch (Exception ex) {
				NativeLog.Log("ReplacePrice: exception: " + ex.Message + "\n" + ex.StackTrace);
			}
			return retval;
		}

		public static bool IsPortrait {
			get {
				return Screen.height > Screen.width;
			}
		}

		public static void UpdateActionButton(StoreActionButton button, StoreEntry se, bool immediately) {
			var hidden = true;
			// Stays hidden unless the entry is in state None or has no children, and its children
			// are not all bought. Even then, an installed entry that cannot be opened stays
			// hidden.
			if ((se.State == StoreItemState.None || !se.HasChildren) && !StoreProvider.Instance.BoughtAllChildren(se)) {
				hidden = se.State == StoreItemState.Installed && !se.canOpen;
			}
			// Hidden buttons get the same true flag as immediate updates.
			button.SetState(se.ButtonState, immediately || hidden);
			button.SetActive(!hidden);
		}

		public static void UpdateStoreButton(StoreButton button, StoreEntry se, bool immediately = false) {
			bool hidden = false;
			// Only entries with children can be hidden. An entry in state None hides when every
			// child is already bought, and an entry in any other state hides when pack progress is
			// disabled.
			if (se.HasChildren) {
				if (se.State == StoreItemState.None) {
					if (StoreProvider.Instance.BoughtAllChildren(se)) {
						hidden = true;
					}
				} else if (!StoreProvider.Instance.PackProgressEnabled) {
					hidden = true;
				}
			}
			var caption = GetButtonCaption(se);
			button.SetCaption(caption, immediately || hidden);
			button.SetActive(!hidden);
		}

		public static string GetButtonCaption(StoreEntry se) {
			switch (se.ButtonState) {
			case StoreActionButtonState.Buy:
				return se.SellPriceAvailable ? se.SellPrice : Localization.Localize("Buy", "store");
			case StoreActionButtonState.Open:
				return se.canOpen ? Localization.Localize("Open", "store") : Localization.Localize("Installed", "store");
			case StoreActionButtonState.Wait:
				return Localization.Localize("Waiting", "store");
			case StoreActionButtonState.Download:
				// Progress is a 0..1 fraction floored to a percent, e.g. 0.457 gives 45. At 100
				// the caption becomes Extracting.
				var percent = Mathf.FloorToInt(se.Progress * 100f);
				string percentString = String.Format(" ({0}%)", percent);
				return percent == 100 ? Localization.Localize("Extracting", "store") : Localization.Localize("Pause", "store") + percentString   ;
			case StoreActionButtonState.Pause:
				var percent2 = Mathf.FloorToInt(se.Progress * 100f);
				string percentString2 = String.Format(" ({0}%)", percent2);
				// When paused, 0% offers Update or Install, 100% offers Extract, and anything in
				// between offers Update or Resume with the percent.
				return percent2 == 0 ? Localization.Localize(se.PrevInstalled ? "Update" : "Install", "store") : percent2 == 100 ? Localization.Localize("Extract", "store"): Localization.Localize(se.PrevInstalled ? "Update" : "Resume", "store") + percentString2;
			}
			// Returned for any button state not handled above.
			return "HZ";
		}

		public static void SetStoreButtonWithStoreEntry(StoreActionButton button, StoreEntry se) {
			// Disabled entries always show the sell price in buy mode. Enabled entries show the
			// price only when they unlock by buying and a price is available.
			if (!se.enabled) {
				button.BuyText = se.SellPrice;
				button.UnlockMode = UnlockMode.Buy;
			} else {
				if (se.UnlockMode == UnlockMode.Buy && se.SellPriceAvailable) {
					button.BuyText = se.SellPrice;
				} else {
					button.BuyText = Localization.Localize("SOCIAL_buttons", "store");
				}
				button.UnlockMode = se.UnlockMode;
			}
			UpdateActionButton(button, se, true);
		}

		public static void ColorizeIfUpdated(Colored source, Colored destination) {
			// Restyles the destination subtree only when its color or tag differs, so unchanged
			// calls skip the recursive pass.
			if (source.color != destination.color || source.colorTag != destination.colorTag) {
				destination.color = source.color;
				destination.colorTag = source.colorTag;
				destination.gameObject.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			}
		}
	}
}
