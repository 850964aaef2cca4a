/*
 * Loads UI panels on demand from prefabs registered per panel type, keeps one instance per type,
 * and passes each panel's open and close notifications on through its own events, logging
 * analytics for opens and closes. GetPanel is the entry point, and RegisterPanel must have been
 * called for a type before it can be loaded. A loaded panel is placed under _parentTransform,
 * restyled and left inactive. Orientation changes call InitSize on every panel that is not closed.
 * OnDestroy detaches all subscriptions and empties the caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
    public class PanelManager : MonoBehaviour
    {
        [SerializeField]
        private Transform _parentTransform;

        private float screenWidth;

        private float screenHeight;

        /// <summary>
        /// Maps each panel type to its prefab path relative to Prefabs/Interface.
        /// </summary>
        private Dictionary<Type, string> _panelsPaths = new Dictionary<Type, string>();

        private Dictionary<Type, Panel> _panels = new Dictionary<Type, Panel>();

        /// <summary>
        /// Holds the same panels as _panels in load order. The status and back-button loops index
        /// into it.
        /// </summary>
        private List<Panel> _panelList = new List<Panel>();

        public event Action<Panel> OnPanelLoaded;

        public event Action<Panel> OnPanelWillOpen;

        public event Action<Panel> OnPanelDidOpen;

        public event Action<Panel> OnPanelWillClose;

        public event Action<Panel> OnPanelDidClose;

        private void Awake()
        {
            Singleton<Orientation>.Instance.OrientationChanged += UpdatePanels;
        }

        public void RegisterPanel<T>(string path) where T : Panel
        {
            // Dictionary.Add throws if the same type is registered twice.
            _panelsPaths.Add(typeof(T), path);
        }

        public T GetPanel<T>(bool load = true) where T : Panel
        {
            var type = typeof(T);
            var panel = _panels.GetOrElse(type, null);
            // With load false, a panel that was never loaded yields null and nothing is created.
            if (panel == null && load)
            {
                panel = LoadPanel<T>();
                _panels[type] = panel;
                _panelList.Add(panel);
            }

            return panel as T;
        }

        private T LoadPanel<T>() where T : Panel
        {
            // The indexer throws when T was never registered.
            var panelName = _panelsPaths[typeof(T)];
            var panelObject = (Instantiate(Resources.Load("Prefabs/Interface/" + panelName)) as GameObject).GetComponent<T>();
            // The object is named after the last path segment.
            panelObject.name = Path.GetFileName(panelName);
            panelObject.gameObject.transform.parent = _parentTransform;
            UIUtils.ChangeStyleRecursively(panelObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            // Left inactive until opened. OnPanelLoaded listeners see it in that state.
            panelObject.gameObject.SetActive(false);
            Extensions.Raise<Panel>(OnPanelLoaded, panelObject);
            // These handlers are removed again in OnDestroy.
            panelObject.OnWillOpen += PanelOnWillOpen;
            panelObject.OnDidOpen += PanelOnDidOpen;
            panelObject.OnWillClose += PanelOnWillClose;
            panelObject.OnDidClose += PanelOnDidClose;

            return panelObject;
        }

        private void PanelOnWillOpen(Panel x)
        {
            // The open event is logged before listeners run, and the screen view is logged after
            // them.
            Metrics.Analytics.LogEvent("Screen", "Open", x.GetType().Name, true);
            Extensions.Raise<Panel>(OnPanelWillOpen, x);
            Metrics.Analytics.LogScreen(x.GetType().Name);
        }

        private void PanelOnDidOpen(Panel x)
        {
            Extensions.Raise<Panel>(OnPanelDidOpen, x);
        }

        private void PanelOnWillClose(Panel x)
        {
            Metrics.Analytics.LogEvent("Screen", "Close", x.GetType().Name, true);
            Extensions.Raise<Panel>(OnPanelWillClose, x);
        }

        private void PanelOnDidClose(Panel x)
        {
            Extensions.Raise<Panel>(OnPanelDidClose, x);
        }

        public IEnumerable<Panel> Panels
        {
            get
            {
                return _panels.Values;
            }
        }

        private void Update()
        {

        }

        public void Open<T>() where T : Panel
        {
            GetPanel<T>().Open();
        }

        public void Close<T>() where T : Panel
        {
            GetPanel<T>().Close();
        }

        /// <summary>
        /// Covers only panels already loaded, because Panels reads the cache.
        /// </summary>
        public void CloseAll()
        {
            foreach (var panel in Panels)
            {
                panel.Close();
            }
        }

        public bool IsOpen<T>() where T : Panel
        {
            // Passes false, so checking state never loads a panel.
            var panel = GetPanel<T>(false);
            return panel != null && panel.IsOpened;
        }

        public bool IsAnyOpened
        {
            get
            {
                for (var i = 0; i != _panelList.Count(); ++i)
                {
                    if (_panelList[i].IsOpened)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsAnyAnimating
        {
            get
            {
                for (var i = 0; i != _panelList.Count(); ++i)
                {
                    if (_panelList[i].IsAnimating)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses an exact type match, so a subclass of T counts as a different panel.
        /// </summary>
        public bool IsAnyOpenExceptOne<T>() where T : Panel
        {
            for (var i = 0; i != _panelList.Count(); ++i)
            {
                if (_panelList[i].IsOpened && _panelList[i].GetType() != typeof(T))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The same check as above, but on panels still opening rather than fully opened.
        /// </summary>
        public bool IsAnyOpeningExceptOne<T>() where T : Panel
        {
            for (var i = 0; i != _panelList.Count(); ++i)
            {
                if (_panelList[i].IsOpening && _panelList[i].GetType() != typeof(T))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first argument is this manager.
        /// </summary>
        public event Action<object, float, Panel> OpenCloseProgressChanged;

        protected virtual void OnOpenCloseProgressChanged(float openCloseProgress, Panel panel)
        {
            if (OpenCloseProgressChanged != null)
            {
                OpenCloseProgressChanged(this, openCloseProgress, panel);
            }
        }

        /// <summary>
        /// Panels that are not closed re-run InitSize. Closed panels are skipped.
        /// </summary>
        public void UpdatePanels()
        {
            foreach (var panel in Panels)
            {
                if (!panel.IsClosed)
                {
                    panel.InitSize();
                }
            }
        }

        /// <summary>
        /// Every opened panel gets the call, not only one. The return value tells the caller
        /// whether any panel handled the button.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            var result = false;
            for (var i = 0; i != _panelList.Count(); ++i)
            {
                if (_panelList[i].IsOpened)
                {
                    _panelList[i].OnBackButtonPressed();
                    result = true;
                }
            }
            return result;
        }

        public void OnDestroy()
        {
            // Unsubscribes only when an Orientation instance exists.
            if (Singleton<Orientation>.HasInstance)
            {
                Singleton<Orientation>.Instance.OrientationChanged -= UpdatePanels;
            }
            foreach (var panel in _panelList)
            {
                panel.OnWillOpen -= PanelOnWillOpen;
                panel.OnDidOpen -= PanelOnDidOpen;
                panel.OnWillClose -= PanelOnWillClose;
                panel.OnDidClose -= PanelOnDidClose;
            }
            // Both caches are cleared together, so later lookups would reload from prefabs.
            _panelList.Clear();
            _panels.Clear();
        }

        ~PanelManager()
        {
        }
    }
}
