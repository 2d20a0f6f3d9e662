/*
 * Smooths a stream of rotations with the 1€ scheme. Each Filter call estimates angular speed from
 * the last raw sample to the new one and smooths that speed with one low-pass slerp filter. It
 * then raises the cutoff of a second low-pass filter by beta times that speed, so slow motion is
 * smoothed strongly and fast motion is followed closely. Both inner filters keep their last
 * samples, so Filter must be called once per sample, in time order. Values given to UpdateParams
 * take effect on the next Filter call, because the alphas are recomputed there.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    ///     Implementation of the 1€ Filter for quaternions
    /// </summary>
    internal class OneEuroFilterQuaternion
    {
        private LowPassFilterQuaternion filter;

        private LowPassFilterQuaternion derivativeFilter;

        public OneEuroFilterQuaternion(float freq, float mincutoff = 1f, float beta = 0f, float dcutoff = 1f)
        {
            this.freq = freq;
            this.mincutoff = mincutoff;
            this.beta = beta;
            this.dcutoff = dcutoff;
            this.filter = new LowPassFilterQuaternion(Alpha(mincutoff));
            this.derivativeFilter = new LowPassFilterQuaternion(Alpha(dcutoff));
        }
        /// <summary>
        ///     Sampling frequency
        /// </summary>
        public float freq { get; protected set; }

        /// <summary>
        ///     Minimum cutoff frequency
        /// </summary>
        public float mincutoff { get; protected set; }

        /// <summary>
        ///     Beta
        /// </summary>
        public float beta { get; protected set; }

        /// <summary>
        ///     Derivated cutoff frequency
        /// </summary>
        public float dcutoff { get; protected set; }

        /// <summary>
        /// Turns a cutoff frequency into a smoothing factor from the sample period te and the time
        /// constant tau; for example, freq 120 and cutoff 1 give te≈0.00833, tau≈0.159 and
        /// alpha≈0.0498, and a smaller alpha means heavier smoothing.
        /// </summary>
        private float Alpha(float _cutoff)
        {
            float te = 1f / freq;
            float tau = 1f / (2 * Mathf.PI * _cutoff);
            return 1f / (1f + tau / te);
        }

        /// <summary>
        ///     Change the filter parameters
        /// </summary>
        /// <param name="_freq">Sampling frequency</param>
        /// <param name="_mincutoff">Minimum for Cutoff frequency</param>
        /// <param name="_dcutoff">Derivating for cutoff frequency</param>
        public void UpdateParams(float _freq, float _mincutoff = 1f, float _beta = 0f, float _dcutoff = 1f)
        {
            freq = _freq;
            mincutoff = _mincutoff;
            beta = _beta;
            dcutoff = _dcutoff;
        }
        /// <summary>
        ///     Compute the filtered signal.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="timestamp">timestamp</param>
        public Quaternion Filter(Quaternion value, float timestamp = -1f)
        {
            // The speed is taken from the previous raw input, not the filtered output, and assumes
            // one sample period of 1/freq between calls; on the very first call the previous value
            // is the identity.
            Quaternion dvalue = ComputeDerivative(filter.PreviousValue(), value, 1f / freq);
            // The smoothed rate quaternion is reduced to its rotation angle in radians.
            float edvalue = ComputeDerivativeMagnitude(derivativeFilter.FilterWithAlpha(dvalue, Alpha(dcutoff)));
            // The cutoff grows linearly with speed, so beta 0 keeps it fixed at mincutoff.
            float cutoff = mincutoff + beta * Mathf.Abs(edvalue);
            return filter.FilterWithAlpha(value, Alpha(cutoff));
        }
        /// <summary>
        ///     Computes the derivative
        /// </summary>
        /// <param name="prev">Previous value</param>
        /// <param name="current">Current value</param>
        /// <param name="dt">elaspsed time since last frame</param>
        private static Quaternion ComputeDerivative(Quaternion prev, Quaternion current, float dt)
        {
            // dq is the rotation taking prev to current; the next steps scale x, y, z by 1/dt and
            // move w away from 1 by the same factor, and the normalize step brings the result back
            // to unit length, so identical inputs give (0,0,0,1) and a rate of zero.
            Quaternion dq = current * Quaternion.Inverse(prev);
            float inv = 1.0f / dt;
            dq[0] *= inv;
            dq[1] *= inv;
            dq[2] *= inv;
            // For very small angles, dq[3] (i.e. dq.w) may be greater than 1.0, thus leading to NaN values
            dq[3] = (dq[3] * inv) + (1.0f - inv);
            dq = Math3d.GetNormalized(dq);
            return dq;
        }
        private static float ComputeDerivativeMagnitude(Quaternion dx)
        {
            // For a unit quaternion the rotation angle is 2·acos(w); the identity gives 0.
            return 2 * Mathf.Acos(dx[3]);
        }

        /// <summary>
        ///     Low pass filter
        /// </summary>
        private class LowPassFilterQuaternion
        {
            public LowPassFilterQuaternion(float alpha) : this(alpha, Quaternion.identity)
            {
            }

            public LowPassFilterQuaternion(float alpha, Quaternion init)
            {
                this.previous = init;
                this.previousFiltered = init;
                this.SetAlpha(alpha);
                this.initialized = false;
            }

            public void SetAlpha(float alpha)
            {
                // An out-of-range alpha is logged and ignored, so the filter keeps its earlier
                // alpha, which is 0 if no valid value was ever set.
                if (alpha <= 0.0f || alpha > 1.0f)
                {
                    Debug.LogError("alpha should be in (0.0., 1.0]");
                    return;
                }
                this.alpha = alpha;
            }

            public Quaternion Filter(Quaternion value)
            {
                Quaternion result;
                // The first sample passes through unchanged; later samples slerp from the last
                // output toward the new value by alpha.
                if (this.initialized)
                {
                    result = Quaternion.Slerp(this.previousFiltered, value, this.alpha);
                }
                else
                {
                    result = value;
                    this.initialized = true;
                }
                // The raw input is kept for PreviousValue, which the outer filter uses for its
                // speed estimate, while the output becomes the start point of the next slerp.
                this.previous = value;
                this.previousFiltered = result;
                return result;
            }
            public Quaternion FilterWithAlpha(Quaternion _value, float _alpha)
            {
                this.SetAlpha(_alpha);
                return this.Filter(_value);
            }
            public Quaternion PreviousValue()
            {
                return this.previous;
            }
            private float alpha;

            private bool initialized;

            private Quaternion previous;

            private Quaternion previousFiltered;
        }
    }
}
