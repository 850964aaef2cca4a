/*
 * A list row button with a main text, an optional comment line, and optional left and right
 * controls beside the text. Awake looks up the Text, Comment and Separator children by name when
 * the inspector left them unset. Setting Left, Right or Comment moves the text's borders:
 * UpdateBorders reserves horizontal room for the side controls, and Comment reserves vertical room
 * while it is shown.
 */
using UnityEngine;

namespace Evrerel.Interface {

public class ListItem : Button {
    // Public.
    public const float HEIGHT = 56.0f;

    // Editor variables.
    [SerializeField] private float _offset;

    [SerializeField] private SpriteText _text;
    [SerializeField] private SpriteText _comment;
    private Control _left  = null;
    private Control _right = null;
    /// <summary>
    /// Left inset of the text and comment, with and without a Left control.
    /// </summary>
    [SerializeField] private float _leftBorderFull = 64.0f;
    [SerializeField] private float _leftBorderEmpty = 16.0f;
    [SerializeField] private Control _separator;

    public override void Awake() {
        base.Awake();
        // Text.
        if(_text == null) {
            _text = this.GetChild<SpriteText>("Text");
        }
        // Comment.
        if(_comment == null) {
            _comment = this.GetChild<SpriteText>("Comment");
        }
        // Separator.
        if(_separator == null) {
            _separator = this.GetChild<Control>("Separator");
        }
        // Update borders.
        UpdateBorders();
    }

    public Control Left {
        get { return _left; }
        set {
            _left = value;
            if(_left != null) {
                // The control is reparented next to _text, so _text must already be resolved
                // (Awake does this) before Left or Right is set.
                _left.transform.parent = _text.transform.parent;
                _left.name = "Left";
                _left.Anchor[0] = anchor.MIN_SIDE;
            }
            UpdateBorders();
        }
    }

    public Control Right {
        get { return _right; }
        set {
            _right = value;
            if(_right != null) {
                _right.transform.parent = _text.transform.parent;
                _right.name = "Right";
                _right.Anchor[0] = anchor.MAX_SIDE;
            }
            UpdateBorders();
        }
    }

    public string Text {
        set {
            // Rich text is turned on for any string containing "color", so inline color tags
            // render; null turns it off.
            _text.RichText = (value != null && value.Contains("color"));
            _text.Text = value;
        }
    }
    
    public string TextColorTag {
        get { return _text.colorTag; }
        set { _text.colorTag = value; }
    }

    public bool IsMultiline {
        get { return _text.multiline; }
        set { _text.multiline = value; }
    }

    public string Comment {
        set {
            bool setActive = !string.IsNullOrEmpty(value);
            _comment.SetActive(setActive);
            _comment.RichText = (value != null && value.Contains("color"));
            _comment.Text = value;
            // For example, a character size of 14 gives a lower border of 16; an empty comment
            // hides the line and resets the border to 0.
            _text.BorderMin.y = setActive ? _comment.BaseCharacterSize + 2.0f : 0.0f;
        }
    }
    
    public string CommentColorTag {
        get { return _comment.colorTag; }
        set { _comment.colorTag = value; }
    }

    public bool HasSeparator {
        get { return _separator != null && _separator.gameObject.activeInHierarchy; }
        set {
            if(_separator != null) {
                _separator.SetActive(value);
            }
        }
    }

    public void UpdateBorders() {
         float left = _left != null ? _leftBorderFull : _leftBorderEmpty;
         // The right border is the Right control's width plus _offset, or 10 when there is none;
         // for example, width 24 and offset 8 give 32.
         float right = GetWidth(_right);
        _text.BorderMin.x = left;
        _comment.BorderMin.x = left;
        _text.BorderMax.x = _comment.BorderMax.x = right;
        if(_separator != null) {
            // The separator is inset by _offset on both sides.
            _separator.BorderMin.x = _separator.BorderMax.x = _offset;
        }
    }

    private float GetWidth(Control control) {
        return control != null ? control.DesignSize.x + _offset : 10.0f;
    }
}

}
