/*
 * Walks a new player's first scenes through the test host. The constructor installs the scene
 * table and wraps the host's scene builder so that each scene name is recorded in loads before it
 * is built. StartToTitle is the common first step. Tests then send the messages that buttons would
 * send (Send, by path or by "#tag"), tap with Touch and NextLine, and check the scene, the windows
 * and the saved data. Private fields are read by reflection where no member shows them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A new player's way in, scene by scene, through the player's scene table as the player runs it.
public class NewPlayerFlowTests : EngineTest
{
	/// <summary>
	/// Scene names in load order; xUnit makes a new instance for each test, so each test starts
	/// with an empty list.
	/// </summary>
	List<string> loads = new List<string>();

	public NewPlayerFlowTests()
	{
		Scenes.Install();
		// The old builder is kept and called after recording, so scenes are still built as before.
		Action<string> build = Host.sceneBuilder;
		Host.sceneBuilder = delegate(string scene) { loads.Add(scene); build(scene); };
	}

	CommonController Common
	{
		get { return SingletonMonoBehaviour<CommonController>.Instance; }
	}

	// The first start up to the Title screen waiting for a touch; the user id kept in DataManager's static field by an earlier test is cleared, as a new process has it.
	void StartToTitle()
	{
		Host.LoadScene("Splash2_Black_v");
		Common.dataManager.clearUserID();
		// 8 s must be enough to pass the splash and reach Title; the asserts fail if it is not.
		Host.Run(8f);
		Assert.Equal("Title", Application.loadedLevelName);
		Assert.True(Common.mainReady);
	}

	void Send(string path, string method, object value)
	{
		// A leading "#" means a tag and anything else a hierarchy path; if nothing is found, go is
		// null and SendMessage throws.
		GameObject go = path.StartsWith("#") ? GameObject.FindWithTag(path.Substring(1)) : GameObject.Find(path);
		go.SendMessage(method, value);
	}

	void Touch()
	{
		// The step lets the scene read the touch.
		Host.Touch();
		Host.Step();
	}

	[Fact]
	public void SplashTapFadesOutAndLoadsTitleOnce()
	{
		Host.LoadScene("Splash2_Black_v");
		Host.Run(0.5f);
		// Skip is tapped early in the splash; the load list shows Title loaded exactly once after
		// it.
		Send("#MainCont", "skipPushed", null);
		Host.Run(4f);
		Assert.Equal(new string[] { "Splash2_Black_v", "Title" }, loads.ToArray());
	}

	[Fact]
	public void TitleFirstLaunchRegistersAndTouchOpensNameWindow()
	{
		StartToTitle();
		// The first launch writes MyData to PlayerPrefs and registers the user id before any
		// touch.
		Assert.True(PlayerPrefs.HasKey("MyData"));
		Assert.Equal("garvevik038", DataManager.user_id);
		Assert.Equal("Version. " + CurrentBundleVersion.version, GameObject.Find("UIRoot/MainPanel/VersionLabel").GetComponent<UILabel>().text);
		// On this first start TouchStart opens the name window, number 2; the returning-player
		// test shows a second start going to SelectQuest instead.
		Send("#MainCont", "TouchStart", null);
		Host.Run(1f);
		Assert.Equal(2, Common.windowController.ActiveWindowNumber);
		Assert.True(Common.windowController.SceneWindows[2].activeSelf);
	}

	[Fact]
	public void NameEntryFiltersRefusesAndSavesTheConfirmedName()
	{
		StartToTitle();
		Send("#MainCont", "TouchStart", null);
		Host.Run(1f);
		InputNameController entry = (InputNameController)UnityEngine.Object.FindObjectOfType(typeof(InputNameController));
		UIInput field = entry.transform.Find("nameInput").GetComponent<UIInput>();
		field.value = "ab!c";
		// The field's filter runs during the step and drops "!".
		Host.Step();
		Assert.Equal("abc", field.value);
		field.value = "abcdefgh";
		// "abcdefgh" is refused and the field gets randomName[0]; InputRandomName then moves on to
		// the next name in the list.
		entry.SendMessage("InputName");
		Assert.Equal(GameDataList.defaultName.randomName[0], field.value);
		entry.SendMessage("InputRandomName");
		Assert.Equal(GameDataList.defaultName.randomName[1], field.value);
		field.value = "ユウ";
		entry.SendMessage("InputName");
		Host.Run(0.5f);
		// The confirm text quotes the entered name; "yes" saves it to mydata and loads Movie.
		Assert.Equal("「ユウ」で\nよろしいですか？", Common.windowController.MiniDecideText.text);
		Send("#WindowCont", "inputDecide", "yes");
		Host.Run(3f);
		Assert.Equal("ユウ", Common.mydata.Name);
		Assert.Equal("Movie", Application.loadedLevelName);
	}

	[Fact]
	public void OpeningStoryShowsLinesWithTheNameAndSkipGoesToSelectionTutorial()
	{
		StartToTitle();
		Common.mydata.Name = "ユウ";
		Common.commonTempData.MovieKind = 0;
		Host.LoadScene("Movie");
		Host.Run(3f);
		UILabel text = GameObject.FindWithTag("MainCont").GetComponent<TalkController>().textWriterEffect.mLabel;
		Assert.EndsWith("フォルティス城に、魔物の群れが迫っていた。", text.text);
		// The first touch goes on to the next line, which is still typing 0.3 s later; the second
		// touch shows it in full at once, with the name put in.
		Touch();
		Host.Run(0.3f);
		Assert.DoesNotContain("出撃の準備が整いました。", text.text);
		Touch();
		Assert.EndsWith("ユウ様、出撃の準備が整いました。", text.text);
		// ReceiveSkip with true ends the story and moves on to SelectTutorial1.
		Send("#MainCont", "ReceiveSkip", true);
		Host.Run(3f);
		Assert.Equal("SelectTutorial1", Application.loadedLevelName);
	}

	// A talk resumed at a later line (as the growth talk does) shows that line's speaker, not the first line's.
	[Fact]
	public void StoryResumedAtALineShowsItsOwnSpeaker()
	{
		StartToTitle();
		Common.mydata.Name = "ユウ";
		Common.commonTempData.MovieKind = 0;
		Host.LoadScene("Movie");
		Host.Run(3f);
		TalkController talk = GameObject.FindWithTag("MainCont").GetComponent<TalkController>();
		talk.SetcurrentOffset(2);
		talk.TalkStart(3);
		Host.Run(1f);
		// CharaNameLabel is private and read by reflection, so renaming that field breaks this
		// test at run time, not at compile time.
		UILabel name = (UILabel)typeof(TalkController).GetField("CharaNameLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(talk);
		Assert.Equal("ユウ", name.text);
	}

	[Fact]
	public void StoryWithoutItsScriptGoesOnToTheQuestMap()
	{
		StartToTitle();
		// MovieKind 2 for stage 2 asks for a story with no script; within 5 s the scene has gone
		// on to SelectQuest.
		Common.commonTempData.MovieKind = 2;
		Common.commonTempData.SelectStageNo = 2;
		Host.LoadScene("Movie");
		Host.Run(5f);
		Assert.Equal("SelectQuest", Application.loadedLevelName);
	}

	[Fact]
	public void SelectionTutorialLeadsToStageOneThroughItsStoryToTheTutorial()
	{
		StartToTitle();
		Host.LoadScene("SelectTutorial1");
		Host.Run(3f);
		Assert.Equal(99, GameObject.Find("SelectTutorialController/PointerTween").GetComponent<UIPlayTween>().tweenGroup);
		// Choosing stage 1 and confirming loads Movie with MovieKind 1, the stage's story, and
		// skipping that story loads Tutorial.
		Send("#MainCont", "SelectQuest", 1);
		Host.Run(0.5f);
		Send("#WindowCont", "inputDecide", "yes");
		Host.Run(3f);
		Assert.Equal("Movie", Application.loadedLevelName);
		Assert.Equal(1, Common.commonTempData.MovieKind);
		Host.Run(2f);
		Send("#MainCont", "ReceiveSkip", true);
		Host.Run(3f);
		Assert.Equal("Tutorial", Application.loadedLevelName);
	}

	// The battle's animation events are given by hand; the content the scripts find among the prefabs' children, the effect lists and the cut-in's tweens is given here as BattleTests gives it.
	[Fact]
	public void TutorialBattleMakesPartyAndWavesUsesASkillAndSavesTheClear()
	{
		StartToTitle();
		for (int id = 1; id <= 5; id++)
		{
			GameObject prefab = (GameObject)Resources.Load("Player/Prefabs/player" + id);
			prefab.transform.Find("Repel");
			// The units' own Power, above the tutorial's 10.
			prefab.GetComponent<CharacterStatus>().Power = 30;
		}
		((GameObject)Resources.Load("Enemy/Prefabs/slime1")).transform.Find("Repel");
		Host.LoadScene("Tutorial");
		EffectController effects = GameObject.Find("EffectController").GetComponent<EffectController>();
		// Added after LoadScene and before Run, so the objects exist when the scene's scripts
		// first look for them.
		foreach (string name in new string[] { "HitEffect", "DeadEffect" }) effects.CommonEffectList.Add(new GameObject(name));
		effects.EnvironmentEffectList.Add(new GameObject("Shadow"));
		Host.Run(4f);
		TutorialController tutorial = GameObject.FindWithTag("MainCont").GetComponent<TutorialController>();
		UnitController unit = GameObject.Find("Unit").GetComponent<UnitController>();
		Transform emitter = GameObject.Find("Emitter").transform;
		Assert.Equal(5, unit.unitMaxNum);
		Assert.Equal(2, emitter.Find("emitterChild1").childCount);
		Assert.False(emitter.Find("emitterChild2").gameObject.activeSelf);
		// Clearing a unit's ailments keeps its tutorial Power.
		unit.playerController[0].ClearAbnormal();
		Assert.Equal(10, unit.playerStatus[0].Power);

		// Wave one ends on its enemies' death events alone, with no swings. 2 s later wave two
		// runs with its enemy's HP bar shown.
		foreach (Transform enemy in emitter.Find("emitterChild1")) enemy.SendMessage("DeadMotionEnd");
		Host.Run(2f);
		Assert.Equal(2, tutorial.nowWave);
		Assert.True(emitter.Find("emitterChild2").gameObject.activeSelf);
		Assert.True(emitter.Find("emitterChild2").GetChild(0).GetComponent<CharacterStatus>().HPSlider.gameObject.activeSelf);

		unit.playerStatus[0].SP = unit.playerStatus[0].MaxSP;
		tutorial.useSkill(0);
		Host.Run(0.5f);
		Assert.Equal(0f, Time.timeScale);
		GameObject.Find("UIRoot/Telop/CutIN3/cutInTextObj").transform.localScale = Vector3.one;
		Host.Run(1.5f);
		GameObject.Find("UIRoot/Telop/CutIN3/imagePanel").GetComponent<UIPanel>().alpha = 0f;
		Host.Run(0.5f);
		// After the cut-in the skill starts and time runs at 1x again.
		Assert.True(unit.playerController[0].skillStart);
		Assert.Equal(1f, Time.timeScale);

		// Death events end wave two as well, and 5 s cover the win and the save.
		foreach (Transform enemy in emitter.Find("emitterChild2")) enemy.SendMessage("DeadMotionEnd");
		Host.Run(5f);
		Assert.True(unit.winFlag);
		// The clear is saved before any tap: stage 2 opened, a clear time for stage 1 and the
		// TUTORIAL achievement.
		Assert.Equal(2, Common.dataManager.DataLoad(new GameDataList.MyData()).newStage);
		Assert.True(Common.dataManager.DataLoad(new GameDataList.HIScoreList()).HIScore["1"].ClearTime > 0f);
		Assert.True(Common.dataManager.DataLoad(new GameDataList.AchieveList()).AchieveData.ContainsKey("TUTORIAL"));
		// A touch on the result returns to SelectTutorial1.
		Touch();
		Host.Run(3f);
		Assert.Equal("SelectTutorial1", Application.loadedLevelName);
	}

	// The growth talk after the tutorial battle: each step waits for its window and plays the next lines of tutorial2; the steps on the status window (5) are played one at a time.
	[Fact]
	public void GrowthTalkPlaysItsStepsOnePerWindowAndEndsAtSelectQuest()
	{
		StartToTitle();
		// newStage 2 means the tutorial battle is cleared, so SelectTutorial1 plays the growth
		// talk.
		Common.mydata.newStage = 2;
		Host.LoadScene("SelectTutorial1");
		Host.Run(4f);
		GameObject main = GameObject.FindWithTag("MainCont");
		TalkController talk = main.GetComponent<TalkController>();
		// tutorialState is private and read by reflection, so a rename fails only at run time.
		System.Reflection.FieldInfo state = typeof(SelectTutorialController).GetField("tutorialState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		GameObject unit = GameObject.Find("UIRoot/UnitWindow/MainGrid/Unit1");
		main.SendMessage("WindowChange", "4");
		NextLine();
		// Status mode on, then a press and release on Unit1, opens its status window; WindowReturn
		// 4 goes back to the party window for the next step.
		Send("UIRoot/UnitWindow", "StatusToggle", null);
		unit.SendMessage("OnPress", true);
		unit.SendMessage("OnPress", false);
		Host.Run(1f);
		main.SendMessage("WindowReturn", 4);
		NextLine();
		unit.SendMessage("OnPress", true);
		unit.SendMessage("OnPress", false);
		NextLine();
		NextLine();
		Host.Run(2f);
		// State 6 and then 7 are each checked with the line they end on; the last NextLine leaves
		// for SelectQuest.
		Assert.Equal(6, state.GetValue(main.GetComponent<SelectTutorialController>()));
		Assert.EndsWith("スキルが強くなると、戦いが楽になります。", talk.textWriterEffect.mLabel.text);
		NextLine();
		Host.Run(2f);
		Assert.Equal(7, state.GetValue(main.GetComponent<SelectTutorialController>()));
		Assert.EndsWith("それでは、クエストに出発しましょう！", talk.textWriterEffect.mLabel.text);
		NextLine();
		Host.Run(3f);
		Assert.Equal("SelectQuest", Application.loadedLevelName);
	}

	[Fact]
	public void ReturningPlayerIsAskedToQuitOnBackAndGoesToSelectQuestOnTouch()
	{
		StartToTitle();
		// Quit and Reset, then the splash again, make a second start on the save the first start
		// wrote.
		Host.Quit();
		Host.Reset();
		Host.LoadScene("Splash2_Black_v");
		Host.Run(8f);
		Assert.Equal("Title", Application.loadedLevelName);
		// Escape on the Title asks whether to quit; "no" closes the dialog and the game stays on
		// Title.
		Host.PressKey(KeyCode.Escape);
		Host.Step();
		Host.Run(0.5f);
		Assert.Equal("ゲームを終了します。\nよろしいですか？", Common.windowController.MiniDecideText.text);
		Send("#WindowCont", "inputDecide", "no");
		Host.Run(1f);
		Assert.False(Common.windowController.windowActive);
		// A dialog opened with no text keeps its label's text.
		Common.StartCoroutine(Common.windowController.WindowCont("MiniDecide", null, "確認"));
		Host.Run(0.5f);
		Assert.True(Common.windowController.MiniDecideWindow.activeSelf);
		Assert.Equal("ゲームを終了します。\nよろしいですか？", Common.windowController.MiniDecideText.text);
		Send("#WindowCont", "inputDecide", "no");
		Host.Run(1f);
		Assert.Equal("Title", Application.loadedLevelName);
		// On this second start, TouchStart goes straight to SelectQuest instead of the name
		// window.
		Send("#MainCont", "TouchStart", null);
		Host.Run(3f);
		Assert.Equal("SelectQuest", Application.loadedLevelName);
	}

	// Lets the line finish typing, then taps on to the next.
	void NextLine()
	{
		Host.Run(2f);
		Touch();
	}
}
