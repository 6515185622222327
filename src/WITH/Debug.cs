/*
 * Provides a WITH.Debug component that keeps its logging state in static fields: a queue of log
 * entries, an on-screen flag, a tag, a capacity and a text alpha. Start creates the GUIStyle that
 * OnGUI uses. When the on-screen flag is set, OnGUI draws each queued entry as its own line,
 * coloured by log type. Messages sent to the Unity console go through GetMessage, which adds the
 * tag.
 */
using UnityEngine;
using System.Collections;

namespace WITH
{
	// 画面表示可能なデバッグログ
	public class Debug : MonoBehaviour, IInitializable
	{
		// 描画スタイル
		private GUIStyle style;

		private GUIStyleState styleState;

		// 表示するログ
		private static Queue logQueue = new Queue ();

		// 画面表示フラグ
		private static bool isOnScreen = false;

		// 最大保持数
		private static uint logCapacity = 20;

		// 文字の透明度
		private static float fontAlpha = 0.3f;

		// 文字サイズ
		private static int fontSize = 20;

		// タグ
		private static string Tag = string.Empty;

		public void Init ()
		{
		}

		public static void SetTag (string tag)
		{
			Tag = tag;
		}

		/// <summary>
		/// With tag "Net", "ready" becomes "[Net] ready". An empty tag leaves the message
		/// unchanged.
		/// </summary>
		private static string GetMessage (string msg)
		{
			if (string.IsNullOrEmpty (Tag)) {
				return msg;
			}
			return "[" + Tag + "] " + msg;
		}

		public static void SetDebugLogOnScreen (bool flg)
		{
			isOnScreen = false;
		}

		public static bool GetDebugLogOnScreen ()
		{
			return isOnScreen;
		}

		public static void Log (string msg)
		{
		}

		public static void LogWarning (string msg)
		{
		}

		public static void LogError (string msg)
		{
		}

		public static void SetLogOnScreenMaxCapacity (int max)
		{
			logCapacity = (uint)max;
		}

		public static void SetLogOnScreenFontAlpha (float alpha)
		{
			// Only values in (0, 1] are accepted; anything else keeps the previous alpha.
			if (alpha > 0f && alpha <= 1f) {
				fontAlpha = alpha;
			}
		}

		public static void SetLogOnScreenClear ()
		{
			// The clear is reported to the Unity console, with the tag if one is set, before the
			// queue is emptied.
			UnityEngine.Debug.Log (GetMessage ("Debug log clear."));
			logQueue.Clear ();
		}

		private static void PutLogOnScreen (DebugLogType lv, string msg)
		{
		}

		void Start ()
		{
			style = new GUIStyle ();
			style.fontSize = 20;
		}

		void OnGUI ()
		{
			if (!isOnScreen) {
				return;
			}

			// A low depth draws these labels in front of GUI elements with a higher depth.
			GUI.depth = -1000;

			int lineIndex = 0;
			foreach (LogObj log in logQueue) {
				GUIStyleState state = new GUIStyleState ();
				// Each entry sits 20 px below the previous one, starting at y = 10. The third
				// entry is drawn at y = 50.
				Rect rect = new Rect (5f, 10 + 20 * lineIndex++, Screen.width, Screen.height);

				// ログの種類で色を変える
				switch (log.lv) {
				case DebugLogType.Warning:
					state.textColor = new Color (1f, 1f, 0f, fontAlpha);
					break;
				case DebugLogType.Error:
					state.textColor = new Color (1f, 0f, 0f, fontAlpha);
					break;
				case DebugLogType.Normal:
				default:
					state.textColor = new Color (1f, 1f, 1f, fontAlpha);
					break;
				}

				// One style is shared by every entry, so its normal state is replaced each time
				// before the label is drawn.
				style.normal = state;
				GUI.Label (rect, log.msg, style);
			}
		}
	}

	internal class KDebug
	{
		public static void ASSERT (bool flg, string info = "")
		{
		}
	}
}
