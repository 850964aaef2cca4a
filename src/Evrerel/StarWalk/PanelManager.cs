/*
 * Loads UI panel prefabs on demand and opens and closes them through one shared slide animation,
 * keeping opened panels on a stack. Panels are cached in an array indexed by PanelType, so Awake
 * must size that array, and Start must create the stack, before any panel opens. Open waits for a
 * running animation to finish, while ShowAlert and Close refuse instead. Each transition raises
 * will/did events and reports progress through the Bottom property. After a panel closes, a server
 * notification center is asked whether to show an alert for that panel's tag.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrerel.Interface;
using Evrerel.Service;

namespace Evrerel.StarWalk
{
	public class PanelManager : MonoBehaviour, IPanelManager
	{
		/// <summary>
		/// One slot per PanelType value, left null until the panel is first loaded.
		/// </summary>
		private Panel[] panels;
		/// <summary>
		/// Panels in opening order; the close finish handler pops the top and makes the one beneath
		/// current.
		/// </summary>
		private Stack<Panel> panelStack;
		private Panel currentPanel;
		private System.Array panelValues;
		
		public bool forceRedraw;

		/// <summary>
		/// Prefab paths under Prefabs/Interface, indexed by the PanelType integer value, so their
		/// order must follow the enum.
		/// </summary>
		private string[] panelPath = {
			"Search/SearchView",
			"Settings/SettingsView",
			"Skylive/Skylive",
			"Help/Help",
			"Share/Share",
			"Info/InfoView",
			"Menu/MenuView",
			"Store/StoreView",
			"AlertOk",
			"AlertOkCancel",
			"Tutorial/TutorialView",
			"Nag/NagScreen",
		};

		/// <summary>
		/// Drives every open and close; opening runs it from 1 to 0 and closing from 0 to 1, and
		/// Update copies its value into Bottom.
		/// </summary>
		private AnimatedFloat shiftAnimation = new AnimatedFloat();
		
		/// <summary>
		/// Last seen screen size, which lets Update detect a resize.
		/// </summary>
		private float screenWidth;
		private float screenHeight;
		private Evrerel.StarWalk.InterfaceScript interfaceScript;

		private ServerNotificationCenter notificationCenter;

		/// <summary>
		/// Notification tags indexed by PanelType value; a type whose index is past the end gets no
		/// post-close check.
		/// </summary>
		private string[] notificationTags = {
			"search",
			"settings",
			"skylive",
			"help",
			"share",
			"info",
			"menu",
			"nag"
		};

		void Awake()
		{
			this.interfaceScript = SkyCore.interfaceScript;
			this.LoadPanels();
		}

		void Start()
		{
			this.notificationCenter = new ServerNotificationCenter(this.ApplicationIdentifier, "http://couchdb.example/evrerel-notifications");
			// Created here rather than in Awake, so no panel can be opened before Start has run.
			this.panelStack = new Stack<Panel>();
			
			// Offers a launch alert through ShowAlert, which declines if an alert is open or an
			// animation is running.
			this.notificationCenter.TryShowAlert("launch", (title, text, okTitle, cancelTitle, onAlert) => this.ShowAlert(title, text, okTitle, cancelTitle, onAlert));
		}

		#region IPanelManager implementation
		public event System.Action<object, Panel> PanelLoaded;
		public event System.Action<object, Panel> PanelWillOpen;
		public event System.Action<object, Panel> PanelDidOpened;
		public event System.Action<object, Panel> PanelWillClose;
		public event System.Action<object, Panel> PanelDidClosed;
		public event System.Action<object, float, Panel> OpenCloseProgressChanged;
		#endregion

		private string ApplicationIdentifier {
			get { return "starwalk2-google"; }
		}

		void Update()
		{
			// While animating, the animation value drives Bottom. On a resize with no animation
			// running, the current panel resizes and the last Bottom is re-sent so listeners lay
			// out again. Otherwise the current panel just receives Bottom as its appearance
			// progress.
			if (this.shiftAnimation.Processing)
			{
				this.Bottom = this.shiftAnimation.Update(Time.deltaTime);
			}

			if (this.screenWidth != Screen.width || this.screenHeight != Screen.height)
			{
				this.screenWidth = Screen.width;
				this.screenHeight = Screen.height;

				if (!this.shiftAnimation.Processing)
				{
					if (this.currentPanel != null)
						this.currentPanel.InitSize();

					this.Bottom = this._Bottom;
				}
			}
			else
			{
				if (this.currentPanel != null)
					this.currentPanel.UpdateAppearanceProgress(this.Bottom);	
			}
		}

		/// <summary>
		/// Returns the cached panel if there is one. Otherwise it instantiates the prefab, names it
		/// after the last path segment, parents it under the interface object, applies style colors
		/// and font sizes, and raises PanelLoaded. The result is not cached here; callers store it.
		/// </summary>
		private Panel LoadPanel(PanelType panelType)
		{
			int panelIndex = (int)panelType;

			if (this.panels[panelIndex] != null)
				return this.panels[panelIndex];

			Object resource = Resources.Load("Prefabs/Interface/"+panelPath[panelIndex]);
			GameObject gameObject = (GameObject)Object.Instantiate(resource);
			Panel panel = gameObject.GetComponent<Panel>();
			panel.name = System.IO.Path.GetFileName(panelPath[panelIndex]);
			panel.gameObject.transform.parent = this.interfaceScript.gameObject.transform;
			Utils.ChangeStyleRecursively(panel.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			panel.Owner = this;

			this.OnPanelLoaded(panel);

			return panel;
		}

		private void LoadPanels()
		{
			this.panelValues = System.Enum.GetValues(typeof(PanelType));
			this.panels = new Panel[this.panelValues.Length];
		}

		public void Open(PanelType panelType)
		{
			int panelIndex = (int)panelType;
			// On first use the panel is loaded and kept hidden until OpenPanel activates it.
			if (this.panels[panelIndex] == null)
			{
				this.panels[panelIndex] = this.LoadPanel(panelType);
				this.panels[panelIndex].SetActive(false);
			}

			// Already open panels are ignored, and alert types must go through ShowAlert so their
			// text and callback get set.
			if (this.IsOpen(panelType) || this.IsAlert(panelType))
				return;

			// During a running transition the open is deferred: a handler added to the current
			// animation swaps in a fresh AnimatedFloat and then opens the panel.
			if (this.shiftAnimation.Processing)
			{
				var newShiftAnimation = new AnimatedFloat();

				AnimatedEntity<float>.OnFinishDelegate onFinish = null;
				onFinish = () => {
					// Unsubscribes itself first so the deferred open runs only once.
					this.shiftAnimation.OnFinish -= onFinish;
					
					this.shiftAnimation = newShiftAnimation;
					this.OpenImpl(panelType);
				};

				this.shiftAnimation.OnFinish += onFinish;
			}
			else
			{
				this.OpenImpl(panelType);
			}
		}

		private void OpenImpl(PanelType panelType)
		{
			int panelIndex = (int)panelType;
			this.OpenPanel(this.panels[panelIndex]);
		}

		public bool ShowAlertOkCancel(string title, string text, System.Action<Button> onAlert = null)
		{
			return this.ShowAlert(title, text, Localization.Localize("OK"), Localization.Localize("Cancel"), onAlert);
		}
		
		public bool ShowAlertOk(string title, string text, System.Action<Button> onAlert = null)
		{
			return this.ShowAlert(title, text, Localization.Localize("OK"), null, onAlert);
		}

		public bool ShowAlert(string title, string text, string okTitle, string cancelTitle, System.Action<Button> onAlert)
		{
			// Only one alert at a time and none during a transition; false tells the caller
			// nothing was shown.
			if (this.IsAlertOpened || this.shiftAnimation.Processing)
				return false;
			
			// A null cancel title selects the single-button alert prefab.
			bool okOnly = cancelTitle == null;
			
			PanelType panelType = okOnly ? PanelType.AlertOk : PanelType.AlertOkCancel;
			int panelIndex = (int)panelType;
			
			if (this.panels[panelIndex] == null)
				this.panels[panelIndex] = this.LoadPanel(panelType);

			Alert alert = this.panels[panelIndex] as Alert;
			alert.Title       = title;
			alert.Text        = text;
			alert.OkTitle     = okTitle;
			alert.CancelTitle = cancelTitle;
			// Any button closes the alert first and then forwards the pressed button to the
			// caller's callback, if there is one.
			alert.OnAlert     = (Button who) => {
				this.ClosePanel(this.panels[panelIndex], panelType);
				
				if (onAlert != null)
					onAlert(who);
			};
			
			this.OpenPanel(this.panels[panelIndex]);
			return true;
		}

		/// <summary>
		/// Makes the panel current, pushes it, activates it and raises WillOpen, then animates from
		/// 1 to 0 over animationTime. DidOpen fires from the finish handler, which replaces any
		/// handler assigned earlier.
		/// </summary>
		private void OpenPanel(Panel panel)
		{
			this.currentPanel = panel;
			this.panelStack.Push(this.currentPanel);
			
			this.currentPanel.gameObject.SetActive(true);
			this.currentPanel.WillOpen();
			this.OnPanelWillOpen(this.currentPanel);
			
			this.shiftAnimation.OnFinish = () => {
				this.currentPanel.DidOpen();
				this.OnPanelDidOpened(this.currentPanel);
			};
			
			this.shiftAnimation.StartAnimation(1, 0, Curve.Linear, this.animationTime);
		}

		private float _Bottom;
		private float Bottom
		{
			get
			{
				return this._Bottom;
			}
			
			set
			{
				// With no current panel the value is dropped, so _Bottom keeps its old value and
				// no progress event fires.
				if (this.currentPanel == null)
					return;
				
				this._Bottom = value;
				
				this.OnOpenCloseProgressChanged(this._Bottom, this.currentPanel);
			}
		}

		/// <summary>
		/// Finds the panel's type by reference in the cache; a panel that is not cached is ignored.
		/// </summary>
		public void ClosePanel(Panel panel)
		{
			for (int panelIndex = 0; panelIndex < this.panels.Length; panelIndex++)
			{
				if (this.panels[panelIndex] == panel)
				{
					this.ClosePanel(panel, (PanelType)panelIndex);
					return;
				}
			}
		}
		
		public bool Close(PanelType panel)
		{
			// Refuses when the panel is not open or a transition is running, and reports this with
			// false.
			if (!this.IsOpen(panel) || this.shiftAnimation.Processing)
				return false;
			
			this.ClosePanel(this.panels[(int)panel], panel);
			
			return true;
		}
		
		/// <summary>
		/// Sets Bottom to 1 and animates from 0 to 1. When the animation finishes, the panel is
		/// hidden and popped, the panel beneath (if any) becomes current with Bottom at 1, and the
		/// notification center is asked about this panel's tag.
		/// </summary>
		private void ClosePanel(Panel panel, PanelType panelType)
		{
			panel.WillClose();
			this.OnPanelWillClose(panel);
			this.Bottom = 1;

			this.shiftAnimation.OnFinish = () => {
				panel.DidClose();
				panel.gameObject.SetActive(false);
				this.OnPanelDidClosed(panel);
				
				this.currentPanel = null;
				// Pops the top entry, which is taken to be the panel being closed.
				this.panelStack.Pop();
				
				// another panel is still alive
				if (this.panelStack.Count != 0)
				{
					this.currentPanel = this.panelStack.Peek();
					this.shiftAnimation.target = 1;
					this.Bottom = 1;
				}

				int panelIndex = (int)panelType;
				// Types whose index lies beyond notificationTags get no notification check.
				if(panelIndex < this.notificationTags.Length)
				{
					this.notificationCenter.TryShowAlert(this.notificationTags[panelIndex], (title, text, okTitle, cancelTitle, onAlert) => this.ShowAlert(title, text, okTitle, cancelTitle, onAlert));
				}
			};
			
			this.shiftAnimation.StartAnimation(0, 1, Curve.Linear, this.animationTime);
		}

		/// <summary>
		/// Tries to close every open panel. Close refuses while an animation is running, so once
		/// the first close has started its animation, later ones can return false, and that is
		/// reflected in the result.
		/// </summary>
		public bool CloseAll()
		{
			bool allClosed = true;
			foreach (PanelType panelType in this.panelValues)
			{
				int panelIndex = (int)panelType;
				if (this.panels[panelIndex] != null && this.panels[panelIndex].IsOpen())
					allClosed &= this.Close(panelType);
			}

			return allClosed;
		}

		public bool IsOpen(PanelType panel)
		{
			int panelIndex = (int)panel;
			return this.panels[panelIndex] != null && this.panels[panelIndex].IsOpen();
		}
		
		private bool IsAlertOpened
		{
			get
			{
				return this.IsOpen(PanelType.AlertOk) || this.IsOpen(PanelType.AlertOkCancel);
			}
		}

		private bool IsAlert(PanelType panel)
		{
			return panel == PanelType.AlertOk || panel == PanelType.AlertOkCancel;
		}

		public Panel CurrentOpenPanel()
		{
			return this.currentPanel;
		}

		public Panel GetPanel(PanelType panelType)
		{
			int panelIndex = (int)panelType;
			Panel panel = this.panels[panelIndex];

			if (panel == null)
			{
				panel = this.LoadPanel(panelType);
				this.panels[panelIndex] = panel;
			}

			return panel;
		}

		public bool IsAnyOpen()
		{
			foreach (PanelType panelType in this.panelValues)
			{
				int panelIndex = (int)panelType;
				Panel panel = this.panels[panelIndex];
				if (panel != null && panel.IsOpen())
					return true;
			}
			
			return false;
		}

		public bool IsAnyOpenOrAnimating
		{
			get
			{
				// Also true while a current panel is still set, even if no cached panel reports
				// itself open.
				return this.IsAnyOpen() || this.shiftAnimation.Processing || this.currentPanel != null;
			}
		}

		public bool IsAnimating
		{
			get
			{
				return this.shiftAnimation.Processing;
			}
		}

		/// <summary>
		/// Same scan as IsAnyOpen, but skipping one type.
		/// </summary>
		public bool IsAnyOpenExceptOne(PanelType panelType)
		{
			foreach (PanelType type in this.panelValues)
			{
				if (type == panelType) continue;

				int panelIndex = (int)type;
				Panel panel = this.panels[panelIndex];
				if (panel != null && panel.IsOpen())
					return true;
			}
			
			return false;
		}

		protected virtual void OnPanelLoaded(Panel panel)
		{
			// The handler is copied to a local before the null check, so an unsubscribe between
			// the check and the call cannot leave it null; the other raisers follow the same
			// pattern.
			var handler = PanelLoaded;
			if (handler != null) handler(this, panel);
		}
		
		protected virtual void OnPanelWillOpen(Panel panel)
		{
			var handler = PanelWillOpen;
			if (handler != null) handler(this, panel);
		}
		
		protected virtual void OnPanelDidOpened(Panel panel)
		{
			var handler = PanelDidOpened;
			if (handler != null) handler(this, panel);
		}
		
		protected virtual void OnPanelWillClose(Panel panel)
		{
			var handler = PanelWillClose;
			if (handler != null) handler(this, panel);
		}
		
		protected virtual void OnPanelDidClosed(Panel panel)
		{
			var handler = PanelDidClosed;
			if (handler != null) handler(this, panel);
		}
		
		protected virtual void OnOpenCloseProgressChanged(float openCloseProgress, Panel panel)
		{
			var handler = OpenCloseProgressChanged;
			if (handler != null) handler(this, openCloseProgress, panel);
		}

		/// <summary>
		/// Duration passed to every open and close animation; its unit follows
		/// AnimatedFloat.Update, which receives Time.deltaTime.
		/// </summary>
		public float animationTime = 15;
	}
}
