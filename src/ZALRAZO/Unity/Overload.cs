/*
 * Provides serializable helpers for filtering noisy values: a two-threshold switch and a block
 * averager for Vector3 samples. A third class feeds a Transform's position and Euler angles
 * through two averagers and drives the switch with their summed jump size.
 */
using UnityEngine;
using System;
using random = UnityEngine.Random;
using ZALRAZO.Utils;

namespace ZALRAZO.Unity
{
	[Serializable]
    public class BoolOverload
    {
        public float min, max; //два уровня переключения
        bool _value;

        public BoolOverload()
        {
        }

        public bool value
        {
            get { return _value; }
        }

        /// <summary>
        /// Works as hysteresis: with min 2 and max 5, a value of 6 sets true, 3 keeps true and 1
        /// sets false. Values between the two levels keep the last result, and when max equals min
        /// the value never changes.
        /// </summary>
        public bool Update(float newValue)
        {
            if (max < min)
                max = min;

            if (max != min)
            {
                if (newValue <= min)
                    _value = false;
                else if (newValue >= max)
                    _value = true;
            }
            return (value);
        }
    }

    [Serializable]
    public class Vector3NoiseReduction
    {
		int sumCounter;
		Vector3 diffValue = Vector3.zero;
        Vector3 sumValue = Vector3.zero;
        float _distance;
        public int step = 10;
        public float ratio = 1f;

        public Vector3NoiseReduction()
        {
        }

        public Vector3 value
        {
            get { return (diffValue); }
        }

        public float distance
        {
            get { return (_distance); }
        }

        /// <summary>
        /// Sums step samples, then on the next call averages them without adding that call's own
        /// value. With step 10, the 11th call returns true, stores the average and sets distance to
        /// its gap from the previous average times ratio.
        /// </summary>
        public bool Update(Vector3 value)
        {
            if (sumCounter >= step)
            {
                Vector3 averageValue = sumValue / step;
                _distance = Vector3.Distance(diffValue, averageValue) * ratio;
                diffValue = averageValue;
                sumValue = Vector3.zero;
                sumCounter = 0;
                return (true);
            }
            sumValue += value;
            sumCounter++;
            return (false);
        }
    }

    [Serializable]
    public class TransformNoiseReduction
    {
        public Vector3NoiseReduction position; //для определения позиционного шума
        public Vector3NoiseReduction rotation; //для определения шумов в угловых скоростях
        public BoolOverload distanceOverload; //срабатывает при превышении определённого уровня шума

        float _distance;

        public TransformNoiseReduction()
        {
            distanceOverload = new BoolOverload();
        }

        public float distance
        {
            get { return (_distance); }
        }

        public void Update(Transform transform, bool local = false)
        {
            if (local)
            {
                position.Update(transform.localPosition);
                rotation.Update(transform.localEulerAngles);
            }
            else
            {
                position.Update(transform.position);
                rotation.Update(transform.eulerAngles);
            }
            // The sum mixes position units with degrees, and it only changes on calls where one of
            // the averagers has just finished a batch.
            _distance = position.distance + rotation.distance;
            distanceOverload.Update(_distance);
        }
    }
}
