/*
 * Sells a video collection through a store entry. While the entry is not bought, it runs one offer
 * behaviour: a timed demo, then a lock, then a final offer; a timed demo, then an offer; or a demo
 * limited by views, then an offer. The behaviour is restored from PlayerPrefs or picked from a
 * downloaded JSON config. UI queries combine three inputs: purchase state, the last video-server
 * check and the current behaviour. InitializeInstance builds the singleton and runs Init, which
 * loads saved state, hooks store events and chooses a behaviour asynchronously if none was
 * restored. Behaviour events make the manager save state and rebroadcast StateChanged, and a
 * polling coroutine drives the time-based transitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MiniJSON;
using UnityEngine;

using Evrerel;
using Evrerel.Interface;
using Evrerel.Metrics;
using Evrerel.Network;

/// <summary>
/// Videos Paywall Manager.
/// </summary>
public class SWKVideosManager
{
	#region Public
	/// <summary>
	/// The instance.
	/// </summary>
	public static SWKVideosManager Instance
	{
		get
		{
			// Stays null until InitializeInstance has run, so callers must initialize before using
			// the instance.
			return _instance;
		}
	}

	/// <summary>
	/// Initializes the instance.
	/// </summary>
	/// <param name="configUrl">Config URL.</param>
	/// <param name="storeId">Store identifier.</param>
	public static void InitializeInstance(string configUrl, string storeId)
	{
		// A repeated call is ignored, even when it passes a different config URL or store id; the
		// first values stay in effect.
		if (_instance != null)
			return;

		_instance = new SWKVideosManager(configUrl, storeId);
		// Init runs after the field assignment, so code reached from Init that reads Instance,
		// such as a behaviour's header tuning, already sees this object.
		_instance.Init();
	}

	/// <summary>
	/// Buys the SWK videos.
	/// </summary>
	/// <param name="source">Buy Source.</param>
	public void BuySWKVideos(string source)
	{
		// A source is required because it is kept as _lastBuySource and logged as the
		// purchase-completion label in StoreEntry_StateChanged.
		if (string.IsNullOrEmpty(source))
		{
			Debug.LogError("SWKVideosManager.BuySWKVideos: source is not set. ");
			return;
		}

		var entry = StoreProvider.Instance.GetStoreEntryByInAppID(_storeId);
		if (entry == null)
			return;

		// The source is stored before PerformAction, so an install state change raised during that
		// call can already log it.
		_lastBuySource = source;
		entry.PerformAction(source);
	}

	/// <summary>
	/// Gets the SWK videos price.
	/// </summary>
	/// <value>The SWK videos price.</value>
	public string SWKVideosPrice
	{
		// Set from the store entry's sell price, or null when no price is available; header code
		// then falls back to the localized "Buy" text.
		get;
		private set;
	}

	/// <summary>
	/// Determines whether the videos were never visited.
	/// </summary>
	/// <returns><c>true</c>, if never visited, <c>false</c> otherwise.</returns>
	public bool NeverVisited()
	{
		// A bought collection counts as visited, while having no behaviour yet counts as never
		// visited.
		if (_areVideosBought)
			return false;

		if (CurrentOfferBehaviour == null)
			return true;

		return CurrentOfferBehaviour.NeverVisited();
	}

	/// <summary>
	/// Event state changed.
	/// </summary>
	public event System.Action<SWKVideosManager, StateChangedEventArgs> StateChanged;

	/// <summary>
	/// Args of state changed event.
	/// </summary>
	public class StateChangedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Creates new instance of StateChangedEventArgs.
		/// </summary>
		public StateChangedEventArgs()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance should update the players list.
		/// </summary>
		/// <value><c>true</c> if force list update; otherwise, <c>false</c>.</value>
		public bool ForceListUpdate
		{
			// Set to true by behaviours when a transition changes which items are unlocked, for
			// example when a demo ends, so that listeners rebuild the list rather than only
			// refresh it.
			get;
			set;
		}
	}

	/// <summary>
	/// Call this method when the Menu item is clicked.
	/// </summary>
	public void RegisterMenuItemClick()
	{
		// The behaviour is notified first, and the server check runs afterwards on every click,
		// whether or not a behaviour exists.
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterMenuItemClick();

		SWKVideosProvider.Instance.CheckVideoServerInfo((checkRes) =>
			{
				// StateChanged is suppressed only when a previous result exists and equals the new
				// one. Example: with no previous result and a new result of false,
				// GetValueOrDefault also gives false, but the null check lets the result through,
				// so the first result always notifies.
				if (checkRes == _lastCheckVideoServerInfoResult.GetValueOrDefault() && _lastCheckVideoServerInfoResult != null)
					return;

				_lastCheckVideoServerInfoResult = checkRes;
				OnStateChanged(new StateChangedEventArgs());
			});
	}

	/// <summary>
	/// Call this method when the back button is clicked.
	/// </summary>
	public void RegisterBackClick()
	{
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterBackClick();
	}

	/// <summary>
	/// Call this method when the video collection view did close.
	/// </summary>
	public void RegisterSWKVideosViewDidClose()
	{
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterSWKVideosViewDidClose();
	}

	/// <summary>
	/// Call this method when the header left button is clicked.
	/// </summary>
	public void RegisterHeaderLeftButtonClick()
	{
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterHeaderLeftButtonClick();
	}

	/// <summary>
	/// Call this method when the header right button is clicked.
	/// </summary>
	public void RegisterHeaderRightButtonClick()
	{
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterHeaderRightButtonClick();
	}

	/// <summary>
	/// Call this method when a video item is clicked.
	/// </summary>
	/// <param name="item">Video item.</param>
	public void RegisterItemPlayClick(SWKVideoItem item)
	{
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterItemPlayClick(item);
	}

	/// <summary>
	/// Call this method when a locked video item is clicked.
	/// </summary>
	/// <param name="item">Video item.</param>
	public void RegisterLockedItemClick(SWKVideoItem item)
	{
		if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.RegisterLockedItemClick(item);
	}

	/// <summary>
	/// Determines whether this instance should show menu item.
	/// </summary>
	/// <returns><c>true</c> if this instance should show menu item; otherwise, <c>false</c>.</returns>
	public bool ShouldShowMenuItem()
	{
		// Purchase wins over everything else; without a behaviour, the menu item stays hidden.
		if (_areVideosBought)
			return true;

		if (_offerBehaviour != null)
			return _offerBehaviour.ShouldShowMenuItem();

		return false;
	}

	/// <summary>
	/// Determines if the player list should be shown.
	/// </summary>
	/// <returns><c>true</c> if the player list should be shown; otherwise, <c>false</c>.</returns>
	public bool ShouldShowList()
	{
		// A null result (never checked) and a failed check are treated alike here: no list until a
		// check has succeeded.
		bool serverInfoRes = _lastCheckVideoServerInfoResult.GetValueOrDefault();
		if (!serverInfoRes)
			return false;

		if (_areVideosBought)
			return true;

		if (CurrentOfferBehaviour != null)
			return CurrentOfferBehaviour.ShouldShowList();

		return false;
	}

	/// <summary>
	/// Indicates how many videos should be unlocked in free versions.
	/// </summary>
	/// <returns>The first N video items.</returns>
	public int ShouldUnlockFirstNVideoItems()
	{
		// Int32.MaxValue serves as "all items unlocked"; 0 means every item is locked.
		if (_areVideosBought)
			return Int32.MaxValue;

		if (CurrentOfferBehaviour != null)
			return CurrentOfferBehaviour.ShouldUnlockFirstNVideoItems();

		return 0;
	}

	/// <summary>
	/// Tunes the header.
	/// </summary>
	/// <param name="header">Header.</param>
	public void TuneHeader(SWKVideosHeader header)
	{
		// The header has three cases: no successful check, a working server with a behaviour, and
		// a working server with none.
		bool serverInfoRes = _lastCheckVideoServerInfoResult.GetValueOrDefault();
		if (!serverInfoRes)
		{
			// A stored false means the check ran and failed, so an error header is shown. A null
			// result means no check has finished yet, so the header is hidden instead.
			bool isErrorDisplayed = (_lastCheckVideoServerInfoResult != null);
			if (header.gameObject.activeSelf != isErrorDisplayed)
				header.gameObject.SetActive(isErrorDisplayed);

			if (isErrorDisplayed)
			{
				header.IsBottomPartEnabled = false;
				header.TitleText = Localization.Localize("ErrorTitle");
			}
		}
		else if (CurrentOfferBehaviour != null)
			CurrentOfferBehaviour.TuneHeader(header);
		else if (header.gameObject.activeSelf)
			header.gameObject.SetActive(false);
	}

	/// <summary>
	/// Determines whether the back button should be shown.
	/// </summary>
	/// <returns><c>true</c> if the back button should be shown; otherwise, <c>false</c>.</returns>
	public bool ShouldShowBackButton()
	{
		// Without a successful server check, the user gets a way back out of the error or loading
		// screen.
		bool serverInfoRes = _lastCheckVideoServerInfoResult.GetValueOrDefault();
		if (!serverInfoRes)
			return true;

		if (_areVideosBought)
			return true;

		if (CurrentOfferBehaviour != null)
			return CurrentOfferBehaviour.ShouldShowBackButton();

		return false;
	}

	/// <summary>
	/// Gets remaining time.
	/// </summary>
	/// <returns>The value.</returns>
	public TimeSpan TimerValue()
	{
		// Zero also serves as "no countdown" when nothing is running.
		if (_areVideosBought)
			return TimeSpan.Zero;

		if (CurrentOfferBehaviour != null)
			return CurrentOfferBehaviour.TimerValue();

		return TimeSpan.Zero;
	}
	#endregion

	#region Private
	/// <summary>
	/// The single PlayerPrefs key under which the current behaviour's dictionary is stored as JSON;
	/// SaveState deletes it when there is no behaviour.
	/// </summary>
	private static readonly string PlayerPrefsOfferBehaviourKey = "SWKVideos.OfferConfig";

	/// <summary>
	/// Configuration.
	/// </summary>
	private class Config
	{
		/// <summary>
		/// List of offer behaviours.
		/// </summary>
		/// <value>The config.</value>
		public List<OfferBehaviour> OfferBehaviours
		{
			get;
			set;
		}

		/// <summary>
		/// Specifies whether to disable SWK Videos on devices whose OS version is less than 5.0.
		/// </summary>
		/// <value>The config.</value>
		public bool DisableVideosOnOldDevices
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Offer type.
	/// </summary>
	private enum OfferType
	{
		/// <summary>
		/// Enum names are stored as the "Type" string in config and saved state and are used as
		/// analytics labels, so renaming a member breaks parsing of existing data.
		/// </summary>
		LimitedTimeDemoThenLockThenFinalOffer,
		LimitedTimeDemoThenOffer,
		LimitedViewsDemoThenOffer,
	}

	/// <summary>
	/// Base for the three offers. It holds the persisted fields common to all of them, parses and
	/// serializes itself to a dictionary, and gives permissive defaults: menu item shown unless
	/// rejected, list shown, all items unlocked, back button shown. Subclasses raise StateChanged
	/// for visible transitions and AnalyticsDataChanged for counter updates, and the manager saves
	/// state on both.
	/// </summary>
	private abstract class OfferBehaviour
	{
		/// <summary>
		/// Set when the user presses Cancel on the final offer, which hides the menu item through
		/// ShouldShowMenuItem.
		/// </summary>
		public bool IsOfferRejected;
		/// <summary>
		/// Counts play clicks across all offer types, for the ViewCount analytics label. It is
		/// persisted so the count continues across sessions.
		/// </summary>
		public int AnalyticsViewCount;

		public abstract OfferType OfferType
		{
			get;
		}

		public abstract bool NeverVisited();

		protected OfferBehaviour()
		{

		}

		/// <summary>
		/// This one entry point serves both config parsing and restoring saved state. It returns
		/// null for a missing dictionary, an unknown "Type" or a subclass that lacks its required
		/// fields. The common fields are applied only after the subclass object exists.
		/// </summary>
		public static OfferBehaviour Parse(Dictionary<string, object> behaviourDict)
		{
			if (behaviourDict == null)
				return null;

			object objType = null;
			behaviourDict.TryGetValue("Type", out objType);

			// ParseEnum catches the exception Enum.Parse throws for a missing or unknown type
			// string, logs it and gives null.
			var behaviourType = ParseEnum<OfferType>(objType as string);

			if (behaviourType == null)
				return null;

			OfferBehaviour behaviour = null;
			switch (behaviourType.Value)
			{
				case OfferType.LimitedTimeDemoThenLockThenFinalOffer:
					behaviour = LimitedTimeDemoThenLockThenFinalOfferBehaviour.Parse(behaviourDict);
					break;
				case OfferType.LimitedTimeDemoThenOffer:
					behaviour = LimitedTimeDemoThenOfferBehaviour.Parse(behaviourDict);
					break;
				case OfferType.LimitedViewsDemoThenOffer:
					behaviour = LimitedViewsDemoThenOfferBehaviour.Parse(behaviourDict);
					break;
			}

			if (behaviour == null)
				return null;

			object objIsOfferRejected = null;
			behaviourDict.TryGetValue("IsOfferRejected", out objIsOfferRejected);

			// Only a boxed bool is taken; any other value leaves the default of false.
			bool? isOfferRejected = objIsOfferRejected as bool?;

			if (isOfferRejected != null)
				behaviour.IsOfferRejected = isOfferRejected.Value;

			object objAnalyticsViewCount = null;
			behaviourDict.TryGetValue("AnalyticsViewCount", out objAnalyticsViewCount);

			// The `as long?` cast succeeds only for a boxed long, so the count stays 0 unless the
			// JSON value arrived as an integer of that type.
			var analyticsViewCount = objAnalyticsViewCount as long?;
			if (analyticsViewCount != null)
				behaviour.AnalyticsViewCount = (int)analyticsViewCount.Value;

			return behaviour;
		}

		/// <summary>
		/// Subclasses start from this dictionary and add their own keys. The key names must match
		/// those read by Parse, or saved progress is lost on the next load.
		/// </summary>
		public virtual Dictionary<string, object> ToDictionary()
		{
			return new Dictionary<string, object>()
			{
				{"Type", Enum.GetName(typeof(OfferType), OfferType)},
				{"IsOfferRejected", IsOfferRejected},
				{"AnalyticsViewCount", AnalyticsViewCount},
			};
		}

		/// <summary>
		/// OfferBehaviour changed event.
		/// </summary>
		public event System.Action<OfferBehaviour, StateChangedEventArgs> StateChanged;

		protected void OnStateChanged(StateChangedEventArgs args)
		{
			if (StateChanged != null)
				StateChanged(this, args);
		}

		/// <summary>
		/// Determines whether this instance should show menu item.
		/// </summary>
		/// <returns><c>true</c> if this instance should show menu item; otherwise, <c>false</c>.</returns>
		public virtual bool ShouldShowMenuItem()
		{
			// A rejected offer hides the menu entry for good, because IsOfferRejected is saved
			// with the behaviour.
			return !IsOfferRejected;
		}

		/// <summary>
		/// Determines if the player list should be shown.
		/// </summary>
		/// <returns><c>true</c> if the player list should be shown; otherwise, <c>false</c>.</returns>
		public virtual bool ShouldShowList()
		{
			// The base allows the list always; the view-limited offer relies on this default.
			return true;
		}

		/// <summary>
		/// Indicates how many videos should be unlocked in free versions.
		/// </summary>
		/// <returns>The first N video items.</returns>
		public virtual int ShouldUnlockFirstNVideoItems()
		{
			return Int32.MaxValue;
		}

		/// <summary>
		/// Determines if the header should contain timer caption items.
		/// </summary>
		/// <param name="header">Header.</param>
		public virtual void TuneHeader(SWKVideosHeader header)
		{
		}

		/// <summary>
		/// Determines if the back button should be visible.
		/// </summary>
		/// <returns><c>true</c> if the back button should be visible; otherwise, <c>false</c>.</returns>
		public virtual bool ShouldShowBackButton()
		{
			return true;
		}

		/// <summary>
		/// Gets a timer value.
		/// </summary>
		/// <returns>The value.</returns>
		public virtual TimeSpan TimerValue()
		{
			return TimeSpan.Zero;
		}

		/// <summary>
		/// Registers a click of the menu item.
		/// </summary>
		public virtual void RegisterMenuItemClick()
		{
		}

		/// <summary>
		/// Registers a click of the back button.
		/// </summary>
		public virtual void RegisterBackClick()
		{
		}

		/// <summary>
		/// Registers closing of the videos view.
		/// </summary>
		public virtual void RegisterSWKVideosViewDidClose()
		{
		}

		/// <summary>
		/// Registers a click of the header left button.
		/// </summary>
		public virtual void RegisterHeaderLeftButtonClick()
		{
		}

		/// <summary>
		/// Registers a click of the header right button.
		/// </summary>
		public virtual void RegisterHeaderRightButtonClick()
		{
		}

		/// <summary>
		/// Registers a click of the item play button.
		/// </summary>
		/// <param name="item">Video item.</param>
		public virtual void RegisterItemPlayClick(SWKVideoItem item)
		{
			// Example label: the third play under the view-limited offer logs
			// "LimitedViewsDemoThenOffer - 3". The event that follows makes the manager save the
			// new count.
			AnalyticsViewCount++;
			var viewCountLabel = String.Concat(Enum.GetName(typeof(OfferType), OfferType), " - ", AnalyticsViewCount.ToString());
			Analytics.LogEvent("SWKMovie", "ViewCount", viewCountLabel, false);

			OnAnalyticsDataChanged();
		}

		/// <summary>
		/// Registers a click of the locked item.
		/// </summary>
		/// <param name="item">Video item.</param>
		public virtual void RegisterLockedItemClick(SWKVideoItem item)
		{
		}

		/// <summary>
		/// Updates this instance.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Event analytics data changed.
		/// </summary>
		public event System.Action<OfferBehaviour> AnalyticsDataChanged;

		protected void OnAnalyticsDataChanged()
		{
			if (AnalyticsDataChanged != null)
				AnalyticsDataChanged(this);
		}
	}

	/// <summary>
	/// Three-stage offer. DemoStart is set on the first successful menu visit, which makes the demo
	/// active. Update sets LockStart when the demo time runs out while the view is open and the
	/// network is reachable, and everything is then locked. Update sets LockFinish once the lock
	/// time has run out, and the final offer with Cancel appears. The order of the three nullable
	/// timestamps is the state machine.
	/// </summary>
	private class LimitedTimeDemoThenLockThenFinalOfferBehaviour : OfferBehaviour
	{
		/// <summary>
		/// Demo period in hours.
		/// </summary>
		public int DemoPeriodInHours = 12;
		/// <summary>
		/// Lock period in hours.
		/// </summary>
		public int LockPeriodInHours = 24;
		/// <summary>
		/// Demo unlocked movie count.
		/// </summary>
		public int DemoUnlockedMovieCount = -1;

		public DateTime? DemoStart;
		public DateTime? LockStart;
		public DateTime? LockFinish;

		public int AnalyticsShowDemoCount;
		public int AnalyticsShowLockCount;
		public int AnalyticsShowFinalOfferCount;

		/// <summary>
		/// Starts as true, so a demo that expires before the view is first opened does not turn
		/// into a lock.
		/// </summary>
		private bool _isSWKVideosViewClosed = true;

		public LimitedTimeDemoThenLockThenFinalOfferBehaviour()
		{

		}

		public override OfferType OfferType
		{
			get { return OfferType.LimitedTimeDemoThenLockThenFinalOffer; }
		}

		public static LimitedTimeDemoThenLockThenFinalOfferBehaviour Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
				return null;

			// All three settings are required; a config entry missing any of them is dropped by
			// the null return.
			long? objOfferPeriodInHours = GetLong(dict, "DemoPeriodInHours");
			long? objLockPeriodInHours = GetLong(dict, "LockPeriodInHours");
			long? objDemoUnlockedMovieCount = GetLong(dict, "DemoUnlockedMovieCount");

			if (objOfferPeriodInHours == null || objLockPeriodInHours == null || objDemoUnlockedMovieCount == null)
				return null;

			LimitedTimeDemoThenLockThenFinalOfferBehaviour res = new LimitedTimeDemoThenLockThenFinalOfferBehaviour()
			{
				DemoPeriodInHours = (int)objOfferPeriodInHours.Value,
				LockPeriodInHours = (int)objLockPeriodInHours.Value,
				DemoUnlockedMovieCount = (int)objDemoUnlockedMovieCount.Value,
			};

			// The timestamps are saved as UTC tick counts. A value outside the DateTime range is
			// logged by UtcDateTimeFromTicks and read as null.
			long? objDemoStart = GetLong(dict, "DemoStartTicks");

			if (objDemoStart != null)
				res.DemoStart = UtcDateTimeFromTicks(objDemoStart.Value);

			long? objLockStart = GetLong(dict, "LockStartTicks");

			if (objLockStart != null)
				res.LockStart = UtcDateTimeFromTicks(objLockStart.Value);

			long? objLockFinish = GetLong(dict, "LockFinishTicks");

			if (objLockFinish != null)
				res.LockFinish = UtcDateTimeFromTicks(objLockFinish.Value);

			long? objAnalyticsShowDemoCount = GetLong(dict, "AnalyticsShowDemoCount");

			if (objAnalyticsShowDemoCount != null)
				res.AnalyticsShowDemoCount = (int)objAnalyticsShowDemoCount.Value;

			long? objAnalyticsShowLockCount = GetLong(dict, "AnalyticsShowLockCount");

			if (objAnalyticsShowLockCount != null)
				res.AnalyticsShowLockCount = (int)objAnalyticsShowLockCount.Value;

			long? objAnalyticsShowFinalOfferCount = GetLong(dict, "AnalyticsShowFinalOfferCount");

			if (objAnalyticsShowFinalOfferCount != null)
				res.AnalyticsShowFinalOfferCount = (int)objAnalyticsShowFinalOfferCount.Value;

			return res;
		}

		public override Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> dict = base.ToDictionary();

			if (dict == null)
				return null;

			dict["DemoPeriodInHours"] = DemoPeriodInHours;
			dict["LockPeriodInHours"] = LockPeriodInHours;
			dict["DemoUnlockedMovieCount"] = DemoUnlockedMovieCount;

			if (DemoStart != null)
				dict["DemoStartTicks"] = DemoStart.Value.Ticks;

			if (LockStart != null)
				dict["LockStartTicks"] = LockStart.Value.Ticks;

			if (LockFinish != null)
				dict["LockFinishTicks"] = LockFinish.Value.Ticks;

			dict["AnalyticsShowDemoCount"] = AnalyticsShowDemoCount;
			dict["AnalyticsShowLockCount"] = AnalyticsShowLockCount;
			dict["AnalyticsShowFinalOfferCount"] = AnalyticsShowFinalOfferCount;

			return dict;
		}

		public override bool ShouldShowList()
		{
			// The list is visible from the start of the demo through the lock, and hidden in the
			// final-offer stage or before the demo has started.
			return DemoStart != null && LockFinish == null;
		}

		public override int ShouldUnlockFirstNVideoItems()
		{
			// The lock stage and the final-offer stage both lock everything, because LockStart
			// stays set once reached.
			if (LockStart != null)
				return 0;

			// Example: -1 gives Int32.MaxValue (all unlocked), and 3 unlocks the first three
			// items.
			return DemoUnlockedMovieCount < 0 ? Int32.MaxValue : DemoUnlockedMovieCount;
		}

		public override void TuneHeader(SWKVideosHeader header)
		{
			if (DemoStart == null)
			{
				if (header.gameObject.activeSelf)
					header.gameObject.SetActive(false);
			}
			else
			{
				if (!header.gameObject.activeSelf)
					header.gameObject.SetActive(true);

				header.IsBottomPartEnabled = true;
				header.IsRightButtonClickable = true;
				// Shows the store price when it is known, otherwise a localized "Buy" label. The
				// same rule is used by all three offers.
				header.RightButtonText = String.IsNullOrEmpty(Instance.SWKVideosPrice) ? Localization.Localize("Buy", "store") : Instance.SWKVideosPrice;

				// Final-offer stage: no countdown, and the left button becomes a clickable Cancel
				// that rejects the offer.
				if (LockFinish != null)
				{
					header.TitleText = Localization.Localize("LimitedTimeDemoThenLockThenFinalOffer_OfferTitle");
					header.AreCaptionsEnabled = false;
					header.IsTimerEnabled = false;
					header.IsLeftButtonClickable = true;
					header.LeftButtonText = Localization.Localize("Cancel");
				}
				else
				{
					header.AreCaptionsEnabled = true;
					header.RightCaptionText = Localization.Localize("UnlimitedAccess");
					header.IsTimerEnabled = true;

					if (LockStart != null)
					{
						// The %%HOURS%% placeholder in the localized title is replaced with the
						// configured period, for example "24" for the lock.
						header.TitleText = Localization.Localize("LimitedTimeDemoThenLockThenFinalOffer_LockTitle").Replace("%%HOURS%%", LockPeriodInHours.ToString());
						header.LeftCaptionText = Localization.Localize("OfferExpiresIn");
						header.Time = RemainingLockPeriod(LockStart.Value);
					}
					else
					{
						header.TitleText = Localization.Localize("LimitedTimeDemoThenLockThenFinalOffer_DemoTitle").Replace("%%HOURS%%", DemoPeriodInHours.ToString());
						header.LeftCaptionText = Localization.Localize("AccessExpiresIn");
						header.Time = RemainingDemoPeriod(DemoStart.Value);
					}

				}
			}
		}

		public override bool ShouldShowBackButton()
		{
			// In the final-offer stage the back button is hidden, which leaves Buy or Cancel as
			// the way out.
			return LockFinish == null;
		}

		public override TimeSpan TimerValue()
		{
			if (LockStart != null)
				return RemainingLockPeriod(LockStart.Value);
			else if (DemoStart != null)
				return RemainingDemoPeriod(DemoStart.Value);
			else
				return TimeSpan.Zero;
		}

		/// <summary>
		/// Opening the menu marks the view as open, which lets Update start the lock once the demo
		/// expires. The demo clock starts only after the server check succeeds.
		/// </summary>
		public override void RegisterMenuItemClick()
		{
			_isSWKVideosViewClosed = false;

			SWKVideosProvider.Instance.CheckVideoServerInfo((checkRes) =>
				{
					if (!checkRes)
						return;

					// DemoStart is set only once, so later visits keep the original start time and
					// the countdown keeps going.
					if (DemoStart == null)
					{
						DemoStart = DateTime.UtcNow;
						OnStateChanged(new StateChangedEventArgs());
					}

					IncrementAnalyticsShowState();
				});
		}

		public override void RegisterSWKVideosViewDidClose()
		{
			_isSWKVideosViewClosed = true;
		}

		public override void RegisterHeaderLeftButtonClick()
		{
			Analytics.LogEvent("SWKMovie", "CancelOffer", Enum.GetName(typeof(OfferType), OfferType), false);
			IsOfferRejected = true;
			OnStateChanged(new StateChangedEventArgs());
		}

		public override void RegisterHeaderRightButtonClick()
		{
			string buySource = StateString();
			Analytics.LogEvent("SWKMovie", "BuyViaBuyButton", buySource, false);
			Instance.BuySWKVideos(buySource);
		}

		public override void RegisterLockedItemClick(SWKVideoItem item)
		{
			string buySource = StateString();
			Analytics.LogEvent("SWKMovie", "BuyViaLockedItem", buySource, false);
			Instance.BuySWKVideos(buySource);
		}

		/// <summary>
		/// The manager's coroutine calls this about every half second. The lock-expiry branch runs
		/// regardless of whether the view is open, while the demo-to-lock step requires the view to
		/// be open.
		/// </summary>
		public override void Update()
		{
			if (LockStart != null && RemainingLockPeriod(LockStart.Value) == TimeSpan.Zero)
			{
				// LockFinish is written once; later ticks see it set and do nothing.
				if (LockFinish == null)
				{
					LockFinish = DateTime.UtcNow;
					OnStateChanged(new StateChangedEventArgs() { ForceListUpdate = true });

					if (!_isSWKVideosViewClosed)
						IncrementAnalyticsShowState();
				}
			}
			else if (DemoStart != null && RemainingDemoPeriod(DemoStart.Value) == TimeSpan.Zero && LockStart == null && !_isSWKVideosViewClosed)
			{
				// The check yields true when the device has no network, and the lock is then
				// postponed. The demo stays expired with items unlocked until a later tick finds a
				// connection.
				var needInternetConnection = (Reachability.NetworkReachability == NetworkReachability.NotReachable);

				if (needInternetConnection)
					return;

				LockStart = DateTime.UtcNow;
				// ForceListUpdate is set because the number of unlocked items drops from
				// DemoUnlockedMovieCount to 0.
				OnStateChanged(new StateChangedEventArgs() { ForceListUpdate = true });
				IncrementAnalyticsShowState();
			}
		}

		private TimeSpan RemainingDemoPeriod(DateTime demoStart)
		{
			return RemainingPeriod(demoStart, DemoPeriodInHours);
		}

		private TimeSpan RemainingLockPeriod(DateTime lockStart)
		{
			return RemainingPeriod(lockStart, LockPeriodInHours);
		}

		/// <summary>
		/// Clamps the time left into the range from zero to the full period. Example: with a 12
		/// hour period started 5 hours ago, the result is 7 hours. Started 13 hours ago, -1 hour
		/// becomes zero. A start time in the future, such as after a clock change, is capped at 12
		/// hours.
		/// </summary>
		private static TimeSpan RemainingPeriod(DateTime start, int validPeriodInHours)
		{
			var validPeriod = TimeSpan.FromHours(validPeriodInHours);

			var remaining = validPeriod - (DateTime.UtcNow - start);

			if (remaining < TimeSpan.Zero)
				remaining = TimeSpan.Zero;
			else if (remaining > validPeriod)
				remaining = validPeriod;

			return remaining;
		}

		/// <summary>
		/// Counts a display of the current stage for analytics. Nothing is counted before the demo
		/// has started. StartOffer is logged while the demo count is still zero, which is the first
		/// counted display.
		/// </summary>
		private void IncrementAnalyticsShowState()
		{
			if (DemoStart == null)
				return;

			if (AnalyticsShowDemoCount == 0)
				Analytics.LogEvent("SWKMovie", "StartOffer - " + Enum.GetName(typeof(OfferType), OfferType), true);

			if (LockFinish != null)
			{
				++AnalyticsShowFinalOfferCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowFinalOfferCount.ToString(), true);
			}
			else if (LockStart != null)
			{
				++AnalyticsShowLockCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowLockCount.ToString(), true);
			}
			else
			{
				++AnalyticsShowDemoCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowDemoCount.ToString(), true);
			}

			OnAnalyticsDataChanged();
		}

		/// <summary>
		/// Builds labels such as "LimitedTimeDemoThenLockThenFinalOffer_Lock", which serve as
		/// analytics labels and as the purchase source.
		/// </summary>
		private string StateString()
		{
			var res = Enum.GetName(typeof(OfferType), OfferType);

			if (LockFinish != null)
				res += "_FinalOffer";
			else if (LockStart != null)
				res += "_Lock";
			else
				res += "_Demo";

			return res;
		}

		public override bool NeverVisited()
		{
			// Visited means at least one counted demo display, which happens after a successful
			// menu visit.
			return AnalyticsShowDemoCount == 0;
		}
	}

	/// <summary>
	/// Two-stage offer. A successful menu visit sets DemoStart. Update sets DemoFinish once the
	/// demo time runs out, whether or not the view is open, and then everything is locked and the
	/// offer with Cancel is shown. There is no lock stage, and the back button stays visible
	/// through the base default.
	/// </summary>
	private class LimitedTimeDemoThenOfferBehaviour : OfferBehaviour
	{
		/// <summary>
		/// Demo period in hours.
		/// </summary>
		public int DemoPeriodInHours = 24;
		/// <summary>
		/// Demo unlocked movie count.
		/// </summary>
		public int DemoUnlockedMovieCount = -1;

		/// <summary>
		/// DemoStart marks the start of the demo; DemoFinish marks that the demo has ended and the
		/// offer is showing. Both are saved as ticks.
		/// </summary>
		public DateTime? DemoStart;
		public DateTime? DemoFinish;

		public int AnalyticsShowDemoCount;
		public int AnalyticsShowOfferCount;

		private bool _isSWKVideosViewClosed = true;

		public LimitedTimeDemoThenOfferBehaviour()
		{

		}

		public override OfferType OfferType
		{
			get { return OfferType.LimitedTimeDemoThenOffer; }
		}

		public static LimitedTimeDemoThenOfferBehaviour Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
				return null;

			// Both settings are required for a config entry to be accepted.
			long? objOfferPeriodInHours = GetLong(dict, "DemoPeriodInHours");
			long? objDemoUnlockedMovieCount = GetLong(dict, "DemoUnlockedMovieCount");

			if (objOfferPeriodInHours == null || objDemoUnlockedMovieCount == null)
				return null;

			LimitedTimeDemoThenOfferBehaviour res = new LimitedTimeDemoThenOfferBehaviour()
			{
				DemoPeriodInHours = (int)objOfferPeriodInHours.Value,
				DemoUnlockedMovieCount = (int)objDemoUnlockedMovieCount.Value,
			};

			long? objDemoStart = GetLong(dict, "DemoStartTicks");

			if (objDemoStart != null)
				res.DemoStart = UtcDateTimeFromTicks(objDemoStart.Value);

			long? objDemoFinish = GetLong(dict, "DemoFinishTicks");

			if (objDemoFinish != null)
				res.DemoFinish = UtcDateTimeFromTicks(objDemoFinish.Value);

			long? objAnalyticsShowDemoCount = GetLong(dict, "AnalyticsShowDemoCount");

			if (objAnalyticsShowDemoCount != null)
				res.AnalyticsShowDemoCount = (int)objAnalyticsShowDemoCount.Value;

			long? objAnalyticsShowOfferCount = GetLong(dict, "AnalyticsShowOfferCount");

			if (objAnalyticsShowOfferCount != null)
				res.AnalyticsShowOfferCount = (int)objAnalyticsShowOfferCount.Value;

			return res;
		}

		public override Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> dict = base.ToDictionary();

			if (dict == null)
				return null;

			dict["DemoPeriodInHours"] = DemoPeriodInHours;
			dict["DemoUnlockedMovieCount"] = DemoUnlockedMovieCount;

			if (DemoStart != null)
				dict["DemoStartTicks"] = DemoStart.Value.Ticks;

			if (DemoFinish != null)
				dict["DemoFinishTicks"] = DemoFinish.Value.Ticks;

			dict["AnalyticsShowDemoCount"] = AnalyticsShowDemoCount;
			dict["AnalyticsShowOfferCount"] = AnalyticsShowOfferCount;

			return dict;
		}

		public override bool ShouldShowList()
		{
			// Unlike the three-stage offer, the list stays visible after the demo ends, with all
			// items locked.
			return DemoStart != null;
		}

		public override int ShouldUnlockFirstNVideoItems()
		{
			// After the demo ends everything is locked; during the demo a negative count means all
			// items are unlocked.
			if (DemoFinish != null)
				return 0;

			return DemoUnlockedMovieCount < 0 ? Int32.MaxValue : DemoUnlockedMovieCount;
		}

		public override void TuneHeader(SWKVideosHeader header)
		{
			if (DemoStart == null)
			{
				if (header.gameObject.activeSelf)
					header.gameObject.SetActive(false);
			}
			else
			{
				if (!header.gameObject.activeSelf)
					header.gameObject.SetActive(true);

				header.IsBottomPartEnabled = true;
				header.IsRightButtonClickable = true;
				header.RightButtonText = String.IsNullOrEmpty(Instance.SWKVideosPrice) ? Localization.Localize("Buy", "store") : Instance.SWKVideosPrice;

				// Offer stage: no timer, and a clickable Cancel that rejects the offer.
				if (DemoFinish != null)
				{
					header.TitleText = Localization.Localize("LimitedTimeDemoThenOffer_OfferTitle");
					header.AreCaptionsEnabled = false;
					header.IsTimerEnabled = false;
					header.IsLeftButtonClickable = true;
					header.LeftButtonText = Localization.Localize("Cancel");
				}
				else
				{
					// Demo stage: the timer counts down the time left in the demo, and the title
					// shows the configured hours.
					header.TitleText = Localization.Localize("LimitedTimeDemoThenOffer_DemoTitle").Replace("%%HOURS%%", DemoPeriodInHours.ToString());
					header.AreCaptionsEnabled = true;
					header.LeftCaptionText = Localization.Localize("AccessExpiresIn");
					header.RightCaptionText = Localization.Localize("UnlimitedAccess");
					header.IsTimerEnabled = true;
					header.Time = RemainingDemoPeriod(DemoStart.Value);
				}
			}
		}

		public override TimeSpan TimerValue()
		{
			if (DemoStart != null)
				return RemainingDemoPeriod(DemoStart.Value);
			else
				return TimeSpan.Zero;
		}

		/// <summary>
		/// The demo clock starts on the first visit after a successful server check, and each such
		/// visit is counted for analytics.
		/// </summary>
		public override void RegisterMenuItemClick()
		{
			_isSWKVideosViewClosed = false;

			SWKVideosProvider.Instance.CheckVideoServerInfo((checkRes) =>
				{
					if (!checkRes)
						return;

					if (DemoStart == null)
					{
						DemoStart = DateTime.UtcNow;
						OnStateChanged(new StateChangedEventArgs());
					}

					IncrementAnalyticsShowState();
				});
		}

		public override void RegisterSWKVideosViewDidClose()
		{
			_isSWKVideosViewClosed = true;
		}

		public override void RegisterHeaderLeftButtonClick()
		{
			Analytics.LogEvent("SWKMovie", "CancelOffer", Enum.GetName(typeof(OfferType), OfferType), false);
			IsOfferRejected = true;
			OnStateChanged(new StateChangedEventArgs());
		}

		public override void RegisterHeaderRightButtonClick()
		{
			string buySource = StateString();
			Analytics.LogEvent("SWKMovie", "BuyViaBuyButton", buySource, false);
			Instance.BuySWKVideos(buySource);
		}

		public override void Update()
		{
			// DemoFinish is set once when the clamped time left reaches zero. The analytics count
			// happens only if the view is open at that moment.
			if (DemoFinish == null && DemoStart != null && RemainingDemoPeriod(DemoStart.Value) == TimeSpan.Zero)
			{
				DemoFinish = DateTime.UtcNow;
				OnStateChanged(new StateChangedEventArgs() { ForceListUpdate = true });

				if (!_isSWKVideosViewClosed)
					IncrementAnalyticsShowState();
			}
		}

		private TimeSpan RemainingDemoPeriod(DateTime demoStart)
		{
			return RemainingPeriod(demoStart, DemoPeriodInHours);
		}

		/// <summary>
		/// Same clamping as in the three-stage offer. Example: 24 hours started 30 hours ago gives
		/// zero, and started 1 hour ago gives 23 hours.
		/// </summary>
		private static TimeSpan RemainingPeriod(DateTime start, int validPeriodInHours)
		{
			var validPeriod = TimeSpan.FromHours(validPeriodInHours);

			var remaining = validPeriod - (DateTime.UtcNow - start);

			if (remaining < TimeSpan.Zero)
				remaining = TimeSpan.Zero;
			else if (remaining > validPeriod)
				remaining = validPeriod;

			return remaining;
		}

		/// <summary>
		/// A visit before the demo has started is not counted. The stage counted follows
		/// DemoFinish.
		/// </summary>
		private void IncrementAnalyticsShowState()
		{
			if (DemoStart == null)
				return;

			if (AnalyticsShowDemoCount == 0)
				Analytics.LogEvent("SWKMovie", "StartOffer - " + Enum.GetName(typeof(OfferType), OfferType), true);

			if (DemoFinish != null)
			{
				++AnalyticsShowOfferCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowOfferCount.ToString(), true);
			}
			else
			{
				++AnalyticsShowDemoCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowDemoCount.ToString(), true);
			}

			OnAnalyticsDataChanged();
		}

		/// <summary>
		/// Gives "LimitedTimeDemoThenOffer_Demo" or "LimitedTimeDemoThenOffer_Offer", used for
		/// analytics and as the buy source.
		/// </summary>
		private string StateString()
		{
			var res = Enum.GetName(typeof(OfferType), OfferType);

			if (DemoFinish != null)
				res += "_Offer";
			else
				res += "_Demo";

			return res;
		}

		public override bool NeverVisited()
		{
			return AnalyticsShowDemoCount == 0;
		}
	}

	/// <summary>
	/// Offer that counts plays rather than time. Each play click increases ViewCount, and once
	/// DemoViewLimit plays are used up, everything locks and the offer with Cancel is shown. It has
	/// no timer and never needs Update.
	/// </summary>
	private class LimitedViewsDemoThenOfferBehaviour : OfferBehaviour
	{
		/// <summary>
		/// Demo view limit.
		/// </summary>
		public int DemoViewLimit = 10;
		/// <summary>
		/// Demo unlocked movie count.
		/// </summary>
		public int DemoUnlockedMovieCount = -1;

		/// <summary>
		/// The number of plays used so far, saved so the limit holds across sessions.
		/// </summary>
		public int ViewCount = 0;
		public int AnalyticsShowDemoCount;
		public int AnalyticsShowOfferCount;

		public LimitedViewsDemoThenOfferBehaviour()
		{

		}

		public override OfferType OfferType
		{
			get { return OfferType.LimitedViewsDemoThenOffer; }
		}

		public static LimitedViewsDemoThenOfferBehaviour Parse(Dictionary<string, object> dict)
		{
			if (dict == null)
				return null;

			// The view limit and the unlocked count are required; the other counters are optional
			// and default to 0.
			long? objDemoViewLimit = GetLong(dict, "DemoViewLimit");
			long? objDemoUnlockedMovieCount = GetLong(dict, "DemoUnlockedMovieCount");

			if (objDemoViewLimit == null || objDemoUnlockedMovieCount == null)
				return null;

			LimitedViewsDemoThenOfferBehaviour res = new LimitedViewsDemoThenOfferBehaviour()
			{
				DemoViewLimit = (int)objDemoViewLimit.Value,
				DemoUnlockedMovieCount = (int)objDemoUnlockedMovieCount.Value,
			};

			long? objViewCount = GetLong(dict, "ViewCount");

			if (objViewCount != null)
				res.ViewCount = (int)objViewCount.Value;

			long? objAnalyticsShowDemoCount = GetLong(dict, "AnalyticsShowDemoCount");

			if (objAnalyticsShowDemoCount != null)
				res.AnalyticsShowDemoCount = (int)objAnalyticsShowDemoCount.Value;

			long? objAnalyticsShowOfferCount = GetLong(dict, "AnalyticsShowOfferCount");

			if (objAnalyticsShowOfferCount != null)
				res.AnalyticsShowOfferCount = (int)objAnalyticsShowOfferCount.Value;

			return res;
		}

		public override Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> dict = base.ToDictionary();

			if (dict == null)
				return null;

			dict["DemoViewLimit"] = DemoViewLimit;
			dict["DemoUnlockedMovieCount"] = DemoUnlockedMovieCount;

			dict["ViewCount"] = ViewCount;
			dict["AnalyticsShowDemoCount"] = AnalyticsShowDemoCount;
			dict["AnalyticsShowOfferCount"] = AnalyticsShowOfferCount;

			return dict;
		}

		public override int ShouldUnlockFirstNVideoItems()
		{
			// Example: with a limit of 10 and 10 plays used, 0 items are unlocked; with 4 plays
			// used and DemoUnlockedMovieCount 3, the first three are unlocked.
			if (RemainingViews() == 0)
				return 0;

			return DemoUnlockedMovieCount < 0 ? Int32.MaxValue : DemoUnlockedMovieCount;
		}

		public override void TuneHeader(SWKVideosHeader header)
		{
			// The header is always shown, because a view-limited offer has no "not started" state.
			if (!header.gameObject.activeSelf)
				header.gameObject.SetActive(true);

			header.IsBottomPartEnabled = true;
			header.IsTimerEnabled = false;
			header.IsRightButtonClickable = true;
			header.RightButtonText = String.IsNullOrEmpty(Instance.SWKVideosPrice) ? Localization.Localize("Buy", "store") : Instance.SWKVideosPrice;

			if (RemainingViews() == 0)
			{
				header.TitleText = Localization.Localize("LimitedViewsDemoThenOffer_OfferTitle");
				header.AreCaptionsEnabled = false;
				header.IsLeftButtonClickable = true;
				header.LeftButtonText = Localization.Localize("Cancel");
			}
			else
			{
				header.TitleText = Localization.Localize("LimitedViewsDemoThenOffer_DemoTitle").Replace("%%VIEWS%%", DemoViewLimit.ToString());
				header.AreCaptionsEnabled = true;
				header.LeftCaptionText = Localization.Localize("RemaininigViews");
				header.RightCaptionText = Localization.Localize("UnlimitedAccess");
				header.IsLeftButtonClickable = false;
				// During the demo, the left button shows the remaining view count as its text and
				// cannot be clicked.
				header.LeftButtonText = RemainingViews().ToString();
			}
		}

		public override void RegisterMenuItemClick()
		{
			// Every successful visit is counted; no start time needs to be recorded.
			SWKVideosProvider.Instance.CheckVideoServerInfo((checkRes) =>
				{
					if (!checkRes)
						return;
					
					IncrementAnalyticsShowState();
				});
		}

		public override void RegisterHeaderLeftButtonClick()
		{
			Analytics.LogEvent("SWKMovie", "CancelOffer", Enum.GetName(typeof(OfferType), OfferType), false);
			IsOfferRejected = true;
			OnStateChanged(new StateChangedEventArgs());
		}

		public override void RegisterHeaderRightButtonClick()
		{
			string buySource = StateString();
			Analytics.LogEvent("SWKMovie", "BuyViaBuyButton", buySource, false);
			Instance.BuySWKVideos(buySource);
		}

		public override void RegisterItemPlayClick(SWKVideoItem item)
		{
			// The base call logs the play and raises AnalyticsDataChanged before ViewCount
			// changes.
			base.RegisterItemPlayClick(item);

			// The count is captured before the increment so the crossing to zero can be detected.
			// Example: with limit 10 and ViewCount 9, remaining is 1 and becomes 0 after the play,
			// so ForceListUpdate is true and the offer display is counted once. Further plays
			// start at 0, so neither happens again.
			var remaining = RemainingViews();

			++ViewCount;
			OnStateChanged(new StateChangedEventArgs() { ForceListUpdate = (RemainingViews() == 0 && remaining > 0) });

			if (RemainingViews() == 0 && remaining > 0)
				IncrementAnalyticsShowState();
		}

		private int RemainingViews()
		{
			// Clamped at zero, so plays beyond the limit cannot make the value negative.
			return Mathf.Max(0, DemoViewLimit - ViewCount);
		}

		private void IncrementAnalyticsShowState()
		{
			// StartOffer is logged while no demo display has been counted yet.
			if (AnalyticsShowDemoCount == 0)
				Analytics.LogEvent("SWKMovie", "StartOffer - " + Enum.GetName(typeof(OfferType), OfferType), true);

			// Which counter grows depends on whether views remain, matching StateString's "_Offer"
			// or "_Demo" suffix.
			if (RemainingViews() == 0)
			{
				++AnalyticsShowOfferCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowOfferCount.ToString(), true);
			}
			else
			{
				++AnalyticsShowDemoCount;
				Analytics.LogEvent("SWKMovie", "ShowState - " + StateString(), AnalyticsShowDemoCount.ToString(), true);
			}

			OnAnalyticsDataChanged();
		}

		private string StateString()
		{
			var res = Enum.GetName(typeof(OfferType), OfferType);

			if (RemainingViews() == 0)
				res += "_Offer";
			else
				res += "_Demo";

			return res;
		}

		public override bool NeverVisited()
		{
			return AnalyticsShowDemoCount == 0;
		}
	}

	private SWKVideosManager(string configUrl, string storeId)
	{
		_configUrl = configUrl;
		_storeId = storeId;
	}

	/// <summary>
	/// Order matters. LoadState restores any saved behaviour first, and the immediate state check
	/// then clears it if the item is already installed. Store events are hooked only while
	/// unbought. A new behaviour is chosen only when none was restored. Without a store entry for
	/// _storeId, the manager stays idle.
	/// </summary>
	private void Init()
	{
		StoreEntry entry = StoreProvider.Instance.GetStoreEntryByInAppID(_storeId);
		if (entry == null)
			return;

		LoadState();
		StoreEntry_StateChanged(entry);

		if (!_areVideosBought)
		{
			entry.StateChanged += StoreEntry_StateChanged;

			// The price handler is called once directly so SWKVideosPrice has its current value
			// before the first change event.
			StoreEntry_SellPriceChanged(entry);
			entry.SellPriceChanged += StoreEntry_SellPriceChanged;

			if (CurrentOfferBehaviour == null)
			{
				SWKVideosProvider.Instance.CheckVideoServerInfo((checkRes) =>
					{
						// A failed server check stops the selection only while the network is
						// reachable. With no network, the config download and selection are still
						// attempted.
						if (!checkRes)
						{
							if (Reachability.NetworkReachability != NetworkReachability.NotReachable)
								return;
						}

						ChooseOfferBehaviour((ob) =>
							{
								// The purchase is checked again because it may have completed
								// during the asynchronous download. The assignment is ignored if a
								// behaviour was set meanwhile, since the setter never replaces one
								// behaviour with another.
								if (!_areVideosBought)
								{
									CurrentOfferBehaviour = ob;
									SaveState();
								}
							});
					});
			}
		}
	}

	/// <summary>
	/// Chooses the offer behaviour.
	/// </summary>
	/// <param name="completion">Completion.</param>
	private void ChooseOfferBehaviour(System.Action<OfferBehaviour> completion)
	{
		// The completion receives null when the download fails, the config cannot be parsed, no
		// valid behaviours are listed or CheckDevice rejects the device.
		DownloadConfig((downloadRes) =>
			{
				if (!downloadRes)
				{
					if (completion != null)
						completion(null);

					return;
				}

				string configPath = CombineConfigPath();

				// Reading and parsing the file runs on a thread-pool thread. Selection and
				// completion are handed to Dispatcher so that manager state and Unity APIs are not
				// touched from the worker.
				ThreadPool.QueueUserWorkItem((obj) =>
					{
						Config config = LoadAndParseConfig(configPath);

						Dispatcher.Add(() =>
							{
								OfferBehaviour res = null;

								var behaviours = config == null ? null : config.OfferBehaviours;
								if (behaviours != null && behaviours.Count > 0 && CheckDevice(config))
								{
									// Picks an entry from the current millisecond. Example: at
									// millisecond 437 with three behaviours, 437 % 3 = 2 picks the
									// third entry.
									var index = DateTime.UtcNow.Millisecond % behaviours.Count;
									res = behaviours[index];
								}

								if (completion != null)
									completion(res);

							});
					});
			});
	}

	private string CombineConfigPath()
	{
		// The downloaded config is saved under the cache folder, in SWKVideos/ManagerConfig.json;
		// LoadAndParseConfig reads from the same path.
		return Path.Combine(Path.Combine(Application.temporaryCachePath, "SWKVideos"), "ManagerConfig.json");
	}

	private string CombineConfigUrl()
	{
		return _configUrl;
	}

	private void DownloadConfig(System.Action<bool> completion)
	{
		var fileSavePath = CombineConfigPath();
		var fileDownloadPath = CombineConfigUrl();

		// NotModified counts as success because the file saved earlier at fileSavePath is then
		// still the current config to parse.
		DownloadFile.LoadWithEtag(new Uri(fileDownloadPath), fileSavePath, delegate(DownloadFile.DownloadStatus status)
			{
				if (completion != null)
					completion(status == DownloadFile.DownloadStatus.Complete || status == DownloadFile.DownloadStatus.NotModified);
			}, false);
	}

	/// <summary>
	/// Loads and parses configure.
	/// </summary>
	/// <returns>Configuration.</returns>
	/// <param name="path">Path.</param>
	private Config LoadAndParseConfig(string path)
	{
		if (String.IsNullOrEmpty(path))
			return null;

		// Runs on a worker thread; a missing or unreadable file ends in a null config.
		string contents = Utils.ReadAllTextSafe(path);

		if (contents == null)
		{
			Debug.LogError("SWKVideosManager.LoadAndParseConfig: File with items is not found. ");
			return null;
		}

		object parsedData = Json.Deserialize(contents);
		if (parsedData == null)
		{
			Debug.LogError("SWKVideosManager.LoadAndParseConfig: JSON parsing error. ");
			return null;
		}

		Dictionary<string, object> dict = parsedData as Dictionary<string, object>;

		if (dict == null)
			return null;

		Config res = new Config();

		object objOfferBehaviours = null;
		dict.TryGetValue("OfferBehaviours", out objOfferBehaviours);

		IList offerBehaviours = objOfferBehaviours as IList;
		if (offerBehaviours != null)
		{
			var behaviours = new List<OfferBehaviour>();

			for (int i = 0; i < offerBehaviours.Count; ++i)
			{
				Dictionary<string, object> behaviourDict = offerBehaviours[i] as Dictionary<string, object>;

				// Entries that are not dictionaries or fail to parse are skipped, so one bad entry
				// does not discard the rest.
				var behaviour = OfferBehaviour.Parse(behaviourDict);

				if (behaviour == null)
					continue;

				behaviours.Add(behaviour);
			}

			res.OfferBehaviours = behaviours;
		}

		object objDisableVideosOnOldDevices = null;
		dict.TryGetValue("DisableVideosOnOldDevices", out objDisableVideosOnOldDevices);

		bool? disableVideosOnOldDevices = objDisableVideosOnOldDevices as bool?;
		// Defaults to false unless the JSON holds a boolean true.
		res.DisableVideosOnOldDevices = disableVideosOnOldDevices != null && disableVideosOnOldDevices.Value;

		return res;
	}

	/// <summary>
	/// Parses the enum.
	/// </summary>
	/// <returns>The enum.</returns>
	/// <param name="str">String.</param>
	/// <typeparam name="T">Enum type.</typeparam>
	private static T? ParseEnum<T>(string str) where T : struct
	{
		T? res = null;

		try
		{
			// Enum.Parse throws for a null, empty or unknown name, and the catch turns that into a
			// logged null result.
			res = (T)Enum.Parse(typeof(T), str);
		}
		catch (Exception ex)
		{
			Debug.LogError("SWKVideosManager.ParseEnum: error: " + ex.Message + " " + ex.StackTrace);
		}

		return res;
	}

	private static DateTime? UtcDateTimeFromTicks(long ticks)
	{
		DateTime? res = null;

		try
		{
			// The DateTime constructor throws when the ticks are out of range, which gives null
			// with a log entry instead of an exception.
			res = new DateTime(ticks, DateTimeKind.Utc);
		}
		catch (Exception ex)
		{
			Debug.LogError("SWKVideosManager.UtcDateTimeFromTicks: error: " + ticks + " " + ex.Message + " " + ex.StackTrace);
		}

		return res;
	}

	/// <summary>
	/// Gets the long.
	/// </summary>
	/// <returns>The value.</returns>
	/// <param name="dict">Dictionary.</param>
	/// <param name="key">Key.</param>
	private static long? GetLong(Dictionary<string, object> dict, string key)
	{
		// Only a boxed long is returned. A missing key, or a value of any other type, gives null,
		// which makes required settings fail the subclass Parse checks.
		if (String.IsNullOrEmpty(key))
			return null;

		object objRes = null;
		dict.TryGetValue(key, out objRes);

		return objRes as long?;
	}

	/// <summary>
	/// Determines whether device is ok.
	/// </summary>
	/// <returns><c>true</c> if device is ok; otherwise, <c>false</c>.</returns>
	/// <param name="config">Configuration.</param>
	private static bool CheckDevice(Config config)
	{
		// The device is rejected only when the flag is set and an SDK level is reported below 21.
		// Example: level 19 with the flag set gives false; an unreported level (null) passes.
		if (config != null && config.DisableVideosOnOldDevices)
		{
			var androidLevel = Device.GetAndroidSDKInt();
			if (androidLevel != null && androidLevel.Value < 21)
				return false;
		}

		return true;
	}

	private void StoreEntry_StateChanged(StoreEntry entry)
	{
		// Once installed, the behaviour is dropped and the saved key is deleted. The buy source,
		// if any, is logged once as the completion label and then cleared.
		if (entry.State == StoreItemState.Installed)
		{
			_areVideosBought = true;
			CurrentOfferBehaviour = null;
			SaveState();

			if (_lastBuySource != null)
			{
				Analytics.LogEvent("SWKMovie", "SWKVideosBuyComplete", _lastBuySource, true);
				_lastBuySource = null;
			}
		}
	}

	private void StoreEntry_SellPriceChanged(StoreEntry entry)
	{
		// Every price change notifies listeners, because the header's right button text depends on
		// the price.
		SWKVideosPrice = (entry.SellPriceAvailable) ? entry.SellPrice : null;
		OnStateChanged(new StateChangedEventArgs());
	}

	/// <summary>
	/// Assignment goes through this setter so that event subscriptions and the update coroutine
	/// follow the current behaviour.
	/// </summary>
	private OfferBehaviour CurrentOfferBehaviour
	{
		get
		{
			return _offerBehaviour;
		}
		set
		{
			// Only a change from null or to null takes effect. Example: when a behaviour was
			// restored from saved state, a second non-null assignment is ignored, so an active
			// offer cannot be swapped for another.
			if (_offerBehaviour == value || (_offerBehaviour != null && value != null))
				return;

			if (_offerBehaviour != null)
			{
				_offerBehaviour.AnalyticsDataChanged -= OfferBehaviour_AnalyticsDataChanged;
				_offerBehaviour.StateChanged -= OfferBehaviour_StateChanged;
			}

			_offerBehaviour = value;

			if (_offerBehaviour != null)
			{
				_offerBehaviour.StateChanged += OfferBehaviour_StateChanged;
				_offerBehaviour.AnalyticsDataChanged += OfferBehaviour_AnalyticsDataChanged;
				// Polling starts only when a behaviour is attached and stops when it is cleared.
				// The coroutine also skips its Update call whenever the behaviour is null.
				StartOfferBehaviourUpdate();
			}
			else
				StopOfferBehaviourUpdate();

			// Listeners hear of every effective change, including a purchase that clears the
			// behaviour.
			OnStateChanged(new StateChangedEventArgs());
		}
	}

	protected void OnStateChanged(StateChangedEventArgs args)
	{
		if (StateChanged != null)
			StateChanged(this, args);
	}

	private void StartOfferBehaviourUpdate()
	{
		// The flag prevents a second loop from starting while one is still running.
		if (_isOfferBehaviourUpdating)
			return;

		_isOfferBehaviourUpdating = true;
		Dispatcher.Add(UpdateOfferBehaviourCoroutine());
	}

	private void StopOfferBehaviourUpdate()
	{
		// Clearing the flag ends the coroutine's loop on its next frame.
		_isOfferBehaviourUpdating = false;
	}

	/// <summary>
	/// Runs once per frame and calls Update when the accumulator is zero: on the first frame, and
	/// on the frame after at least 0.5 s has piled up. Example: at 0.2 s per frame the sum goes 0,
	/// 0.2, 0.4, 0.6 and then resets, so Update runs on every fourth frame, about every 0.8 s.
	/// </summary>
	private IEnumerator UpdateOfferBehaviourCoroutine()
	{
		const float updatePeriod = 0.5f;
		float _sinceLastBehaviourUpdate = 0;

		while (_isOfferBehaviourUpdating)
		{
			if (_sinceLastBehaviourUpdate == 0 && CurrentOfferBehaviour != null)
				CurrentOfferBehaviour.Update();

			_sinceLastBehaviourUpdate += Time.deltaTime;

			if (_sinceLastBehaviourUpdate >= updatePeriod)
				_sinceLastBehaviourUpdate = 0;

			yield return null;
		}
	}

	private void OfferBehaviour_StateChanged(OfferBehaviour behaviour, StateChangedEventArgs args)
	{
		// State is saved before listeners are told, so any transition they react to is already
		// persisted.
		SaveState();
		OnStateChanged(args);
	}

	private void OfferBehaviour_AnalyticsDataChanged(OfferBehaviour behaviour)
	{
		SaveState();
	}

	/// <summary>
	/// Saves the Manager state.
	/// </summary>
	private void SaveState()
	{
		// The whole behaviour dictionary is written as JSON on every save; with no behaviour, the
		// key is removed so LoadState restores nothing.
		if (CurrentOfferBehaviour != null)
		{
			var behaviourDict = CurrentOfferBehaviour.ToDictionary();

			string serializedBehaviour = Json.Serialize(behaviourDict);
			PlayerPrefs.SetString(PlayerPrefsOfferBehaviourKey, serializedBehaviour);
		}
		else
			PlayerPrefs.DeleteKey(PlayerPrefsOfferBehaviourKey);

		// PlayerPrefs.Save writes to storage at once, so progress survives the app being killed.
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Loads the Manager state.
	/// </summary>
	private void LoadState()
	{
		string serializedBehaviour = PlayerPrefs.GetString(PlayerPrefsOfferBehaviourKey);

		// Text that does not deserialize to a dictionary gives null, and Parse then returns null,
		// which leaves no behaviour.
		Dictionary<string, object> behaviourDict = Json.Deserialize(serializedBehaviour) as Dictionary<string, object>;

		// Going through the setter attaches the restored behaviour's events and starts polling,
		// just as with a newly chosen one.
		CurrentOfferBehaviour = OfferBehaviour.Parse(behaviourDict);
	}

	/// <summary>
	/// A link to config.
	/// </summary>
	private string _configUrl;

	/// <summary>
	/// Store identifier.
	/// </summary>
	private string _storeId;

	/// <summary>
	/// The singleton, set once by InitializeInstance.
	/// </summary>
	private static SWKVideosManager _instance;

	/// <summary>
	/// The buy source of the pending purchase, kept until the install state change logs it and
	/// clears it.
	/// </summary>
	private string _lastBuySource;

	/// <summary>
	/// The last behaviour.
	/// </summary>
	private OfferBehaviour _offerBehaviour;

	/// <summary>
	/// Indicates whether the videos are bought.
	/// </summary>
	private bool _areVideosBought;

	/// <summary>
	/// Last result of video server check.
	/// </summary>
	private bool? _lastCheckVideoServerInfoResult;

	/// <summary>
	/// Set by StartOfferBehaviourUpdate and cleared by StopOfferBehaviourUpdate; the polling
	/// coroutine loops while it is true.
	/// </summary>
	private bool _isOfferBehaviourUpdating;
	#endregion
}
