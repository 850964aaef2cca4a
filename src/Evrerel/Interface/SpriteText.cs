/*
 * Renders a text control in Unity through a child TextMesh, first fitting the source string into
 * the control's box. Setting Text, or Update noticing an edit to _text, runs ProcessString2. It
 * measures the string with a GUIStyle from TextGUIStyle, then either hands off to
 * ProcessStringSimple or walks the text one character at a time. That walk makes soft wraps into
 * explicit newlines, shrinks the size when ShouldResizeToFit is set, and cuts the text with "..."
 * when a limit is reached. UpdateMesh then pushes the resulting displayString, font size,
 * alignment, font and color to the TextMesh. With rich text, href ranges are shifted as characters
 * are inserted or removed, turned into rectangles, and hit-tested on click to raise OpenHref.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;


namespace Evrerel.Interface
{
	[Serializable]
	public class SpriteText : Colored
	{
		/// <summary>
		/// Source text as entered; _oldText holds the last value processed, so Update can notice
		/// direct edits to this public field.
		/// </summary>
		public string _text = "Hello World";
		string _oldText = string.Empty;

		public delegate void OnUpdateMeshDelegate();
		public OnUpdateMeshDelegate OnUpdateMesh;
		[HideInInspector]
		public float characterSpacing = 1.0f; // amount of space between characters
		[HideInInspector]
		public float lineSpacing = 1.0f; // amount of space between lines
		protected float lineSpaceSize; // how many pixels up to move down for each newline

		[HideInInspector]
		public float offsetZ = 0.0f;

		public HorizontalAlignment horizontalAlignment;
		
		/// <summary>
		/// When nonzero and ShouldResizeToFit or no vertical limit applies, replaces the control
		/// width (times PixelScale) as the wrap and truncation width in ProcessString2.
		/// </summary>
		float	_expectedWidth;
		
		/// <summary>
		/// When nonzero and ShouldResizeToFit with HasVerticalLimit, replaces the control height as
		/// the vertical limit in ProcessString2.
		/// </summary>
		float	_expectedHeight;
	
		/// <summary>
		/// Set by the TextMaterial setter when the material has an "_Alpha" property; UpdateColor
		/// then also writes the final alpha into the material.
		/// </summary>
		private bool explicitAlpha;

		public SpriteFontDefinition font;

		public bool multiline = false;

		/// <summary>
		/// True limits multiline text to the control height; false drops that limit and lets the
		/// measured height drive DesignSize.y.
		/// </summary>
		public bool HasVerticalLimit = true;

		[HideInInspector]
		public bool isClone;

		[HideInInspector]
		public int tabSize = 4;		// tab size in characters
		/// <summary>
		/// Rebuilt in Init as tabSize spaces; ProcessString2 replaces each tab with it.
		/// </summary>
		protected string tabSpaces = "\t";

	    /// <summary>
	    /// Pairs an index in the plain text with the number of display characters added there;
	    /// PlainIndexToDisplayIndex sums these.
	    /// </summary>
	    protected struct NewlineInsertInfo {
	        public int index;
	        public int charDelta;
	        public NewlineInsertInfo(int idx, int delta) {
	            index = idx;
	            charDelta = delta;
	        }
        }
		/// <summary>
		/// Set when the Simple-mode Text setter processed the string immediately; the next OnLayout
		/// then resets the size, lays out once more and clears it.
		/// </summary>
		protected bool stringContentChanged = true;
		protected string displayString = string.Empty;
		protected List<NewlineInsertInfo> newLineInserts = new List<NewlineInsertInfo>();
		private float _realTextHeight;
		private float _realTextWidth;

	    public float RealTextWidth {
	        get {
	            return _realTextWidth;
	        }
	    }

        protected bool m_hidden;

		protected float totalWidth = 0.0f;
		
		[SerializeField]
		private float characterSize = 1f;
		[SerializeField]
		float _minCharacterSize = 0;

		public string characterSizeTag = string.Empty;

		float _realCharacterSize;
		public float RealCharacterSize {
			get {
				return _realCharacterSize;
			}
			private set {
				// Values under the minimum are dropped and the current size is kept. Example: with
				// min 8 and size 10, setting 7 leaves 10. A real change flags a pending layout.
				if (value < _minCharacterSize) {
					return;
				}
				if (_realCharacterSize != value) {
					_realCharacterSize = value;
					_textNeedsLayout = true;
				}
			}
		}

		public float BaseCharacterSize {
			get {
				return characterSize;
			}
			set {
				characterSize = value;
                // Going through the setter resets any shrink and flags layout if the size changed,
                // unless the new base is under the minimum.
                RealCharacterSize = characterSize;
            }
		}

		[HideInInspector]
		private GameObject textMeshGameObject;

		/// <summary>
		/// Lazily finds the child named "TextMeshObject", or creates it at the local origin on this
		/// object's layer with a middle-centered TextMesh. Reusing an existing child keeps copies
		/// of the object from gaining a second one.
		/// </summary>
		private GameObject TextMeshGameObject {
			get {
				if (textMeshGameObject == null) {
					Transform _textMeshGameObject = transform.Find("TextMeshObject");
					if (_textMeshGameObject == null) {
						textMeshGameObject = new GameObject("TextMeshObject");
						textMeshGameObject.transform.SetParent(transform);
						textMeshGameObject.transform.localPosition = Vector3.zero;
						textMeshGameObject.transform.localRotation = Quaternion.identity;
						textMeshGameObject.layer = gameObject.layer;
						textMeshGameObject.AddComponent<TextMesh>();
						textMesh = (TextMesh)textMeshGameObject.GetComponent(typeof(TextMesh));
						textMesh.anchor = TextAnchor.MiddleCenter;
						textMesh.richText = richText;
					}
					else {
						textMeshGameObject = _textMeshGameObject.gameObject;
					}
				}
				return textMeshGameObject;
			}
		}

		[HideInInspector]
		private TextMesh textMesh;

		/// <summary>
		/// Adds a TextMesh to the child if it has none, anchored middle-center.
		/// </summary>
		private TextMesh TextMesh {
			get {
				if (textMesh == null) {
					textMesh = (TextMesh)TextMeshGameObject.GetComponent(typeof(TextMesh));
					if (textMesh == null) {
						TextMeshGameObject.AddComponent<TextMesh>();
						textMesh = (TextMesh)TextMeshGameObject.GetComponent((typeof(TextMesh)));
						textMesh.anchor = TextAnchor.MiddleCenter;
					}
				}
				return textMesh;
			}
		}

		public bool richText = false;

		public bool RichText
		{
			get { return richText; }
			// Pushes the flag to any existing TextMesh and GUIStyle so rendering and measurement
			// agree; TextGUIStyle also reapplies it on every access.
			set
			{
				richText = value;
				if (textMesh != null)
					textMesh.richText = value;
				if (textGUIStyle != null)
					textGUIStyle.richText = value;
			}
		}

		/// <summary>
		/// is text dependent on resize (based off size of widget), simple=no dependency
		/// </summary>
		[Obsolete("IsSimple is obsolete, use TruncateMode instead")]
		public bool IsSimple = false;

		/// <summary>
		/// Any value other than Simple (as does IsSimple) routes processing to ProcessStringSimple,
		/// which neither wraps nor truncates.
		/// </summary>
		public TruncateMode TruncateMode = TruncateMode.Simple;


		public override void Awake()
		{
			// Resets lineSpacing, seeds the real size from the base size, and flags instances
			// whose name ends in "(Clone)" before the first Text assignment in Init.
			lineSpacing = 1f;
			_realCharacterSize = characterSize;
			if (name.EndsWith("(Clone)")) { isClone = true; }
			Init();
		}

	
		string[] lines;
		
		public virtual void Start() 
		{
			UpdateMesh();
		}

		protected virtual void Init()
		{
			// all tab characters will be replaced with spaces.
			StringBuilder sb = new StringBuilder();
			// Built before Text is first set, because ProcessString2 expands tabs with it.
			for (int i = 0; i < tabSize; i++) { sb.Append(' '); }
			tabSpaces = sb.ToString();
			Text = LocalizeString(_text);
		}

		/// <summary>
		/// If str holds two "%%" markers, the key between the first pair is localized and the
		/// result replaces the whole string, dropping any text outside the markers. Example:
		/// "%%title%%" becomes Localization.Localize("title"); "a %%b" comes back unchanged.
		/// </summary>
		protected string LocalizeString(string str)
		{
			if (str == null) return str;
			int s = 0;
			int p1 = str.IndexOf("%%", s);
			if (p1 == str.Length || p1 == -1) return str;
			int p2 = str.IndexOf("%%", p1 + 2);
			if (p2 == str.Length || p2 == -1) return str;
			var key = str.Substring(p1 + 2, p2 - p1 - 2);
			return Localization.Localize(key);
		}
		
		public void UpdateMesh() 
		{
			// Left and Right move the TextMesh to the matching edge of the control (±size.x/2),
			// where the anchor set below pins the text; Center keeps it at the middle.
			if (horizontalAlignment == HorizontalAlignment.Left) {
				TextMeshGameObject.transform.localPosition = new Vector3(-size.x/2f, 0, 0);

			} else if (horizontalAlignment == HorizontalAlignment.Center) {
					TextMeshGameObject.transform.localPosition = new Vector3(0, 0, 0);

			} else if (horizontalAlignment == HorizontalAlignment.Right) {
					TextMeshGameObject.transform.localPosition = new Vector3(size.x/2f, 0, 0);

			}

			TextMesh.text = displayString;
			
		
			
			// The mesh scale stays fixed at 10 and size is expressed through fontSize instead.
			// Example: real size 12 with PixelScale 2 gives fontSize 24.
			TextMesh.characterSize = 10.0f;
			TextMesh.fontSize = Mathf.FloorToInt(_realCharacterSize * PixelScale);
	
			
			// The cast works because Left, Center and Right are declared in the same order as
			// Unity's TextAlignment values.
			TextMesh.alignment = (TextAlignment)horizontalAlignment;
		
			if (horizontalAlignment == HorizontalAlignment.Left) {
				TextMesh.anchor = TextAnchor.MiddleLeft;

			} else if (horizontalAlignment == HorizontalAlignment.Center) {
					TextMesh.anchor = TextAnchor.MiddleCenter;

			} else if (horizontalAlignment == HorizontalAlignment.Right) {
					TextMesh.anchor = TextAnchor.MiddleRight;

			}
			
			// The font and material are reassigned only when the font changed; font must be
			// non-null here.
			if (TextMesh.font != font.font) {
				TextMesh.font = font.font;

				MeshRenderer meshRenderer = (MeshRenderer)TextMeshGameObject.GetComponent(typeof(MeshRenderer));
				meshRenderer.sharedMaterial = font.material;
			}
		    UpdateColor();
      }

		void UpdateColor()
		{
			if (TextMesh != null) {
			    // Alpha is multiplied by finalAlpha, and the TextMesh and the material's _Alpha
			    // are written only when the color actually differs.
			    finalColor = color;
			    finalColor.a *= finalAlpha;
                if (TextMesh.color != finalColor) {

			        TextMesh.color = finalColor;
			        if(explicitAlpha)
						TextMaterial.SetFloat("_Alpha", finalColor.a);
				}
			}

				
		}

	    /// <summary>
	    /// Expects newLineInserts in ascending index order and adds the delta of every insert at or
	    /// before the index. Example: inserts (5,1) and (12,1) map plain index 10 to 11.
	    /// </summary>
	    public int PlainIndexToDisplayIndex(int plainCharIndex) {
	        int displayIndex = plainCharIndex;
	        for (int i = 0; i < newLineInserts.Count; ++i) {
	            if (newLineInserts[i].index <= plainCharIndex) {
	                displayIndex += newLineInserts[i].charDelta;
	            } else {
	                break;
	            }
	        }
	        return displayIndex;
	    }

		// returns the rendered width of the entire string in pixels, window scaling is taken into account.
		public float GetTextWidth(string str) {
			// The current Text returns the cached layout width; any other string is measured on
			// one line with the current style and divided by PixelScale.
			if (str == Text) {
				return _realTextWidth;
			}
			myContent.text = str;
			return (TextGUIStyle.CalcSize(myContent)).x/PixelScale;
		}

		public float GetTextWidthForCharacterSize(string str, float size) {
			// Zeroes the minimum so the setter accepts any size, measures, then restores both.
			// Each size change also flags a pending layout.
			float prevRealCharacterSize = _realCharacterSize;
			float prevMinCharacterSize = _minCharacterSize;
			_minCharacterSize = 0;
			RealCharacterSize = size;
			myContent.text = str;
			float w = (TextGUIStyle.CalcSize(myContent)).x/PixelScale;
			_minCharacterSize = prevMinCharacterSize;
			RealCharacterSize = prevRealCharacterSize;
			return w;
		}

        /// <summary>
        /// Shared scratch content; after ProcessString2 it holds the final display string, which
        /// HrefHitTest measures.
        /// </summary>
        GUIContent myContent = new GUIContent();
	    GUIContent additionalContent = new GUIContent();

		public virtual void Copy(SpriteText s)
		{
			// Copies layout, color and text settings; the href collection reference is shared with
			// the source before the text is reprocessed.
			offsetZ = s.offsetZ;
			characterSize = s.characterSize;
			lineSpacing = s.lineSpacing;
			lineSpaceSize = s.lineSpaceSize;
			Anchor = s.Anchor;
			horizontalAlignment = s.horizontalAlignment;
			tabSize = s.tabSize;
			color = s.color;
			alpha = s.alpha;
			finalAlpha = s.finalAlpha;
			_text = s.Text;
			_hrefs = s._hrefs;
			ProcessString2(_text);
			m_hidden = s.m_hidden;
		}

        private Vector2 prevSize = Vector2.zero;

		protected void LayoutText() 
		{
			// Works only when a layout is pending, and records the size so OnLayout can notice a
			// later resize.
			if (_textNeedsLayout) {
				ProcessString2(_text);
				UpdateMesh();
				_textNeedsLayout = false;
				prevSize = get_size(true);
            }
		}

	    bool prevShoudlResizeToFit;
	    
		public bool ShouldResizeToFit;
		public override void OnLayout() 
		{
			// A content change or a resize (unless IsSimple) restarts fitting from the base size.
			if (stringContentChanged || (prevSize != get_size(true) && !IsSimple)) {
				RealCharacterSize = BaseCharacterSize;
				_textNeedsLayout = true;
			}
			LayoutText();
			UpdateColor();

            stringContentChanged = false;
		}

		public void SetColor(Color c) 
		{
			if (c != color) {
				// The new color reaches the TextMesh on the next UpdateColor, from OnLayout or
				// UpdateMesh.
				color = c;
			}
		}

		public void SetExpectedWidth(float w)
		{
			if (_expectedWidth == w) return;
			_expectedWidth = w;
			// With a vertical limit the width is only stored and used at the next layout.
			if (!HasVerticalLimit) {
				_textNeedsLayout = true;
			    LayoutText();
			}
		}

		public void SetExpectedWidthAndHeight(float w, float h)
		{
			if (_expectedWidth == w && _expectedHeight == h) return;
			_expectedWidth = w;
			_expectedHeight = h;
		    _textNeedsLayout = true;
		    // Resets to the base size so shrink-to-fit starts over for the new box.
		    RealCharacterSize = BaseCharacterSize;
		    LayoutText();
		}


		
		public void SetFont(Font font)
		{
			// LayoutText only does work if a layout is already pending.
			TextMesh.font = font;
			LayoutText();
		    Resources.UnloadUnusedAssets();
		}
		
		public bool IsHidden()
		{
			return m_hidden;
		}


		


		/// <summary>
		///  only use this is when text isn't depedenant on resize
		/// </summary>
		public virtual string Text
		{
			get { return _text; }
			set
			{
			    // Returns early only when both the field and the last processed value match.
			    // Non-Simple modes lay out now; Simple mode processes and updates the mesh now,
			    // then sets stringContentChanged so OnLayout lays out again at the current size.
			    if (_text == value && _oldText == value) {
			        return;
			    }
					
				_text = value;
				_oldText = _text;
				RealCharacterSize = BaseCharacterSize;
				if (TruncateMode != TruncateMode.Simple || IsSimple) {
					_textNeedsLayout = true;
					LayoutText();
					stringContentChanged = false;
				} else {
					ProcessString2(_text);
					UpdateMesh();
					stringContentChanged = true;
				}
			}
		}

	

		public string DisplayString
		{
			get { return displayString; }
		}

		public void SetAnchor(Control.anchor[] a)
		{
			Anchor = a;
			LayoutText();
		}

		public void SetHorizontalAlignment(HorizontalAlignment a)
		{
			horizontalAlignment = a;
			LayoutText();
		}

		public float CharacterSpacing
		{
			get { return characterSpacing; }
			set
			{
				characterSpacing = value;
				LayoutText();
			}
		}

		public Material TextMaterial
		{
			get { return TextMesh.GetComponent<Renderer>().sharedMaterial; }
			set
			{
				TextMesh.GetComponent<Renderer>().sharedMaterial = value;
				if(value!=null)
				{
					// Records whether the shader exposes "_Alpha" so UpdateColor keeps it in step
					// with the color alpha.
					explicitAlpha = value.HasProperty("_Alpha");
					if(explicitAlpha)
						value.SetFloat("_Alpha", finalColor.a);
				}
				else
				{
					explicitAlpha = false;
				}
			}
		}
		
		protected virtual void Update()
		{
			// Picks up edits made straight to _text, such as from the inspector.
			if (_text != _oldText) {
				Text = _text;
			}

		}
		
		bool _textNeedsLayout;
		GUIStyle textGUIStyle = null;
		
		GUIStyle TextGUIStyle {
			get {
				// Rebuilt from current state on every access so measurements follow the current
				// font, real size, rich text flag and multiline; callers then override alignment
				// and fixed sizes.
				if (textGUIStyle == null) textGUIStyle = new GUIStyle();

		        textGUIStyle.alignment = TextAnchor.MiddleLeft;
		        textGUIStyle.clipping = TextClipping.Overflow;
		        textGUIStyle.fixedHeight = 0;
		        textGUIStyle.fixedWidth = 0;
		        textGUIStyle.font = font.font;
		        textGUIStyle.fontSize = Mathf.FloorToInt(_realCharacterSize * PixelScale);
		        textGUIStyle.fontStyle = TextMesh.fontStyle;
		        textGUIStyle.richText = richText; //text must be richText for href information to be correct, even if mapped tags didn't exist in the original text
		        textGUIStyle.stretchHeight = false;
		        textGUIStyle.stretchWidth = false;
		        textGUIStyle.wordWrap = multiline;
		        return textGUIStyle;
			}
		}

		/// <summary>
		/// Any unlisted value falls back to MiddleLeft.
		/// </summary>
		TextAnchor HorizontalAlignmentToTextAnchor(HorizontalAlignment ha) {
			if (ha == HorizontalAlignment.Left) {
				return TextAnchor.MiddleLeft;
			}
			if (ha == HorizontalAlignment.Center) {
				return TextAnchor.MiddleCenter;
			}
			if (ha == HorizontalAlignment.Right) {
				return TextAnchor.MiddleRight;
			}
			return TextAnchor.MiddleLeft;
		}

	    private StringBuilder displaySB = new StringBuilder();
	    /// <summary>
	    /// Scratch lists reused per call: cursor position of each visible display character,
	    /// display indexes of inserted newlines, and indexes where a trailing space was removed.
	    /// </summary>
	    private List<Vector2> positions = new List<Vector2>();
	    private List<int> addedNewLines = new List<int>();
	    private List<int> removedSpaces = new List<int>();
		
		/// <summary>
		/// force text to show new line characters
		/// </summary>
		protected void ProcessString2(string  str) {
			// Nothing is processed without a font; the non-Simple modes take the simple path.
			if (font == null) {
				return;
			}
			if ((IsSimple) || (TruncateMode != TruncateMode.Simple)) {
				ProcessStringSimple(str);
				return;
			}

			_realTextHeight = 0;
			_realTextWidth = 0;

			_text = str;
			_oldText = _text;		
			if (string.IsNullOrEmpty(str))
			{
				displayString = string.Empty;
				return;
			}		
				
			GUIStyle ts = TextGUIStyle;
			ts.alignment = HorizontalAlignmentToTextAnchor(horizontalAlignment);
				
			// Width limit in GUIStyle pixels; zero means no width limit.
			float w = get_size(false).x;
			if (ShouldResizeToFit || !HasVerticalLimit) {
				if (_expectedWidth != 0) {
					w = (_expectedWidth)*PixelScale;
				}
			}
			// fixedWidth is set only for multiline, so the style wraps at w (wordWrap follows
			// multiline); single-line text is measured unconstrained.
			ts.fixedWidth = multiline ? w : 0;
			ts.fixedHeight = 0;			
		
			
			// lineSpacingL converts GUIStyle line heights into TextMesh line heights. Example:
			// font spacing 1.2 per size unit against the style's 1.0 gives a ratio of 1.2, times
			// TextMesh.lineSpacing. h is divided by it so limits compare in GUIStyle units.
			float tempLineSpacing = font.lineSpacing/font.fontSize;
			float guiLineSpacing = ts.lineHeight/ts.fontSize;
			float ratio = tempLineSpacing/guiLineSpacing;
			float lineSpacingL = ratio * TextMesh.lineSpacing;
			
			
			float h = HasVerticalLimit ? get_size(false).y : 0;
			
			if (ShouldResizeToFit && HasVerticalLimit) {
				if (_expectedHeight != 0) {
					h = (_expectedHeight)*PixelScale;

				}
			}
			h = h/lineSpacingL;

			
			displaySB.Length = 0;

			// replace tab characters with the corresponding number of spaces
			if (str.IndexOf('\t') != -1) {
				str = str.Replace("\t", tabSpaces);
			}

		    string strippedStr = str;
			bool[] tagChars = null;
	        // Non-Unity tags are stripped; tagChars marks characters belonging to the remaining
	        // tags, which are copied through without layout checks, and _hrefs gets the link
	        // ranges.
	        if (richText) {
	            TagProcessing.TagProcessingResult tpRes = TagProcessing.Process(strippedStr);
				tagChars = tpRes.IsTagMapWithoutNonUnityTags;
				_hrefs = tpRes.Hrefs;
				string ns = tpRes.StringWithoutNonUnityTags;
				if (ns != null) {
					strippedStr = ns;
				}
	        }

            myContent.text = strippedStr;
		    Vector2 tsz = ts.CalcSize(myContent);
            tsz.y = ts.CalcHeight(myContent, tsz.x);
		    // Shrink-to-fit: while the measured text overflows the width, or the height when
		    // multiline, each pass lowers the size by one, but not below _minCharacterSize, and
		    // lays out again from the start. It
		    // stops once the text fits, the size is no longer above _minCharacterSize, or it
		    // reaches 1.
		    if ((w != 0 && tsz.x > w || multiline && HasVerticalLimit && tsz.y > h) &&
		        ShouldResizeToFit && _realCharacterSize > _minCharacterSize && _realCharacterSize > 1f) {
                // Example: base 14 with minimum 12.5 recurses at 13, then 12.5, then stops because
                // the size is no longer above the minimum. The recursion receives the tab-expanded
                // string.
                RealCharacterSize = Math.Max(_realCharacterSize - 1f, _minCharacterSize);
                ProcessString2(str);
		        return;
		    }

            positions.Clear();
            addedNewLines.Clear();
            removedSpaces.Clear();
			int ti = 0;
			// Skips leading tag characters so the starting cursor sits on the first visible
			// character; tagChars is non-null only when richText is set.
			if (richText) {
				for (ti = 0; ti < tagChars.Length && tagChars[ti]; ti++)
					/*do nothing*/;
			}
            Rect r = Rect.MinMaxRect(0, 0, tsz.x, tsz.y);
            Vector2 position = ts.GetCursorPixelPosition(r, myContent, ti);
			//character by character display
            char prev = strippedStr[0];
            int prevInd = 0;
            float py0 = position.y;
            int tagDelta = 0;
            displaySB.Append(prev);
            positions.Add(position);
            bool limitReached = false;
            Vector2 cursorPos;
            // Starts from the cursor position at index -1; the minimum x over all lines gives the
            // left edge used for the final width.
            float minLineX = ts.GetCursorPixelPosition(r, myContent, -1).x; // left boarder
            float width = position.x;
            float curLineY = 0f;
			int ind;
			// Runs to Length inclusive so the cursor after the last character still counts toward
			// width before the loop breaks.
			for (ind = 1; ind <= strippedStr.Length; ind++) {

				cursorPos = ts.GetCursorPixelPosition(r, myContent, ind);
                float extendedWidth = cursorPos.x;
			    if (cursorPos.y != curLineY) {
                    // only new line <=> extendedWidth becomes not acurate
                    curLineY = cursorPos.y;
                    // Measuring the prefix that ends at ind gives the x where the previous line
                    // ended, not where the wrapped line starts.
                    additionalContent.text = myContent.text.Substring(0, ind);
                    extendedWidth = ts.GetCursorPixelPosition(r, additionalContent, ind).x;
			    }

			    width = Math.Max(width, extendedWidth);
                minLineX = Math.Min(minLineX, cursorPos.x);

                if (ind == strippedStr.Length) {
                    break;
                }

                if (richText && tagChars[ind]) {
                    // Tag characters pass through; tagDelta counts them so href indexes, which
                    // exclude tags, can be derived from display indexes.
                    displaySB.Append(strippedStr[ind]);
                    ++tagDelta;
                    continue;
                }

			    bool newLineChar = prev == '\n';
				// The cursor changed line without a preceding '\n', which is a soft wrap. Writing
				// an explicit newline gives the TextMesh the same breaks as the measurement.
				bool newLine = cursorPos.y != position.y  && !newLineChar;
				if (newLine) {
					if (char.IsWhiteSpace(prev)) {
                        // remove last whitespace
                        int removePos = displaySB.Length - (ind - prevInd);
                        displaySB.Remove(removePos, 1);
					    removedSpaces.Add(removePos);
                        if (RichText) {
                            FixHrefsForSymbolRemove(displaySB.Length - (ind - prevInd) - tagDelta);
                        }
                        positions.RemoveAt(positions.Count - 1);
                    }
					// insert new line
					displaySB.Append('\n');
                    positions.Add(cursorPos);
                    // Recorded so truncation can step back over it, and href ranges are shifted by
                    // one.
                    addedNewLines.Add(displaySB.Length - 1);
                    if (RichText) {
                        FixHrefsForSymbolInsert(displaySB.Length - 1 - tagDelta);
                    }
                }
                // A whitespace past the right edge is tolerated, since the wrap removes it.
                bool cursorPassedRightBorder = (w != 0 && cursorPos.x > w && !char.IsWhiteSpace(prev));
				bool cursorPassedBottomBorder = (multiline && HasVerticalLimit && cursorPos.y > h);
				if (cursorPassedRightBorder || cursorPassedBottomBorder) {
					limitReached = true;
					break;
				}
				position = cursorPos;
				prev = strippedStr[ind];
				prevInd = ind;
			    displaySB.Append(strippedStr[ind]);
                positions.Add(cursorPos);
			}

			// strings rich text information: start indexes and lengths
	        if (RichText) {
                // recalc y-coordinates
                List<Vector2> poss = new List<Vector2>(positions.Count);
                for (int posInd = 0; posInd != positions.Count; ++posInd) {
                    poss.Add(new Vector2(positions[posInd].x, positions[posInd].y - py0));
                }

                // Positions are made relative to the first character's y, and the text is stripped
                // of tags, so each character index lines up with its entry in positions.
                CalcHrefFrames(poss.ToArray(), Regex.Replace(displaySB.ToString(), @"<[^>]+>", string.Empty));
	        }

			//recalc content length if all was processed
			if (!limitReached) {
				// Even when the loop finished, the whole display string is measured again, because
				// inserted newlines can change its height.
				if (w != 0 || multiline && HasVerticalLimit) {
					myContent.text = displaySB.ToString();
					cursorPos = ts.GetCursorPixelPosition(r, myContent, myContent.text.Length - 1);
					cursorPos.y = ts.CalcHeight(myContent, tsz.x);
					
                    if ((w != 0 && cursorPos.x > w ||
                        multiline && HasVerticalLimit && cursorPos.y > h)) {
							limitReached = true;
					}//else content is fit
				}//else all fits cause both limited are not given
			}

			// Steps back one character at a time until the text plus "..." fits, dropping trailing
			// tag characters and inserted newlines. It then steps forward, adding source
			// characters while they still fit. startIndex tracks the source index matching the
			// display end.
			if (limitReached) {
                //do replacement for control width and height
                ts.alignment = TextAnchor.MiddleLeft;
                int startIndex = ind;
                while (displaySB.Length > 1) {
                    while (richText && startIndex > 1 && tagChars[startIndex - 1]) {
                        displaySB.Remove(displaySB.Length - 1, 1);
                        --startIndex;
                    }
                    if (addedNewLines.Contains(displaySB.Length - 1)) {
                        // This char was new line inserted
                        displaySB.Remove(displaySB.Length - 1, 1);
                        --startIndex;
                    } else if (removedSpaces.Contains(displaySB.Length)) {
                        // this is we need the first removed whitespace
                        ++startIndex;
                    }
                    myContent.text = displaySB.ToString() + "...";
					cursorPos = ts.GetCursorPixelPosition(r, myContent, myContent.text.Length - 1);
                    cursorPos.y = ts.CalcHeight(myContent, tsz.x);
                    if (!(w != 0 && cursorPos.x > w || multiline && HasVerticalLimit && cursorPos.y > h)) {
						break;
                    }
                    displaySB.Remove(displaySB.Length - 1, 1);
					--startIndex;
				}

                // now we should find the correct index for the display string
                for (; startIndex < strippedStr.Length - 1; ++startIndex) {
                    while (richText && startIndex < strippedStr.Length - 1 && tagChars[startIndex]) {
                        displaySB.Append(strippedStr[startIndex]);
                        ++startIndex;
                    }
					myContent.text = displaySB.ToString() + strippedStr[startIndex] + "...";
					cursorPos = ts.GetCursorPixelPosition(r, myContent, myContent.text.Length - 1);
                    cursorPos.y = ts.CalcHeight(myContent, tsz.x);
                    if ((w != 0 && cursorPos.x > w || multiline && HasVerticalLimit && cursorPos.y > h)) {
						break;
					}

                    displaySB.Append(strippedStr[startIndex]);
				}
                displaySB.Append("...");
                ts.alignment = HorizontalAlignmentToTextAnchor(horizontalAlignment);

			}
            string resultStr = displaySB.ToString();
            myContent.text = resultStr;
            tsz.y = ts.CalcHeight(myContent, tsz.x);
            // Height is converted to control units and scaled to TextMesh line spacing. When
            // wrapping, width is the widest line extent capped at w; otherwise it is the natural
            // width.
            _realTextHeight = tsz.y / PixelScale * lineSpacingL;
            float w1 = Math.Min(width - minLineX, w);
            if (ts.fixedWidth != 0) {
                _realTextWidth = w1 / PixelScale;
            } else {
                _realTextWidth = tsz.x / PixelScale;
            }

            // The measured height becomes the design height when height is free or fitted.
            if (!HasVerticalLimit || ShouldResizeToFit) {
		        DesignSize.y = _realTextHeight;
		    }

            displayString = resultStr;
		}

		public Vector2 GetTextSizeSimple(string str) {
			// Returns the unwrapped size in control units with height adjusted for line spacing; a
			// missing font or empty string gives zero.
			if (font == null || string.IsNullOrEmpty(str))
			{
				return Vector2.zero;
			}

		    GUIStyle ts = TextGUIStyle;
		    ts.fixedWidth = 0f;
		    ts.fixedHeight = 0f;

		    float tempLineSpacing = font.lineSpacing / font.fontSize;
		    float guiLineSpacing = ts.lineHeight / ts.fontSize;
		    float ratio = tempLineSpacing / guiLineSpacing;
		    float lineSpacingL = ratio * TextMesh.lineSpacing;

		    myContent.text = str;
		    Vector2 tsz = ts.CalcSize(myContent);
		    tsz.y = ts.CalcHeight(myContent, tsz.x);
		    tsz /= PixelScale;
            tsz.y *= lineSpacingL;
		    return tsz;
		}

		protected void ProcessStringSimple(string str) {
			//validate data
			if (font == null) {
				return;
			}

			_realTextHeight = 0;
			_realTextWidth = 0;
			_text = str;
			_oldText = _text;
			
			if (string.IsNullOrEmpty(str))
			{
				displayString = string.Empty;
				return;
			}
			
			GUIStyle ts = TextGUIStyle;
			ts.fixedWidth = 0;
			ts.fixedHeight = 0;
			
			float emLineSpacing = font.lineSpacing/font.fontSize;
			float guiLineSpacing = ts.lineHeight/ts.fontSize;
			float k = emLineSpacing/guiLineSpacing;
			float lnSpacing = k * TextMesh.lineSpacing;

			string strippedStr = str;
			myContent.text = strippedStr;
		    Vector2 tsz = ts.CalcSize(myContent);
            tsz.y = ts.CalcHeight(myContent, tsz.x);
		    displayString = str;
		    _realTextHeight = tsz.y / PixelScale * lnSpacing;
		    _realTextWidth = tsz.x / PixelScale;

		    if (IsSimple || TruncateMode == TruncateMode.Resize) {
				DesignSize.x = _realTextWidth;
				DesignSize.y = _realTextHeight;
            }
        }

	    public override void OnClick(Vector2 pos) {
	        base.OnClick(pos);
	        // Links are tested only when the last processing produced some.
	        if (_hrefs != null && _hrefs.Count > 0) {
	            HrefHitTest(pos);
	        }
	    }

	    private void HrefHitTest(Vector2 pos) {
	        // Uses the field, not the property, so nothing happens before any measurement. The
	        // click is moved into text space by the gap between control and text size for the
	        // alignment, with y flipped; the last matching href wins.
	        GUIStyle ts = textGUIStyle;
	        if (ts == null) {
	            return;
	        }

	        Vector2 tsz = ts.CalcSize(myContent);
	        tsz.y = ts.CalcHeight(myContent, tsz.x);
	        Rect r = Rect.MinMaxRect(0, 0, tsz.x, tsz.y);
	        Vector2 po = ScreenToLocal(pos);

	        Vector2 sz = get_size(false);
	        if (horizontalAlignment == HorizontalAlignment.Left) {
	            //nothing
	        } else if (horizontalAlignment == HorizontalAlignment.Center) {
	            po.x +=  0.5f * (-sz.x + r.width);
	        } else if (horizontalAlignment == HorizontalAlignment.Right) {
	            po.x += -sz.x + r.width;
	        }
	        po.y += 0.5f*(-sz.y + r.height);
            // invert y correction
	        po.y = r.height - po.y;

            TagProcessing.HrefInfo href = _hrefs.LastOrDefault(hi => hi.Frames.Any(frame => frame.Contains(po)));
            if (href != null) {
                OnOpenHref(href.Href);
            }
        }

        private Vector2 ScreenToLocal(Vector2 pos) {
            // Subtracts get_position() plus half of the screen size minus the control size.
            Vector2 center = get_position() + 0.5f * (new Vector2(Screen.width, Screen.height) - get_size(false));
            return pos - center;
        }

        private void FixHrefsForSymbolInsert(int index) {
	        if (_hrefs == null) {
	            return;
	        }
	        foreach (TagProcessing.HrefInfo hr in _hrefs) {
	            // A newline inserted at or before a link's start shifts it; one inside the range
	            // lengthens it. Example: start 4, length 3; inserting at 5 gives length 4,
	            // inserting at 2 gives start 5.
	            if (index <= hr.Start) {
	                ++hr.Start;
	            } else if (index < hr.Start + hr.Length) {
	                ++hr.Length;
	            }
	        }
	    }

	    private void FixHrefsForSymbolRemove(int index) {
	        if (_hrefs == null) {
	            return;
	        }
	        foreach (TagProcessing.HrefInfo hr in _hrefs) {
	            // Mirror of the insert case: a removal at or before the start moves it back, one
	            // inside shortens the link.
	            if (index <= hr.Start) {
	                --hr.Start;
	            } else if (index < hr.Start + hr.Length) {
	                --hr.Length;
	            }
	        }
	    }

	    private ICollection<TagProcessing.HrefInfo> _hrefs;

        /// <summary>
        /// Builds one rectangle per line a link spans, starting at the position of its first
        /// character and sized by measuring that run. Links starting past the last position get
        /// none. Example: a link over 3..8 that wraps at 6 gets frames for 3..5 and 6..8.
        /// </summary>
        private void CalcHrefFrames(IList<Vector2> positions, string str) {
            if (_hrefs == null) {
                return;
            }
            foreach (TagProcessing.HrefInfo hi in _hrefs) {
                hi.Frames.Clear();

                // calculate frames
                if (hi.Start >= positions.Count) {
                    continue;
                }
                int ind = hi.Start, endInd = hi.Start + hi.Length;
                Vector2 rectOrigin = positions[ind];
                int originInd = ind;
                ++ind;
                // lambda for adding rect to frames
                Action addRect = () => {
                    GUIContent content = new GUIContent {text = str.Substring(originInd, ind - originInd)};
                    Vector2 rectSize = TextGUIStyle.CalcSize(content);
                    Rect r = new Rect(rectOrigin.x, rectOrigin.y, rectSize.x, rectSize.y);
                    hi.Frames.Add(r);
                };

                while (ind < endInd && ind < positions.Count) {
                    Vector2 c = positions[ind];
                    if (c.y != rectOrigin.y) {
                        // new line => new frame
                        addRect();
                        rectOrigin = c;
                        originInd = ind;
                    }
                    ++ind;
                }
                addRect();
            }
        }

        /// <summary>
        /// Raised with the href text when a click lands inside a link's frame.
        /// </summary>
        public event EventHandler<OpenHrefEventsArg> OpenHref;
        protected void OnOpenHref(string href) {
            if (OpenHref != null) {
                OpenHref(this, new OpenHrefEventsArg(href));
            }
        }

		/// <summary>
		/// Declared in the same order as TextAlignment, which the cast in UpdateMesh relies on.
		/// </summary>
		public enum HorizontalAlignment {
			Left,
			Center,
			Right,

		}
    }
}
