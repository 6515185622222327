/*
 * Each frame this checks for the Escape key, which Unity also reports for the Android back button,
 * and calls the one callback given to Init, if it is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvevik {
    public class AndroidBackKeyEvent : MonoBehaviour {

        public delegate void AndroidBackKeyCallback();

        AndroidBackKeyCallback callback;

        void Update() {

            if (Input.GetKeyDown(KeyCode.Escape)) {
                if (callback != null) {
                    callback();
                }
            }
        }

        /// <summary>
        /// A later call replaces the earlier callback, and passing null turns the key off.
        /// </summary>
        public void Init(AndroidBackKeyCallback c) {
            this.callback = c;
        }

    }

}
