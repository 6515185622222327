/*
 * Runs game components that the scene flow never reaches, one xUnit fact per component, and drives
 * them frame by frame through Host.Step and Host.Run. Buttons are pressed by arming a label with
 * GUI.Arm before the step that draws it, and keys by Host.PressKey before a step. Printed captures
 * console output, so log lines and device-bridge calls can be asserted as text. Several facts
 * change static state: answers, sceneBuilder, prefabs, debug settings, capture frame rate and
 * level name. The constructor or a finally block resets each one so it cannot carry into the next
 * fact.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garvevik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The parts that nothing in the game's flow calls: each run through its own code.
public class UnusedPartsTests : EngineTest
{
	/// <summary>
	/// Prefix of the static bridge class, joined to a method name to form the answer key for that
	/// call.
	/// </summary>
	const string Bridge = "jp.co.dortedor.chogeplugin.Bridge.";

	/// <summary>
	/// xUnit builds a new instance for every fact, so this runs before each one and clears static
	/// state left by an earlier fact.
	/// </summary>
	public UnusedPartsTests()
	{
		// Leftover answers would make a later device call return another fact's value instead of
		// failing visibly.
		AndroidJavaObject.answers.Clear();
		// With no builder, a fact that loads a scene gets whatever Host does by default, not
		// another fact's dialog builder.
		Host.sceneBuilder = null;
	}

	// What the code printed (log lines, device calls) while it ran.
	static string Printed(Action run)
	{
		// The finally block puts the original writer back even when run throws, so later output
		// does not land in a writer nobody reads.
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try {
			run();
		} finally {
			Console.SetOut(console);
		}
		return printed.ToString();
	}

	[Fact]
	public void MenuSendsToTheAdServiceAndSwitchesScenesWithBack()
	{
		new GameObject("Menu").AddComponent<Menu>();
		// Each button is armed and then stepped on its own frame, so each label is matched on the
		// pass that draws it.
		string printed = Printed(delegate {
			GUI.Arm("sendConversion");
			Host.Step();
			GUI.Arm("showAd");
			Host.Step();
			GUI.Arm("delete ads");
			Host.Step();
			GUI.Arm("Next Scene");
			Host.Step();
		});
		// After sendConversion, the stored install id and the locally computed one are expected to
		// match.
		Assert.Equal(OmotePlugin.GetInstallIdLocal(), OmotePlugin.GetInstallId());
		Assert.Contains("AdViewPromise.Remove() POPUP", printed);
		Assert.Equal("next_scene", Application.loadedLevelName);

		// Back is added after Menu has switched scenes, and its button is expected to return to
		// first_scene.
		new GameObject("Back").AddComponent<Back>();
		GUI.Arm("Back");
		Host.Step();
		Assert.Equal("first_scene", Application.loadedLevelName);
	}

	[Fact]
	public void NativeCallsTheDeviceBridge()
	{
		// Init runs before any answers exist; the calls below read the answers only when they run.
		new GameObject("Native").AddComponent<Native>().Init();
		// Each key pairs a receiver name with a member, so currentActivity, getApplicationContext,
		// getPackageManager, getPackageInfo and versionName resolve in turn to "1.2.0".
		AndroidJavaObject.answers["com.unity3d.player.UnityPlayer.currentActivity"] = new AndroidJavaClass("activity");
		AndroidJavaObject.answers["activity.getApplicationContext"] = new AndroidJavaClass("context");
		AndroidJavaObject.answers["context.getPackageManager"] = new AndroidJavaClass("packageManager");
		AndroidJavaObject.answers["packageManager.getPackageInfo"] = new AndroidJavaClass("packageInfo");
		AndroidJavaObject.answers["packageInfo.versionName"] = "1.2.0";
		AndroidJavaObject.answers[Bridge + "getCurrentBatteryLevel"] = 0.5f;
		AndroidJavaObject.answers[Bridge + "getCurrentBatteryState"] = 2;
		GameObject target = new GameObject("Target");

		string printed = Printed(delegate {
			Native.ShowDialog("Title", "Text");
			Native.ShowDialogWithOKCacel("Title", "Text", target, "OnDialog");
		});
		// The printed calls show that the default button labels OK, and OK and Cancel, are
		// appended after the caller's arguments.
		Assert.Contains("Bridge.CallStatic showDialog(Title, Text, OK)", printed);
		Assert.Contains("Bridge.CallStatic showDialogWithOKCacel(Title, Text, Target, OnDialog, OK, Cancel)", printed);
		Assert.Equal("1.2.0", Native.GetAppVersion());
		// Numeric answers come back as strings: 0.5f as "0.5" and 2 as "2".
		Assert.Equal("0.5", Native.GetBatteryLevel());
		Assert.Equal("2", Native.GetBatteryState());
	}

	[Fact]
	public void DialogCancelRunsTheCallbackAndClosesTheDialog()
	{
		DialogManager dialog = null;
		// LoadScene hands the scene name to this builder, which lets the fact keep a reference to
		// the DialogManager it creates.
		Host.sceneBuilder = delegate(string scene) { dialog = new GameObject("Dialog").AddComponent<DialogManager>(); };
		Host.LoadScene("Dialog");
		// Canvas as the parent shows the dialog is placed under a canvas, not left at the root.
		Assert.Equal("Canvas", dialog.transform.parent.name);

		List<bool> answers = new List<bool>();
		dialog.InitWithOKCancel("Quit", "Quit the game?", delegate(bool ok) { answers.Add(ok); });
		Assert.Equal("Quit", dialog.GO_Title.GetComponent<Text>().text);
		Assert.Equal("Cancel", dialog.GO_Button2.transform.FindChild("Text").GetComponent<Text>().text);
		// A two-button dialog hides the third button.
		Assert.False(dialog.GO_Button3.activeSelf);

		dialog.GO_Button2.SendMessage("OnClick");
		Host.Step();
		Assert.Equal(new[] { false }, answers);
		// Unity's overloaded == is true for a destroyed object, which Assert.Null would not see,
		// so this checks that the dialog was destroyed.
		Assert.True(dialog == null);
	}

	[Fact]
	public void EscapeRunsTheBackKeyCallback()
	{
		int presses = 0;
		AndroidBackKeyEvent back = new GameObject("Back").AddComponent<AndroidBackKeyEvent>();
		// This press comes before Init sets a callback; the step must get through it without
		// counting.
		Host.PressKey(KeyCode.Escape);
		Host.Step();
		// The extra step after Init lets the component see the callback before the next press.
		// Only this second press counts, so presses ends at 1.
		back.Init(delegate { presses++; });
		Host.Step();
		Host.PressKey(KeyCode.Escape);
		Host.Step();
		Assert.Equal(1, presses);
	}

	[Fact]
	public void FpsAndOnScreenLogDrawWithoutFailing()
	{
		new GameObject("FPS").AddComponent<FPSDisplay>();
		new GameObject("Log").AddComponent<Garvevik.Debug>();
		// The tag "T" shows up in every printed line as "[T]" after the level marker.
		Garvevik.Debug.SetDebugLogOnScreen(true);
		Garvevik.Debug.SetTag("T");
		try {
			string printed = Printed(delegate {
				Garvevik.Debug.LogWarning("low battery");
				Garvevik.Debug.LogError("no network");
				// With no capacity the on-screen log still keeps the newest entry.
				Garvevik.Debug.SetLogOnScreenMaxCapacity(0);
				Garvevik.Debug.SetLogOnScreenClear();
				Garvevik.Debug.Log("first after clear");
				// A second of frames makes both components draw. Any failure while drawing would
				// show up as an "[exception]" line.
				Host.Run(1f);
			});
			Assert.Contains("[warning] [T] low battery", printed);
			Assert.Contains("[error] [T] no network", printed);
			Assert.DoesNotContain("[exception]", printed);
		} finally {
			// Tag, on-screen flag and capacity are static, so they go back to their defaults here
			// for the facts that follow.
			Garvevik.Debug.SetTag(string.Empty);
			Garvevik.Debug.SetDebugLogOnScreen(false);
			Garvevik.Debug.SetLogOnScreenMaxCapacity(20);
			Garvevik.Debug.SetLogOnScreenClear();
		}
	}

	[Fact]
	public void ScreenCaptureWritesNumberedFramesUntilEscape()
	{
		ScreenCapture capture = new GameObject("Capture").AddComponent<ScreenCapture>();
		try {
			GUI.Arm("Start Recording");
			// The armed label starts recording on this step. The 0.1 s run then gives enough
			// frames for at least the first two numbered files.
			Host.Step();
			Host.Run(0.1f);
			// Recording fixes the capture frame rate at 30.
			Assert.Equal(30, Time.captureFramerate);
			Assert.True(File.Exists(Path.Combine(dataFolder, "Movie10000.png")));
			Assert.True(File.Exists(Path.Combine(dataFolder, "Movie10001.png")));

			// Escape ends the recording by disabling the component.
			Host.PressKey(KeyCode.Escape);
			Host.Step();
			Assert.False(capture.enabled);

			// A second recording under the same name leaves the first one's images alone.
			capture.enabled = true;
			string printed = Printed(delegate {
				GUI.Arm("Start Recording");
				Host.Step();
				Host.Run(0.1f);
			});
			Assert.DoesNotContain("CaptureScreenshot", printed);
		} finally {
			// captureFramerate is static on Time; leaving it at 30 would fix the frame rate for
			// the rest of the run.
			Time.captureFramerate = 0;
		}
	}

	[Fact]
	public void EffectChainPlaysEachEffectUnlessTheFunctionSkipsThem()
	{
		// EffectChain is expected to find this controller by the "CommonCont" tag. Disabling it
		// keeps its own Update from running, and mainReady is set by hand.
		CommonController common = new GameObject("CommonController").AddComponent<CommonController>();
		common.gameObject.tag = "CommonCont";
		common.enabled = false;
		common.mainReady = true;
		EffectController effects = new GameObject("EffectController").AddComponent<EffectController>();
		effects.CommonEffectRoot = new GameObject("CommonEffect").transform;
		GameObject prefab = new GameObject("Hit");
		// The prefab carries a playing ParticleSystem, so each copy has something to play.
		prefab.AddComponent<ParticleSystem>().Play();
		effects.CommonEffectList.Add(prefab);
		common.effectController = effects;
		EffectChain chain = new GameObject("Chain").AddComponent<EffectChain>();
		// A few frames are needed before the chain reports ready.
		Host.Run(0.2f);
		Assert.True(chain.ready);

		EffectChain.ChainSet hit = new EffectChain.ChainSet();
		hit.effectName = "Hit";
		hit.position = new Vector3(1f, 2f, 3f);
		hit.velocity = Vector3.zero;
		// A second argument of 1 makes the function skip the effect. Its copy exists under the
		// root but stays inactive.
		chain.EffectChainStart(new[] { hit }, 1);
		Host.Step();
		Assert.False(effects.CommonEffectRoot.GetChild(0).gameObject.activeSelf);

		// With 0 the effect plays: the first child becomes active at the set position (1, 2, 3).
		chain.EffectChainStart(new[] { hit }, 0);
		Host.Step();
		Transform played = effects.CommonEffectRoot.GetChild(0);
		Assert.True(played.gameObject.activeSelf);
		Assert.Equal(new Vector3(1f, 2f, 3f), played.position);

		// An effect with a velocity moves that far a second.
		hit.velocity = new Vector3(3f, 0f, 0f);
		chain.EffectChainStart(new[] { hit }, 0);
		Host.Run(1f);
		// The earlier copy is still playing, so the new one is read as the second child. It starts
		// at x = 1 and should reach about 1 + 3 × 1 = 4; the range allows for frame timing.
		Assert.InRange(effects.CommonEffectRoot.GetChild(1).position.x, 3.5f, 4.7f);
	}

	[Fact]
	public void UIEffectEndsAfterItsTimeAndShakeSwingsAroundTheTargetsPlace()
	{
		EffectController effects = new GameObject("EffectController").AddComponent<EffectController>();
		effects.UIEffectRoot = new GameObject("UIEffectRoot").transform;
		effects.UIEffectList.Add(new GameObject("Flash"));
		// Per the asserts, the flash is still active after 0.5 s and inactive after 1.5 s.
		GameObject flash = effects.UIEffectPlay("Flash", Vector3.zero, Vector3.zero, null, 0f, 1f, 1);
		Host.Run(0.5f);
		Assert.True(flash.activeSelf);
		Host.Run(1f);
		Assert.False(flash.activeSelf);

		GameObject target = new GameObject("Window");
		target.transform.localPosition = new Vector3(50f, 20f, 3f);
		// Each frame the shake moves only x, within 10 units either side of 50, and keeps y and z
		// at 20 and 3.
		effects.ShakeObject(target, 1f, 100f, 5f);
		for (int i = 0; i < 20; i++) {
			Host.Step();
			Assert.InRange(target.transform.localPosition.x, 40f, 60f);
			Assert.Equal(20f, target.transform.localPosition.y);
			Assert.Equal(3f, target.transform.localPosition.z);
		}
	}

	[Fact]
	public void ComboShowsOneSpritePerDigitThenFadesOut()
	{
		PopUpCombo combo = new GameObject("Combo").AddComponent<PopUpCombo>();
		// Three digit children, Num1 to Num3, give the combo one sprite per digit place.
		for (int i = 1; i <= 3; i++) {
			GameObject digit = new GameObject("Num" + i);
			digit.transform.parent = combo.transform;
			digit.AddComponent<UISprite>();
		}
		combo.comboLabel = new GameObject("Label").AddComponent<UISprite>();
		combo.ComboPanel = combo.gameObject.AddComponent<UIPanel>();
		// The first step runs Start, which sets ready.
		Host.Step();
		Assert.True(combo.ready);

		// 157 is split into digits with index 0 holding the ones: [0] = 7, [1] = 5 and [2] = 1,
		// each shown as "skill" plus the digit.
		combo.receiveCombo(157);
		Host.Step();
		Assert.Equal("skill1", combo.comboSprite[2].spriteName);
		Assert.Equal("skill5", combo.comboSprite[1].spriteName);
		Assert.Equal("skill7", combo.comboSprite[0].spriteName);
		Assert.True(combo.comboSprite[2].gameObject.activeSelf);

		// After 4 s the digits and label are hidden, the panel is faded to alpha 0 and the scale
		// is back at 1.
		Host.Run(4f);
		Assert.False(combo.comboSprite[0].gameObject.activeSelf);
		Assert.False(combo.comboLabel.gameObject.activeSelf);
		Assert.Equal(0f, combo.ComboPanel.alpha);
		Assert.Equal(new Vector3(1f, 1f, 1f), combo.transform.localScale);
	}

	[Fact]
	public void FallThroughCatcherRecordsUnhandledInputWhileEnabled()
	{
		NGUIFallThroughCatcher catcher = new GameObject("Catcher").AddComponent<NGUIFallThroughCatcher>();
		// Adding the catcher registers its object as NGUI's fall-through target for input that no
		// widget handles.
		Assert.Same(catcher.gameObject, UICamera.fallThrough);

		UICamera.fallThrough.SendMessage("OnPress", true);
		Assert.Equal("TouchStart", catcher.get_state());
		UICamera.fallThrough.SendMessage("OnDrag", new Vector2(3f, 0f));
		Assert.Equal(NGUIFallThroughCatcher.State.Drag, catcher.state);
		catcher.stateWait();
		// stateWait puts the catcher back to Wait after the drag.
		Assert.Equal(NGUIFallThroughCatcher.State.Wait, catcher.state);

		catcher.enabled = false;
		// Disabling the catcher unregisters it and clears fallThrough.
		Assert.Null(UICamera.fallThrough);
	}

	[Fact]
	public void DisplaySizeConvertsTheScreenToUIUnits()
	{
		GameObject root = new GameObject("UIRoot");
		root.AddComponent<UIRoot>().manualHeight = 960;
		GameObject panel = new GameObject("Panel");
		panel.transform.parent = root.transform;
		DisplaySize.instance.gameObject = panel;
		// With manualHeight 960, the height is 960 and the width is ceil(Screen.width × 960 /
		// Screen.height). A 640×1136 screen gives 540.8, so the width is 541.
		DisplaySize.instance.CalculateSize();
		Assert.Equal(Mathf.Ceil(Screen.width * 960f / Screen.height), DisplaySize.instance.width);
		Assert.Equal(960f, DisplaySize.instance.height);
	}

	[Fact]
	public void ServerInfomationKeepsTheLastAnnouncementList()
	{
		ServerInfomation info = new GameObject("Info").AddComponent<ServerInfomation>();
		// The other keys each entry carries, shared by both lists so that only id and title
		// differ.
		string fields = "\"type\":\"1\",\"text\":\"\",\"create_time\":\"\",\"update_time\":\"\",\"info_time\":\"\",\"create_time_10\":\"\",\"create_time_14\":\"\",\"update_time_10\":\"\",\"update_time_14\":\"\",\"show_alert\":\"0\"";
		info.SetInfomation((IList)MiniJSON.Json.Deserialize("[{\"id\":\"3\",\"title\":\"Old\"," + fields + "}]"));
		// The second list replaces the first instead of adding to it, so one entry remains and id
		// 3 is gone.
		info.SetInfomation((IList)MiniJSON.Json.Deserialize("[{\"id\":\"7\",\"title\":\"Maintenance\"," + fields + "}]"));
		Assert.Equal(1, info.InfoCount);

		ServerInfomation.ServerResponce found = new ServerInfomation.ServerResponce();
		// SearchID takes the id as an int even though the JSON holds it as the string "7"; on a
		// match it fills found.
		Assert.True(info.SearchID(7, ref found));
		Assert.Equal("Maintenance", found.title);
		Assert.False(info.SearchID(3, ref found));
	}

	[Fact]
	public void CameraMovesTowardItsTargetAndReturnsToItsStart()
	{
		GameObject go = new GameObject("Main Camera");
		go.tag = "MainCamera";
		go.AddComponent<Camera>().orthographicSize = 115f;
		go.transform.position = new Vector3(0f, 129f, -208f);
		CameraController cam = go.AddComponent<CameraController>();
		// The first step lets the controller take its start position and size: (0, 129, -208) and
		// 115.
		Host.Step();

		cam.toPos = new Vector3(0f, 0f, 0f);
		cam.moveFlag = true;
		// The size changes mid-move; returning to the start must put it back to 115.
		Camera.main.orthographicSize = 60f;
		// The check goes on while the camera comes nearer and ends the move within 2 units.
		cam.ReturnIniPosCheck();
		Host.Run(1f);
		// After a second the camera is partway there: y is between the start height and the
		// target.
		Assert.True(go.transform.position.y < 129f && go.transform.position.y > 0f);
		cam.ReturnIniPosCheck();
		Assert.True(cam.moveFlag);
		Host.Run(1f);

		cam.ReturnIniPosCheck();
		Assert.False(cam.moveFlag);
		// Ending the move puts the camera back at its start position.
		Assert.Equal(new Vector3(0f, 129f, -208f), go.transform.position);
		Assert.Equal(115f, Camera.main.orthographicSize);
		cam.moveFlag = true;
		// The camera is now about 245 units from the origin target, well over 2, so the check
		// leaves the move running.
		cam.ReturnIniPosCheck();
		Assert.True(cam.moveFlag);
	}

	[Fact]
	public void UIRootAdjustersRaiseTheHeightSoTheBaseWidthFits()
	{
		GameObject a = new GameObject("UIRootA");
		GameObject b = new GameObject("UIRootB");
		UIRootScale scale = a.AddComponent<UIRootScale>();
		b.AddComponent<UIRootVerticalAdjuster>();
		Host.Step();
		// The adjusters keep a base width of 720 by raising the height to Screen.height × 1280 /
		// Screen.width. For 1080×1920 that is 2275.5, truncated to 2275.
		int expected = (int)(720 * ((float)(Screen.height * 1280) / (float)(Screen.width * 720)));
		foreach (GameObject go in new[] { a, b }) {
			UIRoot root = go.GetComponent<UIRoot>();
			Assert.Equal(expected, root.manualHeight);
			Assert.Equal(1, root.minimumHeight);
			Assert.Equal(int.MaxValue, root.maximumHeight);
		}
		// ratio is the screen height over the new manual height, about 0.844 for 1920 / 2275.
		Assert.Equal((float)Screen.height / expected, scale.ratio);
	}

	[Fact]
	public void GetTextCodeTellsTheEncodingOfTextCheckersReferenceText()
	{
		TextChecker checker = new GameObject("Checker").AddComponent<TextChecker>();
		// The step runs Start, which sets the reference text the checks encode.
		Host.Step();
		Assert.Equal(Encoding.UTF8, GetTextCode.GetCode(Encoding.UTF8.GetBytes(checker.defaultText)));
		Assert.Equal(932, GetTextCode.GetCode(Encoding.GetEncoding(932).GetBytes(checker.defaultText)).CodePage);
		Assert.Equal(Encoding.ASCII, GetTextCode.GetCode(Encoding.ASCII.GetBytes("abc")));
		// A byte sequence that GetCode cannot match to any encoding gives null.
		Assert.Null(GetTextCode.GetCode(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x01, 0xFF }));
	}

	/// <summary>
	/// Each tool fact gets a new DataManager on its own object.
	/// </summary>
	static DataManager Data()
	{
		return new GameObject("DataManager").AddComponent<DataManager>();
	}

	[Fact]
	public void StageListCreateLoadsOnlyJsonUnderResources()
	{
		StageListCreate tool = new GameObject("StageListCreate").AddComponent<StageListCreate>();
		tool.dataManager = Data();
		tool.EditText = (TextAsset)Resources.Load("QuestList/QuestList");
		tool.dataPath = "Assets/Resources/QuestList/QuestList.txt";
		// The same asset under a .txt path is refused: EditText is cleared and no stages are
		// loaded.
		tool.checkEditFile();
		Assert.Null(tool.EditText);
		Assert.Empty(tool.stageDataArr);

		tool.EditText = (TextAsset)Resources.Load("QuestList/QuestList");
		tool.dataPath = "Assets/Resources/QuestList/QuestList.json";
		tool.checkEditFile();
		// Under a .json path, every stage in the quest list is copied into stageDataArr in the
		// same order.
		Assert.Equal(tool.questList.stageList.Count, tool.stageDataArr.Count);
		Assert.Equal(tool.questList.stageList[1].stageName, tool.stageDataArr[1].stageName);
	}

	[Fact]
	public void StageDataCreatePlacesTheEnemiesAndReadsThemBack()
	{
		// Prefabs loaded from Enemy/Prefabs get a CharacterStatus, which the placed enemies need;
		// the finally block clears this static list.
		Host.prefabs.Add(new KeyValuePair<string, Type[]>("Enemy/Prefabs/*", new[] { typeof(CharacterStatus) }));
		try {
			StageDataCreate tool = new GameObject("StageDataCreate").AddComponent<StageDataCreate>();
			tool.dataManager = Data();
			tool.Emitter = new GameObject("Emitter");
			// One child per wave, wave1 and wave2, to receive that wave's enemies.
			for (int i = 1; i <= 2; i++) new GameObject("wave" + i).transform.parent = tool.Emitter.transform;
			tool.EditText = (TextAsset)Resources.Load("Stage/StageData1");
			tool.dataPath = "Assets/Resources/Stage/StageData1.json";
			tool.setTextFile();
			Assert.Equal(2, tool.wave);
			// StageData1 holds two waves and three enemies.
			Assert.Equal(3, tool.EnemyDataList.Count);

			tool.MapReflection();
			// MapReflection places two enemies under wave1 and one under wave2.
			Assert.Equal(2, tool.Emitter.transform.GetChild(0).childCount);
			Assert.Equal(1, tool.Emitter.transform.GetChild(1).childCount);

			// getEnemyMap rebuilds the list from the placed objects, so the count, names, offsets
			// and waves match the file.
			tool.getEnemyMap();
			Assert.Equal(3, tool.EnemyDataList.Count);
			Assert.Equal("slime1", tool.EnemyDataList[0].ObjName);
			Assert.Equal(-50f, tool.EnemyDataList[0].offset.x);
			Assert.Equal(2, tool.EnemyDataList[2].wave);
		} finally {
			Host.prefabs.Clear();
		}
	}

	[Fact]
	public void SkillDataCreateLoadsTheSkillAndItsEffect()
	{
		SkillDataCreate tool = new GameObject("SkillDataCreate").AddComponent<SkillDataCreate>();
		tool.dataManager = Data();
		tool.EditText = (TextAsset)Resources.Load("Skill/Status/SkillData1");
		tool.dataPath = "Assets/Resources/Skill/Status/SkillData1.json";
		tool.checkEditFile();
		Assert.Equal(1, tool.skillArrData.Id);
		Assert.Equal("Skill1", tool.EffectPrefab.name);
	}

	[Fact]
	public void MovieCreateLoadsTheTalkForEditing()
	{
		MovieCreate tool = new GameObject("MovieCreate").AddComponent<MovieCreate>();
		tool.dataManager = Data();
		tool.EditText = (TextAsset)Resources.Load("Movie/movie0");
		tool.dataPath = "Assets/Resources/Movie/movie0.json";
		tool.checkEditFile();
		// Assert.Same shows the editing data shares the loaded talk list instead of copying it.
		Assert.Same(tool.movieList.talkTextList, tool.movieDataArr.talkTextList);
		Assert.Equal(4, tool.movieDataArr.talkTextList.Count);
		Assert.Equal("BG1", tool.movieDataArr.talkImageList["0"].WorldImage);
	}

	[Fact]
	public void OrbitSimulatorTakesTheLineRendererBesideIt()
	{
		OrbitSimulator orbit = new GameObject("OrbitSimulator").AddComponent<OrbitSimulator>();
		Host.Step();
		// The step runs Start, which takes the LineRenderer on the same object.
		Assert.Same(orbit.GetComponent<LineRenderer>(), orbit.lineRenderer);
	}

	[Fact]
	public void SkillButtonCoolsDownAndCountsOnlyWhatThePlayerAccepts()
	{
		// A battle's player and units, as the Quest scene and BattleController set them.
		Application.loadedLevelName = "Quest";
		try {
			CommonController common = new GameObject("CommonController").AddComponent<CommonController>();
			common.gameObject.tag = "CommonCont";
			common.enabled = false;
			common.effectController = new GameObject("EffectController").AddComponent<EffectController>();
			UnitController unit = new GameObject("Unit").AddComponent<UnitController>();
			unit.skillStartMask = new GameObject("SkillStartMask");
			unit.skillStartEffect = new GameObject("SkillStartEffect");
			unit.selecter = new GameObject("Selecter");
			unit.skillStartParticle = unit.skillStartEffect.AddComponent<ParticleSystem>();
			GameObject player = new GameObject("player0");
			player.tag = "Player";
			new GameObject("Repel").transform.parent = player.transform;
			new GameObject("Body").transform.parent = player.transform;
			unit.player[0] = player;
			unit.playerStatus[0] = player.AddComponent<CharacterStatus>();
			unit.playerController[0] = player.AddComponent<PlayerController>();
			// PlayerSetPos places the player after its status and controller are set.
			unit.PlayerSetPos();

			BattleSkillController skills = new GameObject("SkillButton").AddComponent<BattleSkillController>();
			skills.SkillButtonRoot = skills.gameObject;
			// The last slot's sprite is left for Start to find on its button.
			for (int i = 0; i < 4; i++) {
				skills.skillArr[i] = new BattleSkillController.SkillBtn();
				if (i < 3) skills.skillArr[i].SkillSprite = new GameObject("Icon" + i).AddComponent<UISprite>();
				skills.skillArr[i].SpriteMask = new GameObject("Mask" + i).AddComponent<UISprite>();
			}
			Host.Step();
			// The fourth slot has no sprite set; Start finds it on its button and then hides both.
			Assert.False(skills.skillArr[3].SkillSprite.enabled);
			Assert.False(skills.skillArr[3].skillBtn.activeSelf);
			BattleSkillController.SkillBtn button = skills.skillArr[0];
			// Per the asserts, a 1 s cooldown and a count of 2, shown on NumLabel.
			skills.setSkillButton(0, 1f, 2);
			skills.enableSkillButton(true);
			Host.Run(0.5f);
			// Halfway through the cooldown the mask is about half filled.
			Assert.InRange(button.SpriteMask.fillAmount, 0.4f, 0.6f);
			// During cooldown the skill is refused.
			Assert.False(skills.startSkill(0, 2));
			Host.Run(0.6f);
			Assert.True(button.enable);
			Assert.True(button.skillBtn.collider.enabled);

			// After cooldown the skill is still refused while SP is short of MaxSP, and the count
			// stays at 2.
			Assert.False(skills.startSkill(0, 2));
			Assert.Equal("2", button.NumLabel.text);
			unit.playerStatus[0].SP = unit.playerStatus[0].MaxSP;
			// With full SP it starts: the count drops to 1, and the button is disabled with its
			// mask refilled for the next cooldown.
			Assert.True(skills.startSkill(0, 2));
			Assert.Equal("1", button.NumLabel.text);
			Assert.False(button.enable);
			Assert.InRange(button.SpriteMask.fillAmount, 0.9f, 1f);
		} finally {
			// The level name is static, so the empty name goes back for the facts that follow.
			Application.loadedLevelName = "";
		}
	}
}
