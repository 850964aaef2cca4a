/*
 * A scrolling list of the text rows given to Init. A hidden template item's label measures each
 * row's height, and real rows are built on demand, each with a separator except the last. Content
 * rebuilds and scrolls to the top on Start, on enable and on every orientation change.
 */
using UnityEngine;
using Evrerel.Interface;

public class PrivacyList : ListControl
{
	[SerializeField]
	private GameObject itemPrefab;
	private SpriteText tempSprite;
	private string[] texts = new string[0];

	public override void Awake ()
	{
		base.Awake ();

		// This instance is never shown; its label is used only for measuring row heights.
		var items = itemPrefab.CreateComponent<PrivacyItem> ();
		items.transform.parent = transform;
		items.SetActive (false);

		tempSprite = items.Text;

		Orientation.Instance.OrientationChanged += OrientationChanged;

	}

	void OnDestroy()
	{
		if (Orientation.HasInstance)
			Orientation.Instance.OrientationChanged -= OrientationChanged;
	}

	public void Init(string[] texts)
	{
		// Only stores the texts; the display refreshes at the next Start, enable or orientation
		// change.
		this.texts = texts;
	}

	public void Start()
	{
		OrientationChanged ();
	}

	public override void OnEnableImplEvrerel ()
	{
		base.OnEnableImplEvrerel ();
		OrientationChanged ();
	}

	public override int ItemCount (int section)
	{
		return texts.Length;
	}

	public override float GetItemSpace (int section, int index)
	{
		tempSprite.Text = texts [index];
		tempSprite.RichText = true;

		// Wraps the text at the control width minus the label's left border on both sides. The row
		// height is the wrapped text height plus 20.
		tempSprite.SetExpectedWidth (size.x - (2 * tempSprite.BorderMin.x));

		return 20f + tempSprite.DesignSize.y;
	}

	public override Control CreateItem (int section, int index)
	{
		var item = itemPrefab.CreateComponent<PrivacyItem> ();
		item.transform.parent = transform;
		// move all items to background.
		item.transform.localPosition = Vector3.back;

		item.Text.Text = texts [index];
		item.HasSeparator = !IsLastItemInSection (section, index);

		item.transform.ChangeStyleRecursively (Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
		return item;
	}




	private void OrientationChanged()
	{
		ResetContent ();
		ScrollToPos (0, false, false);
	}
}
