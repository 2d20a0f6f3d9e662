/*
 * Pops a marker into view, keeps it sized to its distance from the active user, then shrinks and
 * destroys it after a set lifetime. Place builds a DOTween sequence whose two tweens set the
 * creating and destroying flags, and Update rescales only while neither flag is set, so it does
 * not fight the tweens. Kill and Complete act on that sequence and do nothing before Place has
 * run.
 */
using ZALRAZO.Unity.XR;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Helper : MonoBehaviour, ISequence
    {
        Sequence currentSequence;

        bool destroying;
        bool creating;
        public float lifetime = 10f;

        /// <summary>
        /// Scale grows with distance from NotifyManager.instance.activeUser. At 100 units, log10 is
        /// 2, so the scale is 2. Under 10 units the log is below 1 and is clamped to 1, and the
        /// same 1 is used when there is no user.
        /// </summary>
        float scaleFactor
        {
            get
            {
                var factor = 1f;
                var user = NotifyManager.instance.activeUser;
                if (user != null)
                {
                    var distance = Vector3.Distance(transform.position, user.transform.position);
                    factor = Mathf.Max(Mathf.Log10(distance), 1f);
                }
                return factor;
            }
        }

        /// <summary>
        /// Lerp by Time.deltaTime covers a frame-rate dependent fraction of the remaining gap to
        /// the target each frame.
        /// </summary>
        void Update()
        {
            if (!creating && !destroying)
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * scaleFactor, Time.deltaTime);
        }

        /// <summary>
        /// Starts from zero scale and grows to scaleFactor over 0.2 s. It then waits lifetime
        /// seconds, shrinks to zero over 0.2 s and destroys the GameObject.
        /// </summary>
        public void Place(Vector3 hitNormal, Vector3 hitPoint)
        {
            transform.localScale = Vector3.zero;
            var scaleIn = transform.DOScale(Vector3.one * scaleFactor, 0.2f).OnStart(() => creating = true).OnComplete(() => creating = false);
            var scaleOut = transform.DOScale(Vector3.zero, 0.2f).SetDelay(lifetime).OnStart(() => destroying = true).OnComplete(() => Destroy(gameObject));

            currentSequence = DOTween.Sequence();
            currentSequence.Append(scaleIn);
            currentSequence.Append(scaleOut);
        }

        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }
    }
}
