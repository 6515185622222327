using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle's unit manager on the scene object "Unit". It holds the party, the lanes and the
/// spots with their owners, answers the units' position queries, turns touches into selection and
/// moves, and notices the end of the battle.
/// </summary>
public class UnitController : MonoBehaviour
{
	//===============================================Party=========================================================

	public GameObject[] player = new GameObject[5];
	public PlayerController[] playerController = new PlayerController[5];
	public CharacterStatus[] playerStatus = new CharacterStatus[5];
	public int unitMaxNum = 0;

	//===============================================Field=========================================================

	// [i,0] x and [i,1] z of lane i. Spot i (a unit's place) is lane i on the defence line.
	public float[,] posCoords = new float[5,2]{ {-50,0}, {-25,0}, {0,0}, {25,0}, {50,0} };
	public float overLapThre = 5f;
	int[] posFlag = new int[5]{ -1, -1, -1, -1, -1 };	//spot owner's playerNumber, -1 free
	Vector3[] startPos = new Vector3[5];
	int[] noSize = new int[4];
	// A touch on a unit's body lands up to 40 beyond its feet: [0] left, [1] right, [2] ahead, [3] behind.
	float[] touchRange = { 15f, 15f, 10f, 40f };
	float winWalkDis = 100f;

	//===============================================Battle=========================================================

	public BattleController battleController;
	TutorialController tutorialController;
	CommonController commonController;
	InputController inputController;
	GameObject emitter;

	public bool tutorialFlag = false;
	public bool winFlag = false;
	public bool winStart = false;
	public bool allKillFlag = false;
	public bool loseFlag = false;
	public bool playerDead = false;
	public bool dangerFlag = false;
	public bool skillStart = false;
	public bool skillRangeShow = false;
	bool winFinish = false;
	bool dangerShow = false;

	public GameObject skillStartMask;
	public GameObject skillStartEffect;
	public GameObject selecter;
	public ParticleSystem skillStartParticle;

	int selectNumber = -1;
	bool selectSkillAble = false;

	//============================================Function===========================================================

	void Awake()
	{
		// Set before any unit's Start reads it.
		tutorialFlag = Application.loadedLevelName == "Tutorial";
	}

	void Start()
	{
		GameObject mainCont = GameObject.FindWithTag("MainCont");
		battleController = mainCont.GetComponent<BattleController>();
		tutorialController = mainCont.GetComponent<TutorialController>();
		inputController = FindObjectOfType<InputController>();
		skillStartMask.SetActive(false);
		skillStartEffect.SetActive(false);
		selecter.SetActive(false);
	}

	void Update()
	{
		PlayerCheck();
		EnemyCheck();
		SelectCheck();
		TouchCheck();
		if(winStart && !winFinish){WinFinishCheck();}
	}

	//===================================Party placement========================================

	public void PlayerSetPos()
	{
		unitMaxNum = 0;
		for(int i = 0;i < player.Length;i++)
		{
			if(player[i] != null){unitMaxNum++;}
		}
		for(int i = 0;i < posFlag.Length;i++){posFlag[i] = -1;}
		// A smaller party stands on the middle spots.
		int firstSpot = (posFlag.Length - unitMaxNum) / 2;
		for(int i = 0;i < unitMaxNum;i++)
		{
			int spot = firstSpot + i;
			Vector3 pos = player[i].transform.position;
			pos.x = posCoords[spot,0];
			pos.z = posCoords[spot,1];
			player[i].transform.position = pos;
			startPos[i] = pos;
			playerController[i].playerNumber = i;
			playerController[i].place = spot;
			playerController[i].placePre = -1;
			playerStatus[i].nowLine = spot;
			posFlag[spot] = i;
		}
	}

	public int[] GetPosFlag()
	{
		return posFlag;
	}

	public void SetPosFlag(int spot,int owner)
	{
		posFlag[spot] = owner;
	}

	public void ReturnMyPosition(int number)
	{
		PlayerController ctr = playerController[number];
		int spot = -1;
		// The spot it still owns, else the one it left if free, else the free spot nearest in x.
		for(int i = 0;i < posFlag.Length;i++)
		{
			if(posFlag[i] == number){spot = i;}
		}
		if(spot == -1 && ctr.placePre >= 0 && ctr.placePre < posFlag.Length && posFlag[ctr.placePre] == -1){spot = ctr.placePre;}
		if(spot == -1)
		{
			float nearDis = 0f;
			for(int i = 0;i < posFlag.Length;i++)
			{
				float dis = Mathf.Abs(posCoords[i,0] - player[number].transform.position.x);
				if(posFlag[i] == -1 && (spot == -1 || dis < nearDis))
				{
					spot = i;
					nearDis = dis;
				}
			}
		}
		// Every spot taken: the unit keeps searching where it stands.
		if(spot == -1){return;}
		posFlag[spot] = number;
		ctr.place = spot;
		ctr.returnFlag = true;
		playerStatus[number].nowLine = spot;
		Vector3 pos = startPos[number];
		pos.x = posCoords[spot,0];
		pos.z = posCoords[spot,1];
		ctr.MoveAction(pos);
	}

	//===================================Random========================================

	// rate is out of 1000: 500 passes half the time, 1000 always, 0 never.
	public bool RandomCal(int rate)
	{
		return Random.Range(0,1000) < rate;
	}

	//===================================Position queries========================================

	// The first live enemy in the box around searchPos, widened by the enemy's size as
	// PlayerController.AttackTargetCheck does.
	public GameObject EnemyExistPositionCheck(Vector3 searchPos,float[] range)
	{
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			CharacterStatus status = enemies[i].GetComponent<CharacterStatus>();
			if(EnemyLive(status) && InBox(enemies[i].transform.position,searchPos,range,status.size)){return enemies[i];}
		}
		return null;
	}

	public GameObject PlayerExistPositionCheck(Vector3 searchPos,float[] range)
	{
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(PlayerLive(i) && InBox(player[i].transform.position,searchPos,range,noSize)){return player[i];}
		}
		return null;
	}

	// Marks every wounded live enemy in the box for EnemyHealAction.
	public bool EnemyExistPositionHealCheck(Vector3 pos,float[] range)
	{
		bool healFlag = false;
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			CharacterStatus status = enemies[i].GetComponent<CharacterStatus>();
			if(EnemyLive(status) && status.HP < status.MaxHP && InBox(enemies[i].transform.position,pos,range,noSize))
			{
				enemies[i].GetComponent<EnemyController>().healFlag = true;
				healFlag = true;
			}
		}
		return healFlag;
	}

	public void EnemyHealAction(CharacterStatus healer)
	{
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			EnemyController enemy = enemies[i].GetComponent<EnemyController>();
			if(enemy != null && enemy.healFlag)
			{
				enemy.healFlag = false;
				if(!enemies[i].GetComponent<CharacterStatus>().died){enemy.HealCal(healer.Power);}
			}
		}
	}

	// 0 free; else the shift that moves pos away from an ally it overlaps:
	// 1 x -overLapThre, 2 z +overLapThre, 3 both.
	public int PlayerExistCoordsCheck(Vector3 pos,int playerNumber)
	{
		List<GameObject> others = new List<GameObject>();
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(i != playerNumber && PlayerLive(i)){others.Add(player[i]);}
		}
		return CoordsCheck(pos,others);
	}

	public int EnemyExistCoordsCheck(GameObject enemy)
	{
		List<GameObject> others = new List<GameObject>();
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			if(enemies[i] != enemy && EnemyLive(enemies[i].GetComponent<CharacterStatus>())){others.Add(enemies[i]);}
		}
		return CoordsCheck(enemy.transform.position,others);
	}

	// A player's lane holds a live, visible enemy ahead of it.
	public bool EnemyExistLineCheck(GameObject unit,CharacterStatus status)
	{
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			CharacterStatus enemyStatus = enemies[i].GetComponent<CharacterStatus>();
			if(EnemyLive(enemyStatus) && enemyStatus.state != 1 && OnLine(enemyStatus,status.nowLine)
			&& enemies[i].transform.position.z >= unit.transform.position.z)
			{
				return true;
			}
		}
		return false;
	}

	// An enemy's lanes hold a live player ahead of it (lower z).
	public bool PlayerExistLineCheck(GameObject enemy,CharacterStatus status)
	{
		return PlayerLineCheck(enemy,status,false);
	}

	// As PlayerExistLineCheck, counting only shooters.
	public bool PlayerExistLineShootCheck(GameObject enemy,CharacterStatus status)
	{
		return PlayerLineCheck(enemy,status,true);
	}

	//===================================Skill targets========================================

	public void EnemyExistRandomCheck(int playerNumber,int count)
	{
		EnemyTargetSet(playerController[playerNumber],count,true);
	}

	public void EnemyExistAllCheck(int playerNumber)
	{
		EnemyTargetSet(playerController[playerNumber],playerController[playerNumber].skillAttackTarget.Length,false);
	}

	public void PlayerExistRandomCheck(EnemyController enemy,int count)
	{
		PlayerTargetSet(enemy,count,true);
	}

	public void PlayerExistAllCheck(EnemyController enemy)
	{
		PlayerTargetSet(enemy,enemy.skillAttackTarget.Length,false);
	}

	//===================================Skill cut-in========================================

	public void AllEnemyAction(bool ok)
	{
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			EnemyController enemy = enemies[i].GetComponent<EnemyController>();
			if(enemy != null){enemy.changeActionOK(ok);}
		}
	}

	// The caster (the unit with skillFlag) keeps acting.
	public void AllPlayerActionOK(bool ok)
	{
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(ok || !playerController[i].skillFlag){playerController[i].changeActionOK(ok);}
		}
	}

	public void AllUnitHPShow(bool show)
	{
		for(int i = 0;i < unitMaxNum;i++){HPShow(playerStatus[i],show);}
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++){HPShow(enemies[i].GetComponent<CharacterStatus>(),show);}
	}

	public void ShowSkillRange(bool show)
	{
		skillRangeShow = show;
		for(int i = 0;i < unitMaxNum;i++)
		{
			PlayerController ctr = playerController[i];
			for(int j = 0;j < ctr.skillRangeEffect.Length;j++)
			{
				if(ctr.skillRangeEffect[j] != null)
				{
					if(show)
					{
						Vector3 pos = player[i].transform.position;
						pos.x += ctr.skillRangeEffectOffset[0];
						pos.y += ctr.skillRangeEffectOffset[1];
						pos.z += ctr.skillRangeEffectOffset[2];
						ctr.skillRangeEffect[j].transform.position = pos;
					}
					ctr.skillRangeEffect[j].SetActive(show);
				}
			}
		}
	}

	// An enemy reached the lose area.
	public void AllPlayerKill()
	{
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(!playerStatus[i].died){playerController[i].Damage(playerStatus[i].HP);}
		}
	}

	//===================================Victory========================================

	// Called by each unit's WinAction: it walks from winPrePos back to its starting spot.
	public void WinMyPosition(int number)
	{
		playerController[number].winPos = startPos[number];
		playerController[number].WinMoveAction(startPos[number]);
		winStart = true;
	}

	public void WinActionForce()
	{
		if(!winFlag){WinSet();}
	}

	void WinSet()
	{
		winFlag = true;
		allKillFlag = true;
		SelectClear();
		skillStart = false;
		skillStartMask.SetActive(false);
		skillStartEffect.SetActive(false);
		for(int i = 0;i < unitMaxNum;i++)
		{
			// Hidden dead units could not revive themselves.
			if(playerStatus[i].died || !player[i].activeSelf){playerController[i].DeadActionCansel();}
			Vector3 pos = startPos[i];
			pos.z += winWalkDis;
			playerController[i].winPrePos = pos;
			playerController[i].winFlag = true;
			playerController[i].changeActionOK(true);
		}
		ClearTimeScale(false);
		if(battleController != null){battleController.BattleEnd();}
		else if(tutorialController != null){tutorialController.BattleEnd();}
	}

	// Every unit strikes its pose once all have arrived.
	void WinFinishCheck()
	{
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(!playerController[i].winMoveEnd){return;}
		}
		winFinish = true;
		for(int i = 0;i < unitMaxNum;i++){playerController[i].WinFinishAction();}
	}

	//===================================Battle end========================================

	void PlayerCheck()
	{
		if(unitMaxNum == 0){return;}
		bool allDead = true;
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(playerStatus[i].died){playerDead = true;}
			else{allDead = false;}
		}
		if(allDead && !loseFlag && !allKillFlag)
		{
			loseFlag = true;
			if(battleController != null){battleController.playerDead();}
		}
	}

	void EnemyCheck()
	{
		List<GameObject> enemies = EnemyList();
		// Danger: a live enemy has passed the defence line of its lane.
		bool danger = false;
		for(int i = 0;i < enemies.Count;i++)
		{
			CharacterStatus status = enemies[i].GetComponent<CharacterStatus>();
			if(EnemyLive(status) && status.nowLine >= 0 && status.nowLine < posCoords.GetLength(0)
			&& enemies[i].transform.position.z < posCoords[status.nowLine,1])
			{
				danger = true;
			}
		}
		if(danger){dangerFlag = true;}
		if(danger != dangerShow)
		{
			dangerShow = danger;
			if(battleController != null){battleController.dengerEnable(danger);}
			else if(tutorialController != null){tutorialController.dengerEnable(danger);}
		}

		// The last wave is the emitter's last child; it is checked once it is the active one.
		if(winFlag || loseFlag || emitter.transform.childCount == 0){return;}
		Transform lastWave = emitter.transform.GetChild(emitter.transform.childCount - 1);
		if(!lastWave.gameObject.activeSelf){return;}
		bool allDead = true;
		for(int i = 0;i < lastWave.childCount;i++)
		{
			CharacterStatus status = lastWave.GetChild(i).GetComponent<CharacterStatus>();
			if(status != null && !status.died){allDead = false;}
		}
		// Slow motion while the last enemies fall; the win starts once they have left the wave.
		if(allDead && !allKillFlag)
		{
			allKillFlag = true;
			ClearTimeScale(true);
		}
		if(lastWave.childCount == 0){WinSet();}
	}

	//===================================Touch========================================

	void SelectCheck()
	{
		if(selectNumber < 0){return;}
		if(playerStatus[selectNumber].died)
		{
			SelectClear();
			return;
		}
		selecter.transform.position = player[selectNumber].transform.position;
		// The skill button follows the selected unit's SP.
		bool able = playerStatus[selectNumber].SkillAble();
		if(able != selectSkillAble)
		{
			selectSkillAble = able;
			ShowSkillWindow(selectNumber,false);
		}
	}

	void TouchCheck()
	{
		if(inputController == null || winFlag || loseFlag || skillStart){return;}
		if(commonController == null){commonController = SingletonMonoBehaviour<CommonController>.Instance;}
		// InputController only reads touches under the same condition; its touch kind is stale otherwise.
		if(!commonController.mainReady || !commonController.inputEnable || inputController.GetTouchKind() == 0){return;}
		Vector3 touchPos = inputController.GetStartWorldPos();
		int number = -1;
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(number == -1 && PlayerLive(i) && InBox(player[i].transform.position,touchPos,touchRange,noSize)){number = i;}
		}
		if(number >= 0)
		{
			SelectPlayer(number);
		}
		else if(selectNumber >= 0)
		{
			MoveOrder(selectNumber,touchPos);
		}
	}

	void SelectPlayer(int number)
	{
		selectNumber = number;
		selectSkillAble = playerStatus[number].SkillAble();
		selecter.SetActive(true);
		selecter.transform.position = player[number].transform.position;
		ShowSkillWindow(number,false);
	}

	void SelectClear()
	{
		if(selectNumber < 0){return;}
		ShowSkillWindow(selectNumber,true);
		selecter.SetActive(false);
		selectNumber = -1;
	}

	// A touch on the field sends the unit there in free mode (place 100), chasing an enemy touched there.
	void MoveOrder(int number,Vector3 pos)
	{
		PlayerController ctr = playerController[number];
		GameObject target = EnemyExistPositionCheck(pos,touchRange);
		if(ctr.place < 100){ctr.placePre = ctr.place;}
		ctr.place = 100;
		ctr.touchTarget = target;
		ctr.touchTargetCtr = null;
		ctr.touchTargetStatus = null;
		if(target != null)
		{
			ctr.touchTargetCtr = target.GetComponent<EnemyController>();
			ctr.touchTargetStatus = target.GetComponent<CharacterStatus>();
		}
		ctr.AttackOff();
		ctr.MoveAction(pos);
	}

	void ShowSkillWindow(int number,bool close)
	{
		if(battleController != null){battleController.showSkillWindow(number,close);}
		else if(tutorialController != null){tutorialController.showSkillWindow(number,close);}
	}

	void ClearTimeScale(bool slow)
	{
		if(battleController != null){battleController.clearTimeScale(slow);}
		else if(tutorialController != null){tutorialController.clearTimeScale(slow);}
	}

	//===================================Helpers========================================

	// The enemies of the active waves: active children, with a CharacterStatus, of the active
	// children of "Emitter". Dead enemies leave for the Dustbox.
	List<GameObject> EnemyList()
	{
		List<GameObject> list = new List<GameObject>();
		if(emitter == null){emitter = GameObject.Find("Emitter");}
		for(int w = 0;w < emitter.transform.childCount;w++)
		{
			Transform wave = emitter.transform.GetChild(w);
			if(!wave.gameObject.activeSelf){continue;}
			for(int i = 0;i < wave.childCount;i++)
			{
				GameObject enemy = wave.GetChild(i).gameObject;
				if(enemy.activeSelf && enemy.GetComponent<CharacterStatus>() != null){list.Add(enemy);}
			}
		}
		return list;
	}

	// nowLine -1 means the enemy has not come onto the field yet.
	bool EnemyLive(CharacterStatus status)
	{
		return !status.died && status.nowLine != -1;
	}

	bool PlayerLive(int number)
	{
		return player[number].activeSelf && !playerStatus[number].died;
	}

	// range: [0] left (-x), [1] right (+x), [2] ahead (+z), [3] behind (-z); size widens the box
	// for that unit as the attack checks do.
	bool InBox(Vector3 pos,Vector3 center,float[] range,int[] size)
	{
		return pos.x >= center.x - (range[0] + size[1]) && pos.x <= center.x + (range[1] + size[0])
			&& pos.z <= center.z + (range[2] + size[3]) && pos.z >= center.z - (range[3] + size[2]);
	}

	// A wide enemy also stands on its nowLineSub lanes.
	bool OnLine(CharacterStatus status,int line)
	{
		if(line == -1){return false;}
		if(status.nowLine == line){return true;}
		for(int i = 0;i < status.nowLineSub.Length;i++)
		{
			if(status.nowLineSub[i] == line){return true;}
		}
		return false;
	}

	bool PlayerLineCheck(GameObject enemy,CharacterStatus status,bool shooter)
	{
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(PlayerLive(i) && OnLine(status,playerStatus[i].nowLine) && player[i].transform.position.z <= enemy.transform.position.z
			&& (!shooter || playerStatus[i].attackKind == 10 || playerStatus[i].attackKind == 11))
			{
				return true;
			}
		}
		return false;
	}

	int CoordsCheck(Vector3 pos,List<GameObject> others)
	{
		for(int i = 0;i < others.Count;i++)
		{
			Vector3 other = others[i].transform.position;
			if(Mathf.Abs(other.x - pos.x) < overLapThre && Mathf.Abs(other.z - pos.z) < overLapThre)
			{
				bool samePos = other.x == pos.x && other.z == pos.z;
				// x - moves away from an ally to the right, z + from one in front (lower z).
				if(other.z <= pos.z)
				{
					if(other.x > pos.x || samePos){return 3;}
					return 2;
				}
				if(other.x >= pos.x){return 1;}
			}
		}
		return 0;
	}

	// Fills the caster's target slots with live enemies: count random picks (repeats allowed), or
	// every one up to the slot count.
	void EnemyTargetSet(PlayerController caster,int count,bool random)
	{
		List<GameObject> targets = new List<GameObject>();
		List<GameObject> enemies = EnemyList();
		for(int i = 0;i < enemies.Count;i++)
		{
			if(EnemyLive(enemies[i].GetComponent<CharacterStatus>()) && enemies[i].GetComponent<EnemyController>() != null){targets.Add(enemies[i]);}
		}
		for(int i = 0;i < caster.skillAttackTarget.Length;i++)
		{
			GameObject target = null;
			if(i < count && targets.Count > 0)
			{
				if(random){target = targets[Random.Range(0,targets.Count)];}
				else if(i < targets.Count){target = targets[i];}
			}
			caster.skillAttackTarget[i] = target;
			caster.skillAttackTargetCtr[i] = null;
			caster.skillAttackTargetStatus[i] = null;
			if(target != null)
			{
				caster.skillAttackTargetCtr[i] = target.GetComponent<EnemyController>();
				caster.skillAttackTargetStatus[i] = target.GetComponent<CharacterStatus>();
			}
		}
	}

	void PlayerTargetSet(EnemyController caster,int count,bool random)
	{
		List<int> targets = new List<int>();
		for(int i = 0;i < unitMaxNum;i++)
		{
			if(PlayerLive(i)){targets.Add(i);}
		}
		for(int i = 0;i < caster.skillAttackTarget.Length;i++)
		{
			int target = -1;
			if(i < count && targets.Count > 0)
			{
				if(random){target = targets[Random.Range(0,targets.Count)];}
				else if(i < targets.Count){target = targets[i];}
			}
			caster.skillAttackTarget[i] = null;
			caster.skillAttackTargetCtr[i] = null;
			caster.skillAttackTargetStatus[i] = null;
			if(target >= 0)
			{
				caster.skillAttackTarget[i] = player[target];
				caster.skillAttackTargetCtr[i] = playerController[target];
				caster.skillAttackTargetStatus[i] = playerStatus[target];
			}
		}
	}

	void HPShow(CharacterStatus status,bool show)
	{
		if(status.HPSlider == null){return;}
		if(!show){status.falseNguiOBJ();}
		else if(!status.died){status.activeNguiOBJ();}
	}
}
