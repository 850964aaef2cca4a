/*
 * Builds a character trie over the prepared display names and search texts of SearchItems, and
 * maps each end-of-string node to the items whose text ends there. Display names carry weight 100
 * and search texts weight 1. AddItem only queues items; UpdateIndex indexes them under a lock on
 * the queue, and each search method calls it first. Each of the three searches walks the trie
 * depth-first with explicit stacks, keeps the best score per item and returns items highest score
 * first. FindMinDiff scores by weighted edit distance, FindMaxSubstring by the longest shared run
 * of characters, and FindExactSubsting by the query appearing as a contiguous run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace Evrerel.Interface
{
	// decent implementation of Trie data structure.
	public class SearchIndex
	{
		
		#region singleton stuff
		/// <summary>
		/// Backing field for Instance: null until the first access, and null again after Clear.
		/// </summary>
		static SearchIndex _instance = null;
		public static SearchIndex Instance
		{
			get
			{
				if (_instance == null)
					_instance = new SearchIndex();
				return _instance;
			}
		}

		/// <summary>
		/// Only the static reference is cleared. The next Instance access builds a new empty index,
		/// while code still holding this object keeps its trie, queue and indexed items.
		/// </summary>
		public void Clear()
		{
			_instance = null;
		}

		#endregion

		#region main data
		/// <summary>
		/// Each node's child points to the first node of the next character level, and sibling
		/// links the other nodes with the same parent, so every level is a singly linked list
		/// searched linearly. The root comes from the parameterless constructor, and its character
		/// is never compared, because the searches start at root.getChild().
		/// </summary>
		class TrieNode
		{
			char character;
			TrieNode child, sibling; //siblings are next armys of child

			public TrieNode()
			{
				child = null;
				sibling = null;
			}

			public TrieNode(char aCharacter, string aPrefix)
			{
				character = aCharacter;
				child = null;
				sibling = null;
			}

			public TrieNode(char aCharacter)
			{
				character = aCharacter;
				child = null;
				sibling = null;
			}

			public TrieNode getChild()
			{
				return child;
			}

			/// <summary>
			/// Scans the child list for the first node holding the character; returns null when
			/// there are no children or none matches.
			/// </summary>
			public TrieNode getChild(char character)
			{
				if (child == null)
					return null;
				TrieNode c;
				for (c = getChild(); c != null; c = c.getSibling())
				{
					if (c.getCharacter() == character)
						return c;
				}
				return null;
			}

			public TrieNode getSibling()
			{
				return sibling;
			}

			public void setSibling(TrieNode s)
			{
				sibling = s;
			}

			public char getCharacter()
			{
				return character;
			}

			/// <summary>
			/// With no children, the new node becomes the first child. Otherwise the sibling chain
			/// is walked, and a new node is appended at its tail unless a node with the character
			/// is found on the way. The returned node is where addWord continues with the next
			/// character.
			/// </summary>
			public TrieNode addChild(char aCharacter)
			{
				TrieNode t;
				if (child == null)
				{
					child = new TrieNode(aCharacter);
					t = child;
				}
				else
				{
					t = getChild();
					while (t.getSibling() != null)
					{
						if (t.getCharacter() == aCharacter)
							return t;
						t = t.getSibling();
					}
					t.setSibling(new TrieNode(aCharacter));
				    return t.getSibling();
				}
				return child;
			}
		}

	    /// <summary>
	    /// Pairs an indexed item with its weight. Equality covers both fields, so one item can sit
	    /// at a node twice with different multipliers, while a repeat with the same multiplier is
	    /// absorbed by the HashSet.
	    /// </summary>
	    private struct PrioritySearchItem : IEquatable<PrioritySearchItem>
	    {
	        public int Multiplier;
            public SearchItem Item;

	        public PrioritySearchItem(int multiplier, SearchItem item)
	        {
	            Multiplier = multiplier;
	            Item = item;
	        }

	        public bool Equals(PrioritySearchItem other)
	        {
	            return Item == other.Item && Multiplier == other.Multiplier;
	        }

	        public override bool Equals(object obj)
	        {
	            return obj is PrioritySearchItem && Equals((PrioritySearchItem)obj);
	        }

	        public override int GetHashCode()
	        {
	            return Item.GetHashCode() ^ Multiplier.GetHashCode();
	        }
        
	    }

        TrieNode root;
        /// <summary>
        /// Only nodes present as keys here produce search results.
        /// </summary>
        Dictionary<TrieNode, HashSet<PrioritySearchItem>> wordInfo;
        /// <summary>
        /// Cursor used by addWord during an insertion; it means nothing between calls.
        /// </summary>
        TrieNode curtrie;
        /// <summary>
        /// Filled by AddItem and drained by UpdateIndex.
        /// </summary>
        Queue<SearchItem> searchItemsToAdd;
        /// <summary>
        /// Holds every dequeued item with the counter value it got, including items that IndexItem
        /// skipped, so a repeat enqueue is never indexed twice. The value orders ties in
        /// FindExactSubsting.
        /// </summary>
        Dictionary<SearchItem, int> indexedItems;
        /// <summary>
        /// Scratch field for IndexItem, like resultNode below.
        /// </summary>
        HashSet<PrioritySearchItem> listToAdd;
        TrieNode resultNode;

        #endregion

        #region supportive functions
	    /// <summary>
	    /// Negates CompareTo so that a SortedDictionary using this comparer enumerates the highest
	    /// score first.
	    /// </summary>
	    class DescendingComparer<T> : IComparer<T> where T : IComparable<T>
	    {
            public int Compare(T x, T y)
            {
                return -x.CompareTo(y);
            }
        }

        /// <summary>
        /// Replaces each run of en dashes, parentheses, spaces, slashes or hyphens with one space.
        /// </summary>
        static readonly Regex regexDelim = new Regex(@"[–\(\) \/-]+");
        /// <summary>
        /// Matches a digit next to a non-digit, non-space character in either order. Only one pair
        /// of groups takes part in each match, so the replacement puts a space between the two
        /// characters.
        /// </summary>
        static readonly Regex letterDigitDelim = new Regex(@"(\d)([^\d\s])|([^\d\s])(\d)");
        /// <summary>
        /// Static, so all SearchIndex instances share one insertion order, and it keeps growing
        /// after Clear.
        /// </summary>
        static int counter = 0;

        public SearchIndex()
		{
            root = new TrieNode();
            wordInfo = new Dictionary<TrieNode, HashSet<PrioritySearchItem>>();
            searchItemsToAdd = new Queue<SearchItem>();
            indexedItems = new Dictionary<SearchItem, int>();
		}

		/// <summary>
		/// Inserts the string character by character from the root through addChild. The last node
		/// it returns becomes the wordInfo key in IndexItem.
		/// </summary>
		TrieNode addWord(string word)
		{
            // returns the node for the end of the inserted string 
		    if (string.IsNullOrEmpty(word))
		    {
		        return null;
		    }

			curtrie = root;
			for (int i = 0; i < word.Length; i++)
			{
				curtrie = curtrie.addChild(word[i]);
			}
			return curtrie;
		}

		/// <summary>
		/// Example: "A4-size" becomes "A4 size" after the delimiter pass, "A 4 size" after the
		/// letter-digit pass and "a 4 size" after lowering. Every search prepares its query the
		/// same way, so the query meets the trie on the same terms as the indexed texts.
		/// </summary>
		public static string PrepareString(string input)
		{
			// translate to the lower case
			// be careful when deal with utf-8 characters symbols - like nonlatin languages
            input = regexDelim.Replace(input, " "); // delimiter
            input = letterDigitDelim.Replace(input, "$1$3 $2$4"); //separate numbers from the words
			return input.ToLowerInvariant();
		}

		private void UpdateIndexAll()
		{
		    SearchItem item;
		    while (searchItemsToAdd.Count > 0)
		    {
		        item = searchItemsToAdd.Dequeue();
		        // An item already in indexedItems is dequeued and dropped.
		        if(!indexedItems.ContainsKey(item))
		        {
		            IndexItem(item);
		            // Recorded even when IndexItem returned early for a non-selectable or
		            // non-searchable item.
		            indexedItems.Add(item, counter++);
		        }
		    }
		}

		/// <summary>
		/// Only newly indexed items count toward maxItems; duplicates leave the queue without
		/// counting, so more than maxItems entries may be dequeued.
		/// </summary>
		private void UpdateIndexPartial(int maxItems)
		{
            int itemsIndexed = 0;
            SearchItem item;

            if (searchItemsToAdd.Count > 0)
            {
                while (itemsIndexed < maxItems && searchItemsToAdd.Count > 0)
                {
                    item = searchItemsToAdd.Dequeue();
                    if (!indexedItems.ContainsKey(item))
                    {
                        IndexItem(item);
                        indexedItems.Add(item, counter++);
                        ++itemsIndexed;
                    }
                }
            }
        }

		/// <summary>
		/// Drains the whole queue, so items added with AddItem become findable at the next search.
		/// </summary>
		public void UpdateIndex()
		{
            lock (searchItemsToAdd)
            {
                if (searchItemsToAdd.Count == 0)
                {
                    return;
                }
                else
                {
                    UpdateIndexAll();
                }
            }
        }

        /// <summary>
        /// With more than maxItems queued, only that many new items are indexed, and the rest wait
        /// for a later call.
        /// </summary>
        public void UpdateIndex(int maxItems)
        {
            lock (searchItemsToAdd)
            {
                if (searchItemsToAdd.Count == 0)
                {
                    return;
                }
                else if (searchItemsToAdd.Count > maxItems)
                {
                    UpdateIndexPartial(maxItems);
                }
                else
                {
                    UpdateIndexAll();
                }
            }
        }

	    /// <summary>
	    /// Orders items by the counter value stored when each was dequeued. Both items must be in
	    /// indexedItems, or the dictionary lookup throws.
	    /// </summary>
	    public int SearchItemComparison(SearchItem x, SearchItem y)
	    {
	        return indexedItems[x].CompareTo(indexedItems[y]);
	    }

        /// <summary>
        /// Nothing reaches the trie until UpdateIndex runs.
        /// </summary>
        public void AddItem(SearchItem item)
	    {
            searchItemsToAdd.Enqueue(item);
        }

		/// <summary>
		/// The display name goes in with multiplier 100 and each non-empty search text with
		/// multiplier 1. A display name and a search text that prepare to the same string land
		/// under one node as two entries.
		/// </summary>
		public void IndexItem(SearchItem item)
		{
			if (!item.isSelectable || !item.isSearchable)
				return;

            resultNode = null;
			if (!string.IsNullOrEmpty(item.displayName))
			{
                resultNode = addWord(PrepareString(item.displayName));
                if (!wordInfo.TryGetValue(resultNode, out listToAdd))
				{
                    listToAdd = new HashSet<PrioritySearchItem>();
					wordInfo[resultNode] = listToAdd;
				}
			    listToAdd.Add(new PrioritySearchItem(100, item));
			}
		    // These are fields, so they are reset before the search-text loop.
		    listToAdd = null;
		    resultNode = null;
			for (int i = 0; i < item.searchTexts.Count; i++)
			{
				if (!string.IsNullOrEmpty(item.searchTexts[i]))
				{
                    resultNode = addWord(PrepareString(item.searchTexts[i]));
                    if (!wordInfo.TryGetValue(resultNode, out listToAdd))
					{
                        listToAdd = new HashSet<PrioritySearchItem>();
						wordInfo[resultNode] = listToAdd;
					}
				    listToAdd.Add(new PrioritySearchItem(1, item));
				}
			}
		}
        #endregion
        /// <summary>
        /// Find words with minimum difference
        /// </summary>
        /// <returns>The minimum difference.</returns>
        /// <param name="word">Word.</param>
        /// <param name="resultList">Result list.</param>
        public float FindMinDiff(string word, ref List<SearchItem> resultList)
		{
			// Returns the smallest weighted distance at any visited end node. It returns 100000
			// when the trie is empty and 0 for an empty query. resultList receives every item met
			// at a visited end node, best weight first.
			resultList.Clear();
            if(string.IsNullOrEmpty(word))
            {
                return 0;
            }
			UpdateIndex();
			word = PrepareString(word);

            // Best weight per item; resultSorted holds the same items bucketed by weight so they
            // can be read back in descending order.
            var result = new Dictionary<SearchItem, float>(500);
            var resultSorted = new SortedDictionary<float, HashSet<SearchItem>>(new DescendingComparer<float>());
            HashSet<PrioritySearchItem> tempSearchItems = null;
            HashSet<SearchItem> tempItems = null;
            // A weight is 1/(1+distance) and so is always above 0, which lets every item met pass
            // this threshold.
            int thresholdValue = 0;
            int resultCount = 0;

			//new data stack structure is faster then recursion
			Stack<TrieNode> nodeStack = new Stack<TrieNode>();
			// For each sibling pushed on nodeStack, holds the row depth to resume at.
			Stack<int> indexStack = new Stack<int>();

			
			// Row d holds the cost of the depth-d trie prefix against every query prefix. Rows are
			// created on first need and overwritten when the walk returns to that depth, which
			// works because a depth-first walk keeps each parent row intact.
			List<float[]> m = new List<float[]>();	
			int wordLength = word.Length;

			// Best full-query distance at an end node so far; it drives the pruning and is the
			// return value.
			float thresholdWordDist = 100000;
			TrieNode curMinDistNode = null;

			// A surplus trie character (step from the row above) costs 4, a substitution (diagonal
			// step) 5, and a surplus query character (step from the left) 4.
			float L_diff_cost = 4.0f;
			float L_ins_cost = 4.0f;
			float L_del_cost = 5.0f;

			//declare some ugly data for base case's m matrix array
			m.Add(new float[wordLength + 1]);
			for (int i = 0; i <= wordLength; i++) {
				// Base row: matching against an empty trie prefix costs 4 per query character,
				// e.g. 0, 4, 8, 12 for a three-letter query.
				m [0][i] = i * L_diff_cost;
			}

			char curchar = '\u0000';
			int deep = 1;
			TrieNode curNode = root.getChild();
			if (curNode == null)
				return thresholdWordDist;
			// Popping this null sentinel ends the loop once every pushed sibling has been visited;
			// indexStack gets a matching entry.
			nodeStack.Push(null);
			indexStack.Push(0);

			bool goForward = true; //watchdog
			m.Add (new float[wordLength + 1]);

			TrieNode node1, node2;
			while (goForward) {

				//calc data for current trield
				// column for trie word will be called orizontal
				m[deep][0] = m[deep-1][0] + L_ins_cost;
				// Column 0 is the cost of the trie prefix against an empty query;
				// each level adds the insertion cost.
				curchar = curNode.getCharacter();
				// Columns 1 to wordLength are filled; a match copies the diagonal,
				// otherwise the cheapest of insert, delete and substitute is taken.
				for(int i = 0; i < wordLength; i++)
				{
					// Example: query "cat" against "cut". Row c gives 0 at the "c" column. Row u
					// gives 5 at the "ca" column through the diagonal. Row t copies that 5 into
					// the full-query column, so "cut" scores distance 5 and weight 1/6.
					if (word[i] == curchar) //diff is zero ?
						m[deep][i + 1] = m[deep - 1][i]; // ds[i][j] = ds[i-1][j-1]
					else
						m[deep][i + 1] = Math.Min (m[deep - 1][i + 1] + L_ins_cost, Math.Min (m[deep - 1][i] + L_del_cost, m[deep][i] + L_diff_cost));
				}

                if (wordInfo.TryGetValue(curNode, out tempSearchItems))
                {
                    foreach (var info in tempSearchItems)
                    {
                        var curItem = info.Item;
                        float itemweight = 0;
                        // The score uses the full-query column of the current row. Distance 0
                        // gives 1, distance 4 gives 0.2.
                        float curweight = 1f / (1f + m[deep][wordLength]);
                        if (curweight > thresholdValue)
                        {
                            // if key already exists
                            if (result.TryGetValue(curItem, out itemweight))
                            {
                                //if new result is better then previous
                                if (itemweight < curweight)
                                {
                                    result[curItem] = curweight;

                                    // The item leaves its old bucket, which may be left empty; an
                                    // empty bucket adds nothing when the lists are read out.
                                    resultSorted[itemweight].Remove(curItem);
                                    if (!resultSorted.TryGetValue(curweight, out tempItems))
                                    {
                                        tempItems = new HashSet<SearchItem>();
                                        resultSorted[curweight] = tempItems;
                                    }
                                    tempItems.Add(curItem);
                                }
                            }
                            // if new key
                            else
                            {
                                result[curItem] = curweight;

                                if (!resultSorted.TryGetValue(curweight, out tempItems))
                                {
                                    tempItems = new HashSet<SearchItem>();
                                    resultSorted[curweight] = tempItems;
                                }
                                tempItems.Add(curItem);
                                resultCount++;
                            }
                        }
                    }
                }
                // Only end-of-string nodes tighten the pruning threshold.
                if (wordInfo.ContainsKey(curNode) && m[deep][wordLength] < thresholdWordDist)
                {
                    thresholdWordDist = m[deep][wordLength];
                    curMinDistNode = curNode;
                }
                // The row minimum is the cheapest cost at which this prefix lines up with any
                // query prefix.
                float curval = 100000f;
                for (int i = 0; i <= wordLength; i++)
                {
                    if (m[deep][i] < curval)
                    {
                        curval = m[deep][i];
                    }
                }
                // Prunes a branch when even its best cell is more than 1 above the best full
                // distance so far; siblings are still visited.
                if (curval <= (thresholdWordDist + 1f))
                {
                    node1 = curNode.getChild();
                    node2 = curNode.getSibling();
                }
                else
                {
                    node1 = null;
                    node2 = curNode.getSibling();
                }

                // store and check values
                // two branches
                if (node1 != null && node2 != null)
				{
					// The sibling shares this node's parent row, so it resumes at the same depth.
					nodeStack.Push(node2);
					indexStack.Push(deep);
					curNode = node1;
					deep++;
					if (deep >= m.Count)
					{
						m.Add(new float[wordLength + 1]);
					}
				}
				// the end of trie if
				else if (node1 == null && node2 == null)
				{
					// Resumes at the most recently pushed sibling and its depth; popping the
					// sentinel yields null.
					curNode = nodeStack.Pop();
					deep = indexStack.Pop();
				}
				else // just one branch
				{
					if (node1 != null)
					{
						curNode = node1;
						deep++;
						if (deep >= m.Count)
						{
							m.Add(new float[wordLength + 1]);
						}
					}
					else
					{
						// A sibling stays at the same depth and overwrites this row.
						curNode = node2;
					}	
				}
				// main watchdog
				//we are stack empty
				if (curNode == null)
				{
					goForward = false;
				}
			}

		    // Highest weights come first; order within one weight follows HashSet enumeration.
		    foreach (var key in resultSorted.Keys)
		    {
		        resultList.AddRange(resultSorted[key]);
            }

		    return thresholdWordDist;
		}
		#region Max Substring
		/// <summary>
		/// Finds words with max different substring
		/// </summary>
		/// <param name="words">Words.</param>
		/// <param name="resultList">Result list.</param>
		public void FindMaxSubstring (IEnumerable<string> words, ref List<SearchItem> resultList)
		{
			// Runs the single-word search for each word and keeps only that word's top item with
			// its score. At most one item is returned: one taken from the highest-scoring bucket.
			// Words whose top items tie on score share a bucket.
			resultList.Clear ();
            SortedDictionary<float, HashSet<SearchItem>> resultSorted = new SortedDictionary<float, HashSet<SearchItem>>(new DescendingComparer<float>());
            List<SearchItem> tempResult = new List<SearchItem>();
            HashSet<SearchItem> tempHashSet = null;
            foreach (var w in words)
		    {
                SearchItem curItem;
                float curValue = FindMaxSubstring(w, ref tempResult);
                if (tempResult.Count > 0)
                {
                    curItem = tempResult[0];
                    if (!resultSorted.TryGetValue(curValue, out tempHashSet))
                    {
                        tempHashSet = new HashSet<SearchItem>();
                        resultSorted[curValue] = tempHashSet;
                    }
                    tempHashSet.Add(curItem);
                }
            }
		    if (resultSorted.Keys.Count > 0)
		    {
                var maxKey = resultSorted.Keys.First();
                if (resultSorted[maxKey].Count > 0)
		        {
                    resultList.Add(resultSorted[maxKey].First());
		        }
            }
		}

		/// <summary>
		/// best is the longest run found on the path so far, -1 before any match. deep is the row
		/// of m used for the current node.
		/// </summary>
		private struct MaxSubsringMatchInfo
		{
			public int best;
			public int deep;
		}

		/// <summary>
		/// Finds Items with max length of continous matching substring
		/// </summary>
		/// <returns>The max substring.</returns>
		/// <param name="word">Word.</param>
		/// <param name="resultList">Result list.</param>
		public float FindMaxSubstring(string word, ref List<SearchItem> resultList)
		{
			// Scores each visited end node as best*100 plus 1/max(depth, query length). A longer
			// shared run always outranks a shorter one, and a shallower end node breaks ties once
			// it is deeper than the query length. Returns the top score, or 0 for an empty query,
			// an empty trie or no match.
			resultList.Clear();
		    if (string.IsNullOrEmpty(word))
		    {
		        return 0;
		    }
			UpdateIndex();
			word = PrepareString(word);
            var result = new Dictionary<SearchItem, float>(500);
		    var resultSorted = new SortedDictionary<float, HashSet<SearchItem>>(new DescendingComparer<float>());
            HashSet<PrioritySearchItem> tempSearchItems = null;
            HashSet<SearchItem> tempItems = null;
		    float bestres = 0;
		    int resultCount = 0;

			Stack<TrieNode> nodeStack = new Stack<TrieNode>(200);
			Stack<MaxSubsringMatchInfo> matchInfoStack = new Stack<MaxSubsringMatchInfo>(200);


			// Entry d,i is the length of the shared run ending at the depth-d trie character and
			// query character i; row 0 is all zeros.
			List<int[]> m = new List<int[]>();
			int wordLength = word.Length;

			//declare some ugly data for base case's m matrix array
			m.Add(new int[wordLength]);
			for (int i = 0; i < wordLength; i++)
			{
				m[0][i] = 0;
			}

			char curchar = '\u0000';
			TrieNode curNode = root.getChild();
			if (curNode == null)
				return bestres;
			nodeStack.Push (null);

			TrieNode node1, node2;
			MaxSubsringMatchInfo mInfo = new MaxSubsringMatchInfo{deep = 1, best = -1};
			MaxSubsringMatchInfo curInfo = mInfo;
			matchInfoStack.Push (mInfo);
			bool goForward = true; //watchdog
			m.Add (new int[wordLength]);
			while (goForward)
			{
				mInfo = curInfo;
				//calc data for current trield
				// column for trie word will be called orizontal
				m[mInfo.deep][0] = 0;
				curchar = curNode.getCharacter();
				for (int i = 0; i < wordLength; i++)
				{
					// Example: query "cat" along path "cart". c gives 1, a extends it to 2, r
					// resets to 0, and t gives 1. So best is 2, and the end node at depth 4 scores
					// 200 + 1/4 = 200.25.
					if (word[i] == curchar) 
					{
						if (i > 0)
						{
							m[mInfo.deep][i] = m[mInfo.deep - 1][i-1] + 1;
						}
						else
						{
							m[mInfo.deep][i] = 1;
						}
						// best value is also tracked
						if (m[mInfo.deep][i] > mInfo.best)
							mInfo.best = m[mInfo.deep][i];
					}
					else
					{
						m[mInfo.deep][i] = 0;
					}
				}

			    if (wordInfo.TryGetValue(curNode, out tempSearchItems))
			    {
			        foreach (var info in tempSearchItems)
			        {
			            var curItem = info.Item;
			            float itemweight = 0;
			            float curweight = mInfo.best * 100f + 1f / UnityEngine.Mathf.Max(mInfo.deep, wordLength);
                        // bestres stays 0 during the walk. This admits exactly the paths with at
                        // least one matching character, because best -1 gives a negative score.
                        if (curweight > bestres)
			            {
			                // if key already exists
			                if (result.TryGetValue(curItem, out itemweight))
			                {
			                    //if new result is better then previous
			                    if (itemweight < curweight)
			                    {
			                        result[curItem] = curweight;
                                    resultSorted[itemweight].Remove(curItem);
			                        if (!resultSorted.TryGetValue(curweight, out tempItems))
			                        {
			                            tempItems = new HashSet<SearchItem>();
			                            resultSorted[curweight] = tempItems;
			                        }
                                    tempItems.Add(curItem);
                                }
                            }
                            // if new key
			                else
			                {
                                result[curItem] = curweight;
			                    if (!resultSorted.TryGetValue(curweight, out tempItems))
			                    {
			                        tempItems = new HashSet<SearchItem>();
			                        resultSorted[curweight] = tempItems;
			                    }
                                tempItems.Add(curItem);
                                resultCount++;
                            }
			            }
			        }
			    }

				//check for child's and sibling
				node1 = curNode.getChild();
				node2 = curNode.getSibling();

				// store and check values
				// two branches
				if (node1 != null && node2 != null)
				{
					nodeStack.Push(node2);
					// curInfo still holds the state this node was entered with, which is the right
					// start for its sibling.
					matchInfoStack.Push(curInfo);
					curNode = node1;
					// mInfo carries this node's best down to the child.
					mInfo.deep++;
					if (mInfo.deep >= m.Count)
					{
						m.Add(new int[wordLength]);
					}
					curInfo = mInfo;
				}
				// the end of trie if
				else if (node1 == null && node2 == null)
				{
					curNode = nodeStack.Pop();
					curInfo = matchInfoStack.Pop();
				}
				else // just one branch
				{
					if (node1 != null)
					{
						curNode = node1;
						mInfo.deep++;
						if (mInfo.deep >= m.Count)
						{
							m.Add(new int[wordLength]);
						}
						curInfo = mInfo;
					}
					else
					{
						curNode = node2;
					}	
				}
				// main watchdog
				//we are stack empty
				if (curNode == null)
				{
					goForward = false;
				}




			}
		    foreach (var key in resultSorted.Keys)
		    {
		        resultList.AddRange(resultSorted[key]);
		    }

            if (resultSorted.Keys.Count > 0)
            {
                // Under the descending comparer the first key is the highest score.
                bestres = resultSorted.Keys.First();
            }

            return bestres;
		}
		#endregion

		#region Exact Substring

		/// <summary>
		/// currentMatchIndex is how many leading query characters match the end of the path so far.
		/// hasMatched stays true for the rest of the subtree once the whole query has been seen.
		/// previousWhiteSpace says whether the parent character was whitespace or the path start,
		/// and startedFromWhiteSpace whether the tracked run began there.
		/// </summary>
		private struct ExactMatchInfo
		{
			public bool hasMatched;
			public int currentMatchIndex;
			public bool previousWhiteSpace;
			public bool startedFromWhiteSpace;
		}

		/// <summary>
		/// Length of the longest prefix of word that ends the text word[0..matched) followed by c.
		/// </summary>
		private static int RestartMatchIndex(string word, int matched, char c)
		{
			// Example: word "aab" with 2 matched and c 'a'. k=2 holds, because word[1] is 'a' and
			// "a" equals "a", so "aaa" keeps a run of length 2.
			for (int k = matched; k > 0; k--)
			{
				if (word[k - 1] == c && string.CompareOrdinal(word, 0, word, matched - k + 1, k - 1) == 0)
					return k;
			}
			return 0;
		}

	    public void FindExactSubsting(string word, ref List<SearchItem> result)
		{
			// Collects every searchable item with a prepared text that contains the prepared query
			// as a contiguous run and whose score is positive. The score is Priority plus 1000
			// times the multiplier, with 1000 raised to 10000 when the tracked run began at the
			// start or after whitespace. Example: a display name matched at a word start scores
			// Priority + 1,000,000, and a search text matched mid-word scores Priority + 1000.
			// Equal scores keep indexing order.
			result.Clear();
		    if (string.IsNullOrEmpty(word))
		    {
		        return;
		    }
			UpdateIndex();
			word = PrepareString(word);
			int wordLength = word.Length;
            Dictionary<SearchItem, int> searchResult = new Dictionary<SearchItem, int>(500);

            SortedDictionary<int, HashSet<SearchItem>> searchResultSorted = new SortedDictionary<int, HashSet<SearchItem>>(new DescendingComparer<int>());
            HashSet<PrioritySearchItem> tempSearchItems = null;
            HashSet<SearchItem> tempItems = null;

            Stack<TrieNode> nodeStack = new Stack<TrieNode>(200);
            Stack<ExactMatchInfo> matchInfoStack = new Stack<ExactMatchInfo>(200);
            ExactMatchInfo matchInfo;
		    matchInfo = new ExactMatchInfo
		    {
		        hasMatched = false,
		        currentMatchIndex = 0,
		        previousWhiteSpace = true,
		        startedFromWhiteSpace = false
		    };
			ExactMatchInfo curInfo = matchInfo;

			TrieNode curNode = root.getChild();
			if (curNode == null)
				return;
			nodeStack.Push (null);
		    matchInfoStack.Push(matchInfo);
            TrieNode node1, node2;

            //len(key) == len(max continuous substring of key) <=> full match substring
            //function check if current match is exact substring ( doesn't include context)
            bool goForward = true; //watchdog
		    int thresholdValue = 0; //ignore all results below this threshold
		    int resultCount = 0;
		    SearchItem curItem = null;
            while (goForward)
		    {
                matchInfo = curInfo;
                if (matchInfo.currentMatchIndex == 0)
                {
                    if (matchInfo.previousWhiteSpace)
                    {
                        matchInfo.startedFromWhiteSpace = true;
                    }
                    else
                    {
                        matchInfo.startedFromWhiteSpace = false;
                    }
                }
                // ok match a new continuous letter
                if (!matchInfo.hasMatched && word[matchInfo.currentMatchIndex] == curNode.getCharacter())
                {
                    if (matchInfo.currentMatchIndex == wordLength - 1)
                    {
                        matchInfo.hasMatched = true;
                    }
                    matchInfo.currentMatchIndex++;
                }
                else if (!matchInfo.hasMatched)
                {
                    // On a mismatch the run falls back to the longest query prefix that still ends
                    // here, so overlapping starts are kept. A run restarted at length 1 begins at
                    // this node, so its word-start flag comes from the parent.
                    matchInfo.currentMatchIndex = RestartMatchIndex(word, matchInfo.currentMatchIndex, curNode.getCharacter());
                    matchInfo.startedFromWhiteSpace = matchInfo.currentMatchIndex == 1 && matchInfo.previousWhiteSpace;
                }

                //update data at current node
                if (matchInfo.hasMatched) //full matched substring
                {
                    // Once matched, every end node below also scores, so the query can end
                    // anywhere before the end of the text.
                    if (wordInfo.TryGetValue(curNode, out tempSearchItems))
                    {
                        int resultMultiplier = 1000;
                        if (matchInfo.startedFromWhiteSpace)
                        {
                            //considers that match has more value if start from whitespace
                            resultMultiplier *= 10;
                        }

                        foreach (var info in tempSearchItems)
                        {
                            curItem = info.Item;
                            int itemValue = 0;
                            int curValue = curItem.Priority + (resultMultiplier * info.Multiplier);
                            if (curValue > thresholdValue)
                            {
                                // if key already exists
                                if (searchResult.TryGetValue(curItem, out itemValue))
                                {
                                    //if new result is better then previous
                                    if (itemValue < curValue)
                                    {
                                        searchResult[curItem] = curValue; //rewrite value
                                        searchResultSorted[itemValue].Remove(curItem);
                                        if (!searchResultSorted.TryGetValue(curValue, out tempItems))
                                        {
                                            tempItems = new HashSet<SearchItem>();
                                            searchResultSorted[curValue] = tempItems;
                                        }
                                        tempItems.Add(curItem);
                                    }
                                }
                                // if new key
                                else
                                {
                                    searchResult[curItem] = curValue;
                                    if (!searchResultSorted.TryGetValue(curValue, out tempItems))
                                    {
                                        tempItems = new HashSet<SearchItem>();
                                        searchResultSorted[curValue] = tempItems;
                                    }
                                    tempItems.Add(curItem);
                                    resultCount++;
                                }
                            }
                        }
                    }
                }

                //check for child's and sibling
                node1 = curNode.getChild();
                node2 = curNode.getSibling();

                // store and check values
                // two branches
                if (node1 != null && node2 != null)
                {
                    // The sibling gets the state this node was entered with, and the child gets
                    // the updated state plus whether this node's character was whitespace.
                    matchInfoStack.Push(curInfo);
                    nodeStack.Push(node2);
                    matchInfo.previousWhiteSpace = (curNode == root) ||
                                                   Char.IsWhiteSpace(curNode.getCharacter());
                    //updates before going deeper
                    curInfo = matchInfo;
                    curNode = node1;
                }
                // the end of trie if
                else if (node1 == null && node2 == null)
                {
                    curNode = nodeStack.Pop();
                    curInfo = matchInfoStack.Pop();
                }
                else // just one branch
                {
                    if (node1 != null)
                    {
                        matchInfo.previousWhiteSpace = (curNode == root) ||
                                                       Char.IsWhiteSpace(curNode.getCharacter());
                        curInfo = matchInfo;
                        curNode = node1;
                    }
                    else
                    {
                        curNode = node2;
                    }
                }

                // main watchdog
                //we are stack empty
                if (curNode == null)
                {
                    goForward = false;
                }
		    }

            // A bucket holding several items is sorted by indexing order through
            // SearchItemComparison before being appended.
            foreach (var key in searchResultSorted.Keys)
            {
                if (searchResultSorted[key].Count > 1)
                {
                    var curList = searchResultSorted[key].ToArray();
                    Array.Sort(curList, SearchItemComparison);
                    result.AddRange(curList);
                }
                else
                {
                    result.AddRange(searchResultSorted[key]);
                }
            }
        }
        #endregion
    }
}
