/*
 * Shows the sections and items of the current SearchTab as a list, asking searchProvider for
 * prefab paths, spacing, detail type, icons and color tags. Item game objects are recycled through
 * a static cache shared by every SearchList: WillItemDestroy stashes them, and CreateItem reuses
 * the first one before instantiating anything new. A reused item keeps its detail control and
 * icon, so CreateItem rewrites text, icon, colors and click handlers on each call. Clicks go to
 * OnItemClick or OnItemDetailButtonClick, which do nothing while the SearchView is closing or
 * switching tabs; a group opens the item's Children as a new tab.
 */
using System.Collections.Generic;
using Evrerel.StarWalk;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface {
    public class SearchList : ListControl {
        public ISearchProvider searchProvider;

        public SearchTab Tab { get; set; }

        public int tabIndex = 0;

        private SearchView searchView;

        /// <summary>
        /// Unity objects compare equal to null once destroyed, so Awake drops the whole cache when
        /// any entry has been destroyed.
        /// </summary>
        private static List<GameObject> cacheItems = new List<GameObject>();

        public override void Awake() {
            if (cacheItems.Any(x => x == null)) {
                cacheItems.Clear();
                Debug.Log("Cache cleared!");
            }
        }

        /// <summary>
        /// Both click handlers read searchView, which is only assigned here.
        /// </summary>
        private void Start() {
            searchView = FindObjectOfType<SearchView>();
        }

        public override int SectionCount() {
            // With no tab the list has no sections.
            return (Tab == null ? 0 : Tab.NumSections);
        }

        public override int ItemCount(int section) {
            return Tab[section].NumItems;
        }

        /// <summary>
        /// Keeps the control's game object in the shared cache so CreateItem can reuse it.
        /// </summary>
        public override bool WillItemDestroy(Control ctrl, int section, int index) {
            cacheItems.Add(ctrl.gameObject);
            return false;
        }

        public override Control CreateHeader(int sectionIndex) {
            var section = Tab[sectionIndex];
            // A missing section gets no header.
            if (section == null) {
                return null;
            }

            var path = searchProvider.SectionHeaderPrefabPath;
                
            var sectionObj = Instantiate(Resources.Load<GameObject>(path));
            var titleLabel = sectionObj.transform.Find("title").gameObject.GetComponent<SpriteText>();
            titleLabel.Text = section.Title;
            // Keeps the prefab's local x and y, and sets z to the list's world z minus 2.
            sectionObj.transform.localPosition = new Vector3(sectionObj.transform.localPosition.x, sectionObj.transform.localPosition.y, transform.position.z - 2);
            UIUtils.ColorizeRecursively(sectionObj.transform, Styles.Instance.ColorByKey);
            return sectionObj.GetComponent<Control>();
        }

        public override float GetHeaderSpace(int section) {
            return searchProvider.GetSectionSpace(Tab[section], Tab);
        }

        public override Control CreateItem(int section, int index) {
            var searchItem = Tab[section][index];
            GameObject itemGO;
            ListItem item;
            // Reuse takes the oldest cached object and skips all prefab loading below.
            if (cacheItems.Count > 0) {
                itemGO = cacheItems[0];
                cacheItems.RemoveAt(0);
                item = itemGO.GetComponent<ListItem>();
            } else {
                // A new item gets its item prefab and a detail control prefab, both chosen per
                // tab, section and index.
                var itemPath = searchProvider.GetItemPrefabPath(tabIndex, section, index);
                itemGO = Instantiate(Resources.Load<GameObject>(itemPath));
                item = itemGO.GetComponent<ListItem>();
                itemGO.transform.position = transform.position;

                var controlPath = searchProvider.GetItemGroupControlPrefabPath(tabIndex, section, index);
                var control = Instantiate(Resources.Load<GameObject>(controlPath)).GetComponent<ListItemDetails>();
                control.Anchor = new [] { anchor.MAX_SIDE, anchor.CENTER };
                item.Right = control;
                var pos = control.transform.localPosition;
                // The detail's local z is zeroed so it lies in the item's plane.
                pos.z = 0.0f;
                control.transform.localPosition = pos;
            }

            if (item.Right != null) {
                var detail = item.Right.GetComponent<ListItemDetails>();
                if (detail != null) {
                    var type = searchProvider.GetItemDetailType(searchItem, Tab);
                    detail.CurrentType = type;
                    // Borders are updated after the detail type is set.
                    item.UpdateBorders();

                    // Assigned rather than added, so a recycled item reports its new section and
                    // index, not those from its previous use.
                    detail.OnDetailClick = button => OnItemDetailButtonClick(section, index);
                }
            }

            itemGO.GetComponent<Button>().OnButtonClick = button => OnItemClick(section, index);

            item.Text = searchItem.displayName;
            item.Comment = searchItem.comment;
            //image
            var customIcon = searchProvider.GetCustomIcon(searchItem);
            var icon = searchItem.itemImage;
            Sprite iconSprite = null;
            // Without a custom icon, an existing Left control is kept only when the item has an
            // image and Left is exactly a Sprite; otherwise it is detached and destroyed, and Left
            // is cleared if there is no image.
            if (customIcon == null) {
                var currentSprite = item.Left as Sprite;
                if (item.Left != null) {
                    if (icon == null || item.Left.GetType() != typeof(Sprite)) {
                        // Unity defers Destroy to the end of the frame, so the object is detached
                        // first to leave the item's hierarchy at once.
                        item.Left.transform.parent = null;
                        Destroy(item.Left.gameObject);
                        currentSprite = null;
                        if (icon == null) {
                            item.Left = currentSprite;
                        }
                    }
                }
                        
                if (icon != null) {
                    //create icon sprite
                    if (currentSprite == null) {
                        var iconPath = searchProvider.GetItemIconPrefabPath(tabIndex, section, index);
                        var iconGO = Instantiate(Resources.Load<GameObject>(iconPath));
                        // The icon prefab's sprite may sit on its root or on a child.
                        currentSprite = (iconGO.GetComponent<Sprite>() ?? iconGO.GetComponentInChildren<Sprite>());
                        item.Left = iconGO.GetComponent<Control>();
                    }

                    //update sprite
                    if (currentSprite != null) {
                        currentSprite.SetTexture(icon);
                    }
                }
            } else {
                // A custom icon replaces whatever Left was. iconSprite is only set in this branch,
                // so the icon color tag applies only to custom icons.
                if (item.Left != null) {
                    item.Left.transform.parent = null;
                    Destroy(item.Left.gameObject);
                }
                item.Left = customIcon;
                iconSprite = customIcon.GetChild<Sprite>("Icon");
            }

            if (item.Left != null) {
                var pos = item.Left.transform.localPosition;
                pos.z = 0.0f;
                item.Left.transform.localPosition = pos;
            }

            //change color
            var colorTags = searchProvider.GetColorTags(searchItem, Tab);
            // A null tag from the provider keeps the item's current tag.
            item.TextColorTag = colorTags.TitleColorTag ?? item.TextColorTag;
            item.CommentColorTag = colorTags.CommentColorTag ?? item.CommentColorTag;

            if (iconSprite != null) {
                iconSprite.colorTag = colorTags.IconColorTag ?? iconSprite.colorTag;
            }

            // Runs after the tags are set and covers the whole item hierarchy, including a newly
            // attached icon.
            UIUtils.ChangeStyleRecursively(itemGO.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            item.MouseControl = searchItem.isAccessible;
            // Every item except the last in its section gets a separator. The last one gets one
            // only if the next section's header space is 0. Example: with 3 sections and section
            // 1's header space 0, the last item of section 0 has a separator and the last item of
            // section 2 has none.
            item.HasSeparator = (!IsLastItemInSection(section, index) || (section < Tab.NumSections - 1 && GetHeaderSpace(section + 1) == 0));
            return item;
        }

        public override float GetItemSpace(int sectionIndex, int itemIndex) {
            return searchProvider.GetItemSpace(Tab[sectionIndex][itemIndex], Tab);
        }

        public override void OnItemClick(int section, int index) {
            if (searchView.IsClosing || searchView.IsSwitchingTabs) {
                return;
            }

            if (searchProvider.GetPlayClickOnItemAudio(tabIndex, section, index)) {
                Audio.PlayClick();
            }

            var searchItem = Tab[section][index];
            // Group items open their children instead of being selected.
            if (searchProvider.ShouldOpenGroup(searchItem)) {
                OnItemDetailButtonClick(section, index);
            } else {
                searchProvider.SelectItem(searchItem);
            }
        }

        public void OnItemDetailButtonClick(int section, int index) {
            if (searchView.IsClosing || searchView.IsSwitchingTabs) {
                return;
            }

            if (searchProvider.GetPlayClickOnGroupAudio(tabIndex, section, index)) {
                Audio.PlayClick();
            }

            var searchItem = Tab[section][index];
            var tabs = searchItem.Children;
            // An item with null Children opens nothing.
            if (tabs != null) {
                searchView.OpenTab(tabs, true);
            }
        }
    }
}
