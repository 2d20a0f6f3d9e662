/*
 * Keeps four lazily created ClickDelay indicators under one dynamically created holder object: a
 * left and a right one for the local user, and a left and a right one for a collaborative user.
 * The first read of instance builds the holder and all four indicators from the "ClickDelay"
 * prefab, each hidden and given a fixed replay id. GetClickDelay then picks one by user type and
 * side.
 */
using System;
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{
    public class ClickDelayInstances : MonoBehaviour
    {
        private static ClickDelayInstances _instance = null;

        private ClickDelay _clickDelayUserLeft;
        private ClickDelay _clickDelayUserRight;
        private ClickDelay _clickDelayCollabLeft;
        private ClickDelay _clickDelayCollabRight;

        public static ClickDelayInstances instance
        {
            get { return GetorCreateInstance(); }
        }

        static ClickDelayInstances GetorCreateInstance()
        {
            // Equals(null) also catches a holder that Unity has destroyed; in that case the holder
            // is rebuilt along with four new indicators.
            if (_instance == null || _instance.Equals(null))
            {
                ClickDelayInstances singleton = new GameObject("__DYNAMIC_ClickDelayInstance",
                    typeof(ClickDelayInstances)).GetComponent<ClickDelayInstances>();

                // Must be stored before CreateClickDelay runs, because CreateClickDelay reads
                // instance to find its parent; if it were not yet set, each call would build
                // another holder.
                _instance = singleton;

                if (_instance._clickDelayUserLeft == null)
                {
                    _instance._clickDelayUserLeft = CreateClickDelay("_012_clickDelayUserLeft");
                }
                if (_instance._clickDelayUserRight == null)
                {
                    _instance._clickDelayUserRight = CreateClickDelay("_012_clickDelayUserRight");
                }
                if (_instance._clickDelayCollabLeft == null)
                {
                    _instance._clickDelayCollabLeft = CreateClickDelay("_012_clickDelayCollabLeft");
                }
                if (_instance._clickDelayCollabRight == null)
                {
                    _instance._clickDelayCollabRight = CreateClickDelay("_012_clickDelayCollabRight");
                }
            }
            return _instance;
        }

        public ClickDelay GetClickDelay(IUser user, Side side)
        {
            // Any user that is not a CollaborativeUser gets the local pair, and any side other
            // than Left selects the right indicator.
            return user is CollaborativeUser ? GetCollabClickDelay(side) : GetUserClickDelay(side);
        }

        public ClickDelay GetCollabClickDelay(Side side)
        {
            return side == Side.Left ? _clickDelayCollabLeft : _clickDelayCollabRight;
        }

        public ClickDelay GetUserClickDelay(Side side)
        {
            return side == Side.Left ? _clickDelayUserLeft : _clickDelayUserRight;
        }


        static ClickDelay CreateClickDelay(string replayID)
        {
            // Click delay instanciation
            ClickDelay cd = Instantiate(Pool<GameObject>.Get("ClickDelay")).GetComponent<ClickDelay>();
            cd.name = string.Format("__DYNAMIC_{0}", replayID);

            // Replayid will be found at ClickDelay level
            cd.GetComponent<IReplayable>().replayId = replayID;

            cd.gameObject.SetActive(false);

            cd.transform.SetParent(instance.transform);
            // Scales the spawned prefab to one thousandth of its size relative to the holder.
            cd.transform.localScale = Vector3.one * .001f;



            return cd;
        }
    }
}
