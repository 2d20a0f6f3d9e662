/*
 * Lays GridPosition objects onto a surface. It collects the active, enabled ones, from the whole
 * scene or from its children only, and sorts them by name. It copies its grid settings into the
 * GridRaycast and runs its rays. Item i is then moved to hit i and turned to face along the
 * reversed surface normal; items beyond the number of hits are skipped with a warning.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ZALRAZO.Unity
{
	public class GridPositioning : MonoBehaviour
	{
		public enum FindMode { FindAll, FindChildrenOnly }
		
		public int columnCount = 4;
		public int rowCount = 4;
		public float spaceX = 0.1f;
		public float spaceY = 0.1f;
		public GridRaycast gridRaycast;
		public FindMode find;
		List<GridPosition> items = new List<GridPosition>();
		void UpdateItems()
		{
			items.Clear();
			// Stays null only if find holds a value outside FindMode.
			GridPosition[] childs = null;
			switch (find)
			{
				case FindMode.FindAll:
					childs = FindObjectsOfType<GridPosition>();
					break;
				case FindMode.FindChildrenOnly:
					childs = GetComponentsInChildren<GridPosition>();
					break;
			}
			foreach (GridPosition c in childs)
			{
				if (c.gameObject.activeInHierarchy && c.enabled)
					items.Add(c);
			}
			// Names that are numbers, as GridPosition gives them, are compared by value, so "2"
			// sorts before "10"; other names are compared as strings. Item order follows this,
			// not index.
			items.Sort(delegate (GridPosition a, GridPosition b)
			{
				int x, y;
				if (int.TryParse(a.gameObject.name, out x) && int.TryParse(b.gameObject.name, out y))
					return x.CompareTo(y);
				return a.gameObject.name.CompareTo(b.gameObject.name);
			});
		}
		public void UpdatePosition()
		{
			UpdateItems();
			if (gridRaycast)
			{
				gridRaycast.columnCount = columnCount;
				gridRaycast.rowCount = rowCount;
				gridRaycast.spaceX = spaceX;
				gridRaycast.spaceY = spaceY;
				gridRaycast.UpdateRayCast();
				for (int i = 0; i < items.Count; i++)
				{
					// Rays that miss the target add no hit, so there can be fewer hits than items,
					// and hit i need not belong to grid cell i.
					if (i >= gridRaycast.hits.Count)
					{
						Debug.LogWarningFormat("Index {0} is out of range ({1})", i, gridRaycast.hits.Count - 1);
						continue;
					}
					items[i].transform.position = gridRaycast.hits[i].point;
					// Forward is set opposite to the normal, so the item's forward axis points
					// into the surface.
					items[i].transform.forward = gridRaycast.hits[i].normal * -1;
				}
			}
		}
		/// <summary>
		/// Editor reset: picks the first GridRaycast in itself or its children and refreshes the
		/// item list.
		/// </summary>
		void Reset()
		{
			gridRaycast = GetComponentInChildren<GridRaycast>();
			UpdateItems();
		}
	}
}
