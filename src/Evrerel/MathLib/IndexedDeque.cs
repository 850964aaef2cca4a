/*
 * Wraps a deque with stable logical indexes. FirstIndex drops by one on AddFirst and rises on
 * RemoveFirst, so items keep their index as the front changes. For example, after items 0..2, an
 * AddFirst gives the new item index -1; Clear resets FirstIndex to 0.
 */
using Nito.Collections;

namespace Evrerel.MathLib {
	public class IndexedDeque<T> {
		private Deque<T> _deque;
		
		public IndexedDeque() {
			_deque = new Deque<T>();
		}
		
		public T this[int index] {
			get { return _deque[index - FirstIndex]; }
		}
		
		public int FirstIndex { get; private set; }
		
		public int LastIndex {
			get { return FirstIndex + Count - 1; }
		}
		
		public T First { 
			get { return _deque[0]; } 
		}
		
		public T Last { 
			get { return _deque[Count - 1]; } 
		}
		
		public int Count { 
			get { return _deque.Count; } 
		}
		
		public void AddFirst(T item) {
			if (_deque.Count == 0)
				AddLast(item);
			else {
				_deque.AddToFront(item);
				FirstIndex--;
			}
		}
		
		public void RemoveFirst() {
			_deque.RemoveFromFront();
			FirstIndex++;
		}

		public void AddLast(T item) {
			_deque.AddToBack(item);		
		}
		
		public void RemoveLast() {
			_deque.RemoveFromBack();
		}

		public void Clear() {
			_deque.Clear();
			FirstIndex = 0;
		}
	}
}
