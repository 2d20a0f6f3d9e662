/*
 * A decoration entry holding a name, a tag and an active flag. Setting the flag also activates or
 * deactivates this GameObject, so the two stay matched.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    public class ContextualProps : MonoBehaviour
    {
        [SerializeField] private bool _active = false;
        public bool active
        {
            get { return _active; }
            set
            {
                _active = value;
                gameObject.SetActive(value);
            }
        }
        public string decorationName = "Decoration name";
        public string decorationTag = "";
    }
}
