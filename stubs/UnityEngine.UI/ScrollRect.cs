// Stand-in for Unity UI (UnityEngine.UI): ScrollRect; it holds its content, directions, scrollbars and scroll
// position (0 bottom .. 1 top), which its vertical scrollbar follows.
namespace UnityEngine.UI
{
	public class ScrollRect : EventSystems.UIBehaviour
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] Scrollbar m_HorizontalScrollbar;
		[SerializeField] Scrollbar m_VerticalScrollbar;
		[SerializeField] float m_VerticalNormalizedPosition = 1f;

		public RectTransform content
		{
			get => m_Content;
			set => m_Content = value;
		}

		public bool horizontal
		{
			get => m_Horizontal;
			set => m_Horizontal = value;
		}

		public bool vertical
		{
			get => m_Vertical;
			set => m_Vertical = value;
		}

		public Scrollbar horizontalScrollbar
		{
			get => m_HorizontalScrollbar;
			set => m_HorizontalScrollbar = value;
		}

		public Scrollbar verticalScrollbar
		{
			get => m_VerticalScrollbar;
			set => m_VerticalScrollbar = value;
		}

		/// <summary>
		/// A stored value here, unlike Unity's ScrollRect, which derives it from where the content
		/// sits in the viewport and moves the content when it is set.
		/// </summary>
		public float verticalNormalizedPosition
		{
			get => m_VerticalNormalizedPosition;
			set
			{
				m_VerticalNormalizedPosition = Mathf.Clamp01(value);
				if (m_VerticalScrollbar != null)
					m_VerticalScrollbar.value = m_VerticalNormalizedPosition;
			}
		}
	}
}
