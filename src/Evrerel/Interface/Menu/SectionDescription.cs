using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    /// <summary>
    /// Named group of menu items, in the order given.
    /// </summary>
    public class SectionDescription
    {
        private readonly List<IMenuItem> _items;

        #region Constructor

        public SectionDescription(string name, List<IMenuItem> items)
        {
            Name = name;
            // The list is kept by reference, so later changes to it show through.
            _items = items;
        }

        #endregion

        #region Public member functions

        public string Name { get; private set; }

        public int ItemsCount { get { return _items.Count; } }

        public List<IMenuItem> Items { get { return _items; } }

        public IMenuItem this[int index]
        {
            get { return _items[index]; }
        }
        #endregion
    }
}
