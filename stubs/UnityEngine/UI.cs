// Stands in for Unity's uGUI pieces the dialogs use: UnityEngine.UI (Text, Button), UnityEngine.EventSystems (EventSystem, StandaloneInputModule), UnityEngine.Events (UnityEvent, UnityAction), UnityEngine.Sprites.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class Button : MonoBehaviour
	{
		public UnityEvent onClick = new UnityEvent();

		// A click on the button (the player's `tap`) runs its listeners.
		void OnClick()
		{
			onClick.Invoke();
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
	}

	public class StandaloneInputModule : MonoBehaviour
	{
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		internal void Invoke()
		{
			List<UnityAction> calls = new List<UnityAction>(listeners);
			for (int i = 0; i < calls.Count; i++) {
				calls[i]();
			}
		}
	}
}

namespace UnityEngine.Sprites
{
	// Named by a using directive only (EditorData); nothing in it is called.
	public static class DataUtility
	{
	}
}
