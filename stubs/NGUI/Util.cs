// Stands in for NGUI's helpers: UICamera, EventDelegate, BetterList, NGUITools, NGUIText, RealTime.
using UnityEngine;
using System.Collections.Generic;

// The touch being handled and the catch-all receiver; the player sets them when it delivers a touch.
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 totalDelta;
		public GameObject dragged;
	}

	public static MouseOrTouch currentTouch;
	public static GameObject fallThrough;
}

public class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	void Execute()
	{
		if (mCallback != null) mCallback();
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null) del.Execute();
		}
	}
}

public class BetterList<T>
{
	T[] buffer = new T[8];
	public int size = 0;

	public T this[int i] {
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (size == buffer.Length) System.Array.Resize(ref buffer, size * 2);
		buffer[size++] = item;
	}

	public void RemoveAt(int index)
	{
		--size;
		for (int i = index; i < size; ++i) buffer[i] = buffer[i + 1];
		buffer[size] = default(T);
	}

	public void Clear()
	{
		size = 0;
	}
}

public static class NGUITools
{
	// A copy of the prefab under the parent, at its origin, in the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = new Vector3(1f, 1f, 1f);
			go.layer = parent.layer;
		}
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		foreach (Transform child in go.transform) child.gameObject.SetActive(state);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	// The nearest T on the object or its parents; with none, the one on the root (added blank there, as GetComponent does).
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T[] found = t.GetComponents<T>();
			if (found.Length > 0) return found[0];
		}
		return go.transform.root.GetComponent<T>();
	}
}

public static class NGUIText
{
	// Steps over a colour symbol at index: [-], [AA] (alpha), [RRGGBB] or [RRGGBBAA].
	public static bool ParseSymbol(string text, ref int index)
	{
		if (index + 2 >= text.Length || text[index] != '[') return false;
		if (text[index + 1] == '-' && text[index + 2] == ']')
		{
			index += 3;
			return true;
		}
		int[] lengths = new int[] { 2, 6, 8 };
		foreach (int n in lengths)
		{
			int close = index + n + 1;
			if (close >= text.Length || text[close] != ']') continue;
			bool hex = true;
			for (int i = index + 1; i < close; ++i)
			{
				if (System.Uri.IsHexDigit(text[i]) == false) hex = false;
			}
			if (hex)
			{
				index = close + 1;
				return true;
			}
		}
		return false;
	}

	// An alpha of 0..1 as the two hex digits of an [AA] symbol.
	public static string EncodeAlpha(float a)
	{
		int i = Mathf.RoundToInt(Mathf.Clamp01(a) * 255f);
		return i.ToString("X2");
	}
}

// Unscaled time: it runs on while Time.timeScale is 0.
public static class RealTime
{
	public static float time {
		get { return Time.realtimeSinceStartup; }
	}

	public static float deltaTime {
		get { return Time.unscaledDeltaTime; }
	}
}
