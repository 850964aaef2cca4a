/*
 * Describes one entry in a searchable tree: overridable properties hold its naming, texts, image
 * and flags, and an item may own a child SearchTab. AddChildren attaches that tab and links it to
 * the given parent. ThisAndChildren lazily yields the item followed by the direct items of its
 * tab, one level deep only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public class SearchItem
	{
		private SearchTab _children;
        public virtual int Priority { get; set; }
		public virtual string name { get; set; }
		public virtual string displayName { get; set; }
        public virtual string original { get; set; }
		public virtual string comment { get; set; }
		public virtual IList<string> searchTexts { get; set; }
        public virtual Texture itemImage { get; set; }

        public virtual bool isAccessible { get; set; }

        public virtual bool isSelectable { get; set; }

        public virtual bool isSearchable { get; set; }

        public virtual object optionalParam { get; set; }

        public SearchTab Children {
			get { return _children; }
		}

		public bool HasChildren {
			get { return _children != null; }
		}

		public SearchTab AddChildren(SearchTab children, SearchTab parent)
		{
			_children = children;
            // The children argument must not be null, because its Parent is set right away.
            _children.Parent = parent;
			return _children;
		}

        public IEnumerable<SearchItem> ThisAndChildren {
            get {
                yield return this;
                if (Children != null) {
                    foreach(var item in Children.Items) {
                        yield return item;
                    }
                }
            }
        }
	}
}
