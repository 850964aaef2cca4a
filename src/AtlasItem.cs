/*
 * Holds one atlas entry's title, comment, group flag, selectability and icon.
 */
using UnityEngine;

public class AtlasItem {

	public string Title;
	public string Comment;

	public bool IsGroup;
	public bool IsSelectable;

	public Texture Icon;
}
