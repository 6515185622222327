// Stands in for the Unity player (the host's part): loads the first scene, runs frames and takes the touch screen, keys and device events as typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.OutputEncoding = new UTF8Encoding(false);
		TextReader input = args.Length > 0 ? new StreamReader(args[0], Encoding.UTF8) : Console.In;
		Scenes.Install();
		Host.LoadScene(Host.Setting("GAME_FIRST_SCENE", "Splash2_Black_v"));
		string line;
		while ((line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			try {
				Command(line);
			} catch (Exception e) {
				Console.WriteLine("[player] " + e.Message);
			}
			UICamera.currentTouch = null;
		}
		Host.Quit();
		return 0;
	}

	static void Command(string line)
	{
		string[] words = line.Split(new char[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1] : "";
		// A touch that NGUI is dispatching: the events of tap and send read it while they run.
		UICamera.currentTouch = words[0] == "tap" || words[0] == "send" ? new UICamera.MouseOrTouch() : null;
		switch (words[0]) {
		case "wait":
			Host.Run(Number(rest));
			break;
		case "tap": {
			GameObject go = Lookup(rest);
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
			break;
		}
		case "send": {
			string[] parts = rest.Split(new char[] { ' ' }, 3);
			GameObject go = Lookup(parts[0]);
			if (parts.Length > 2 && parts[2].Contains(" ") && CallWith(go, parts[1], parts[2].Split(' '))) break;
			if (parts.Length > 2) go.SendMessage(parts[1], parts[2]);
			else go.SendMessage(parts[1]);
			break;
		}
		case "input": {
			string[] parts = rest.Split(new char[] { ' ' }, 2);
			// The field is in the scene: where the table has no object there, the lookup gives its placeholder.
			GameObject.Find(parts[0]).GetComponent<UIInput>().value = parts.Length > 1 ? parts[1] : "";
			break;
		}
		case "key":
			Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest));
			Host.Step();
			break;
		case "touch": {
			string[] xy = rest.Split(' ');
			if (rest.Length == 0) Host.Touch();
			else Host.Touch(new Vector2(Number(xy[0]), Number(xy[1])));
			Host.Step();
			break;
		}
		case "drag": {
			string[] v = rest.Split(' ');
			Host.Drag(new Vector2(Number(v[0]), Number(v[1])), new Vector2(Number(v[2]), Number(v[3])), v.Length > 4 ? Number(v[4]) : 0.2f);
			break;
		}
		case "device":
			Device(rest.Split(' '));
			break;
		case "click":
			GUI.Arm(rest);
			Host.Step();
			break;
		case "pause":
			Host.SendToAll("OnApplicationPause", rest == "on");
			break;
		case "focus":
			Host.SendToAll("OnApplicationFocus", rest == "on");
			break;
		case "show":
			if (rest.Length == 0) {
				foreach (Transform root in Host.roots.ToArray()) Show(root, 0);
			} else Show(Lookup(rest).transform, 0);
			break;
		default:
			Console.WriteLine("[player] unknown command " + words[0]);
			break;
		}
	}

	static float Number(string text)
	{
		return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
	}

	// An NGUI event delegate with parameters: the scripts' method of that name with as many parameters as values.
	static bool CallWith(GameObject go, string name, string[] values)
	{
		bool any = false;
		foreach (Component c in go.components.ToArray()) {
			if (!(c is MonoBehaviour) || c.destroyed) continue;
			foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				ParameterInfo[] ps = m.GetParameters();
				if (m.Name != name || ps.Length != values.Length) continue;
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++) args[i] = Host.Convert(values[i], ps[i].ParameterType);
				try {
					m.Invoke(c, args);
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException);
				}
				any = true;
				break;
			}
		}
		return any;
	}

	// The device's state as the Android bridge and the sign-in service answer it.
	static void Device(string[] words)
	{
		const string bridge = "jp.co.dortedor.chogeplugin.Bridge.";
		switch (words[0]) {
		case "sound":
			// NORMAL or SILENT, as the silent switch stands.
			AndroidJavaObject.answers[bridge + "getSoundMode"] = (int)Enum.Parse(typeof(Garvevik.MuteModeListener.SoundMode), words[1]);
			break;
		case "headset":
			AndroidJavaObject.answers[bridge + "isHeadsetIn"] = words[1] == "in";
			break;
		case "signin":
			Social.signInAnswer = words[1] == "yes";
			break;
		default:
			Console.WriteLine("[player] unknown device state " + words[0]);
			break;
		}
	}

	// PATH is a path from a root, or #TAG; it finds what is there and makes nothing.
	static GameObject Lookup(string path)
	{
		if (path.StartsWith("#")) {
			foreach (Transform t in Host.AllTransforms())
				if (t.gameObject.tag == path.Substring(1) && t.gameObject.activeInHierarchy) return t.gameObject;
			throw new Exception("no active object tagged " + path.Substring(1));
		}
		string[] parts = path.Trim('/').Split('/');
		foreach (Transform root in Host.roots.ToArray()) {
			if (root.gameObject.name != parts[0]) continue;
			Transform t = root;
			for (int i = 1; i < parts.Length && t != null; i++) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.gameObject.name == parts[i]) { next = c; break; }
				t = next;
			}
			if (t != null) return t.gameObject;
		}
		throw new Exception("no object " + path);
	}

	// The screen: the active objects with what their widgets show.
	static void Show(Transform t, int depth)
	{
		GameObject go = t.gameObject;
		if (!go.activeInHierarchy) return;
		StringBuilder sb = new StringBuilder(new string(' ', depth * 2) + go.name);
		foreach (Component c in go.components) {
			if (c.destroyed) continue;
			if (c is UILabel) sb.Append("  label \"" + ((UILabel)c).text + "\"");
			else if (c is UISprite) sb.Append("  sprite " + ((UISprite)c).spriteName);
			else if (c is UITexture && ((UITexture)c).mainTexture != null) sb.Append("  texture " + ((UITexture)c).mainTexture.name);
			else if (c is UISlider) sb.Append("  slider " + ((UISlider)c).value);
			else if (c is UIInput) sb.Append("  input \"" + ((UIInput)c).value + "\"");
			else if (c is Animator) sb.Append("  facing " + (go.transform.eulerAngles.y % 360f + 360f) % 360f);
		}
		Console.WriteLine(sb.ToString());
		foreach (Transform child in t.children.ToArray()) Show(child, depth + 1);
	}
}
