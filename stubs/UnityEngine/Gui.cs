// Stands in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState): nothing is drawn; a button answers the player's `click LABEL`.
namespace UnityEngine
{
	public static class GUI
	{
		public static int depth;
		static string armed;

		// The player's `click LABEL`: the next GUI.Button with that label returns true, once.
		public static void Arm(string label)
		{
			armed = label;
		}

		public static bool Button(Rect position, string text)
		{
			if (armed == null || armed != text) return false;
			armed = null;
			return true;
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}

	public class GUIStyle
	{
		public int fontSize;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUIStyleState
	{
		public Color textColor;
	}
}
