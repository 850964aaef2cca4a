/*
 * A one-section list of the titles of a StoreEntry's children, built from itemPrefab and spaced by
 * a fixed itemSpace. ReloadData stores the entry before rebuilding, because ItemCount and
 * CreateItem read the children of that entry.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
    public class SWStoreItemBundleList : ListControl
    {
        [SerializeField] GameObject itemPrefab;
        StoreEntry se;
        [SerializeField] float itemSpace = 32;

        public override void Awake()
        {
            base.Awake();
        }

        public void ReloadData(StoreEntry se)
        {
            // The entry is assigned before ResetContent so the rebuild counts and creates items
            // from the new entry.
            this.se = se;
            ResetContent();
            ScrollToItem(0, 0, false);
        }

        public override int ItemCount(int section)
        {
            return se.children.Count;
        }

        public override float GetItemSpace(int section, int index)
        {
            return itemSpace;
        }

        public override Control CreateItem(int section, int index)
        {
            ListItem item = Utils.CreateComponent<ListItem>(itemPrefab);
            item.transform.parent = gameObject.transform;
            // Vector3.back sets the local z offset of the item to -1.
            item.transform.localPosition = Vector3.back;
            item.Text = se.children [index].title;
            // Styles are applied after the text is set, recursively over the whole item.
            UIUtils.ChangeStyleRecursively(item.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            return item;
        }
    }
}
