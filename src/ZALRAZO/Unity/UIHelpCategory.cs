/*
 * Category button for the help panel; it adds the description text shown while the button is
 * hovered.
 */
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Unity {
	public class UIHelpCategory : UIAdvancedButton {
		public string description = "Description ici";
	}
}
