// Stand-in for TextMesh Pro (TMPro): the texts (TextMeshPro in the world, TextMeshProUGUI on a canvas), the input
// field and the font and sprite assets; they hold what is set and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public class TMP_SpriteAsset : ScriptableObject
	{
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] string m_text = string.Empty;
		[SerializeField] TMP_FontAsset m_fontAsset;
		[SerializeField] TMP_SpriteAsset m_spriteAsset;
		[SerializeField] float m_fontSize = 36f;
		[SerializeField] bool m_enableAutoSizing;
		[SerializeField] float m_wordSpacing;

		public virtual string text
		{
			get => m_text;
			set => m_text = value;
		}

		public TMP_FontAsset font
		{
			get => m_fontAsset;
			set => m_fontAsset = value;
		}

		public TMP_SpriteAsset spriteAsset
		{
			get => m_spriteAsset;
			set => m_spriteAsset = value;
		}

		public float fontSize
		{
			get => m_fontSize;
			set => m_fontSize = value;
		}

		public bool enableAutoSizing
		{
			get => m_enableAutoSizing;
			set => m_enableAutoSizing = value;
		}

		public float wordSpacing
		{
			get => m_wordSpacing;
			set => m_wordSpacing = value;
		}
	}

	[RequireComponent(typeof(MeshRenderer))]
	public class TextMeshPro : TMP_Text
	{
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		[SerializeField] string m_Text = string.Empty;
		[SerializeField] RectTransform m_TextViewport;

		public string text
		{
			get => m_Text;
			set => m_Text = value ?? string.Empty;
		}

		public RectTransform textViewport
		{
			get => m_TextViewport;
			set => m_TextViewport = value;
		}
	}
}
