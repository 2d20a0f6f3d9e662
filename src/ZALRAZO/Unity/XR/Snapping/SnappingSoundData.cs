/*
 * Gives value equality to three arrays of clip name strings. Equals compares each pair of arrays
 * by nullness, then length, then element by element. GetHashCode combines a hash of each non-null
 * array's contents, so two values that Equals treats as equal hash the same.
 */
using System;

namespace ZALRAZO.Unity.XR.Snapping
{
    [Serializable]
    public struct SnappingSoundData : IEquatable<SnappingSoundData>
    {
        public string[] grabClips;
        public string[] releaseClips;
        public string[] snapClips;

        /// <summary>
        /// Returns false for null or for any boxed object that is not a SnappingSoundData, and
        /// otherwise unboxes it and compares by value.
        /// </summary>
        public override bool Equals(Object obj)
        {
            return obj is SnappingSoundData && Equals((SnappingSoundData)obj);
        }

        public bool Equals(SnappingSoundData ssd)
        {
            var equalGrabClips = true;
            var equalReleaseClips = true;
            var equalSnapClips = true;

            // If exactly one side is null the arrays differ. If both are null they count as equal,
            // and if both are set only the lengths are compared here, with the contents checked
            // further down.
            if ((grabClips == null && ssd.grabClips != null) || (grabClips != null && ssd.grabClips == null))
            {
                equalGrabClips = false;
            }
            else
            {
                equalGrabClips = grabClips == null || grabClips.Length == ssd.grabClips.Length;
            }

            if ((releaseClips == null && ssd.releaseClips != null) || (releaseClips != null && ssd.releaseClips == null))
            {
                equalReleaseClips = false;
            }
            else
            {
                equalReleaseClips = releaseClips == null || releaseClips.Length == ssd.releaseClips.Length;
            }

            if ((snapClips == null && ssd.snapClips != null) || (snapClips != null && ssd.snapClips == null))
            {
                equalSnapClips = false;
            }
            else
            {
                equalSnapClips = snapClips == null || snapClips.Length == ssd.snapClips.Length;
            }

            // The loop runs only when the lengths already matched, so indexing the other array
            // stays in bounds. String != compares characters, so two separate but identical names
            // are equal. For example, {"a","b"} against {"a","c"} fails at i = 1.
            if (equalGrabClips && grabClips != null)
            {
                for (var i = 0; i < grabClips.Length; i++)
                {
                    if (grabClips[i] != ssd.grabClips[i])
                    {
                        equalGrabClips = false;
                        break;
                    }
                }
            }

            if (equalReleaseClips && releaseClips != null)
            {
                for (var i = 0; i < releaseClips.Length; i++)
                {
                    if (releaseClips[i] != ssd.releaseClips[i])
                    {
                        equalReleaseClips = false;
                        break;
                    }
                }
            }

            if (equalSnapClips && snapClips != null)
            {
                for (var i = 0; i < snapClips.Length; i++)
                {
                    if (snapClips[i] != ssd.snapClips[i])
                    {
                        equalSnapClips = false;
                        break;
                    }
                }
            }

            // All three arrays must match. Any single mismatch makes the whole value unequal.
            if (equalGrabClips == false || equalReleaseClips == false || equalSnapClips == false)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override int GetHashCode()
        {
            // Null arrays are skipped, while an empty array still adds HashClips' seed of 19. Sums
            // wrap on overflow in the default unchecked context instead of throwing.
            int hash = 17;

            if (grabClips != null)
            {
                hash = hash * 23 + HashClips(grabClips);
            }

            if (releaseClips != null)
            {
                hash = hash * 23 + HashClips(releaseClips);
            }

            if (snapClips != null)
            {
                hash = hash * 23 + HashClips(snapClips);
            }

            return hash;
        }

        /// <summary>
        /// Folds each name in order, so the same names in a different order usually hash
        /// differently. A null entry adds 0, which matches Equals treating two nulls as equal. For
        /// example, {null} gives 19 * 31 + 0 = 589.
        /// </summary>
        private static int HashClips(string[] clips)
        {
            int h = 19;
            foreach (var clip in clips)
            {
                h = h * 31 + (clip == null ? 0 : clip.GetHashCode());
            }
            return h;
        }
    }
}
