/*
 * A MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
    public class Restrooms : MonoBehaviour
    {

    }
}
