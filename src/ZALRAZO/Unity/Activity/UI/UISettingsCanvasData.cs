/*
 * Base for scene data that the settings canvas finds, when needed, and initializes once.
 */
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI
{
    public abstract class UISettingsCanvasData : MonoBehaviour, IInitable, IGameObject
    {
        public abstract void Init();
    }
}
