/*
 * Shows a smoothed frame time and frame rate at the bottom left of the screen. Update keeps a
 * running average that OnGUI reads.
 */
using UnityEngine;

namespace Garvevik{
	public class FPSDisplay : MonoBehaviour{

		float deltaTime = 0.0f;

		private void Update(){
			// Moves a tenth of the way toward each new frame time: from 0.020 with a 0.030 frame,
			// it becomes 0.021.
			deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
		}

        /// <summary>
        /// FPSをデバッグ表示する
        /// </summary>
        void OnGUI()
        {
            int w = Screen.width;
            int h = Screen.height;
            // Height and font size are 2% of the screen height, for example 21 pixels at 1080.
            Rect r = new Rect(0, h - 30, w, h * 2 / 100);
            GUIStyle s = new GUIStyle();
            s.alignment = TextAnchor.UpperLeft;
            s.fontSize = h * 2 / 100;
            s.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            float msec = deltaTime * 1000.0f;
            float fps = 1f / deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(r, text, s);
        }

    }
}
