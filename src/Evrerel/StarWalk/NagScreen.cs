using Localization = Evrerel.Localization.Localization;
using Evrerel.Interface;
using System;
using UnityEngine;

using System.Collections.Generic;

namespace Evrerel.StarWalk
{
	public class NagScreen : Evrerel.Interface.Panel
	{
		// Unity interface
		public NagList list;
		public ClippingPanel listClippingPanel;
		public Control buttons;
		public NavigationBar navigationBar;
		
		PanelManager _panelManager;
		
		Unlock unlock1;
		Unlock unlock2;
		
		NagProvider provider;
		
		
		public NagScreen()
		{
		}
		
		public override void Awake ()
		{
			base.Awake ();
			NavigationBar navigationBar = this.GetChild<NavigationBar>("NavigationBar");
			
			navigationBar.ForceInit ();
			
			Button _backButton = navigationBar.GetChild<Button>("BackButton");
			_backButton.OnButtonClick = delegate {
				CloseNagScreen();
			};
			
			SpriteText _titleText = navigationBar.GetChild<SpriteText>("Title");
			_titleText.Text = Localization.Localize("UNLOCK_FULL_VERSION");
			
			Button _restoreButton = navigationBar.GetChild<Button>("RestoreButton");
			_restoreButton.OnButtonClick = delegate {
				RestorePurchases();
			};
			SpriteText restoreTextNormal = _restoreButton.GetChild<SpriteText>("RestoreTextNormal");
			SpriteText restoreTextPressed = _restoreButton.GetChild<SpriteText>("RestoreTextPressed");
			_restoreButton.SetButtonStates(restoreTextNormal.transform, restoreTextPressed.transform);
			restoreTextNormal.SetExpectedWidthAndHeight(64, 64);
			restoreTextNormal.Text = Localization.Localize("Restore", "store");
			restoreTextPressed.SetExpectedWidthAndHeight(64, 64);
			restoreTextPressed.Text = Localization.Localize("Restore", "store");
		}

		void Start
		()
		{
			_panelManager = GameObject.Find ("PanelManager").GetComponent<PanelManager> ();
			
			Layout(parent);
			
			provider = SkyCore.interfaceScript.nagProvider;
			
			unlock1 = new Unlock(this.GetChild<TextButton>("Buttons/part2/Button1"),
			                     StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.Unlock"),
			                     OnPurchaseComplete
			                     );
			
			unlock2 = new Unlock(this.GetChild<TextButton>("Buttons/part3/Button2"),
			                     StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.UnlockAndSkypack"),
			                     OnPurchaseComplete
			                     );
		}
		
		bool needCloseAfterAlert = false;
		void Update ()
		{
			if(needCloseAfterAlert && !_panelManager.IsOpen(PanelType.AlertOk))
			{
				CloseNagScreen();
			}
		}

		public override void OnLayout ()
		{
			float listHeight = Mathf.Min(Screen.width, Screen.height)/Utils.PixelScale(1) - navigationBar.DesignSize.y - buttons.DesignSize.y;
			
			float buttonsOffset = Mathf.Max(navigationBar.DesignSize.y, (this.size.y - (listHeight + buttons.DesignSize.y))/2);
			list.DesignSize = new Vector2(0, listHeight);
			listClippingPanel.DesignSize = list.DesignSize;
			
			list.BorderMax = new Vector2 (0, buttonsOffset);
			listClippingPanel.BorderMax = list.BorderMax;
			
			buttons.BorderMax = new Vector2(buttons.BorderMax.x, listHeight + list.BorderMax.y);
			
			base.OnLayout ();
		}
		
		void CloseNagScreen()
		{
			needCloseAfterAlert = false;
			Audio.PlayClick();
			_panelManager.Close(PanelType.NagScreen);
			States.infoFade = 1; // bad practice, need delegate
		}
		
		void OnPurchaseComplete()
		{
			_panelManager.ShowAlertOk(Localization.Localize ("NAG_SCREEN_CONGRATS_TITLE"),
			                          Localization.Localize ("NAG_SCREEN_CONGRATS_TEXT"),
			                          delegate
			                          {
				needCloseAfterAlert = true;
			}
			                          );
			FlurryAgent.Instance.logEvent("Unlocked from nagscreen");
		}
		
		void RestorePurchases()
		{
			Audio.PlayClick();
			#if !UNITY_EDITOR
			Billing.Instance.restoreItems();
			#endif
		}
		
		public override void DidOpen ()
		{
			base.DidOpen ();
			HardwareInputManager.BackPressed += CloseNagScreen;
		}
		
		public override void DidClose ()
		{
			HardwareInputManager.BackPressed -= CloseNagScreen;
			base.DidClose ();
		}
		
		public override void OnDestroy ()
		{
			base.OnDestroy ();
			unlock1.Unbind ();
			unlock2.Unbind ();
		}
		
		class Unlock
		{
			public StoreEntry Entry { get; private set; }
			public Evrerel.Interface.TextButton Button { get; private set; }
			Action OnPurchaseComplete;
			
			public Unlock (Evrerel.Interface.TextButton button, StoreEntry se, Action OnPurchaseComplete)
			{
				Button = button;
				this.OnPurchaseComplete += OnPurchaseComplete;
				Bind(se);
				
				button.OnButtonClick = delegate
				{
					se.PerformBasicAction();
					FlurryAgent.Instance.logEvent("Nag Unlock Click", new Dictionary<string, string>{{"ItemId", se.inappID}});
				};
			}
			
			public void Bind (StoreEntry entry)
			{
				Entry = entry;
				entry.LoadState ();
				SellPriceChanged (entry);
				entry.StateChanged += StateChanged;
				entry.SellPriceChanged += SellPriceChanged;
			}
			
			public void Unbind ()
			{
				if (Entry != null)
				{
					Entry.StateChanged -= StateChanged;
					Entry.SellPriceChanged -= SellPriceChanged;
				}
				Entry = null;
			}
			
			void StateChanged (StoreEntry entry)
			{
				if (entry.State != EntryState.LOCKED)
				{
					Dispatcher.Add(OnPurchaseComplete);
					FlurryAgent.Instance.logEvent("Nag Unlock Complete", new Dictionary<string, string>{{"ItemId", entry.inappID}});
				}
			}
			
			void SellPriceChanged (StoreEntry entry)
			{
				if (entry.SellPriceAvailable)
				{
					Button.Text = entry.SellPrice;
				}
				else
				{
					Button.Text = Localization.Localize ("Buy");
				}
			}
		}
	}
}
