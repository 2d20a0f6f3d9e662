/*
 * Empty component with no members beyond those MonoBehaviour provides.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class UltimateRope_Wrapper : MonoBehaviour
    {
    }
}
