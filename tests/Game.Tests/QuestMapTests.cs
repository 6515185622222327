/*
 * Tests the quest map. Each test gets a fresh first start to Title from the constructor, then
 * changes the save data in common before SelectQuest loads, so the map reads those values when it
 * starts. Load gives the map's children; Open also runs 3 s and checks mainReady. Tests open
 * windows through holdButtom, SelectQuest and SendMessage of button method names. They read
 * private fields with Field and labels with Text, and check Active window numbers and saves read
 * back with DataLoad.
 */
using System.Reflection;
using GameDataList;
using UnityEngine;
using Xunit;

// The quest map (SelectQuest) and its windows, on a save made by a first start up to the Title screen.
public class QuestMapTests : EngineTest
{
	CommonController common;
	SelectQuestController quest;
	GameObject statusWindow;

	public QuestMapTests()
	{
		Scenes.Install();
		Host.LoadScene("Splash2_Black_v");
		common = SingletonMonoBehaviour<CommonController>.Instance;
		// A new process has no user id: the Title registers one and takes the server time.
		common.dataManager.clearUserID();
		Host.Run(8f);
	}

	static object Field(object owner, string name)
	{
		// Reads an instance field of any access declared on the owner's runtime type; a wrong name
		// makes GetField return null and GetValue throw.
		return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
	}

	static string Text(GameObject parent, string path)
	{
		// path is relative to parent, and the object found must carry a UILabel.
		return parent.transform.Find(path).GetComponent<UILabel>().text;
	}

	// Loads SelectQuest and gives it the layout that its scripts find by name among children and the scene table lacks, before they start.
	void Load()
	{
		Host.LoadScene("SelectQuest");
		quest = GameObject.FindWithTag("MainCont").GetComponent<SelectQuestController>();
		GameObject missionBox = (GameObject)Field(quest, "MissionBoxPrefab");
		foreach (string n in new string[] { "Name", "Request", "ItemNum", "ProgressLabel" }) missionBox.transform.Find(n).GetComponent<UILabel>();
		foreach (string n in new string[] { "NameLabel", "RankLabel", "RPLeftLabel", "GoldLabel", "GemLabel" }) GameObject.Find("UIRoot/MainPanel/StatusWindow/" + n).GetComponent<UILabel>();
		statusWindow = GameObject.Find("UIRoot/UnitStatusWindow");
		foreach (string n in new string[] { "HpLabel", "SkillLvLabel", "Description1" }) statusWindow.transform.Find(n).GetComponent<UILabel>();
		// The level-up fireworks are among the UI effects.
		GameObject.Find("EffectController").GetComponent<EffectController>().UIEffectList.Add(new GameObject("hanabi2"));
	}

	void Open()
	{
		// Tests that must change the map's children before it starts, like the first one, call
		// Load and run the host themselves instead.
		Load();
		Host.Run(3f);
		Assert.True(common.mainReady);
	}

	int Active
	{
		// 99 with no window open, 0 the menu, 3 the stage list, 4 the party, 5 unit status and 8
		// missions, as the tests below use them.
		get { return common.windowController.ActiveWindowNumber; }
	}

	void Key(KeyCode key)
	{
		// A step lets the key be read, then 1 s lets the window change play.
		Host.PressKey(key);
		Host.Step();
		Host.Run(1f);
	}

	[Fact]
	public void MapShowsQuestsUpToTheNewestRevealsTheOneJustOpenedAndFooterOpensWindows()
	{
		// newStage 2 with clearQuest set means quest 2 has just opened and should be revealed.
		common.mydata.newStage = 2;
		common.clearQuest = true;
		Load();
		GameObject quests = (GameObject)Field(quest, "QuestList");
		// The map's quest icons with their path dots, 200 apart.
		for (int i = 1; i <= 3; i++) {
			Transform questIcon = quests.transform.Find(i.ToString());
			// Quest i sits at x 200·i, so quest 1 is at 200 and scrolling to it puts the view at
			// -200.
			questIcon.localPosition = new Vector3(200f * i, 0f, 0f);
			questIcon.Find("Icon");
			questIcon.Find("Line/0");
		}
		Host.Run(4f);
		Assert.True(common.mainReady);
		Assert.True(quests.transform.Find("2/Icon").gameObject.activeSelf);
		Assert.True(quests.transform.Find("2/Line/0").gameObject.activeSelf);
		Assert.False(quests.transform.Find("3").gameObject.activeSelf);
		// The reveal clears clearQuest, so it plays only once.
		Assert.False(common.clearQuest);
		// The map is scrolled to the chip on quest 1, the quest of the selected stage.
		Assert.Equal(-200f, ((UIScrollView)Field(quest, "questScrollView")).transform.localPosition.x);
		// holdButtom 1, 2 and 3 open windows 4, 8 and 0; 0 closes the window (99).
		quest.holdButtom(1);
		Assert.Equal(4, Active);
		quest.holdButtom(2);
		Assert.Equal(8, Active);
		quest.holdButtom(3);
		Assert.Equal(0, Active);
		quest.holdButtom(0);
		Assert.Equal(99, Active);
	}

	[Fact]
	public void StageListShowsTheQuestsStagesRefusesWithoutPartyAndConfirmedStageLoadsItsStory()
	{
		common.mydata.newStage = 3;
		Open();
		quest.ShowList(2);
		Host.Run(1f);
		Assert.Equal(3, Active);
		Assert.Equal("エティナ街道", ((UILabel)Field(quest, "AreaName")).text);
		// Newest first from the bottom box: stages 5 and 4 are not open yet.
		GameObject boxes = (GameObject)Field(quest, "StageBoxListRoot");
		Assert.False(boxes.transform.Find("9").gameObject.activeSelf);
		Assert.Equal("街道の魔物", Text(boxes, "7/QuestName"));
		Assert.Equal("2", Text(boxes, "6/QuestNo"));
		// An all-zero party is refused with a message and no scene change. After "ok", one unit in
		// slot 0 lets the start dialog open.
		common.unitSet.set0 = new int[] { 0, 0, 0, 0, 0 };
		quest.SelectQuest(2);
		Host.Run(1f);
		Assert.Contains("出撃するキャラクターがいません", common.windowController.MiniMessageText.text);
		common.windowController.inputDecide("ok");
		Host.Run(1f);
		common.unitSet.set0[0] = 1;
		quest.SelectQuest(2);
		Host.Run(1f);
		Assert.Equal("クエストを開始します", common.windowController.CustomTitle2.text);
		// "yes" loads Movie with stage 2 selected, for the stage's story.
		common.windowController.inputDecide("yes");
		Host.Run(3f);
		Assert.Equal("Movie", Application.loadedLevelName);
		Assert.Equal(2, common.commonTempData.SelectStageNo);
	}

	[Fact]
	public void StatusHeaderShowsTheSaveAndApRecoversOnePointPerPeriod()
	{
		// AP 3, just used, recovers one point each 10 s. The slider shows AP out of 10, so 3 reads
		// 0.3 and, after one period, 4 reads 0.4.
		common.mydata.Ap = 3;
		common.mydata.Gold = 777;
		common.mydata.ApUsed = common.nowDate;
		common.APrecoveryTime = 10f;
		Open();
		GameObject header = GameObject.Find("UIRoot/MainPanel/StatusWindow");
		Assert.Equal("3", Text(header, "APLabel"));
		Assert.Equal("777", Text(header, "GoldLabel"));
		Assert.Equal(0.3f, header.transform.Find("APSlider").GetComponent<UISlider>().value, 3);
		Host.Run(10f);
		Assert.Equal(4, common.mydata.Ap);
		Assert.Equal(0.4f, header.transform.Find("APSlider").GetComponent<UISlider>().value, 3);
	}

	[Fact]
	public void ShortOfApTheShareRefillsOnceADayAndSaves()
	{
		// Stage 5 costs 3 AP (useAP 3 in the data test), so 1 AP is short and the share offer
		// opens.
		common.mydata.newStage = 5;
		common.mydata.Ap = 1;
		common.mydata.ApUsed = common.nowDate;
		Open();
		quest.SelectQuest(5);
		Host.Run(1f);
		Assert.Equal("ツイート確認", common.windowController.DecideTitle.text);
		// "yes" refills AP to 10 and saves today's date as ChargeTime; a second shortage on the
		// same day gets only the plain quest message, and AP stays 1.
		common.windowController.inputDecide("yes");
		Host.Run(2f);
		Assert.Equal(10, common.mydata.Ap);
		Assert.Equal(common.nowDate.Date, common.dataManager.DataLoad(new MyData()).ChargeTime.Date);
		common.windowController.inputDecide("ok");
		Host.Run(1f);
		common.mydata.Ap = 1;
		quest.SelectQuest(5);
		Host.Run(1f);
		Assert.Equal("クエスト確認", common.windowController.MiniMessageTitle.text);
		Assert.Equal(1, common.mydata.Ap);
	}

	[Fact]
	public void MissionRewardAddsItsGemsOnceSavesAndMovesToTheNextOfItsChain()
	{
		common.mydata.newStage = 6;
		// This is the only record in the save, and the star mission shows "2/10" from it; it is
		// saved before Open so the map loads it.
		common.questScoreList.HIScore["2"] = new recordData() { alive = true, safety = true };
		common.dataManager.DataSave(common.questScoreList);
		Open();
		quest.holdButtom(2);
		Assert.Equal(8, Active);
		GameObject list = (GameObject)Field(quest, "MissionListRoot");
		Assert.Equal("2/10", Text(list, "STAR_10/ProgressLabel"));
		int gem = common.mydata.Gem;
		// A reward adds one gem and saves Get at once. After "ok" the row shows STORY_5, the next
		// mission of its chain, and a second claim of STORY_1 adds nothing.
		quest.SendMessage("GetMissionReward", "STORY_1");
		Host.Run(1f);
		Assert.Equal(gem + 1, common.mydata.Gem);
		Assert.True(common.dataManager.DataLoad(new AchieveList()).AchieveData["STORY_1"].Get);
		common.windowController.inputDecide("ok");
		Host.Run(1f);
		Assert.Equal("様々な出会い", Text(list, "STORY_5/Name"));
		quest.SendMessage("GetMissionReward", "STORY_1");
		Host.Run(1f);
		Assert.Equal(gem + 1, common.mydata.Gem);
	}

	[Fact]
	public void PartyWindowRemovesSetsAndSwapsUnitsAndSaves()
	{
		Open();
		quest.holdButtom(1);
		Assert.Equal(4, Active);
		UnitSetController party = GameObject.Find("UIRoot/UnitWindow").GetComponent<UnitSetController>();
		// Traced from 1,2,3,4,5 in slot order: emptying slot 0 gives 0,2,3,4,5, dropping unit 1 on
		// Base3 gives 0,2,3,1,5, and swapping slots 1 and 4 gives the saved 0,5,3,1,2.
		party.UnSetArea(0);
		party.MainGrid.transform.Find("Unit1").SendMessage("OnDragDropRelease", new GameObject("Base3"));
		party.transform.Find("SetArea/Base1/SetUnit1").SendMessage("OnDragDropRelease", new GameObject("SetUnit4"));
		// SaveCheck(true) writes the party, so DataLoad can read it back.
		common.SaveCheck(true);
		Assert.Equal(new int[] { 0, 5, 3, 1, 2 }, common.dataManager.DataLoad(new UnitSet()).set0);
	}

	[Fact]
	public void UnitStatusShowsTheStatsAndSkillLevelUpPaysSavesAndRefusesWhenShort()
	{
		// The starters and stage 15's unit: the list index is not the Id less one.
		common.unitList.unitData.Add(new UnitData() { Id = 7, Lv = 5, Exp = 512 });
		Open();
		quest.holdButtom(1);
		UnitSetController party = GameObject.Find("UIRoot/UnitWindow").GetComponent<UnitSetController>();
		party.StatusToggle();
		// With status mode on, a press and release on Unit7 opens its status window (5).
		GameObject icon = party.MainGrid.transform.Find("Unit7").gameObject;
		icon.SendMessage("OnPress", true);
		icon.SendMessage("OnPress", false);
		Host.Run(1f);
		Assert.Equal(5, Active);
		Assert.Equal(common.dataCalculation.GetPlayerStatus(7, 5).MaxHP.ToString(), Text(statusWindow, "HpLabel"));
		statusWindow.SendMessage("SkillLvUP", 7);
		Host.Run(1f);
		// "yes" pays for the level-up and saves SkillLV 2 at list entry 5, and the description
		// moves to level 2.
		common.windowController.inputDecide("yes");
		Host.Run(2f);
		Assert.Equal(400, common.mydata.Gold);
		Assert.Equal(4, common.mydata.Gem);
		Assert.Equal(2, common.dataManager.DataLoad(new UnitList()).unitData[5].SkillLV);
		Assert.Equal(common.dataCalculation.GetSkillDescription(7, 1, 2), Text(statusWindow, "Description1"));
		Host.Touch();
		Host.Run(1f);
		// With no gold the request is refused without a dialog (WaitInput false), and the skill
		// level stays 2.
		common.mydata.Gold = 0;
		statusWindow.SendMessage("SkillLvUP", 7);
		Host.Run(1f);
		Assert.False(common.windowController.WaitInput);
		Assert.Equal(2, common.unitList.unitData[5].SkillLV);
	}

	[Fact]
	public void BackKeyClosesTheMenuThenAsksToReturnToTitle()
	{
		Open();
		quest.holdButtom(3);
		Assert.Equal(0, Active);
		// The first Escape closes the menu (99); the second asks to return to Title, and "yes"
		// loads it.
		Key(KeyCode.Escape);
		Assert.Equal(99, Active);
		Key(KeyCode.Escape);
		Assert.Equal("タイトルに戻ります", common.windowController.MiniDecideText.text);
		common.windowController.inputDecide("yes");
		Host.Run(3f);
		Assert.Equal("Title", Application.loadedLevelName);
	}

	[Fact]
	public void DebugPanelCommandsChangeTheSaveInADevelopmentBuild()
	{
		// release is the opposite of the starting debugBuild, so the finally puts back the value
		// found, even if an assert throws.
		bool release = !Host.debugBuild;
		Host.debugBuild = true;
		try {
			common.mydata.Ap = 1;
			Open();
			// The debug commands take their numbers as strings.
			quest.SendMessage("giveRP", "450");
			Assert.Equal(450, common.mydata.Rp);
			// changeRank 3 also sets Rp to getNeedRP(2, false), replacing the 450 given just
			// before.
			quest.SendMessage("changeRank", "3");
			Assert.Equal(3, common.mydata.Rank);
			Assert.Equal(common.dataCalculation.getNeedRP(2, false), common.mydata.Rp);
			quest.SendMessage("changeGold", "1234");
			quest.SendMessage("changeGem", "55");
			// APRecovery raises AP from 1 to 12, and the changes set saveMyData so the data is
			// saved.
			quest.SendMessage("APRecovery");
			Assert.Equal(1234, common.mydata.Gold);
			Assert.Equal(55, common.mydata.Gem);
			Assert.Equal(12, common.mydata.Ap);
			Assert.True(common.saveMyData);
			// TempQuestStart loads Quest straight from the map.
			quest.SendMessage("TempQuestStart");
			Host.Run(2f);
			Assert.Equal("Quest", Application.loadedLevelName);
		} finally {
			Host.debugBuild = !release;
		}
	}
}
