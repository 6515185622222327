using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A new player's way in, scene by scene, through the player's scene table as the player runs it.
public class NewPlayerFlowTests : EngineTest
{
	List<string> loads = new List<string>();

	public NewPlayerFlowTests()
	{
		Scenes.Install();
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
		Host.Run(8f);
		Assert.Equal("Title", Application.loadedLevelName);
		Assert.True(Common.mainReady);
	}

	void Send(string path, string method, object value)
	{
		GameObject go = path.StartsWith("#") ? GameObject.FindWithTag(path.Substring(1)) : GameObject.Find(path);
		go.SendMessage(method, value);
	}

	void Touch()
	{
		Host.Touch();
		Host.Step();
	}

	[Fact]
	public void SplashTapFadesOutAndLoadsTitleOnce()
	{
		Host.LoadScene("Splash2_Black_v");
		Host.Run(0.5f);
		Send("#MainCont", "skipPushed", null);
		Host.Run(4f);
		Assert.Equal(new string[] { "Splash2_Black_v", "Title" }, loads.ToArray());
	}

	[Fact]
	public void TitleFirstLaunchRegistersAndTouchOpensNameWindow()
	{
		StartToTitle();
		Assert.True(PlayerPrefs.HasKey("MyData"));
		Assert.Equal("garvevik038", DataManager.user_id);
		Assert.Equal("Version. " + CurrentBundleVersion.version, GameObject.Find("UIRoot/MainPanel/VersionLabel").GetComponent<UILabel>().text);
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
		Host.Step();
		Assert.Equal("abc", field.value);
		field.value = "abcdefgh";
		entry.SendMessage("InputName");
		Assert.Equal(GameDataList.defaultName.randomName[0], field.value);
		entry.SendMessage("InputRandomName");
		Assert.Equal(GameDataList.defaultName.randomName[1], field.value);
		field.value = "ユウ";
		entry.SendMessage("InputName");
		Host.Run(0.5f);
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
		Touch();
		Host.Run(0.3f);
		Assert.DoesNotContain("出撃の準備が整いました。", text.text);
		Touch();
		Assert.EndsWith("ユウ様、出撃の準備が整いました。", text.text);
		Send("#MainCont", "ReceiveSkip", true);
		Host.Run(3f);
		Assert.Equal("SelectTutorial1", Application.loadedLevelName);
	}

	[Fact]
	public void SelectionTutorialLeadsToStageOneThroughItsStoryToTheTutorial()
	{
		StartToTitle();
		Host.LoadScene("SelectTutorial1");
		Host.Run(3f);
		Assert.Equal(99, GameObject.Find("SelectTutorialController/PointerTween").GetComponent<UIPlayTween>().tweenGroup);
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
}
