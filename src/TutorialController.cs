/*
 * Runs the tutorial battle scene. Start collects the HUD widgets from the children of MainPanel,
 * then starts initializeWindow and BattleActive together. initializeWindow waits for the shared
 * CommonController data and loads the stage. It builds the players, the map, one inactive emitter
 * parent per wave and every enemy, then raises the shared readiness flags after the intro talk and
 * fade-in. BattleActive waits on those flags and switches on the next wave's emitter each time the
 * current one has no children left. After the last wave it runs ClearProcess, which saves progress
 * and changes scene; useSkill runs at most one skill cut-in at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialController : MonoBehaviour {
	/// <summary>
	/// Music track numbers handed to musicController.changeMusic.
	/// </summary>
	private const int battleBGM = 2;		// 戦闘BGM

	private const int bossBGM = 3;			// ボス戦BGM

	private const int ClearBGM = 4;		// クリアBGM

	private const int loseBGM = 5;			// 負けBGM

	public float FadeInTime = 1.0f;				// フェードイン時間
																				
	public float FadeOutTime = 1.0f;			// フェードアウト時間

	/// <summary>
	/// Used to find StageBaseData by stageNo and to build the stage resource path, e.g. 1 loads
	/// Stage/StageData1. ClearProcess also compares it with mydata.newStage to decide whether the
	/// clear is a first clear.
	/// </summary>
	public int nowStage = 1;						// 現在のステージ

	/// <summary>
	/// Starts at 0 so the first pass of BattleActive activates wave 1. A value n means
	/// emitterList[n-1] is the live wave.
	/// </summary>
	public int nowWave = 0;							// 現在のウェーブ数

	/// <summary>
	/// Filled from stageData.wave in initializeWindow. CreatePlayer returns false while it is still
	/// 0, so it must be loaded first.
	/// </summary>
	public int totalWave = 0;						// 総ウェーブ数

	public int mapNo = 1;								// マップ番号

	/// <summary>
	/// Grows in BackKeyWatch only while mainReady is true and waveClear is false. It is stored as
	/// ClearTime on a first clear.
	/// </summary>
	public float nowTime = 0;						//　経過時間

	/// <summary>
	/// True during the pause between waves and after the last one. It stops the clock in
	/// BackKeyWatch and blocks useSkill.
	/// </summary>
	public bool waveClear = false;			//　ウェーブクリア

	/// <summary>
	/// Shifts every spawn position taken from the stage data (see CreateEnemy).
	/// </summary>
	public Vector3 enemyOffset	= new Vector3(0.0f,0.0f, 0.0f);	// 位置補正値

	/// <summary>
	/// Unit Ids to field, in slot order. CreatePlayer skips zero, negative and repeated Ids.
	/// </summary>
	public List<int> useUnit = new List<int> {1,2,3,4,5};		// 使用ユニットリスト

	public bool cutInEnable = true;			// SKILL詠唱有無

	/// <summary>
	/// Filled per slot by CreatePlayer. showSkillWindow searches it by skill Id and skips null
	/// slots.
	/// </summary>
	public GameDataList.SkillData[] skillData = new GameDataList.SkillData[5];		// スキルデータ
  
  /// <summary>
  /// Delay between consecutive enemy spawns in CreateEnemy. With 0 or less, every enemy is placed
  /// without yielding.
  /// </summary>
  public float createEnemyWait = 0.0f;			// 敵生成までにかかる待ち時間

	/// <summary>
	/// Portraits indexed by slot. A null entry makes skillCutInStart skip the cut-in.
	/// </summary>
	public Texture[] charaTexture = new Texture[5];		// キャラ立ち絵

  /// <summary>
  /// While false, the wave label keeps the text Start gave it.
  /// </summary>
  public bool showWaveNumber = false;			// ウェーブ数表示フラグ

	private GameObject Skill;

  public UISprite waveSplite;	// ウェーブ数表示スプライト

	private UILabel waveNumLabel;

  private UILabel scoreLabel;		// スコアラベル

  private UITweenControl scoreTweenControl;

  private UILabel timeLabel;		// タイムラベル

  private UILabel shotLabel;		// ファイア数

	[SerializeField]private CutInEffect cutInEffect;		// カットイン演出

	[SerializeField]private UITexture cutInImage;		// カットインキャラ画像

	[SerializeField]private UITexture CharaShadow;		// キャラ影

	[SerializeField]private UITexture BgImage;		// 背景画像

	[SerializeField]private UISprite cutInText;		// スキル名

	[SerializeField]private UISprite NameShadow;		// スキル名影

  /// <summary>
  /// Non-null while a skill cut-in runs. useSkill refuses new skills until skillCutInStart clears
  /// it.
  /// </summary>
  private IEnumerator cutInCoroutine;		// スキルカットインコルーチン

  /// <summary>
  /// Selects which UIRoot/Telop/CutIN object ChangeCutIN binds. At 0 or less, the serialized
  /// references are left as they are.
  /// </summary>
  [SerializeField]private int CutInNo = 3;		// カットイン番号

	[SerializeField]private ParticleSystem useSkillParticle;

	private GameObject PlayerSliderRoot;

	private GameObject UnitSliderPrefab;

	private GameObject mainPanel;

	private GameObject mapObj;

	[SerializeField]
	private UISprite PauseSprite;

	private GameObject PauseIcon;

	[SerializeField]
	private UISprite FastSprite;

	private GameObject FastIcon;

  /// <summary>
  /// Kept so BattleMoviePlay can stop a running talk before starting another.
  /// </summary>
  private IEnumerator CoroutineMoviePlay = null;		//	ムービー開始用

  /// <summary>
  /// Non-null while the win sequence is pending, which stops BattleEnd from starting it twice.
  /// </summary>
  private IEnumerator commonCoroutine = null;			// 共通コルーチン用

	private UISprite skillBox;

	private UITexture charaIcon;

	private UILabel skillName;

	private ButtonMessenger skillBtnMsg;

	private GameObject skillNameShadow;

	private List<GameDataList.UnitData> setUnitList = new List<GameDataList.UnitData>();		// 設定ユニットリスト

	private GameObject EnemySliderRoot;

	private GameObject EnemySliderPrefab;

	private Dictionary<string,GameObject> skillList = new Dictionary<string, GameObject>();		// Effect CACHE

	private UnitController unitController;

	private TalkController talkController;

	public GameDataList.StageList StageBaseData;

	private GameDataList.StageData stageData;

	/// <summary>
	/// One inactive parent per wave, at index wave-1. BattleActive treats a parent with no children
	/// as a finished wave, so a wave ends once every enemy under it has left its children.
	/// </summary>
	public IList<GameObject> emitterList = new List<GameObject>();	// エミッターリスト

	/// <summary>
	/// Enemy prefab lookup by ObjName, so a repeated enemy type is loaded once during CreateEnemy.
	/// </summary>
	private Dictionary<string,GameObject> enemyObjChache = new Dictionary<string, GameObject>();

	//初期化処理
	void Start () {
		talkController = gameObject.GetComponent<TalkController>();
		
		mainPanel = GameObject.Find("UIRoot/MainPanel");

		// Widgets are found by child name. A child that is missing leaves its field null, and the
		// methods below expect these fields to be set.
		if(mainPanel != null){
		  foreach(Transform child in mainPanel.transform){
				switch(child.name){//Scene
					case "Score" :
						scoreLabel = child.GetComponent<UILabel>();
				    scoreTweenControl = child.GetComponent<UITweenControl>();
				    scoreLabel.text = "0";
				  break;
					case "Time" :
				    timeLabel = child.GetComponent<UILabel>();
				  break;
					case "ShotNum" :				
				    shotLabel = child.GetComponent<UILabel>();
				  break;
					case "WaveNum" :				
				    waveNumLabel = child.GetComponent<UILabel>();
						// Initial text. BattleActive replaces it only when showWaveNumber is set.
						waveNumLabel.text = "WAVE 1/2";
				  break;
					case "SkillWindow" :				
						GameObject SkillRoot = child.gameObject;
						foreach(Transform childSkillPanel in SkillRoot.transform){
							switch(childSkillPanel.name){
								case "CharaPanel" :		
									charaIcon = childSkillPanel.FindChild("CharaIcon").GetComponent<UITexture>();
								  break;
								case "SkillName" :		
									skillName = childSkillPanel.GetComponent<UILabel>();
								  break;
								case "Btn0" :		
									skillBtnMsg = childSkillPanel.GetComponent<ButtonMessenger>();
									skillBox = childSkillPanel.GetComponent<UISprite>();
								  break;
								case "BtnShadow" :		
									skillNameShadow = childSkillPanel.gameObject;
								  break;
							}
						}
				  break;
					case "PlayerSlider" :				
						PlayerSliderRoot = child.gameObject;
				  break;
					case "EnemySlider" :				
						EnemySliderRoot = child.gameObject;
				  break;
					case "PauseBtn" :				
						// A sprite assigned in the inspector takes priority, and the button's own
						// sprite is the fallback.
						if(PauseSprite == null){			//なければリセット
							PauseSprite = child.GetComponent<UISprite>();
						}
					  PauseIcon = child.gameObject;
				  break;
					case "FastBtn" :				
						if(FastSprite == null){			//なければリセット
							FastSprite = child.GetComponent<UISprite>();
						}
					  FastIcon = child.gameObject;
				  break;
				}
			}
			// Binds the cut-in widgets for the current CutInNo without advancing it. This runs
			// only when MainPanel was found.
			ChangeCutIN(false);
		}
		
		// Cleared before the coroutines start, so BattleActive and BackKeyWatch hold until
		// initializeWindow has finished.
		CommonController.Instance.mainReady = false;

		StartCoroutine(initializeWindow());

		// BattleActive starts now but spins on mainReady and movieReady, so waves begin only after
		// initializeWindow sets both.
		StartCoroutine(BattleActive());
	}

	//初期化はCoroutineで
	private IEnumerator initializeWindow(){
		// Polls each frame until the shared controller has its data loaded, because everything
		// below reads from it.
		while(!CommonController.Instance.commonReady){
			yield return 0;
		}

    //Questのデータを取得する
    StageBaseData = CommonController.Instance.questList.stageList.Find(x => x.stageNo == nowStage);
	
		// totalWaveはstageDataから取得する
    stageData = CommonController.Instance.dataManager.ParamLoadResources<GameDataList.StageData>(new GameDataList.StageData(),"Stage/StageData"+nowStage);
		if(stageData==null){
      Garvevik.Debug.LogError("StageData Empty Tutorial: ");
		}
		// Must be set before CreatePlayer, which fails while totalWave is 0, and before the
		// emitter loop.
		totalWave = stageData.wave;

		// 必要データ作成
		bool resCreatePlayer = CreatePlayer();
		bool reschangeMap = changeMap(mapNo);

		// Emitter作成
		GameObject emitter = GameObject.Find("Emitter");
		GameObject newEmitter = null;
	  // Creates emitterChild1..emitterChildN under the scene's Emitter object, all inactive. For
	  // example, totalWave 2 gives two entries: index 0 for wave 1 and index 1 for wave 2.
	  for (int i = 1; i <= totalWave; i ++) {
			newEmitter = new GameObject("emitterChild"+i);
			newEmitter.SetActive(false);
			newEmitter.transform.parent = emitter.transform;
			emitterList.Add(newEmitter);
		}

		// Only logs. Setup continues whatever the result.
		if((resCreatePlayer && reschangeMap) == false || emitter == null || StageBaseData == null){
			Garvevik.Debug.Log("CheckData Error!!");
		}

		// 敵生成
		StartCoroutine(CreateEnemy(1));

    CommonController.Instance.effectController.initializeSkillData();

    CommonController.Instance.musicController.changeMusic(battleBGM,0);

		//　出撃ボイス再生
    yield return StartCoroutine(talkController.movieSet(1,3,false));
		while(! talkController.ready){
		    yield return 0;
		}

		CommonController.Instance.resourcesUnload();
		// The pause and speed buttons start disabled. BattleActive enables them at wave 1 only for
		// returning players.
		MainButtonToggle(false);

    yield return StartCoroutine(CommonController.Instance.windowController.fade.FadeIn(FadeInTime,true));

    yield return new WaitForSeconds(1.0f);

    // These flags release BattleActive, BackKeyWatch and skill input. They are set only after the
    // fade-in and a one-second hold.
    CommonController.Instance.mainReady = true;		// 準備完了フラグ

    CommonController.Instance.movieReady = true;		//ムービー完了

    CommonController.Instance.inputEnable = true;		//全ボタン有効

		// The clear time counts for everyone; the back key works only for players who have
		// already progressed past the first clear.
		StartCoroutine(BackKeyWatch(CommonController.Instance.mydata.Lap > 0 || CommonController.Instance.mydata.newStage > 1));
	}

	//	ウィンドウ切り替え
	public void WindowChange(int openNumber){
		// Window numbers outside SceneWindows are ignored.
		if(CommonController.Instance.windowController.SceneWindows.Length <= openNumber ){
			return;
		}

	  int nowWindow = CommonController.Instance.windowController.ActiveWindowNumber;
	  // A value below 99 is treated as an open window. Asking for the window that is already open
	  // closes it, restores input and stops; asking for a different one closes the current window
	  // first.
	  if(nowWindow < 99) {		//なんらかの障害物があったら
	    if(nowWindow != openNumber){
	      CommonController.Instance.windowController.WindowClosing(nowWindow,false,true,true);
	    } else {
	      CommonController.Instance.windowController.WindowClosing(nowWindow,true,true,true);
	      CommonController.Instance.inputEnable = true;
				return;
	    }
	  }
	  // A window opens only once mainReady is set, and opening it turns inputEnable off. The
	  // toggle path above turns it back on.
	  if((nowWindow != openNumber) && CommonController.Instance.mainReady){
			CommonController.Instance.windowController.WindowOpening(openNumber,true,true,true);
	    CommonController.Instance.inputEnable = false;
	  }
	}

	//----------------------
	//ウェーブ進行
	private IEnumerator BattleActive(){
    // Each frame, when the current wave's emitter has no children left, the next emitter is
    // activated. With totalWave 2, the first pass sets nowWave 1 and activates index 0; when index
    // 0 empties, nowWave becomes 2 and index 1 activates; when index 1 empties, the clear branch
    // runs.
    while(totalWave >= nowWave){
			while(!CommonController.Instance.mainReady || !CommonController.Instance.movieReady){
				yield return 0;
			}
			// nowWave 0 is the initial state and needs no emptiness check.
			if (nowWave == 0 || emitterList[nowWave - 1].transform.childCount == 0) {
				if (totalWave > nowWave) {
					if (nowWave > 0) {
						// Marks the gap between waves so the clock stops and skills are blocked
						// during the half-second transition.
						waveClear = true;
					}
					nowWave ++;

					if (nowWave > 1) {
						yield return new WaitForSeconds(0.5f);

						// 戦場の追加エフェクトを消す
						CommonController.Instance.effectController.DisableEffect(0);
						// nowWave has already been incremented, so index nowWave-2 is the wave
						// just cleared and nowWave-1 is the next one.
						emitterList[nowWave - 2].SetActive(false);

						// 敵スライダーを消す
						NGUITools.SetActiveChildren(EnemySliderRoot,false);
						foreach(Transform child in emitterList[nowWave - 1].transform){
							child.GetComponent<CharacterStatus>().activeNguiOBJ();
						}

            if (showWaveNumber) {
              // WAVE数表示
              waveNumLabel.text = "WAVE "+nowWave.ToString() +  "/" + totalWave.ToString();
            }
					} else if (nowWave == 1) {
						//１ウェーブ目On

            if(CommonController.Instance.mydata.Lap > 0 || CommonController.Instance.mydata.newStage > 1 ){
              MainButtonToggle(true);
            }
					}
					// 次のウェーブを有効化
					emitterList[nowWave - 1].SetActive(true);

					waveClear = false;
				} else {
					// 勝利
					waveClear = true;
					// Waits for ClearProcess, which ends by changing scene, and then ends this
					// loop.
					yield return StartCoroutine(ClearProcess ());
					yield break;
				}
			}
			yield return 0;
		}
	}

	//---------------------------
	//　バックボタン検索
	IEnumerator BackKeyWatch (bool backKey) {
		while (true) {
			while(!CommonController.Instance.mainReady || waveClear){
				yield return 0;
			}
			// Time.deltaTime is scaled, so at timeScale 2 one real second adds two seconds to the
			// clear time.
			nowTime += Time.deltaTime;

			// Escape opens window 0 through WindowChange only when backKey allows it and no window
			// is showing. GetKey stays true on every frame the key is held.
			if (backKey && Input.GetKey(KeyCode.Escape)){
				if (CommonController.Instance.windowController.windowActive == false) {
					WindowChange(0);
				}
	    }
			yield return 0;
	  }
	}
	
	//---------------------------
	//　戦闘終了
	public void BattleEnd(){
	  if(commonCoroutine == null){
      commonCoroutine = BattleEndSlow();
		  StartCoroutine (BattleEndSlow ());
			MainButtonToggle(false);
		}
	}

	//　戦勝演出
	IEnumerator BattleEndSlow(){
    // Undoes any speed-up before the win sequence, then polls every 0.2 scaled seconds for
    // unitController.winStart.
    Time.timeScale = CommonController.Instance.InitialTimeScale;
		while(!unitController.winStart){
			yield return new WaitForSeconds(0.2f);
		}
		mainPanel.SetActive(false);
    CommonController.Instance.musicController.changeMusic(ClearBGM, 0.1f);
		yield return new WaitForSeconds(1.0f);
		CommonController.Instance.effectController.DisableEffect(0);
	  // Clearing this lets BattleEnd run again.
	  commonCoroutine = null;
	}

	//　ムービー再生
	public void BattleMoviePlay(int endCount){
    // Stopping the previous run keeps only one talk sequence active.
    if(CoroutineMoviePlay != null){
      StopCoroutine(CoroutineMoviePlay);
    }
    CoroutineMoviePlay = BattleMovieStart(endCount);
    StartCoroutine(CoroutineMoviePlay);
	}

	//　ムービー再生
	private IEnumerator BattleMovieStart(int endCount){
    // Waits until the talk window is ready, runs the talk up to endCount and waits for it to
    // finish. movieReady is set one second later, which releases BattleActive.
    if(talkController != null){
      while(!talkController.ready){
        yield return 0;
      }
      talkController.TalkStart(endCount);
      while(!talkController.finish){
        yield return 0;
      }
    } else {
      Garvevik.Debug.Log("talkController EMPTY");
    }
    yield return new WaitForSeconds(1.0f);
		CommonController.Instance.movieReady = true;

	}

	//　会話ウィンドウのオンオフ
	public void EnableMovie(bool Flag){
		talkController.EnableWindow(Flag);
	}

//---------------------------
//　プレイヤー生成
  private bool CreatePlayer () {
	  // This also fails when it is called before totalWave has been loaded.
	  if(totalWave == 0){
	  	Garvevik.Debug.Log("mapSection Empty");
      return false;
    }

		GameObject gameObjects = GameObject.Find("Unit");
    GameObject playerObject = null;

    //	パーティ設定
    if(unitController == null){
	  	unitController = gameObjects.GetComponent<UnitController>();
		}

		string CloneSkillName;
		GameDataList.UnitData tmpData = null;

		//　設定ユニットIDをユニットリストから取得
		IList<int> uses = new List<int>();
		// Builds setUnitList from useUnit in order, skipping non-positive Ids and repeats. Ids not
		// found in unitList are dropped but still count as used. Example: {1,0,1,3} gives slots
		// for Id 1 and Id 3.
		for(int ix = 0 ; ix < useUnit.Count ; ix ++){
			if(useUnit[ix] > 0 && !uses.Contains(useUnit[ix])){
				tmpData = CommonController.Instance.unitList.unitData.Find(x => x.Id == useUnit[ix]);
				if( tmpData != null){
					setUnitList.Add(tmpData);
				}	
				uses.Add(useUnit[ix]);
			}
		}

		if(setUnitList.Count > 0){
			// Index i of setUnitList is also the index into player, playerStatus, charaTexture and
			// skillData. A missing prefab leaves that slot empty without shifting the later ones.
			for(int i = 0 ; i < setUnitList.Count ; i++){
				playerObject = CommonController.Instance.dataManager.LoadGameObjectResources("Player/Prefabs/player"+setUnitList[i].Id);
				if(playerObject != null){
			    unitController.player[i] = Instantiate(playerObject) as GameObject;
			    unitController.player[i].transform.parent = gameObjects.transform;
			    unitController.playerController[i] = unitController.player[i].GetComponent<PlayerController>();
			    unitController.playerStatus[i] = unitController.player[i].GetComponent<CharacterStatus>();
			    unitController.playerStatus[i].Lv = setUnitList[i].Lv;
			    // The unit Id doubles as the skill Id, which useSkill and the cut-in use to pick
			    // the skill and its name sprite.
			    unitController.playerStatus[i].skillID = setUnitList[i].Id;
					unitController.playerStatus[i].statusInitialize();

					charaTexture[i] = CommonController.Instance.dataManager.LoadTextureResources("Texture/Player/player" + setUnitList[i].Id );

					CloneSkillName = "SkillData" + setUnitList[i].Id;
					// For example, unit Id 3 loads Skill/Status/SkillData3.
					skillData[i] = CommonController.Instance.dataManager.ParamLoadResources<GameDataList.SkillData>(new GameDataList.SkillData(),"Skill/Status/"+CloneSkillName);

					CreateSkillEffect(setUnitList[i].Id);

  				// The slider prefab is loaded once and reused for every slot.
  				if(UnitSliderPrefab == null){
						UnitSliderPrefab = CommonController.Instance.dataManager.LoadGameObjectResources("Player/Prefabs/UnitSlider");
					}
					GameObject CloneSlider = NGUITools.AddChild (PlayerSliderRoot, UnitSliderPrefab);
					if (CloneSlider != null) {
						CloneSlider.transform.localScale = new Vector2 (0.8f, 0.8f);
						CloneSlider.transform.localPosition = new Vector3 (0, 500, 0);
						unitController.playerStatus [i].HPSlider = CloneSlider.GetComponent<UISlider> ();

						string tgtSprite;
						foreach( Transform child in CloneSlider.transform) {				
              if(child.name == "SkillBar"){
						    unitController.playerStatus[i].SPSlider = child.GetComponent<UISprite>();
              } else if(child.name == "TypeIcon"){
								  tgtSprite = string.Empty;
                // Maps unit Ids to type icons in pairs; for example, Id 8 shows typeIcon2. Any
                // other Id keeps the prefab's sprite.
                if(setUnitList[i].Id == 1 || setUnitList[i].Id == 6){
								  tgtSprite = "typeIcon1";
                } else if(setUnitList[i].Id == 3 || setUnitList[i].Id == 8){
								  tgtSprite = "typeIcon2";
                } else if(setUnitList[i].Id == 5 || setUnitList[i].Id == 9){
								  tgtSprite = "typeIcon3";
                } else if(setUnitList[i].Id == 4 || setUnitList[i].Id == 7){
								  tgtSprite = "typeIcon10";
                } else if(setUnitList[i].Id == 2 || setUnitList[i].Id == 10){
								  tgtSprite = "typeIcon11";
                } 
								if(! string.IsNullOrEmpty(tgtSprite)){
                  child.GetComponent<UISprite>().spriteName = tgtSprite;
								}
              }
					  }
					}	
					//--------------------------
				} else {
			    Garvevik.Debug.LogError("***************************playerObject Empty!");
				}
	    }
	  } else {
      Garvevik.Debug.Log("***************************setUnitList Empty!");
	  }

    // This runs even when no unit was created, and the method still returns true in that case.
    unitController.PlayerSetPos();

    return true;
  }

	//--------------------------
	//　敵生成
  private IEnumerator CreateEnemy (int waveNo) {
	  if(totalWave < waveNo){
	  	Garvevik.Debug.Log("mapSection no:" + waveNo +"Empty");
      yield break;
    }
		string findObjName = null;
		if (stageData.enemyData.Count > 0){
			//  敵追加
			for (int i = 0; i < stageData.enemyData.Count; i ++ ) {
			  GameObject enemyPrefab = null;
			  Vector3 createPosition = Vector3.zero;
			  GameObject CloneObj;
			  CharacterStatus enemyStatus = null;
			  UISlider CloneSlider = null;

				findObjName = stageData.enemyData[i].ObjName;
				// ObjName is both the cache key and the prefab name under Enemy/Prefabs. Failed
				// loads are not cached, so the load is retried for the next entry with the same
				// name.
				if(enemyObjChache.ContainsKey(findObjName)){
					enemyPrefab = enemyObjChache[findObjName];
				} else {
					enemyPrefab = CommonController.Instance.dataManager.LoadGameObjectResources("Enemy/Prefabs/"+stageData.enemyData[i].ObjName);
					if(enemyPrefab != null){
						enemyObjChache[findObjName] = enemyPrefab;
					}
				}
				// Entries whose wave is above the emitter count are skipped; with two emitters, a
				// wave 3 entry never spawns.
				if(enemyPrefab != null && emitterList.Count >= stageData.enemyData[i].wave){
			    createPosition =  new Vector3(stageData.enemyData[i].offsetX,stageData.enemyData[i].offsetY,stageData.enemyData[i].offsetZ);
					createPosition += enemyOffset;
			    // X and Z come from the stage offsets plus enemyOffset, but Y is forced to the
			    // prefab's own height, so the Y of enemyOffset has no effect.
			    createPosition.y = enemyPrefab.transform.position.y;
			    // Keeps the prefab's X and Z rotation and replaces only the yaw with angleY.
			    CloneObj = Instantiate(enemyPrefab,createPosition,Quaternion.Euler(new Vector3(enemyPrefab.transform.eulerAngles.x,stageData.enemyData[i].angleY,enemyPrefab.transform.eulerAngles.z))) as GameObject;
			    enemyStatus = CloneObj.GetComponent<CharacterStatus>();
					if(enemyStatus != null){
			      CloneObj.transform.parent = emitterList[stageData.enemyData[i].wave - 1].transform;
			      enemyStatus.Lv = stageData.enemyData[i].lv;
						enemyStatus.statusInitialize();
						CloneSlider = CreateEnemySlider();
						if(CloneSlider != null){
			      	enemyStatus.HPSlider = CloneSlider;
						}
					} else {
			      // Objects without CharacterStatus are deactivated and left unparented, so they
			      // never count toward a wave's enemies.
			      CloneObj.SetActive(false);
					}
					if(createEnemyWait > 0){
						yield return new WaitForSeconds(createEnemyWait);
					}
				}
		  }
			// The cache is dropped once every entry has been placed.
			enemyObjChache = null;
		}
	  yield break;
  }

//---------------------------スキル関係
	private void CreateSkillEffect (int skillID) {
    // Loads the Skill<Id> prefab only when the shared SkillEffectList has no entry with that name,
    // so each effect is added to the list once.
    string findObjName = "Skill"+skillID;
	  GameObject cachedSkill = null;
	  List<GameObject> skillCache = CommonController.Instance.effectController.SkillEffectList;
	  if(skillCache.Count > 0){
		  cachedSkill  = skillCache.Find(x => x.name == findObjName);
	  }
    if(cachedSkill == null){
			GameObject skillObj = CommonController.Instance.dataManager.LoadGameObjectResources("Skill/Prefabs/"+findObjName);
      if(skillObj != null){
  			CommonController.Instance.effectController.SkillEffectList.Add (skillObj);
      }
		}
  }

	// マップ変更
	private bool changeMap(int mapNumber){
		bool result = false;
		// Destroys the previous map instance before spawning the next, so only one map exists.
		if(mapObj != null){
			Destroy(mapObj);
		}
		GameObject mapPrefab = (GameObject) Resources.Load("Map/Prefabs/map"+mapNumber);	
		if(mapPrefab != null){
		  mapObj = Instantiate(mapPrefab) as GameObject;
			result = true;
		} else {
			Garvevik.Debug.Log("Map/Prefabs/map"+mapNumber+ "Empty");
		}
		return result;
	}

	//スキルボタン
	public void useSkill(int number){
		// Only one cut-in runs at a time. skillCutInStart clears cutInCoroutine when it ends.
		if(cutInCoroutine == null && !waveClear){
		  // Every condition must hold. SkillActionReceive comes last, so the player controller is
		  // asked only after every other check has passed, since && stops at the first false.
		  if(unitController.playerStatus[number].skillID > 0 &&
		     unitController.playerStatus[number].SkillAble() &&
			   cutInEffect != null &&
         cutInEnable &&
			   CommonController.Instance.inputEnable &&
			   unitController.playerController[number].SkillActionReceive(unitController.playerStatus[number].skillID)){
		    // The skill button stays disabled until showSkillWindow enables it again for a unit
		    // with full SP.
		    skillBox.spriteName = "skillBox_OFF";
		    skillBtnMsg.collider.enabled = false;
        CommonController.Instance.soundEffectController.CommonSePlay("se_startskill1");
		    skillNameShadow.SetActive(true);
		    cutInCoroutine = skillCutInStart(number);
		    StartCoroutine(cutInCoroutine);
		  }
		}
	}
	//スキルカットインまとめ
	IEnumerator skillCutInStart(int number){

		// Without a portrait the cut-in is skipped and the skill goes on at once.
		if(charaTexture.Length <= number || charaTexture[number] == null){
			unitController.playerController[number].skillCutInEnd = true;
			skillNameShadow.SetActive(false);
			cutInCoroutine = null;
			yield break;
		}
		// The skill Id picks both name sprites; skill Id 2 shows SkillName2.
		int seikeiChara = unitController.playerStatus[number].skillID;
    cutInText.spriteName = "SkillName" + seikeiChara;
		NameShadow.spriteName =  "SkillName" + seikeiChara;
    cutInImage.mainTexture = charaTexture[number];
    CharaShadow.mainTexture = charaTexture[number];
    BgImage.mainTexture = charaTexture[number];
		CharaShadow.alpha = 0.6f;

		// Waits for the skill particle to finish so the cut-in does not overlap it.
		while(useSkillParticle.isPlaying){
			yield return 0;
		}

      //スキルカットイン再生開始
      yield return StartCoroutine(cutInEffect.CutInAnim(seikeiChara));

      // スキル発動直前の別のウィンドウがあったら待ちたい
      if(CommonController.Instance.windowController.ActiveWindowNumber != 99){
        while( CommonController.Instance.windowController.ActiveWindowNumber != 99){
          yield return 0;
        }
      }
      CommonController.Instance.windowController.GameUnPause();

      // These are the same three steps as the early exit: signal the player controller, hide the
      // name shadow, and free cutInCoroutine for the next useSkill.
      unitController.playerController[number].skillCutInEnd = true;
      skillNameShadow.SetActive(false);
			cutInCoroutine = null;
	}

	/// <summary>
	/// With close set, window 13 is hidden only if the HUD is up and that window is showing.
	/// Otherwise the button is enabled only at full SP. The icon, name and button value are
	/// refreshed only when the slot's portrait differs from the one shown, and window 13 is shown
	/// in both cases.
	/// </summary>
	public void showSkillWindow(int number , bool close){
		if(close){
		  if(mainPanel.activeSelf && CommonController.Instance.windowController.SceneWindows[13].activeSelf){
		    CommonController.Instance.windowController.ObjectHidden(13,false,true,false);
		  }
		} else {
		  if(unitController.playerStatus[number].SP >= unitController.playerStatus[number].MaxSP){
		    skillBox.spriteName = "skillBox_ON";
		    skillBtnMsg.collider.enabled = true;
		  } else {
		    skillBox.spriteName = "skillBox_OFF";
		    skillBtnMsg.collider.enabled = false;
		  }
		  if(charaIcon.mainTexture != charaTexture[number]){
				string skillNameText = string.Empty;
				charaIcon.mainTexture = charaTexture[number];
        // Looks up the skill name by Id across all slots. With no match, the name is empty.
        for(int i = 0 ; i < skillData.Length ; i ++){
					if(skillData[i] != null && skillData[i].Id == unitController.playerStatus[number].skillID){
						skillNameText = skillData[i].skillName;
						break;
					}
				}
				skillName.text = skillNameText;
		    skillBtnMsg.sendValue = number.ToString();
		    CommonController.Instance.windowController.ObjectShow(13,false,true,false);
		  } else {
				if(!CommonController.Instance.windowController.SceneWindows[13].activeSelf){
				  CommonController.Instance.windowController.ObjectShow(13,false,true,false);
			  }
			}
		}
	}

	//敵スライダー発生
	public UISlider CreateEnemySlider(){
		// Reuses and reactivates the first inactive child of EnemySliderRoot, so sliders hidden
		// between waves are recycled. A new one is created from the prefab only when none is free,
		// and null is returned when the root is missing.
		UISlider hpSlider = null;

		if(EnemySliderRoot != null){		
			GameObject CloneSlider = null;
			bool enableCache = true;
			if(EnemySliderPrefab == null){
				EnemySliderPrefab = CommonController.Instance.dataManager.LoadGameObjectResources("Enemy/Prefabs/EnemySlider");
			}
			if(enableCache){		//SliderObjectを使い回す
			  foreach( Transform child in EnemySliderRoot.transform) {
					if(! child.gameObject.activeSelf){
			      CloneSlider = child.gameObject;
						child.gameObject.SetActive(true);
						break;
					}
			  }
			}
			if(CloneSlider == null){
			  CloneSlider = NGUITools.AddChild (EnemySliderRoot, EnemySliderPrefab);
				enableCache = false;
			}
			if(CloneSlider != null){
				CloneSlider.transform.localScale = new Vector2(0.8f,0.8f);
				CloneSlider.transform.localPosition = new Vector3(0,500,0);
				hpSlider = CloneSlider.GetComponent<UISlider>();
			}
		}
		return hpSlider;
	}
	//---------------------------

	public void SetStarSE(){
    CommonController.Instance.soundEffectController.CommonSePlay("se_result_star1");
	}

	//　クリア演出
	IEnumerator ClearProcess(){
		// Does nothing when mainReady is already off.
		if(!CommonController.Instance.mainReady){
			yield break;
		}

		CommonController.Instance.musicController.fadeOut(0,1);

    bool NewQuest = false;

		// A clear only counts as new when this stage is the player's newest one. NewQuest decides
		// what is saved and which scene follows.
		if(nowStage == CommonController.Instance.mydata.newStage){
      NewQuest = true;
		}

		while(!unitController.winFlag){
			yield return 0;
		}

    CommonController.Instance.musicController.changeMusic(ClearBGM,0.5f);

		// Stops nowTime from growing, so the recorded clear time ends here.
		CommonController.Instance.mainReady = false;

		NGUITools.SetActive(waveNumLabel.gameObject,false);

    CommonController.Instance.windowController.ObjectShow(5,false,true,false);
    yield return new WaitForSeconds(3.0f);
    CommonController.Instance.windowController.loading.SetActive(true);

    AchieveManager.Instance.CompleteAchievement("TUTORIAL");
    // Save failures are only logged, and the flow continues.
    if(!CommonController.Instance.dataManager.DataSave<GameDataList.AchieveList>(CommonController.Instance.achieveList)){
    	Garvevik.Debug.Log("achieveList SaveError! ");
    }
    CommonController.Instance.saveAchieve = false;

    // On a first clear, newStage advances to 2 and the record under key "1" gets the clear time
    // with all three flags set. Existing values are overwritten; otherwise a new entry is added.
    if(NewQuest == true){
		  CommonController.Instance.mydata.newStage = 2;

      if(CommonController.Instance.questScoreList.HIScore.ContainsKey("1")){
        CommonController.Instance.questScoreList.HIScore["1"].ClearTime = nowTime;
        CommonController.Instance.questScoreList.HIScore["1"].inTime = true;
        CommonController.Instance.questScoreList.HIScore["1"].alive = true;
        CommonController.Instance.questScoreList.HIScore["1"].safety = true;
      } else {
        CommonController.Instance.questScoreList.HIScore.Add(
                "1",
                new GameDataList.recordData(){
                  ClearTime = nowTime,
                  inTime = true,
                  alive = true,
                  safety = true,
                }
               );
      }
      if(!CommonController.Instance.dataManager.DataSave<GameDataList.HIScoreList>(CommonController.Instance.questScoreList)){
        Garvevik.Debug.Log("HIScoreList SaveError! ");
      }

      // PlayerPrefs are saved only when the player data was saved successfully.
      if(CommonController.Instance.dataManager.DataSave<GameDataList.MyData>(CommonController.Instance.mydata)) {
        CommonController.Instance.dataManager.SavePlayerPrefs();
      }
    }
    CommonController.Instance.windowController.loading.SetActive(false);
    NGUITools.SetActive(CommonController.Instance.windowController.TouchMark,true);

    // Holds on the result screen until the player taps.
    while(!CommonController.Instance.isTouch()){
    	yield return 0;
    }
    CommonController.Instance.soundEffectController.CommonSePlay("se_tap6");
    CommonController.Instance.windowController.ObjectHidden(5,false,false,false);
    NGUITools.SetActive(CommonController.Instance.windowController.TouchMark,false);
    CommonController.Instance.windowController.GameUnPause();

		if(NewQuest){
	    CommonController.Instance.clearQuest = true;
		}else{
	    CommonController.Instance.clearQuest = false;
		}

    //チュートリアル
    if(NewQuest && ! CommonController.Instance.settingData.growTutorial){
		  Quit("SelectTutorial1");
	  } else {
		  Quit("SelectQuest");
    }
	}

	//　メイン画面ボタンのオンオフ
	private void MainButtonToggle(bool Flg){
	  // Enabled means activeColor with live colliders. Disabled means GrayColor with no colliders,
	  // so the buttons both look and act off.
	  if(Flg){
		  PauseSprite.color = CommonController.Instance.activeColor;
		  PauseIcon.collider.enabled = true;
		  FastSprite.color = CommonController.Instance.activeColor;
		  FastIcon.collider.enabled = true;
		} else {
	    PauseSprite.color = CommonController.Instance.GrayColor;
		  PauseIcon.collider.enabled = false;	
		  FastSprite.color = CommonController.Instance.GrayColor;
		  FastIcon.collider.enabled = false;	
		}
	}

	// 戦場で追加で出てくるやつ
	public void dengerEnable(bool active){
		CommonController.Instance.windowController.SceneWindows[11].SetActive(active);
	}

	//　ゲームスピード変更
	public void changeTimeScale(){
		// Toggles between 1x and 2x. Any speed other than exactly 1, such as the 0.2 slow motion
		// from clearTimeScale, returns to InitialTimeScale. currentTimeScale is kept in step each
		// time.
		if(Time.timeScale == 1){
		  FastSprite.spriteName = "btn_Fast_2";
		  Time.timeScale = 2;
      CommonController.Instance.currentTimeScale = 2;
      CommonController.Instance.soundEffectController.CommonSePlay("se_speed_on1");
		} else {
		  FastSprite.spriteName = "btn_Fast";
		  Time.timeScale = CommonController.Instance.InitialTimeScale;
      CommonController.Instance.currentTimeScale = CommonController.Instance.InitialTimeScale;
      CommonController.Instance.soundEffectController.CommonSePlay("se_speed_off1");
		}
	}

	//クエストリタイア
	private void QuestRetire(){
	  StartCoroutine(RetireProcess());
	}

	/// <summary>
	/// Closes window 0 and holds the battle through mainReady while a yes/no dialog asks to end the
	/// tutorial. A yes with no fade running leaves for SelectQuest; any other answer reopens window
	/// 0 and restores mainReady.
	/// </summary>
	private IEnumerator RetireProcess(){
		string labelText = string.Empty;
		string title = string.Empty;
		CommonController.Instance.windowController.WindowClosing(0,false,false,false);
		CommonController.Instance.mainReady = false;
		title = "確認";
		labelText = "チュートリアルを終了します";
		yield return StartCoroutine(CommonController.Instance.windowController.WindowCont("MiniDecide",labelText,title,false,true));
		if(CommonController.Instance.windowController.decideBtn == "yes" && ! CommonController.Instance.windowController.fade.Fading){
			 Quit("SelectQuest");
		} else {
  		CommonController.Instance.windowController.WindowOpening(0,false,true,false);
		  CommonController.Instance.mainReady = true;
		}
	  yield break;
	}

	//------------------------------
	// TimeScenルール
	public void clearTimeScale(bool slow){
    // Slow mode uses 0.2, so one real second advances the game by 0.2 seconds. currentTimeScale
    // mirrors Time.timeScale.
    if(slow){
			Time.timeScale = 0.2f;
      CommonController.Instance.currentTimeScale = 0.2f;
		} else {
			Time.timeScale = CommonController.Instance.InitialTimeScale;
      CommonController.Instance.currentTimeScale = CommonController.Instance.InitialTimeScale;
		}
	}

	//がめおべら終了
	private void Quit(string scenesName){
	  CommonController.Instance.windowController.WindowClose("0");
		// Returns while a fade is in progress, so a second scene change cannot start. Otherwise it
		// restores normal speed, fades the music and changes scene over FadeOutTime.
		if(CommonController.Instance.windowController.fade.Fading){
      return;
		}
    clearTimeScale(false);
    CommonController.Instance.musicController.fadeOut(0,0.5f);
    CommonController.Instance.omotenashiController.HidePromise();
		StartCoroutine(CommonController.Instance.windowController.changeScene(scenesName,FadeOutTime));
	}

	//がめおべらキャンセル
	private void QuitCancel () {
	}

	//　カットINのタイプを変える
	private void ChangeCutIN(bool changeFlg){
		// With changeFlg set, CutInNo steps through 3..8 and wraps: 7 becomes 8 and 8 becomes 3,
		// while values outside 3..8 stay put. The matching UIRoot/Telop/CutIN<n> object then
		// supplies every cut-in widget; if it is not found, the previous references are kept.
		if(CutInNo > 0){
		if(changeFlg){
      if(CutInNo >= 3 && CutInNo <= 7){
				CutInNo = CutInNo + 1;
      } else if(CutInNo == 8){
				CutInNo = 3;	
			}
    }
		GameObject cutImage = GameObject.Find("UIRoot/Telop/CutIN"+CutInNo);
			if(cutImage != null){

				cutInEffect = cutImage.GetComponent<CutInEffect>();
        cutInEffect.SetSelectNo(CutInNo);
				cutInImage = cutImage.transform.FindChild("Clip/CharaImg").GetComponent<UITexture>();
				CharaShadow = cutImage.transform.FindChild("NamePanel/CharaShadow").GetComponent<UITexture>();
				BgImage = cutImage.transform.FindChild("Clip/bgClip/bg2").GetComponent<UITexture>();
				cutInText = cutImage.transform.FindChild("NamePanel/NameLabel").GetComponent<UISprite>();
				NameShadow = cutImage.transform.FindChild("NamePanel/NameShadow").GetComponent<UISprite>();
			}
		}
    
	}
}
