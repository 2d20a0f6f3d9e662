using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
	/// <summary>
	/// A value shown as text, e.g. the player's height in the CAVE panel.
	/// </summary>
	[AddComponentMenu("ZALRAZO/UI/UI Value")]
	public class UIValue : MonoBehaviour
	{
		public Text text;

		/// <summary>
		/// Composite format of the value, e.g. "{0:0.00} m".
		/// </summary>
		public string format = "{0:0.00}";

		public void ValueToText(float value)
		{
			if (text == null)
			{
				text = GetComponent<Text>();
			}
			if (text != null)
			{
				text.text = string.Format(format, value);
			}
		}
	}
}
