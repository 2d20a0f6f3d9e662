/*
 * Swaps this object for a replacer object using a short animation. Play clones the meshes of this
 * object and its direct children into copies held in the hand, tweens them toward the user while
 * shrinking them, then shows the replacer and hides the original. Revert hides the replacer, shows
 * the original again, and tweens the kept copies from the right hand back onto the original's pose
 * before destroying them. The copies stay in _instances between the two calls, and currentSequence
 * holds whichever tween is running, so each call first forces the previous tween to its end.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZALRAZO.Unity
{
    public class ReplaceAnimation : MonoBehaviour, IUserAnimation
    {

        /// <summary>
        /// Object shown in place of this one once Play finishes; it is hidden at Start and again by
        /// Revert.
        /// </summary>
        public GameObject replacer;

        /// <summary>
        /// Mesh-only copies made by Play. They are kept hidden after the pull so Revert can reuse
        /// them, and the list is null when there is nothing to revert.
        /// </summary>
        private List<GameObject> _instances;

        private Sequence currentSequence;

        private void Start()
        {
            replacer.SetActive(false);
        }
        /// <summary>
        /// Builds the pull tween for all copies in two phases. Phase one moves each copy to 0.1
        /// above the hand's origin with zero local rotation over duration/2. Phase two starts when
        /// phase one ends: it shrinks each copy to zero over duration/2 while moving it, over the
        /// full duration, toward the point halfway between the user's foot position and root,
        /// expressed in the right hand's local space. With the default 3, phase one ends at 1.5s
        /// and the whole sequence at 4.5s.
        /// </summary>
        private Sequence Pull(IUser user, float duration = 3f)
        {
            Vector3 localPosition = new Vector3(0f, 0.1f, 0f);
            Vector3 localRotation = Vector3.zero;
            Vector3 middle = Vector3.Lerp(user.footPosition, user.transform.position, 0.5f);
            Vector3 rightHandPosition = user.rightHand.transform.InverseTransformPoint(middle);

            Sequence sequence = DOTween.Sequence();
            // This needs at least one instance. Play does not call this when neither this
            // object nor any child has a MeshRenderer.
            sequence.Append(_instances[0].transform.DOLocalMove(localPosition, duration / 2f).SetEase(Ease.OutExpo));
            sequence.Join(_instances[0].transform.DOLocalRotate(localRotation, duration / 2f, RotateMode.FastBeyond360));
            // Join places each tween at the start time of the last appended one, so every copy
            // moves in parallel with the first.
            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(
                    _instances[i].transform.DOLocalMove(localPosition, duration / 2f).SetEase(Ease.OutExpo));
                sequence.Join(_instances[i].transform.DOLocalRotate(localRotation, duration / 2f, RotateMode.FastBeyond360));
            }

            sequence.Append(_instances[0].transform.DOScale(0f, duration / 2f).SetEase(Ease.OutQuad));
            sequence.Join(_instances[0].transform.DOLocalMove(rightHandPosition, duration).SetEase(Ease.OutExpo));

            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(_instances[i].transform.DOScale(0f, duration / 2f).SetEase(Ease.OutQuad));
                sequence.Join(
                    _instances[i].transform.DOLocalMove(rightHandPosition, duration).SetEase(Ease.OutExpo));
            }

            return sequence;
        }

        /// <summary>
        /// Builds the push tween. Each copy grows to full scale over duration/2, then moves to
        /// parent's local position and rotation while scaling back to zero, so with the default 3
        /// the sequence lasts 3s. The copies must share parent's parent, as Revert arranges, for
        /// that local pose to line up.
        /// </summary>
        private Sequence Push(IUser user, GameObject parent, float duration = 3f)
        {
            Sequence sequence = DOTween.Sequence();


            sequence.Append(_instances[0].transform.DOScale(1f, duration / 2f).SetEase(Ease.OutExpo));
            for (var i = 1; i < _instances.Count; i++)
                sequence.Join(_instances[i].transform.DOScale(1f, duration / 2f).SetEase(Ease.OutExpo));

            sequence.Append(_instances[0].transform
                .DOLocalMove(parent.transform.localPosition, duration / 2f).SetEase(Ease.OutExpo));
            sequence.Join(_instances[0].transform.DOLocalRotate(parent.transform.localRotation.eulerAngles, duration / 2f, RotateMode.FastBeyond360));
            sequence.Join(_instances[0].transform.DOScale(0f, duration / 2f).SetEase(Ease.OutExpo));

            for (int i = 1; i < _instances.Count; i++)
            {
                sequence.Join(_instances[i].transform.DOLocalMove(parent.transform.localPosition, duration / 2f)
                    .SetEase(Ease.OutExpo));
                sequence.Join(_instances[i].transform.DOLocalRotate(parent.transform.localRotation.eulerAngles, duration / 2f, RotateMode.FastBeyond360));
                sequence.Join(_instances[i].transform.DOScale(0f, duration / 2f).SetEase(Ease.OutExpo));
            }

            return sequence;
        }

        /// <summary>
        /// Starts the swap into the hand on the given side. Only direct children that carry a
        /// MeshRenderer themselves are copied; deeper descendants are not scanned. Each copy takes
        /// the source's world pose before it is parented to the hand, and that reparenting keeps
        /// the world pose, so the pull starts from where the prop stood.
        /// </summary>
        public void Play(Side side, IUser user)
        {
            // Forces any running pull or push to its end state before the copy list is rebuilt.
            StopAnimation();

            _instances = new List<GameObject>(transform.childCount);

            // j always equals _instances.Count, so _instances[j] is the copy just added.
            int j = 0;

            for (var i = 0; i < transform.childCount; i++)
            {
                var prop = transform.GetChild(i);

                if (prop.GetComponent<MeshRenderer>() != null)
                {
                    _instances.Add(new GameObject($"{prop.name}(Animation)"));
                    _instances[j].transform.position = prop.position;
                    _instances[j].transform.rotation = prop.rotation;
                    _instances[j].transform.parent = user.GetHand(side).transform;

                    // The copy is expected to end up with a MeshRenderer, which the next line
                    // reads.
                    Copycat.CopyMeshFromTo(prop.gameObject, _instances[j]);

                    _instances[j].GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;

                    // Removes any script components from the copy so that it only renders.
                    foreach (var c in _instances[j].GetComponents<MonoBehaviour>()) Destroy(c);

                    j++;
                }
            }

            if (GetComponent<MeshRenderer>() != null)
            {
                _instances.Add(new GameObject($"{transform.name}(Animation)"));
                _instances[j].transform.position = transform.position;
                _instances[j].transform.rotation = transform.rotation;
                _instances[j].transform.parent = user.GetHand(side).transform;

                Copycat.CopyMeshFromTo(gameObject, _instances[j]);

                _instances[j].GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;

                foreach (var c in _instances[j].GetComponents<MonoBehaviour>()) Destroy(c);
                j++;
            }

            // With no meshes to animate, the swap happens at once and Revert has nothing to push
            // back.
            if (_instances.Count == 0)
            {
                _instances = null;
                replacer.SetActive(true);
                gameObject.SetActive(false);
                return;
            }

            Sequence sequence = Pull(user);
            currentSequence = sequence;
            // Copies are hidden rather than destroyed so Revert can animate them back.
            sequence.OnComplete(() =>
            {
                replacer.SetActive(true);
                gameObject.SetActive(false);
                for (var i = 0; i < _instances.Count; i++) _instances[i].gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Undoes Play. The original reappears at once; if copies exist, they jump to the right
        /// hand and are pushed back over the original, then destroyed.
        /// </summary>
        public void Revert(Side side, IUser user)
        {
            StopAnimation();

            replacer.SetActive(false);
            gameObject.SetActive(true);
            if (_instances != null)
            {
                for (int j = 0; j < _instances.Count; j++)
                {
                    _instances[j].gameObject.SetActive(true);
                    // Putting the copies under the original's parent places them in the same space
                    // as the local pose that Push targets.
                    _instances[j].transform.parent = transform.parent;
                    _instances[j].transform.position = user.rightHand.transform.position;
                }

                Sequence sequence = Push(user, gameObject);
                sequence.OnComplete(() =>
                {
                    // Setting _instances to null after the copies are destroyed marks that nothing
                    // is left to revert.
                    for (var i = 0; i < _instances.Count; i++)
                    {
                        Destroy(_instances[i]);
                    }

                    _instances = null;
                });

                currentSequence = sequence;
            }
        }

        private void StopAnimation()
        {
            if (currentSequence != null)
            {
                currentSequence.Complete();
            }
        }
    }
}
