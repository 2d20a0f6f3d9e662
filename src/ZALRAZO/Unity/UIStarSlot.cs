/*
 * Scales one star child inside a slot between zero and full size with DOTween. Each call returns
 * its tween wrapped in a Sequence, so callers can chain it.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class UIStarSlot : MonoBehaviour
    {
        RectTransform star;

        private void Awake()
        {
            // GetComponentsInChildren includes the slot's own RectTransform, so the check skips it
            // and the first other one becomes the star.
            var list = new List<RectTransform>(GetComponentsInChildren<RectTransform>());
            foreach (RectTransform rt in list)
            {
                if (rt.transform != transform)
                {
                    star = rt;
                    break;
                }
            }
        }

        public Sequence Show(float duration = .5f)
        {
            Sequence sq = DOTween.Sequence();
            sq.Append(star.DOScale(Vector3.one, duration).SetEase(Ease.OutBack));
            return sq;
        }

        public Sequence Hide(float duration = .5f)
        {
            Sequence sq = DOTween.Sequence();
            sq.Append(star.DOScale(Vector3.zero, duration).SetEase(Ease.OutBack));
            return sq;
        }
    }
}
