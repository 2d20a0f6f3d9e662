using UnityEngine;

namespace ZALRAZO.Unity.XR.UI
{
	/// <summary>
	/// Base of the settings panels of the UI root (UIClassic, UICave, UICaveAdmin, UIController,
	/// UICollaborative). Each time a user has loaded its settings, UIRoot gives that user to
	/// every panel; a panel that takes it (OnLoadSettings returns true) shows its values.
	/// </summary>
	public abstract class UISettings : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		/// <summary>
		/// sender is the user whose settings were loaded. Returns whether this panel took it.
		/// </summary>
		public virtual bool OnLoadSettings(object sender)
		{
			return false;
		}
	}
}
