/*
 * Moves this object under attach's transform and restores chosen local values that reparenting
 * would otherwise change. It can then place the object directly before or after a given sibling.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
	[AddComponentMenu("ZALRAZO/Parent To")]
    public class ParentTo : ExecuteBehaviour
    {
        public GameObject attach;
        [Validator.Optional]
        public GameObject sibling;
		public bool keepLocalScale = true;
        public bool keepLocalPosition = true;
        public bool keepAnchoredPosition = true;
        public SiblingMode siblingMode = SiblingMode.After;
		
        public override void Execute()
        {
            // RectTransform objects are moved with SetParent and can also keep anchoredPosition3D;
            // plain transforms keep only scale and local position.
            RectTransform rt = GetComponent<RectTransform>();
            if (rt != null)
            {
                Vector3 scale = rt.localScale;
                Vector3 pos = rt.localPosition;
                Vector3 anchored = rt.anchoredPosition3D;
                // Values are captured before reparenting because the engine recomputes local
                // values to keep the object's world placement.
                rt.SetParent(attach.transform);
                if (keepLocalScale) rt.localScale = scale;
                if (keepLocalPosition) rt.localPosition = pos;
                if (keepAnchoredPosition) rt.anchoredPosition3D = anchored;
            }
            else
            {
                Vector3 scale = transform.localScale;
                Vector3 position = transform.localPosition;
                transform.parent = attach.transform;
                if (keepLocalScale) transform.localScale = scale;
                if (keepLocalPosition) transform.localPosition = position;
            }
            if (sibling)
            {
                Transform t = sibling.GetComponent<Transform>();
                // Reordering happens only when the sibling already shares the new parent. With the
                // sibling at index 2, Before sets this object to index 2 and After sets it to 3.
                if (t && t.parent == attach.transform)
                {
                    switch(siblingMode)
                    {
                        case SiblingMode.Before:
                            transform.SetSiblingIndex(t.GetSiblingIndex());
                            break;

                        case SiblingMode.After:
                            transform.SetSiblingIndex(t.GetSiblingIndex() + 1);
                            break;
                    }
                }
            }
        }
    }
}
