using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyController : MonoBehaviour {

	#region property
	private CommonController	commonController;
	private GameObject			unit;
	private UnitController 		unitController;
	/// <summary>
	/// Points to this same component; it is handed to UnitController's random and all-player
	/// checks, and the skill code reads skillAttackTarget right after those calls.
	/// </summary>
	private EnemyController		enemyController;
	private Animator			animator;

	private CharacterStatus	status;

	/// <summary>
	/// Found in Start as the child named "Repel"; enabled and grown from scale 0.1 to 1 when the
	/// enemy plants itself to attack, and disabled whenever movement or knockback starts.
	/// </summary>
	private GameObject 			repelBody;				//突き飛ばしサークル
	/// <summary>
	/// Toggled by ApperBody and DisapperBody; when it is null, neither the visibility nor
	/// status.state changes.
	/// </summary>
	public 	GameObject			disappearParts;

	private GameObject			emitterRoot;
	[System.NonSerialized]
	public GameObject[]			myEffect			= new GameObject[10];	//自分が所持しているエフェクト
	[System.NonSerialized]
	public float[,]				myEffectOffset		= new float[10,3];	//そのオフセット
	private PopUpDamage			popupDamage;
	private PopUpSplite			popUpSplite;

	private GameObject			dustBox;				//DustBox

	#endregion

	#region Parameter

	private float[,]			lineThre;				//multiposCoords

	/// <summary>
	/// Gates everything in Update except ailments, effects and the HP bar; set by ActionStartDeley
	/// or changeActionOK.
	/// </summary>
	private bool				actionOK;				//アクションOKフラグ
	private bool				boss;

	[System.NonSerialized]
	public Vector3				cameraRot;

	#region 移動

	private Vector3				iniPos;					//スタート位置
	private Vector3				toPos;					//移動先位置
	private Vector3				searchPos;				//サーチ場所

	[System.NonSerialized]
	public int					originPower;			//元の攻撃力
	private int					moveKindOriginal;		//元の移動パターン

	private bool				moveFlag;				//移動フラグ
	private Vector3				moveVelocity;			//移動
	private float				goalDis;				//ゴールまでの距離

	/// <summary>
	/// Z thresholds: a lane is assigned only at z &lt;= 465, line shooting is checked only at z
	/// &lt;= 380, and a knockback target beyond z 415 is cancelled.
	/// </summary>
	private float				appearThre			= 465f;
	private float				shootThre			= 380f;
	private float				knockBackThre		= 415f;
	private bool				avoidFlag;				//避けるフラグ

	private bool				backFlag;				//バックフラグ
	private bool				backActionStart;		//バック開始
	private float				backDis;				//バックの移動

	#endregion

	#region 攻撃

	/// <summary>
	/// Index 0 is the left x extent, 1 the right x extent, 2 the +z extent and 3 the -z extent of
	/// the box around searchPos; Start adds status.size to each, and AttackOff rebuilds them from
	/// searchRangeOrigin after a damage search has widened them.
	/// </summary>
	private float[]				searchRange				= new float[4] { 10f, 10f, 25f, 25f };
	private float[]				searchRangeOrigin		= new float[4] { 10f, 10f, 25f, 25f };
	/// <summary>
	/// Base distance passed to RotationToSpeed so that searchPos sits ahead of the enemy in the
	/// direction it faces.
	/// </summary>
	private float				searchCenter			= 200f;
	public bool					attackFlag;				//攻撃フラグ
	/// <summary>
	/// True while the AttackWaitOff coroutine counts down; AttackActionSelect starts a new attack
	/// only when it is false and MotionEnd is true.
	/// </summary>
	public bool					attackWait;				//攻撃準備完了フラグ

	[System.NonSerialized]
	public float				originSpeed				= 10f;	//元の移動速度
	public GameObject			attackTarget;			//攻撃ターゲットゲームオブジェクト
	public PlayerController		attackTargetCtr;		//攻撃ターゲットのプレイヤーコントローラー
	public CharacterStatus		attackTargetStatus;		//攻撃ターゲットのステータス

	private GameObject			attackRoot;
	private CharacterStatus		attackRootStatus;

	public bool					skillFlag;				//スキル使用フラグ
	public bool					skillStart;
	/// <summary>
	/// Parallel arrays filled for area skills; entry i of each refers to the same player.
	/// </summary>
	public GameObject[]			skillAttackTarget			= new GameObject[10];	//攻撃ターゲットゲームオブジェクト
	public PlayerController[]	skillAttackTargetCtr		= new PlayerController[10];	//攻撃ターゲットのプレイヤーコントローラー
	public CharacterStatus[]	skillAttackTargetStatus		= new CharacterStatus[10];	//攻撃ターゲットのステータス
	[System.NonSerialized]
	public bool[]				abnormalFlag				= new bool[5];
	private	bool				MotionStart;
	private bool				MotionEnd;
	/// <summary>
	/// Latches SkillMotionStart so a skill's effects spawn once until SkillMotionEnd clears it.
	/// </summary>
	private bool				skillMotion;
	/// <summary>
	/// Set when the search is triggered by being hit or targeted, so AttackTargetPositionSearch
	/// widens the x range to reach attackRoot; it is cleared at the end of every such search.
	/// </summary>
	private bool				damageSearch;

	#endregion

	#region 状態異常
	/// <summary>
	/// One running ailment coroutine per slot, indexed like status.abnormal, kept so it can be
	/// stopped on expiry or by ClearAbnormal.
	/// </summary>
	private IEnumerator[]			abnormalEffectCoroutine	= new IEnumerator[5];

	#endregion

	public bool	healFlag;				//回復フラグ
	public bool	deadFlag;				//死亡フラグ

	private float				appearFastDis	= 465f;
	private float				shootResetDis	= 400f;
	private float[]				healRange		= new float[4] { 35f, 35f, 70f, 70f };
	/// <summary>
	/// Knockback distance used when a shot hits an enemy that is not a guard type.
	/// </summary>
	private float				normalBackDis	= 5f;
	/// <summary>
	/// Enemies whose z drops below -250 are halted and no longer choose actions.
	/// </summary>
	private float				deadLine		= -250f;
	/// <summary>
	/// Lets Update start ActionStartDeley only once.
	/// </summary>
	private bool				iniFlag			= true;

	private IEnumerator			attackWaitOffCoroutine;
	private IEnumerator			repelBodyExpandCoroutine;	//出現させるコルーチン
	private IEnumerator			skillEffectCoroutine;		//スキルエフェクトを出すコルーチン

	#endregion

	// Use this for initialization
	void Start () {
		// Scene lookups by tag and name; the later steps of Start read unitController, status and
		// Camera.main.
		commonController		= GameObject.FindWithTag ("CommonCont").GetComponent<CommonController>();
		unit					= GameObject.Find("Unit");
		if (unit != null) {
			unitController		= unit.transform.GetComponent<UnitController>();
		}
		enemyController			= transform.GetComponent<EnemyController>();
		status					= GetComponent<CharacterStatus>();
		animator				= GetComponent<Animator>();

		GameObject damage		= GameObject.Find("PopUpText/Damage");
		if (damage != null) {
			popupDamage			= damage.GetComponent<PopUpDamage>();
		}

		GameObject splite		= GameObject.Find ("UIRoot/PopUpText/Splite");
		if (splite != null) {
			popUpSplite			= splite.GetComponent<PopUpSplite> ();
		}

		dustBox 				= GameObject.Find ("Dustbox");
		emitterRoot				= GameObject.Find("Emitter");

		// When more than one child is named "Repel", the last one wins.
		for(int i = 0; i < transform.childCount; i++) {
			GameObject child	= transform.GetChild( i ).gameObject;
	
			if(child.name == "Repel") repelBody = child;
		}
		// The repel circle stays hidden until an attack begins.
		repelBody.SetActive(false);;
		iniPos 					= transform.position;
		// Kept so the original movement kind is still known if status.moveKind changes.
		moveKindOriginal		= status.moveKind;
		lineThre				= unitController.posCoords;
		// The camera's x tilt is cached once here; RotationToSpeed and bullet aiming divide or
		// multiply by its sine.
		cameraRot				= Camera.main.transform.eulerAngles;
		// IDs of 1000 and above mark a boss, and SkillUseJudge rolls skills only for bosses.
		if(status.unitID >= 1000) {
			boss = true;
		}


		// Grows the search box by the unit's size; for example, size[0] = 5 makes the left extent
		// 10 + 5 = 15.
		searchRange[0] += status.size[0];
		searchRange[1] += status.size[1];
		searchRange[2] += status.size[2];
		searchRange[3] += status.size[3];

		// Sets the first searchPos from the spawn facing, before any search runs.
		AttackSearchPosCheck();


		#region 影

		//影
		Vector3 shadow_pos = transform.position;
		// The shadow sits below the body by mirroring y (y 10 with offset 0 gives -10) and lies 3
		// units further along z.
		shadow_pos.x += status.shadowOffset.x;
		shadow_pos.y = -shadow_pos.y + status.shadowOffset.y;
		shadow_pos.z += 3f + status.shadowOffset.z;
		
		GameObject ef_obj			= commonController.effectController.EnvironmentEffectPlay("Shadow", shadow_pos, new Vector3(0f,0f,0f), new Vector3(0f,0f,0f));
		ParticleSystem particle 	= ef_obj.transform.GetComponent<ParticleSystem>();
		// Larger units get a larger shadow particle; size[0] = 5 adds 5 * 2 / 10 = 1 to startSize.
		particle.startSize			= particle.startSize + ((status.size[0] * 2) / 10);
		
		//エフェクトを親の子にする
		bool child_enable			= true;
		for(int i = 0; i < myEffect.Length; i++) {
			if(child_enable) {
				child_enable			= false;
				if(myEffect[i] == null || !myEffect[i].activeSelf) {
					myEffect[i]			= ef_obj;
					myEffectOffset[i,0]	= 0;
					myEffectOffset[i,1]	= shadow_pos.y;
					myEffectOffset[i,2]	= 3f;
				}
			}
		}

		#endregion

		//母数を挿しておく
		originPower				= status.Power;
		originSpeed				= status.Speed;

		//チュートリアルの時はゆっくり、HPワンパン
		if(unitController.tutorialFlag) {
			status.Speed		= 0f;
			status.MaxHP		= 10;
			status.HP			= 10;
			status.Power		= 5;
			originPower			= status.Power;
			originSpeed			= status.Speed;
		}


		// Unit 1004 gets stage-dependent skills: from stage 47 on it uses skill 10 of kind 40 (the
		// all-player attack), and its skill chance depends on stages 46 to 48.
		if(status.unitID == 1004) {
			if(unitController.battleController.nowStage >= 47) {
				status.skillID		= 10;
				status.skillKind	= 40;
			}
			if(unitController.battleController.nowStage == 46) {
				status.skillRate	= 600;
			}
			else if(unitController.battleController.nowStage == 47) {
				status.skillRate	= 500;
			}
			else if(unitController.battleController.nowStage == 48) {
				status.skillRate	= 600;
			}
		}

		if(commonController.debugMode) {

		}

	}
	

	// Update is called once per frame
	void Update () {

		// Ailments, attached effects and the HP bar are updated even while actions are blocked or
		// the unit is dead.
		AbnormalCheck();
		MyEffectCehck();
		EnemySliderPosChange();

		// Fetches the common controller again if the reference has been lost.
		if(commonController == null) commonController = GameObject.FindWithTag("CommonCont").GetComponent<CommonController>();
		if(actionOK) {
			if(commonController != null) {
				// While the main game is not ready, the enemy takes no actions and is only stopped
				// once it is past deadLine.
				if(commonController.mainReady) {
					if(transform.position.z >= deadLine) {
						ActionSelect();
					}
					else {
						//停止
						moveVelocity		= new Vector3(0f,0f,0f).normalized;
						rigidbody.velocity	= moveVelocity;
					}
					
				}
				else {
					if(transform.position.z >= deadLine) {

					}
					else {
						//停止
						moveVelocity		= new Vector3(0f,0f,0f).normalized;
						rigidbody.velocity	= moveVelocity;
					}
				}
			}
			else {
				if(transform.position.z >= deadLine) {
					ActionSelect();
				}
				else {
					//停止
					moveVelocity		= new Vector3(0f,0f,0f).normalized;
					rigidbody.velocity	= moveVelocity;
				}
			}

			// On entering the field (z <= 465) the lane is computed once, with -1 as the "not yet"
			// marker; a moveKind 2 unit hides its body at that moment, and leaving the area resets
			// the marker so the lane is found again.
			if(transform.position.z <= appearThre) {
				if(status.nowLine == -1) {
					if(status.moveKind == 2) {
						DisapperBody();
					}
					DecideNowLine();
				}
			}
			else {
				//初期化
				status.nowLine		= -1;
			}
		}
		else {
			// Runs on the first frame only; the zero-second wait sets actionOK on a later frame,
			// so actions begin one frame after Start.
			if(iniFlag) {
				iniFlag		= false;
				StartCoroutine("ActionStartDeley", 0);

			}
		}
	}

	#region メインアクション

	IEnumerator ActionStartDeley(float start_wait) {
		yield return new WaitForSeconds(start_wait);

		actionOK	= true;
	}

	/// <summary>
	/// Only the first matching branch runs each frame, so death preempts a skill, a skill preempts
	/// knockback, and so on; movement runs only when no other state is active.
	/// </summary>
	void ActionSelect() {
		if(status.died) {
			DeadAction();
		}
		else if(skillFlag) {
			// skillStart makes the skill animation trigger once; it stays set until SkillMotionEnd
			// or a skill-less SkillMotionStart clears it.
			if(!skillStart) {
				skillStart		= true;
				SkillActionSelect();
			}
		}
		else if(backFlag) {
			BackActionSelect();
		}
		else if(attackFlag) {
			// While stunned (ailment 11), the attack branch does nothing, so the enemy stays where
			// it is.
			if(ActionOKCheck()) {
				if(status.moveKind == 2) 
					ApperBody();

				switch(status.attackKind) {
				case 2:			//回復
					
					//自身に向かって回復　対象がいないならば戻す
					if(status.attackPattern == 2) {
						if(!HealTargetPositionSearch()) {
							status.attackPattern = 1;
							attackFlag = false;
							moveFlag = false;
							
							AttackTargetPositionSearch();
						}
					}
					break;
				// Shooters check their line again every frame, which can end the attack when the
				// line empties.
				case 10:
					AttackTargetLineSearch();
					break;
				case 11:
					AttackTargetLineSearch();
					break;
				default:
					break;
				}

				// AttackTargetCheck clears the attack and restarts movement if the target has left
				// the box; otherwise the attack proceeds.
				if(AttackTargetCheck()) {
					AttackActionSelect();
				}
			}

		}
		else {
			// Units that have a lane hide their body while walking; this matters only for units
			// with disappearParts.
			if(status.nowLine != -1) {
				DisapperBody();
			}
			MoveActionSelect();
		}
	}

	#endregion

	#region 移動

	/// <summary>
	/// The first call launches the movement pattern; later calls poll for targets. Anything that
	/// clears moveFlag makes the next call relaunch movement with a fresh velocity.
	/// </summary>
	void MoveActionSelect() {
		if(!moveFlag) {
			moveFlag	= true;
			switch(status.movePattern) {
			case 1:
				MoveAction_1();
				break;
			case 2:
				MoveAction_2();
				break;
			default:
				break;
			}
		}
		else {
			// Searches run only while there is no target.
			if(attackTarget == null) {
				AttackSearchPosCheck();
				//アタックターゲットの試行探索
				if(!AttackTargetAttemptingSearch()) {
					if(status.attackKind == 1 ||status.attackKind == 3) {
						AttackTargetPositionSearch();
					}
					else if(status.attackKind == 2) {
						// Healers prefer to heal: a wounded ally in range switches them to pattern
						// 2 with the ActWait2 cooldown.
						if(HealTargetPositionSearch()) {
							status.attackPattern	= 2;
							AttackOn(status.attackPattern, status.ActWait2);
						}
						else {
							AttackTargetPositionSearch();
						}
					}
					else if(status.attackKind == 10 || status.attackKind == 11) {
						AttackTargetLineSearch();
					}

					//避けるアクション
					if(!attackFlag) {
						AvoidActionSelect();
					}
				}
			}
		}
	}



	/// <summary>
	/// Straight walk toward -z at status.Speed; it first resets every attack state, unlocks x and z
	/// movement, removes the drag and retracts the repel circle.
	/// </summary>
	void MoveAction_1() {
		//スピードの変更
		attackFlag					= false;
		MotionEnd					= true;
		AnimatorSetInteger("Attack", 0);
		RigidPosRotFix(0);
		rigidbody.drag				= 0f;
		repelBodyExpandCoroutineSelect(false);
		repelBody.SetActive(false);

		//移動開始
		moveVelocity				= new Vector3(0f,0f,-1f).normalized;
		rigidbody.velocity			= moveVelocity * status.Speed;

		//向きを変える
		ChangeRotation(moveVelocity);
	}

	void MoveAction_2() {
		//スピードの変更
		attackFlag					= false;
		MotionEnd					= true;
		AnimatorSetInteger("Attack", 0);
		RigidPosRotFix(0);
		rigidbody.drag				= 0f;
		repelBodyExpandCoroutineSelect(false);
		repelBody.SetActive(false);


		// The starting distance is stored so AvoidEndCheck can tell when the unit begins to move
		// away from toPos.
		goalDis						= Vector3.Distance(toPos, transform.position);


		moveVelocity				= (toPos - transform.position).normalized;
		// Y is zeroed so the walk stays flat.
		moveVelocity.y				= 0f;

		ChangeRotation(moveVelocity);

		Vector3 euler_speed				= transform.eulerAngles;
		// The speed is scaled by heading to make up for the camera tilt (see RotationToSpeed).
		float new_speed					= RotationToSpeed(status.Speed, euler_speed.y);

		rigidbody.velocity				= moveVelocity * new_speed;
	}
	#endregion

	#region 避けるアクション
	void AvoidActionSelect() {
		if(!avoidFlag) {
			AvoidStartCheck();
		}
		else {
			AvoidEndCheck();
		}
	}

	/// <summary>
	/// Rolls a 0 to 99 value each call; it is used only to pick a side for middle lanes.
	/// </summary>
	void AvoidStartCheck() {
		//射撃索敵、ライン探索のチェックを入れておく
		//隣接するラインの名前を入れて、当たり判定を見て射撃か遠距離攻撃者ならば避ける
		bool avoid					= false;
		int rand					= Random.Range(0, 100);

		if(status.moveKind == 3) {
			//ラインに射撃してくる味方がいるか探索する
			avoid					= unitController.PlayerExistLineShootCheck(this.gameObject, status);
		}

		if(status.moveKind == 4) {
			//ラインに射撃してくる味方がいるか探索する
			avoid					= unitController.PlayerExistLineCheck(this.gameObject, status);
		}

		// Each sidestep uses up one status.moveNum; at zero the unit no longer dodges.
		if(avoid) {
			if(status.moveNum > 0) {
				Garvevik.Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> Avoid !!!!!!!");
				status.moveNum--;

				// Pattern 2 with moveFlag false makes the next MoveActionSelect walk toward toPos.
				status.movePattern		= 2;
				avoidFlag				= true;
				moveFlag				= false;
		
				// The target is one lane over and 25 units forward (-z). Lanes 0 and 4 can only
				// move inward; for example, nowLine 2 with rand 30 goes to posCoords[1,0].
				toPos					= transform.position;
				//方向を見て、一個隣のラインへ
				if(status.nowLine == 0) {
					toPos.x				= unitController.posCoords[status.nowLine+1, 0];
					toPos.z				-= 25f;
				}
				else if(status.nowLine == 4) {
					toPos.x				= unitController.posCoords[status.nowLine-1, 0];
					toPos.z				-= 25f;
				}
				else {
					if(rand < 50) {
						toPos.x				= unitController.posCoords[status.nowLine-1, 0];
						toPos.z				-= 25f;
					}
					else {
						toPos.x				= unitController.posCoords[status.nowLine+1, 0];
						toPos.z				-= 25f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Arrival happens when the unit is within 2 units of toPos or when the distance grows past the
	/// smallest seen so far (goalDis), which catches overshooting in a single frame.
	/// </summary>
	public void AvoidEndCheck() {

		float nowDis 	= 0f;
		float checkDis	= 2f;
		bool endFlag	= false;
		
		nowDis	= Vector3.Distance(toPos, transform.position);
		
		if(nowDis < checkDis) {
			endFlag 	= true;
		}
		else if(nowDis <= goalDis) {
			goalDis		= nowDis;
		}
		else {
			endFlag 	= true;
		}
		
		if(endFlag) {
			moveVelocity		= new Vector3(0f,0f,0f).normalized;
			rigidbody.velocity	= moveVelocity;
			
			DecideNowLine();

			// Snaps exactly onto toPos in x and z, faces -z, and resets the pattern and flags so
			// the straight walk restarts next frame.
			Vector3 pos			= transform.position;
			pos.x				= toPos.x;
			pos.z				= toPos.z;
			transform.position	= pos;
			ChangeRotation(new Vector3(0f,0f,-1f));

			AttackSearchPosCheck();
			status.movePattern	= 1;
			avoidFlag			= false;
			moveFlag			= false;
		}
	}

	#endregion

	#region バックアクション
	void BackActionSelect() {
		if(!backActionStart) {
			backActionStart	= true;
			BackAction();
		}
		else {
			BackActionEndCheck();
		}
	}


	/// <summary>
	/// Pushes the enemy along +z at a fixed speed of 50; for example, z 100 with backDis 5 aims at
	/// 105.
	/// </summary>
	void BackAction() {
		//動きが終わった状態にしておく
		//スピードの変更
		RigidPosRotFix(0);
		rigidbody.drag				= 0f;
		repelBodyExpandCoroutineSelect(false);
		repelBody.SetActive(false);

		//移動開始
		toPos					= transform.position;
		toPos.z					+= backDis;
		// A target past knockBackThre collapses to the current z, so the knockback ends at once on
		// the next end check.
		if(toPos.z > knockBackThre) {
			toPos.z = transform.position.z;
		}


		goalDis					= Vector3.Distance(toPos, transform.position);

		moveVelocity				= new Vector3(0f,0f,1f).normalized;
		rigidbody.velocity			= moveVelocity * 50.0f;
		
	}
	
	/// <summary>
	/// Uses the same arrival rule as AvoidEndCheck, then clears the knockback flags and moveFlag so
	/// walking resumes.
	/// </summary>
	public void BackActionEndCheck() {
		
		float nowDis 	= 0f;
		float checkDis	= 2f;
		bool endFlag	= false;
		
		nowDis	= Vector3.Distance(toPos, transform.position);
		
		if(nowDis < checkDis) {
			endFlag 	= true;
		}
		else if(nowDis <= goalDis) {
			goalDis		= nowDis;
		}
		else {
			endFlag 	= true;
		}
		
		if(endFlag) {
			moveVelocity		= new Vector3(0f,0f,0f).normalized;
			rigidbody.velocity	= moveVelocity;

			Vector3 pos			= transform.position;
			pos.x				= toPos.x;
			pos.z				= toPos.z;
			transform.position	= pos;
			ChangeRotation(new Vector3(0f,0f,-1f));

			AttackSearchPosCheck();
			backFlag			= false;
			backActionStart		= false;
			moveFlag			= false;
		}
	}
	
	/// <summary>
	/// Entry point for outside knockback: the movement is carried out by ActionSelect on the next
	/// frame, but the locks are lifted here right away.
	/// </summary>
	public void BackActionOn(float dis) {
		backDis					= dis;
		backFlag				= true;
		//スピードの変更
		RigidPosRotFix(0);
		rigidbody.drag			= 0f;
		repelBodyExpandCoroutineSelect(false);
		repelBody.SetActive(false);
	}
	#endregion

	#region 攻撃アクション

	/// <summary>
	/// A new swing starts only when the cooldown has run out (attackWait false) and the previous
	/// motion has finished (MotionEnd); each swing restarts the cooldown and sets the Attack
	/// motion.
	/// </summary>
	void AttackActionSelect() {
		if(status.attackKind == 1 || status.attackKind == 3) {		//近距離攻撃のみの敵のとき
			if(!attackTargetStatus.died) {
				if(!attackWait && MotionEnd) {
					attackWait			= true;
					AttackWaitOffCoroutineSelect(true, status.ActWait);
					AnimatorSetInteger("Attack", 1);
				}
			}
			else {
				// A dead target ends the attack, and clearing moveFlag sends the unit walking
				// again.
				attackFlag				= false;
				moveFlag				= false;
				attackTarget			= null;
				AttackOff();
			}
			
		}
		else if(status.attackKind == 2) {
			if(status.attackPattern == 1) {				//近距離攻撃パターン
				if(!attackTargetStatus.died) {
					if(!attackWait && MotionEnd) {
						MotionEnd		= false;
						attackWait		= true;
						AttackWaitOffCoroutineSelect(true, status.ActWait);
						AnimatorSetInteger("Attack", 1);
					}
				}
				else {
					attackFlag			= false;
					moveFlag			= false;
					attackTarget		= null;
					AttackOff();
				}
			}
			else if(status.attackPattern == 2) {		//回復パターン
				// The heal motion does not look at attackTarget; its effect goes through
				// UnitController.EnemyHealAction.
				if(!attackWait && MotionEnd) {
					MotionEnd			= false;
					attackWait			= true;
					AttackWaitOffCoroutineSelect(true, status.ActWait2);
					AnimatorSetInteger("Attack", 2);
				}
			}
		}
		else if(status.attackKind == 10 || status.attackKind == 11) {		//ショット攻撃のみの敵のとき
			if(attackTarget != null) {
				if(!attackTargetStatus.died) {
					if(!attackWait && MotionEnd) {
						attackWait			= true;
						AttackWaitOffCoroutineSelect(true, status.ActWait);
						AnimatorSetInteger("Attack", 1);
					}
				}
				else {
					attackFlag				= false;
					moveFlag				= false;
					attackTarget			= null;
					AttackOff();
				}
			}
			else {
				// A shooter with no target still fires straight down its line, because
				// AttackTargetLineSearch started the attack on line occupancy alone.
				if(!attackWait && MotionEnd) {
					attackWait				= true;
					AttackWaitOffCoroutineSelect(true, status.ActWait);
					AnimatorSetInteger("Attack", 1);
				}
			}
		}		
	}

	/// <summary>
	/// Applies the hit at the point set by the motion, and only while attackFlag is still set.
	/// Melee, heal and guard kinds hit through the target's DamageCal and then roll ailments;
	/// shooters spawn a bullet.
	/// </summary>
	public void AttackMotionStart() {
		if(attackFlag) {			
			if(status.attackKind == 1 || status.attackKind == 2 || status.attackKind == 3) {		//近距離攻撃のみの敵、回復の敵、ガードの敵の時
				if(!status.died) {
					attackTargetCtr.DamageCal(this.gameObject, status);

					AbnormalGive();
				}
			}
			else if(status.attackKind == 10 || status.attackKind == 11) {		//射撃攻撃の敵のとき
				commonController.soundEffectController.CurrentSePlay("se_ene_shoot1");

				Vector3 createpos		= transform.position;
				GameObject GunBullet	= commonController.effectController.CommonEffectPlay("Gun2",
				                                                                          createpos,
				                                                                          new Vector3(0f,0f,0f),
				                                                                          new Vector3(0f,0f,0f));

				UnitAtkTrigger first_trigger	= GunBullet.transform.GetComponent<UnitAtkTrigger>();
				// The bullet's trigger is told its owner and attack kind.
				first_trigger.useObject			= this.gameObject;
				first_trigger.useStatus			= status;
				first_trigger.attackKind		= status.attackKind;

				Vector3 gun_euler;
				if(attackTarget == null) {
					// With no target the bullet flies toward -z at 200 and is rolled 180 degrees.
					GunBullet.rigidbody.velocity	= new Vector3(0.0f,0f,-1f).normalized * 200f;
					gun_euler						= new Vector3(0f, 0f, 180f);
					GunBullet.transform.eulerAngles	= gun_euler;
				}
				else {
					Vector3 attackTarget_direction	= (attackTarget.transform.position - transform.position).normalized;
					GunBullet.rigidbody.velocity	= attackTarget_direction * 200f;
					
					Vector3 gun_direction			= attackTarget.transform.position - transform.position;
					// Multiplies the z part by sin(tilt), so the sprite angle matches the
					// foreshortened view; with a 30 degree tilt, z is halved before the look
					// rotation is taken.
					gun_direction.z					= gun_direction.z / (1f / Mathf.Sin((cameraRot.x) * Mathf.Deg2Rad));
					gun_direction					= gun_direction.normalized;
					
					Quaternion gun_qualternion		= Quaternion.LookRotation(gun_direction);
					gun_euler						= gun_qualternion.eulerAngles;
					// The yaw of that direction becomes a roll about z, with x and y cleared, to
					// turn the flat sprite.
					gun_euler.z						= (- gun_euler.y);
					gun_euler.x						= 0f;
					gun_euler.y						= 0f;
					GunBullet.transform.eulerAngles	= gun_euler;
				}
			}
		}
	}

	/// <summary>
	/// Frees the next swing and returns the animator to idle, then gives a boss a chance to queue
	/// its skill.
	/// </summary>
	public void AttackMotionEnd() {
		MotionEnd								= true;
		AnimatorSetInteger("Attack", 0);
		SkillUseJudge();
	}

	/// <summary>
	/// Keeps at most one cooldown coroutine. Stopping it sets the field to null, and the searches
	/// check that null to decide whether to start a fresh cooldown.
	/// </summary>
	void AttackWaitOffCoroutineSelect(bool start, float delay) {
		if(start) {
			if(attackWaitOffCoroutine != null) StopCoroutine( attackWaitOffCoroutine );
			attackWaitOffCoroutine		= AttackWaitOff(delay);
			StartCoroutine( attackWaitOffCoroutine );
		}
		else {
			if(attackWaitOffCoroutine != null) StopCoroutine( attackWaitOffCoroutine );
			attackWaitOffCoroutine		= null;
		}
	}
	
	IEnumerator AttackWaitOff(float atk_delay) {
		yield return new WaitForSeconds(atk_delay);
		attackWait		= false;
	}

	/// <summary>
	/// Public attack start: it halts the unit and sets attackWait, so the first swing waits the
	/// given delay.
	/// </summary>
	public void AttackOn(int pattern, float delay) {
		//アタックターゲットがいるならばアクションを起こすために止める。
		status.attackPattern	= pattern;
		attackFlag				= true;
		attackWait				= true;
		MotionEnd				= true;
		
		moveVelocity			= new Vector3(0f, 0f, 0f).normalized;
		rigidbody.velocity		= moveVelocity;

		AttackWaitOffCoroutineSelect(true, delay);
	}

	/// <summary>
	/// Restores the search box that a damage search may have widened and cancels any pending
	/// cooldown.
	/// </summary>
	public void AttackOff() {
		attackWait				= false;

		searchRange[0]			= searchRangeOrigin[0] + status.size[0];
		searchRange[1]			= searchRangeOrigin[1] + status.size[1];
		searchRange[2]			= searchRangeOrigin[2] + status.size[2];
		searchRange[3]			= searchRangeOrigin[3] + status.size[3];

		AttackWaitOffCoroutineSelect(false, 0f);
	}

	/// <summary>
	/// searchPos is the position plus a 0.1-length facing vector times RotationToSpeed(200, yaw).
	/// Facing -z (yaw 180) with a 30 degree tilt gives 0.1 * 400 = 40 units toward -z; the sideways
	/// shift is clamped to ±10.
	/// </summary>
	private void AttackSearchPosCheck() {
		Vector3 euler_speed				= transform.rotation.eulerAngles;
		Vector3 r_vector				= RotationToVelocity(euler_speed.y);
		Vector3 search_relative_speed	= Vector3.zero;
		float relative_speed			= RotationToSpeed(searchCenter, euler_speed.y);
		search_relative_speed			= r_vector * relative_speed;

		searchPos						= transform.position;
		if(search_relative_speed.x > 10f) {
			search_relative_speed.x		= 10f;
		}
		else if(search_relative_speed.x < -10f) {
			search_relative_speed.x		= -10f;
		}
		searchPos.x						+= search_relative_speed.x;
		searchPos.z						+= search_relative_speed.z;

		GameObject rangeTest			= GameObject.Find("RangeTest");
	}

	private void AttackTargetPositionSearch() {
		if(damageSearch) {
			// When the attacker is further sideways than the base extent of 10, both x extents
			// grow to reach it; for example, 18 units away gives 18.5.
			float one_damageRange		= Mathf.Abs(searchPos.x - attackRoot.transform.position.x);
			if(one_damageRange > searchRangeOrigin[0]) {
				searchRange[0]				= one_damageRange+0.5f;
				searchRange[1]				= one_damageRange+0.5f;
			}
		}
		// Returns the player found in the box around searchPos, or null.
		attackTarget				= unitController.PlayerExistPositionCheck(searchPos, searchRange);
		if(attackTarget != null) {
			attackTargetCtr			= attackTarget.transform.GetComponent<PlayerController>();
			attackTargetStatus		= attackTarget.transform.GetComponent<CharacterStatus>();
			if(!attackTargetStatus.died) {
				//ターゲットの方向を向かせて、停止
				moveVelocity				= new Vector3(0f,0f,0f).normalized;
				rigidbody.velocity			= moveVelocity;
				
				Vector3 target_direction	= (attackTarget.transform.position - transform.position).normalized;
				target_direction.y			= 0f;
				ChangeRotation(target_direction);

				//停止位置を調節する
				int now_line					= unitController.EnemyExistCoordsCheck(this.gameObject);

				Vector3 pos						= transform.position;
				if(now_line == 3)				{	//右に立っている時
					pos.x						-= unitController.overLapThre;
					pos.z						+= unitController.overLapThre;

				}			
				else if(now_line == 1)			{	//左に立っている時
					pos.x						-= unitController.overLapThre;
				}
				else if(now_line == 2)			{	//前に立っている時
					pos.z						+= unitController.overLapThre;
				}
			
					
				transform.position				= pos;
				
				//固定する
				RigidPosRotFix(1);
				rigidbody.drag				= 100f;

				//押し出しのサークルを作る
				repelBody.transform.localScale	= new Vector3(0.1f,0.1f,0.1f);
				repelBody.SetActive(true);
				repelBodyExpandCoroutineSelect(true);

				//近距離攻撃に設定して攻撃開始
				status.attackPattern			= 1;
				attackFlag						= true;
				// A fresh cooldown using status.Delay starts only if no cooldown reference is
				// held, so an attack already counting down is not restarted.
				if(attackWaitOffCoroutine == null) {
					attackWait						= true;
					MotionEnd						= true;
					AttackWaitOffCoroutineSelect(true, status.Delay);
				}
			}
		}
		else if(damageSearch) {
			//指定した範囲に味方がいなかったとき移動を再開させる
			moveFlag					= false;
		}
		damageSearch					= false;

	}

	/// <summary>
	/// Acts only while there is no locked target; line occupancy is checked only inside shootThre.
	/// </summary>
	private void AttackTargetLineSearch() {
		//射撃を使うsttatusの時だけラインサーチを行う
		//ライン探索
		bool shootEnable			= false;
		if(transform.position.z <= shootThre) {
			shootEnable				= unitController.PlayerExistLineCheck(this.gameObject, status);
		}
		
		
		//アタックターゲットがいないならば
		if(attackTarget == null) {
			//攻撃開始
			if(attackFlag) {
				// While attacking, an empty line unlocks the body, stops the attack and cooldown,
				// and resumes walking; an occupied line keeps the unit facing -z.
				if(!shootEnable) {
					//固定する
					RigidPosRotFix(0);
					rigidbody.drag				= 0f;
					repelBodyExpandCoroutineSelect(false);
					repelBody.SetActive(false);

					attackFlag					= false;
					attackWait					= false;
					moveFlag					= false;
					AttackWaitOffCoroutineSelect(false, 0f);
				}
				else {
					ChangeRotation(new Vector3(0f,0f,-1f));
				}
			}
			else {
				// While not attacking, an occupied line plants the unit facing -z and starts a
				// shooting attack.
				if(shootEnable) {
					//動きをその場に止める
					moveVelocity				= new Vector3(0f,0f,0f).normalized;
					rigidbody.velocity			= moveVelocity;

					ChangeRotation(new Vector3(0f,0f,-1f));

					//固定する
					RigidPosRotFix(1);
					rigidbody.drag				= 100f;

					//押し出しのサークルを作る
					repelBody.transform.localScale	= new Vector3(0.1f,0.1f,0.1f);
					repelBody.SetActive(true);
					repelBodyExpandCoroutineSelect(true);

					//近距離攻撃に設定して攻撃開始
					status.attackPattern			= 1;
					attackFlag						= true;
					if(attackWaitOffCoroutine == null) {
						attackWait						= true;
						MotionEnd						= true;
						AttackWaitOffCoroutineSelect(true, status.Delay);
					}
				}
				else {
					//指定した範囲に味方がいなかったとき移動を再開させる
					moveFlag					= false;
				}
			}


		}
	}

	/// <summary>
	/// Reaction to being hit: turn toward attackRoot first, because AttackSearchPosCheck projects
	/// searchPos along the new facing before the search.
	/// </summary>
	private void AttackTargetDamageSearch() {
		Vector3 euler_speed				= transform.rotation.eulerAngles;

		Vector3 target_direction	= (attackRoot.transform.position - transform.position).normalized;
		target_direction.y			= 0f;
		
		ChangeRotation(target_direction);

		//ターゲットの方向を向かせて、停止
		moveVelocity				= new Vector3(0f,0f,0f).normalized;
		rigidbody.velocity			= moveVelocity;
		

		damageSearch				= true;
		AttackSearchPosCheck();
		AttackTargetPositionSearch();
		
	}

	/// <summary>
	/// Checks every player slot; any living player whose target is this enemy makes it turn and
	/// search. If several match, the last one sets attackRoot. Returns whether any matched.
	/// </summary>
	bool AttackTargetAttemptingSearch() {
		bool ret	= false;

		for(int i = 0; i < unitController.unitMaxNum; i++) {
			if(unitController.playerController[i].attackTarget != null) {
				if(!unitController.playerStatus[i].died) {
					if(unitController.playerController[i].attackTarget == this.gameObject) {
						//ターゲットの方向を向かせて、停止
						ret						= true;

						Vector3 target_direction	= (unitController.player[i].transform.position - transform.position).normalized;
						target_direction.y			= 0f;
						
						ChangeRotation(target_direction);
						moveVelocity				= new Vector3(0f,0f,0f).normalized;
						rigidbody.velocity			= moveVelocity;

						attackRoot					= unitController.player[i];

						damageSearch				= true;
						AttackSearchPosCheck();
						AttackTargetPositionSearch();
					}
				}
			}
		}


		return ret;
	}

	bool AttackTargetCheck() {
		bool endFlag			= false;
		bool enable				= true;
		float plus_range		= 0f;

		if(attackTarget != null) {
			// When the target lies toward -z of the enemy, the -z edge of the box is extended by
			// 30; with searchPos z 100 and extent 25, the lower bound moves from 75 to 45.
			if(transform.position.z > attackTarget.transform.position.z) {
				plus_range						= 30f;
			}
		}
		// Heal pattern 2 and shooters with no target skip the box test and keep attacking.
		if(status.attackKind == 2) {
			if(status.attackPattern == 2) {
				endFlag			= true;
				enable			= false;
			}
		}
		if(status.attackKind == 10 || status.attackKind == 11) {
			if(attackTarget == null) {
				endFlag			= true;
				enable			= false;
			}
		}

		if(enable) {
			if(attackTarget != null) {
				//ソート済みのリストから範囲内にあるユニットのオブジェクトを持ってくる。
				if(attackTarget.transform.position.x >= searchPos.x - searchRange[0]) {
					if(attackTarget.transform.position.x <= searchPos.x + searchRange[1]) {
						if(attackTarget.transform.position.z <= searchPos.z + searchRange[2]) {
							if(attackTarget.transform.position.z >= searchPos.z - (searchRange[3] + plus_range)) {
								//アタックターゲットはロックしておき、前方の判定でそのままロックしておくか使わずに探索させる
								endFlag			= true;
							}
						}
					}
				}
			}

		}
		// Losing the target clears the attack and target and relaunches movement.
		if(!endFlag) {
			attackFlag				= false;
			attackTarget			= null;
			moveFlag				= false;
		}

		return endFlag;
	}

	private void HealMotionStart() {
		unitController.EnemyHealAction(status);
	}

	private void HealMotionEnd() {
		MotionEnd					= true;
		AnimatorSetInteger("Attack", 0);
	}

	/// <summary>
	/// Asks UnitController whether an enemy to heal lies within healRange of this position.
	/// </summary>
	bool HealTargetPositionSearch() {
		bool ret			= unitController.EnemyExistPositionHealCheck(transform.position, healRange);
		return ret;
	}

	private void GuardMotionStart() {

	}

	/// <summary>
	/// Returns to idle only if the guard motion (3) is still set, so a motion chosen in the
	/// meantime is not overwritten.
	/// </summary>
	private void GuardMotionEnd() {
		int next_motion			= animator.GetInteger("Attack");
		if(next_motion == 3) {
			AnimatorSetInteger("Attack", 0);
		}
	}

	#endregion

	#region スキルアクション
	
	/// <summary>
	/// Boss-only chance, rolled through RandomCal(skillRate), to queue the skill. Skill 9 ends by
	/// applying ailment 110 (see SkillMotionEnd), so it is not rolled while 110 is already in a
	/// slot.
	/// </summary>
	private void SkillUseJudge() {
		if(boss) {
			if(unitController.RandomCal(status.skillRate)) {
				if(status.skillID != 9) {
					skillFlag			= true;
				}
				else {
					//氷耐性を持っているときは使わない
					bool use_skill9		= true;
					for(int i = 0; i < status.abnormal.Length; i++) { 
						if(status.abnormal[i] == 110) {
							use_skill9	= false;
						}
					}
					if(use_skill9) {
						skillFlag		= true;
					}
				}
			}
		}
	}

	private void SkillActionSelect() {
		AnimatorSetInteger("Attack", 10);
	}

	private void SkillMotionStart() {
		GameObject skill_effect;
		UnitSkillController skill_ctr;
		ParticleSystem skill_particle;
		
		// The effect name comes from the skill ID; skillID 10 gives "Skill10".
		string skill_name	= "Skill" + status.skillID;
		
		if(!skillMotion) {
			skillMotion		= true;

			if(status.skillKind == 1) {			//ビーム攻撃

				// The yaw is folded into -180..180, and a magnitude in (90, 180] counts as facing
				// -z; yaw 200 becomes -160, magnitude 160, so direction 2.
				Vector3 trans			= transform.eulerAngles;
				int direction			= 1;
				if(trans.y >= 180f) {
					trans.y				-= 360f;
				}
				int degree	= (int)Mathf.Abs(trans.y);
				if(degree > 90f && degree <= 180) {
					direction	= 2;
				}

				// The beam is centred at x 0 and y 0 at the enemy's z, 30 toward -z when facing
				// down the field, otherwise 50 toward +z.
				Vector3 skill_pos		= transform.position;
				skill_pos.x				= 0f;
				skill_pos.y				= 0f;
				if(direction == 2) {
					skill_pos.z				-= 30f;
				}
				else {
					skill_pos.z				+= 50f;
				}
				
				skill_effect			= commonController.effectController.SkillEffectPlay(skill_name, skill_pos,
				                                                                        new Vector3(0f,0f,0f),
				                                                                        new Vector3(0f,0f,0f));
				if(skill_effect != null) {
					if(direction == 2) {
						Vector3 skill_euler		= new Vector3(0f, 180f, 0f);
						skill_effect.transform.eulerAngles	= skill_euler;
					}
					else {
						Vector3 skill_euler		= new Vector3(0f, 0f, 0f);
						skill_effect.transform.eulerAngles	= skill_euler;
					}


					skill_ctr					= skill_effect.transform.GetComponent<UnitSkillController>();
					skill_ctr.unit				= this.gameObject;
					skill_ctr.unitStatus		= status;
					// The effect's UnitSkillController is told its owner and status and is reset
					// to its not-started state.
					skill_ctr.skillStart		= false;
					skill_ctr.effectApearNum	= 0;
				}
				else {

				}
			}
			else if(status.skillKind == 10) {	//広範囲攻撃

				skill_effect			= commonController.effectController.SkillEffectPlay(skill_name, 
				                                                               transform.position,
				                                                               new Vector3(0f,0f,0f),
				                                                               new Vector3(0f,0f,0f));
				if(skill_effect != null) {
					skill_ctr					= skill_effect.transform.GetComponent<UnitSkillController>();
					skill_ctr.unit				= this.gameObject;
					skill_ctr.unitStatus		= status;
					skill_ctr.skillStart		= false;
					skill_ctr.effectApearNum	= 0;
				}

			}
			else if(status.skillKind == 11) {	//突き飛ばし広範囲攻撃

				Vector3 skill_pos		= transform.position;
				
				skill_effect			= commonController.effectController.SkillEffectPlay(skill_name, skill_pos,
				                                                                        new Vector3(0f,0f,0f),
				                                                                        new Vector3(0f,0f,0f));
				if(skill_effect != null) {
					skill_ctr					= skill_effect.transform.GetComponent<UnitSkillController>();
					skill_ctr.unit				= this.gameObject;
					skill_ctr.unitStatus		= status;
					skill_ctr.skillStart		= false;
					skill_ctr.effectApearNum	= 0;
				}
			}
			else if(status.skillKind == 20) {	//高速かつ遠距離攻撃

				skill_effect			= commonController.effectController.SkillEffectPlay(skill_name, 
				                                                               transform.position,
				                                                               new Vector3(0f,0f,0f),
				                                                               new Vector3(0f,0f,0f));

				skill_ctr				= skill_effect.transform.GetComponent<UnitSkillController>();
				skill_particle			= skill_effect.transform.GetComponent<ParticleSystem>();
				skill_ctr.unit			= this.gameObject;
				skill_ctr.unitStatus	= status;
				skill_ctr.skillStart	= false;
				
				Vector3 trans			= transform.eulerAngles;
				Vector3 direction		= RotationToVelocity(trans.y);
				// The projectile skill moves along the facing direction at 300.
				skill_effect.rigidbody.velocity		= direction.normalized * 300f;
			}
			else if(status.skillKind == 30) {	//ランダム攻撃

				// UnitController fills skillAttackTarget with up to status.skillNum players, and
				// the coroutine then strikes them one by one.
				unitController.PlayerExistRandomCheck(enemyController, status.skillNum);

				skillEffectCoroutineSelect(true, skill_name, 0.15f);
			}
			else if(status.skillKind == 40) {	//全体攻撃

				//スキルエルアのエフェクトを流し込む
				skill_effect			= commonController.effectController.SkillEffectPlay(skill_name,
				                                                               transform.position,
				                                                               new Vector3(0f,0f,0f),
				                                                               new Vector3(0f,0f,0f));
				// The effect is moved to x 0 and z 0, keeping the enemy's y.
				Vector3 skill_pos		= transform.position;
				skill_pos.x				= 0f;
				skill_pos.z				= 0f;
				if(skill_effect != null) {
					skill_ctr					= skill_effect.transform.GetComponent<UnitSkillController>();
					skill_ctr.unit				= this.gameObject;
					skill_ctr.unitStatus		= status;
					skill_ctr.skillStart		= false;
					skill_effect.transform.position		= skill_pos;
				}

				//すべての味方の座標を探索して、リストに追加していく
				unitController.PlayerExistAllCheck(enemyController);

				//攻撃の処理
				for(int i = 0; i < skillAttackTarget.Length; i++) {					
					// Each collected player takes Power as raw damage through Damage, may catch
					// fire (ailment 2) on a skillRate roll, and its slots are emptied for the next
					// use.
					if(skillAttackTarget[i] != null) {
						skillAttackTargetCtr[i].Damage(status.Power);
						if(unitController.RandomCal(status.skillRate)) {
							skillAttackTargetCtr[i].ChangeAbnormal(2);
						}
						skillAttackTarget[i]	= null;
						skillAttackTargetCtr[i]	= null;
						skillAttackTargetStatus[i]	= null;
					}
				}
			}
			else {
				//スキルがない奴
				skillStart		= false;
				skillFlag		= false;
			}
		}
	}
	
	/// <summary>
	/// Clears the skill latches and returns to idle; skill 9 then gives the boss ailment 110, and
	/// an attack in progress gets a fresh ActWait cooldown.
	/// </summary>
	private void SkillMotionEnd() {
		skillFlag		= false;
		skillStart		= false;
		skillMotion		= false;

		AnimatorSetInteger("Attack", 0);

		//スキルフォルムチェンジの場合は解除するスキルを設定する
		if(status.skillID == 9) {
			ChangeAbnormal(110);
		}
		//攻撃中か
		if(attackFlag) {
			attackWait				= true;
			MotionEnd				= true;
			AttackWaitOffCoroutineSelect(true, status.ActWait);
		}
	}

	/// <summary>
	/// Keeps a single running skill-effect coroutine; a restart stops the previous one.
	/// </summary>
	void skillEffectCoroutineSelect(bool start, string skillName, float delay) {
		if(start) {
			if(skillEffectCoroutine != null) StopCoroutine( skillEffectCoroutine );
			skillEffectCoroutine			= skillEffectStart(skillName, delay);
			StartCoroutine( skillEffectCoroutine );
		}
		else {

		}
	}

	/// <summary>
	/// Plays an arrow at the caster, waits 0.2 s, then for each collected target spawns the effect
	/// 40 units toward +z with y mirrored, waits 0.1 s, applies DamageCal and pins the effect to
	/// the target. The pause per target adds up to delay, for example 0.1 + 0.05 for a delay of
	/// 0.15.
	/// </summary>
	IEnumerator skillEffectStart(string skillName, float delay) {
		Vector3 skill_pos			= transform.position;
		//弓びーむランダム
		//矢の方向だけ向けてその場に出す
		GameObject skillEffect		= commonController.effectController.CommonEffectPlay("Arrow1", 
		                                                                          skill_pos,
		                                                                          new Vector3(0f,0f,0f),
		                                                                          new Vector3(0f,0f,0f));
		yield return new WaitForSeconds(0.2f);
		for(int i = 0; i < skillAttackTarget.Length; i++) {					
			if(skillAttackTarget[i] != null) {
				skill_pos							= skillAttackTarget[i].transform.position;
				skill_pos.y							= -skill_pos.y;
				skill_pos.z							+= 40f;
				skillEffect							= commonController.effectController.SkillEffectPlay(skillName, 
				                                                                                        skill_pos,
				                                                                                        new Vector3(0f,0f,0f),
				                                                                                        new Vector3(0f,0f,0f));
				UnitSkillController skill_ctr		= skillEffect.transform.GetComponent<UnitSkillController>();
				skill_ctr.unit						= this.gameObject;
				skill_ctr.unitStatus				= status;
				skill_ctr.skillStart				= false;
				yield return new WaitForSeconds(0.1f);

				skillAttackTargetCtr[i].DamageCal(this.gameObject, status);

				bool child_enable					= true;
				// Uses the target's first free or inactive effect slot, so the effect follows that
				// player.
				for(int child = 0; child < skillAttackTargetCtr[i].myEffect.Length; child++) {
					if(child_enable) {
						if(skillAttackTargetCtr[i].myEffect[child] == null || !skillAttackTargetCtr[i].myEffect[child].activeSelf) {
							child_enable						= false;
							skillAttackTargetCtr[i].myEffect[child]			= skillEffect;
							skillAttackTargetCtr[i].myEffectOffset[child,0]	= 0;
							skillAttackTargetCtr[i].myEffectOffset[child,1]	= skill_pos.y;
							skillAttackTargetCtr[i].myEffectOffset[child,2]	= 40f;
						}
					}
				}
				yield return new WaitForSeconds(delay - 0.1f);
			}
		}
	}

	#endregion

	#region 死亡アクション
	
	/// <summary>
	/// Runs every frame while died: it clears ailments (which also restores Power and Speed and
	/// stops their coroutines), disables the collider so no further hits land, and starts the Dead
	/// animation, slowed to half speed on a full wipe.
	/// </summary>
	private void DeadAction() {
		ClearAbnormal();
		AnimatorSetInteger("Attack", 0);
		if(unitController.allKillFlag) {
			animator.speed		= 0.5f;
		}
		gameObject.collider.enabled	= false;
		animator.SetBool("Dead", true);
	}
	
	private void DeadMotionStart() {
	}
	
	/// <summary>
	/// Detaches all attached effects, plays the death sound and a ground effect at y 5 tilted -70
	/// degrees, then schedules removal after 0.1 s.
	/// </summary>
	private void DeadMotionEnd() {
		GameObject UnitDeadGround;
		Vector3 to_euler			= new Vector3(-70f, 0f, 0f);
		Vector3 move_pos			= transform.position;
		move_pos.y					= 5.0f;
		move_pos.z					= move_pos.z;
		
		MyEffectFalse();

		commonController.soundEffectController.CurrentSePlay("se_ded1");
		UnitDeadGround				= commonController.effectController.CommonEffectPlay("DeadEffect",
		                                                              move_pos,
		                                                              new Vector3(0f,0f,0f),
		                                                              new Vector3(0f,0f,0f));

		UnitDeadGround.transform.eulerAngles	= to_euler;

		if(unitController.allKillFlag) { 
			StartCoroutine("EnemyToDustBox", 0.1f);
		}
		else {
			StartCoroutine("EnemyToDustBox", 0.1f);
		}
	}
	
	/// <summary>
	/// Hides the NGUI objects, marks diedFlag, moves the enemy under Dustbox and deactivates it,
	/// which also stops its coroutines.
	/// </summary>
	IEnumerator EnemyToDustBox(float wait) {
		yield return new WaitForSeconds(wait);

		//敵リストから無くす一次処理を行う
		status.falseNguiOBJ();
		status.diedFlag			= true;
		transform.parent		= dustBox.transform;
		gameObject.SetActive(false);

	}
	#endregion

	#region 立つライン処理

	void DecideNowLine() {
		Vector3 my_pos						= transform.position;

		// Each of lanes 0 to 4 spans ±13 around posCoords[i,0]; if x fits none, nowLine keeps its
		// old value. For example, x = posCoords[2,0] + 5 gives lane 2.
		for(int i = 0; i < 5; i++) {
			if(transform.position.x >= unitController.posCoords[i, 0] - 13f) {
				if(transform.position.x < unitController.posCoords[i, 0] + 13f) {
					status.nowLine	= i;
				}
			}
		}

		// Wide units also occupy neighbouring lanes: objKind 3 takes ±1 and objKind 5 takes ±1 and
		// ±2. At the field edges these entries can fall outside 0..4, for example -1 for lane 0.
		if(status.objKind >= 2) {
			switch(status.objKind) {
			case 3:
				status.nowLineSub[0]	= status.nowLine - 1;
				status.nowLineSub[1]	= status.nowLine + 1;
				break;
			case 5:
				status.nowLineSub[0]	= status.nowLine - 2;
				status.nowLineSub[1]	= status.nowLine - 1;
				status.nowLineSub[2]	= status.nowLine + 1;
				status.nowLineSub[3]	= status.nowLine + 2;
				break;
			default:
				break;
			}
		}
	}

	#endregion

	#region ダメージ処理

	/// <summary>
	/// Applies raw damage with no guard, critical or minimum rules; the ailment coroutine and the
	/// all-player skill use it. At zero HP it halts the enemy and marks it dead, and ActionSelect
	/// picks that up on the next frame.
	/// </summary>
	public void Damage(int damage) {
		status.HP			-= damage;
		commonController.soundEffectController.CurrentSePlay("se_hit2");
		//スキル演出中は見えなくする
		if(!unitController.skillStartMask.activeSelf) {
			popupDamage.receiveText(damage, transform.position, 0, 0, 50f, 0f);
		}
		//HPバーの変化
		status.HPSliderChange();
		
		if(status.HP <= 0) {
			status.HP			= 0;
			status.SP			= 0;
			
			moveVelocity		= Vector3.zero;
			rigidbody.velocity	= moveVelocity;
			AnimatorSetInteger("Attack", 0);
			AnimatorSetInteger("Move", 0);
			moveFlag			= false;
			attackFlag			= false;

			status.died			= true;
		}
	}

	/// <summary>
	/// Records the attacker for counter-searching. A guard type (kind 3) halves shots and takes
	/// 1.2x from melee kind 1, and a melee type (kind 1) takes 1.2x from shots. Heal-type attackers
	/// deal half, and everything else deals full Power. For example, Power 10 gives 5 against a
	/// guard or 12 against a melee enemy.
	/// </summary>
	public void DamageCal(GameObject player, CharacterStatus playerStatus) {
		attackRoot				= player;
		attackRootStatus		= playerStatus;

		PlayerController target_ctr		= player.transform.GetComponent<PlayerController>();

		if(status.moveKind == 2) 
			ApperBody();

		int condition_number	= 0;

		bool guard_hit			= false;
		bool attack_hit			= false;

		if(status.attackKind == 3) {	//このユニットが近距離攻撃ガードの場合
			if(playerStatus.attackKind == 10 || playerStatus.attackKind == 11) {
				guard_hit		= true;
			}
			else if(playerStatus.attackKind == 1) {
				attack_hit		= true;
			}
		}
		else if(status.attackKind == 1) {
			if(playerStatus.attackKind == 10 || playerStatus.attackKind == 11) {
				attack_hit		= true;
			}
		}

		if(guard_hit) {
			condition_number	= (int)(playerStatus.Power / 2f);

			commonController.soundEffectController.CurrentSePlay("se_guard2");
		}
		else {
			if(playerStatus.attackKind == 2) {	//回復攻撃ならば
				condition_number	= (int)(playerStatus.Power / 2f);
			}
			else {
				condition_number	= playerStatus.Power;
			}

			//被弾音用SE
			if(playerStatus.unitID == 1) {	//セイバー
				commonController.soundEffectController.CurrentSePlay("se_hit1");
			}
			else if(playerStatus.unitID == 2) {	//ウィザード
				commonController.soundEffectController.CurrentSePlay("se_hit2");
			}
			else if(playerStatus.unitID == 3) {	//アサシン
				commonController.soundEffectController.CurrentSePlay("se_hit5");
			}
			else if(playerStatus.unitID == 4) {	//ヒーラー
				commonController.soundEffectController.CurrentSePlay("se_hit2");
			}
			else if(playerStatus.unitID == 5) {	//ブレイダー
				commonController.soundEffectController.CurrentSePlay("se_hit1");
			}
			else if(playerStatus.unitID == 6) {	//ハンター
				commonController.soundEffectController.CurrentSePlay("se_hit3");
			}
			else if(playerStatus.unitID == 7) {	//メイジ
				commonController.soundEffectController.CurrentSePlay("se_hit2");
			}
			else if(playerStatus.unitID == 8) {	//レンジャー
				commonController.soundEffectController.CurrentSePlay("se_hit6");
			}
			else if(playerStatus.unitID == 9) {	//マスター
				commonController.soundEffectController.CurrentSePlay("se_hit4");
			}
			else if(playerStatus.unitID == 10) {	//シーフ
				commonController.soundEffectController.CurrentSePlay("se_hit2");
			}
			else {
				commonController.soundEffectController.CurrentSePlay("se_hit2");
			}
		}

		if(attack_hit) {

			condition_number	= (int)(playerStatus.Power * 1.2f);
		}


		// Damage is at least 1, so a weak or halved hit still counts.
		if(condition_number <= 0) condition_number = 1;

		bool critical_hit		= false;
		// The critical chance is the attacker's Agi * 100 / 130 in integer arithmetic (Agi 65
		// gives 50); a critical multiplies by 1.5 and truncates, so 5 becomes 7. There are no
		// criticals in the tutorial.
		int avoid_critical		= playerStatus.Agi * 100 / 130;
		if(!unitController.tutorialFlag) {
			if(unitController.RandomCal(avoid_critical)) {
				condition_number	= (int)(condition_number * 1.50f);
				critical_hit		= true;
			}
		}

		status.HP			-= condition_number;
		//HPバーの変化
		status.HPSliderChange();
		
		//画像のポップアップ用（別スクリプト）
		//スキル演出中は見えなくする
		if(critical_hit) {
			if(!unitController.skillStartMask.activeSelf) {
				popupDamage.receiveText(condition_number, transform.position, 2, 1, 10f, 20f);
				popUpSplite.receiveText("textCritical", player.transform.position, 0, 2, 10f, 20f);
			}
		}
		else {
			if(!unitController.skillStartMask.activeSelf) {
				if(guard_hit) {
					popupDamage.receiveText(condition_number, transform.position, 5, 0, 10f, 20f);
				}
				else if(attack_hit) {
					popupDamage.receiveText(condition_number, transform.position, 4, 0, 10f, 20f);
				}
				else {
					popupDamage.receiveText(condition_number, transform.position, 0, 0, 10f, 20f);
				}
			}
		}
		
		if(status.HP <= 0) {
			status.HP			= 0;
			status.SP			= 0;
			
			moveVelocity		= new Vector3(0f,0f,0f).normalized;
			rigidbody.velocity	= moveVelocity * status.Speed;

			status.died		= true;

			// A kill grants the attacker SP through its addSPKind[4] entry.
			target_ctr.changeSP(target_ctr.addSPKind[4]);
		}
		else {
			int nowMotion			= animator.GetInteger("Attack");
			// The flinch-guard motion plays only when the enemy is idle, not attacking and not
			// using a skill.
			if(guard_hit && nowMotion == 0 && !attackFlag && !skillFlag) {
				AnimatorSetInteger("Attack", 3);
			}

			//攻撃していないならばノックバックする＆アタックターゲットがいないならば
			if(!attackFlag && attackTarget == null) {

				//アタックターゲットの試行探索があるならば
				if(target_ctr.attackTarget != null) {
					AttackTargetDamageSearch();
				}
				//受けた攻撃が射撃ならば
				else if(playerStatus.attackKind == 10 || playerStatus.attackKind == 11) {
					if(status.attackKind != 3) {
						backDis			= normalBackDis;
						backFlag 		= true;
					}
					
				}
			}
		}
		
	}

	#endregion
	
	#region 回復処理

	/// <summary>
	/// Adds healing, shows it, and then clamps HP to MaxHP.
	/// </summary>
	public void HealCal(int heal) {
		status.HP			+= heal;
		//スキル演出中は見えなくする
		if(!unitController.skillStartMask.activeSelf) {
			popupDamage.receiveText(heal, transform.position, 3, 0, 50f, 0f);
		}
		//HPバーの変化
		status.HPSliderChange();

		if(status.HP > status.MaxHP) {
			status.HP		= status.MaxHP;
		}
	}
	
	#endregion

	#region 向きの変更

	/// <summary>
	/// Faces the given direction but keeps only the yaw, so the body stays upright.
	/// </summary>
	void ChangeRotation(Vector3 velocity) {

		Vector3 vel						= velocity.normalized;
		Quaternion quaternion			= Quaternion.LookRotation(vel);
		transform.rotation				= quaternion;

		Vector3 vec						= transform.eulerAngles;
		vec.x							= 0f; 
		vec.z							= 0f;
		transform.eulerAngles			= vec;
	}

	/// <summary>
	/// Returns a flat facing vector of length 0.1; yaw 90 gives (0.1, 0, 0) and yaw 0 gives (0, 0,
	/// 0.1).
	/// </summary>
	public Vector3 RotationToVelocity(float y_auler) {
		
		
		float per1							= y_auler * Mathf.Deg2Rad;
		float rx							= Mathf.Sin(per1) * 0.1f;
		float rz							= Mathf.Cos(per1) * 0.1f;
		Vector3 r_vector					= new Vector3(rx, 0f, rz);
		
		return r_vector;
	}

	/// <summary>
	/// Moving along z gains speed_base / sin(tilt) and moving along x keeps speed_base, with a
	/// linear blend in between. With a 30 degree tilt and base 10: speed_origin 20, 10/90 per
	/// degree, so yaw 0 or 180 gives 20, yaw 90 or 270 gives 10, and yaw 225 folds to 45 and gives
	/// 15.
	/// </summary>
	public float RotationToSpeed(float speed_base, float y_auler) {
		float speed_origin					= speed_base * (1f / Mathf.Sin((cameraRot.x) * Mathf.Deg2Rad));
		float speedEuler					= (speed_origin - speed_base) / 90f;
		if(y_auler > 90f && y_auler <= 270f) {
			y_auler							-= 180f;
			y_auler							= Mathf.Abs(y_auler);
		}
		else if(y_auler > 270f) {
			y_auler							-= 360f;
			y_auler							= Mathf.Abs(y_auler);
		}
		float speed_relative				= speed_base + (speedEuler * (90f - y_auler));

		return speed_relative;
	}

	/// <summary>
	/// Kind 0 lets the body slide in x and z, kind 1 leaves only z free, kind 2 leaves only x free;
	/// Y and rotation are frozen in all three, and other values change nothing.
	/// </summary>
	void RigidPosRotFix(int fix_kind) {
		switch(fix_kind) {
		case 0:				//*** 回転停止, x.z軸の移動 ***
			rigidbody.constraints		= RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
			break;
		case 1:				//*** 回転停止, X,Y軸の移動停止 ***
			rigidbody.constraints		= RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
			break;
		case 2:				//***すべて回転停止,y,z軸の移動停止
			rigidbody.constraints		= RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
			break;
		default:
			break;
		}
	}

	#endregion

	#region 突き飛ばし

	/// <summary>
	/// Keeps a single growth coroutine; passing false only stops it, and callers hide the body
	/// themselves.
	/// </summary>
	void repelBodyExpandCoroutineSelect(bool start) {
		//範囲攻撃があるならば実行
		if(start) {     
			if( repelBodyExpandCoroutine != null ) StopCoroutine( repelBodyExpandCoroutine );     
			repelBodyExpandCoroutine = RepelBodyExpand();
			StartCoroutine( repelBodyExpandCoroutine );
		}
		else {
			if( repelBodyExpandCoroutine != null ) StopCoroutine( repelBodyExpandCoroutine );
			repelBodyExpandCoroutine = null;		
		}
	}
	
	/// <summary>
	/// Grows the circle by 0.05 after each wait of at least 0.01 s, from 0.1 to 1.0, taking about
	/// 18 steps, and clamps the last step to exactly 1.
	/// </summary>
	IEnumerator RepelBodyExpand() {
		bool roop					= true;
		float min_size				= 0.1f;
		float max_size				= 1.0f;
		float now_size				= 0.1f;
		float add_size				= 0.05f;
		
		repelBody.transform.localScale	= new Vector3(min_size, min_size, min_size);
		while(roop) {
			yield return new WaitForSeconds(0.01f);
			
			now_size					+= add_size;
			repelBody.transform.localScale	= new Vector3(now_size, now_size, now_size);
			if(now_size >= max_size) {
				now_size						= max_size;
				repelBody.transform.localScale	= new Vector3(now_size, now_size, now_size);
				roop								= false;
			}
		}
		
		yield return 0;
	}

	#endregion

	#region 姿隠し

	void ApperBody() {
		if(disappearParts != null) {
			disappearParts.SetActive(true);
			// state 0 marks the body as visible and 1 as hidden.
			status.state				= 0;
		}
	}
	
	void DisapperBody() {
		if(disappearParts != null) {
			disappearParts.SetActive(false);
			status.state				= 1;
		}
	}

	#endregion

	#region 状態異常

	/// <summary>
	/// 攻撃時の状態異常付与です
	/// </summary>
	public void AbnormalGive() {
		// A skill ID above 100 names an ailment to add on hit, for example 102 gives ailment 2 on
		// a skillRate roll. While this enemy has ailment 110, each hit also rolls RandomCal(500)
		// to poison the target.
		if(status.skillID > 100) {
			int ab_num		= status.skillID - 100;
			
			if(unitController.RandomCal(status.skillRate)) {
				attackTargetCtr.ChangeAbnormal(ab_num);
			}
		}

		for(int i = 0; i < status.abnormal.Length; i++) {
			if(status.abnormal[i] == 110) {
				if(unitController.RandomCal(500)) {
					attackTargetCtr.ChangeAbnormal(1);
				}
			}
		}

	}

	/// <summary>
	/// 状態異常を付与します。
	/// </summary>
	/// <param name="ab_number">状態異常番号</param>
	public void ChangeAbnormal(int ab_number) {
		//第一処理
		int ab_empty			= 0;
		// The first empty slot (value 0) is chosen, and one ailment per group is allowed: 1 to 9
		// damage over time, 10 to 19 movement, 110 to 119 resistance. Codes 100 and 101 have no
		// group check. With no free slot, or with the same group present, the call does nothing.
		bool add_ab				= false;
		bool same_ab_ab			= true;

		//チェック
		for(int i = 0; i < status.abnormal.Length; i++) {
			if(status.abnormal[i] == 0 && !add_ab) {
				add_ab			= true;
				ab_empty		= i;
			}

			//同じ種類のすでにある場合は付与できなくする
			if(ab_number >= 1 && ab_number < 10) {
				if(status.abnormal[i] >= 1 && status.abnormal[i] < 10) {
					same_ab_ab		= false;
				}
			}

			//同じ種類のすでにある場合は付与できなくする
			if(ab_number >= 10 && ab_number < 20) {
				if(status.abnormal[i] >= 10 && status.abnormal[i] < 20) {
					same_ab_ab		= false;
				}
			}

			//同じ種類のすでにある場合は付与できなくする
			if(ab_number >= 110 && ab_number < 120) {
				if(status.abnormal[i] >= 110 && status.abnormal[i] < 120) {
					same_ab_ab		= false;
				}
			}
		}

		//敵は状態異常の個数をかなり制限する
		if(add_ab && same_ab_ab) {
			status.abnormal[ab_empty]				= ab_number;

			if(ab_number == 1) {		//毒状態
				// Poison hits for 3% of MaxHP, at least 1, once right away and then every 3 s
				// until 24 s have passed: 8 ticks, so MaxHP 200 loses 6 per tick and 48 in all.
				status.abnormalDamage[ab_empty]		= (int)(status.MaxHP * 0.03f);
				if(status.abnormalDamage[ab_empty]	<= 0) {
					status.abnormalDamage[ab_empty]	= 1;
				}
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 24f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 3f;				//連続ダメージのディレイ時間

			}
			else if(ab_number == 2) {	//炎上状態
				// Burn hits for 6% of MaxHP every 3 s for 15 s, in 5 ticks; MaxHP 200 loses 12 per
				// tick and 60 in all.
				status.abnormalDamage[ab_empty]		= (int)(status.MaxHP * 0.06f);	//個別のやり方にするので、タイプに入ったデータを参考にする
				if(status.abnormalDamage[ab_empty]	<= 0) {
					status.abnormalDamage[ab_empty]	= 1;
				}
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 15f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 3f;				//連続ダメージのディレイ時間

			}
			else if(ab_number == 10) {	//歩行速度低下
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 30f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 5f;
				// Slow halves the current Speed, and stun sets it to 0; the walk only picks up the
				// new speed when movement is relaunched.
				status.Speed						= status.Speed / 2f;
			}
			else if(ab_number == 11) {	//スタン
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 5f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 5f;
				status.Speed						= 0f;
			}
			else if(ab_number == 100) {	//攻撃力上昇・回復
				status.abnormal[ab_empty]			= 100;
				// A negative damage value is turned into healing by AbnormalEffect: 100 every 3 s
				// for 24 s with code 100, and a single 100 with code 101.
				status.abnormalDamage[ab_empty]		= - 100;			
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 24f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 3f;				//連続ダメージのディレイ時間
			}
			else if(ab_number == 101) {	//戦闘不能回復
				status.abnormal[ab_empty]			= 101;
				status.abnormalDamage[ab_empty]		= - 100;			
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 1f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 1f;				//連続ダメージのディレイ時間
			}
			else if(ab_number == 110) {		//耐性持ち
				status.abnormal[ab_empty]			= 110;
				status.abnormalDamage[ab_empty]		= 0;				
				status.abnormalPassTime[ab_empty]	= 0f;
				status.abnormalTotalTime[ab_empty]	= 10f;				//状態異常が続く時間
				status.abnormalDelay[ab_empty]		= 10f;
				// The resistance form multiplies Power by 1.5 and Speed by 2. Expiry in
				// AbnormalEffect and ClearAbnormal restore both.
				status.Power						= (int)(status.Power * 1.5f);
				status.Speed						= status.Speed * 2f;

				Vector3 ef_pos			= transform.position;
				// The aura is pinned to the body through the first free effect slot and hidden by
				// MyEffectFalseOne after the same 10 s the resistance lasts.
				GameObject ef_obj		= commonController.effectController.EnvironmentEffectPlay("Aura1", ef_pos, new Vector3(0f,0f,0f), new Vector3(0f,0f,0f));
				
				bool child_enable		= true;
				for(int i = 0; i < myEffect.Length; i++) {
					if(child_enable) {
						if(myEffect[i] == null || !myEffect[i].activeSelf) {
							child_enable			= false;
							myEffect[i]				= ef_obj;
							myEffectOffset[i,0]		= 0;
							myEffectOffset[i,1]		= 0;
							myEffectOffset[i,2]		= 0;

							IEnumerator check		= MyEffectFalseOne(i, 10f);
							StartCoroutine( check );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// 状態異常を解除します
	/// </summary>
	public void ClearAbnormal() {
		// Empties every slot, restores the base Power and Speed, and stops each slot's coroutine,
		// which also clears its abnormalFlag.
		for(int i = 0; i < status.abnormal.Length; i++) {
			status.abnormal[i]			= 0;
			
			status.abnormal[i]			= 0;
			status.abnormalDamage[i]	= 0;			
			status.abnormalPassTime[i]	= 0f;
			status.abnormalTotalTime[i]	= 0f;
			status.abnormalDelay[i]		= 0f;
			status.Power				= originPower;
			status.Speed				= originSpeed;

			AbnormalEffectCoroutineSelect(false, i);
		}
	}

	//------*** 状態異常に関する処理 ***-------

	private void AbnormalCheck() {
		//状態異常をチェックして、状態異常処理のコルーチンを起動するかを判断する
		for(int i = 0; i < status.abnormal.Length; i++) {
			// A slot filled by ChangeAbnormal starts its coroutine on the next Update.
			if(status.abnormal[i] != 0 && !abnormalFlag[i]) {
				abnormalFlag[i]				= true;
				AbnormalEffectCoroutineSelect(true, i);
			}
		}		
	}

	/// <summary>
	/// The index is the ailment slot, not the ailment code.
	/// </summary>
	public void AbnormalEffectCoroutineSelect(bool start, int ab_number) {
		if(start) {     
			if(abnormalEffectCoroutine[ab_number] != null) StopCoroutine( abnormalEffectCoroutine[ab_number] );   
			abnormalEffectCoroutine[ab_number]	= AbnormalEffect(ab_number);
			StartCoroutine( abnormalEffectCoroutine[ab_number] );
		}
		else {
			abnormalFlag[ab_number]				= false;
			if(abnormalEffectCoroutine[ab_number] != null) StopCoroutine( abnormalEffectCoroutine[ab_number] );
			abnormalEffectCoroutine[ab_number]	= null;
		}
		
	}
	
	/// <summary>
	/// Each tick spawns the visual for the slot's ailment, shows a text popup on the first tick
	/// (pass time 0), pins the visual to the body, applies damage or healing, waits abnormalDelay
	/// and adds it to the pass time; when the pass time reaches the total, the slot is emptied and
	/// the loop ends.
	/// </summary>
	IEnumerator AbnormalEffect(int ab) {
		bool loop					= true;

		GameObject AbnormalEffect	= null;
		Vector3 effect_offset		= new Vector3(0f,0f,0f);
		while(loop) {
			//エフェクト演出
			Vector3 effect_pos		= transform.position;
			Vector3 effect_auler;

			if(status.abnormal[ab] == 1) {		//poison
				//ポイズン特殊用エフェクト
				effect_offset			= new Vector3(0f, 20f, -60f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;

				AbnormalEffect			= commonController.effectController.CommonEffectPlay("AbPoison", 
				                                                                                  effect_pos,
				                                                                                  new Vector3(0f,0f,0f),
				                                                                                  new Vector3(0f,0f,0f));
				effect_auler			= new Vector3(-70f, 0f, 0f);
				AbnormalEffect.transform.eulerAngles		= effect_auler;
				
				//ポイズン演出用エフェクト
				effect_offset			= new Vector3(0f, 20f, -65f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;
				
				if(status.abnormalPassTime[ab] == 0f) {
					popUpSplite.receiveText("textPoison", transform.position, 0, 2, 10f, 20f);
				}

			}
			else if(status.abnormal[ab] == 2) {		//fire
				effect_offset			= new Vector3(0f, 20f, -60f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;

				AbnormalEffect			= commonController.effectController.CommonEffectPlay("AbBurn", 
				                                                                                  effect_pos,
				                                                                                  new Vector3(0f,0f,0f),
				                                                                                  new Vector3(0f,0f,0f));
				effect_auler			= new Vector3(-70f, 0f, 0f);
				AbnormalEffect.transform.eulerAngles		= effect_auler;
				
				effect_offset			= new Vector3(0f, 20f, -65f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;
				
				if(status.abnormalPassTime[ab] == 0f) {
					popUpSplite.receiveText("textBurn", transform.position, 0, 2, 10f, 20f);
				}
			}
			else if(status.abnormal[ab] == 10) {	//速度遅延

				effect_offset			= new Vector3(0f, 20f, -70f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;

				if(status.abnormalPassTime[ab] == 0f) {
					popUpSplite.receiveText("textSlow", transform.position, 0, 2, 10f, 20f);
					AbnormalEffect			= commonController.effectController.CommonEffectPlay("AbSlow2", 
					                                                                              effect_pos,
					                                                                              new Vector3(0f,0f,0f),
					                                                                              new Vector3(0f,0f,0f));
					effect_auler			= new Vector3(90f, 0f, 0f);
					AbnormalEffect.transform.eulerAngles		= effect_auler;
				}
				else {
					AbnormalEffect			= commonController.effectController.CommonEffectPlay("AbSlow1", 
					                                                                              effect_pos,
					                                                                              new Vector3(0f,0f,0f),
					                                                                              new Vector3(0f,0f,0f));
					effect_auler			= new Vector3(90f, 0f, 0f);
					AbnormalEffect.transform.eulerAngles		= effect_auler;
				}

				//攻撃を開始する状態ならば歩かせる
				if(!attackFlag) {
					moveFlag		= false;
				}
			}
			else if(status.abnormal[ab] == 11) {	//スタン

				effect_offset			= new Vector3(0f, 20f, -40f);
				// These unit IDs get the stun marker 25 units higher, matching the raised HP bar
				// in EnemySliderPosChange.
				if(status.unitID == 1007 || status.unitID == 1009 || status.unitID == 1010 || status.unitID == 1011) {
					effect_offset.y		+= 25f;
				}


				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;
				
				if(status.abnormalPassTime[ab] == 0f) {
					popUpSplite.receiveText("textStun", transform.position, 0, 2, 10f, 20f);
					AbnormalEffect			= commonController.effectController.CommonEffectPlay("AbStun", 
					                                                                                  effect_pos,
					                                                                                  new Vector3(0f,0f,0f),
					                                                                                  new Vector3(0f,0f,0f));
					effect_auler			= new Vector3(-70f, 0f, 0f);
					AbnormalEffect.transform.eulerAngles		= effect_auler;

				}
			}
			else if(status.abnormal[ab] == 100) {	//スキル4
				effect_offset			= new Vector3(0f, 40f, -125f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;

				AbnormalEffect		= commonController.effectController.SkillEffectPlay("Skill3",
				                                                                       effect_pos,
				                                                                       new Vector3(0f,0f,0f),
				                                                                       new Vector3(0f,0f,0f));
				effect_auler			= new Vector3(90f, 0f, 0f);
				AbnormalEffect.transform.eulerAngles		= effect_auler;
			}
			else if(status.abnormal[ab] == 101) {	//戦闘不能回復
				effect_offset			= new Vector3(0f, 40f, -125f);
				effect_pos.y			+= effect_offset.y;
				effect_pos.z			+= effect_offset.z;
				
				AbnormalEffect				= commonController.effectController.SkillEffectPlay("Skill8",
				                                                                              effect_pos,
				                                                                              new Vector3(0f,0f,0f),
				                                                                              new Vector3(0f,0f,0f));
				effect_auler				= new Vector3(90f, 0f, 0f);
				AbnormalEffect.transform.eulerAngles		= effect_auler;
			}

			//エフェクトを親の子にする
			bool child_enable			= true;
			// The first free or inactive slot receives this tick's visual together with the same
			// offset used to place it.
			for(int i = 0; i < myEffect.Length; i++) {
				if(child_enable) {
					if(myEffect[i] == null || !myEffect[i].activeSelf) {
						child_enable			= false;
						myEffect[i]				= AbnormalEffect;
						myEffectOffset[i,0]		= effect_offset.x;
						myEffectOffset[i,1]		= effect_offset.y;
						myEffectOffset[i,2]		= effect_offset.z;
					}
				}
			}

			//状態異常の特殊処理 
			if(status.abnormalDamage[ab] > 0) {	//ダメージが指定されているならば
				//ダメージを与える
				Damage(status.abnormalDamage[ab]);
			}	
			else if(status.abnormalDamage[ab] < 0) {	//ダメージがマイナスで指定されているならば
				//HPを増やす
				HealCal(- status.abnormalDamage[ab]);
			}
				
			yield return new WaitForSeconds(status.abnormalDelay[ab]);
			
			// The pass time grows by the delay after each wait; poison at 3 s reaches 24 after its
			// eighth wait.
			status.abnormalPassTime[ab]	+= status.abnormalDelay[ab];
			if(status.abnormalPassTime[ab]	>= status.abnormalTotalTime[ab]) {
				//状態異常の終了を宣言する
				abnormalFlag[ab]					= false;
				status.abnormal[ab]					= 0;
				status.abnormalDamage[ab]			= 0;			
				status.abnormalPassTime[ab]			= 0f;
				status.abnormalTotalTime[ab]		= 0f;
				status.abnormalDelay[ab]			= 0f;
				// Power and Speed are reset to their origins whenever any ailment expires, even
				// poison or burn, which drops any slow or resistance bonus still active.
				status.Power						= originPower;
				status.Speed						= originSpeed;



				//攻撃を開始する状態ならば歩かせる
				if(!attackFlag) {
					moveFlag						= false;
				}

				// Skill 9 bosses get an end-of-aura effect and sound when the slot expires.
				if(status.skillID == 9) {
					effect_pos				= transform.position;
					effect_pos.z			-= 15f;
					commonController.effectController.CommonEffectPlay("Aura1_End", effect_pos, new Vector3(0f,0f,0f), new Vector3(0f,0f,0f));
					commonController.soundEffectController.CurrentSePlay("se_skill_step_end");
				}
				//エフェクトのインスタンスが残っているならば消す　上記は直接effectを使っているため、念のため
				if(AbnormalEffect		!= null) {
					if(AbnormalEffect.activeSelf) {
						AbnormalEffect.SetActive(false);
					}
				}
				loop						= false;
			}
		}
	}


	#endregion

	#region エネミーHPゲージ

	/// <summary>
	/// Projects the body, or 40 units further along z for the listed IDs, to the screen, moves the
	/// origin to the screen centre, scales by NGUIRatio and lifts by HpBarOffset plus 70; for
	/// example, screen x 960 on a 1280-wide screen gives (960 - 640) * NGUIRatio. After a loss, the
	/// bar is hidden every frame instead.
	/// </summary>
	void EnemySliderPosChange() {
		Vector2 ScreenPos		= Vector2.zero;
		if(!unitController.loseFlag) {
			if(status.HPSlider != null) {
				Vector3 hp_pos			= transform.position;
				if(status.unitID == 1007 || status.unitID == 1009 || status.unitID == 1010 || status.unitID == 1011) {
					hp_pos.z			+= 40f;
				}
				
				ScreenPos						= Camera.main.WorldToScreenPoint(hp_pos);
				status.HPSlider.transform.localPosition	
					= new Vector3((ScreenPos.x - Screen.width * 0.5f) *  commonController.NGUIRatio,  (ScreenPos.y + status.HpBarOffset  - Screen.height * 0.5f)  * commonController.NGUIRatio + 70f, 1f);
			}
		}
		else {
			//NGUIの削除処理
			status.falseNguiOBJ();
		}
	}
	
	void MyEffectCehck() {
		//動いている時だけ動かすポジション処理
		for(int i = 0; i < myEffect.Length; i++) {
			if(myEffect[i] != null) {
				if(myEffect[i].activeSelf) {
					Vector3 ef_pos			= transform.position;
					ef_pos.x				+= myEffectOffset[i,0];
					ef_pos.y				+= myEffectOffset[i,1];
					ef_pos.z				+= myEffectOffset[i,2];
					myEffect[i].transform.position	= ef_pos;
				}
				else {
					// A slot whose effect has been deactivated elsewhere is freed here for reuse.
					myEffect[i]				= null;
				}
			}
		}
	}

	/// <summary>
	/// 紐づきのパーティクルを削除する所です。
	/// </summary>
	private void MyEffectFalse() {
		// Only deactivates; MyEffectCehck empties the slots on the next frame.
		for(int i = 0; i < myEffect.Length; i++) {
			if(myEffect[i] != null) {
				myEffect[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Hides whatever occupies the slot when the wait ends.
	/// </summary>
	IEnumerator MyEffectFalseOne(int ef_number, float wait) {
		yield return new WaitForSeconds(wait);

		myEffect[ef_number].SetActive(false);
	}

	#endregion

	#region Animator操作


	/// <summary>
	/// Writes the parameter only when it changes.
	/// </summary>
	private void AnimatorSetInteger(string parameter, int set) {
		int now_motion			= animator.GetInteger(parameter);
		if(now_motion != set) {
			animator.SetInteger(parameter, set);
		}
	}

	#endregion

	/// <summary>
	/// ユニットのアクションをストップします。
	/// </summary>
	/// <param name="ac">ActionOK</param>
	public void changeActionOK(bool ac) {
		// Stopping halts the body only if it is walking; resuming clears moveFlag so the walk is
		// relaunched with a fresh velocity.
		actionOK		= ac;
		if(!ac) {
			//停止
			if(moveFlag) {
				moveVelocity				= Vector3.zero;
				rigidbody.velocity			= moveVelocity;
			}
		}
		else {
			if(moveFlag) {
				moveFlag					= false;
			}
		}
	}

	/// <summary>
	/// アクションをしてもよいかをチェックします。状態異常のスタン効果を考慮します
	/// </summary>
	public bool ActionOKCheck() {
		// Returns false while any slot holds stun (11).
		bool ok		= true;

		for(int i = 0; i < status.abnormal.Length; i++) {
			if(status.abnormal[i] == 11) {
				ok	= false;
			}
		}

		return ok;
	}

	/// <summary>
	/// ポジションを返します。
	/// </summary>
	public Vector3 GetPosition() {

		return this.transform.position;
	}

	/// <summary>
	/// 自分自身のゲームオブジェクトを返します。
	/// </summary>
	public GameObject GetGameobject() {
		return gameObject;
	}
}
