/*
 * Runs the Quest battle through the test host and sends the animation events by hand. Load starts
 * from the splash scene with the user id cleared and waits for Title. It then writes the chosen
 * stage and party into the CommonController's data and loads Quest. Start also finds the battle,
 * unit and emitter objects that the helpers and asserts use. Swing and Defeat play attacks and
 * deaths by sending the motion events, Decide taps a dialog once the game waits for one, and Saved
 * reads the stored save back. Start must come before Wave, Swing, Defeat or Decide, because they
 * use the fields it sets.
 */
using GameDataList;
using UnityEngine;
using Xunit;

// The battle (Quest scene) of a stage chosen on the quest map, on a save made by a first start up to the Title screen.
public class BattleTests : EngineTest
{
	/// <summary>
	/// Set in Load from the singleton and still used after Quest has loaded, so the stage, party,
	/// windows and data manager are all reached through this one instance across the scene change.
	/// </summary>
	CommonController common;
	/// <summary>
	/// Set by Start only; a test that calls Load alone leaves these three null.
	/// </summary>
	BattleController battle;
	UnitController unit;
	GameObject emitter;

	/// <summary>
	/// The party is one entry per lane, with 0 for an empty lane, and the battle reads it when
	/// Quest starts.
	/// </summary>
	void Load(int stage, int[] party)
	{
		Scenes.Install();
		Host.LoadScene("Splash2_Black_v");
		common = SingletonMonoBehaviour<CommonController>.Instance;
		// Clearing the user id before the 8 s run makes the Title register a user as on a first
		// start, so each test begins on a new save.
		common.dataManager.clearUserID();
		Host.Run(8f);
		// newStage, set0 and SelectStageNo are written after Title is up and before Quest loads,
		// so the battle reads this stage and party when it starts.
		common.mydata.newStage = stage;
		common.unitSet.set0 = party;
		common.commonTempData.SelectStageNo = stage;
		Host.LoadScene("Quest");
		Host.Run(4f);
	}

	void Start(int stage, int[] party)
	{
		Load(stage, party);
		// MainCont is a tag, while Unit and Emitter are object names; if a lookup finds nothing,
		// the code throws here or later in Wave.
		battle = GameObject.FindWithTag("MainCont").GetComponent<BattleController>();
		unit = GameObject.Find("Unit").GetComponent<UnitController>();
		emitter = GameObject.Find("Emitter");
		// The half second lets the units take their targets; the lane test reads attackTarget
		// right after Start.
		Host.Run(0.5f);
	}

	/// <summary>
	/// n starts at 1: emitterChild1 holds wave one's enemies as children, and only the running
	/// wave's emitter is active.
	/// </summary>
	Transform Wave(int n)
	{
		return emitter.transform.Find("emitterChild" + n);
	}

	// The animation events of one swing of every unit that has a target.
	void Swing()
	{
		// Only indexes below unitMaxNum are swung, and a unit with no target is skipped, so a lane
		// with no enemy in front sends no events.
		for (int i = 0; i < unit.unitMaxNum; i++)
		{
			if (unit.playerController[i].attackTarget == null) continue;
			// Start and End are sent in the same frame; the damage is dealt on Start, as the lane
			// test shows after Start alone.
			unit.player[i].SendMessage("AttackMotionStart");
			unit.player[i].SendMessage("AttackMotionEnd");
		}
		Host.Run(0.5f);
	}

	// From the wave's start, swings until its enemies are down; their death motions end and they leave the wave.
	void Defeat(int n)
	{
		// Waits up to 300 frames for the wave's emitter to turn active, so Defeat(2) can follow
		// Defeat(1) at once; the bound keeps a wave that never comes from hanging the test.
		for (int i = 0; i < 300 && !Wave(n).gameObject.activeSelf; i++) Host.Step();
		Host.Run(0.2f);
		// Six swings must kill every enemy of the wave; the assert below fails if one is left
		// alive.
		for (int i = 0; i < 6; i++) Swing();
		foreach (Transform enemy in Wave(n))
		{
			Assert.True(enemy.GetComponent<CharacterStatus>().died);
			enemy.SendMessage("DeadMotionEnd");
		}
		// The next wave comes only once this emitter is empty, so the loop waits, again for at
		// most 300 frames, until childCount is 0.
		for (int i = 0; i < 300 && Wave(n).childCount > 0; i++) Host.Step();
	}

	// A tap once the game waits for one: a dialog or the touch mark of the result screens.
	void Decide(string button)
	{
		WindowController windows = common.windowController;
		// Waits at most 300 frames until decideBtn is null and input is awaited, either by
		// WaitInput for a dialog or by the touch mark shown on a result screen.
		for (int i = 0; i < 300 && !(windows.decideBtn == null && (windows.WaitInput || windows.TouchMark.activeSelf)); i++) Host.Step();
		windows.inputDecide(button);
		// Three seconds let the window close and any scene load started by the answer finish
		// before the caller asserts.
		Host.Run(3f);
	}

	MyData Saved()
	{
		// Reads the stored save into a new MyData, so asserts check what was written and not the
		// in-memory common.mydata.
		return common.dataManager.DataLoad(new MyData());
	}

	[Fact]
	public void StartBuildsThePartyEveryWaveAndTheMapThenWaveOneRuns()
	{
		Start(2, new int[] { 1, 2, 0, 3, 1 });
		Assert.Equal(3, unit.unitMaxNum);
		Assert.Equal(new int[] { -1, 0, 1, 2, -1 }, unit.GetPosFlag());
		Assert.Equal(3, unit.playerStatus[2].skillID);
		Assert.Equal(2, battle.totalWave);
		Assert.Equal(2, Wave(1).childCount);
		Assert.Equal(1, Wave(2).childCount);
		// The map is built from a prefab named after the stage, hence map2(Clone) for stage 2.
		Assert.NotNull(GameObject.Find("map2(Clone)"));
		Assert.True(battle.isActive);
		Assert.Equal(1, battle.nowWave);
		Assert.Equal("text_WAVE1", battle.waveSplite.spriteName);
		Assert.True(Wave(1).gameObject.activeSelf);
		Assert.False(Wave(2).gameObject.activeSelf);
	}

	[Fact]
	public void MissingStageFileReturnsToTitle()
	{
		// Stage 6 has no stage data, so Quest sends the game back to Title. Load is used alone
		// because the objects that Start looks for never appear.
		Load(6, new int[] { 1, 0, 0, 0, 0 });
		Assert.Equal("Title", Application.loadedLevelName);
	}

	[Fact]
	public void UnitsFightTheEnemyInTheirLaneWithDamagePopUps()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		CharacterStatus left = Wave(1).GetChild(0).GetComponent<CharacterStatus>();
		Assert.Same(left.gameObject, unit.playerController[0].attackTarget);
		Assert.Null(unit.playerController[2].attackTarget);
		unit.player[0].SendMessage("AttackMotionStart");
		// One hit leaves the enemy at 10 HP and the attacker at 20 SP. The damage pop-up shows 10
		// with its tens digit 1 on the sprite child "2" and its ones digit 0 on child "1".
		Assert.Equal(10, left.HP);
		Assert.Equal(20, unit.playerStatus[0].SP);
		Transform popUp = GameObject.Find("PopUpText/Damage").transform.GetChild(1);
		Assert.Equal("numbers_B_1", popUp.Find("2").GetComponent<UISprite>().spriteName);
		Assert.Equal("numbers_B_0", popUp.Find("1").GetComponent<UISprite>().spriteName);
		// The enemy strikes back at the unit that holds it.
		Assert.Same(unit.player[0], left.GetComponent<EnemyController>().attackTarget);
		// The counterattack also lands on Start and leaves unit 0 at 10 HP.
		left.SendMessage("AttackMotionStart");
		Assert.Equal(10, unit.playerStatus[0].HP);
	}

	[Fact]
	public void EnemyResistanceFormWearsOffToItsOwnPower()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		EnemyController enemy = Wave(1).GetChild(0).GetComponent<EnemyController>();
		CharacterStatus status = enemy.GetComponent<CharacterStatus>();
		// Read before any ailment, so the loop compares against the base value.
		int power = status.Power;
		for (int i = 0; i < 2; i++)
		{
			// ChangeAbnormal(110) raises Power to power times 1.5 cut to an int, so 15 gives 22,
			// and after 11 s it is back at power. The second pass checks that the raise works
			// again and starts from the base, not from an earlier raise.
			enemy.ChangeAbnormal(110);
			Assert.Equal((int)(power * 1.5f), status.Power);
			Host.Run(11f);
			Assert.Equal(power, status.Power);
		}
	}

	// The touch kind of a gesture, in the frame its release is read.
	int Gesture(InputController input)
	{
		// Waits at most 10 frames for a non-zero kind, then reads it once more in case the loop
		// ran out. The half second after lets the release pass before the next Drag.
		for (int i = 0; i < 10 && input.GetTouchKind() == 0; i++) Host.Step();
		int kind = input.GetTouchKind();
		Host.Run(0.5f);
		return kind;
	}

	[Fact]
	public void TouchesAreToldApartAsTapLongPressFlickAndDrag()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		InputController input = GameObject.Find("InputController").GetComponent<InputController>();
		Vector2 at = new Vector2(360f, 800f);
		// Same start and end held 0.3 s reads as 1 (tap), and held 0.7 s as 3 (long press). A 100
		// px move at once reads as 12 along x and 14 along y, and the same x move over 0.5 s reads
		// as 2 (drag).
		Host.Drag(at, at, 0.3f);
		Assert.Equal(1, Gesture(input));
		Host.Drag(at, at, 0.7f);
		Assert.Equal(3, Gesture(input));
		Host.Drag(at, new Vector2(460f, 800f), 0f);
		Assert.Equal(12, Gesture(input));
		Host.Drag(at, new Vector2(360f, 700f), 0f);
		Assert.Equal(14, Gesture(input));
		Host.Drag(at, new Vector2(460f, 800f), 0.5f);
		Assert.Equal(2, Gesture(input));
	}

	[Fact]
	public void TallerScreenRaisesTheCameraAlongItsTilt()
	{
		// Restored in finally, so an exception in Start cannot leave Screen.height changed for
		// what runs after.
		Screen.height = 1560;
		try {
			Start(2, new int[] { 1, 2, 3, 4, 5 });
		} finally {
			Screen.height = 1280;
		}
		// 9:19.5 is 121 % of the 9:16 base: the view goes 21 % of its size up the tilted screen.
		Vector3 camera = Camera.main.transform.position;
		Assert.InRange(camera.y, 118f, 118.3f);
		Assert.InRange(camera.z, -89.6f, -89.4f);
	}

	[Fact]
	public void EmptiedWaveSwitchesToTheNextWhoseEnemiesRun()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		// Defeat(1) returns once wave one's emitter is empty, and the 2 s run covers the switch to
		// wave two.
		Defeat(1);
		Host.Run(2f);
		Assert.Equal(2, battle.nowWave);
		Assert.False(Wave(1).gameObject.activeSelf);
		Assert.True(Wave(2).gameObject.activeSelf);
		Assert.Equal("text_WAVE2", battle.waveSplite.spriteName);
		// The middle unit (index 2) had no target in wave one and now holds wave two's single
		// enemy.
		Assert.Same(Wave(2).GetChild(0).gameObject, unit.playerController[2].attackTarget);
		// The new wave's enemy shows its HP bar; the cleared wave's stay hidden.
		UISlider bar = Wave(2).GetChild(0).GetComponent<CharacterStatus>().HPSlider;
		Assert.True(bar.gameObject.activeSelf);
		// Counts the active objects among the bar's siblings; only this bar may be on, so the
		// count must be exactly 1.
		int shown = 0;
		foreach (Transform other in bar.transform.parent) if (other.gameObject.activeSelf) shown++;
		Assert.Equal(1, shown);
	}

	[Fact]
	public void SkillWaitsForFullSPThenCutInFreezesTheOthersAndHitsAllEnemies()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		unit.playerStatus[0].skillKind = 40;
		// With SP below full, useSkill does nothing and skillStart stays false.
		battle.useSkill(0);
		Assert.False(unit.skillStart);
		// 80 plus the 20 SP that one hit adds (as in the lane test) fills the gauge, so the second
		// useSkill starts the skill.
		unit.playerStatus[0].SP = 80;
		unit.player[0].SendMessage("AttackMotionStart");
		unit.player[0].SendMessage("AttackMotionEnd");
		battle.useSkill(0);
		Host.Run(0.5f);
		Assert.True(unit.skillStart);
		// During the cut-in time is stopped and the other units may not act. After 2 s both are
		// restored, and the skill has spent all of unit 0's SP.
		Assert.False(unit.playerController[1].actionOK);
		Assert.Equal(0f, Time.timeScale);
		Host.Run(2f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(unit.playerController[1].actionOK);
		Assert.Equal(0, unit.playerStatus[0].SP);
		// SkillMotionStart deals the hit to both enemies of the wave, and SkillMotionEnd clears
		// skillFlag.
		unit.player[0].SendMessage("SkillMotionStart");
		Assert.True(Wave(1).GetChild(0).GetComponent<CharacterStatus>().died);
		Assert.True(Wave(1).GetChild(1).GetComponent<CharacterStatus>().HP < 20);
		unit.player[0].SendMessage("SkillMotionEnd");
		Assert.False(unit.playerController[0].skillFlag);
	}

	[Fact]
	public void SkillOfAUnitWhosePortraitDidNotLoadGoesOnWithoutTheCutIn()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		// With unit 0's portrait cleared, its skill must still start; only skillStart is checked
		// for it.
		battle.charaTexture[0] = null;
		unit.playerStatus[0].SP = unit.playerStatus[0].MaxSP;
		battle.useSkill(0);
		Host.Run(0.5f);
		Assert.True(unit.playerController[0].skillStart);
		unit.player[0].SendMessage("SkillMotionStart");
		unit.player[0].SendMessage("SkillMotionEnd");
		// The next skill gets its cut-in.
		unit.playerStatus[1].SP = unit.playerStatus[1].MaxSP;
		battle.useSkill(1);
		Host.Run(0.5f);
		// A timeScale of 0 marks a running cut-in, as in the skill test.
		Assert.Equal(0f, Time.timeScale);
	}

	// Pop-ups set up with no clones at the start make their first one at the first request.
	[Fact]
	public void PopUpsWithNoStartClonesShowTheFirstRequest()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		// The components are added in this frame, and startCreateChild is set to 0 before the
		// Host.Step that runs their start, so they begin with no clones.
		PopUpDamage damage = new GameObject("Damage0").AddComponent<PopUpDamage>();
		// The damage pop-up uses the scene's textPrefab, so its clones carry the digit sprites;
		// the other two get bare objects.
		damage.textPrefab = GameObject.Find("PopUpText/Damage/textPrefab");
		PopUpText text = new GameObject("Text0").AddComponent<PopUpText>();
		text.textPrefab = new GameObject("Label");
		PopUpSplite sprite = new GameObject("Splite0").AddComponent<PopUpSplite>();
		sprite.textPrefab = new GameObject("Sprite");
		damage.startCreateChild = text.startCreateChild = sprite.startCreateChild = 0;
		Host.Step();
		Vector3 at = Wave(1).GetChild(0).position;
		damage.receiveText(12, at, 0, 0, 50f, 0f);
		text.receiveText(12, at, 0, 0, 50f, 0f);
		sprite.receiveText("textStun", at, 0, 2, 10f, 20f);
		// One more step lets each pop-up make and fill its first clone, child 0: 12 becomes digit
		// sprite 1 on child "2", the label text "12", and the given sprite name.
		Host.Step();
		Assert.Equal("numbers_B_1", damage.transform.GetChild(0).Find("2").GetComponent<UISprite>().spriteName);
		Assert.Equal("12", text.transform.GetChild(0).GetComponent<UILabel>().text);
		Assert.Equal("textStun", sprite.transform.GetChild(0).GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void PauseSpeedAndRecordingToggle()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		// WindowChange(0) toggles the pause window: the first call opens window 0 and stops time,
		// and the second closes it (99) and sets timeScale back to 1.
		battle.WindowChange(0);
		Assert.Equal(0, common.windowController.ActiveWindowNumber);
		Assert.Equal(0f, Time.timeScale);
		battle.WindowChange(0);
		Assert.Equal(99, common.windowController.ActiveWindowNumber);
		Assert.Equal(1f, Time.timeScale);
		// changeTimeScale switches between 1x and 2x speed.
		battle.changeTimeScale();
		Assert.Equal(2f, Time.timeScale);
		battle.changeTimeScale();
		Assert.Equal(1f, Time.timeScale);
		// Each ToggleRecording flips recording on or off.
		battle.SendMessage("ToggleRecording");
		Assert.True(Kamcord.IsRecording());
		battle.SendMessage("ToggleRecording");
		Assert.False(Kamcord.IsRecording());
		// Stopping a recording opens the pause window.
		Assert.Equal(0, common.windowController.ActiveWindowNumber);
	}

	[Fact]
	public void RetireConfirmedChargesHalfTheAPAndReturnsToTheQuestMap()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		// Retire is offered from the pause window, so that window is opened first. "no" returns to
		// it (0), and "yes" leaves for the quest map.
		battle.WindowChange(0);
		battle.SendMessage("QuestRetire");
		Host.Run(0.5f);
		Decide("no");
		Assert.Equal(0, common.windowController.ActiveWindowNumber);
		battle.SendMessage("QuestRetire");
		Host.Run(0.5f);
		Decide("yes");
		Assert.Equal("SelectQuest", Application.loadedLevelName);
		// 9 is read from the save, so the AP charge was written before the scene change.
		Assert.Equal(9, Saved().Ap);
	}

	// A party of one (standing in the middle lane) is struck down by an enemy that came into that lane.
	void Lose(bool useContinue)
	{
		// A party of unit 1 alone stands in lane 2. Wave one's first enemy is moved to x 0, z 40,
		// into that lane, and half a second lets it take the unit as its target.
		Start(2, new int[] { 0, 0, 1, 0, 0 });
		// Set before the loss, so the lose flow knows whether to offer a continue.
		battle.useContinue = useContinue;
		Transform enemy = Wave(1).GetChild(0);
		enemy.position = new Vector3(0f, 0f, 40f);
		Host.Run(0.5f);
		// In the lane test one enemy hit left unit 1 at 10 HP, so the second hit here brings it to
		// 0.
		for (int i = 0; i < 2; i++)
		{
			enemy.SendMessage("AttackMotionStart");
			enemy.SendMessage("AttackMotionEnd");
		}
		// 2 s let the loss be found and its window open.
		Host.Run(2f);
	}

	[Fact]
	public void LastUnitDownLosesWithHalfTheAPCharged()
	{
		Lose(false);
		Assert.True(unit.loseFlag);
		// SceneWindows[3] is the lose window. The AP charge is already saved while it shows,
		// before any tap.
		Assert.True(common.windowController.SceneWindows[3].activeSelf);
		Assert.Equal(9, Saved().Ap);
		Decide("ok");
		Assert.Equal("SelectQuest", Application.loadedLevelName);
	}

	[Fact]
	public void ContinueAfterTheLossPaysAGemAndSavesIt()
	{
		Lose(true);
		// Two dialogs are answered yes before the continue goes through; the saved Gem then reads
		// 4, and mainReady shows the battle going on.
		Decide("yes");
		Decide("yes");
		Assert.Equal(4, Saved().Gem);
		Assert.True(common.mainReady);
	}

	[Fact]
	public void LastWaveClearedGivesStarsRewardsRankAndLevelUpsAndOpensTheNextStage()
	{
		Start(2, new int[] { 1, 2, 3, 4, 5 });
		// 380 RP puts the player close enough to a rank that the clear's RP gives a rank-up; the
		// save ends at 440 with Rank 2.
		common.mydata.Rp = 380;
		Defeat(1);
		Defeat(2);
		// 8 s cover the win and the start of the result screens.
		Host.Run(8f);
		Assert.True(unit.winFlag);
		// The RP count, the rank-up, the EXP count and the first-clear gems each wait for a tap.
		for (int i = 0; i < 4; i++) Decide("ok");
		Assert.Equal("SelectQuest", Application.loadedLevelName);
		MyData saved = Saved();
		// newStage goes from 2 to 3 because clearing the newest stage opens the next one.
		Assert.Equal(3, saved.newStage);
		Assert.Equal(2, saved.Rank);
		Assert.Equal(440, saved.Rp);
		Assert.Equal(11, saved.Ap);
		Assert.Equal(600, saved.Gold);
		Assert.Equal(6, saved.Gem);
		UnitList units = common.dataManager.DataLoad(new UnitList());
		Assert.Equal(2, units.unitData[0].Lv);
		Assert.Equal(40, units.unitData[0].Exp);
		// The high-score record is keyed by the stage number as a string.
		recordData record = common.dataManager.DataLoad(new HIScoreList()).HIScore["2"];
		Assert.True(record.inTime && record.alive && record.safety);
		// 3 is the two enemies of wave one plus the one of wave two, all counted under key "10".
		Assert.Equal(3, common.dataManager.DataLoad(new DefeatList()).defeatCount["10"]);
	}
}
