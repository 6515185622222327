// Stands in for the game's scene files (not written): for each scene, only the objects that carry the project's own components, with their tags; and the prefab table.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	public static void Install()
	{
		Host.sceneNames = new List<string>(new string[] { "Splash2_Black_v", "Title", "Movie", "SelectTutorial1", "Tutorial", "SelectQuest", "Quest", "first_scene", "next_scene" });
		Host.sceneBuilder = Build;
		Host.prefabs.Clear();
		Host.assets.Clear();
		Host.prefabChildren.Clear();
		Prefabs();
	}

	static void Build(string scene)
	{
		switch (scene) {
		case "Splash2_Black_v":
			Splash();
			break;
		default:
			Other(scene);
			break;
		}
	}

	// An object at a path (its parents made as needed), with a tag and components.
	static GameObject Add(string path, string tag, params Type[] components)
	{
		string[] parts = path.Split('/');
		GameObject go = null;
		foreach (Transform root in Host.roots.ToArray())
			if (root.gameObject.name == parts[0] && !root.gameObject.keepOnLoad) go = root.gameObject;
		if (go == null) go = new GameObject(parts[0]);
		for (int i = 1; i < parts.Length; i++) go = go.transform.Find(parts[i]).gameObject;
		if (tag != null) go.tag = tag;
		foreach (Type t in components) if (go.GetComponent(t) == null) go.AddComponent(t);
		return go;
	}

	static void Array(string field, params string[] items)
	{
		Host.arrays[field] = items;
	}

	// The persistent objects are made once, by the first scene; CommonController keeps its own object on later loads.
	static void Splash()
	{
		GameObject common = Add("CommonController", "CommonCont", typeof(CommonController), typeof(OmotenashiController), typeof(Garvevik.SNSShare), typeof(AchieveManager));
		// The one value the scene gives: its DataManager encrypts the slots that DataManager lists.
		common.GetComponent<DataManager>().useEncryption = true;
		Add("SoundEffectController", null, typeof(SoundEffectController));
		Add("ServerAPI", null, typeof(ServerAPI), typeof(TransferConvert));
		Add("UIRoot", "UIRoot");
		Add("UIRoot/MainPanel", "MainPanel");
		Add("UIRoot/TouchEffect", null, typeof(TapEffect));
		Add("SplashController", "MainCont", typeof(SplashController));
		Add("WindowCont", "WindowCont", typeof(WindowController), typeof(FadeController));
		foreach (string dialog in dialogs) Add("WindowCont/" + dialog, null, typeof(WindowAnimation));
		Add("EffectController", null, typeof(EffectController));
	}
}
