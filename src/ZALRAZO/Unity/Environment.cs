/*
 * Holds a shared constant file name for revision data and nothing else.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class Environment
    {
        public const string REVISIONS_FILENAME = "revisions.json";
    }
}
