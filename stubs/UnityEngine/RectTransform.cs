// Stand-in for the Unity engine (UnityEngine): RectTransform, the UI rectangle; it holds anchors, pivot and size,
// and keeps anchoredPosition and localPosition in agreement with the parent's rectangle.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		RectTransform() { }

		Rect ParentRect => parent is RectTransform p ? p.rect : Rect.zero;

		// The point of the parent's rectangle that anchoredPosition is measured from.
		Vector2 AnchorReference
		{
			get
			{
				Rect parentRect = ParentRect;
				Vector2 anchor = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
				return parentRect.min + Vector2.Scale(parentRect.size, anchor);
			}
		}

		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorReference;
			set
			{
				Vector2 p = AnchorReference + value;
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z);
			set
			{
				Vector2 p = AnchorReference + new Vector2(value.x, value.y);
				localPosition = new Vector3(p.x, p.y, value.z);
			}
		}

		public Vector2 anchorMin
		{
			get => m_AnchorMin;
			set { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; }
		}

		public Vector2 anchorMax
		{
			get => m_AnchorMax;
			set { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; }
		}

		public Vector2 pivot
		{
			get => m_Pivot;
			set { Vector2 a = anchoredPosition; m_Pivot = value; anchoredPosition = a; }
		}

		public Vector2 sizeDelta
		{
			get => m_SizeDelta;
			set => m_SizeDelta = value;
		}

		// The rectangle in local space, around the pivot.
		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
				return new Rect(-Vector2.Scale(m_Pivot, size), size);
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}
	}
}
