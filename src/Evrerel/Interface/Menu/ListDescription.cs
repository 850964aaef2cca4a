/*
 * Named, read-only view over a list of menu sections. The count, indexer and enumeration all read
 * the list passed to the constructor. That list is kept by reference, so later changes to it show
 * through.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class ListDescription
    {
        private List<SectionDescription> _sections;

        #region Constructor

        public ListDescription(string name, List<SectionDescription> list)
        {
            Name = name;
            _sections = list;
        }

        #endregion

        #region Public member functions

        public string Name { get; private set; }

        public int SectionsCount { get { return _sections.Count; } }

        public SectionDescription this[int index]
        {
            get { return _sections[index]; }
        }

        public IEnumerable<SectionDescription> Sections { get { return _sections; } }

        #endregion
    }
}
