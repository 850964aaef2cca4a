/*
 * Pairs a StoreTabbedHeader with a content area and keeps one content GameObject per tab title
 * under the StoreTabbedContent child. When a header tab is selected, it plays a click and hides
 * the content stored for the header's Selected key. It then raises TabSelectionChanged with the
 * header's SelectedIndex and shows the content named by the clicked tab. With one tab or none, the
 * header is made transparent and the content moves up into its space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Evrerel.Interface
{
    public class StoreTabbedView : Control
    {
        private StoreTabbedHeader tabHeader;
        public event Action<int> TabSelectionChanged;
        private Dictionary<string, GameObject> contentObjects;
        private Control contentView;
        public StoreTabbedView()
        {
        }

        // Use this for initialization
        public override void Awake()
        {
            base.Awake();

            contentObjects = new Dictionary<string, GameObject>();

            tabHeader = GetChild<StoreTabbedHeader>("StoreTabbedHeader");
            contentView = GetChild<Control>("StoreTabbedContent");

            tabHeader.OnElementSelected += TabSelected;
        }

        // Update is called once per frame
        void Update()
        {
        }

        public override void OnLayout()
        {
            // A header is only useful with two or more tabs. Otherwise alpha 0 hides it and the
            // content's top border moves from the header height to the header's own BorderMax.y.
            if (contentObjects.Count > 1)
            {
                tabHeader.alpha = 1;
                contentView.BorderMax.y = tabHeader.DesignSize.y;
            }
            else
            {
                tabHeader.alpha = 0;
                contentView.BorderMax.y = tabHeader.BorderMax.y;
            }
        }

        public void AddTab(string title, GameObject content)
        {
            tabHeader.AddTab(title);
            // Keyed by the title, which is also the tab object's name. Adding the same title twice
            // replaces the stored content but still adds a second header tab.
            contentObjects[title] = content;
            content.transform.parent = contentView.gameObject.transform;
        }

        private void TabSelected(TabControl who, CheckBox sender)
        {
            Audio.PlayClick();

            // Hiding comes before showing, so when the hidden and the clicked keys are the same,
            // that content ends up active.
            contentObjects[tabHeader.Selected].SetActive(false);

            if (TabSelectionChanged != null)
                TabSelectionChanged(tabHeader.SelectedIndex);

            contentObjects[sender.name].SetActive(true);
        }

        public void SelectTab(int index)
        {
            tabHeader.SelectItem(index);
        }
    }
}
