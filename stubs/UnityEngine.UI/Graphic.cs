// Stand-in for Unity UI (UnityEngine.UI): Graphic and the graphics (Image, RawImage, Text); they hold what is
// set and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color
		{
			get => m_Color;
			set => m_Color = value;
		}

		/// <summary>
		/// This is only stored here, unlike Unity's Graphic, which also adds the graphic to or
		/// removes it from the set that its raycasters test when this changes.
		/// </summary>
		public virtual bool raycastTarget
		{
			get => m_RaycastTarget;
			set => m_RaycastTarget = value;
		}

		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] bool m_PreserveAspect;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get => m_Sprite;
			set => m_Sprite = value;
		}

		public bool preserveAspect
		{
			get => m_PreserveAspect;
			set => m_PreserveAspect = value;
		}

		public float fillAmount
		{
			get => m_FillAmount;
			set => m_FillAmount = Mathf.Clamp01(value);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get => m_Texture;
			set => m_Texture = value;
		}
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] bool m_BestFit;

		public virtual string text
		{
			get => m_Text;
			set => m_Text = value ?? string.Empty;
		}

		public bool resizeTextForBestFit
		{
			get => m_BestFit;
			set => m_BestFit = value;
		}
	}
}
