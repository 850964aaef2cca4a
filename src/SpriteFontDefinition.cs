/*
 * Holds the settings for sprite text: font, size, line spacing and an optional material override.
 * Two definitions count as equal, and hash the same, when their font, size and spacing match.
 */
using System;
using UnityEngine;

[Serializable]
public class SpriteFontDefinition : ScriptableObject
{
	public int fontSize;
	public Font font;
	public float lineSpacing;

	[SerializeField]
	private Material _material;

	public SpriteFontDefinition ()
	{
	}

	public Material material {
		get {
			// With no override assigned, the font's own material is used, so `font` must be set in
			// that case.
			return _material != null ? _material : font.material;
		}
		set {
			_material = value;
		}
	}

	public void Init ()
	{
	}

	public override bool Equals (System.Object obj)
	{
		SpriteFontDefinition fontDef = obj as SpriteFontDefinition;
		if ((object)fontDef == null) {
			return false;
		}
		// Return true if the fields match:
		if (!Equals (fontDef)) {
			return false;
		}
		return true;
	}

	public bool Equals (SpriteFontDefinition s)
	{
		if ((object)s == null) {
			return false;
		}
		// Return true if the fields match:
		if (font != s.font) {
			return false;
		}
		if (lineSpacing != s.lineSpacing) {
			return false;
		}
		if (fontSize != s.fontSize) {
			return false;
		}
		return true;
	}

	public override int GetHashCode ()
	{
		// Each field folds in as hash = 31 * hash + field; a null font adds no term.
		int hash = 1;
		int prime = 31;

		hash = prime * hash + fontSize.GetHashCode ();
		hash = prime * hash + lineSpacing.GetHashCode ();
		if (font != null)
			hash = prime * hash + font.GetHashCode ();

		return hash;
	}
}
