/*
 * Drives one player unit, with behaviour chosen by the loaded scene's name. In the Quest and
 * Tutorial scenes, Update runs a per-frame state machine in ActionSelect that checks, in order,
 * victory, death, stun, skill, attack, movement and the chase, search or slot modes held in place.
 * In SelectQuest it only handles taps, which play poses, and horizontal swipes, which turn the
 * model. The state lives in flags such as moveFlag, attackFlag, skillFlag, attackWait and
 * motionEnd. The *MotionStart and *MotionEnd methods and several coroutines set those flags, and
 * each coroutine handle is stopped before it is restarted so only one of each kind runs. Unit
 * numbers live on CharacterStatus, while target lookup and slot bookkeeping go through
 * UnitController.
 */
using UnityEngine;
using System.Collections;

public class PlayerController : MonoBehaviour
{
	//===============================================BaseScript=========================================================

	UnitController unitController;
	CommonController commonController;
	InputController inputController;
	[System.NonSerialized] public Animator animator;
    CharacterStatus status;
	GameObject repelBody;
	Material material;
	PopUpText popupDamage;
	PopUpSplite popUpSplite;
	GameObject dustBox;
	string sceneName;

	//===============================================MyStatus=========================================================

	public bool actionOK = false;
	public int playerNumber = 0;
	bool iniFlag = true;

	//===============================================PlayerList=========================================================

	public GameObject Weapon_eff;
	public GameObject Weapon_eff2;
    /// <summary>
    /// Up to ten effect objects that follow this unit. MyEffectCehck moves each active one every
    /// frame to the unit's position plus the matching myEffectOffset row (x, y, z), and nulls
    /// inactive ones so the slot can be reused. HealMotionStart and skill code write into these
    /// arrays on other units as well, so they are public.
    /// </summary>
    [System.NonSerialized] public GameObject[] myEffect = new GameObject[10];
    [System.NonSerialized] public float[,] myEffectOffset = new float[10, 3];
    [System.NonSerialized] public GameObject[] skillRangeEffect = new GameObject[1];
    [System.NonSerialized] public float[] skillRangeEffectOffset = new float[3];

	//===============================================HP-SP-Change=========================================================

	const int addSP = 100;
	/// <summary>
	/// SP gains by source, as used below: [0] a landed melee hit, [1] handed to projectiles, [2] a
	/// heal that reached at least one ally, [3] taking a hit in DamageCal.
	/// </summary>
	[System.NonSerialized]public int[] addSPKind = {20,20,20,20,50};
	/// <summary>
	/// Start sets this to MaxSP, and SkillActionSelect subtracts it through changeSP, so a skill
	/// empties the whole gauge.
	/// </summary>
	[System.NonSerialized]public int subSP = 100;
	/// <summary>
	/// originPower is the base Power that buff expiry and ClearAbnormal restore; skill 101 may
	/// raise it. originAgi is the base that skill 1 adds its Agi bonus to.
	/// </summary>
	int originPower;
	int originAgi;
    /// <summary>
    /// Captured once in Start, after the two-hit penalty and any tutorial override; firstPower is
    /// only compared in the skill-101 branch of SkillMotionStart.
    /// </summary>
    int firstPower;
    int firstAgi;

	//===============================================ActionSelect=========================================================

	[System.NonSerialized]public Vector3 cameraRot;
    [System.NonSerialized]public Vector3 winPos = new Vector3(0,0,0);
    [System.NonSerialized]public Vector3 winPrePos = new Vector3(0,0,0);

	//===============================================Move=========================================================

    [System.NonSerialized] public float moveSpeed = 60;
	public bool moveFlag = false;
    Vector3 moveVelocity;
	/// <summary>
	/// Current move target. Its y is always forced to the starting height iniPos.y, so only x and z
	/// steer the unit.
	/// </summary>
	Vector3 toPos = new Vector3(0, 0, 0);
	Vector3 iniPos = new Vector3(0, 0, 0);
	Vector3 searchPos = new Vector3(0, 0, 0);
	/// <summary>
	/// Distance to toPos, lowered each frame while it shrinks; a frame where the distance grows is
	/// taken as an overshoot and counts as arrival.
	/// </summary>
	float goalDis = 0f;
    /// <summary>
    /// Moves longer than this cancel the pending attack-wait coroutine in MoveAction.
    /// </summary>
    const float moveDisThre = 50f;
    /// <summary>
    /// Enemy search box around searchPos: [0] extends toward -x, [1] toward +x, [2] toward +z and
    /// [3] toward -z, as read in AttackTargetCheck. searchRangeOrigin keeps the defaults that
    /// AttackOff and search mode restore.
    /// </summary>
    float[] searchRange = {10.0f, 10.0f, 25.0f, 25.0f};
    float[] searchRangeOrigin = { 10.0f, 10.0f, 25.0f, 25.0f };
    /// <summary>
    /// Base forward distance from the unit to the search point, before the perspective correction
    /// in AttackSearchPosCheck.
    /// </summary>
    float searchCenter = 200f;
	bool repelFlag = false;
    /// <summary>
    /// Values 0 and up below 100 index a formation slot in unitController.posCoords and its slot
    /// flags; 100 means free or chasing a touched target; 101 means searching for an enemy. -1 is
    /// the starting value.
    /// </summary>
    public int place = -1;
	public int placePre = -1;
	public bool healFlag = false;
    public bool returnFlag = false;
    /// <summary>
    /// Delay before ReturnAction sends the unit back to its slot; ReturnAction resets it to
    /// returnActionDelayOrigin after each run.
    /// </summary>
    float returnActionDelay = 2f;
	float returnActionDelayOrigin = 2f;
	/// <summary>
	/// Delay between scheduling a chase and ChaseAction actually issuing MoveAction.
	/// </summary>
	float chaseActionDelay = 1f;
    /// <summary>
    /// One entry per status.abnormal slot, set while that slot's AbnormalEffect coroutine is
    /// running, so AbnormalCheck does not start a second one.
    /// </summary>
    [System.NonSerialized] public bool[] abnormalFlag = new bool[5];
    bool deadFlag = false;
	/// <summary>
	/// Set to 1 in AbnormalGive when a hit also inflicted abnormal 1; AttackMotionStart resets it
	/// to 0 before each hit.
	/// </summary>
	[System.NonSerialized] public int giveAbnormalFlag = 0;
	/// <summary>
	/// Heal box around the healer: [0] toward -x, [1] toward +x, [2] toward +z, [3] toward -z, all
	/// with open bounds.
	/// </summary>
	float[] healRange = { 35.0f, 35.0f, 70.0f, 70.0f };/*正面-背面*/

	//===============================================Attack=========================================================

	public bool attackFlag = false;
	public bool attackWait = false;
	public GameObject touchTarget;
	public EnemyController touchTargetCtr;
	public CharacterStatus touchTargetStatus;
	public GameObject attackTarget;
	public EnemyController attackTargetCtr;
	public CharacterStatus attackTargetStatus;
    /// <summary>
    /// Lets search mode (101) and slot mode look for enemies; MoveActionEndCheck sets it back to
    /// true on arrival.
    /// </summary>
    public bool attackSearch = true;
	GameObject attackRoot;
	CharacterStatus attackRootStatus;
    /// <summary>
    /// One-shot request from AttackTargetDamageSearch for the next AttackTargetPositionSearch to
    /// stretch the z range out to the attacker.
    /// </summary>
    bool damageSearch = false;

	//===============================================Skill=========================================================

    public bool skillFlag = false;
    public bool skillStart = false;
	/// <summary>
	/// motionEnd gates every new attack: it is false while an attack motion plays and is set true
	/// again by AttackMotionEnd, HealMotionEnd, MoveAction or AttackOff.
	/// </summary>
	[System.NonSerialized] public bool motionStart = false;
    [System.NonSerialized] public bool motionEnd = false;
	[System.NonSerialized] public bool skillMotion = false;
	public bool skillCutInEnd = false;

	Vector3 skillOriginPos = new Vector3(0, 0, 0);
	Vector3 skillOriginAngles = new Vector3(0, 0, 0);

	/// <summary>
	/// True between SkillLevelUP and SkillLevelUPEnd; while set, a SelectQuest swipe does not
	/// rotate the model.
	/// </summary>
	bool skillLvUpFlag = false;

    /// <summary>
    /// Parallel target slots for multi-target skills. They are read after
    /// unitController.EnemyExistRandomCheck or EnemyExistAllCheck is called with this unit's
    /// number, and each slot is cleared once its target has been damaged.
    /// </summary>
    public GameObject[] skillAttackTarget = new GameObject[10];
    public EnemyController[] skillAttackTargetCtr = new EnemyController[10];
    public CharacterStatus[] skillAttackTargetStatus = new CharacterStatus[10];

	//===============================================Victory=========================================================

    public bool winFlag = false;
	public bool winStart = false;
	public bool winMoveFlag = false;
	public bool winMoveEnd = false;
    /// <summary>
    /// Victory walk: base speed winSpeed (randomised per unit), target scale winSize, and
    /// winSizeAdd, the growth rate used in ChangeSizeCheck.
    /// </summary>
    float winSpeed = 70f;
    float winSize = 1.8f;
    float winSizeAdd = 2f;
	bool changeSizeFlag = false;
    float sizeDiff = 0f;

    //===============================================Abnormal=========================================================

    IEnumerator[] abnormalEffectCoroutine = new IEnumerator[5];

	//===============================================Coroutine=========================================================

	IEnumerator attackWaitOffCoroutine;
    IEnumerator returnActionCoroutine;
    IEnumerator chaseActionCoroutine;
    IEnumerator repelBodyExpandCoroutine;
    IEnumerator skillEffectCoroutine;
    IEnumerator deadActionCoroutine;
    IEnumerator shaderChangeCoroutine;
    IEnumerator sizeChangeCoroutine;
    IEnumerator rotChangeCoroutine;

	//===============================================SelectQuest=========================================================

	Vector2 selectQuestCharaPos = new Vector2(0,0);
	Vector3 selectQuestCharaRot = new Vector3(0,0,0);
	/// <summary>
	/// Offsets that are not read in the code shown; the character's anchor point and hit area are
	/// recomputed from screen size in Start.
	/// </summary>
	float[] selectQuestCharaOffset = { 105, 130 };
	/// <summary>
	/// Tap hit box around selectQuestCharaPos in screen pixels: [0] to the left, [1] to the right,
	/// [2] below and [3] above.
	/// </summary>
	float[] selectQuestCharaArea = { 50, 50, 50, 50 };

	bool touchStart = false;
	bool swipeStart = false;
	Vector3 swipeDis = new Vector3(0,0,0);
	bool playerTouch = false;
	Vector2 delta = new Vector2(0,0);
	Vector3 startPos = new Vector3(0,0,0);
	Vector3 swipePos = new Vector3(0,0,0);
	GameObject screenMask = null;
    /// <summary>
    /// Alternates between 1 and 2 to pick which pose the next tap on the character plays.
    /// </summary>
    int touchAnime = 1;

	//============================================Function===========================================================
	
	//===================================Start(起動時に必ずやる)========================================

	void Start()
	{
		// The scene name is read once; Update and several motion methods branch on it for the rest
		// of the object's life.
		sceneName = Application.loadedLevelName;

		if(sceneName == "Quest" || sceneName == "Tutorial")
		{
			commonController = GameObject.FindWithTag ("CommonCont").GetComponent<CommonController>();
			unitController = GameObject.Find("Unit").GetComponent<UnitController>();
			animator = GetComponent<Animator> ();
			status = GetComponent<CharacterStatus>();
			GameObject damageEffectOBJ = GameObject.Find("PopUpText/Damage");
			if(damageEffectOBJ != null){popupDamage = GameObject.Find("PopUpText/Damage").GetComponent<PopUpText>();}
			GameObject spliteEffectOBJ = GameObject.Find("UIRoot/PopUpText/Splite");
			if(spliteEffectOBJ != null){popUpSplite = spliteEffectOBJ.GetComponent<PopUpSplite>();}
			dustBox = GameObject.Find("Dustbox");
			cameraRot = Camera.main.transform.eulerAngles;
			iniPos = transform.position;
			AttackSearchPosCheck();

			GameObject buffer;

            //==影エフェクトを追従させる用のオブジェクト====//
            Vector3 objectiveAt = transform.position;
            objectiveAt.y = -objectiveAt.y;
            objectiveAt.z += 3;
            buffer = commonController.effectController.EnvironmentEffectPlay("Shadow", objectiveAt, new Vector3(0,0,0), new Vector3(0,0,0));
			// The first flag makes the loop look only at index 0, so the shadow is registered in
			// slot 0 only when that slot is empty or inactive. Its y offset is the negated start
			// height, so the follow position lands at world y 0; for example, a unit at y 12
			// stores an offset of -12.
			bool first = true;
			for(int i = 0;i < myEffect.Length;i++)
			{
				if(first)
				{
					first = false;
					if(myEffect[i] == null || myEffect[i].activeSelf == false)
					{
						myEffect[i] = buffer;
						myEffectOffset[i,0] = 0;
						myEffectOffset[i,1] = objectiveAt.y;
						myEffectOffset[i,2] = 3;
					}
				}
			}
			// The child named Repel becomes repelBody, and the child at index 1 supplies the
			// outline material. Both must be found here, because repelBody.SetActive and
			// ChangeShaderWidth dereference them right after the loop.
			for(int i = 0;i < transform.childCount;i++)
			{
				GameObject childOBJ = transform.GetChild(i).gameObject;
				if(childOBJ.name == "Repel"){repelBody = childOBJ;}
				if(i == 1)
				{
					material = childOBJ.gameObject.renderer.material;
				}
			}
			repelBody.SetActive(false);
			ChangeShaderWidth(5f);

			//2段攻撃はパワーガタ落ちペナルティ
			if(status.attackNum == 2)
			{
				// Two-hit units lose Power, truncated to an int: 50 becomes (int)(50 / 1.8) = 27.
				status.Power = (int)(status.Power / 1.8);
			}

			// Base values are captured after the penalty, so later resets to originPower keep it.
			originPower = status.Power;
			originAgi = status.Agi;
            firstPower = status.Power;
            firstAgi = status.Agi;
			subSP = status.MaxSP;
			if(Weapon_eff != null){Weapon_eff.SetActive(false);}
			if(Weapon_eff2 != null){Weapon_eff2.SetActive(false);}

			//========チュートリアル専用変更=========//
			if(unitController.tutorialFlag)
			{
				// The tutorial forces fixed HP and Power. originPower and firstPower are
				// overwritten again so that resets return to the tutorial values and not to the
				// stats read above.
				status.MaxHP = 50;
				status.HP = 50;
				if(status.unitID == 1 || status.unitID == 4){status.Power = 8;}else{status.Power = 10;}
				originPower = status.Power;
				firstPower = status.Power;
				status.Speed = moveSpeed;
			}else{
				status.Speed = moveSpeed;
            }
		}
		else if(sceneName == "SelectQuest")
		{
			commonController = GameObject.FindWithTag ("CommonCont").GetComponent<CommonController>();
			inputController = FindObjectOfType<InputController>();
			animator = GetComponent<Animator> ();
			status = GetComponent<CharacterStatus>();
			GameObject telopOBJ = GameObject.Find("Telop");
			if(telopOBJ != null)
			{
				for(int i = 0;i < telopOBJ.transform.childCount;i++)
				{
					GameObject childOBJ = telopOBJ.transform.GetChild(i).gameObject;
					if(childOBJ.name == "ScreenMask"){screenMask = childOBJ;}
				}
			}
			// The anchor point and hit box scale with the screen. At 1136×640 the anchor is (257,
			// 265), and the box extends 162 px to the left and right, 27 px below and 49 px above.
			selectQuestCharaPos.x = (int)(Screen.width / 4.42);
			selectQuestCharaPos.y = (int)(Screen.height / 2.41);
			selectQuestCharaArea[0] = (int)(Screen.width / 7d);selectQuestCharaArea[1] = (int)(Screen.width / 7d);selectQuestCharaArea[2] = (int)(Screen.height / 23.5);selectQuestCharaArea[3] = (int)(Screen.height / 12.9);
			for(int i = 0;i < transform.childCount;i++)
			{
				GameObject childOBJ = transform.GetChild(i).gameObject;
				if(childOBJ.name == "Repel"){repelBody = childOBJ;}
				if(i == 1)
				{
					material = childOBJ.gameObject.renderer.material;
				}
			}
			ChangeShaderWidth(0.05f);
		}
	}

	//===============================================Update(毎画面更新)=========================================================

	void Update()
	{
		// actionOK starts false, so on the first frame ActionSelect is skipped, Initialize runs,
		// and actions begin on the next frame. Status effects, the HP slider, attached effects and
		// victory scaling are then updated every frame whatever ActionSelect did.
		if(sceneName == "Quest" || sceneName == "Tutorial")
		{
			if(actionOK){ActionSelect();}
			//iPhone上で複数画面解像度が発生するのでスタート時に再度変更
			if(iniFlag)
			{
				iniFlag = false;
				Initialize();
				actionOK = true;
			}
			AbnormalCheck();
			PlayerSliderPosChange();
			MyEffectCehck();
			ChangeSizeCheck();
		}
		else if(sceneName == "SelectQuest")
		{
			SelectQuestInputCheck();
		}
	}

	//===================================SelectQuest入力========================================

	private void SelectQuestInputCheck()
	{
		// A touch start is recorded only once per touch. playerTouch is set only if the starting
		// point falls inside the inclusive box around the character.
		if(inputController.GetTouchStart() && touchStart == false)//タッチ開始
		{
			touchStart = true;
			startPos = inputController.GetStartScreenPos();
            Garvevik.Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Touch_Position :" + startPos + "   /  Chara : (" + selectQuestCharaPos.x + " , " + selectQuestCharaPos.y + ")");
			if(startPos.x >= selectQuestCharaPos.x - selectQuestCharaArea[0] && startPos.x <= selectQuestCharaPos.x + selectQuestCharaArea[1]
			&& startPos.y >= selectQuestCharaPos.y - selectQuestCharaArea[2] && startPos.y <= selectQuestCharaPos.y + selectQuestCharaArea[3])
			{
				playerTouch = true;
			}
		}
		// On release, a tap that began on the character and never became a swipe plays the next
		// pose. The pose plays only while the screen mask is hidden and Attack is 0, so a pose
		// already playing is not cut off. touchAnime advances only when a pose actually started.
		if(inputController.GetTouchEnd())//タッチ終了
		{
			if(touchStart)
			{
				if(playerTouch && swipeStart == false)
				{
					int attackTmp = -1;
					bool flag = false;
					switch(touchAnime)
					{
					    case 1:
							if(screenMask != null && !screenMask.activeSelf)
							{
								AnimatorSetBool("Win",false);
								attackTmp = animator.GetInteger("Attack");
								if(attackTmp == 0)
								{
									AnimatorSetBool("WinEnd",false);
									AnimatorSetInteger("Attack",1);
									touchAnime++;
								}
							}
						break;
					    case 2:
							if(screenMask != null && !screenMask.activeSelf)
							{
								AnimatorSetBool("Win",false);
								attackTmp = animator.GetInteger("Attack");
								if(attackTmp == 0)
								{
									AnimatorSetBool("WinEnd",false);
									AnimatorSetInteger("Attack",10);
									touchAnime = 1;
								}
							}
						break;
						}
				}
				playerTouch = false;
				touchStart = false;
				swipeStart = false;
			}
		}
		else
		{
			// Dragging rotates the model only if the touch began on the character, no level-up
			// pose is running and the screen mask is hidden.
			if(inputController.GetTouchMove() && playerTouch && skillLvUpFlag == false && !screenMask.activeSelf)//ドラッグ中
			{
				SelectQuestSwipeCheck();
			}
		}

	}

	//===================================スワイプでキャラ回転========================================

	private void SelectQuestSwipeCheck()
	{
        // A swipe starts once the horizontal touch delta exceeds 10 px. From then on, yaw equals
        // the yaw at swipe start minus the pixels dragged since the threshold, one degree per
        // pixel: dragging 90 px to the right turns the model 90° to the left. Resetting startPos
        // at the threshold stops the model from jumping by the first 10 px.
        if (swipeStart == false)
        {
            delta = inputController.GetTouchDelta();
            if (Mathf.Abs(delta[0]) > 10)
            {
                swipeStart = true;
                startPos = inputController.GetNowScreenPos();
                selectQuestCharaRot = transform.eulerAngles;
            }
        }
        else
        {
            swipePos = inputController.GetNowScreenPos();
            swipeDis = swipePos - startPos;

            Vector3 change = selectQuestCharaRot;
            change.y -= swipeDis[0];

            transform.eulerAngles = change;
        }
	}

	//===================================ターン行動開始========================================

	private void ActionSelect()
	{
		// After victory, the win sequence runs once, guarded by winStart, and skills are kept off
		// every frame; only the victory walk is then checked.
		if(winFlag)
		{
            skillFlag = false;

			if(!winStart)
			{
				DeadActionCansel();
				MyEffectFalse();
				winStart = true;
				WinAction();
			}

			if(winMoveFlag){WinMoveActionEndCheck();}
		}
		else
		{
			// Keeps the unit inside the field every frame: x is clamped to [-50, 50] and z is
			// capped at 380.
			Vector3 buffpos = transform.position;
			if(buffpos.x > 50){buffpos.x = 50;}
			if(buffpos.x < -50){buffpos.x = -50;}
			if(buffpos.z > 380){buffpos.z = 380;}
			transform.position = buffpos;

			if(status.died) //死亡時の処理
			{
				// deadFlag ensures DedAction runs only once per death.
				if(!deadFlag)
				{
					deadFlag = true;
					DedAction();
				}
			}
			else
			{
				//=====異常状態(気絶)は何もしない=======//
				bool abCheck = false;
				// Abnormal code 11 (stun) in any slot skips every action below for this frame.
				for(int abi = 0;abi < status.abnormal.Length;abi++)
				{
					if (status.abnormal[abi] == 11){ abCheck = true; }
				}
				if(!abCheck)
				{
					if (skillFlag)
					{
						// A requested skill waits until skillCutInEnd becomes true. It is cleared
						// here, so it must be set again before the next skill.
						if (!skillStart && skillCutInEnd && !status.died)
						{
							skillStart = true;
							skillCutInEnd = false;
							unitController.skillStartEffect.SetActive(false);
							SkillActionSelect();
						}
					}
					else if(attackFlag)
					{
						// Healers search again every frame while attacking; ranged units search
						// their firing line only when they have no target. AttackTargetCheck may
						// then drop a target that has left the box.
						if(status.attackKind == 2){AttackTargetPositionSearch();}
						else if(status.attackKind == 10 || status.attackKind == 11){if(attackTarget == null){AttackTargetLineSearch();}}

						if (AttackTargetCheck())
						{
							AttackActionSelect();
						}
					}
					else if (moveFlag)
					{
						MoveActionEndCheck();
					}else if(place == 100){
						bool targetFlag = false;
						if(touchTarget != null && touchTargetStatus.died == false){targetFlag = true;}
						if(targetFlag)
						{
							if(chaseActionCoroutine == null){ChaseActionCoroutineSelect(touchTarget.transform.position,true);}
						}else{
							touchTarget = null;
							touchTargetStatus = null;
							touchTargetCtr = null;
							attackTarget = null;
							attackTargetCtr = null;
							attackTargetStatus = null;
							place = 101;
						}
					}
					else if(place == 101)
					{
						// Search mode faces +z and widens the side ranges from 10 to 20 while no
						// target is held. Once a target is found, or searching is turned off, the
						// sides go back to their defaults.
						if(attackTarget == null && attackSearch == true)
						{
							ChangeRotation(new Vector3(0,0,1));
							searchRange[0] = 20f;
							searchRange[1] = 20f;
							AttackSearchPosCheck();
							if(status.attackKind == 1 || status.attackKind == 3){AttackTargetPositionSearch();}
							else if(status.attackKind == 2)
							{
								AttackTargetPositionSearch();
								if(attackTarget == null)
								{
									// A healer that finds no enemy switches to heal pattern 2 and
									// starts its heal wait with ActWait2.
									status.attackPattern = 2;
									AttackOn(status.attackPattern,status.ActWait2);
								}
							}
							else if(status.attackKind == 10 || status.attackKind == 11)
							{
								AttackTargetLineSearch();
							}
						}else{
							searchRange[0] = searchRangeOrigin[0];
							searchRange[1] = searchRangeOrigin[1];
						}
					}
					else if(place < 100 && attackTarget == null && attackSearch == true)
					{
						if(status.attackKind == 1 || status.attackKind == 3){AttackTargetPositionSearch();}
						else if(status.attackKind == 2)
						{
							AttackTargetPositionSearch();
							if(attackTarget == null)
							{
								status.attackPattern = 2;
								AttackOn(status.attackPattern,status.ActWait2);
							}
						}
						else if(status.attackKind == 10 || status.attackKind == 11)
						{
							AttackTargetLineSearch();
						}						
					}
				}
			}
		}
	}

	//======================================Action:Move=====================================================(共通)

	public void MoveAction(Vector3 goal_pos)
	{
		// Movement cancels any attack or skill in progress, lets the rigidbody slide freely (no
		// drag, only y and rotation frozen) and shrinks away the repel body before setting the new
		// velocity.
		if(!status.died)
		{
			attackFlag = false;
			AnimatorSetInteger("Attack",0);
			motionEnd = true;
			skillFlag = false;
			skillStart = false;

			RigidPosRotFix(0);
			GetComponent<Rigidbody>().drag = 0;
			repelBodyExpandCoroutineSelect(false);

			repelBody.SetActive(false);
			// In free or chase mode, a live touched target overrides the given goal, so the unit
			// walks toward the enemy instead.
			if(place >= 100)/*ランダム近距離移動*/
			{
				if(touchTarget != null)
				{
					toPos = touchTarget.transform.position;
					toPos.y = iniPos.y;
				}else{
					toPos.x = goal_pos.x;
					toPos.y = iniPos.y;
					toPos.z = goal_pos.z;
				}
			}
			else/*通常移動*/
			{
				toPos.x = goal_pos.x;
				toPos.y = iniPos.y;
				toPos.z = goal_pos.z;
			}

			// Velocity is the flat direction to the goal times a speed corrected by
			// RotationToSpeed, so moving in depth looks as fast on screen as moving sideways.
			goalDis = Vector3.Distance(toPos, transform.position);
			moveVelocity = (toPos - transform.position).normalized;
			moveVelocity.y = 0;
			ChangeRotation(moveVelocity);
            if (status.unitID == 9) { Garvevik.Debug.Log("******************************************************** Move_Start_distance:" + goalDis); }
            // A long move drops the pending attack wait. AttackTargetPositionSearch then starts a
            // fresh status.Delay wait at the next lock-on, because it only does so when no wait
            // coroutine exists.
            if (goalDis > moveDisThre) { AttackWaitOffCoroutineSelect(false, 0f); }
			Vector3 moveRot = transform.eulerAngles;
			float speed = RotationToSpeed(status.Speed,moveRot.y);
            GetComponent<Rigidbody>().velocity = moveVelocity * speed;
			AnimatorSetInteger("Move",1);
			moveFlag = true;
			// A scheduled return to the slot is cancelled, because this move replaces it.
			if(returnActionCoroutine != null){StopCoroutine(returnActionCoroutine);}
		}
	}

	//======================================Action:MoveEndCheck=====================================================(共通)

	public void MoveActionEndCheck()/*毎フレームチェック*/
	{
		// Called every frame while moveFlag is set. It re-aims at a chased target, keeps the
		// search point ahead of the unit and searches for enemies; a found enemy stops the move
		// inside AttackTargetPositionSearch, so the arrival check runs only when nothing was
		// found.
		float checkDis;
		float plusRange = 2f;//重なり回避用範囲調整
		bool moveStop = false;
		bool goalHitFlag = false;
		if(unitController.skillRangeShow){unitController.ShowSkillRange(false);}
		if(place >= 100)/*ランダム近距離移動*/
		{
			if(touchTarget != null)
			{
				toPos = touchTarget.transform.position;
				toPos.y = iniPos.y;
				goalDis = Vector3.Distance(toPos, transform.position);
				moveVelocity = (toPos - transform.position).normalized;
				moveVelocity.y = 0;
				ChangeRotation(moveVelocity);
				Vector3 moveRot = transform.eulerAngles;
				float speed = RotationToSpeed(status.Speed,moveRot.y);
				GetComponent<Rigidbody>().velocity = moveVelocity * speed;
			}
		}
		AttackSearchPosCheck();
		AttackTargetPositionSearch();
		if(attackTarget == null)
		{
			// Arrival happens within 2 units, or as soon as the distance grows. With goalDis 30, a
			// frame at 28 lowers goalDis to 28, and a following frame at 29 counts as arrival.
			checkDis = Vector3.Distance(toPos, transform.position);
			if(checkDis < plusRange)
			{
				goalHitFlag = true;
			}else if(checkDis <= goalDis){
				goalDis = checkDis;
			}else{
				goalHitFlag = true;
			}

			Vector3 checkPos = transform.position;
			if(goalHitFlag)
			{
				MoveActionStop();
				// The unit is snapped onto the goal's x and z, because velocity steps rarely land
				// on it exactly.
				Vector3 adjustPos = transform.position;
				adjustPos.x = toPos.x;
				adjustPos.z = toPos.z;
				transform.position = adjustPos;
				ChangeRotation(new Vector3(0,0,1));
				AttackSearchPosCheck();
				// In free mode, the unit is shifted off any ally already standing there: a check
				// result of 1 moves it -x, 2 moves it +z and 3 does both, by overLapThre. The unit
				// is then braced with frozen z, drag 100 and a growing repel body.
				if(place >= 100)//重なり対策
				{
					DecideNowLine();
					int playerExistCoodsCheck = unitController.PlayerExistCoordsCheck(transform.position,playerNumber);
					Vector3 playerPos = transform.position;
					if(playerExistCoodsCheck == 3)
					{
						playerPos.x -= unitController.overLapThre;
						playerPos.z += unitController.overLapThre;
					}
					else if(playerExistCoodsCheck == 1)
					{
						playerPos.x -= unitController.overLapThre;
					}
					else if(playerExistCoodsCheck == 2)
					{
						playerPos.z += unitController.overLapThre;
					}
					transform.position = playerPos;
					RigidPosRotFix(2);
					GetComponent<Rigidbody>().drag = 100;
					repelBody.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
					repelBody.SetActive(true);
					repelBodyExpandCoroutineSelect(true);
				}
				// Arrival clears returnFlag and allows enemy searching again.
				returnFlag = false;
				attackSearch = true;
			}
		}
	}

	//======================================Action:MoveEndStop=====================================================(共通)

	public void MoveActionStop()
	{
		// Stopping also cancels a pending chase and nulls its handle, which is what allows
		// ActionSelect to schedule the next chase.
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		AnimatorSetInteger("Move",0);
		ChaseActionCoroutineSelect(transform.position,false);
		moveFlag = false;
	}

    //======================================Action:ReturnActionCheck=====================================================(共通_行動遅延)

    private void ReturnActionCheck()/*毎フレームチェック*/
    {
        // Same rule as the chase branch of ActionSelect, except that losing the target schedules a
        // timed return to the slot instead of only switching to search.
        bool targetFlag = false;
        if (touchTarget != null && touchTargetStatus.died == false) { targetFlag = true; }
        if (targetFlag)
        {
            if (chaseActionCoroutine == null) { ChaseActionCoroutineSelect(touchTarget.transform.position, true); }
        }
        else
        {
            touchTarget = null;
            touchTargetStatus = null;
            touchTargetCtr = null;
            place = 101;
            ReturnActionCoroutineSelect(true);
        }
    }

    //========================================Action:ReturnActionCoroutine=====================================================(共通_行動遅延_起動)

    void ReturnActionCoroutineSelect(bool start)
    {
        // Only one return is pending at a time; restarting replaces the old timer instead of
        // stacking a second return.
        if(start)
        {
            if(returnActionCoroutine != null){StopCoroutine(returnActionCoroutine);}
            returnActionCoroutine = ReturnAction(returnActionDelay);
            StartCoroutine(returnActionCoroutine);
        }
        else
        {
            if(returnActionCoroutine != null){StopCoroutine(returnActionCoroutine);}
            returnActionCoroutine = null;
        }
    }

    //==============================================Action:ReturnAction======================================================(共通_行動遅延)

    IEnumerator ReturnAction(float delay)
    {
        // After the delay, the delay is reset to its default. A stunned unit does not return; it
        // stays free (place 100), and the handle is cleared.
        yield return new WaitForSeconds(delay);	//n秒間待つ
		returnActionDelay = returnActionDelayOrigin;
        bool ab_check = false;
        for (int ab = 0; ab < status.abnormal.Length; ab++)
        {
            //=====異常状態(気絶)は守りに帰れない=======//
            if (status.abnormal[ab] == 11) { ab_check = true; }
        }

        if (!ab_check)
        {
            unitController.ReturnMyPosition(playerNumber);
        } else
        {
            //=====気絶の場合は守りに帰らない=======//
            place = 100;
            ReturnActionCoroutineSelect(false);
        }
    }

    //===============================================Action:ChaseActionCoroutine(共通_追跡起動)=========================================================

    void ChaseActionCoroutineSelect(Vector3 pos,bool start)
    {
        // Only one chase is pending at a time. The handle is not cleared when the chase fires, so
        // ActionSelect schedules no further chase until MoveActionStop clears it.
        if(start)
        {
            if(chaseActionCoroutine != null){StopCoroutine(chaseActionCoroutine);}
            chaseActionCoroutine = ChaseAction(pos,chaseActionDelay);
            StartCoroutine(chaseActionCoroutine);
        }
        else
        {
            if(chaseActionCoroutine != null){StopCoroutine(chaseActionCoroutine);}
            chaseActionCoroutine = null;
        }
    }


	//======================================Action:ChaseAction======================================================(共通_追跡)

	IEnumerator ChaseAction(Vector3 pos,float delay)
	{
		// The live position of the target is read after the delay, so the move aims at where the
		// enemy is now, and a target cleared meanwhile causes no move.
		yield return new WaitForSeconds(delay);	//n秒間待つ
		if(touchTarget != null){MoveAction(touchTarget.transform.position);}
	}

	//======================================Action:AttackActionSelect=====================================================(共通)

	private void AttackActionSelect()
	{
        // Melee and kind-3 units: a dead target ends the attack. A new swing needs both the wait
        // to have elapsed and the previous motion to have finished; motionEnd stays false until
        // AttackMotionEnd. If Attack is still 1 after the wait has ended, the attack is dropped.
        if (status.attackKind == 1 || status.attackKind == 3){
            if (attackTargetStatus.died)
            {
                AttackOff();
            }else{
                if (!attackWait && motionEnd)
                {
                    motionEnd = false;
                    attackWait = true;
                    AttackWaitOffCoroutineSelect(true, status.ActWait);
                    AnimatorSetInteger("Attack", 1);
                }else if(animator.GetInteger("Attack") == 1 && !attackWait){attackFlag = false;}
            }
        }
        else if(status.attackKind == 2)
        {
            if(status.attackPattern == 1)
            {
                if (attackTargetStatus.died)
                {
                    AttackOff();
                }else{
                    if (!attackWait && motionEnd)
                    {
                        motionEnd = false;
                        attackWait = true;
                        AttackWaitOffCoroutineSelect(true, status.ActWait);
                        AnimatorSetInteger("Attack", 1);
                    }else if(animator.GetInteger("Attack") == 1 && !attackWait){attackFlag = false;}
                }
            }else if (status.attackPattern == 2)
            {
                // A heal is cast only when HealTargetPositionSearch finds wounded allies; that
                // search also sets their healFlag, which HealMotionStart consumes.
                if (!attackWait && motionEnd && HealTargetPositionSearch())
                {
                    motionEnd = false;
                    attackWait = true;
					AttackWaitOffCoroutineSelect(true, status.ActWait2);
                    AnimatorSetInteger("Attack", 2);
                }
            }
        }
        else if (status.attackKind == 10 || status.attackKind == 11)
        {
            // Ranged units: the first block handles a held target. The second fires straight ahead
            // when there is no target, except in free mode. After the first block fires,
            // attackWait is true, so the second block cannot fire a second shot in the same frame.
            if (attackTarget != null){
                if (attackTargetStatus.died)
                {
                    AttackOff();
                }else{
                    if (!attackWait && motionEnd)
                    {
                        motionEnd = false;
                        attackWait = true;
                        AttackWaitOffCoroutineSelect(true, status.ActWait);
                        AnimatorSetInteger("Attack", 1);
                    }else if(animator.GetInteger("Attack") == 1 && !attackWait){attackFlag = false;}
                }
            }
            if(attackTarget == null && place == 100)
            {
                //==諦めた時等//
            }else{
                if (!attackWait && motionEnd)
                {
                    motionEnd = false;
                    attackWait = true;
                    AttackWaitOffCoroutineSelect(true, status.ActWait);
                    AnimatorSetInteger("Attack", 1);
                }else if(animator.GetInteger("Attack") == 1 && !attackWait){attackFlag = false;}
           }
        }
	}

	//===============================================Action:AttackMotion(共通_攻撃モーション)=========================================================

	public void AttackMotionStart()
	{
		// Applies the effect of one attack and is a no-op in SelectQuest. giveAbnormalFlag is
		// reset so that it reports only this hit.
		if(sceneName != "SelectQuest")
		{	
			giveAbnormalFlag = 0;
		    if (attackFlag)
		    {
		        if (status.attackKind == 1 || status.attackKind == 2 || status.attackKind == 3)
		        {
		            // Melee hit: SP is gained, the concentration buff may poison the target, and
		            // damage is applied through the target's DamageCal. A hit effect is spawned at
		            // the target's x, y 50 and z -120, tilted -70° on x.
		            if (attackTarget != null && !status.died)
		            {
						changeSP(addSPKind[0]);
						AbnormalGive();
		            	attackTargetCtr.DamageCal(gameObject, status);
		            	Vector3 effectSetPos = attackTarget.transform.position;
		                effectSetPos.y = 50;
		                effectSetPos.z -= 120;
						GameObject hitEffect;
						if(giveAbnormalFlag == 1){
							hitEffect = commonController.effectController.CommonEffectPlay("HitEffect", effectSetPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
						}else{
							hitEffect = commonController.effectController.CommonEffectPlay("HitEffect", effectSetPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
						}

						//==========ヒットエフェクト用回転===========//
						Vector3 angleTmp = new Vector3(-70.0f,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
						hitEffect.transform.eulerAngles = angleTmp; //角度変更
		            }
		        }
				else if(status.attackKind == 10)
		        {
		        	// Kind 10 fires a bullet 5 units up. Its trigger gets the owner, status, kind
		        	// and SP reward so the hit can be credited back. Speed is 200 toward the
		        	// target, or along +z without one.
		        	commonController.soundEffectController.CurrentSePlay("se_shoot2");
		        	Vector3 shootEffectSetPos = transform.position;
		        	shootEffectSetPos.y += 5;
		            GameObject arouObj = commonController.effectController.CommonEffectPlay("Gun1", shootEffectSetPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
		            UnitAtkTrigger arouObjTrigger = arouObj.transform.GetComponent<UnitAtkTrigger>();
		            arouObjTrigger.addSP = addSPKind[1];
		            arouObjTrigger.useObject = gameObject;
		            arouObjTrigger.useStatus = status;
		            arouObjTrigger.attackKind = status.attackKind;
		            if(attackTarget == null)
		            {
		            	arouObj.GetComponent<Rigidbody>().velocity = (new Vector3(0,0,1)).normalized * 200;
		            	Vector3 angleTmp = new Vector3(0,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
						arouObj.transform.eulerAngles = angleTmp; //角度変更
		            }else{
		            	Vector3 heading = (attackTarget.transform.position - transform.position).normalized;
			            arouObj.GetComponent<Rigidbody>().velocity = heading * 200;  // force is a Vector3

						//==========ヒットエフェクト用回転===========//
						Vector3 buffvec3= attackTarget.transform.position - transform.position;
						buffvec3.z /= 1/Mathf.Sin(cameraRot.x*Mathf.PI/180);
						buffvec3 = buffvec3.normalized;
						Quaternion rot = Quaternion.LookRotation(buffvec3);
						Vector3 angleTmp = rot.eulerAngles;
						angleTmp.z = -angleTmp.y;
						angleTmp.x = 0;
						angleTmp.y = 0;
		            	arouObj.transform.eulerAngles = angleTmp; //角度変更
		            }
		        }
				else if(status.attackKind == 11)
		        {
		        	commonController.soundEffectController.CurrentSePlay("se_shoot1");
		            GameObject arouObj = commonController.effectController.CommonEffectPlay("Magic1", transform.position, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
		            UnitAtkTrigger arouObjTrigger = arouObj.transform.GetComponent<UnitAtkTrigger>();
		            arouObjTrigger.addSP = addSPKind[1];
		            arouObjTrigger.useObject = gameObject;
		            arouObjTrigger.useStatus = status;
		            arouObjTrigger.attackKind = status.attackKind;
		            if(attackTarget == null)
		            {
		            	// Kind 11 fires a magic shot at 150 from the unit's own position. With no
		            	// target it flies along +z and keeps the spawned rotation.
		            	arouObj.GetComponent<Rigidbody>().velocity = (new Vector3(0,0,1)).normalized * 150;
		            }else{
		            	Vector3 heading = (attackTarget.transform.position - transform.position).normalized;
			            arouObj.GetComponent<Rigidbody>().velocity = heading * 150;

						//==========ヒットエフェクト用回転===========//
						Vector3 buffvec3= attackTarget.transform.position - transform.position;
						buffvec3.z /= 1/Mathf.Sin(cameraRot.x*Mathf.PI/180);
						buffvec3 = buffvec3.normalized;
						Quaternion rot = Quaternion.LookRotation(buffvec3);
						Vector3 angleTmp = rot.eulerAngles;
						angleTmp.z = -angleTmp.y;
						angleTmp.x = 0;
						angleTmp.y = 0;
		            	arouObj.transform.eulerAngles = angleTmp; //角度変更
		            }
		        }
		    }
		}
	}

	public void AttackMotionEnd()
	{
		// During a skill, Attack is left alone so the skill motion (Attack 10) is not reset.
		motionEnd = true;
		if(!skillFlag){AnimatorSetInteger("Attack",0);}
	}

	//===============================================Action:AttackWaitOffCoroutine(共通_攻撃待機時間)=========================================================

    void AttackWaitOffCoroutineSelect(bool start,float delay)
    {
        // The pending wait is always replaced, never stacked; with start false the handle is
        // nulled, which AttackTargetPositionSearch and AttackTargetLineSearch read as "no wait
        // pending".
        if(start)
        {
            if(attackWaitOffCoroutine != null){StopCoroutine(attackWaitOffCoroutine);}
            attackWaitOffCoroutine = AttackWaitOff(delay);
            StartCoroutine(attackWaitOffCoroutine);
        }
        else
        {
            if(attackWaitOffCoroutine != null){StopCoroutine(attackWaitOffCoroutine);}
            attackWaitOffCoroutine = null;
        }
    }

	IEnumerator AttackWaitOff(float atk_delay)
	{
        // attackWait is cleared only when the delay has fully elapsed; stopping the coroutine
        // earlier leaves attackWait as it was.
        yield return new WaitForSeconds(atk_delay);
        attackWait = false;
	}

	/// <summary>
	/// Arms an attack cycle: attackWait is true and motionEnd is true, so the first action comes as
	/// soon as the delay ends.
	/// </summary>
	public void AttackOn(int pattern,float delay)
	{
		status.attackPattern = pattern;
		attackFlag = true;
		attackWait = true;
		motionEnd = true;
		AttackWaitOffCoroutineSelect(true,delay);
	}

	/// <summary>
	/// All four search ranges are restored because a damage search may have stretched [2] and [3].
	/// </summary>
	public void AttackOff()
	{
		attackTarget = null;
		attackFlag = false;
		attackWait = false;
		motionEnd = true;
        searchRange[0] = searchRangeOrigin[0];
        searchRange[1] = searchRangeOrigin[1];
        searchRange[2] = searchRangeOrigin[2];
        searchRange[3] = searchRangeOrigin[3];
		AttackWaitOffCoroutineSelect(false,0f);
	}

	//===============================================Action:AttackSearchPosCheck(共通_探索基準位置)=========================================================

	private void AttackSearchPosCheck()
    {
        // Places the search point ahead of the unit along its yaw: a 0.1-long direction times
        // RotationToSpeed(200, yaw), with x clamped to ±10. At 30° camera pitch, yaw 0 gives +40
        // in z; yaw 90 gives +20 in x, clamped to 10.
        Vector3 rotaAuler = transform.rotation.eulerAngles;
        Vector3 rotaAulerVec = RotationToVelocity(rotaAuler.y);
        Vector3 addSpeed = Vector3.zero;
        float basicSpeed = RotationToSpeed(searchCenter,rotaAuler.y);
        addSpeed = rotaAulerVec * basicSpeed;
		searchPos = transform.position;
		if(addSpeed.x > 10){addSpeed.x = 10;}
		else if(addSpeed.x < -10){addSpeed.x = -10;}
		searchPos.x += addSpeed.x;
		searchPos.z += addSpeed.z;

		//探索基準位置確認用オブジェクト//
		GameObject searchTest = GameObject.Find("RangeTest");
		if(searchTest != null && status.unitID == 5)
		{
			Vector3 tmp = searchPos;
			tmp.y = 5;
			searchTest.transform.position = tmp;
		}
	}

	//===============================================Action:AttackTargetPositionSearch(共通_探索)=========================================================

	private void AttackTargetPositionSearch()
	{
        // A held target is kept without a new search only while it is behind the unit in z; when
        // it is level with or ahead of the unit, the search runs again and may replace it.
        bool attackTargetSearchCheck = false;
		if (attackTarget == null)
		{
			attackTargetSearchCheck = true;
		}
		else
		{
			if (transform.position.z <= attackTarget.transform.position.z)
			{
				attackTargetSearchCheck = true;
			}
		}

		if(attackTargetSearchCheck)
		{
			// After being hit, the forward and back ranges are stretched to the z distance to the
			// attacker when that exceeds the default 25; an attacker 60 units away gives ranges of
			// 60. The request is consumed here.
			if(damageSearch)
			{
				Garvevik.Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Damage_Search!!!!!!   /   attackRoot :" + attackRoot);
				float diffZ = Mathf.Abs(searchPos.z - attackRoot.transform.position.z);
				if(diffZ > searchRangeOrigin[2])
				{
					searchRange[2] = Mathf.Abs(searchPos.z - attackRoot.transform.position.z);
					searchRange[3] = Mathf.Abs(searchPos.z - attackRoot.transform.position.z);
				}
				damageSearch = false;
			}
			attackTarget = unitController.EnemyExistPositionCheck(searchPos,searchRange);
			if(status.unitID == 5 && attackTarget!= null)
			{
				Garvevik.Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Search_pos :" + searchPos + "   /   Range :" + searchRange[0] + " , " + searchRange[1] + " , " + searchRange[2] + " , " + searchRange[3] + " ,   /  attack_Target :" + attackTarget);
			}
		}
		
		// Lock-on: the unit stops, turns to the target, steps off overlapping allies, braces with
		// frozen z, drag 100 and the repel body, and sets attackFlag. The lock-on also refreshes
		// the unit's current line.
		if (attackTarget != null) //発見した
		{
			DecideNowLine();
            status.attackPattern = 1;
			attackTargetCtr = attackTarget.transform.GetComponent<EnemyController>();
			attackTargetStatus = attackTarget.transform.GetComponent<CharacterStatus>();
			if(!attackTargetStatus.died)/*ターゲットが生存している場合*/
			{
				MoveActionStop();
				Vector3 targetVec = (attackTarget.transform.position - transform.position).normalized;
				targetVec.y = 0;
				ChangeRotation(targetVec);
				int playerExistCoodsCheck = unitController.PlayerExistCoordsCheck(transform.position,playerNumber);
				Vector3 playerPos = transform.position;
				if(playerExistCoodsCheck == 3)
				{
					playerPos.x -= unitController.overLapThre;
					playerPos.z += unitController.overLapThre;
				}
				else if(playerExistCoodsCheck == 1)
				{
					playerPos.x -= unitController.overLapThre;
				}
				else if(playerExistCoodsCheck == 2)
				{
					playerPos.z += unitController.overLapThre;
				}
				transform.position = playerPos;
				RigidPosRotFix(2);
				GetComponent<Rigidbody>().drag = 100;
				repelBody.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
				repelBody.SetActive(true);
				repelBodyExpandCoroutineSelect(true);
				attackFlag = true;
				// The first-attack delay starts only if no wait is pending, so calling this every
				// frame does not keep pushing the first swing back.
				if(attackWaitOffCoroutine == null)
				{			
					attackWait = true;
					motionEnd = true;
					AttackWaitOffCoroutineSelect(true,status.Delay);
				}
			}
		}
        else
        {
			// No target: the controller and status references are dropped to match the null
			// attackTarget.
			attackTargetCtr = null;
			attackTargetStatus = null;
        }
	}

		//===============================================Action:AttackLineSearchCheck(単体遠距離_射線探索)=========================================================

	private void AttackTargetLineSearch()
	{
		// Ranged units change attack state only while standing still. A clear line stops the
		// attack and releases the brace; a line with an enemy braces the unit and starts the
		// attack with the status.Delay wait.
		bool hitFlag = unitController.EnemyExistLineCheck(gameObject,status);
		if(!moveFlag)
		{
			if(attackFlag)
			{
				if(!hitFlag)
				{
					//対象がいないので遠距離単体攻撃キャンセル
                    RigidPosRotFix(0);
                    GetComponent<Rigidbody>().drag = 0;
					repelBodyExpandCoroutineSelect(false);
                    repelBody.SetActive(false);

                    attackFlag = false;
		            attackWait = false;
		            AttackWaitOffCoroutineSelect(false,0f);
				}
			}else{
				if(hitFlag)
				{
					RigidPosRotFix(2);
					GetComponent<Rigidbody>().drag = 100;
					repelBody.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
					repelBody.SetActive(true);
					repelBodyExpandCoroutineSelect(true);

					status.attackPattern = 1;
					//対象がいるので遠距離単体攻撃開始
					attackFlag = true;
					if(attackWaitOffCoroutine == null)
					{			
						attackWait = true;
						motionEnd = true;
						AttackWaitOffCoroutineSelect(true,status.Delay);
					}
				}
			}
		}
	}

	//===============================================Action:AttackTargetDamageSearch(共通_被弾探索)=========================================================

    private void AttackTargetDamageSearch()
    {
        // A unit that was hit while idle turns toward the attacker, stops and searches with the z
        // range stretched to the attacker's distance.
        Vector3 buffrot = transform.rotation.eulerAngles;
        Vector3 targetVec = (attackRoot.transform.position - transform.position).normalized;
        targetVec.y = 0;
        ChangeRotation(targetVec);
        moveVelocity = new Vector3 (0f, 0f, 0f).normalized;
        GetComponent<Rigidbody>().velocity = moveVelocity;
        damageSearch = true;
        AttackSearchPosCheck();
        AttackTargetPositionSearch();
    }

	//========================================Action:AttackTargetCheck=====================================================(共通)

	private bool AttackTargetCheck()/*毎フレームチェック*/
	{
		// Confirms every frame that the target is still inside the search box, widened on each
		// side by the target's size: size[1] on the -x side, size[0] on +x, size[3] on +z and
		// size[2] on -z. A failed check drops the target and attackFlag.
		bool checkFlag = false;
        bool flag = true;
		float diffZ = 0f;
		if(attackTarget != null)
		{
			// A target behind the unit gets 30 more units of backward reach. With searchPos.z 100,
			// a range of 25 and size 5, the back limit drops from 70 to 40.
			if(transform.position.z > attackTarget.transform.position.z){ diffZ = 30f; }
		}
        // Healing, and ranged units without a target, always pass, because they do not depend on a
        // held enemy.
        if (status.attackKind == 2 && status.attackPattern == 2)
        {
            checkFlag = true;
            flag = false;
        }

        if (status.attackKind == 10|| status.attackKind == 11)
        {
        	if(attackTarget == null)
        	{
	            checkFlag = true;
	            flag = false;
        	}
        }

        if (flag && attackTarget != null)
        {
            if (attackTarget.transform.position.x >= searchPos.x - (searchRange[0] + attackTargetStatus.size[1]))
            {
                if (attackTarget.transform.position.x <= searchPos.x + (searchRange[1] + attackTargetStatus.size[0]))
                {
                		if (attackTarget.transform.position.z <= searchPos.z + (searchRange[2] + attackTargetStatus.size[3]))
                		{
                			if (attackTarget.transform.position.z >= searchPos.z - (searchRange[3] + diffZ + attackTargetStatus.size[2]))
                			{
		                       checkFlag = true;
		                    }
		                }
	                }
            }
        }
		if(!checkFlag)
		{
			attackFlag = false;
			attackTarget = null;
		}
		return checkFlag;
	}

	//===============================================Action:HealMotion(回復モーション)=========================================================

	void HealMotionStart()
	{
		// Heals each ally whose healFlag was set by HealTargetPositionSearch by the caster's
		// Power, then clears that flag. The heal effect is attached to the first free effect slot
		// on that ally, with offset (0, 40, -125). The local healFlag hides the field of the same
		// name and only records whether anyone was healed, which decides the SP gain.
		GameObject healEffect;
		Vector3 healEffectPos = new Vector3(0,0,0);
		bool healFlag = false;
		commonController.soundEffectController.CurrentSePlay("se_heal1");
		for(int i = 0;i < unitController.unitMaxNum;i++)
		{
			if(unitController.playerController[i].healFlag)
			{
				healFlag = true;
				unitController.playerController[i].HealCal(status.Power);
				unitController.playerController[i].healFlag = false;
				healEffectPos = unitController.player[i].transform.position;
				healEffectPos.y += 40;
				healEffectPos.z -= 125;
				healEffect = commonController.effectController.CommonEffectPlay("Heal1", healEffectPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				//==回復エフェクトを追従させる用のオブジェクト====//
				bool first = true;
				// first is cleared only when a free slot is found, so the effect goes into the
				// lowest free slot, or nowhere if all ten are busy.
				for(int acnt = 0;acnt < unitController.playerController[i].myEffect.Length;acnt++)
				{
					if(first)
					{
						if(unitController.playerController[i].myEffect[acnt] == null || unitController.playerController[i].myEffect[acnt].activeSelf == false)
						{
							first = false;
							unitController.playerController[i].myEffect[acnt] = healEffect;
							unitController.playerController[i].myEffectOffset[acnt,0] = 0;
							unitController.playerController[i].myEffectOffset[acnt,1] = 40;
							unitController.playerController[i].myEffectOffset[acnt,2] = -125;
						}
					}
				}
			}
		}
		if(healFlag){changeSP(addSPKind[2]);}
	}

	void HealMotionEnd()
	{
		motionEnd = true;
		AnimatorSetInteger("Attack",0);
	}

	/// <summary>
	/// Flags every living ally that is inside the heal box and below MaxHP, and returns whether at
	/// least one was flagged.
	/// </summary>
	private bool HealTargetPositionSearch()/*味方が存在するかの確認*/
	{
		bool healFlag = false;
		for (int i = 0; i < unitController.unitMaxNum; i++)
		{
			if (unitController.player[i].transform.position.x > transform.position.x - healRange[0])
			{
				if (unitController.player[i].transform.position.x < transform.position.x + healRange[1])
				{
					if (unitController.player[i].transform.position.z < transform.position.z + healRange[2])
					{
						if (unitController.player[i].transform.position.z > transform.position.z - healRange[3])
						{
							if(!unitController.playerStatus[i].died)
							{
								if(unitController.playerStatus[i].HP < unitController.playerStatus[i].MaxHP)
								{
									unitController.playerController[i].healFlag = true;
									healFlag = true;
								}
		                    }
						}
					}
				}
			}
		}
		return healFlag;
	}

	//===============================================Action:GuardMotion(防御モーション)=========================================================

	void GuardMotionStart()
	{
	}
	
	void GuardMotionEnd()
	{
		// Only the guard pose (Attack 3) is reset; any other motion that started meanwhile is
		// kept.
		int attackTmp = animator.GetInteger("Attack");
		if(attackTmp == 3)
		{
			AnimatorSetInteger("Attack",0);
		}
	}

	//===============================================Action:SkillAction(スキル発動待機)=========================================================

	public bool SkillActionReceive(int sn)
	{
		// A skill needs full SP, a living unit, no victory and no all-kill state, and it is
		// refused while stunned. An attack in progress is cut off so the skill can start at once.
		// A searching unit becomes free, and its pending return is cancelled.
		if(status.SP == status.MaxSP && !status.died && !unitController.winStart && !unitController.allKillFlag)
		{
			//=====気絶の場合はスキル発動できない=======//
			bool stunCheck = false;
			for(int ab = 0;ab < status.abnormal.Length;ab++)
			{
				if (status.abnormal[ab] == 11){ stunCheck = true; }
			}
			if(!stunCheck)
			{
				skillFlag = true;
				if (attackFlag)//攻撃モーションをキャンセルして強引に発動
				{
					AnimatorSetInteger("Attack",0);
					motionEnd = false;
					AttackWaitOffCoroutineSelect(false,0f);
				}
				if (place == 101)//探し中なら
				{
					place = 100;
					ReturnActionCoroutineSelect(false);
				}
			}else{
				skillFlag = false;
			}
		}else{skillFlag = false;}

		// Staging: enemies, HP bars, the selector and other players are paused, and the unit is
		// lifted to y 70 and moved back 159 in z. SkillActionSelect reverses this with y 12 and z
		// + 159.
		if (skillFlag)
		{
			//======キャラが奥に呼び出されるラインを上げる========//
			if(unitController.skillStartMask != null){unitController.skillStartMask.SetActive(true);}
			MoveActionStop();
			unitController.AllEnemyAction(false);
			unitController.AllUnitHPShow(false);
			unitController.selecter.SetActive(false);
			unitController.AllPlayerActionOK(false);
			skillOriginPos = transform.position;
			Vector3 pos = transform.position;
			pos.y = 70;
			pos.z -= 159;
			transform.position = pos;

			if(touchTarget == null){ChangeRotation(new Vector3(0,0,1));}
			skillOriginAngles = transform.eulerAngles;
			Vector3 effectSetPos = transform.position;
			effectSetPos.y -= 20;
			effectSetPos.z += 39;
			unitController.skillStartEffect.transform.position = effectSetPos;
			unitController.skillStartEffect.SetActive(true);
			unitController.skillStartParticle.Play();
			unitController.skillStart = true;

			status.skillDoing = true;
			// Units 1 to 10 play the charge motion (Attack 9), and some skills also show the
			// weapon effect; other units only have the start particle stopped after 0.75 s.
			if(status.unitID == 1 || status.unitID == 2 || status.unitID == 3 || status.unitID == 4 || status.unitID == 5 || status.unitID == 6 || status.unitID == 7 || status.unitID == 8 || status.unitID == 9 || status.unitID == 10)
            {
				AnimatorSetInteger("Attack",9);
				if(status.skillID == 1 || status.skillID == 2 || status.skillID == 3 || status.skillID == 5 || status.skillID == 6 || status.skillID == 8)
				{
					if(Weapon_eff != null){Weapon_eff.SetActive (true);}
				}
			}
			else
			{
				Invoke("InvokeMotionEnd", 0.75f);
			}
		}
		Garvevik.Debug.Log("<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< SkillFlag:" + skillFlag);
		return skillFlag;
	}

	void InvokeMotionStart()
	{
	}

	void InvokeMotionEnd()
	{
		unitController.skillStartParticle.Stop();
	}

	//===============================================Action:SkillActionStart(スキル発動)=========================================================

	void SkillActionSelect()
	{
		// Ends the staging and starts the skill, unless victory, all-kill or death happened during
		// the cut-in. A moving unit that was headed to a slot is stopped and made free, and its
		// slot is kept in placePre.
		if(!unitController.winStart && !unitController.allKillFlag && !status.died)
		{
			unitController.AllEnemyAction(true);
			unitController.AllUnitHPShow(true);
			unitController.selecter.SetActive(true);
			unitController.AllPlayerActionOK(true);
			if(touchTarget == null){ChangeRotation(new Vector3(0,0,1));}
			if(moveFlag)
			{
				MoveActionStop();
				if(place < 100)
				{
					placePre = place;
					place = 100;
				}
			}

			if(unitController.skillStartMask != null){unitController.skillStartMask.SetActive(false);}

			// This undoes the lift and the z offset from SkillActionReceive, then resets the scale
			// to 1.
			Vector3 pos = transform.position;
			pos.y = 12;
			pos.z += 159;
			transform.position = pos;

			ChangeSize(1);

			unitController.skillStart = false;
			// Spends a full gauge (subSP equals MaxSP) and starts the skill motion, which
			// AnimatorSetInteger then protects while skillFlag is set.
			changeSP(-subSP);
		    unitController.ShowSkillRange(false);
		    AnimatorSetInteger("Attack",10);
        }
        else {skillFlag = false;}
	}

	/// <summary>
	/// Applies the skill once per cast, guarded by skillMotion. It is blocked in SelectQuest, after
	/// victory or all-kill, and on death.
	/// </summary>
	void SkillMotionStart()
	{
		GameObject skillEff;
		UnitSkillController skillEffectContoroller;
		ParticleSystem skillEffectParticle;
		string skill = "Skill" + status.skillID.ToString();
		if(status.died){AnimatorSetInteger("Attack",0);}

		//SelectQuestでは発動しない
        if (sceneName != "SelectQuest" && !skillMotion && !unitController.allKillFlag && !unitController.winStart && !status.died)
        {
			// Skill abilities are fetched lazily when they are negative, using the skill's id and
			// level, and then kept on the status.
			skillMotion = true;
			//スキル固有数値の取得
 			if (status.skillAbility_1 < 0) {status.skillAbility_1 = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.GetSkillParam(status.skillID, 1, status.skillLV);}
			if (status.skillAbility_2 < 0) {status.skillAbility_2 = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.GetSkillParam(status.skillID, 2, status.skillLV);}
			
			//各スキルごとの固有パラメータ
			switch (status.skillID) {
			                       // Skill 1 raises the Agi bonus to at least ability 2 and
			                       // rebuilds Agi from its base. Several skills set skillRate to
			                       // ten times ability 2, so ability 2 = 3 gives a rate of 30.
			                       case 1:
					if (status.addAgi < status.skillAbility_2) {status.addAgi = status.skillAbility_2;}
					status.Agi = originAgi + status.addAgi;
					if(Weapon_eff2 != null){Weapon_eff2.SetActive (true);}
					break;
			                       case 2:
					status.skillRate = status.skillAbility_2 * 10;
					break;
			                       case 3:
					// Skill 3 gives each living ally a negative skillValue, which
					// ChangeAbnormal(100) turns into a heal per tick. With ability 1 = 10 and
					// Power 20, the value is -30, so each tick heals 30 for skillTime.
					for (int i = 0; i < unitController.unitMaxNum; i++) {
						if (!unitController.playerStatus[i].died) {
							unitController.playerStatus[i].skillValue = -status.skillAbility_1 - status.Power;
							unitController.playerStatus[i].skillTime = status.skillAbility_2;
						}
					}
					break;
			                       case 4:
					GameObject BUFF = commonController.effectController.CommonEffectPlay("Shot1", transform.position, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
					status.skillRate = status.skillAbility_2 * 10;
					break;
			                       case 5:
					status.skillRate = status.skillAbility_2 * 10;
					break;
			                       case 6:
					break;
			                       case 7:
					status.skillNum = status.skillAbility_2;
					break;
			                       case 8:
					// Skill 8 sets the same heal value and raises each living ally's addPower to
					// at least ability 2; the 101 branch below then applies it.
					for (int i = 0; i < unitController.unitMaxNum; i++) {
						if (!unitController.playerStatus[i].died) {
							unitController.playerStatus[i].skillValue = -status.skillAbility_1 - status.Power;
							if (unitController.playerStatus[i].addPower < status.skillAbility_2) {unitController.playerStatus[i].addPower = status.skillAbility_2;}
						}
					}
					break;
			                       case 9:
					status.skillRate = status.skillAbility_2 * 5;
					break;
			                       case 10:
					status.skillRate = status.skillAbility_2 * 10;
					break;
			}
			Garvevik.Debug.Log(">>>>>>>>>>>>>> Skill_Ability_1 : " + status.skillAbility_1 + "     /      Skill_Ability_2 : " + status.skillAbility_2);

			// Area skills pick a direction from yaw folded into (-180, 180]: above 90° in
			// magnitude counts as facing -z. For example, yaw 200 becomes -160, so the effect is
			// placed at z - 50 and turned 180°. Otherwise it is placed at z + 30. x and y are set
			// to 0 in both cases.
			if(status.skillKind == 1) //範囲攻撃
			{
				Vector3 DyEfPos;
				Vector3 myRot;
				myRot = transform.eulerAngles;
				int rotKind = 1;
				if(myRot.y >= 180){myRot.y -= 360;}
				int rotY = (int)Mathf.Abs (myRot.y);
				if(rotY > 90 && rotY <= 180){rotKind = 2;}
				DyEfPos = transform.position;
				DyEfPos.x = 0;
				DyEfPos.y = 0;
				if(rotKind == 2)
				{
					DyEfPos.z -= 50;
				}else{
					DyEfPos.z += 30;
				}
				skillEff = commonController.effectController.SkillEffectPlay(skill, DyEfPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				if(skillEff != null)
				{
					if(rotKind == 2)
					{
						Vector3 angleTmp = new Vector3(0, 180, 0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
						skillEff.transform.eulerAngles = angleTmp;
                	}else{
						Vector3 angleTmp = new Vector3(0, 0, 0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
						skillEff.transform.eulerAngles = angleTmp;
                    }
                    skillEffectContoroller = skillEff.transform.GetComponent<UnitSkillController>();
					skillEffectContoroller.unit = gameObject;
					skillEffectContoroller.unitStatus = status;
					skillEffectContoroller.skillStart = false;
					skillEffectContoroller.effectApearNum = 0;
				}
			}
			else if(status.skillKind == 10)//全体SP増減
			{
				skillEff = commonController.effectController.SkillEffectPlay(skill, transform.position, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				if(skillEff != null)
				{
					skillEffectContoroller = skillEff.transform.GetComponent<UnitSkillController>();
					skillEffectContoroller.unit = gameObject;
					skillEffectContoroller.unitStatus = status;
					skillEffectContoroller.skillStart = false;
					skillEffectContoroller.effectApearNum = 0;
					if(status.skillID == 9)
					{

					}
				}
			}
			else if(status.skillKind == 11)//自身参照エフェクト
			{
				//単発でダメージ型の場合は別で作る必要あり
				skillEff = commonController.effectController.SkillEffectPlay(skill, transform.position, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				if(skillEff != null)
				{
					skillEffectContoroller = skillEff.transform.GetComponent<UnitSkillController>();
					skillEffectContoroller.unit = gameObject;
					skillEffectContoroller.unitStatus = status;
					skillEffectContoroller.skillStart = false;
					skillEffectContoroller.effectApearNum = 0;
					if(status.skillID == 1)
					{
						Vector3 angleTmp = transform.eulerAngles; //傾きを合わせたいので無理やりコーティング数値だけ弄った
						skillEff.transform.eulerAngles = angleTmp;
					}
				}
			}
			else if(status.skillKind == 20)//飛び道具型
			{
				// The projectile skill flies along the unit's yaw at speed 300; RotationToVelocity
				// only supplies the direction, because the result is normalized.
				Vector3 skillPos = transform.position;
				if(status.skillID == 2){}
				skillEff = commonController.effectController.SkillEffectPlay(skill, skillPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				skillEffectContoroller = skillEff.transform.GetComponent<UnitSkillController>();
				skillEffectParticle = skillEff.transform.GetComponent<ParticleSystem>();
				skillEffectContoroller.unit = gameObject;
				skillEffectContoroller.unitStatus = status;
				skillEffectContoroller.skillStart = false;
				Vector3 skillEffSpeedVec = transform.eulerAngles; //ベクトル計算
				Vector3 skillEffMoveVel = RotationToVelocity(skillEffSpeedVec.y);
				skillEff.GetComponent<Rigidbody>().velocity = skillEffMoveVel.normalized * 300;
			}
			else if(status.skillKind == 30)//超遠距離順番攻撃型
			{
				// The sequential skill asks the unit controller for up to skillNum targets, then
				// hits them one by one through skillEffectStart.
				unitController.EnemyExistRandomCheck(playerNumber,status.skillNum);//ターゲットの探索
                skillEffectCoroutineSelect(true, skill, 0.15f);
			}
			else if (status.skillKind == 40)
			{
				// The full-field skill's effect is placed at x 0 and z 0, keeping the unit's
				// height. Every target found is then hit immediately.
				skillEff = commonController.effectController.SkillEffectPlay(skill, transform.position, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				Vector3 skillEffPos = transform.position;
				skillEffPos.x = 0;
				skillEffPos.z = 0;
				if(skillEff != null)
				{
					skillEffectContoroller = skillEff.transform.GetComponent<UnitSkillController>();
					skillEffectContoroller.unit = gameObject;
					skillEffectContoroller.unitStatus = status;
					skillEffectContoroller.skillStart = false;
					skillEff.transform.position = skillEffPos;
				}
				unitController.EnemyExistAllCheck(playerNumber);
				for (int skn = 0; skn < skillAttackTarget.Length; skn++)
				{
					if (skillAttackTarget[skn] != null)
					{
						// Damage depends on the defender's attack kind. With Power 20 and ability
						// 1 = 10: kind 1 takes 34, kind 3 takes 20 and any other kind takes 30.
						// Each target is also knocked back by 25 and may receive abnormal 2 at
						// rate skillRate.
						int rndSpear = 0;
						if (skillAttackTargetStatus[skn].attackKind == 1)
						{
							rndSpear = Mathf.RoundToInt(status.Power * 1.2f + status.skillAbility_1);
						}
						else if (skillAttackTargetStatus[skn].attackKind == 3)
						{
							rndSpear = Mathf.RoundToInt(status.Power * 0.5f + status.skillAbility_1);
						}
						else
						{
							rndSpear = Mathf.RoundToInt((float)status.Power + (float)status.skillAbility_1);
						}
						skillAttackTargetCtr[skn].Damage(rndSpear);
						skillAttackTargetCtr[skn].BackActionOn(25f);
						if (unitController.RandomCal(status.skillRate)) { skillAttackTargetCtr[skn].ChangeAbnormal(2); }
						skillAttackTarget[skn] = null;
						skillAttackTargetCtr[skn] = null;
						skillAttackTargetStatus[skn] = null;
					}

				}
			}
			else if (status.skillKind == 100)
			{
				// Kind 100 gives continuous healing to every living ally, using the skillValue and
				// skillTime that were set on each ally earlier.
				for (int j = 0; j < unitController.unitMaxNum; j++)
				{
					if (!unitController.playerStatus[j].died)
					{
						unitController.playerController[j].ChangeAbnormal(100);
					}
				}
			}
			else if (status.skillKind == 101)
			{
				// Kind 101 first clears each living ally's effects, so the single 101 tick is not
				// blocked by an old entry.
				for (int j = 0; j < unitController.unitMaxNum; j++)
				{
					if (!unitController.playerStatus[j].died)
					{
						unitController.playerController[j].ClearAbnormal();
						unitController.playerController[j].ChangeAbnormal(101);
						// Raises an ally's base Power by its addPower only once, while the
						// ally's starting Power plus that bonus still exceeds its base.
						if (unitController.playerController[j].firstPower + unitController.playerStatus[j].addPower > unitController.playerController[j].originPower) {
							unitController.playerController[j].originPower += unitController.playerStatus[j].addPower;
							unitController.playerStatus[j].Power = unitController.playerController[j].originPower;
						}
					}
				}
			}
			else
			{
				// Any other skill kind ends the skill with no effect.
				skillStart = false;
				skillFlag = false;
			}
		}
		else if(sceneName != "SelectQuest")
		{
			// A blocked cast in battle drops the skill and resets the motion.
			skillFlag = false;
			AnimatorSetInteger("Attack",0);
		}
	}

	void SkillMotionEnd()
	{
		// Clears all skill state. In battle, an attack that was interrupted is re-armed with
		// ActWait, and a unit holding a slot is released to free mode and resumes chasing or
		// returning.
		skillFlag = false;
		skillStart = false;
		skillMotion = false;
        status.skillDoing = false;

		if(sceneName != "SelectQuest")
		{
			if(!unitController.winStart)
			{
				AnimatorSetInteger("Attack",0);
				if(attackFlag)
				{
					attackWait = true;
					motionEnd = true;
					AttackWaitOffCoroutineSelect(true,status.ActWait);
				}

                if (place < 100) /*ランダム近距離移動探索中なら*/
                {
					placePre = place;
                    place = 100;/*位置に移動許可*/
                    ReturnActionCheck();
                }

                switch (status.skillID)
				{
					case 1:
						if(Weapon_eff != null){Weapon_eff.SetActive (false);}
						if(Weapon_eff2 != null){Weapon_eff2.SetActive (false);}
						break;
					case 2:
						if(Weapon_eff != null){Weapon_eff.SetActive (false);}
						break;
					case 3:
						if(Weapon_eff != null){Weapon_eff.SetActive (false);}
						break;
					case 5:
						if(Weapon_eff != null){Weapon_eff.SetActive (false);}
						break;
					case 6:
						if(Weapon_eff != null){Weapon_eff.SetActive (false);}
						break;
					case 8:
						if(Weapon_eff != null){Weapon_eff.SetActive (false);}
						break;
					// Skill 9 ends by giving the caster the concentration buff (110); AbnormalGive
					// then uses skillRate for poison chances on later hits.
					case 9:
						ChangeAbnormal(110);//集中力UP
						break;
				}
			}
		}
		else
		{
			AnimatorSetInteger("Attack",0);
		}
    }

	// スキルエフェクトを発生させるまでの時間の分割用ルーチン
	// Skill_3:ラクルスアイド・カルトヘルフォース
	void skillEffectCoroutineSelect(bool start, string skillName, float delay)	{
		// One sequential run at a time; starting again stops the previous run.
		if(start)
        {
            if(skillEffectCoroutine != null){StopCoroutine(skillEffectCoroutine);}
            skillEffectCoroutine = skillEffectStart(skillName, delay);
            StartCoroutine(skillEffectCoroutine);
        }
        else
        {
        }
    }

	private IEnumerator skillEffectStart(string skillName, float delay)
	{
		// Plays an opening effect, waits 0.2 s, then for each target spawns the effect at its x,
		// negated y and z + 40. Damage lands 0.1 s later, and the next target waits delay - 0.1.
		// With delay 0.15, each target takes 0.15 s in all.
		GameObject skillEffect;
		Vector3 skillPos = transform.position;
		skillEffect = commonController.effectController.CommonEffectPlay("Arrow1", skillPos, new Vector3(0,0,0), new Vector3(0,0,0));
		yield return new WaitForSeconds(0.2f);	//n秒間待つ
		for (int skn = 0; skn < skillAttackTarget.Length; skn++) {
			if (skillAttackTarget[skn] != null) {
				// 次の目標を倒してから次のエフェクトを発生させる
				skillPos = skillAttackTarget[skn].transform.position;
				skillPos.y = -skillPos.y;
				skillPos.z += 40;
				skillEffect = commonController.effectController.SkillEffectPlay (skillName, skillPos, new Vector3 (0, 0, 0), new Vector3 (0, 0, 0));
				UnitSkillController skillEffectCtrl = skillEffect.transform.GetComponent<UnitSkillController> ();
				skillEffectCtrl.unit = gameObject;
				skillEffectCtrl.unitStatus = status;
				skillEffectCtrl.skillStart = false;
				// Same damage rule as the full-field skill, except that the default case adds the
				// two ints without rounding.
				yield return new WaitForSeconds(0.1f);	// 目標にあたるまでの時間（エフェクトの発生タイミングに合わせて）

				// ダメージ増加を判断
				int damage = 0;
				if (skillAttackTargetStatus [skn].attackKind == 1) {
					damage = Mathf.RoundToInt (status.Power * 1.2f + status.skillAbility_1);
				} else if (skillAttackTargetStatus [skn].attackKind == 3) {
					damage = Mathf.RoundToInt (status.Power * 0.5f + status.skillAbility_1);
				} else {
					damage = status.Power + status.skillAbility_1;
				}
				skillAttackTargetCtr [skn].Damage (damage);

				// エフェクトを敵に追従させるようにする
				bool flag = true;
				for(int sskn = 0;sskn < skillAttackTargetCtr[skn].myEffect.Length;sskn++)
				{
					if(flag)
					{
						if(skillAttackTargetCtr[skn].myEffect[sskn] == null || skillAttackTargetCtr[skn].myEffect[sskn].activeSelf == false)
						{
							flag = false;
							skillAttackTargetCtr[skn].myEffect[sskn] = skillEffect;
							skillAttackTargetCtr[skn].myEffectOffset[sskn,0] = 0;
							skillAttackTargetCtr[skn].myEffectOffset[sskn,1] = skillPos.y;
							skillAttackTargetCtr[skn].myEffectOffset[sskn,2] = 40;
						}
					}
				}
				skillAttackTarget[skn] = null;
				skillAttackTargetCtr[skn] = null;
				skillAttackTargetStatus[skn] = null;
				// The spawned effect is attached to the enemy's first free effect slot so it
				// follows the enemy, and then the target slot is cleared.
				yield return new WaitForSeconds (delay-0.1f);
			}
		}
	}


	//===============================================Action:Win(ゲーム終了勝利)=========================================================

	void WinAction()
	{
		// Victory setup: the unit is snapped to winPrePos, turned to face the camera at (-20, 180,
		// 0) and shrunk to half size. All movement, attacks and skills are stopped, and the
		// rigidbody is unlocked.
		transform.position = winPrePos;
		Vector3 winRot = new Vector3(-20,180,0);
		transform.eulerAngles = winRot;
		Vector3 winSize = new Vector3(0.5f,0.5f,0.5f);
		transform.localScale = winSize;
		returnFlag = false;
		if(returnActionCoroutine != null){StopCoroutine(returnActionCoroutine);}
		MoveActionStop();
        RigidPosRotFix(0);
        GetComponent<Rigidbody>().drag = 0;
        status.falseNguiOBJ();
        attackFlag = false;
		skillFlag = false;
		skillStart = false;
		AnimatorSetInteger("Attack",0);
        // A dead unit is revived and its Dead flag cleared so it can take part in the victory walk
        // like the others.
        if (!status.died)
        {
        	//投票開始待ちはキャラ位置の移動あり
			unitController.WinMyPosition(playerNumber);
        }
        else
        {
			//アニメ乱れ対策として強制的に蘇生
			status.died = false;
			animator.SetBool("Dead",false);
			unitController.WinMyPosition(playerNumber);
        }
	}

	/// <summary>
	/// Walks to the victory spot at speed 70 plus Random.Range(-15, 15). With int arguments the
	/// upper bound is excluded, so the speed is 55 to 84. The walk uses the faster animation, and
	/// ChangeSizeCheck grows the unit while it walks.
	/// </summary>
	public void WinMoveAction(Vector3 goal_pos)
	{
		if(!status.died)
		{
			toPos.x = goal_pos.x;
			toPos.y = iniPos.y;
			toPos.z = goal_pos.z;
			goalDis = Vector3.Distance(toPos, transform.position);
			moveVelocity = (toPos - transform.position).normalized;
			moveVelocity.y = 0;
			ChangeRotation(moveVelocity);
			RigidPosRotFix(0);
			GetComponent<Rigidbody>().drag = 0;
			repelBodyExpandCoroutineSelect(false);
			repelBody.SetActive(false);
			status.Speed = winSpeed + Random.Range(-15,15);
			Vector3 moveRot = transform.eulerAngles;
			float speed = RotationToSpeed(status.Speed,moveRot.y);
			GetComponent<Rigidbody>().velocity = moveVelocity * speed;
			changeSizeFlag = true;
			Vector3 winRot = new Vector3(-20,180,0);
			transform.eulerAngles = winRot;
			animator.speed = 1.5f;
			AnimatorSetInteger("Move",1);
			winMoveFlag = true;
		}
	}

	public void WinMoveActionEndCheck()
	{
		float checkDis;
		float plusRange = 2f;//重なり回避用範囲調整
		bool goalHitFlag = false;

		// Uses the same arrival rule as MoveActionEndCheck, then snaps to the spot, sets the final
		// size exactly and restores the animation speed.
		checkDis = Vector3.Distance(toPos, transform.position);
		if(checkDis < plusRange)
		{
			goalHitFlag = true;
		}else if(checkDis <= goalDis){
			goalDis = checkDis;
		}else{
			goalHitFlag = true;
		}

		if(goalHitFlag)
		{
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			Vector3 adjustPos = transform.position;
			adjustPos.x = toPos.x;
			adjustPos.z = toPos.z;
			transform.position = adjustPos;
			ChangeSize(winSize);
			Vector3 winRot = new Vector3(-20,180,0);
			transform.eulerAngles = winRot;
			animator.speed = 1f;
			AnimatorSetInteger("Move",0);
			winMoveFlag = false;
			winMoveEnd = true;
        }
    }

	//===============================================Action:WinMotion(ゲーム終了勝利モーション)=========================================================

	public void WinFinishAction()
	{
		AnimatorSetBool("Win",true);
	}

	void WinMotionStart()
	{
		// Freezes every position axis so the victory motion cannot drift the unit.
		RigidPosRotFix(4);
	}

	void WinMotionEnd()
	{
        // The coroutine is started by name with 0.1 as its wait argument.
        StartCoroutine ("WinStandMotionStart", 0.1f); 
    }

    IEnumerator WinStandMotionStart(float wait)
    {
    	yield return new WaitForSeconds(wait);	//n秒間待つ
        // Units 1 to 10 leave the Win pose after the short wait; the SelectQuest branch repeats
        // the same reset.
        if(status.unitID == 1 || status.unitID == 2 || status.unitID == 3 || status.unitID == 4 || status.unitID == 5 || status.unitID == 6 || status.unitID == 7 || status.unitID == 8 || status.unitID == 9 || status.unitID == 10)
        {
            AnimatorSetBool("Win",false);
        }

		if(sceneName == "SelectQuest")
		{
			if(status.unitID == 1 || status.unitID == 2 || status.unitID == 3 || status.unitID == 4 || status.unitID == 5 || status.unitID == 6 || status.unitID == 7 || status.unitID == 8 || status.unitID == 9 || status.unitID == 10)
			{
				AnimatorSetBool("Win",false);
			}
		}
    }

	//===============================================Action:Die(死亡)=========================================================

	void DedAction()
	{
		// Stops everything and hides attached effects. Before victory, the death animation plays;
		// after victory has started, death is cancelled instead.
		skillFlag = false;
		AnimatorSetInteger("Attack",0);
		AnimatorSetInteger("Move",0);
		GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 0f);
        status.falseNguiOBJ();
        MyEffectFalse();
        if (!unitController.winStart )
        {
			animator.SetBool("Dead",true);
		}
		else
		{
			DeadActionCansel();
		}
	}
	
	void DeadMotionStart()
	{
	}
	
	void DeadMotionEnd()
	{
		// Marks the unit as fully dead and deactivates it one second later; DeadActionCansel can
		// stop that.
		status.diedFlag = true;
		deadActionCoroutine = PlayerToDustBox();
		StartCoroutine (deadActionCoroutine);
	}

	private IEnumerator PlayerToDustBox()
	{
		yield return new WaitForSeconds(1);	//n秒間待つ
		gameObject.SetActive(false);
	}

	public void DeadActionCansel()
	{
		// Reverses death: the pending deactivation is stopped, and the died flag, the animator and
		// the object are restored.
		if(deadActionCoroutine != null){StopCoroutine (deadActionCoroutine);}
		status.died = false;
		animator.SetBool("Dead",false);
		gameObject.SetActive(true);
	}

	//===============================================Action:Initialize(初期化)=========================================================

	void Initialize()
	{
        // Healers start in heal pattern 2, armed with ActWait2.
        if (status.attackKind == 2)
        {//回復役は通常攻撃キャンセル
			status.attackPattern = 2;
			AttackOn(status.attackPattern,status.ActWait2);
		}
	}

	//===============================================Action:DecideNowLine(現在場所をlineで上書き)=========================================================

	private void DecideNowLine()
	{
        // Sets nowLine to the lane whose posCoords x is within [-13, +13) of the unit's x. For
        // posCoords x 0, that band is [-13, 13). If no lane matches, nowLine is left unchanged; if
        // several match, the last one wins.
        Vector3 tmpPos = transform.position;
        for (int i = 0; i < 5; i++)
        {
            if (transform.position.x >= unitController.posCoords[i, 0] - 13)
            {
                if (transform.position.x < unitController.posCoords[i, 0] + 13)
                {
                    status.nowLine = i;
                }
            }
        }
	}
	
	//============================================Action:ChangeRotation===========================================================(共通)

    public void ChangeRotation(Vector3 velocity)
	{
		// Turns the unit to face the given direction, keeping only yaw: pitch and roll are zeroed.
		Vector3 toVelocity;
		toVelocity = velocity.normalized;
		Quaternion qt = Quaternion.LookRotation(toVelocity);
		transform.rotation = qt;
		Vector3 fixrot = transform.eulerAngles;
		fixrot.x = 0;
		fixrot.z = 0;
		transform.eulerAngles = fixrot;
	}

	//===============================================Function:RotationToVelocity=========================================================

	public Vector3 RotationToVelocity(float y_auler)
	{
		// Converts a yaw in degrees to a flat direction of length 0.1: yaw 0 gives (0, 0, 0.1),
		// and yaw 90 gives (0.1, 0, 0).
		float y_kaku = y_auler * Mathf.PI / 180;
		float x = Mathf.Sin(y_kaku) / 10;
		float z = Mathf.Cos(y_kaku) / 10;
		Vector3 vel_vec = new Vector3(x,0,z);
		return vel_vec;
	}

	//===============================================Function:RotationToSpeed=========================================================

	public float RotationToSpeed(float speed_base,float y_auler)
	{
		// Corrects speed for the tilted camera. Movement along z is scaled by 1/sin(pitch), with a
		// linear blend by the yaw's angle from the x axis. At 30° pitch and base 60: yaw 0 gives
		// 120, yaw 90 gives 60, and yaws 45 and 315 both give 90.
		float speed_high = speed_base * (1/Mathf.Sin(cameraRot.x*Mathf.PI/180));
		float speed_dif = (speed_high-speed_base) / 90;
		if(y_auler > 90 && y_auler <= 270)
		{
			y_auler -= 180;
			y_auler = Mathf.Abs(y_auler);
		}
		else if(y_auler > 270)
		{
			y_auler -= 360;
			y_auler = Mathf.Abs(y_auler);
		}

		float speed = speed_base + (speed_dif * (90 - y_auler));
		return speed;
	}

	//===============Physics:制約固定シーンごとに制約変更=================//

	void RigidPosRotFix(int fix_kind)
	{
		// Every case freezes rotation. 0 allows free x–z movement, 2 (attack stance) allows only
		// x, 4 freezes every axis, and 99 frees all positions. Other values leave the constraints
		// unchanged.
		switch(fix_kind)
		{
			case 0:
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;
				break;
			case 1:
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY;
				break;
			//主に攻撃準備中
			case 2:
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
				break;
			case 3:
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
				break;
			//勝利演出など
			case 4:
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
				break;
			case 99:
				GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
				break;
			default:
				break;
		}
	}

	//===============Physics_コルーチン開始=================//
	private void repelBodyExpandCoroutineSelect(bool start)	{
		// repelFlag stops the growth from being restarted while it is already running;
		// RepelBodyExpand clears the flag when it reaches full size.
		if(start)
		{
			if(repelFlag == false){
                repelFlag = true;
                if (repelBodyExpandCoroutine != null){StopCoroutine(repelBodyExpandCoroutine);}
                repelBodyExpandCoroutine = RepelBodyExpand();
                StartCoroutine(repelBodyExpandCoroutine);
            }
		}
		else
		{
			repelFlag = false;
            if (repelBodyExpandCoroutine != null){StopCoroutine(repelBodyExpandCoroutine);}
            repelBodyExpandCoroutine = null;
		}
	}

	//===============Physics_派生モデル_広げる=================//
	private IEnumerator RepelBodyExpand()
	{
		// Grows the repel body from 0.1 to 1 in steps of 0.05, one step per wait of at least 0.01
		// s, so it takes 18 steps.
		bool loop = true;
		float min_size = 0.1f;
		float max_size = 1f;
		float now_size = 0.1f;
		float add_size = 0.05f;
		repelBody.transform.localScale = new Vector3(min_size,min_size,min_size);
		while(loop)
		{
			yield return new WaitForSeconds(0.01f);
			now_size += add_size;
			repelBody.transform.localScale = new Vector3(now_size,now_size,now_size);
			if(now_size >= max_size){
                now_size = max_size;
				repelBody.transform.localScale = new Vector3(now_size,now_size,now_size);
				loop = false;
                repelFlag = false;
            }
		}
		yield return 0;
	}

	//===============================================Abnormal=========================================================

	public void AbnormalGive()
	{
	    // Only with the concentration buff (110): each 110 entry gives a chance, at rate
	    // skillRate, to inflict abnormal 1 on the current target and record it in
	    // giveAbnormalFlag.
	    for (int ab = 0; ab < status.abnormal.Length; ab++)
		{
			if(status.abnormal[ab] == 110)
			{
				if(unitController.RandomCal(status.skillRate))
				{
					attackTargetCtr.ChangeAbnormal(1);
					giveAbnormalFlag = 1;
				}
			}
		}
	}

	public void ChangeAbnormal(int ab_number)
	{
		// Uses the first empty slot, where 0 means empty. Codes in the same group are exclusive:
		// 1–9, 10–19, 100, 101 and 110–119. A new code is ignored if its group is already present
		// or if no slot is free.
		int abCount = 0;
		bool abCountFlag = false;
		bool flag = true;
		for (int ab = 0; ab < status.abnormal.Length; ab++)
		{
			if(status.abnormal[ab] == 0 && !abCountFlag)
			{
				abCountFlag = true;
				abCount = ab;
			}
			if(ab_number >= 1 && ab_number < 10)
			{
				if(status.abnormal[ab] >= 1 && status.abnormal[ab] < 10)
				{
					flag = false;
				}
			}
			if(ab_number >= 10 && ab_number < 20)
			{
				if(status.abnormal[ab] >= 10 && status.abnormal[ab] < 20)
				{
					flag = false;
				}
			}
			if(ab_number == 100)
			{
				if(status.abnormal[ab] == 100)
				{
					flag = false;
				}
			}
			if (ab_number == 101)
			{
				if (status.abnormal[ab] == 101)
				{
					flag = false;
				}
			}
			if(ab_number >= 110 && ab_number < 120)
			{
				if(status.abnormal[ab] >= 110 && status.abnormal[ab] < 120)
				{
					flag = false;
				}
			}
		}
		if(abCountFlag && flag)
		{
			status.abnormal[abCount] = ab_number;
			// Poison deals 3% of MaxHP, at least 1, every 3 s for 24 s. Ticks fall at 0, 3, …, 21
			// s, so that is 8 hits; MaxHP 200 gives 6 per hit. Burn deals 6% every 3 s for 15 s,
			// which is 5 hits.
			if(ab_number == 1)
			{
				status.abnormalDamage[abCount] = (int)(status.MaxHP * 0.03);
				if(status.abnormalDamage[abCount] <= 0){ status.abnormalDamage[abCount] = 1; }
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = 24;
				status.abnormalDelay[abCount] = 3;
				ChangeShaderColor(1);
			}
			else if(ab_number == 2)
			{
				status.abnormalDamage[abCount] = (int)(status.MaxHP * 0.06);
				if(status.abnormalDamage[abCount] <= 0){ status.abnormalDamage[abCount] = 1; }
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = 15;
				status.abnormalDelay[abCount] = 3;
				ChangeShaderColor(2);
			}
			else if(ab_number == 10)
			{
				// Slow halves speed for 30 s, checked every 5 s. Any status expiry restores the
				// full speed.
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = 30;
				status.abnormalDelay[abCount] = 5;
				status.Speed = moveSpeed / 2;
			}
			else if(ab_number == 11)
			{
				// Stun lasts 5 s and stops movement. A unit still heading to its slot (not yet
				// exactly on its coordinates) gives that slot up and becomes free, so others may
				// take it.
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = 5;
				status.abnormalDelay[abCount] = 5;
				MoveActionStop();
				if(place < 100)//オーバーラップさせるために前フレームで移動中なら使用予定ポジなし扱いに
				{
					if(transform.position.x == unitController.posCoords[place,0] && transform.position.z == unitController.posCoords[place,1]){}//使用中の確認
					else
					{
						unitController.SetPosFlag(place,-1);
						placePre = place;
						place = 100;
					}
				}
			}
			else if(ab_number == 100)
			{
				// Continuous heal copies skillValue into the damage field every 5 s for skillTime.
				// A negative value heals in AbnormalEffect.
				status.abnormal[abCount] = 100;
				status.abnormalDamage[abCount] = status.skillValue;
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = status.skillTime;
				status.abnormalDelay[abCount] = 5;
			}
			else if (ab_number == 101)
			{
				// Takes effect once: the first tick applies skillValue right away, and the slot
				// expires after 1 s.
				status.abnormal[abCount] = 101;
				status.abnormalDamage[abCount] = status.skillValue;
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = 1;
				status.abnormalDelay[abCount] = 1;
			}
			else if(ab_number == 110)
			{
				// The buff adds half of ability 1 to Power and doubles speed for 10 s. Its aura
				// goes into the first free effect slot and is hidden after 10 s, while expiry
				// resets Power to originPower.
				status.abnormal[abCount] = 110;
				status.abnormalDamage[abCount] = 0;
				status.abnormalPassTime[abCount] = 0;
				status.abnormalTotalTime[abCount] = 10;
				status.abnormalDelay[abCount] = 10;
				status.Power += status.skillAbility_1 / 2;
				status.Speed = moveSpeed * 2;
				GameObject buffshowbuff;
				Vector3 objectiveAt = transform.position;
				buffshowbuff = commonController.effectController.EnvironmentEffectPlay("Aura1", objectiveAt, new Vector3(0,0,0), new Vector3(0,0,0));
				Vector3 effAuler = new Vector3(20f,0f,0f); //傾きを合わせたいので無理やりコーティング数値だけ弄った
				buffshowbuff.transform.eulerAngles = effAuler; //角度変更
				bool first = true;
				// MyEffectFalseOne later hides whatever object occupies that slot at that time.
				for(int i = 0;i < myEffect.Length;i++)
				{
					if(first)
					{
						if(myEffect[i] == null || myEffect[i].activeSelf == false)
						{
							first = false;
							myEffect[i] = buffshowbuff;
							myEffectOffset[i,0] = 0;
							myEffectOffset[i,1] = -0.5f;
							myEffectOffset[i,2] = -10;
							IEnumerator myFalse = MyEffectFalseOne(i,10);
							StartCoroutine(myFalse);
						}
					}
				}
			}
		}
	}

	public void ClearAbnormal()
	{
		// Empties every slot, restores base Power and speed, and stops each slot's coroutine;
		// passing false also clears abnormalFlag, so later effects can start.
		for (int i = 0; i < status.abnormal.Length; i++)
		{
			status.abnormal[i] = 0;
			status.abnormal[i] = 0;
			status.abnormalDamage[i] = 0;
			status.abnormalPassTime[i] = 0;
			status.abnormalTotalTime[i] = 0;
			status.abnormalDelay[i] = 0;
			status.Power = originPower;
			status.Speed = moveSpeed;
			AbnormalEffectCoroutineSelect(false,i);
		}
		ChangeShaderColor(0);
	}

	private void AbnormalCheck()
	{
        // Starts one effect coroutine for each newly filled slot; abnormalFlag stops a slot from
        // being started twice.
        for (int ab = 0; ab < status.abnormal.Length; ab++)
        {
            if (status.abnormal[ab] != 0 && abnormalFlag[ab] == false)
            {
                abnormalFlag[ab] = true;
                AbnormalEffectCoroutineSelect(true,ab);
            }
        }
    }

    public void AbnormalEffectCoroutineSelect(bool start,int ab_number)
    {
        // The slot index selects the coroutine entry; starting replaces any coroutine already
        // running for that slot.
        if(start)
        {
            if(abnormalEffectCoroutine[ab_number] != null){StopCoroutine(abnormalEffectCoroutine[ab_number]);}
            abnormalEffectCoroutine[ab_number] = AbnormalEffect(ab_number);
            StartCoroutine(abnormalEffectCoroutine[ab_number]);
        }
        else
        {
            abnormalFlag[ab_number] = false;
            if(abnormalEffectCoroutine[ab_number] != null){StopCoroutine(abnormalEffectCoroutine[ab_number]);}
            abnormalEffectCoroutine[ab_number] = null;
        }
    }

	private IEnumerator AbnormalEffect(int ab)
	{
		// Runs one status slot. On each tick it shows the visual (slow swaps effects after the
		// first tick, and stun shows its visual only on the first), pops up text on the first
		// tick, and applies damage or healing. It then waits abnormalDelay and adds that delay to
		// the elapsed time.
		bool loop = true;
		GameObject AbnormalEffect = null;
		Vector3 effect_offset = new Vector3(0,0,0);
		while(loop)
		{
			Vector3 effect_pos = transform.position;
			Vector3 effect_auler;
			if(status.abnormal[ab] == 1)//毒
			{
				effect_offset = new Vector3(0, 20, -60);
				effect_pos.y += 20;
				effect_pos.z -= 60;
				AbnormalEffect = commonController.effectController.CommonEffectPlay("AbPoison", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
				effect_auler = new Vector3(-70f,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
				AbnormalEffect.transform.eulerAngles = effect_auler; //角度変更

				if(status.abnormalPassTime[ab] == 0)
				{
					popUpSplite.receiveText("textPoison", transform.position, 0, 2, 10f, 20);
				}
			}
			else if(status.abnormal[ab] == 2)//火傷
			{
				effect_offset = new Vector3(0, 20, -60);
				effect_pos.y += 20;
				effect_pos.z -= 60;
				AbnormalEffect = commonController.effectController.CommonEffectPlay("AbBurn", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
				effect_auler = new Vector3(-70f,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
				AbnormalEffect.transform.eulerAngles = effect_auler; //角度変更

				if(status.abnormalPassTime[ab] == 0)
				{
					popUpSplite.receiveText("textBurn", transform.position, 0, 2, 10f, 20);
				}
			}
			else if(status.abnormal[ab] == 10)//鈍足
			{
				effect_offset = new Vector3(0, 20, -70);
				effect_pos.y += 20;
				effect_pos.z -= 70;
				if(status.abnormalPassTime[ab] == 0)
				{
					popUpSplite.receiveText("textSlow", transform.position, 0, 2, 10f, 20);
					AbnormalEffect = commonController.effectController.CommonEffectPlay("AbSlow2", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
					effect_auler = new Vector3(90f,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
					AbnormalEffect.transform.eulerAngles = effect_auler; //角度変更
				}else{
					AbnormalEffect = commonController.effectController.CommonEffectPlay("AbSlow1", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
					effect_auler = new Vector3(90f,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
					AbnormalEffect.transform.eulerAngles = effect_auler; //角度変更
				}
			}
			else if(status.abnormal[ab] == 11)//気絶
			{
				effect_offset = new Vector3(0, 20, -40);
				effect_pos.y += 20;
				effect_pos.z -= 40;
				if(status.abnormalPassTime[ab] == 0)
				{
					popUpSplite.receiveText("textStun", transform.position, 0, 2, 10f, 20);
					AbnormalEffect = commonController.effectController.CommonEffectPlay("AbStun", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
					effect_auler = new Vector3(-70f,0,0); //傾きを合わせたいので無理やりコーティング数値だけ弄った
					AbnormalEffect.transform.eulerAngles = effect_auler; //角度変更
				}
			}
			else if(status.abnormal[ab] == 100)//継続回復
			{
				effect_offset = new Vector3(0, 40, -125);
				effect_pos.y += 40;
				effect_pos.z -= 125;
				AbnormalEffect = commonController.effectController.SkillEffectPlay("Skill3", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
				commonController.soundEffectController.CurrentSePlay ("se_skill_heal");
			}
			else if (status.abnormal[ab] == 101)//増強攻撃用
			{
				effect_offset = new Vector3(0, 40, -125);
				effect_pos.y += 40;
				effect_pos.z -= 125;
				AbnormalEffect = commonController.effectController.SkillEffectPlay("Skill8", effect_pos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));
				commonController.soundEffectController.CurrentSePlay("se_skill_heal");
			}

			// The tick's visual goes into the lowest free effect slot so it follows the unit.
			bool first = true;
			for(int i = 0;i < myEffect.Length;i++)
			{
				if(first)
				{
					if(myEffect[i] == null || myEffect[i].activeSelf == false)
					{
						first = false;
						myEffect[i] = AbnormalEffect;
						myEffectOffset[i,0] = effect_offset.x;
						myEffectOffset[i,1] = effect_offset.y;
						myEffectOffset[i,2] = effect_offset.z;
					}
				}
			}
		
			//ダメージを与える状態異常
			if(status.abnormalDamage[ab] > 0)
			{
				// A positive value damages; a negative value heals by its magnitude; zero does
				// nothing.
				Damage(status.abnormalDamage[ab]);
			}
			//継続回復状態
			else if(status.abnormalDamage[ab] < 0)
			{
				HealCal(-status.abnormalDamage[ab]);
			}
			yield return new WaitForSeconds(status.abnormalDelay[ab]);
			status.abnormalPassTime[ab] += status.abnormalDelay[ab];

            // On expiry the slot is emptied, base Power and speed are restored for every kind, and
            // the last visual is hidden. Units whose skill is 9 also play an ending aura when any
            // of their slots expires.
            if (status.abnormalPassTime[ab] >= status.abnormalTotalTime[ab])
            {
                abnormalFlag[ab] = false;
				status.abnormal[ab] = 0;
				status.abnormalDamage[ab] = 0;
				status.abnormalPassTime[ab] = 0;
				status.abnormalTotalTime[ab] = 0;
				status.abnormalDelay[ab] = 0;
				status.Power = originPower;
				status.Speed = moveSpeed;
				ChangeShaderColor(0);
				if(status.skillID == 9)
				{
					effect_pos = transform.position;
					effect_pos.z -= 15;
					commonController.effectController.CommonEffectPlay("Aura1_End", effect_pos, new Vector3(0,0,0), new Vector3(0,0,0));
					commonController.soundEffectController.CurrentSePlay ("se_skill_step_end");
				}

				if(AbnormalEffect != null && AbnormalEffect.activeSelf)
				{
					AbnormalEffect.SetActive(false);
				}
				loop = false;
			}
		}
	}

	public void PlayerSliderPosChange()
	{
		// Moves the HP slider above the unit: the screen point is re-centred, scaled by NGUIRatio
		// and raised 70. At 1136×640, a unit at screen (568, 320) puts the slider at (0, 70).
		if(status.HPSlider != null)
		{
			Vector2 pos = Vector2.zero;/*座標格納用*/
			pos = Camera.main.WorldToScreenPoint(transform.position);/*ワールド座標を手に入れて配置*/
			status.HPSlider.transform.localPosition = new Vector3((pos.x - Screen.width * 0.5f) * commonController.NGUIRatio, (pos.y - Screen.height * 0.5f) * commonController.NGUIRatio + 70, 1f);
		}
	}

	private void MyEffectCehck()
	{
		// Objects that were deactivated elsewhere are dropped here, which frees their slot for the
		// next effect.
		for(int i = 0;i < myEffect.Length;i++)
		{
			if(myEffect[i] != null)
			{
				if(myEffect[i].activeSelf)
				{
					Vector3 pos = transform.position;
					pos.x += myEffectOffset[i,0];
					pos.y += myEffectOffset[i,1];
					pos.z += myEffectOffset[i,2];
					myEffect[i].transform.position = pos;
				}
				else
				{
					myEffect[i] = null;
				}
			}
		}
	}

	/// <summary>
	/// Hides all attached effects, used on death and at the start of victory; MyEffectCehck then
	/// frees the slots.
	/// </summary>
	private void MyEffectFalse()
	{
		for(int i = 0;i < myEffect.Length;i++)
		{
			if(myEffect[i] != null)
			{
				myEffect[i].SetActive(false);
			}
		}
	}

	IEnumerator MyEffectFalseOne(int ef_number,float wait)
	{
		// Hides whatever object sits in the slot when the wait ends.
		yield return new WaitForSeconds(wait);	//n秒間待つ
		if(myEffect[ef_number] != null)
		{
			myEffect[ef_number].SetActive(false);
		}
	}

	//===============================================HP-SP-Change=========================================================

	//HP処理
	public void Damage(int damage)
	{
		// Direct damage with no defence or critical hit. The popup is skipped during the skill
		// cut-in. At 0 HP the unit loses its SP and stops, and before victory it is marked dead
		// and frees its slot if that slot is still recorded as its own.
		status.HP -= damage;
        if (!unitController.skillStartMask.activeSelf)
        {
			popupDamage.receiveText(damage, transform.position, 1, 0, 50f, 0);
		}
		status.HPSliderChange();
		if(status.HP <= 0)
		{
			status.HP = 0;
			status.SP = 0;
			moveVelocity = Vector3.zero;
			GetComponent<Rigidbody>().velocity = moveVelocity;
			AnimatorSetInteger("Attack",0);
			AnimatorSetInteger("Move",0);
			moveFlag = false;
			attackFlag = false;
			if(!unitController.winStart)
			{
				status.died = true;
	            if (place < 100)
	            {
					int[] buffFlag = unitController.GetPosFlag();
					if(buffFlag[place] == playerNumber)
					{
						unitController.SetPosFlag(place, -1);
					}
	            }
			}
		}
	}

	public void DamageCal(GameObject enemy,CharacterStatus enemyStatus)
	{
		// Enemy hit, ignored while a skill is active. A kind-3 defender halves hits from ranged
		// enemies, and hits from healer enemies are halved. Damage is at least 1. In the tutorial
		// no critical hit rolls; otherwise the crit rate is Agi*100/130, so Agi 26 gives 20, and a
		// crit multiplies damage by 1.5, truncated. Power 15 halved is 7, and a crit makes it 10.
		if(!skillFlag)
		{
			attackRoot = enemy;
			attackRootStatus = enemyStatus;
			EnemyController attackTargetEnemyController = enemy.transform.GetComponent<EnemyController>();
			int damage = 0;
			bool defenceFlag = false;
	    	if(status.attackKind == 3)
	    	{
	    		if(enemyStatus.attackKind == 10 || enemyStatus.attackKind == 11){defenceFlag = true;}
	    	}
	    	if(defenceFlag)
	    	{
	    		commonController.soundEffectController.CurrentSePlay("se_guard1");
            	damage = (int)(enemyStatus.Power / 2f);
	    	}else{
	    		commonController.soundEffectController.CurrentSePlay("se_damage1");
				if(enemyStatus.attackKind == 2)
				{
					//回復役のダメージ半減
	            	damage = (int)(enemyStatus.Power / 2f);
				}else{
					damage = enemyStatus.Power;
				}
			}
			if(damage < 1){damage = 1;}
			bool clitFlag = false;
            int AgiEffect = enemyStatus.Agi * 100 / 130;
			if (!unitController.tutorialFlag && unitController.RandomCal(AgiEffect))
			{
				damage = (int)(damage * 1.5f);
				clitFlag = true;
			}

			// Taking a hit always adds SP before the HP change.
			changeSP(addSPKind[3]);
			status.HP -= damage;
			status.HPSliderChange();
	        if(clitFlag)
	        {
	        	if(!unitController.skillStartMask.activeSelf)
	        	{
	            	popupDamage.receiveText(damage, transform.position, 1, 1, 50f, 0);
	        	}
			}
			else
			{
	        	if(!unitController.skillStartMask.activeSelf)
	        	{
					popupDamage.receiveText(damage, transform.position, 1, 0, 50f, 0);
				}
			}

			Vector3 damageEffectPos = transform.position;
			damageEffectPos.y += 20;
			damageEffectPos.z -= 65;
			GameObject damageEffect = commonController.effectController.CommonEffectPlay("DamageEffect1", damageEffectPos, new Vector3(0, 0, 0), new Vector3(0, 0, 0));

			if(status.HP <= 0)
			{
				status.HP = 0;
				status.SP = 0;
				moveVelocity = Vector3.zero;
				GetComponent<Rigidbody>().velocity = moveVelocity;
				AnimatorSetInteger("Attack",0);
				AnimatorSetInteger("Move",0);
				moveFlag = false;
				attackFlag = false;
				if(!unitController.winStart)
				{
					status.died = true;
					if (place < 100)
					{
						int[] buffFlag = unitController.GetPosFlag();
						if(buffFlag[place] == playerNumber)
						{
							unitController.SetPosFlag(place, -1);
						}
					}
				}
			}else{
				// A surviving guard unit plays the guard pose only when idle. An idle unit with no
				// target, hit by an enemy that has a target, turns and searches toward it.
				int attackTmp = animator.GetInteger("Attack");
				if(defenceFlag)
				{
					if(attackTmp == 0 && attackFlag == false && skillFlag == false){AnimatorSetInteger("Attack",3);}
				}
		        //攻撃しておらず、攻撃元が標的を持っている場合は被弾反転
		        if(!attackFlag && attackTarget == null && attackTargetEnemyController.attackTarget!=null && !moveFlag){AttackTargetDamageSearch();}
			}
		}
	}

	//回復魔法
	public void HealCal(int heal)
	{
		// Heals and clamps HP to MaxHP; the popup is hidden during the skill cut-in.
		status.HP += heal;
        if (!unitController.skillStartMask.activeSelf)
        {
			popupDamage.receiveText(heal, transform.position, 3, 0, 50f, 0);
		}
		status.HPSliderChange();
		if(status.HP > status.MaxHP)
		{
			status.HP = status.MaxHP;
		}
	}

	public void changeSP(int cal)//cal + or - 
	{
		// SP changes only for skill ids 1 to 10 and never in the tutorial; the result is clamped
		// to [0, MaxSP].
		bool activeFlag = false;
		if(status.skillID == 1 || status.skillID == 2 || status.skillID == 3 || status.skillID == 4 || status.skillID == 5 || status.skillID == 6 || status.skillID == 7 || status.skillID == 8 || status.skillID == 9 || status.skillID == 10){activeFlag = true;}
		if(unitController.tutorialFlag){activeFlag = false;}
		if(activeFlag)
		{
			status.SP += cal;
			if(status.SP > status.MaxSP){status.SP = status.MaxSP;}
			if(status.SP <= 0){status.SP = 0;}
			status.SPSliderChange();
		}
	}
	
	//============================================Color===========================================================
	
    public void ChangeShaderColor(int number)
    {
		if(number == 0)
		{
		}
		else if(number == 1)//パルス
		{
		}
		else if(number == 2)//ウェーブ
		{
		}
		else if(number == 10)//キラ
		{
		}
		else if(number == 11)//ゆらゆら
		{
		}
		else if(number == 100)
		{
		}
    }

    public void ChangeShaderWidth(float width)
    {
        // Uses the material taken from child index 1 in Start.
        material.SetFloat("_OutLineWidth", width);
    }

    public void ChangeSize(float size)
    {
		// Sets a uniform scale; victory uses 0.5 and winSize, and skills reset to 1.
		Vector3 changeSize = new Vector3(size,size,size);
		transform.localScale = changeSize;
    }

	//===============Size=================//

    private void ChangeSizeCheck()
    {
        if (changeSizeFlag)
        {
            // Eases the scale toward winSize each frame by (winSize - scale) * 2 * deltaTime. From
            // 0.5 at 60 fps the first step adds about 0.043. The exact value set on arrival
            // satisfies the stop check.
            sizeDiff = winSize - transform.localScale.x;
			Vector3 changeSize;
			changeSize.x = transform.localScale.x + (sizeDiff * winSizeAdd * Time.deltaTime);
			changeSize.y = transform.localScale.y + (sizeDiff * winSizeAdd * Time.deltaTime);
			changeSize.z = transform.localScale.z + (sizeDiff * winSizeAdd * Time.deltaTime);
            transform.localScale = changeSize;
            if (transform.localScale.x >= winSize)
            {
                changeSizeFlag = false;
            }
        }
    }

	//==========Animation_CallManager=============//

	public void AnimatorSetInteger(string parameter,int set)
	{
		// Writes only when the value changes. While skillFlag is set, any parameter whose current
		// value is 10 is locked, which keeps the skill motion from being overwritten by attack or
		// move resets.
		bool changeFlag = true;
		int attackTmp = animator.GetInteger(parameter);
		if(skillFlag)
		{
			if(attackTmp == 10)
			{
				changeFlag = false;
			}
		}
		if(changeFlag)
		{
			if(attackTmp != set)
			{
				animator.SetInteger(parameter,set);
			}
		}
	}

	public void AnimatorSetBool(string parameter,bool set)
	{
		// Writes only when the value changes, to avoid resetting a transition that is already set.
		bool boolTmp = animator.GetBool(parameter);
		if(boolTmp != set)
		{
			animator.SetBool(parameter,set);
		}
	}

	//===============actionOKチェンジ=================//
	public void changeActionOK(bool ac)
    {
        // Lets UnitController pause or resume this unit's ActionSelect, for example during skill
        // staging.
        actionOK = ac;
    }

    public void SkillLevelUP()
    {
        // Plays the Win pose for a level-up and blocks swipe rotation until SkillLevelUPEnd.
        skillLvUpFlag = true;
        AnimatorSetBool("WinEnd",false);
        AnimatorSetBool("Win",true);
    }

	public void SkillLevelUPEnd()
	{
		// Units 1 to 10 also set WinEnd to close the pose; others only clear Win.
		skillLvUpFlag = false;
		if(status.unitID == 1 || status.unitID == 2 || status.unitID == 3 || status.unitID == 4 || status.unitID == 5 || status.unitID == 6 || status.unitID == 7 || status.unitID == 8 || status.unitID == 9 || status.unitID == 10)
		{
			AnimatorSetBool("WinEnd",true);
			AnimatorSetBool("Win",false);
		}
		else
		{
			AnimatorSetBool("Win",false);
		}
	}
}
