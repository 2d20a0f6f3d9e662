/*
 * Asset holding the snapping permissions as two arrays of name and int id pairs; the permissions
 * manager indexes defaultPermissions first and customPermissions after them.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// The selected snapping permission
    /// </summary>
    public class SnappingPermissionSettings : ScriptableObject
    {
        [Serializable]
        public struct PermissionData
        {
            [SerializeField]
            private string _name;
            [SerializeField, HideInInspector]
            private int _guid;

            public PermissionData(string name)
            {
                _name = name;
                // The id is the int hash of a new Guid, so each call gives a fresh id; the other
                // constructor keeps an existing one.
                _guid = System.Guid.NewGuid().GetHashCode();
            }

            public PermissionData(string name, int guid)
            {
                _name = name;
                _guid = guid;
            }

            public string name
            {
                get { return _name; }
            }

            public int guid
            {
                get { return _guid; }
            }
        }

        public PermissionData[] customPermissions;

        [HideInInspector]
        public PermissionData[] defaultPermissions;
    }
}
