using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Control that represents a set of pages
    /// </summary>
    public class TabControl : Control 
    {
        // ---

        /// <summary>
        /// Delegate that is called when element is selected
        /// </summary>
        /// <param name="who">Control</param>
        /// <param name="sender">Element that was selected</param>
        public delegate void OnSelectedDelegate(TabControl who, CheckBox sender);

        // ---

        /// <summary>
        /// Action that should be performed when element is selected
        /// </summary>
        public OnSelectedDelegate OnElementSelected;

        /// <summary>
        /// Action that should be performed when element is pressed down
        /// </summary>
        public OnSelectedDelegate OnElementDown;

        /// <summary>
        /// Pages in this container
        /// </summary>
        public Dictionary<string, CheckBox> elements = new Dictionary<string, CheckBox>();

        /// <summary>
        /// Current page
        /// </summary>
        public string Selected;

        /// <summary>
        /// Find elements under this game object in <see cref="Awake()"/>
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // Only direct children with a CheckBox are registered, keyed by their GameObject name.
            // Children with the same name replace each other.
            foreach (Transform tr in transform)
            {
                if (tr == null || tr.gameObject == null)
                {
                    continue;
                }

                CheckBox checkBox = tr.gameObject.GetComponent<CheckBox>();

                if (checkBox == null)
                {
                    continue;
                }

                checkBox.OnButtonDown = OnButtonDown;
                checkBox.OnButtonClick = OnButtonClick;

                elements[checkBox.name] = checkBox;
            }
        }

        /// <summary>
        /// Select element in start
        /// </summary>
        public virtual void Start()
        {
            // Applies a selection set in the inspector after all elements are registered in Awake.
            if (Selected != null)
            {
                SelectElement(Selected);
            }
        }

        /// <summary>
        /// Add element
        /// </summary>
        /// <param name="element">Element to add</param>
        public void AddElement(CheckBox element)
        {
            if (element == null)
            {
                return;
            }

            element.OnButtonDown = OnButtonDown;
            element.OnButtonClick = OnButtonClick;

            // An element with an existing name replaces the old entry. The old one keeps its
            // handlers and its on state.
            elements[element.name] = element;

            // Select first
            if (GetSelected() == null)
            {
                SelectElement(element);
            }
        }

        public void AddElement(CheckBox element, bool addToHierarchy)
        {
            if (addToHierarchy)
            {
                element.transform.parent = transform;
                element.gameObject.SetLayerRecursively(gameObject.layer);
            }
            AddElement(element);
        }

        /// <summary>
        /// Select element
        /// </summary>
        /// <param name="element">Element that should be selected</param>
        public virtual void SelectElement(CheckBox element)
        {
            if (element == null)
            {
                return;
            }

            // The name is stored even for an element not registered here. If it is added later
            // under that name, GetSelected returns it, but its on state is not updated until the
            // next selection.
            Selected = element.name;

            if (!elements.ContainsValue(element))
            {
                return;
            }

            foreach (CheckBox el in elements.Values)
            {
                el.SetOn(element == el);
            }
        }

        /// <summary>
        /// Select element by it's name
        /// </summary>
        /// <param name="elementName">Unique element name</param>
        public virtual void SelectElement(string elementName)
        {
            // The name is stored even when unknown, so Start or a later AddElement can resolve it.
            Selected = elementName;
            if (!elements.ContainsKey(elementName))
            {
                return;
            }

            foreach (CheckBox el in elements.Values)
            {
                el.SetOn(elementName == el.name);
            }
        }

        /// <summary>
        /// Get selected element
        /// </summary>
        /// <returns>Current selected element</returns>
        public CheckBox GetSelected()
        {
            // A null Selected selects nothing, as the dictionary takes no null key.
            return Selected == null || !elements.ContainsKey(Selected) ? null : elements[Selected];
        }

        /// <summary>
        /// Execute OnElementDown
        /// </summary>
        /// <param name="sender">Clicked element</param>
        private void OnButtonDown(Button sender)
        {
            if (OnElementDown != null)
            {
                // Every registered element is a CheckBox, so the cast holds for senders wired up
                // in this class.
                OnElementDown(this, (CheckBox)sender);
            }
        }

        /// <summary>
        /// Buttons event
        /// </summary>
        /// <param name="sender">Clicked button</param>
        private void OnButtonClick(Button sender)
        {
            SelectElement((CheckBox)sender);

            if (OnElementSelected != null)
            {
                OnElementSelected(this, (CheckBox)sender);
            }
        }
    }
}
