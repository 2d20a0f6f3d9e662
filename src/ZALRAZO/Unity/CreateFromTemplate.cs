/*
 * Holds a script file name and target directory; Reset names the file after the game object, e.g.
 * Player gives Player.cs.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Create From Template")]
    public class CreateFromTemplate : MonoBehaviour
    {
        [SerializeField]
        private bool editorAddComponent;

        public string filename = "MonoBehaviour.cs";

        public string directory = "Assets/_/Scripts/";

        void Reset()
        {
            this.filename = gameObject.name + ".cs";
        }
    }
}
