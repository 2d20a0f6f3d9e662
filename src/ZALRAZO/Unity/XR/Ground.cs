/*
 * Each frame, sets this object's local y to minus the height of the IUser found on userReference
 * at Start, so the ground sits that far below its parent's origin. If no IUser is found, a warning
 * is logged and the object is never moved.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
public class Ground : MonoBehaviour {

    public GameObject userReference;
    IUser user;

	// Use this for initialization
	void Start () {
        user = userReference.GetComponent<IUser> ();
        if(user == null)
        {
            Debug.LogWarning("No IUser found in reference {0}", userReference);
        }
	}

    // Update is called once per frame
    void Update()
    {
        if(user != null)
        {
            Vector3 position = transform.localPosition;
            // For example, a height of 1.7 puts the ground at local y -1.7, and local x and z keep
            // their values.
            position.y = -user.height;
            transform.localPosition = position;
        }
    }
}
}
