/*
 * Feeds atlas sections and items from the parent AtlasView's provider into the list base class as
 * localized section headers and clickable rows. Row objects passed to WillItemDestroy are parked
 * in a small cache, up to five. CreateItem takes from that cache before instantiating a prefab,
 * and rebinds the text, detail type and click handlers on every call. Taps are forwarded to the
 * view's selection callback, and the bottom safe-zone inset is tracked as the orientation changes.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Sky.Atlas;

public class AtlasList : ListControl
{

    /// <summary>
    /// Read from the parent object in Awake; atlasProvider and the click handling go through it, so
    /// they need Awake to have run and the parent to carry an AtlasView.
    /// </summary>
    private AtlasView atlasView = null;

    /// <summary>
    /// Objects kept for reuse, oldest first; CreateItem always takes index 0.
    /// </summary>
    private List<GameObject> itemCache = new List<GameObject>(); 
    
    public override void Awake()
    {
        base.Awake(); 

        atlasView = transform.parent.gameObject.GetComponent<AtlasView>();

		Orientation.Instance.OrientationChanged += OrientationChanged;

        // Called once here so maxInset is set before any orientation event fires.
        OrientationChanged();
    }

    void OnDestroy()
	{
			// Skips touching Instance when no Orientation object exists.
			if (Orientation.HasInstance)
			{
				Orientation.Instance.OrientationChanged -= OrientationChanged;
			}
	}

    public AtlasProvider atlasProvider
    {
        get
        {
            return atlasView.atlasProvider;
        }
    }

    public override int SectionCount()
    {
        // No provider yet means an empty list.
        if(atlasProvider == null) return 0;
            
        return atlasProvider.GetSectionsCount(0);
    }

    public override int ItemCount(int section)
    {
        return atlasProvider.GetItemsCount(section);
    }


	public override bool WillItemDestroy(Control ctrl, int section, int index) {
		List<GameObject> cache = itemCache;
		// Keeps at most five objects: the first five are cached and get false, the sixth and later
		// get true.
		if (cache.Count < 5) {
			cache.Add(ctrl.gameObject);
			return false;
		}
		return true;
	}

    public override Control CreateHeader(int section)
    {

        string headerPath = "Prefabs/Interface/HeaderWithComment";

        GameObject header = Instantiate((GameObject)Resources.Load(headerPath));
        SpriteText textCtrl = header.transform.Find("Text").gameObject.GetComponent<SpriteText>();

        string text = atlasProvider.GetAtlasSection(section).Title;

        ListItem listItem = header.GetComponent<ListItem>();

        // Keys are built from the planet name and the title with spaces removed; e.g. planet Mars
        // and title "North Pole" give Atlas_Mars_NorthPole, and the comment uses the same key with
        // _exp appended.
        listItem.Comment = Localization.Localize("Atlas_" + atlasProvider.planetName + "_" + text.Replace(" ", string.Empty) + "_exp", "info");
        text = Localization.Localize("Atlas_" + atlasProvider.planetName + "_" + text.Replace(" ", string.Empty), "info");

        textCtrl.Text = text;

        // Keeps the local x and y but sets local z to the list's world z minus 2.
        header.transform.localPosition = new Vector3(header.transform.localPosition.x,header.transform.localPosition.y, transform.position.z - 2f);
        UIUtils.ColorizeRecursively(header.transform, Styles.Instance.ColorByKey);

        return header.GetComponent<Control>();
    }

    public override float GetHeaderSpace(int section)
    {
        // Headers take no space in search mode, otherwise 56.
        return atlasProvider.SearchMode ? 0 : 56;
    }

    public override Control CreateItem(int section, int index)
    {
		
        AtlasItem atlasItem = atlasProvider.GetAtlasItem(section, index);
        string title = atlasItem.Title;
        string featurePath = "Prefabs/Interface/ListItem";



        ListItem listItem;
		List<GameObject> cache = itemCache;
        GameObject feature;

        // A reused object still carries the ListItemDetails it got when first built, so only fresh
        // objects get a new one.
        if (cache.Count > 0)
        {
			feature = cache[0];
			cache.RemoveAt(0);            
            listItem = feature.GetComponent<ListItem>();
           
        }
        else
        {

			feature = Instantiate(Resources.Load(featurePath) as GameObject);
			feature.transform.position = transform.position;
			listItem = feature.GetComponent<ListItem>();


            string ListItemDetailsPath = "Prefabs/Interface/ListItemDetails";
               
			ListItemDetails listItemDetails = (Instantiate(Resources.Load(ListItemDetailsPath)) as GameObject).GetComponent<ListItemDetails>();

			listItemDetails.Anchor = new [] {Control.anchor.MAX_SIDE , Control.anchor.CENTER};

			listItem.Right = listItemDetails;

			Vector3 d = listItemDetails.transform.localPosition;
			// Zeroes the details' local z, keeping x and y.
			d.z = 0f;

			listItemDetails.transform.localPosition = d;
        }

        if (listItem.Right != null)
        {
            ListItemDetails listItemDetails = listItem.Right.GetComponent<ListItemDetails>();

            if (listItemDetails != null)
            {
                
                // Groups show a disclosure control, plain items none; this is set on every call
                // because a reused object may still hold the previous item's type.
                ListItemDetails.ItemDetailsType currentType = atlasItem.IsGroup ? ListItemDetails.ItemDetailsType.DetailsDisclosure : ListItemDetails.ItemDetailsType.None;
                listItemDetails.CurrentType = currentType;

                listItem.UpdateBorders();

                // Handlers are assigned, not added, so a recycled object drops the callbacks bound
                // to its previous section and index.
                listItemDetails.OnDetailClick = (Button who) => { OnItemDetailButtonClick(section,index); };
            }
        }

        feature.GetComponent<Button>().OnButtonClick = (Button who) => { OnItemClick(section,index); };

        listItem.Text = title;

        UIUtils.ColorizeRecursively(feature.transform, Styles.Instance.ColorByKey);

        return feature.GetComponent<Control>();
    }

    public override float GetItemSpace(int section, int index)
    {
            return 56f;
    }

    public override void OnItemClick(int section, int index)
    {
        // Taps during a view animation are ignored.
        if (atlasView.IsProcessingAnimation)
        {
            return;
        }

        // The keyboard is closed first, then the chosen feature's data goes to the callback if one
        // is set.
        atlasView.CloseKeyboard();

        if (atlasView.OnAtlasItemSelected != null)
            atlasView.OnAtlasItemSelected(atlasProvider.GetFeatureData(section, index));

    }

    public void OnItemDetailButtonClick(int section, int index)
    {
      
    }

    void OrientationChanged()
    {
        // Bottom safe-zone inset divided by PixelScale.
        maxInset = (SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale);
    }

}
