/*
 * On its first Start, deactivates its GameObject and removes itself, so the object stays hidden
 * and the component does no more work.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UIAutoPopulatePickers : MonoBehaviour
    {
        [SerializeField, Optional]
        UnityEngine.Object _projectFolder;

        void Start()
        {
            gameObject.SetActive(false);
            Destroy(this);
        }
    }
}
#pragma warning restore 649
