using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Raised by IUser.Load/Save with the user and its settings nodes: the general node and the
	/// node of the current application.
	/// </summary>
	public delegate void OnSettingsDelegate(IUser user, JSONNode settingsNode, JSONNode currentAppNode);
}
