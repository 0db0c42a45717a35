/*
 * Destroys its own game object once DestroyMillisecond of wall-clock time has passed since Start,
 * checked on each FixedUpdate. A zero or negative value destroys it on the first check.
 */
using UnityEngine;
using System;

namespace Assets.UI
{
    public class DestroyManager : MonoBehaviour
    {
        #region Fields

        public int DestroyMillisecond;
        private DateTime _start;

        #endregion
        #region MonoBehaviour

        private void Start()
        {
            _start = DateTime.Now;
        }

        private void FixedUpdate()
        {
            if ((DateTime.Now - _start).TotalMilliseconds >= DestroyMillisecond)
            {
                Destroy(gameObject);
            }
        }

        #endregion
    }
}
