/*
 * Tracks one mouse button's drag as a per-frame pixel delta and keeps easing that delta out after
 * release. Callers run Begin each frame and act on smoothDelta while it returns true, then call
 * End, which stores the smoothed delta and position for the next frame's blend.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    class MouseSmooth
    {
        private
        int         _index;

        private
        bool        _smoothing;
        private
        Vector3     _smoothDelta;

        private
        Vector3     _lastPosition;

        private
        Vector3     _lastDelta;

        private
        float       _deltaTime;

        public
        MouseSmooth( int index )
        {
            this._index = index;
        }

        public
        bool        smoothing
        {
            get
            {
                return _smoothing;
            }
        }

        public
        Vector3     smoothDelta
        {
            get
            {
                return _smoothDelta;
            }
        }

        public
        float       deltaTime
        {
            get
            {
                return _deltaTime;
            }
        }

        public
        Vector3     position
        {
            get
            {
                // While smoothing, returns the stored position, so delta is zero and smoothDelta
                // decays toward zero.
                if ( _smoothing )
                    return _lastPosition;
                else
                    return Input.mousePosition;
            }
        }

        public
        Vector3     delta
        {
            get
            {
                return position - _lastPosition;
            }
        }

        public
        Vector3     lastDelta
        {
            get
            {
                return _lastDelta;
            }
        }

        public
        void        Update( float time )
        {
            _deltaTime = time;

            // A fresh press resets the anchor to the cursor and clears the last delta, so the
            // first frame makes no jump. Since zero stays zero, that frame's End also cancels any
            // leftover smoothing.
            if ( buttonDown )
            {
                _lastPosition = Input.mousePosition;
                _lastDelta = Vector3.zero;
            }
            else if ( buttonUp )
            {
                _smoothing    = true;
            }
        }

        public
        bool        Begin( float time, float smooth )
        {
            Update( time );

            // Lerp clamps its factor to at most 1. With smooth 10 and 0.02 s the factor is 0.2, so
            // after release a last delta of 10 decays to 8, then 6.4, and so on.
            _smoothDelta  = Vector3.Lerp( lastDelta, delta, smooth * deltaTime );

            return buttonPressed || smoothing;
        }

        public
        void        End( float smoothEpsilon )
        {
            // The change in a frame equals the factor times the last delta, so with factor 0.2 and
            // epsilon 0.01, easing stops once the last delta falls below 0.05.
            if ( Vector3.Distance( _smoothDelta, lastDelta ) < smoothEpsilon )
            {
                StopSmoothing();
            }

            // Must follow every Begin that returns true; otherwise the anchor does not advance and
            // the next delta spans several frames.
            Store( _smoothDelta, position );
        }

        public
        void        StopSmoothing()
        {
            _smoothing = false;
        }

        public
        void        Store( Vector3 delta, Vector3 position )
        {
            _lastDelta = delta;
            _lastPosition = position;
        }

        public
        bool        buttonPressed
        {
            get
            {
                return Input.GetMouseButton( _index );
            }
        }

        public
        bool        buttonDown
        {
            get
            {
                return Input.GetMouseButtonDown( _index );
            }
        }

        public
        bool        buttonUp
        {
            get
            {
                return Input.GetMouseButtonUp( _index );
            }
        }
    }
}
