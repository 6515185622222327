/*
 * Builds a UnitController on "Unit" and gives it the skill mask, skill effect and selecter
 * objects, with an "Emitter" whose children are the enemy waves. Party fills the player,
 * controller and status slots in index order and then places them. Enemy puts a CharacterStatus at
 * a point in a wave with a lane. The tests mark units died, move enemies into a "Dustbox" object
 * or switch waves, and step the engine to read the flags.
 */
using UnityEngine;
using Xunit;

// UnitController's rules: the lane and box queries, spot ownership, RandomCal's scale and the end of
// the battle, on a "Unit" with a party and an "Emitter" wave as the battle controllers build them.
public class UnitControllerTests : EngineTest
{
	UnitController unit;
	GameObject emitter;
	GameObject wave;

	public UnitControllerTests()
	{
		// The units' own battle code runs only in the battle scenes; here they are the party's data.
		Application.loadedLevelName = "";
		unit = new GameObject("Unit").AddComponent<UnitController>();
		unit.skillStartMask = new GameObject("SkillStartMask");
		unit.skillStartEffect = new GameObject("SkillStartEffect");
		unit.selecter = new GameObject("Selecter");
		emitter = new GameObject("Emitter");
		wave = Wave("emitterChild1", true);
	}

	GameObject Wave(string name, bool active)
	{
		GameObject go = new GameObject(name);
		// Waves are the Emitter's children; the last-wave test switches which one is active.
		go.transform.parent = emitter.transform;
		go.SetActive(active);
		return go;
	}

	// As BattleController.CreatePlayer fills the slots, then places them.
	void Party(int count)
	{
		for (int i = 0; i < count; i++)
		{
			GameObject go = new GameObject("player" + i);
			go.transform.parent = unit.transform;
			unit.player[i] = go;
			unit.playerController[i] = go.AddComponent<PlayerController>();
			unit.playerStatus[i] = go.AddComponent<CharacterStatus>();
		}
		// Placement runs once, after every slot is filled.
		unit.PlayerSetPos();
	}

	CharacterStatus Enemy(GameObject inWave, float x, float z, int line)
	{
		GameObject go = new GameObject("enemy");
		go.transform.parent = inWave.transform;
		go.transform.position = new Vector3(x, 0f, z);
		CharacterStatus status = go.AddComponent<CharacterStatus>();
		status.nowLine = line;
		return status;
	}

	[Fact]
	public void PartyStandsOnTheMiddleSpotsAndOwnsThem()
	{
		Party(3);
		Assert.Equal(3, unit.unitMaxNum);
		// Three units take the middle spots 1 to 3; GetPosFlag gives the slot owning each spot, or
		// -1 for a free spot.
		Assert.Equal(new int[] { -1, 0, 1, 2, -1 }, unit.GetPosFlag());
		for (int i = 0; i < 3; i++)
		{
			Assert.Equal(i + 1, unit.playerController[i].place);
			Assert.Equal(i + 1, unit.playerStatus[i].nowLine);
			// posCoords rows are spots, and columns 0 and 1 hold x and z.
			Assert.Equal(unit.posCoords[i + 1, 0], unit.player[i].transform.position.x);
			Assert.Equal(unit.posCoords[i + 1, 1], unit.player[i].transform.position.z);
		}

		// A full party is placed again from scratch: every spot, each owned by its slot.
		unit.SetPosFlag(4, 2);
		Party(5);
		Assert.Equal(new int[] { 0, 1, 2, 3, 4 }, unit.GetPosFlag());
		Assert.Equal(4, unit.playerController[4].playerNumber);
		Assert.Equal(unit.posCoords[0, 0], unit.player[0].transform.position.x);
	}

	[Fact]
	public void BoxQueriesFindTheFirstLiveUnitInside()
	{
		Party(3);
		Enemy(wave, 0f, 45f, -1);
		Enemy(wave, 0f, 50f, 2).died = true;
		CharacterStatus wide = Enemy(wave, -18f, 40f, 1);
		wide.size[1] = 10;
		CharacterStatus target = Enemy(wave, 5f, 55f, 2);
		Vector3 searchPos = new Vector3(0f, 0f, 40f);
		// Four extents of the search box around the search point.
		float[] range = { 10f, 10f, 25f, 25f };

		// Not yet on the field (nowLine -1) and dead enemies are passed over; size widens the box.
		Assert.Same(wide.gameObject, unit.EnemyExistPositionCheck(searchPos, range));
		// Without the extra size, the enemy at x -18 falls outside the box, and the next live
		// enemy inside is the target.
		wide.size[1] = 0;
		Assert.Same(target.gameObject, unit.EnemyExistPositionCheck(searchPos, range));
		Assert.Null(unit.EnemyExistPositionCheck(new Vector3(0f, 0f, 100f), range));

		// A search near the party finds the middle player. Once that player dies none is found,
		// and a wider box reaches player 0.
		Assert.Same(unit.player[1], unit.PlayerExistPositionCheck(new Vector3(0f, 0f, -10f), range));
		unit.playerStatus[1].died = true;
		Assert.Null(unit.PlayerExistPositionCheck(new Vector3(0f, 0f, -10f), range));
		Assert.Same(unit.player[0], unit.PlayerExistPositionCheck(new Vector3(0f, 0f, -10f), new float[] { 30f, 30f, 25f, 25f }));
	}

	[Fact]
	public void LineChecksLookAheadInTheLanes()
	{
		Party(3);
		GameObject middle = unit.player[1];
		Enemy(wave, 0f, -20f, 2);
		// An enemy in the middle lane at z -20 does not count for the middle player.
		Assert.False(unit.EnemyExistLineCheck(middle, unit.playerStatus[1]));

		// A wide enemy in lane 3 also stands on lane 2.
		CharacterStatus wide = Enemy(wave, 25f, 100f, 3);
		// nowLineSub gives the further lane that a wide enemy covers.
		wide.nowLineSub[0] = 2;
		Assert.True(unit.EnemyExistLineCheck(middle, unit.playerStatus[1]));
		Assert.True(unit.PlayerExistLineCheck(wide.gameObject, wide));
		Assert.False(unit.PlayerExistLineShootCheck(wide.gameObject, wide));
		// Player 2 only counts for the shooting check once its attackKind is 10.
		unit.playerStatus[2].attackKind = 10;
		Assert.True(unit.PlayerExistLineShootCheck(wide.gameObject, wide));
		// Moved to z -50, the wide enemy has no player in its lanes.
		wide.transform.position = new Vector3(25f, 0f, -50f);
		Assert.False(unit.PlayerExistLineCheck(wide.gameObject, wide));
	}

	[Fact]
	public void CoordsCheckStepsOffAnOverlappedAlly()
	{
		Party(3);
		Vector3 ally = unit.player[1].transform.position;
		// The results are 3 for an exact overlap, 2 with the point 2 ahead in z and 1 with it 2
		// back and 2 left; a second argument of 1 gives 0.
		Assert.Equal(3, unit.PlayerExistCoordsCheck(ally, 0));
		Assert.Equal(2, unit.PlayerExistCoordsCheck(ally + new Vector3(0f, 0f, 2f), 0));
		Assert.Equal(1, unit.PlayerExistCoordsCheck(ally + new Vector3(-2f, 0f, -2f), 0));
		Assert.Equal(0, unit.PlayerExistCoordsCheck(ally, 1));
	}

	[Fact]
	public void RandomCalIsOutOfAThousand()
	{
		int half = 0;
		int tenth = 0;
		// 4000 draws: 500 out of 1000 expects about 2000 hits and 100 expects about 400; the
		// ranges leave room for chance.
		for (int i = 0; i < 4000; i++)
		{
			Assert.False(unit.RandomCal(0));
			Assert.True(unit.RandomCal(1000));
			if (unit.RandomCal(500)) half++;
			if (unit.RandomCal(100)) tenth++;
		}
		Assert.InRange(half, 1800, 2200);
		Assert.InRange(tenth, 300, 500);
	}

	[Fact]
	public void LastWaveEmptiedWinsTheBattle()
	{
		Party(2);
		CharacterStatus first = Enemy(wave, 0f, 100f, 2);
		GameObject lastWave = Wave("emitterChild2", false);
		CharacterStatus last = Enemy(lastWave, 0f, 100f, 2);
		GameObject dustbox = new GameObject("Dustbox");

		// An earlier wave emptied is no win.
		first.died = true;
		// An enemy leaves its wave by moving under Dustbox.
		first.transform.parent = dustbox.transform;
		Host.Step();
		Assert.False(unit.allKillFlag);

		// The last wave becomes the active one and the first wave goes inactive.
		lastWave.SetActive(true);
		wave.SetActive(false);
		Host.Step();
		Assert.False(unit.allKillFlag);
		last.died = true;
		Host.Step();
		// allKillFlag is set once the last wave's enemies are all died, but winFlag waits until
		// they have left the wave.
		Assert.True(unit.allKillFlag);
		Assert.False(unit.winFlag);

		last.transform.parent = dustbox.transform;
		Host.Step();
		Assert.True(unit.winFlag);
		Assert.False(unit.loseFlag);
		for (int i = 0; i < 2; i++)
		{
			Assert.True(unit.playerController[i].winFlag);
			// Each winner keeps its x, and its winPrePos lies ahead in z.
			Assert.Equal(unit.player[i].transform.position.x, unit.playerController[i].winPrePos.x);
			Assert.True(unit.playerController[i].winPrePos.z > unit.player[i].transform.position.z);
		}
	}

	[Fact]
	public void LastPlayerDownLosesTheBattle()
	{
		GameObject mainCont = new GameObject("MainCont");
		mainCont.tag = "MainCont";
		BattleController battle = mainCont.AddComponent<BattleController>();
		// The battle and common controllers stay disabled; here they only need to exist and hold
		// state.
		battle.enabled = false;
		CommonController common = new GameObject("CommonController").AddComponent<CommonController>();
		common.enabled = false;
		common.musicController = common.gameObject.AddComponent<MusicController>();
		common.musicController.enabled = false;
		common.musicController.musicEnable = false;
		// Set to true so that its change to false shows the loss began.
		common.mainReady = true;
		Party(2);
		Enemy(wave, 0f, 100f, 2);

		unit.playerStatus[0].died = true;
		Host.Step();
		// One death sets playerDead without losing the battle.
		Assert.True(unit.playerDead);
		Assert.False(unit.loseFlag);

		unit.playerStatus[1].died = true;
		Host.Step();
		Assert.True(unit.loseFlag);
		Assert.False(unit.winFlag);
		// BattleController.playerDead began the loss: the battle is no longer ready.
		Assert.False(common.mainReady);
	}
}
