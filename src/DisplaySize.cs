/*
 * Lazily created shared instance that converts the screen size into the UI root's virtual units;
 * gameObject must be set, under a UIRoot, before CalculateSize runs.
 */
using UnityEngine;

public class DisplaySize {

	protected static DisplaySize _instance;

	public GameObject gameObject;
	public float width;
	public float height;

	public static DisplaySize instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new DisplaySize();
			}

			return _instance;
		}
	}

	public void CalculateSize()
	{
		UIRoot uiRoot    = NGUITools.FindInParents<UIRoot>(gameObject);
		// With activeHeight 640 on a 1280×720 screen, coef is about 0.889, giving width 1138 and
		// height 640.
		float  coef      = (float)uiRoot.activeHeight / Screen.height;
		width        = Mathf.Ceil(Screen.width  * coef);
		height       = Mathf.Ceil(Screen.height * coef);
	}
}
