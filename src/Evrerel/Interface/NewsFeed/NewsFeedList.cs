/*
 * Shows the news feed provider's items as a list, one row per item with a name, a date, an unread
 * dot and a thumbnail. Awake subscribes to the provider's items-loaded and new-count events and to
 * orientation changes, and OnDestroy removes those handlers. The rows are rebuilt through
 * ResetContent when items load, when the list is enabled, or when FreeResources is called. A
 * change in read counts only refreshes the dots of visible rows. Clicking a row marks its item
 * read and raises OnSelectItem, and a row's picture texture is released when the row is destroyed.
 */
using UnityEngine;
using Evrerel.Service.NewsFeed;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedList: ListControl
    {
        public GameObject ItemPrefab;
        public GameObject PicturePrefab;
        
        public System.Action<NewsFeedItem> OnSelectItem;

        public NewsFeedList()
        {
        }

        public override void Awake()
        {
            base.Awake();
            Singleton<NewsFeedProvider>.Instance.OnItemsLoaded += OnUpdateItems;
            Singleton<NewsFeedProvider>.Instance.OnNewItemsCountChanged += OnReadItems;

            // Thumbnails are requested at 102 points converted to pixels; for example, a pixel
            // scale of 2 asks for 204-pixel-wide images.
            Singleton<NewsFeedProvider>.Instance.ThumbnailProvider.targetThumbWidth = (int)(102f * Utils.PixelScale(1));
            Singleton<Orientation>.Instance.OrientationChanged += OrientationChanged;
            // Called once here so that maxInset is set before the first orientation event arrives.
            OrientationChanged();
        }

        public void OnDestroy()
        {
            // Handlers are removed only from singletons that still exist, which covers teardown
            // order where the provider or Orientation has already gone.
            if (Singleton<NewsFeedProvider>.HasInstance)
            {
                Singleton<NewsFeedProvider>.Instance.OnItemsLoaded -= OnUpdateItems;
                Singleton<NewsFeedProvider>.Instance.OnNewItemsCountChanged -= OnReadItems;
            }
            if (Singleton<Orientation>.HasInstance)
                Singleton<Orientation>.Instance.OrientationChanged -= OrientationChanged;
        }
        
        public override void OnEnableImplEvrerel()
        {
            base.OnEnableImplEvrerel();
            ResetContent();
        }
        

        void OnUpdateItems()
        {
            ResetContent();
        }
    
        public void FreeResources()
        {
            ResetContent();
        }
    
        public override int ItemCount(int section)
        {
            return Singleton<NewsFeedProvider>.Instance.Items.Length;
        }
        
        public override float GetItemSpace(int section, int index)
        {
            // Every row has the same fixed height, whatever its section or index.
            return 64;
        }
        
        public override Control CreateItem(int section, int index)
        {
            ListItem item = Utils.CreateComponent<ListItem>(ItemPrefab);
            item.transform.parent = transform;
            // The row's local position is (0,0,-1).
            item.transform.localPosition = Vector3.back;

            NewsFeedItem newsFeedItem = Singleton<NewsFeedProvider>.Instance.Items[index];
            item.Text = NewsFeedFormatter.FormatName(newsFeedItem);
            item.Comment = NewsFeedFormatter.FormatDate(newsFeedItem);
            item.Right = item.GetChild<Control>("Dot");

            bool isRead = Singleton<NewsFeedProvider>.Instance.IsItemRead(newsFeedItem);
            item.Right.SetActive(!isRead);
            // The lambda captures index, and OnListItemClicked reads Items[index] again at click
            // time, so it uses the provider's current array rather than the item the row was built
            // from.
            item.OnButtonClick = (Button btn) => { OnListItemClicked(item, index); };

            NewsFeedPicture picture = Utils.CreateComponent<NewsFeedPicture>(PicturePrefab);
            item.Left = picture;
            picture.ImageMode = ScaleMode.ASPECT_FILL_TO_FIT;
            // The picture loads the item's MediaID through the shared thumbnail provider, whose
            // target width was set in Awake.
            picture.Initialize(Singleton<NewsFeedProvider>.Instance.ThumbnailProvider, newsFeedItem.MediaID);

            UIUtils.ChangeStyleRecursively(item.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            return item;
        }

        // ---------------------------------------------------------------------
        
        private void OnListItemClicked(ListItem item, int index)
        {
            NewsFeedItem newsFeedItem = Singleton<NewsFeedProvider>.Instance.Items[index];

            if (!Singleton<NewsFeedProvider>.Instance.IsItemRead(newsFeedItem))
            {
                Singleton<NewsFeedProvider>.Instance.MarkAsRead(newsFeedItem);
                // The dot is hidden on this row straight away; other rows get their dots updated
                // through OnReadItems when the provider raises its count event.
                item.Right.SetActive(false);
            }

            OnSelectItem.Raise(newsFeedItem);
        }
        
        private void OnReadItems(int q) 
        {
            // y.Value is the row's item index, and the dot is shown only while that item is
            // unread.
            UpdateVisibleItems((x, y) => 
            { 
                var item = x as ListItem;
                if (item != null && item.Right != null)
                    item.Right.SetActive(!Singleton<NewsFeedProvider>.Instance.IsItemRead(Singleton<NewsFeedProvider>.Instance.Items[y.Value]));
            });
        }

        void OrientationChanged()
        {
            // The bottom safe-zone inset is divided by PixelScale to convert it to the list's
            // units.
            maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            var item = ctrl as ListItem;
            if (item != null)
            {
                var picture = item.Left as NewsFeedPicture;
                // The row's left control is released before destruction; returning true lets the
                // list go on and destroy the control.
                picture.DestroyTexture();
            }
            return true;
        }
    }
}
