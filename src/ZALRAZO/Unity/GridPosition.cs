/*
 * When the component is added or reset in the editor, renames its object to its 1-based order
 * among all GridPosition components under the parent and takes an index one above any other.
 */
using System.Linq;
using UnityEngine;
namespace ZALRAZO.Unity
{
	public class GridPosition : MonoBehaviour
	{
		int index;
		void Reset()
		{
			int count = 0;
			int maxIndex = -1;
			if (transform.parent)
			{
				var grids = transform.parent.GetComponentsInChildren<GridPosition>().ToList();
				foreach (GridPosition g in grids)
				{
					if (g != this)
					{
						if (g.index > maxIndex)
							maxIndex = g.index;
					}
					count++;
					if (g == this)
						name = count.ToString();
				}
				index = maxIndex + 1;
			}
		}
	}
}
