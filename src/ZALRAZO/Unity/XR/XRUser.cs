/*
 * Lists four user setups as enum values: Classic, Cave, Rift and Vive.
 */
using ZALRAZO.Unity.XR;
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.License;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils;

namespace ZALRAZO.Unity.XR
{
    public enum XRUser
    {
        Classic,
        Cave,
        Rift,
        Vive,
    }
}
