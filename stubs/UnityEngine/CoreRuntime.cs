// Stands in for Unity's runtime services: Time, Input, Application, PlayerPrefs, Resources, TextAsset, Debug and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1f;
		public static float deltaTime;
		public static float time;
		public static float unscaledDeltaTime;
		public static float realtimeSinceStartup;
		public static int frameCount;
		public static int captureFramerate;

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = Host.FrameTime;
			deltaTime = Host.FrameTime * timeScale;
			time += deltaTime;
			// Unlike Unity, whose realtimeSinceStartup follows the wall clock, this adds the
			// host's frame time, so it moves only as frames are stepped.
			realtimeSinceStartup += Host.FrameTime;
		}
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return Host.keys.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { return Host.keysDown.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return Host.keysUp.Contains(key); }

		public static int touchCount { get { return Host.touches; } }

		public static Vector3 mousePosition { get { return new Vector3(Host.pointer.x, Host.pointer.y, 0f); } }

		/// <summary>
		/// The index is ignored: every index, even one past touchCount, gives one touch at the host
		/// pointer with the host's phase, where Unity throws for an index it has no touch for.
		/// </summary>
		public static Touch GetTouch(int index)
		{
			Touch t = new Touch();
			t.phase = Host.touchPhase;
			t.position = Host.pointer;
			return t;
		}
	}

	public static class Application
	{
		public static string loadedLevelName = "";
		public static int loadedLevel;
		public static int targetFrameRate = -1;

		public static string persistentDataPath {
			get {
				Directory.CreateDirectory(Host.dataPath);
				return Host.dataPath;
			}
		}

		public static void LoadLevel(string name) { Host.LoadLevel(name); }

		public static void OpenURL(string url) { Console.WriteLine("[device] OpenURL " + url); }

		public static void Quit() { Console.WriteLine("[device] Quit"); }

		public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }

		/// <summary>
		/// This only records the full path in Host.captures and ignores superSize, so no image is
		/// written, unlike Unity, which saves a PNG there.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize)
		{
			Host.captures.Add(Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename));
		}
	}

	// Kept as one JSON file under persistentDataPath.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static Dictionary<string, string> Values {
			get {
				string file = Path.Combine(Host.dataPath, "PlayerPrefs.json");
				if (values == null || loadedFrom != file) {
					loadedFrom = file;
					values = File.Exists(file) ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static void SetString(string key, string value) { Values[key] = value; }

		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			if (values == null) return;
			Directory.CreateDirectory(Host.dataPath);
			File.WriteAllText(Path.Combine(Host.dataPath, "PlayerPrefs.json"), JsonMapper.ToJson(Values));
		}
	}

	public static class Resources
	{
		public static Object Load(string path) { return Host.Load(path); }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone = true;
	}

	public class TextAsset : Object
	{
		public string text;

		public TextAsset() { }

		public TextAsset(string text) { this.text = text; }

		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
	}

	// Every log line prints as it happens.
	public static class Debug
	{
		public static bool isDebugBuild { get { return Host.debugBuild; } }

		public static void Log(object message) { Console.WriteLine("[log] " + message); }

		public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }

		public static void LogError(object message) { Console.WriteLine("[error] " + message); }

		public static void LogException(Exception e) { Console.WriteLine("[exception] " + e); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public float min;
		public float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }
}
