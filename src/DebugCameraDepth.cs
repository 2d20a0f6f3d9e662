/*
 * When Space is pressed, logs the name, enabled flag, hierarchy activity and depth of each loaded
 * Camera. The two public flags can narrow this to cameras that are active in the hierarchy,
 * enabled, or both.
 */
using UnityEngine;

public class DebugCameraDepth : MonoBehaviour
{
    public bool activeOnly;
    public bool enabledOnly;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // FindObjectsOfTypeAll also returns inactive cameras, which is why activity in the
            // hierarchy is tested separately below.
            Camera[] cameraList = Resources.FindObjectsOfTypeAll(typeof(Camera)) as Camera[];
            foreach (Camera camera in cameraList)
            {
                // With activeOnly false every camera passes this test; with it true only cameras
                // active in the hierarchy pass. enabledOnly applies the same rule to
                // camera.enabled.
                if ((!activeOnly) || (activeOnly && camera.gameObject.activeInHierarchy))
                {
                    if ((!enabledOnly) || (enabledOnly && camera.enabled))
                    {
                        Debug.LogFormat("Camera {0} is enabled={1} and active={2} and depth={3}",
                                                                                                        camera.name,
                                                                                                        camera.enabled,
                                                                                                        camera.gameObject.activeInHierarchy,
                                                                                                        camera.depth);
                    }
                }
                
            }
        }
    }
}
