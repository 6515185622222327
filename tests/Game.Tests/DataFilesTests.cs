/*
 * Loads the game's data files through DataManager.ParamLoadResources into their GameDataList
 * classes, with no scene loaded. One test checks sample fields of each kind: quest list, stage
 * data, story and skill. The other walks every stage in QuestList and checks that its enemies
 * cover exactly the waves it declares and that the story file its movie flag asks for is there.
 */
using UnityEngine;
using Xunit;

public class DataFilesTests : EngineTest
{
	[Fact]
	public void EachKindLoadsIntoItsClass()
	{
		DataManager dataManager = new GameObject("DataManager").AddComponent<DataManager>();

		GameDataList.QuestList questList = dataManager.ParamLoadResources(new GameDataList.QuestList(), "QuestList/QuestList");
		// If stage 5 is not listed, Find returns null and the next line throws, which fails the
		// test as well.
		GameDataList.StageList stage = questList.stageList.Find(x => x.stageNo == 5);
		Assert.Equal(2, stage.questNo);
		Assert.Equal("追跡者！？", stage.stageName);
		Assert.Equal(3, stage.useAP);
		Assert.Equal(90f, stage.justTime);
		Assert.Equal(200, stage.clearGold);
		Assert.Equal(150, stage.clearRP);
		Assert.Equal(80, stage.clearEXP);
		Assert.Equal(4, stage.PreferredLV);

		GameDataList.StageData stageData = dataManager.ParamLoadResources(new GameDataList.StageData(), "Stage/StageData1");
		Assert.Equal(1, stageData.movie);
		Assert.Equal(2, stageData.wave);
		Assert.Equal(3, stageData.enemyData.Count);
		// The third of stage 1's three enemies belongs to wave 2; the other waves are checked in
		// the next test.
		GameDataList.EnemyData enemy = stageData.enemyData[2];
		Assert.Equal("slime1", enemy.ObjName);
		Assert.Equal(2, enemy.wave);
		Assert.Equal(40f, enemy.offsetZ);
		Assert.Equal(180f, enemy.angleY);

		// talkImageList is keyed by line numbers as strings, while talkTextList is indexed by
		// position. "[USER]" stays as written in the data; the story test shows the player's name
		// in its place.
		GameDataList.MovieData movieData = dataManager.ParamLoadResources(new GameDataList.MovieData(), "Movie/movie0");
		Assert.Equal("BG1", movieData.talkImageList["0"].WorldImage);
		Assert.Equal("player1", movieData.talkImageList["1"].Chara0);
		Assert.Equal("[USER]", movieData.talkImageList["2"].CharaName);
		Assert.Contains("[USER]", movieData.talkTextList[1]);

		GameDataList.SkillData skillData = dataManager.ParamLoadResources(new GameDataList.SkillData(), "Skill/Status/SkillData3");
		Assert.Equal(3, skillData.Id);
		Assert.Equal("エンジェルヒール", skillData.skillName);
	}

	[Fact]
	public void EveryListedStageHasItsWavesAndStories()
	{
		DataManager dataManager = new GameObject("DataManager").AddComponent<DataManager>();
		GameDataList.QuestList questList = dataManager.ParamLoadResources(new GameDataList.QuestList(), "QuestList/QuestList");

		foreach (GameDataList.StageList stage in questList.stageList) {
			// Every stage in QuestList needs a Stage/StageData file named with its stageNo;
			// NotNull checks that it loaded.
			GameDataList.StageData stageData = dataManager.ParamLoadResources(new GameDataList.StageData(), "Stage/StageData" + stage.stageNo);
			Assert.NotNull(stageData);
			// Each emitter from 1 to wave needs an enemy, or its wave would pass at once.
			for (int w = 1; w <= stageData.wave; w++) {
				Assert.Contains(stageData.enemyData, x => x.wave == w);
			}
			// Together with the loop above, this makes the enemies' waves exactly the numbers 1 to
			// wave.
			Assert.DoesNotContain(stageData.enemyData, x => x.wave < 1 || x.wave > stageData.wave);
			// movie 1 needs the stage's "s" story file and movie 2 its "e" file; any other value
			// needs no story here.
			if (stageData.movie == 1) {
				Assert.NotNull(dataManager.ParamLoadResources(new GameDataList.MovieData(), "Movie/movie" + stage.stageNo + "s"));
			} else if (stageData.movie == 2) {
				Assert.NotNull(dataManager.ParamLoadResources(new GameDataList.MovieData(), "Movie/movie" + stage.stageNo + "e"));
			}
		}
	}
}
