using System;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 013's TextMesh Pro wrappers: code that holds a text through the wrapper interfaces
	/// reaches the TextMesh Pro component of the object (added on first use).
	/// </summary>
	public class TextMeshProWrapperTests
	{
		[Fact]
		public void TheTextWrappersForwardTextColourFontAndSizeToTheirTextMeshPro()
		{
			Loop.Fresh();
			GameObject label = new GameObject("Label");
			ITextMeshPro_Wrapper world = label.AddComponent<TextMeshPro_Wrapper>();
			ITextMeshProUGUI_Wrapper canvas = new GameObject("Caption").AddComponent<TextMeshProUGUI_Wrapper>();
			TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();

			world.text = "Valve V12";
			world.color = Color.yellow;
			world.fontSize = 4;
			world.font = font;
			canvas.text = "Open the valve";
			canvas.autoSize = true;
			canvas.wordSpacing = 2;

			TextMeshPro text = label.GetComponent<TextMeshPro>();
			Assert.Equal("Valve V12", text.text);
			Assert.Equal(Color.yellow, text.color);
			Assert.Equal(4f, text.fontSize);
			Assert.Same(font, text.font);
			Assert.Same(label.GetComponent<MeshRenderer>(), world.meshRenderer);
			TextMeshProUGUI caption = canvas.gameObject.GetComponent<TextMeshProUGUI>();
			Assert.Equal("Open the valve", caption.text);
			Assert.True(caption.enableAutoSizing);
			Assert.Equal(2f, caption.wordSpacing);
			Assert.Single(label.GetComponents<TextMeshPro>());
		}

		[Fact]
		public void AFontThatIsNotAFontAssetIsRefusedAndDOTextTypesTheText()
		{
			Loop.Fresh();
			ITextMeshProUGUI_Wrapper canvas = new GameObject("Caption").AddComponent<TextMeshProUGUI_Wrapper>();
			canvas.text = "Hi";

			Assert.Throws<ArgumentException>(() => canvas.font = ScriptableObject.CreateInstance<TMP_SpriteAsset>());
			Assert.Throws<ArgumentException>(() => ((ITextMeshPro_Wrapper)new GameObject("Label").AddComponent<TextMeshPro_Wrapper>()).font = null);
			canvas.DOText("Hello world", 1f);
			Loop.Seconds(0.5f);
			Assert.StartsWith("Hello", canvas.text);
			Assert.NotEqual("Hello world", canvas.text);
			Loop.Seconds(0.6f);
			Assert.Equal("Hello world", canvas.text);
		}

		[Fact]
		public void TheInputFieldWrapperForwardsItsTextAndGreysItsViewportWhenNotInteractable()
		{
			Loop.Fresh();
			GameObject field = Loop.Asleep("Field");
			TMP_InputField input = field.AddComponent<TMP_InputField>();
			input.textViewport = Loop.Child(field, "Text Area", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
			ITextMeshProInputField_Wrapper wrapper = field.AddComponent<TextMeshProInputField_Wrapper>();
			field.SetActive(true);
			Image viewport = input.textViewport.GetComponent<Image>();

			wrapper.text = "1250";
			wrapper.interactable = false;
			Assert.Equal("1250", input.text);
			Assert.False(input.interactable);
			Assert.Equal(input.colors.disabledColor, viewport.color);

			wrapper.interactable = true;
			Assert.Equal(input.colors.normalColor, viewport.color);
		}
	}
}
