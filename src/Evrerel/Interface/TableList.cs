/*
 * Shows a two-column key and value table as a scrolling list. UpdateTable stores the data,
 * localizes each key and makes sure there is one TableRow per key, reusing rows from earlier
 * calls. It only sets a reload flag. The row widths and texts are filled in during the next
 * OnLayout, which also runs after an orientation change, then resets the content and scrolls to
 * the first item. CreateItem returns the prebuilt rows in alternating colors, and WillItemDestroy
 * returning false keeps them alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Interface
{
	public class TableList : ListControl
	{
		string[] localizedKeys = new string[0];

		private InfoFigureData _data;

		/// <summary>
		/// Only ever grows, so rows past the current key count are kept for reuse by a later,
		/// longer table.
		/// </summary>
		private List<TableRow> tableRows = new List<TableRow>();

		private bool needsReload;
		private bool needsRelayout;
		private Vector2 prevSize = Vector2.zero;

		public Action OnItemClickAction;

		public TableList()
		{
		}

		public override void Awake()
		{
			base.Awake();

			Orientation.Instance.OrientationChanged+= OnNeedRelayout;
		}

		private void OnDestroy()
		{
			if (!Orientation.HasInstance) return;

			Orientation.Instance.OrientationChanged-=OnNeedRelayout;
		}


		public override int ItemCount(int section)
		{
			return localizedKeys.Length;
		}

		public override float GetItemSpace(int section, int index)
		{
			// Indexing is valid because UpdateTable creates a row for every key before ItemCount
			// can report it.
			return tableRows[index].Height;
		}

		public override Control CreateItem(int section, int index)
		{
			// Even indices get evenRowColor and odd ones get oddRowColor, so index 0 is even and
			// index 3 is odd.
			var tag = (index % 2 == 0) ? "evenRowColor" : "oddRowColor";
			tableRows[index].Colorize(Styles.Instance.ColorByKey(tag));
			return tableRows[index];
		}

		private void OnNeedRelayout()
		{
			needsRelayout = true;
		}
		public override void OnLayout()
		{
			if (needsRelayout || needsReload)
			{
				for (int i = 0; i < localizedKeys.Length; i++)
				{
					// Width and texts are set before ResetContent so the following layout reads
					// row heights after the rows were updated.
					tableRows[i].SetExpectedWidth(size.x);
					// Assumes _data.Values has at least as many entries as _data.Keys.
					tableRows[i].SetTexts(localizedKeys[i],_data.Values[i]);
				}

				ResetContent();
				ScrollToItem(0, 0, false);
				needsRelayout = false;
				needsReload = false;
			}
			base.OnLayout();
		}

		public void UpdateTable(InfoFigureData data)
		{
			_data = data;
			UpdateTable();
		}

		void UpdateTable()
		{
			localizedKeys = new String[_data.Keys.Length];
			for (int i = 0; i < localizedKeys.Length; i++)
			{
				localizedKeys[i] = Localization.Localize(_data.KeyTag(_data.Keys[i]), "infotags");
			}
			needsReload = true;

			// create table cells
			const string prefabName = "Prefabs/Interface/Info/TableRow";
			GameObject prefab = null;

			for (int i = 0; i < localizedKeys.Length; i++)
			{
				// Only missing rows are instantiated, and the prefab is loaded at most once per
				// call.
				if (tableRows.Count <= i)
				{
					if (prefab == null)
						prefab = (GameObject)Resources.Load(prefabName);

					tableRows.Add(GameObject.Instantiate(prefab).GetComponent<TableRow>());
					tableRows[i].gameObject.transform.parent = this.transform;
					// New rows stay hidden until the list places them.
					tableRows[i].SetActive(false);
				}
			}
		}

		public override bool WillItemDestroy(Control ctrl, int section, int index)
		{
			return false;
		}

		public override void OnEnableImplEvrerel()
		{
			clippingPanel.SetActive(true);
			base.OnEnableImplEvrerel();
		}

		public override void OnDisableImplEvrerel()
		{
			clippingPanel.SetActive(false);
			base.OnDisableImplEvrerel();
		}

		public override void OnItemClick(int section, int index)
		{
			if (OnItemClickAction != null)
				OnItemClickAction();
		}
	}
}
