/*
 * Drives a guided tutorial on top of the quest-selection screen. Start resolves scene references
 * by path and child name. initializeWindow then waits for the shared CommonController, fills stage
 * boxes and quest icons, picks TutorialNumber from saved progress and flags, loads the talk data,
 * collects the pointer tweens and grays out the bottom menu before fading in and setting
 * mainReady. From then on, Update watches windowController.ActiveWindowNumber and, on each change,
 * plays a pointer tween group or starts a talk segment through BattleMoviePlay, whose coroutine
 * sets the next hint once the talk ends. SelectQuest and SelectQuestStart check unlock, party and
 * AP, load stage data and change scene, using mainReady as a lock against repeated taps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// TutorialNumber
// 1 クエスト一覧
// 2 進行度まで

[RequireComponent(typeof(MydataController))]
public class SelectTutorialController : SelectQuestController {

	/// <summary>
	/// Its enableStatus is switched on when tutorial 2 reaches state 3.
	/// </summary>
	[SerializeField] UnitSetController		unitSetController;
	/// <summary>
	/// The guide pointer; its TweenPosition and TweenScale components are indexed by tweenGroup in
	/// the two dictionaries below, and it is hidden whenever the active window changes.
	/// </summary>
	[SerializeField] GameObject				Pointer;
	/// <summary>
	/// Shown when state 4 is reached, hidden on states 6 and 7 and when a quest starts.
	/// </summary>
	[SerializeField] GameObject				Check;
	/// <summary>
	/// Player whose tweenGroup selects the pointer animation: 99, 3, 4 and 41 for screen hints, 90
	/// for the paused wait-input hint.
	/// </summary>
	[SerializeField] UIPlayTween			PointerTween;
	/// <summary>
	/// The last window number Update has reacted to; setting it to 0 makes Update handle the
	/// still-open window again on the next frame, which is how finished talks and SetTutorialState
	/// trigger the next step.
	/// </summary>
	[SerializeField] int					currentTween;
	/// <summary>
	/// Set once the pause wait-input hint has been shown, so Update does not replay it every frame;
	/// nothing in this class clears it.
	/// </summary>
	[SerializeField] bool					isWaitInput;
	/// <summary>
	/// Chosen in initializeWindow; 1 only points at the quest list, while 2 runs the talk sequence
	/// through states 1 to 7.
	/// </summary>
	[SerializeField] int					TutorialNumber;
	/// <summary>
	/// Step within the tutorial, advanced by Update as windows open and by SetTutorialState;
	/// BattleMovieStart reads it after each talk to pick the next hint.
	/// </summary>
	[SerializeField] int					tutorialState = 0;
	[SerializeField] UIPlayTween			TalkTween;
	/// <summary>
	/// Handle to the running BattleMovieStart, so that starting a new talk segment can stop the
	/// previous one.
	/// </summary>
	IEnumerator							CoroutineMoviePlay;
	TalkController					talkController;
	/// <summary>
	/// Keyed by each tween's tweenGroup; Dictionary.Add throws on a repeated key, so each group may
	/// appear only once per component type on Pointer.
	/// </summary>
	Dictionary<int, TweenPosition>	PointerTweenPosArr	= new Dictionary<int, TweenPosition>();
	Dictionary<int, TweenScale>		PointerTweenSizeArr	= new Dictionary<int, TweenScale>();

	/// <summary>
	/// Clears mainReady first, so Update and BackKeyWatch stay idle until initializeWindow
	/// finishes. Each unassigned reference is looked up by a fixed hierarchy path; GameObject.Find
	/// only returns active objects, so these must be active when Start runs.
	/// </summary>
	void Start () {
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
		talkController = GetComponent<TalkController>();

		if (mydataController == null) {
			mydataController = transform.GetComponent<MydataController>();
		}
		
		if (QuestIconRoot == null) {
			QuestIconRoot = GameObject.Find("UIRoot/QuestMap/ScrollPanel");
		}
		
		if (questScrollView == null) {
			questScrollView = GameObject.Find("UIRoot/QuestMap/ScrollPanel").GetComponent<UIScrollView>();
		}
		
		if (StageBoxListRoot == null) {
			StageBoxListRoot = GameObject.Find("UIRoot/SelectQuest/ScrollPanel/UIGrid");
		}
		
		if (uiScrollView == null) {
			uiScrollView = GameObject.Find("UIRoot/SelectQuest/ScrollPanel").GetComponent<UIScrollView>();
		}
		
		if (MissionListRoot == null) {
			MissionListRoot = GameObject.Find("UIRoot/MissionList/ScrollPanel/UIGrid");
		}
		
		if (MissionScrollView == null) {
			MissionScrollView = GameObject.Find("UIRoot/MissionList/ScrollPanel").GetComponent<UIScrollView>();
		}

		if (AreaName == null) {
			AreaName = GameObject.Find("UIRoot/SelectQuest/WindowTitle/WindowTitleLabel").GetComponent<UILabel>();
		}
		
		if (MissionListGrid == null) {
			// Depends on MissionListRoot, so it must come after that lookup.
			MissionListGrid = MissionListRoot.GetComponent<UIGrid>();
		}
		
		// Children of the quest map panel are matched by exact name and any other name is ignored;
		// newMark is shown immediately and repositioned later.
		foreach(Transform child in QuestIconRoot.transform) {
			switch (child.name) {
			case "Map" :
				Map		= child.gameObject;
				break;
			case "QuestList" :
				QuestList	= child.gameObject;
				break;
			case "NewMark" :
				newMark	= child.gameObject;
				NGUITools.SetActive(newMark, true);
				break;
			case "CharaChip" :
				CharaChip	= child.gameObject;
				break;
			case "MapMask" :
				MapMask		= child.gameObject;
				break;
			}
		}
		
		// The buttons are searched only if any of the four is unassigned; GetComponentsInChildren
		// skips inactive children by default, so a hidden button would stay null.
		if (Bottom0 == null || Bottom1 == null || Bottom2 == null || Bottom3 == null) {
			Transform MainPanel = GameObject.Find("UIRoot/MainPanel/BottomMenu").transform;
			if (MainPanel != null) {
				UISprite[] bottonLabel = MainPanel.GetComponentsInChildren<UISprite>();
				foreach(UISprite child in bottonLabel) {
					switch (child.name) {
					case "Btn0" :
						Bottom0 = child;
						break;
					case "Btn1" :
						Bottom1 = child;
						break;
					case "Btn2" :
						Bottom2 = child;
						break;
					case "Btn3" :
						Bottom3 = child;
						break;
					}
				}
			}
		}
		
		// Outside debug mode the debug objects are deactivated; Find needs them active at this
		// point.
		if (!SingletonMonoBehaviour<CommonController>.Instance.debugMode ) {
			GameObject.Find("UIRoot/Debug").SetActive(false);
			GameObject.Find("UIRoot/UnitStatusWindow/info/Debug").SetActive(false);
			GameObject.Find("UIRoot/MissionList/DebugMission").SetActive(false);
		}

		// Both coroutines start together; BackKeyWatch waits for the mainReady that
		// initializeWindow sets at its end.
		StartCoroutine(initializeWindow());
		StartCoroutine(BackKeyWatch());
	}

	/// <summary>
	/// While Escape is held it only sleeps half a second per loop. Otherwise, each frame, an
	/// interactive window that is not fading turns MapMask on and, on window 5, shows StatusBack
	/// with its in-animation; an inactive window calls UnHoldButtom(9).
	/// </summary>
	IEnumerator BackKeyWatch() {
		while (!SingletonMonoBehaviour<CommonController>.Instance.mainReady) { yield return 0; }

		while(true) {
			if (Input.GetKey(KeyCode.Escape)) {
				yield return new WaitForSeconds(0.5f);
			} else {
				if (SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive && !SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading) {
					// 操作可能
					if (!MapMask.activeSelf) {
						MapMask.SetActive(true);
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 5 && !StatusBack.activeSelf) {
						StatusBack.SetActive(true);
						StatusBack.SendMessage("WindowAnim","AnimOn");
					}
				} else if (!SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive) {
					// 操作不可能
					UnHoldButtom(9);

				}
				// Sent on every frame in which StatusBack is active while another window is
				// showing.
				if (StatusBack.activeSelf && SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 5) {
					StatusBack.SendMessage("WindowAnim","AnimOff");
				}
			}
			yield return 0;
		}
	}
	
	/// <summary>
	/// Nothing here runs until commonReady, because every step reads shared data from
	/// CommonController.
	/// </summary>
	IEnumerator initializeWindow() {
		while (!SingletonMonoBehaviour<CommonController>.Instance.commonReady) { yield return 0; }

		// キャラチップの位置を該当クエストに設定
		selectedQuestNo = SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo;
		
		// クエストウィンドウ初期化
		if (StageBoxListRoot != null) {
			StageBoxListRoot.SetActive(true);
			int		boxNumber = 0;
			UILabel[]		labelArr;
			UISprite[]		spriteArr;
			
			StageListGrid = StageBoxListRoot.GetComponent<UIGrid>();
			
			// Grid children must be named with integers, since Convert.ToInt32 throws on other
			// names; indices past the end of stageBoxData are skipped.
			foreach (Transform listchild in StageBoxListRoot.transform) {
				boxNumber  = System.Convert.ToInt32(listchild.name);
				
				if (stageBoxData.Length > boxNumber) {
					stageBoxData[boxNumber].stageBox = listchild.gameObject;
					
					labelArr = listchild.GetComponentsInChildren<UILabel>();
					foreach (UILabel labelchild in labelArr) {
						switch (labelchild.name) {
						case "QuestNo" :
							stageBoxData[boxNumber].stageNo	= labelchild;
							break;
						case "QuestName" :
							stageBoxData[boxNumber].stageName	= labelchild;
							break;
						case "UseAP" :
							stageBoxData[boxNumber].apLabel		= labelchild;
							break;
						case "Preferred" :
							stageBoxData[boxNumber].lvLabel		= labelchild;
							break;
						}
						
						if (stageBoxData[boxNumber].stageName != null &&
						    stageBoxData[boxNumber].apLabel != null && 
						    stageBoxData[boxNumber].newLabel != null && 
						    stageBoxData[boxNumber].clearLabel != null)
							break;
					}
					// Sprites are matched by name in the same way, filling the new and clear
					// markers and the three stars.
					spriteArr = listchild.GetComponentsInChildren<UISprite>();
					foreach (UISprite spritechild in spriteArr) {
						switch (spritechild.name) {
						case "NewLabel":
							stageBoxData[boxNumber].newLabel = spritechild;
							break;
						case "ClearLabel":
							stageBoxData[boxNumber].clearLabel = spritechild;
							break;
						case "Star0":
							stageBoxData[boxNumber].star0 = spritechild;
							break;
						case "Star1":
							stageBoxData[boxNumber].star1 = spritechild;
							break;
						case "Star2":
							stageBoxData[boxNumber].star2 = spritechild;
							break;
						}
					}
				}
				
				labelArr = null;
			}
		}
		
		// Stage 1 is looked up first; only when it is missing does the lookup fall back to the
		// stage before mydata.newStage, for example newStage 5 looks up stage 4. limitQuestNo can
		// only shrink to that stage's quest number.
		GameDataList.StageList newStage = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == 1);
		if (newStage == null) {
			newStage = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage-1);
		}
		
		if (newStage != null && newStage.questNo < limitQuestNo) {
			limitQuestNo = newStage.questNo;
		}
		
		int chkNumber = 0;
		if (QuestList.transform.childCount > 0) {
			
			// The character chip is placed on the icon named 1, plus CharaChipOffset; the first
			// match wins.
			foreach (Transform child in QuestList.transform) {
				if (child.name == "1") {
					CharaChip.transform.localPosition = child.localPosition;
					CharaChip.transform.localPosition += CharaChipOffset;
					break;
				}
			}
			// Icons are named by quest number. With limitQuestNo 3, icons 1 to 3 are shown,
			// newMark sits 80 units above icon 3, and higher numbers are hidden.
			foreach (Transform child in QuestList.transform) {
				chkNumber = System.Convert.ToInt32(child.name);
				if (limitQuestNo >= chkNumber) {
					NGUITools.SetActive(child.gameObject,true);
					if (limitQuestNo == chkNumber && newMark != null) {
						NGUITools.SetActive(newMark, true);
						newMark.transform.localPosition =  new Vector3(child.localPosition.x, child.localPosition.y+80, child.localPosition.z);
					}
				} else {
					child.gameObject.SetActive(false);
				}
			}
		}
		
		MapMove(true);
		SingletonMonoBehaviour<CommonController>.Instance.effectController.initializeUIEffectData();
		
		// Scores are reloaded only when the HIScoreList key exists. Each record adds up to three
		// stars, one each for alive, safety and inTime, onto totalStar, which is not reset here.
		if (PlayerPrefs.HasKey("HIScoreList")) {
			GameDataList.HIScoreList	loadScoreList = SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataLoad<GameDataList.HIScoreList>(SingletonMonoBehaviour<CommonController>.Instance.questScoreList);
			if (loadScoreList != null) {
				SingletonMonoBehaviour<CommonController>.Instance.questScoreList = loadScoreList;
				loadScoreList = null;
				
				foreach (string scorechild in SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.Keys) {
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scorechild].alive) 	{	totalStar++;	}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scorechild].safety) 	{	totalStar++;	}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scorechild].inTime) 	{	totalStar++;	}
				}
			}
		}
		
		// BackKeyWatch reads StatusBack only after mainReady, which is set below, so it is
		// resolved in time.
		if (StatusBack == null) {
			StatusBack = SingletonMonoBehaviour<CommonController>.Instance.mainPanel.transform.FindChild("BgPanel/Bg").gameObject;
		}
		
		DeviceProblem();
		SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(1);
		
		// チュートリアル時の処理呼び出し
		if (SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage == 1 && SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap == 0 && !SingletonMonoBehaviour<CommonController>.Instance.settingData.questTutorial) {
			// Tutorial 1 runs on the first lap at new stage 1 while questTutorial is unset, and
			// tutorial 2 at new stage 2 while growTutorial is unset. Each flag is saved straight
			// away so that its condition fails on later visits.
			TutorialNumber = 1;
			SingletonMonoBehaviour<CommonController>.Instance.settingData.questTutorial = true;
			SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.SettingData>(SingletonMonoBehaviour<CommonController>.Instance.settingData);
		} else if (SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage == 2 && SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap==0 && !SingletonMonoBehaviour<CommonController>.Instance.settingData.growTutorial) {
			TutorialNumber = 2;
			SingletonMonoBehaviour<CommonController>.Instance.settingData.growTutorial = true;
			SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.SettingData>(SingletonMonoBehaviour<CommonController>.Instance.settingData);
			// The movie is awaited and ready is then polled, so the talk data is loaded before
			// anything below uses talkController.
			yield return StartCoroutine(talkController.movieSet(1,12));
			while(!talkController.ready){ yield return 0; }
		} else {
			// Every other case also runs tutorial 2 and marks growTutorial as done.
			TutorialNumber = 2;		// サンプルムービー
			SingletonMonoBehaviour<CommonController>.Instance.settingData.growTutorial = true;
			SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.SettingData>(SingletonMonoBehaviour<CommonController>.Instance.settingData);
			yield return StartCoroutine(talkController.movieSet(1,12));
			while(!talkController.ready){ yield return 0; }
		}
		SingletonMonoBehaviour<CommonController>.Instance.resourcesUnload();
		
		// 誘導ボタン位置セット
		TweenPosition[] getTweenPosition = Pointer.GetComponents<TweenPosition>();
		int Cnt = getTweenPosition.Length;
		if (Cnt > 0) {
			for(int i=0;i<Cnt;i++) {
				// tweenGroup becomes the key, so the lookup of group 99 below needs a
				// TweenPosition with that group on Pointer; otherwise it throws
				// KeyNotFoundException.
				PointerTweenPosArr.Add(getTweenPosition[i].tweenGroup, getTweenPosition[i]);
			}
		}
		TweenScale[] getTweenScale = Pointer.GetComponents<TweenScale>();
		Cnt = getTweenScale.Length;
		if (Cnt > 0) {
			for(int i=0;i<Cnt;i++) {
				PointerTweenSizeArr.Add(getTweenScale[i].tweenGroup,getTweenScale[i]);
			}
		}
		
		// 下部メニュー非表示化
		Bottom0.color					= SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
		Bottom1.color					= SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
		Bottom2.color					= SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
		Bottom3.color					= SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
		// Graying alone would leave the buttons tappable, so the colliders are disabled too;
		// BattleMovieStart re-enables only Bottom1, at state 1.
		Bottom0.collider.enabled	= false;
		Bottom1.collider.enabled	= false;
		Bottom2.collider.enabled	= false;
		Bottom3.collider.enabled	= false;

		if (TutorialNumber == 2) {
			// サンプルストーリーでは選択肢から呼ばれた場合
			PointerTweenPosArr[99].from	= new Vector3(10.0f, -390.0f, 0.0f);
			// Tutorial 2 retargets the group-99 pointer to move from (10,-390) to (0,-400) before
			// it is first played, and turns MapMask on.
			PointerTweenPosArr[99].to	= new Vector3(0.0f, -400.0f, 0.0f);
			MapMask.SetActive(true);
		}
		// The fade is awaited before mainReady is set, so Update does not react to windows during
		// the fade.
		yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.FadeIn(FadeInTime,true));
			
		if (TutorialNumber == 2) {
			TalkTween.Play(true);
		} else {
			TalkTween.gameObject.SetActive(false);
		}
		
		// This releases Update's window tracking and BackKeyWatch.
		SingletonMonoBehaviour<CommonController>.Instance.mainReady	= true;
		
		SingletonMonoBehaviour<CommonController>.Instance.inputEnable = false;
	}
	
	/// <summary>
	/// Moves the bottom menu to y=25 for one specific device model string; an empty or different
	/// model leaves the layout unchanged.
	/// </summary>
	void DeviceProblem() {
		if (!string.IsNullOrEmpty(SingletonMonoBehaviour<CommonController>.Instance.deviceModel)) {
			if (SingletonMonoBehaviour<CommonController>.Instance.deviceModel == "KYOCERA URBANO PROGRESSO") {
				GameObject downMenu = GameObject.Find("UIRoot/MainPanel/BottomMenu");
				if (downMenu != null) {	downMenu.transform.localPosition = new Vector3(0, 25, 0); }
			}
		}
	}

	/// <summary>
	/// Does nothing until commonReady. While mainReady is set, it acts only when the active window
	/// differs from currentTween, so each change is handled once: every pointer tween is disabled,
	/// Pointer is hidden, and the next step is chosen from the window number and tutorialState.
	/// </summary>
	void Update() {
		if (!SingletonMonoBehaviour<CommonController>.Instance.commonReady) { return; }
		
		if (SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != currentTween) {
				// TutorialNumber 1
				// クエスト選択で終了、クエストチェンジ
				// TutorialNumber 2 
				// 単純　statusback 1、戦闘移行
				//       2、ウィンドウタップ誘導
				//       3、戦闘開始誘導
				//       4、戦闘中会話
				//       5、戦闘終了後
				//       6、カバーフォロー説明
				//       7、ファイアウォール説明

				// Pointer位置ポイント初期化
				foreach (KeyValuePair<int, TweenPosition> pair in PointerTweenPosArr) {
					pair.Value.enabled = false;
				}
				foreach (KeyValuePair<int, TweenScale> pair in PointerTweenSizeArr) {
					pair.Value.enabled = false;
				}
				Pointer.SetActive(false);
				currentTween = 0;
				
				if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 99) {
					// クエストガイド誘導
					currentTween		= 99;
				
					// Tutorial 1 plays the pointer only once, moving from state 0 to 1. Tutorial 2
					// plays talk 1 and sets state 1 each time window 99 becomes active.
					if (TutorialNumber == 1 && tutorialState == 0) {
						PointerTween.tweenGroup = 99;
						PointerTween.Play(true);
						tutorialState = 1;
					} else if (TutorialNumber == 2) {
						talkController.nextSkip = true;
						BattleMoviePlay(1);
						tutorialState = 1;
					}
				} else if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 3) {
					// クエスト一覧誘導
					currentTween		= 3;
					// Window 3 plays group 3 in any tutorial and any state.
					PointerTween.tweenGroup = 3;
					PointerTween.Play(true);
				} else if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 4) {
					// パーティー一覧誘導
					if (tutorialState == 1) {
						// Window 4 moves state 1 to 2 with talk 2 and locks Bottom1 again; moving
						// from 2 to 3 with talk 3 needs Update to see window 4 again.
						Bottom1.collider.enabled 	= false;
						currentTween		= 4;
						talkController.nextSkip = true;
						BattleMoviePlay(2);
						tutorialState = 2;
					} else if (tutorialState == 2) {
						currentTween		= 4;
						talkController.nextSkip = true;
						BattleMoviePlay(3);
						tutorialState = 3;
					}
				} else if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 5) {
					// For talks 4, 5 and 6, BattleMovieStart resets currentTween to 0 when they
					// end, so window 5 staying open triggers the next talk. For example, state 3
					// plays talk 4, currentTween becomes 0, and the next frame plays talk 5.
					if (tutorialState == 3) {
						currentTween = 5;
						BattleMoviePlay(4);
						tutorialState = 4;
					} else if (tutorialState == 4) {
						currentTween		= 5;
						BattleMoviePlay(5);
						tutorialState = 5;
					} else if (tutorialState == 5) {
						currentTween = 5;
						tutorialState = 6;
						BattleMoviePlay(6);
						Check.SetActive(false);
					} else if (tutorialState == 6) {
						currentTween = 5;
						tutorialState = 7;
						BattleMoviePlay(7);
						Check.SetActive(false);
					}
				}
			}
		} else {
			// While not mainReady, a paused game that is waiting for input gets the group-90
			// pointer once, guarded by isWaitInput.
			if (SingletonMonoBehaviour<CommonController>.Instance.isPause && !isWaitInput && SingletonMonoBehaviour<CommonController>.Instance.windowController.WaitInput) {
				isWaitInput = true;
				foreach (KeyValuePair<int, TweenPosition> pair in PointerTweenPosArr) {	pair.Value.enabled = false;	}
				foreach (KeyValuePair<int, TweenScale> pair in PointerTweenSizeArr) {	pair.Value.enabled = false;	}
				Pointer.SetActive(false);
				
				PointerTween.tweenGroup = 90;
				PointerTween.Play(true);
			}
		}
	}

	/// <summary>
	/// Jumps the tutorial to a given step from outside. Step 3 also moves the talk window to
	/// (-290,-148) and plays it, and clearing currentTween makes Update handle the current window
	/// again with the new state.
	/// </summary>
	public void SetTutorialState(int number) {
		if (number == 3) {
			TalkTween.transform.localPosition = new Vector2(-290f,-148f);
			TalkTween.Play(true);
		}
		tutorialState = number;
		talkController.SetcurrentOffset(number);
		currentTween = 0;
	}

	/// <summary>
	/// Only one talk sequence runs at a time; a stopped earlier sequence never sets its trailing
	/// hint or movieReady.
	/// </summary>
	public void BattleMoviePlay(int endCount) {
		if (CoroutineMoviePlay != null) {	StopCoroutine(CoroutineMoviePlay);	}
		CoroutineMoviePlay = BattleMovieStart(endCount);
		StartCoroutine(CoroutineMoviePlay);
	}
	
	/// <summary>
	/// Waits until talk is ready, plays it up to endCount and waits for finish. By then the caller
	/// has already stored the new tutorialState, so the hint chosen below matches it; for example,
	/// after talk 2 the group-4 pointer is played.
	/// </summary>
	IEnumerator BattleMovieStart(int endCount) {
		if (talkController != null) {
			while(!talkController.ready){ yield return 0; }
			talkController.TalkStart(endCount);
			while (!talkController.finish){ yield return 0; }
		} else {
			Garvevik.Debug.Log("talkController EMPTY");
		}
		
		if (TutorialNumber == 2) {
			// 指示ボタンセット
			if (tutorialState == 1) {
				PointerTween.tweenGroup = 99;
				PointerTween.Play(true);
				Bottom1.color				= SingletonMonoBehaviour<CommonController>.Instance.activeColor;
				Bottom1.collider.enabled	= true;

			} else if (tutorialState == 2) {
				PointerTween.tweenGroup = 4;
				PointerTween.Play(true);
			} else if (tutorialState == 7) {
				// クエスト一覧へ移動
				PointerTween.tweenGroup = 99;
				// State 7 hides the pointer, the talk window and the check mark, then leaves for
				// the SelectQuest scene.
				PointerTween.Play(false);
				TalkTween.Play(false);
				Pointer.SetActive(false);
				Check.SetActive(false);
				ChangeLevel("SelectQuest");
			}
			
			// This chain is checked separately. State 3 plays group 41 and enables unit status,
			// while states 4 to 6 reset currentTween so the next talk follows on window 5.
			if (tutorialState == 3) {
				PointerTween.tweenGroup = 41;
				PointerTween.Play(true);
				unitSetController.enableStatus = true;
			} else if (tutorialState == 4) {
				currentTween	= 0;
				Check.SetActive(true);
			} else if (tutorialState == 5) {
				currentTween	= 0;
			} else if (tutorialState == 6) {
				currentTween	= 0;
			}
		}

		// movieReady is set one second later, including when talkController was missing.
		yield return new WaitForSeconds(1.0f);
		SingletonMonoBehaviour<CommonController>.Instance.movieReady = true;
	}
	
	/// <summary>
	/// Ignored unless mainReady is set, and clears it to block repeated taps. Numbers below 100 are
	/// unlocked up to mydata.newStage, and 101 or higher up to sideStage+100; for example,
	/// sideStage 3 allows 101 to 103, and 100 itself never passes.
	/// </summary>
	public void SelectQuest(int selectNumber) {
		if (!SingletonMonoBehaviour<CommonController>.Instance.mainReady) { return; }
		
		if ((selectNumber < 100 && SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= selectNumber) || (selectNumber >= 101 && SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage + 100 >= selectNumber)) {
			SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
			
			// The stars stand for inTime, alive and safety, in that order; quest_star_02 marks an
			// earned flag, and quest_star_01 is used otherwise or when the stage has no score
			// record.
			if (star0 != null && star1 != null && star2 != null) {
				string selectlabel = selectNumber.ToString();
				if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.ContainsKey(selectlabel)) {
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[selectlabel].inTime) {
						star0.spriteName = "quest_star_02";
					} else {
						star0.spriteName = "quest_star_01";
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[selectlabel].alive) {
						star1.spriteName = "quest_star_02";
					} else {
						star1.spriteName = "quest_star_01";
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[selectlabel].safety) {
						star2.spriteName = "quest_star_02";
					} else {
						star2.spriteName = "quest_star_01";
					}
				} else {
					star0.spriteName = "quest_star_01";
					star1.spriteName = "quest_star_01";
					star2.spriteName = "quest_star_01";
				}
			}
			
			StartCoroutine(SelectQuestStart(selectNumber));
		}
	}

	/// <summary>
	/// A party counts as set when any slot in set0 holds a positive id. With a party, AP must cover
	/// useAP and the player must answer yes to the confirm window; without one, a message is shown
	/// and window 4 is opened.
	/// </summary>
	IEnumerator SelectQuestStart(int selectNumber) {

		bool			decide			= true;
		string			labelText		= string.Empty;
		
		// 出撃キャラ編成確認
		bool			deckActive		= false;
		for (int i=0;i<SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0.Length;i++ ) {
			if (SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[i] > 0) {
				deckActive = true;
				break;
			}
		}
		
		GameDataList.StageList selectStage	= SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == selectNumber);
		if (selectStage != null) {
			if (deckActive) {
				if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap >= selectStage.useAP) {
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
					yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("CustomWindow2",string.Empty,"クエストを開始します",false));
					
					if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn != "yes") {
						SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
						decide = false;
					}
				} else {
					labelText = "[675442][d88080]APが不足しています。[-]";
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
					yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage",labelText,"クエスト確認",false));
					decide = false;
				}
			} else {
				decide		= false;
				labelText	= "[675442][d88080]出撃するキャラクターがいません。[-]\nパーティーをセットしてください。";
				yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage",labelText,"Caution",false));
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
				SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
				// mainReady is restored first, so Update is active again when the party window
				// opens.
				WindowOpenCoroutine(4);
				yield break;
			}
			if (decide) {
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_decide1");
				
				// Stage data comes from the resource path Stage/StageData plus the number, for
				// example Stage/StageData12; a null result only logs an error and falls through to
				// the final line.
				GameDataList.StageData	stageData = SingletonMonoBehaviour<CommonController>.Instance.dataManager.ParamLoadResources<GameDataList.StageData>(new GameDataList.StageData(),"Stage/StageData"+selectNumber.ToString());
				
				if (stageData != null) {
					SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo	= selectNumber;
					
					// MovieKind is overwritten only when the stage has a positive movie value.
					if (stageData.movie > 0) {
						SingletonMonoBehaviour<CommonController>.Instance.commonTempData.MovieKind	= stageData.movie;
					}
					
					SingletonMonoBehaviour<CommonController>.Instance.saveCommonTemp	= true;
					SingletonMonoBehaviour<CommonController>.Instance.mainReady			= true;

					Pointer.SetActive(false);
					Check.SetActive(false);
					
					// quest startup
					if (movieEnable) {
						// Movie kinds 1, 4 and 5 go to the Movie scene with startMovie set; other
						// kinds, or movieEnable off, go straight to Quest.
						if (stageData.movie == 1 || stageData.movie == 4 || stageData.movie == 5) {
							// 前ストーリーあり
							SingletonMonoBehaviour<CommonController>.Instance.startMovie = true;
							ChangeLevel("Movie");
						} else {
							// 前ストーリーなし
							ChangeLevel("Quest");
						}
					} else {
						// 前ストーリーなし
						ChangeLevel("Quest");
					}
					// Ends here, so the mainReady line below is skipped.
					yield break;
				} else {
					Garvevik.Debug.LogError("StageData Empty : ");
				}
			}
		}
		// Reached after a declined confirm, too little AP, a missing stage entry or missing stage
		// data, re-enabling selection.
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
	}
}
