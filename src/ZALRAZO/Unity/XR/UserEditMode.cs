using UnityEngine;

// ReSharper disable CheckNamespace
namespace ZALRAZO.Unity.XR
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// ExecuteInEditMode makes OnEnable run in the editor without play mode.
    /// </summary>
    [ExecuteInEditMode]
    public sealed class UserEditMode : MonoBehaviour{
		void OnEnable() {
			// GetComponent returns null without an IUser, so this call throws.
			GetComponent<IUser>().CheckLicense();
		}
		
		void OnDisable() {	}
	}
}
