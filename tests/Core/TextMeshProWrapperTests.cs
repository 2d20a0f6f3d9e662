using System;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 013's TextMesh Pro wrappers: a font must be a font asset, and DOText types the text
	/// on the player loop.
	/// </summary>
	public class TextMeshProWrapperTests
	{
		[Fact]
		public void AFontThatIsNotAFontAssetIsRefusedAndDOTextTypesTheText()
		{
			Loop.Fresh();
			TextMeshProUGUI_Wrapper canvas = new GameObject("Caption").AddComponent<TextMeshProUGUI_Wrapper>();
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
	}
}
