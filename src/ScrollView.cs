/*
 * Makes ListControl into a single-item scroll area. It reports one item whose length is
 * ContentSize and lazily creates an empty Control child as that item, reusing it afterwards and
 * never letting the list destroy it. Size, Displacement and ItemLayer read from that item and
 * return 0 until it exists.
 */
using UnityEngine;
using Evrerel.Interface;

public class ScrollView : ListControl
{
    private float _contentSize;

    public float ContentSize
    {
        get
        {
            return _contentSize;
        }
        set
        {
            _contentSize = value;
        }
    }

    public float Size
    {
        get
        {
            if (theOnlyItem == null) return 0;
            // Dimension 1 is read on the y axis and Dimension 0 on the x axis; any other value
            // gives 0.
            if (Dimension == 1) return size.y;
            if (Dimension == 0) return size.x;
            return 0;
        }
    }

    public float Displacement
    {
        get
        {
            if (theOnlyItem == null) return 0;
            // The vertical offset comes from BorderMax.y, while the horizontal offset comes from
            // BorderMin.x.
            if (Dimension == 1) return theOnlyItem.BorderMax.y;
            if (Dimension == 0) return theOnlyItem.BorderMin.x;
            return 0;
        }
    }

    public int ItemLayer
    {
        get
        {
            if (theOnlyItem == null) return 0;
            return theOnlyItem.gameObject.layer;
        }
    }

    protected Control theOnlyItem;

    public override bool WillItemDestroy(Control ctrl, int section, int index)
    {
        return false;
    }

    public override int ItemCount(int section)
    {
        return 1;
    }

    public override float GetItemSpace(int section, int index)
    {
        return ContentSize;
    }

    public override Control CreateItem(int section, int index)
    {
        if (theOnlyItem == null)
        {
            GameObject go = new GameObject();
            // Created only once, with a name such as "Item 0 0" from its section and index.
            theOnlyItem = go.AddComponent<Control>();
            go.name = "Item " + section + " " + index;
            go.transform.parent = transform;
        }
        return theOnlyItem;
    }
}
