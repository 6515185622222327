/*
 * Wraps Unity's logger so each message gets an optional "[tag] " prefix, goes to the Unity console
 * and is also kept, with a timestamp, in a bounded queue for on-screen display. The queue and
 * every setting are static, so any code can log without an instance and all instances share them.
 * When on-screen display is on, OnGUI on a scene instance draws the queue as labels coloured by
 * level. That instance must have run Start first, because Start creates the style that drawing
 * reuses.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Garvevik{
	public class Debug : MonoBehaviour, IInitializable{

		GUIStyle style;
		GUIStyleState styleState;

		static Queue logQueue = new Queue();
		/// <summary>
		/// Queue size at which the oldest entry is dropped before a new one is added.
		/// </summary>
		static uint logCapacity = 20;
		static float fontAlpha = 0.3f;
		static bool isOnScreen = false;

		/// <summary>
		/// While empty, GetMessage returns the message unchanged.
		/// </summary>
		static string Tag = string.Empty;

		public void Init(){
		}

		public static void SetTag(string tag){
			Tag = tag;
		}

		private static string GetMessage(string msg){
			if (string.IsNullOrEmpty (Tag)) {
				return msg;
			}
			return "[" + Tag + "] " + msg;
		}
   
		public static void SetDebugLogOnScreen(bool flg){
			isOnScreen = flg;
		}

		public static bool GetDebugLogOnScreen(){
			return isOnScreen;
		}

        public static void Log(string msg)
        {
            UnityEngine.Debug.Log(GetMessage (msg));
            PutLogOnScreen(DebugLogType.Normal, GetMessage(msg));
        }

        public static void LogWarning (string msg)
        {
            UnityEngine.Debug.LogWarning(GetMessage(msg));
            PutLogOnScreen(DebugLogType.Warning, GetMessage(msg));
        }

        public static void LogError(string msg)
        {
            UnityEngine.Debug.LogError(GetMessage(msg));
            PutLogOnScreen(DebugLogType.Error, GetMessage(msg));
        }

        public static void SetLogOnScreenMaxCapacity(int max)
        {
            // A negative value wraps when cast to uint, for example -1 becomes 4294967295, which
            // removes the limit in practice.
            logCapacity = (uint)max;
        }

        public static void SetLogOnScreenFontAlpha(float alpha)
        {
            // Values outside (0, 1] are ignored and the previous alpha stays.
            if (alpha > 0.0f && alpha <= 1.0f)
            {
                fontAlpha = alpha;
            }
        }

        public static void SetLogOnScreenClear()
        {
            UnityEngine.Debug.Log(GetMessage("Debug log clear."));
            logQueue.Clear();
        }

        private static void PutLogOnScreen(DebugLogType lv, string msg)
        {
            // Only one entry is dropped per call, so lowering the capacity does not shrink the
            // queue: with 20 entries and a new capacity of 5, each call removes one and adds one,
            // and the count stays 20. The Count > 0 test matters when capacity is 0: an empty
            // queue gets its first entry, and after that the queue holds one entry.
            if (logQueue.Count >= logCapacity && logQueue.Count > 0)
            {
                logQueue.Dequeue();
            }
            LogObj obj = new LogObj();
            obj.lv = lv;
            obj.msg = DateTime.Now.ToString("HH:mm:ss.fff") +" " + msg;
            logQueue.Enqueue(obj);
        }

        void Start()
        {
            style = new GUIStyle();
            style.fontSize = 20;
        }

		void OnGUI(){
			if (isOnScreen == false) {
				return;
			}

			// A lower depth draws on top of OnGUI output from scripts with a higher depth.
			GUI.depth = -1000;

			int count = 0;

			IEnumerator e = logQueue.GetEnumerator();
            while (e.MoveNext())
			{
				GUIStyleState styleState = new GUIStyleState();
				LogObj log = (LogObj)e.Current;

				// Rows start at y = 10 and are 20 pixels apart, so the third entry (count 2) is
				// drawn at y = 50.
				Rect r = new Rect(5, 10 + 20 * count++, Screen.width, Screen.height);

				switch (log.lv) {
				case DebugLogType.Warning:
					styleState.textColor = new Color(1.0f, 1.0f, 0.0f, fontAlpha);
					break;
				case DebugLogType.Error:
					styleState.textColor = new Color(1.0f, 0.0f, 0.0f, fontAlpha);
					break;
				case DebugLogType.Normal:
				default:
					styleState.textColor = new Color(1.0f, 1.0f, 1.0f, fontAlpha);
					break;
				}

				// One style object is shared by all rows, so its colour must be set again before
				// each label.
				style.normal = styleState;
				GUI.Label(r, log.msg, style);
			}
		}

    }
}
