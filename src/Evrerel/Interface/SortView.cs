/*
 * Row of toggle buttons, one per sort option. Apply hides the old buttons, then creates or reuses
 * one CheckBox per item, choosing the left, center or right prefab by position. It lays the
 * buttons out at equal widths across the holder and gives every label the smallest character size
 * found. A click unchecks the previous selection, checks the clicked button and reports its index
 * through OnItemSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Interface
{
    public class SortView : Control
    {
        public delegate void OnItemSelectedDelegate(int index);

        public GameObject sortButtonLeftPrefab;
        public GameObject sortButtonCenterPrefab;
        public GameObject sortButtonRightPrefab;
        /// <summary>
        /// If set, the buttons are parented to this control and sized from it instead of the view
        /// itself.
        /// </summary>
        public Control safeZone;

        private Control _buttonHolder;
        private CheckBox selected;
        public OnItemSelectedDelegate OnItemSelected;

        private bool initDone = false;

        public override void Awake()
        {
            base.Awake();
            ForceInit();
        }

        /// <summary>
        /// Can be called before Awake so that Apply has a holder; repeated calls do nothing.
        /// </summary>
        public void ForceInit()
        {
            if (initDone)
            {
                return;
            }
            _buttonHolder = safeZone ?? this;
            initDone = true;
        }
        
        /// <summary>
        /// These three lists are kept parallel by index: the button, its item key, and the prefab
        /// it was made from.
        /// </summary>
        private List<CheckBox> buttons = new List<CheckBox>();
        private List<string> keys = new List<string>();
        private List<GameObject> buttonPrefabs = new List<GameObject>();

        public void Apply(IEnumerable<string> items, int activeItem)
        {
            // Every button is hidden first, so buttons left over from a longer item list stay
            // hidden.
            foreach (var button in buttons)
            {
                button.SetActive(false);
            }
            // With no items or a missing prefab, every button stays hidden and the selection is
            // unchanged.
            if (items == null
                || sortButtonCenterPrefab == null
                || sortButtonLeftPrefab == null
                || sortButtonRightPrefab == null)
            {
                return;
            }

            string[] items_arr = items.ToArray();
            
            string[] button_titles = items_arr.Select(Localization.Localize).ToArray();

            var title_size_sum = button_titles.Sum(x => x.Length);
            var width = _buttonHolder.DesignSize[0];
            // Each button gets an equal share of the holder's width. For example, a width of 300
            // with three items gives widths of 100 at positions 0, 100 and 200.
            var button_default_width = width / items_arr.Length;
            var height = _buttonHolder.DesignSize[1];
            var button_pos = 0f;
            var i = 0;
            // The labels end up sharing the smallest real character size, capped at this starting
            // value. For example, sizes of 14, 12 and 16 all become 12.
            var min_character_size = 100f;

            List<SpriteText> all_sprite_texts = new List<SpriteText>();
            
            for (int index = 0; index < items_arr.Length; ++index)
            {
                var item = items_arr[index];
                CheckBox button;
                // Buttons are reused by position. A reused button whose shape no longer fits its
                // position is replaced with one made from the right prefab.
                GameObject button_prefab = index == 0
                    ? sortButtonLeftPrefab
                    : (index == items_arr.Length - 1 ? sortButtonRightPrefab : sortButtonCenterPrefab);
                if (i >= buttons.Count)
                {
                    button = GameObject.Instantiate(button_prefab, _buttonHolder.transform).GetComponent<CheckBox>();
                    UIUtils.ColorizeRecursively(button.transform, Styles.Instance.ColorByKey);
                    button.OnButtonClick += ButtonClick;
                    keys.Add(item);
                    buttons.Add(button);
                    buttonPrefabs.Add(button_prefab);
                }
                else if (buttonPrefabs[i] != button_prefab)
                {
                    // The handler is removed and any selection pointing at the old button is
                    // cleared before it is destroyed, so ButtonClick never compares against a
                    // destroyed button.
                    buttons[i].OnButtonClick -= ButtonClick;
                    if (selected == buttons[i])
                    {
                        selected = null;
                    }
                    GameObject.Destroy(buttons[i].gameObject);
                    button = GameObject.Instantiate(button_prefab, _buttonHolder.transform).GetComponent<CheckBox>();
                    UIUtils.ColorizeRecursively(button.transform, Styles.Instance.ColorByKey);
                    button.OnButtonClick += ButtonClick;
                    buttons[i] = button;
                    buttonPrefabs[i] = button_prefab;
                    keys[i] = item;
                }
                else
                {
                    button = buttons[i];
                    keys[i] = item;
                }

                button.SetActive(true);
                // Only the button at activeItem is checked; every other reused button is turned
                // off.
                button.SetOn(activeItem == index);

                // Includes inactive label objects, so every text variant of the button gets the
                // title.
                foreach (var text in button.GetComponentsInChildren<SpriteText>(true))
                {
                    text.Text = button_titles[index];
                    min_character_size = Math.Min(min_character_size, text.RealCharacterSize);
                    all_sprite_texts.Add(text);
                }
                button.BorderMin[0] = button_pos;
                button.DesignSize[0] = button_default_width;
                button.DesignSize[1] = height;
                button_pos += button.DesignSize[0];
                ++i;
            }

            foreach (var sprite_text in all_sprite_texts)
            {
                sprite_text.BaseCharacterSize = min_character_size;
            }

            // An activeItem out of range leaves the previous selection reference as it was.
            if (activeItem >= 0 && activeItem < buttons.Count)
            {
                selected = buttons[activeItem];
            }
        }

        private static void Swap<T>(ref T lhs, ref T rhs)
        {
            T _tmp = lhs;
            lhs = rhs;
            rhs = _tmp;
        }

        private void Switch(Button button)
        {
            Swap(ref button.normalControl, ref button.pressedControl);
            Swap(ref button.normal, ref button.pressed);
        }

        private void ButtonClick(Button who)
        {
            if (selected != null && selected != who)
            {
                selected.SetOn(false);
            }
            // The clicked button becomes the selection, and its position in buttons is the
            // reported index.
            selected = who as CheckBox;
            selected.SetOn(true);
            if (OnItemSelected != null)
            {
                OnItemSelected(buttons.IndexOf(selected));
            }
        }

        public override void OnLayout()
        {
            base.OnLayout();
        }

        private void OnDestroy()
        {
            // Removes the click handlers this view added to its buttons.
            foreach (var button in buttons)
            {
                button.OnButtonClick -= ButtonClick; 
            }
        }
    }
}
