using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// A component doing one action, run once at Start (see <see cref="ParentTo"/>).
    /// </summary>
    public abstract class ExecuteBehaviour : MonoBehaviour
    {
        protected virtual void Start()
        {
            Execute();
        }

        public abstract void Execute();
    }
}
