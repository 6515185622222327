// Stands in for the game's scene files (not written): the later scenes and the prefab table.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	// WindowController's dialogs: WindowCont sends them WindowAnim and relies on AnimOff to hide them.
	static readonly string[] dialogs = new string[] { "MiniDecideWindow", "DecideWindow", "MessageWindow", "MiniMessageWindow", "RewardWindow", "ErrorWindow", "CustomWindow", "CustomWindow2" };

	static void Other(string scene)
	{
		string[] windows;
		switch (scene) {
		case "Title":
			// OptionController: Credit/Copyright send WindowChange to MainCont, DataMigration reads the migration form (window 3).
			Common("TitleController", typeof(TitleController), typeof(OptionController));
			windows = WindowPaths(5);
			windows[2] = "UIRoot/Windows/InputForm";
			windows[3] = "UIRoot/Windows/MigrationForm";
			Windows(windows);
			Add(windows[1], null, typeof(SettingReceiver));
			// InputNameController closes the name form, so it sits beside the form, not on it.
			Add("UIRoot/Windows/InputName", null, typeof(InputNameController));
			break;
		case "Movie":
			Common("MovieController", typeof(MovieController));
			Windows(WindowPaths(1));
			Talk("MovieController");
			break;
		case "SelectTutorial1":
			Common("SelectTutorialController", typeof(SelectTutorialController), typeof(TalkController));
			QuestMap("SelectTutorialController", WindowPaths(20));
			Talk("SelectTutorialController");
			// The guide pointer's tweens are keyed by their group; the growth talk moves the one of group 99.
			GameObject pointer = Add("SelectTutorialController/Pointer", null, typeof(TweenPosition));
			pointer.GetComponent<TweenPosition>().tweenGroup = 99;
			// Its play-tween targets it and switches it on to play.
			UIPlayTween pointerTween = Add("SelectTutorialController/PointerTween", null, typeof(UIPlayTween)).GetComponent<UIPlayTween>();
			pointerTween.tweenTarget = pointer;
			pointerTween.enableDisabledTarget = true;
			break;
		case "Tutorial":
			Common("TutorialController", typeof(TutorialController), typeof(TalkController));
			Windows(WindowPaths(14));
			Talk("TutorialController");
			Battle(false);
			Add("UIRoot/MainPanel/Score", null, typeof(UITweenControl));
			for (int i = 3; i <= 8; i++) Add("UIRoot/Telop/CutIN" + i, null, typeof(CutInEffect));
			break;
		case "SelectQuest":
			// OptionController: SelectQuestController sends twitterShareWithResourceImg and GoReview to its own object.
			Common("SelectQuestController", typeof(SelectQuestController), typeof(OptionController));
			windows = WindowPaths(21);
			windows[7] = "UIRoot/Windows/InputForm";
			QuestMap("SelectQuestController", windows);
			Add(windows[1], null, typeof(SettingReceiver));
			Add("UIRoot/Windows/InputName", null, typeof(InputNameController));
			Add("InputController", null, typeof(InputController));
			// The status character finds the screen mask among the telop's children; it is hidden until a window masks the screen.
			Add("UIRoot/Telop/ScreenMask", null).SetActive(false);
			break;
		case "Quest":
			// OptionController: BattleController sends twitterShareWithImageStart to its own object.
			Common("BattleController", typeof(BattleController), typeof(OptionController));
			windows = WindowPaths(14);
			Windows(windows);
			for (int i = 0; i < 5; i++) Add(windows[7] + "/LVUP" + i, null, typeof(WindowAnimation), typeof(UISprite));
			Battle(true);
			Add("UIRoot/Telop/CutIN", null, typeof(CutInEffect));
			// The cut-in's tweens (scene values): its text play tween shrinks the skill name 3 to 1, its clip play tween (second group) fades the picture out.
			TweenScale nameScale = Add("UIRoot/Telop/CutIN/cutInTextObj", null, typeof(TweenScale)).GetComponent<TweenScale>();
			nameScale.from = new Vector3(3f, 3f, 3f);
			nameScale.duration = 0.3f;
			nameScale.enabled = false;
			Add("UIRoot/Telop/CutIN/textPanelTween", null, typeof(UIPlayTween)).GetComponent<UIPlayTween>().tweenTarget = nameScale.gameObject;
			TweenAlpha fade = Add("UIRoot/Telop/CutIN/imagePanel", null, typeof(UIPanel), typeof(TweenAlpha)).GetComponent<TweenAlpha>();
			fade.to = 0f;
			fade.duration = 0.3f;
			fade.tweenGroup = 1;
			fade.enabled = false;
			Add("UIRoot/Telop/CutIN/clipTween", null, typeof(UIPlayTween)).GetComponent<UIPlayTween>().tweenTarget = fade.gameObject;
			// The result windows' parts, found among their children: the stars (5), gold, RP and rank (6), EXP per unit (7), the rank-up (12).
			foreach (string star in new string[] { "stageStar1", "stageStar2", "stageStar3" }) Add(windows[5] + "/" + star, null, typeof(UISprite));
			foreach (string label in new string[] { "GetGold", "GetRP", "NextRank", "NowRank" }) Add(windows[6] + "/" + label, null, typeof(UILabel));
			Add(windows[6] + "/RPSlider", null, typeof(UISlider));
			Add(windows[7] + "/GetEXP", null, typeof(UILabel));
			for (int i = 0; i < 5; i++) {
				Add(windows[7] + "/Chara" + i, null, typeof(UISprite));
				Add(windows[7] + "/EXP" + i, null, typeof(UISlider));
				Add(windows[7] + "/name" + i, null, typeof(UILabel));
				Add(windows[7] + "/lv" + i, null, typeof(UILabel));
			}
			Add(windows[12] + "/Rank", null, typeof(UILabel));
			Add(windows[12] + "/MaxAP", null, typeof(UILabel));
			break;
		case "first_scene":
			Add("Menu", null, typeof(Menu));
			break;
		case "next_scene":
			Add("Back", null, typeof(Back));
			break;
		}
	}

	// What CommonController finds in every scene after the first: MainCont, WindowCont, EffectController, the UI root, the main panel and the touch effect.
	// RequireComponent adds the rest: FadeController to WindowController, TalkController to MovieController, MydataController to SelectQuestController.
	static void Common(string main, params Type[] components)
	{
		Add("UIRoot", "UIRoot");
		Add("UIRoot/MainPanel", "MainPanel");
		Add("UIRoot/TouchEffect", null, typeof(TapEffect));
		Add(main, "MainCont", components);
		Add("WindowCont", "WindowCont", typeof(WindowController));
		foreach (string dialog in dialogs) Add("WindowCont/" + dialog, null, typeof(WindowAnimation));
		Add("EffectController", null, typeof(EffectController));
	}

	static string[] WindowPaths(int count)
	{
		string[] paths = new string[count];
		for (int i = 0; i < count; i++) paths[i] = "UIRoot/Windows/Window" + i;
		return paths;
	}

	// WindowController.SceneWindows; every window gets WindowOpening/WindowClosing's WindowAnim.
	static void Windows(string[] paths)
	{
		foreach (string path in paths) Add(path, null, typeof(WindowAnimation));
		Array("WindowController.SceneWindows", paths);
	}

	// The talk window's text: TalkController shows its TalkBox to start the typing.
	static void Talk(string main)
	{
		Add(main + "/TalkBox", null, typeof(TextWriterEffect));
	}

	// SelectQuest and SelectTutorial1: the stage list (3), the party window (4), the unit status (5), the missions (8) and the player's status.
	static void QuestMap(string main, string[] windows)
	{
		windows[3] = "UIRoot/SelectQuest";
		windows[4] = "UIRoot/UnitWindow";
		windows[5] = "UIRoot/UnitStatusWindow";
		windows[8] = "UIRoot/MissionList";
		Windows(windows);
		Add(windows[4], null, typeof(UnitSetController));
		Add(windows[5], null, typeof(UnitStatusController));
		Add(windows[5] + "/lvUpBtn", null, typeof(ButtonMessenger));
		Add(main + "/StatusBack", null, typeof(WindowAnimation));
		// The stage boxes "0" to "9" receive SetValue; their labels and sprites are found among the box's children (not by path).
		for (int i = 0; i < 10; i++) {
			string box = main + "/StageBoxListRoot/" + i;
			Add(box, null, typeof(ButtonMessenger));
			foreach (string label in new string[] { "QuestNo", "QuestName", "UseAP", "Preferred" }) Add(box + "/" + label, null, typeof(UILabel));
			foreach (string sprite in new string[] { "NewLabel", "ClearLabel", "Star0", "Star1", "Star2" }) Add(box + "/" + sprite, null, typeof(UISprite));
		}
		// The mission box's reward button gets its target and value.
		Add(main + "/MissionBoxPrefab/RewardBase/Reward", null, typeof(ButtonMessenger));
		// MydataController finds these among StatusWindow's labels (not by path), and writes APTimeLabel at once.
		GameObject apLabel = Add("UIRoot/MainPanel/StatusWindow/APLabel", null, typeof(SliderController), typeof(UILabel));
		// The AP slider notifies the AP label of each change.
		Add("UIRoot/MainPanel/StatusWindow/APSlider", null, typeof(UISlider)).GetComponent<UISlider>().eventReceiver = apLabel;
		Add("UIRoot/MainPanel/StatusWindow/APTimeLabel", null, typeof(UILabel));
		foreach (string label in new string[] { "NameLabel", "RankLabel", "RPLeftLabel", "GoldLabel", "GemLabel" }) Add("UIRoot/MainPanel/StatusWindow/" + label, null, typeof(UILabel));
		// The map's quest icons and the labels of the mission box and the unit status, found among their parents' children.
		for (int i = 1; i <= 11; i++) Add(main + "/QuestList/" + i + "/Icon", null, typeof(ButtonMessenger));
		foreach (string label in new string[] { "Name", "Request", "ItemNum", "ProgressLabel" }) Add(main + "/MissionBoxPrefab/" + label, null, typeof(UILabel));
		foreach (string label in new string[] { "UnitName", "LvLabel", "NextExpLabel", "HpLabel", "AtkLabel", "SpdLabel", "SkillLvLabel", "SkillName", "Description1", "Description2", "Description3", "CharaInfoLabel" }) Add(windows[5] + "/" + label, null, typeof(UILabel));
		// The skill level-up's fireworks, among the UI effects.
		Array("EffectController.UIEffectList", "EffectController/hanabi2");
	}

	// Quest and Tutorial: the units, the input, the camera, the damage popups and the battle field's areas.
	static void Battle(bool quest)
	{
		// The effects the units play by name.
		Array("EffectController.CommonEffectList", "EffectController/HitEffect", "EffectController/DamageEffect1", "EffectController/DeadEffect");
		Array("EffectController.EnvironmentEffectList", "EffectController/Shadow");
		Add("Unit", null, typeof(UnitController));
		Add("InputController", null, typeof(InputController));
		// The camera's tilt, place and size (scene values): the party's search points are found through the tilt; the field
		// (lanes x -50 to 50, the party at z 0) is on the screen, so a touch finds the units and the enemies.
		GameObject camera = Add("Main Camera", "MainCamera", typeof(CameraController));
		camera.transform.eulerAngles = new Vector3(30f, 0f, 0f);
		camera.transform.position = new Vector3(0f, 100f, -100f);
		camera.GetComponent<Camera>().orthographicSize = 100f;
		Add("PopUpText/Damage", null, typeof(PopUpDamage));
		// The damage pop-up's textPrefab: a widget with the four digit sprites.
		Add("PopUpText/Damage/textPrefab", null, typeof(UIWidget));
		for (int i = 1; i <= 4; i++) Add("PopUpText/Damage/textPrefab/" + i, null, typeof(UISprite));
		Add("UIRoot/PopUpText/Splite", null, typeof(PopUpSplite));
		Add("LoseArea", null, typeof(LoseArea));
		Add("EmergeArea", null, typeof(EmergeArea));
		// Its five lane marks, one a lane, in lane order.
		for (int i = 0; i < 5; i++) Add("EmergeArea/Mark" + i, null);
		// The controllers find these among MainPanel's children (not by path) and use them at once.
		Add("UIRoot/MainPanel/WaveNum", null);
		Add("UIRoot/MainPanel/SkillWindow/CharaPanel", null);
		Add("UIRoot/MainPanel/SkillWindow/SkillName", null);
		Add("UIRoot/MainPanel/SkillWindow/Btn0", null, typeof(ButtonMessenger));
		Add("UIRoot/MainPanel/SkillWindow/BtnShadow", null);
		Add("UIRoot/MainPanel/PlayerSlider", null);
		Add("UIRoot/MainPanel/EnemySlider", null);
		Add("UIRoot/MainPanel/PauseBtn", null);
		Add("UIRoot/MainPanel/FastBtn", null);
		if (quest) Add("UIRoot/MainPanel/RecordBtn", null);
	}

	static void Prefabs()
	{
		Host.prefabs.Add(new KeyValuePair<string, Type[]>("Player/Prefabs/player*", new Type[] { typeof(PlayerController), typeof(CharacterStatus) }));
		// Enemy prefabs are named as Stage data's ObjName; Enemy/Prefabs/EnemySlider has no project component.
		Host.prefabs.Add(new KeyValuePair<string, Type[]>("Enemy/Prefabs/slime*", new Type[] { typeof(EnemyController), typeof(CharacterStatus) }));
		Host.prefabs.Add(new KeyValuePair<string, Type[]>("Skill/Prefabs/Skill*", new Type[] { typeof(UnitSkillController) }));
		// The units find their repel body among their children, and a player its outline material on the second.
		Host.prefabChildren.Add(new KeyValuePair<string, string[]>("Player/Prefabs/player*", new string[] { "Repel", "Model" }));
		Host.prefabChildren.Add(new KeyValuePair<string, string[]>("Enemy/Prefabs/slime*", new string[] { "Repel" }));
		// The HP bar's SP gauge.
		Host.prefabChildren.Add(new KeyValuePair<string, string[]>("Player/Prefabs/UnitSlider", new string[] { "SkillBar" }));
		Host.assets.Add(new KeyValuePair<string, Type>("Texture/*", typeof(Texture2D)));
		Host.assets.Add(new KeyValuePair<string, Type>("QuestList/*", typeof(TextAsset)));
		Host.assets.Add(new KeyValuePair<string, Type>("Stage/*", typeof(TextAsset)));
		Host.assets.Add(new KeyValuePair<string, Type>("Movie/*", typeof(TextAsset)));
		Host.assets.Add(new KeyValuePair<string, Type>("Skill/Status/*", typeof(TextAsset)));
		// The project's layers (its settings); the hit triggers tell the sides apart by them.
		LayerMask.layerNames[8] = "Player";
		LayerMask.layerNames[9] = "Enemy";
		LayerMask.layerNames[10] = "InactiveArea";
		// The prefabs' values: the units' and the enemies' layers, the slime's kind (101, counted under "10" in DefeatList).
		for (int i = 1; i <= 10; i++) ((GameObject)Resources.Load("Player/Prefabs/player" + i)).layer = 8;
		GameObject slime = (GameObject)Resources.Load("Enemy/Prefabs/slime1");
		slime.layer = 9;
		slime.GetComponent<CharacterStatus>().unitID = 101;
	}
}
