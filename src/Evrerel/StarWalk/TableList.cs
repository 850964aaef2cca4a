/*
 * Shows a two-column list of key and value strings in reusable TableRow instances. UpdateTable
 * stores the data and makes sure enough rows exist. The next OnLayout pushes texts and widths into
 * the rows and rebuilds the list content, which it also does on any size change.
 */
namespace Evrerel.StarWalk
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;

	using Evrerel;
	using Evrerel.Interface;


	public class TableList: ListControl 
	{
		List<TableRow> tableRows = new List<TableRow>();
		public TableList(): base()
		{
		}

		public override int ItemCount(int section)
		{
			// The section is ignored, and UpdateTable must have run first because tableKeys is
			// null until then.
			return tableKeys.Count;
		}

		public override float GetItemSpace(int section, int index) 
		{
			return tableRows[index].Height;
		}

		public override Control CreateItem(int section, int index) 
		{
			// Rows alternate colours: index 0 gets evenRowColor and index 1 gets oddRowColor.
			var colorString = index % 2 != 0 ? "oddRowColor":"evenRowColor";
			tableRows[index].Colorize(Styles.Instance.ColorByKey(colorString));

			return tableRows[index];
		}

		private List<string> tableKeys, tableValues;
		private bool needsReload = false;
		public override void OnLayout()
		{
			if(tableKeys == null)
				return;
			
			// to update width later
			for(int i=0; i<tableKeys.Count; i++)
			{
				// Texts and widths are applied before ResetContent, so the Height that
				// GetItemSpace reads reflects the current text and width.
				tableRows[i].SetExpectedWidth(size.x);
				tableRows[i].SetTexts(tableKeys[i], tableValues[i]);
			}

			if(needsReload)
			{
				ResetContent();
				needsReload = false;
			}
			

			if(prevSize != size)
			{
				prevSize = size;
				ResetContent();
				// A size change also scrolls back to the first item.
				ScrollToItem(0, 0);
			}
			
			base.OnLayout();
		}

		Vector2 prevSize = Vector2.zero;

		/// <summary>
		/// keys and values must have the same length, since OnLayout indexes both by key count.
		/// Rows are only added here, never removed.
		/// </summary>
		public void UpdateTable(List<string> keys, List<string> values)
		{
			tableKeys = keys;
			tableValues = values;
			needsReload = true;

			var prefabPath = "Prefabs/Interface/Info/TableRow";
			GameObject rowPrefab = null;
			for(int i=0; i<tableKeys.Count; i++)
			{
				if(tableRows.Count <= i)
				{
					if(rowPrefab == null)
						rowPrefab = (GameObject) Resources.Load(prefabPath);
					// The prefab is loaded at most once per call, and only when a new row is
					// needed.
					tableRows.Add( GameObject.Instantiate(rowPrefab).GetComponent<TableRow>() );
					tableRows[i].gameObject.transform.parent = transform;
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

		public Action OnItemClickAction;
		public override void OnItemClick(int section, int index)
		{
			if(OnItemClickAction != null)
				OnItemClickAction();
		}
	}
}
