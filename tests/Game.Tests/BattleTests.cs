using System;
using UnityEngine;
using Xunit;

public class BattleTests : EngineTest
{
	CommonController common;
	BattleController battle;
	UnitController unit;

	void Start(int stage)
	{
		Scenes.Install();
		Host.LoadScene("Splash2_Black_v");
		Host.Run(8f);
		common = SingletonMonoBehaviour<CommonController>.Instance;
		common.commonTempData.SelectStageNo = stage;
		foreach (string path in new string[] { "Player/Prefabs/player1", "Player/Prefabs/player2", "Player/Prefabs/player3", "Player/Prefabs/player4", "Player/Prefabs/player5", "Enemy/Prefabs/slime1" })
		{
			GameObject prefab = (GameObject)Resources.Load(path);
			prefab.transform.Find("Repel");
			PlayerController p = prefab.GetComponent<PlayerController>();
			if (p != null) { p.attackTarget = null; p.touchTarget = null; }
			EnemyController e = prefab.GetComponent<EnemyController>();
			if (e != null) { e.attackTarget = null; }
		}
		((GameObject)Resources.Load("Player/Prefabs/UnitSlider")).transform.Find("SkillBar");
		Host.LoadScene("Quest");
		Camera.main.transform.eulerAngles = new Vector3(30f, 0f, 0f);
		EffectController effects = GameObject.Find("EffectController").GetComponent<EffectController>();
		foreach (string name in new string[] { "HitEffect", "HitEffect2", "HitEffect3", "DamageEffect1", "DeadEffect", "Gun1", "Magic1", "Gun2", "Thunder", "Explosion", "Ice", "Arrow1", "AbPoison", "AbBurn", "AbSlow1", "AbSlow2", "AbStun", "Aura1_End", "Shot1" })
			effects.CommonEffectList.Add(new GameObject(name));
		foreach (string name in new string[] { "Shadow", "Aura1" })
			effects.EnvironmentEffectList.Add(new GameObject(name));
		string[] uis = new string[] { "Window5/stageStar1", "Window5/stageStar2", "Window5/stageStar3", "Window6/GetGold", "Window6/GetRP", "Window6/NextRank", "Window6/NowRank", "Window6/RPSlider", "Window7/GetEXP", "Window12/Rank", "Window12/MaxAP" };
		foreach (string path in uis) Ui(path);
		for (int i = 0; i < 5; i++) { Ui("Window7/Chara" + i); Ui("Window7/EXP" + i); Ui("Window7/name" + i); Ui("Window7/lv" + i); }
		Host.Run(4f);
		battle = GameObject.FindWithTag("MainCont").GetComponent<BattleController>();
		unit = GameObject.Find("Unit").GetComponent<UnitController>();
		foreach (Transform w in GameObject.Find("Emitter").transform)
			foreach (Transform e in w) e.position = new Vector3(e.position.x, e.position.y, 40f);
	}

	void Ui(string path)
	{
		GameObject go = GameObject.Find("UIRoot/Windows/" + path);
		string n = go.name;
		if (n.StartsWith("stage") || n.StartsWith("Chara")) go.AddComponent<UISprite>();
		else if (n.EndsWith("Slider") || n.StartsWith("EXP")) go.AddComponent<UISlider>();
		else go.AddComponent<UILabel>();
	}

	void Dump(string title)
	{
		Console.WriteLine("== " + title + " wave " + battle.nowWave + "/" + battle.totalWave + " active " + battle.isActive + " time " + Time.timeScale + " win " + unit.winFlag + " lose " + unit.loseFlag);
		for (int i = 0; i < unit.unitMaxNum; i++) Console.WriteLine("p" + i + " " + unit.player[i].activeSelf + " " + unit.player[i].transform.position + " target " + unit.playerController[i].attackTarget + " atk " + unit.playerController[i].attackFlag + " anim " + unit.playerController[i].animator.GetInteger("Attack") + " hp " + unit.playerStatus[i].HP + " sp " + unit.playerStatus[i].SP);
		foreach (Transform w in GameObject.Find("Emitter").transform)
			foreach (Transform e in w) Console.WriteLine(w.name + " " + e.name + " " + e.position + " line " + e.GetComponent<CharacterStatus>().nowLine + " target " + e.GetComponent<EnemyController>().attackTarget + " hp " + e.GetComponent<CharacterStatus>().HP + " died " + e.GetComponent<CharacterStatus>().died);
	}

	void Swing(int i)
	{
		unit.player[i].SendMessage("AttackMotionStart");
		unit.player[i].SendMessage("AttackMotionEnd");
	}

	[Fact]
	public void Scratch()
	{
		Start(1);
		Dump("start");
		Swing(0); Swing(4); Host.Run(0.5f); Swing(0); Swing(4); Host.Run(0.5f);
		Dump("hit twice");
		foreach (Transform e in GameObject.Find("Emitter").transform.GetChild(0)) e.gameObject.SendMessage("DeadMotionEnd");
		Host.Run(2.5f);
		Dump("wave 2");
		Swing(2); Host.Run(0.5f); Swing(2); Host.Run(0.5f);
		Dump("hit wave2");
		foreach (Transform e in GameObject.Find("Emitter").transform.GetChild(1)) e.gameObject.SendMessage("DeadMotionEnd");
		Host.Run(5f);
		Dump("after");
		GameObject.FindWithTag("WindowCont").SendMessage("inputDecide", "yes");
		Host.Run(5f);
		GameObject.FindWithTag("WindowCont").SendMessage("inputDecide", "yes");
		Host.Run(5f);
		GameObject.FindWithTag("WindowCont").SendMessage("inputDecide", "yes");
		Host.Run(5f);
		GameObject.FindWithTag("WindowCont").SendMessage("inputDecide", "yes");
		Host.Run(5f);
		Console.WriteLine(LitJson.JsonMapper.ToJson(common.questScoreList) + LitJson.JsonMapper.ToJson(common.defeatList) + LitJson.JsonMapper.ToJson(common.unitList));
		Console.WriteLine(Application.loadedLevelName + " " + LitJson.JsonMapper.ToJson(common.mydata));
	}
}
