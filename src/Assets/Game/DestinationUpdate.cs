/*
 * Moves a GameObject upward from its starting position at a constant speed for a fixed time. It is
 * an IUpdate driven by Cicle's tick. Its y is rounded to whole units on each step.
 */
using System;
using Assets.Game.Base;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Game
{
    public class DestinationUpdate : IDisposable, IUpdate
    {
        private readonly float _totalMs;
        private Transform _transform;
        private readonly DateTime _begin;
        private readonly Vector3 _beginPos;
        private readonly float _speedPerMs;
        private Action _onEnd;

        public bool DestroyOnEnd { get; private set; }

        /// <summary>
        /// Captures the start position and start time here, so the first tick measures elapsed time
        /// from construction.
        /// </summary>
        public DestinationUpdate(GameObject obj, float totalMs, float speedPerSecond, Action onEnd = null, bool destroyOnEnd = true)
        {
            _transform = obj.transform;
            _beginPos = _transform.position;
            _begin = DateTime.Now;
            _totalMs = totalMs;
            // Speed is kept per millisecond: 200 per second becomes 0.2, so 500 ms adds 100 to y.
            _speedPerMs = speedPerSecond / 1000;
            _onEnd = onEnd;
            DestroyOnEnd = destroyOnEnd;
        }

        public bool UpdateMethod(DateTime now)
        {
            var elapsedMs = (float) (now - _begin).TotalMilliseconds;
            if (elapsedMs >= _totalMs)
            {
                // Once the time is up it snaps to the final offset, so a late tick cannot
                // overshoot, and returns false to finish.
                _transform.position = new Vector3(_beginPos.x, Convert.ToInt32(_beginPos.y + _speedPerMs*_totalMs), _beginPos.z);
                return false;
            }

            _transform.position = new Vector3(_beginPos.x, Convert.ToInt32(_beginPos.y + _speedPerMs*elapsedMs), _beginPos.z);
            return true;
        }

        public void Dispose()
        {
            _transform = null;
            _onEnd = null;
        }

        /// <summary>
        /// Runs the end callback first, then destroys the moved GameObject.
        /// </summary>
        public void Destroy()
        {
            if (_onEnd != null)
                _onEnd();
		    
            Object.Destroy(_transform.gameObject);
        }
    }
}
