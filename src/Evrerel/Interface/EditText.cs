/*
 * A text input that is drawn either by Unity's immediate-mode GUI or by a native Android edit
 * field reached through AndroidJavaObject; viaGUI chooses the branch in most methods. In GUI mode,
 * OnGUI draws the field into editRect, and Update finds edits by comparing editString with
 * prevString. In native mode, calls go by method name to the Java object created in Init. OnLayout
 * converts the control's centered, y-up position into screen pixels for SetRect.
 * TextChangedMessage is the shared change path: it shows the clear button and hides the
 * placeholder when there is text, then calls OnTextChanged.
 */
using UnityEngine;

namespace Evrerel.Interface {
    public class EditText : Colored {

        public delegate void OnTextChangedDelegate(EditText who, string text);
        public OnTextChangedDelegate OnTextChanged;
        public Button clearButton;
        public SpriteText placeHolder;

        private Rect editRect = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        private string editString = string.Empty;
        private string prevString = string.Empty;
        /// <summary>
        /// Cached scaled size; Update compares it with textSize * PixelScale to notice changes in
        /// scale.
        /// </summary>
        private float textSizeInPixels;
        public float textSize = 20.0f;
        private bool editActive = false;
        private bool viaGUI = false;

        private AndroidJavaObject editText;

        public override void Awake()
        {
            base.Awake();
            Init();
        }

        public void Init() {
            // Search clear button.
            var clearTransform = transform.Find("ClearButton");
            if(clearTransform != null) {
                clearButton = ((Component) clearTransform).GetComponent<Button>();
            }
            if(clearButton != null) {
                clearButton.OnButtonClick = delegate(Button btn) {
                    SetText(string.Empty);
                };
                // Stays hidden until TextChangedMessage sees text.
                clearButton.alpha = 0.0f;
            }
            // Search "PlaceHolder".
            var placeHolderTransform = transform.Find("PlaceHolder");
            if(placeHolderTransform != null) {
                placeHolder = ((Component) placeHolderTransform).GetComponent<SpriteText>();
            }
            if(placeHolder != null) {
                placeHolder.SetActive(true);
            }
            if(viaGUI) {
                editActive = true;
            } else {
                // The native field is created with this object's name; while editText is null,
                // every native-path method returns early.
                editText = new AndroidJavaObject("com.evrerel.unityedittext.EditTextPlugin");
                editText.Call("Init", new object[] { name });
            }

            // Pushes the initial size and color, which requires the native object to exist
            // already.
            SetTextSize(textSize);
            UpdateColor();
        }

        void OnDestroy() {
            if (viaGUI) {
                editActive = false;
            } else {
                if (editText == null)
                    return;
                editText.Call("Destroy");
            }
        }

        public void SetRect(int left, int top, int width, int height) {
            if (viaGUI) {
                editRect = new Rect(left, top, width, height);
            } else {
                if (editText == null)
                    return;
                // The native side takes margins, so right and bottom are the gaps to the screen
                // edges; for example, on a 1080x1920 screen, a rect at 40,100 sized 1000x80 gives
                // margins of 40, 100, 40 and 1740.
                editText.Call("SetMargins", left, top, Screen.width - left - width, Screen.height - top - height);
            }
        }

        public void SetVisibility(bool v) {
            if (viaGUI) {
                editActive = v;
            } else {
                if(editText == null)
                    return;
                editText.Call("SetVisibility", v);
            }
        }

        public void SetTextSize(float textSize) {
            this.textSize = textSize;
            textSizeInPixels = textSize * PixelScale;
            if (!viaGUI) {
                if(editText == null)
                    return;
                // The native field gets the unscaled size; only the GUI path multiplies it by
                // PixelScale.
                editText.Call("SetTextSize", textSize);
            }
        }
        
        public void UpdateColor() {
            // Stored so that Update can detect later changes to color or alpha.
            finalColor = color * finalAlpha;
            if (!viaGUI) {
                if(editText == null)
                    return;
                editText.Call("SetColor", finalColor.r, finalColor.g, finalColor.b, finalColor.a);
            }
        }

        public string GetText() {
            if (viaGUI) {
                return editString;
            } else {
                // Null when the native object is missing, so callers have to handle a null result.
                if(editText == null)
                    return null;
                return editText.Call<string>("GetText");
            }
        }

        public void SetText(string text) {
            if (viaGUI) {
                editString = text;
            } else {
                if(editText == null)
                    return;
                editText.Call("SetText", text);
            }
        }

        public override void OnLayout()
        {
            // Position is the center, with y pointing up from the screen middle, and the corners
            // are converted to a top-left origin; for example, on 1080x1920, center (0,0) and size
            // 400x60 give left 340, top 930, width 400 and height 60.
            Vector2 pos0 = position - size/2.0f;
            Vector2 pos1 = position + size/2.0f;

            SetRect((int)((pos0.x+Screen.width/2.0f)), (int)(Screen.height/2.0f - (pos1.y)),
                    (int)((pos1.x-pos0.x)), (int)((pos1.y-pos0.y)));
        }

        public void Update() {
            if (viaGUI) {
                // GUI mode has no callback, so changes are found by polling once per frame.
                if (prevString != editString) {
                    prevString = editString;
                    TextChangedMessage (editString);
                }
            }
            // For the native field, Backspace is handled here: the selection, or the one character
            // before the caret, is removed and the text is set back with the new caret position.
            if (Input.GetKeyDown(KeyCode.Backspace) && editText != null) {
                var text = GetText();
                if(text.Length > 0) {
                    int selStart = editText.Call<int>("GetSelectionStart");
                    int selEnd = editText.Call<int>("GetSelectionEnd");
                    // The selection ends can arrive reversed; swapping them gives Remove a
                    // positive count.
                    if(selEnd < selStart) {
                        int temp = selEnd;
                        selEnd = selStart;
                        selStart = temp;
                    }
                    if(selStart != selEnd) {
                        // For example, "abcd" with selection 1..3 becomes "ad" with the caret at
                        // 1.
                        text = text.Remove(selStart, selEnd-selStart);
                        editText.Call("SetText", text, selStart);
                    } else if(selStart != 0) {
                        // For example, "abc" with the caret at 2 and no selection becomes "ac"
                        // with the caret at 1; a caret at 0 removes nothing.
                        text = text.Remove(selStart-1, 1);
                        editText.Call("SetText", text, selStart - 1);
                    }
                }
            }
            // Color and size are sent again only when the derived values differ from the last ones
            // pushed.
            if (finalColor != color * finalAlpha) {
                UpdateColor();
            }
            if(textSizeInPixels != textSize * PixelScale) {
                SetTextSize(textSize);
            }
        }

        public void OnGUI() {
            if (viaGUI && gameObject != null && editActive ) {
                // The style is rebuilt on every GUI pass, so it follows the current color and
                // PixelScale.
                GUIStyle textStyle = new GUIStyle();
                textStyle.clipping = TextClipping.Clip;
                textStyle.padding = new RectOffset(0,0,0,2);
                textStyle.alignment = TextAnchor.MiddleLeft;
                textStyle.fontSize = (int) (textSize * PixelScale);
                textStyle.normal.textColor = color;
                GUI.skin.settings.cursorColor = color;

                // TextField returns the edited string, and storing it here is what Update later
                // notices.
                editString = GUI.TextField(editRect, editString, textStyle);
            }
        }

        public void TextChangedMessage(string message)
        {
            // The work is handed to Dispatcher.Add instead of running inline; null and empty both
            // count as no text.
            Dispatcher.Add(delegate {
                if (clearButton != null) {
                    clearButton.alpha = message != null && message.Length > 0 ? 1.0f : 0.0f;
                }
                if (placeHolder != null) {
                    placeHolder.SetActive(message == null || message.Length == 0);
                }
                if (OnTextChanged != null) {
                    OnTextChanged(this, message);
                }
            });
        }
        /// <summary>
        /// Forwards unchanged to TextChangedMessage.
        /// </summary>
        public void TextChangedMessageWin(string message) {
            TextChangedMessage(message);
        }
    }
}
