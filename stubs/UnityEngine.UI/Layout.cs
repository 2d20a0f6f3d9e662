// Stand-in for Unity UI (UnityEngine.UI): the layout components and Mask; they hold their settings, and no layout
// is computed (rebuilding a layout does nothing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset m_Padding = new RectOffset();

		public RectOffset padding
		{
			get => m_Padding;
			set => m_Padding = value;
		}
	}

	public class VerticalLayoutGroup : LayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField] Vector2 m_Spacing = Vector2.zero;

		public Vector2 cellSize
		{
			get => m_CellSize;
			set => m_CellSize = value;
		}

		public Vector2 spacing
		{
			get => m_Spacing;
			set => m_Spacing = value;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		[SerializeField] float m_PreferredWidth = -1f;

		public bool ignoreLayout
		{
			get => m_IgnoreLayout;
			set => m_IgnoreLayout = value;
		}

		public float preferredWidth
		{
			get => m_PreferredWidth;
			set => m_PreferredWidth = value;
		}
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}

	/// <summary>
	/// Clips nothing here, unlike Unity's Mask, which hides the parts of child graphics outside its
	/// own graphic and has a showMaskGraphic setting.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class Mask : UIBehaviour
	{
	}
}
