/*
 * Builds a menu list from section and item data and serves it to the ListControl base through its
 * override callbacks. Init must run before Open, Close, Update or any layout callback, because
 * they all read _description. Init stores the controller and builder, picks the header height, and
 * turns each section dictionary into a SectionDescription of initialised IMenuItem objects; for
 * "HELP_FAQ" it gets them from FAQProvider instead. Open, Close and Update pass the call on to
 * every item in every section. An item whose Space is negative is stretched so the list reaches
 * the screen bottom, and orientation changes refresh the bottom inset and reset scrolling.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Interface.Menu;

namespace Evrerel.Interface.Menu
{
    public class NewMenuList : ListControl
    {
        private const float BIG_ITEM_HEIGHT = 80;
        /// <summary>
        /// Fallback header height, used when the controller reports a DefaultSectionHeaderHeight of
        /// zero or less.
        /// </summary>
        private const float HEADER_HEIGHT = 28;

        /// <summary>
        /// Set once in Init; GetHeaderSpace returns it for every section that has a name.
        /// </summary>
        public float HeaderHeight { get; private set; }

        private IMenuController _controller;
        private IMenuBuilder _builder;
        private ListDescription _description;

        private void Start()
        {
            // The handler is also called once directly, so maxInset is set before the first
            // orientation event arrives.
            Orientation.Instance.OrientationChanged += OrientationChanged;
            OrientationChanged();
        }

        private void OnDestroy()
        {
            // Removes the handler added in Start, but only while an Orientation instance still
            // exists.
            if(Orientation.HasInstance)
                Orientation.Instance.OrientationChanged -= OrientationChanged;
        }

        public void Init(string listName, List<object> sections, IMenuController controller, IMenuBuilder builder)
        {
            _controller = controller;
            // A controller orientation change resets the scroll and recalculates offsets, because
            // a new screen height changes SpaceLeft and so the size of stretched items.
            _controller.OrientationChanged += UpdateScrollability;

            _builder = builder;

            float controllerHeight = _controller.DefaultSectionHeaderHeight;

            // For example, a controller value of 0 gives 28 and a value of 36 gives 36.
            HeaderHeight = controllerHeight > 0 ? controllerHeight : HEADER_HEIGHT;

            List<SectionDescription> descriptions;
            // For the FAQ list the sections argument is ignored, and magnet snapping is turned off
            // for this list.
            if(listName == "HELP_FAQ")
            {
                descriptions = FAQProvider.CreateFAQ(controller, builder, transform);
                discreteMagnet = false;
            }
            else
            {
                descriptions = new List<SectionDescription>();

                foreach(object sectionDictionary in sections)
                {
                    // Each entry must be a dictionary with a string under "name" and a list under
                    // "items"; anything else makes the indexing below throw.
                    var sectionData = sectionDictionary as Dictionary<string, object>;

                    string name = sectionData["name"] as string;
                    List<object> itemObjects = sectionData["items"] as List<object>;

                    var items = new List<IMenuItem>();
                    var section = new SectionDescription(name, items);

                    foreach(var itemObject in itemObjects)
                    {
                        // Entries that MenuUtils cannot turn into an item are skipped, so a
                        // section can end up with fewer items than its data, or none.
                        IMenuItem item = MenuUtils.CreateItem(itemObject as Dictionary<string, object>);
                        if(item == null)
                            continue;

                        // Each item is given the controller, the builder and this list's transform
                        // before it joins the section.
                        item.Init(controller, builder, transform);

                        items.Add(item);
                    }

                    descriptions.Add(section);
                }
            }

            _description = new ListDescription(listName, descriptions);
        }

        public void Open()
        {
            for(int i = 0;i != _description.SectionsCount;i++)
            {
                var current = _description[i];

                for(int j = 0;j != current.ItemsCount;j++)
                {
                    current.Items[j].Open();
                }
            }
        }

        public void Close()
        {
            for(int i = 0;i != _description.SectionsCount;i++)
            {
                var current = _description[i];

                for(int j = 0;j != current.ItemsCount;j++)
                {
                    current.Items[j].Close();
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // Runs after the base update, and refreshes every item from the controller each frame.
            for(int i = 0;i != _description.SectionsCount; i++)
            {
                var current = _description[i];

                for(int j = 0;j != current.ItemsCount; j++)
                {
                    current.Items[j].Update(_controller);
                }
            }
        }

        public override int SectionCount()
        {
            return _description.SectionsCount;
        }

        public override int ItemCount(int section)
        {
            var inner = GetSection(section);
            return inner.ItemsCount;
        }

        /// <summary>
        /// CreateItem returns the item's own Control, so hiding it instead of destroying it lets
        /// the same control be turned on again by SetActive the next time the row is created.
        /// </summary>
        public override bool WillItemDestroy(Control control, int section, int index)
        {
            // We do not really use list controll here like we use it everywhere else.
            // Because of that the most elegant solution to disable item destroy is to deactivate item before it is destroyed.
            control.SetActive(false);
            return false;
        }

        public override float GetHeaderSpace(int section)
        {
            // Sections with a null or empty name take no space, which matches CreateHeader
            // returning null for them.
            return string.IsNullOrEmpty(GetSection(section).Name) ? 0 : HeaderHeight;
        }

        public override float GetItemSpace(int section, int index)
        {
            return GetItemSpace(section, index, true);
        }

        /// <summary>
        /// Height passes considerLeftover as false. Otherwise SpaceLeft would call Height, which
        /// would call this method, which would call SpaceLeft again without end.
        /// </summary>
        private float GetItemSpace(int section, int index, bool considerLeftover)
        {
            IMenuItem item = GetItem(section, index);

            // The enabled state is refreshed from the controller each time space is queried, so
            // Space is read with current state.
            item.IsEnabled = _controller.IsItemEnabled(item.Name);

            float result = item.Space;

            if(result < 0)
            {
                // A negative Space marks an expanding item. With a view height of 800 and an
                // unstretched Height of 700, it gets 48 + 100 = 148. If the content is 900,
                // FitsInHeight is false and it gets 48.
                result = 48 + (considerLeftover && FitsInHeight ? SpaceLeft : 0); // Expand big item so that external item bottom align with bottom of the screen.
            }

            return result;
        }

        private void UpdateScrollability()
        {
            // Returns to section 0, item 0 before CalculateOffsets recomputes row positions for
            // the new sizes.
            ScrollToItem(0, 0, false);   // To reset scroll if necessary
            CalculateOffsets();
        }

        private float SpaceLeft
        {
            get
            {
                // height + SpaceLeft = screen height / PixelScale( 1). /pixelScale - is required in case overall scale is not 1
                float resultViewHeight = Mathf.Floor(Screen.height / Utils.PixelScale()); // Floor, not to give users assumption that they can scroll a bit

                return resultViewHeight - Height;
            }
        }

        private bool FitsInHeight
        {
            get
            {
                return SpaceLeft >= 0;
            }
        }

        private float Height
        {
            get
            {
                // The sum of both vertical borders, every header space and every item's
                // unstretched space.
                float result = BorderMin.y + BorderMax.y;
                for(int i = 0;i < _description.SectionsCount;i++)
                {
                    result += GetHeaderSpace(i);
                    for(int j = 0;j < _description[i].ItemsCount;j++)
                    {
                        result += GetItemSpace(i, j, false);
                    }
                }
                return result;
            }
        }

        public override Control CreateItem(int section, int index)
        {
            var item = GetItem(section, index);

            bool isEnabled = _controller.IsItemEnabled(item.Name);
            // A disabled item yields no row, unless it is a SwitcherMenuItem; that row is built
            // but stays inactive.
            if(!isEnabled && !(item is SwitcherMenuItem))
                return null;

            item.IsEnabled = isEnabled;

            var result = item.Control;

            result.SetActive(isEnabled);

            result.transform.parent = transform;

            // A null answer from the controller falls back to the default, which is a separator on
            // every item except the last in its section.
            bool hasSeparator = _controller.ItemHasSeparator(item.Name) ?? !IsLastItemInSection(section, index);
            if(!hasSeparator)
            {
                var listItem = result as ListItem;
                if(listItem != null)
                    listItem.HasSeparator = false;
            }
            // The item is updated after its control is set up, and styles are applied last.
            item.Update(_controller);

            result.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            return result;
        }

        public override Control CreateHeader(int section)
        {
            string header = GetSection(section).Name;

            if(string.IsNullOrEmpty(header))
            {
                return null;
            }

            // The "Header" prefab must contain a SpriteText child named "title".
            var loadedPrefab = _builder.Create<Control>("Header");

            var text = loadedPrefab.GetChildRecursively<SpriteText>("title");
            // The header name is localised, then any "%%APP_NAME%%" placeholder is replaced with
            // the application's product name.
            text.Text = Localization.Localize(header, MenuUtils.LocalizationTag).Replace("%%APP_NAME%%", Application.productName);

            loadedPrefab.transform.ChangeStyleRecursively(Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            return loadedPrefab;
        }

        private IMenuItem GetItem(int section, int index)
        {
            return GetSection(section)[index];
        }

        private SectionDescription GetSection(int index)
        {
            return _description[index];
        }

        private void OrientationChanged()
        {
            // Converts the bottom safe-zone inset into layout units; for example, an inset of 68
            // with a PixelScale of 2 gives 34.
            maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
        }
    }
}
