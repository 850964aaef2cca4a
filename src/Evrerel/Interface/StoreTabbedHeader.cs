/*
 * Tab strip for the store screen. Each AddTab call builds one StoreTab prefab, and Awake adds two
 * StoreHeaderLine filler controls, one left and one right; OnLayout places them all. Every tab
 * gets the widest tab's desired width, shrunk if needed so the tabs plus 4-pixel separators fit
 * the parent width. All tabs also share one text size, found by fitting the widest tab's text. The
 * group is centred. The left filler reaches up to the selected tab and the right filler starts
 * just after it. Selection lives in the TabControl base and is read through GetSelected.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Evrerel.Interface
{
    public class StoreTabbedHeader : TabControl
    {
        private List<StoreTab> tabItems;

        private Control leftSpace;
        private Control rightSpace;

        public StoreTabbedHeader()
        {
        }

        // Use this for initialization
        public override void Awake()
        {
            base.Awake();

            // The list is created here, so AddTab and OnLayout depend on Awake having run. Only
            // TabCount copes with a null list.
            tabItems = new List<StoreTab>();

            // One prefab is instantiated twice, so the same line graphic serves as both the left
            // and the right filler.
            var item = Resources.Load("Prefabs/Interface/Store/TabbedHeader/StoreHeaderLine");

            var leftGo = (GameObject)Instantiate(item);

            leftGo.transform.parent = transform;
            leftSpace = leftGo.GetComponent<Control>();

            var rightGo = (GameObject)Instantiate(item);

            rightGo.transform.parent = transform;
            rightSpace = rightGo.GetComponent<Control>();
        }

        public override void Start()
        {
            base.Start();

            leftSpace.Anchor = new[] {anchor.left, anchor.up};
            rightSpace.Anchor = new[] {anchor.right, anchor.up};
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void SelectItem(int index)
        {
            // Selects by invoking the tab's own click handler, as a user click would. An index
            // outside 0..Count-1 throws.
            tabItems[index].OnButtonClick(tabItems[index]);
        }

        public int SelectedIndex
        {
            // Gives -1 when the selected element is null or is not in tabItems.
            get { return tabItems.IndexOf((StoreTab)GetSelected()); }
        }

        public void AddTab(string tabName)
        {
            var go = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Store/TabbedHeader/StoreTab"));

            go.transform.parent = transform;

            var tab = go.GetComponent<StoreTab>();

            tabItems.Add(tab);

            // The object name keeps the raw key, not the localized title. StoreTabbedView maps
            // sender.name back to its content by this key.
            go.name = tabName;

            tab.Title = Localization.Localize(tabName, "store");

            AddElement(tab);

            tab.Anchor = new[] {anchor.left, anchor.up};
        }

        public override void OnLayout()
        {
            float[] tempSizes = new float[tabItems.Count];

            float maxSize = 0;
            int maxSizeIndex = -1;

            // Finds the widest desired width and which tab has it. On a tie the first tab wins.
            for (int i = 0; i < tabItems.Count; i++)
            {
                tempSizes[i] = tabItems[i].DesiredTabSize;

                if (maxSize < tempSizes[i])
                {
                    maxSize = tempSizes[i];
                    maxSizeIndex = i;
                }
            }

            float totalWidth = 0;

            var parentSize = get_size(true);

            // With no tabs, the left filler covers the full width and the right filler gets zero
            // width at the far edge.
            if (tabItems.Count == 0)
            {
                leftSpace.DesignSize.x = parentSize.x;
                leftSpace.BorderMin.x = 0;

                rightSpace.BorderMin.x = parentSize.x;
                rightSpace.DesignSize.x = parentSize.x - rightSpace.BorderMin.x;
                return;
            }

            var seporatorWidth = 4f;

            var totalSeporatorWidth = (tabItems.Count - 1) * seporatorWidth;

            // Example: parent width 400, 3 tabs, widest 150. Then 450 + 8 is more than 400, so
            // maxSize becomes WholePixel(392 / 3), about 130.67 before rounding.
            if (maxSize * tabItems.Count + totalSeporatorWidth > parentSize.x)
            {
                maxSize = WholePixel((parentSize.x - totalSeporatorWidth) / tabItems.Count);
            }


            // Text size is fitted once, on the widest tab, and copied to all tabs so their labels
            // match.
            var chars = tabItems[maxSizeIndex].FitText(maxSize);

            foreach (var tab in tabItems)
                tab.CharacterSize = chars;

            totalWidth = maxSize * tabItems.Count + totalSeporatorWidth;

            var leftPad = WholePixel((parentSize.x - totalWidth) / 2);

            // The left filler reaches the left edge of the selected tab. With leftPad 10, maxSize
            // 100, separator 4 and SelectedIndex 2, its width is 10 + 200 + 8 = 218.
            leftSpace.DesignSize.x = leftPad + SelectedIndex * maxSize + SelectedIndex * seporatorWidth;
            leftSpace.BorderMin.x = 0;


            var progress = leftPad;

            for (int i = 0; i < tabItems.Count; i++)
            {
                // Tab i starts at leftPad + i*maxSize + i*4. For example, tab 2 starts at 10 + 200
                // + 8 = 218, matching the left filler's end.
                tabItems[i].BorderMin.x = progress + i * seporatorWidth;
                tabItems[i].DesignSize.x = maxSize;
                progress += maxSize;
            }

            // The right filler starts right after the selected tab. Together the two fillers leave
            // uncovered only the span under the selected tab.
            rightSpace.BorderMin.x = leftSpace.DesignSize.x + maxSize;
            rightSpace.DesignSize.x = parentSize.x - rightSpace.BorderMin.x;
        }

        public int TabCount
        {
            get { return tabItems == null ? 0 : tabItems.Count; }
        }
    }
}
