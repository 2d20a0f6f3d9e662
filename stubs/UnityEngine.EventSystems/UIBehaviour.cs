// Stand-in for Unity's UI event system (UnityEngine.EventSystems): UIBehaviour, the base of the UI components,
// whose messages are virtual so the UI classes can add to them.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
