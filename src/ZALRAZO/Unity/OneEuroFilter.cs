using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// 1€ filter (Casiez et al.) for float, Vector2, Vector3 and Vector4 signals: a low-pass filter
    /// whose cutoff rises with the speed of the signal, so slow motion is smoothed and fast motion
    /// lags little. The speed is the length of the filtered derivative.
    /// </summary>
    public class OneEuroFilter<T> where T : struct
    {
        static readonly Func<T, float[]> toArray;
        static readonly Func<float[], T> fromArray;

        static OneEuroFilter()
        {
            if (typeof(T) == typeof(float))
            {
                toArray = v => new[] { (float)(object)v };
                fromArray = a => (T)(object)a[0];
            }
            else if (typeof(T) == typeof(Vector2))
            {
                toArray = v => { var x = (Vector2)(object)v; return new[] { x.x, x.y }; };
                fromArray = a => (T)(object)new Vector2(a[0], a[1]);
            }
            else if (typeof(T) == typeof(Vector3))
            {
                toArray = v => { var x = (Vector3)(object)v; return new[] { x.x, x.y, x.z }; };
                fromArray = a => (T)(object)new Vector3(a[0], a[1], a[2]);
            }
            else if (typeof(T) == typeof(Vector4))
            {
                toArray = v => { var x = (Vector4)(object)v; return new[] { x.x, x.y, x.z, x.w }; };
                fromArray = a => (T)(object)new Vector4(a[0], a[1], a[2], a[3]);
            }
            else
            {
                throw new NotSupportedException("OneEuroFilter does not support " + typeof(T).Name);
            }
        }

        float[] _previous;
        float[] _previousFiltered;
        float[] _previousDerivative;
        float _lastTimestamp = -1f;

        public OneEuroFilter(float freq, float mincutoff = 1f, float beta = 0f, float dcutoff = 1f)
        {
            UpdateParams(freq, mincutoff, beta, dcutoff);
        }

        /// <summary>
        /// Sampling frequency (samples per second)
        /// </summary>
        public float freq { get; protected set; }

        /// <summary>
        /// Minimum cutoff frequency
        /// </summary>
        public float mincutoff { get; protected set; }

        /// <summary>
        /// Speed coefficient: how much the cutoff rises with speed
        /// </summary>
        public float beta { get; protected set; }

        /// <summary>
        /// Cutoff frequency of the derivative
        /// </summary>
        public float dcutoff { get; protected set; }

        /// <summary>
        /// Changes the parameters; the filter state is kept.
        /// </summary>
        public void UpdateParams(float freq, float mincutoff = 1f, float beta = 0f, float dcutoff = 1f)
        {
            this.freq = freq;
            this.mincutoff = mincutoff;
            this.beta = beta;
            this.dcutoff = dcutoff;
        }

        float Alpha(float cutoff)
        {
            float te = 1f / freq;
            float tau = 1f / (2f * Mathf.PI * cutoff);
            return 1f / (1f + tau / te);
        }

        /// <summary>
        /// Filters one sample. With a timestamp (seconds, increasing), the frequency is taken from
        /// the time since the previous sample; without one, <see cref="freq"/> is used.
        /// </summary>
        public T Filter(T value, float timestamp = -1f)
        {
            float[] x = toArray(value);

            if (_lastTimestamp >= 0f && timestamp > _lastTimestamp)
                freq = 1f / (timestamp - _lastTimestamp);
            _lastTimestamp = timestamp;

            if (_previous == null)
            {
                // The first sample passes through unchanged.
                _previous = x;
                _previousFiltered = (float[])x.Clone();
                _previousDerivative = new float[x.Length];
                return value;
            }

            float dAlpha = Alpha(dcutoff);
            float speed = 0f;
            for (int i = 0; i < x.Length; i++)
            {
                float dx = (x[i] - _previous[i]) * freq;
                _previousDerivative[i] += dAlpha * (dx - _previousDerivative[i]);
                speed += _previousDerivative[i] * _previousDerivative[i];
            }
            speed = Mathf.Sqrt(speed);

            float alpha = Alpha(mincutoff + beta * speed);
            for (int i = 0; i < x.Length; i++)
                _previousFiltered[i] += alpha * (x[i] - _previousFiltered[i]);
            _previous = x;

            return fromArray((float[])_previousFiltered.Clone());
        }
    }
}
