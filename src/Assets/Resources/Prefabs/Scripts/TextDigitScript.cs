/*
 * Shows up to four text labels on one object and, when told to, launches the object upward and
 * clears it after a delay. Start collects the Text children named Digital1 to Digital4.
 * AppendDigit fills them in order until all are used. Force locks the group and pushes its rigid
 * body. CheckForce, called with the current time, clears and unlocks the group 1500 ms after the
 * push.
 */
using System;
using System.Collections.Generic;

using Assets.Helpers;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Resources.Prefabs.Scripts{

    public class TextDigitScript : MonoBehaviour{
        private List<Text> _texts = new List<Text>();
        private int _busyDigitCount;
        private bool _isLocked;

        public DateTime BeginForce;
        private Rigidbody2D _objectRigidBody;
        private Transform _objectTransform;

        /// <summary>
        /// Looked up on first use and cached.
        /// </summary>
        private Rigidbody2D ObjectRigidBody{
            get{
                if (_objectRigidBody == null){
                    _objectRigidBody = gameObject.GetComponent<Rigidbody2D>();
                }
                return _objectRigidBody;
            }            
        }

        // Use this for initialization
        void Start () {
            try{
                _texts.Clear();
                _texts.Add(gameObject.transform.FindChild("Digital1").GetComponent<Text>());
                _texts.Add(gameObject.transform.FindChild("Digital2").GetComponent<Text>());
                _texts.Add(gameObject.transform.FindChild("Digital3").GetComponent<Text>());
                _texts.Add(gameObject.transform.FindChild("Digital4").GetComponent<Text>());

                ClearDigits();
            }
            catch (Exception e){
                Debug.Log(e.Message);
            }
        }
        /// <summary>
        /// Check for lock and time is elapsed
        /// </summary>
        public bool CheckForce(DateTime now){
            if (_isLocked) {
                // BeginForce comes from DateTime.Now, so callers should pass the same clock. After
                // the clear, this method returns false.
                if ((now - BeginForce).TotalMilliseconds >= 1500){
                    ClearDigits();
                }
            }
            return _isLocked;
        }
        
        public void Force(){
            BeginForce = DateTime.Now;
            _isLocked = true;
            // Turning off kinematic lets physics move the body; ClearDigits turns it back on,
            // which stops it.
            ObjectRigidBody.isKinematic = false;
            ObjectRigidBody.AddForce(Vector2.up * 1200, ForceMode2D.Force);
        }
        
        public bool IsDigitsNotBusy{
            // Example: with four slots and three filled, one more AppendDigit succeeds, after
            // which this is false until ClearDigits runs.
            get { return !_isLocked && _busyDigitCount < _texts.Count; }
            
        }

        public void ClearDigits(){
            // Takes the shared UnityUiHelper lock, so resetting the lock flag, the counter and the
            // slots does not interleave with other code holding that lock.
            lock (UnityUiHelper.Lock){
                _isLocked = false;
                _busyDigitCount = 0;
                ObjectRigidBody.isKinematic = true;

                for (int i=0;i<_texts.Count; i++)
                    _texts[i].enabled = false;
            }

        }

        public bool AppendDigit(string text,Vector2 pos, Color color)
        {
            // Returns false without changing anything when the group is locked or full.
            if(!IsDigitsNotBusy) return false;
            var slot = _texts[_busyDigitCount];
            slot.text = text;
            slot.transform.position = pos;
            slot.color = color;
            slot.enabled = true;
            _busyDigitCount++;
            return true;
        }
    }
}
