/*
 * Runs the quest-selection scene. Start finds its UI objects, then initializeWindow waits for the
 * shared CommonController to be ready. It then shows the map nodes up to the unlocked quest,
 * places the character marker, adds up stars from saved high scores and fades the scene in. After
 * that, UI buttons call public handlers that open and close numbered windows through the shared
 * window controller, fill the stage list for a tapped node, build and refresh the mission list,
 * and start a stage once the party and AP checks pass. Most handlers do nothing until
 * CommonController.mainReady is true, and the longer flows clear it while they run and set it
 * again when they finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Because of RequireComponent, a MydataController is always on this GameObject, so the
/// GetComponent fallback in Start finds one.
/// </summary>
[RequireComponent(typeof(MydataController))]
public class SelectQuestController : MonoBehaviour
{
	/// <summary>
	/// Used as the length of the fade-in that initializeWindow waits for before the new-stage
	/// reveal runs.
	/// </summary>
	[SerializeField] protected float FadeInTime = 1f;
	/// <summary>
	/// Passed to changeScene by ChangeLevel and TempQuestStart as the fade-out length when this
	/// scene is left.
	/// </summary>
	[SerializeField] protected float FadeOutTime = 1f;
	
	/// <summary>
	/// When false, SelectQuestStart loads the Quest scene even for stages whose movie value is 1, 4
	/// or 5.
	/// </summary>
	public bool movieEnable = true; 
	
	// No~NoまでQuestが開放される奴 (ex.: 1 / 2 / 3 / 4 / 5 / 6~10 / 11~15 / 16~20...)
	[SerializeField] protected int limitQuestNo = 2;
	public int charaQuestOpenLV = 5;

	/// <summary>
	/// Added to a map node's local position whenever CharaChip is placed, so the marker sits 25
	/// units above the node instead of covering it.
	/// </summary>
	[SerializeField] protected Vector3 CharaChipOffset = new Vector3(0f, 25f, 0f);
	
	/// <summary>
	/// Shown by BackKeyWatch while a window is open and no fade is running. It is hidden when no
	/// window is open, and also by QuitCancel.
	/// </summary>
	[SerializeField] protected GameObject MapMask;
	[SerializeField] protected GameObject Map;
	[SerializeField] protected UILabel mapTitle;
	[SerializeField] protected GameObject CharaChip;
	/// <summary>
	/// Start scans the direct children of this object by name and assigns Map, QuestList, NewMark,
	/// CharaChip and MapMask. A child with a matching name overwrites any reference set in the
	/// inspector.
	/// </summary>
	[SerializeField] protected GameObject QuestIconRoot;
	/// <summary>
	/// Its children are the map nodes, named by quest number ("1", "2", ...). initializeWindow
	/// parses each name with Convert.ToInt32, so a child with a non-numeric name throws a
	/// FormatException.
	/// </summary>
	[SerializeField] protected GameObject QuestList;
	/// <summary>
	/// Placed 80 units above the node for limitQuestNo in some cases, and above node "1" otherwise.
	/// It is switched on only after the fade-in.
	/// </summary>
	[SerializeField] protected GameObject newMark;
	/// <summary>
	/// Placed 20 units below a newly unlocked node and shown only during the reveal animation in
	/// initializeWindow.
	/// </summary>
	[SerializeField] protected GameObject popupParticle;
	/// <summary>
	/// Holds the prebuilt stage boxes, whose names "0", "1", ... are used as indexes into
	/// stageBoxData. QuestListShow only shows, hides and fills these boxes; it never instantiates
	/// StageBoxPrefab.
	/// </summary>
	[SerializeField] protected GameObject StageBoxListRoot;
	[SerializeField] protected UIGrid StageListGrid;
	[SerializeField] protected GameObject StageBoxPrefab;
	/// <summary>
	/// The horizontal map scroll. MapArrow scrolls it, MapMove recentres it on CharaChip, and
	/// BackKeyWatch reads its x position to decide which arrows to show.
	/// </summary>
	[SerializeField] protected UIScrollView questScrollView;
	/// <summary>
	/// Scroll view of the stage list. QuestListShow enables it only when more than five stage boxes
	/// are visible.
	/// </summary>
	[SerializeField] protected UIScrollView uiScrollView;
	/// <summary>
	/// Parent of the mission boxes. Each box is named after its MissionList key, and
	/// GetRewardProcess and giveMissionValue find boxes by that name.
	/// </summary>
	[SerializeField] protected GameObject MissionListRoot;
	[SerializeField] protected UIGrid MissionListGrid;
	[SerializeField] protected GameObject MissionBoxPrefab;
	[SerializeField] protected UIScrollView MissionScrollView;
	/// <summary>
	/// Footer buttons 0 to 3 for quest map, party, missions and menu. The sprite name ending in "2"
	/// is the held look, which holdButtom sets and UnHoldButtom resets.
	/// </summary>
	[SerializeField] protected UISprite Bottom0;
	[SerializeField] protected UISprite Bottom1;
	[SerializeField] protected UISprite Bottom2;
	[SerializeField] protected UISprite Bottom3;
	/// <summary>
	/// Star sprites filled by SelectQuest from the stage's high score: star0 from inTime, star1
	/// from alive and star2 from safety.
	/// </summary>
	[SerializeField] protected UISprite star0;
	[SerializeField] protected UISprite star1;
	[SerializeField] protected UISprite star2;
	/// <summary>
	/// BackKeyWatch shows or hides the map arrows from the map scroll position; MapArrow handles
	/// their taps.
	/// </summary>
	[SerializeField] protected GameObject mapLeftArrow;
	[SerializeField] protected GameObject mapRightArrow;
	/// <summary>
	/// Title label of the stage list. QuestListShow sets it from QuestTitleList.
	/// </summary>
	[SerializeField] protected UILabel AreaName;
	
	/// <summary>
	/// Background that plays its "WindowAnim" messages while window 5 is active. If it is not
	/// assigned, initializeWindow takes mainPanel's child "BgPanel/Bg" instead.
	/// </summary>
	[SerializeField] protected GameObject StatusBack;
	
	/// <summary>
	/// Mission table keyed by mission id. kind chooses where progress comes from: 1 compares
	/// mydata.newStage with needNum (any Lap of 1 or more also counts), 2 compares totalStar, and
	/// 10 or more reads defeatList.defeatCount under kind.ToString(). Within one kind the no values
	/// are consecutive, which lets MissionBoxUpdate find the next tier as no + 1. gem is the
	/// reward, and a reward is claimable only while Gem + gem stays at or below 999.
	/// </summary>
	static public readonly Dictionary<string, MissionData> MissionList = new Dictionary<string, MissionData>()
	{
		{"STORY_1", new MissionData(){no = 1, kind = 1, name = "はじめての出会い", request = "「追跡者！？」をクリア", needNum = 6, gem = 1}},
		{"STORY_5", new MissionData(){no = 2, kind = 1, name = "様々な出会い", request = "「宝物庫で待つ者」をクリア", needNum = 26, gem = 1}},
		{"STORY_10", new MissionData(){no = 3, kind = 1, name = "最後の出会い", request = "「光差す墓標」をクリア", needNum = 49, gem = 1}},
		{"STAR_10", new MissionData(){no = 6, kind = 2, name = "見習い指揮官", request = "バトルボーナスを10個達成", needNum = 10, gem = 1}},
		{"STAR_30", new MissionData(){no = 7, kind = 2, name = "上級指揮官", request = "バトルボーナスを30個達成", needNum = 30, gem = 1}},
		{"STAR_50", new MissionData(){no = 8, kind = 2, name = "熟練指揮官", request = "バトルボーナスを50個達成", needNum = 50, gem = 2}},
		{"STAR_100", new MissionData(){no = 9, kind = 2, name = "華麗なる指揮官", request = "バトルボーナスを100個達成", needNum = 100, gem = 3}},
		{"STAR_150", new MissionData(){no = 10, kind = 2, name = "伝説の指揮官", request = "バトルボーナスを150個達成", needNum = 150, gem = 5}},
		{"ENEMY_1_1", new MissionData(){no = 11, kind = 10, name = "スライムハンター", request = "スライムを50匹倒せ", needNum = 50, gem = 1}},
		{"ENEMY_1_2", new MissionData(){no = 12, kind = 10, name = "スライムスレイヤー", request = "スライムを100匹倒せ", needNum = 100, gem = 1}},
		{"ENEMY_1_3", new MissionData(){no = 13, kind = 10, name = "スライムバスター", request = "スライムを200匹倒せ", needNum = 200, gem = 2}},
		{"ENEMY_1_4", new MissionData(){no = 14, kind = 10, name = "スライムキラー", request = "スライムを500匹倒せ", needNum = 500, gem = 3}},
		{"ENEMY_1_5", new MissionData(){no = 15, kind = 10, name = "スライムマスター", request = "スライムを1000匹倒せ", needNum = 1000, gem = 5}},
		{"ENEMY_2_1", new MissionData(){no = 21, kind = 20, name = "イビルアイハンター", request = "イビルアイを50匹倒せ", needNum = 50, gem = 1}},
		{"ENEMY_2_2", new MissionData(){no = 22, kind = 20, name = "イビルアイスレイヤー", request = "イビルアイを100匹倒せ", needNum = 100, gem = 1}},
		{"ENEMY_2_3", new MissionData(){no = 23, kind = 20, name = "イビルアイバスター", request = "イビルアイを200匹倒せ", needNum = 200, gem = 2}},
		{"ENEMY_2_4", new MissionData(){no = 24, kind = 20, name = "イビルアイキラー", request = "イビルアイを500匹倒せ", needNum = 500, gem = 3}},
		{"ENEMY_2_5", new MissionData(){no = 25, kind = 20, name = "イビルアイマスター", request = "イビルアイを1000匹倒せ", needNum = 1000, gem = 5}},
		{"ENEMY_3_1", new MissionData(){no = 31, kind = 30, name = "オークハンター", request = "オークを50匹倒せ", needNum = 50, gem = 1}},
		{"ENEMY_3_2", new MissionData(){no = 32, kind = 30, name = "オークスレイヤー", request = "オークを100匹倒せ", needNum = 100, gem = 1}},
		{"ENEMY_3_3", new MissionData(){no = 33, kind = 30, name = "オークバスター", request = "オークを200匹倒せ", needNum = 200, gem = 2}},
		{"ENEMY_3_4", new MissionData(){no = 34, kind = 30, name = "オークキラー", request = "オークを500匹倒せ", needNum = 500, gem = 3}},
		{"ENEMY_3_5", new MissionData(){no = 35, kind = 30, name = "オークマスター", request = "オークを1000匹倒せ", needNum = 1000, gem = 5}},
		{"ENEMY_4_1", new MissionData(){no = 41, kind = 40, name = "ゴーストハンター", request = "ゴーストを50匹倒せ", needNum = 50, gem = 1}},
		{"ENEMY_4_2", new MissionData(){no = 42, kind = 40, name = "ゴーストスレイヤー", request = "ゴーストを100匹倒せ", needNum = 100, gem = 1}},
		{"ENEMY_4_3", new MissionData(){no = 43, kind = 40, name = "ゴーストバスター", request = "ゴーストを200匹倒せ", needNum = 200, gem = 2}},
		{"ENEMY_4_4", new MissionData(){no = 44, kind = 40, name = "ゴーストキラー", request = "ゴーストを500匹倒せ", needNum = 500, gem = 3}},
		{"ENEMY_4_5", new MissionData(){no = 45, kind = 40, name = "ゴーストマスター", request = "ゴーストを1000匹倒せ", needNum = 1000, gem = 5}},
		{"ENEMY_5_1", new MissionData(){no = 51, kind = 100, name = "ボスハンター", request = "ボスを10回倒せ", needNum = 10, gem = 1}},
		{"ENEMY_5_2", new MissionData(){no = 52, kind = 100, name = "ボススレイヤー", request = "ボスを30回倒せ", needNum = 30, gem = 1}},
		{"ENEMY_5_3", new MissionData(){no = 53, kind = 100, name = "ボスバスター", request = "ボスを50回倒せ", needNum = 50, gem = 2}},
		{"ENEMY_5_4", new MissionData(){no = 54, kind = 100, name = "ボスキラー", request = "ボスを100回倒せ", needNum = 100, gem = 3}},
		{"ENEMY_5_5", new MissionData(){no = 55, kind = 100, name = "ボスマスター", request = "ボスを200回倒せ", needNum = 200, gem = 5}},
	};
	
	/// <summary>
	/// Maps a quest number to the area title shown in the stage list header. Quest numbers missing
	/// from this table get a fixed fallback title in QuestListShow.
	/// </summary>
	static protected readonly Dictionary<int, string> QuestTitleList = new Dictionary<int, string>()
	{
		{1, "フォルティス城"},
		{2, "エティナ街道"},
		{3, "モカ村"},
		{4, "ディフの森"},
		{5, "ラウライ遺跡"},
		{6, "古城"},
		{7, "キリ砂漠"},
		{8, "エイル山"},
		{9, "モカ村"},
		{10, "古城"},
		{11, "古城"}
	};
	
	protected int selectedQuestNo = 0;
	/// <summary>
	/// Filled in Start from this GameObject when it is not assigned in the inspector.
	/// </summary>
	public MydataController mydataController;
	public bool useGemRecovery = false;
	
	/// <summary>
	/// One slot per prebuilt stage box, so the stage list shows at most ten stages per quest.
	/// initializeWindow writes into the fields of stageBoxData[n] without creating the element, so
	/// every slot must already hold an instance.
	/// </summary>
	public StageBoxData[] stageBoxData = new StageBoxData[10];
	
	/// <summary>
	/// Caches each quest's stages under the quest number as a string. An entry is filled from
	/// questList on the first show and re-sorted on every later show.
	/// </summary>
	protected Dictionary<string, List<GameDataList.StageList>> questShowList = new Dictionary<string, List<GameDataList.StageList>>();
	/// <summary>
	/// Quest whose stage list was built last. Tapping the same node again only toggles window 3 and
	/// does not rebuild the boxes.
	/// </summary>
	protected int ActiveListNumber = 0;
	
	/// <summary>
	/// Mission boxes are built only on the first ShowMission call. Later calls reuse them, and they
	/// are updated in place by MissionBoxUpdate.
	/// </summary>
	protected bool missionCreated = false;
	
	/// <summary>
	/// Holds the MissionComp coroutine while it runs and is cleared when it ends.
	/// </summary>
	private IEnumerator compCoroutine = null;
	/// <summary>
	/// Count of earned flags (alive, safety, inTime) across all saved high scores, worked out once
	/// in initializeWindow. Two stages, one with all three flags and one with alive only, give 4.
	/// Used by kind 2 missions.
	/// </summary>
	protected int totalStar = 0;
	
	private void Start()
	{
		// Clears mainReady first, so every handler that checks it ignores input until
		// initializeWindow sets it again.
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
		
		// Each fallback below looks up a fixed hierarchy path with GameObject.Find. If a path is
		// missing, Find returns null and the chained GetComponent call throws a
		// NullReferenceException.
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
		
		// This fallback reads MissionListRoot, so the MissionListRoot lookup above has to run
		// first.
		if (MissionListGrid == null) {
			MissionListGrid = MissionListRoot.GetComponent<UIGrid>();
		}
		foreach(Transform listchild in QuestIconRoot.transform){
			switch(listchild.name){
			case "Map":
				Map = listchild.gameObject;
				break;
			case "QuestList":
				QuestList = listchild.gameObject;
				break;
			case "NewMark":
				newMark = listchild.gameObject;
				break;
			case "CharaChip":
				CharaChip = listchild.gameObject;
				break;
			case "MapMask":
				MapMask = listchild.gameObject;
				break;
			}
		}

		// The footer search runs only when at least one button is still unassigned. It matches
		// every UISprite under BottomMenu by object name.
		if (Bottom0 == null || Bottom1 == null || Bottom2 == null|| Bottom3 == null){
			Transform btmMenu = GameObject.Find("UIRoot/MainPanel/BottomMenu").transform;
			if (btmMenu != null) {
				UISprite[] spriteArr = btmMenu.GetComponentsInChildren<UISprite>();
				foreach(UISprite labelchild in spriteArr){
					switch(labelchild.name){
					case "Btn0":
						Bottom0 = labelchild;
						break;
					case "Btn1":
						Bottom1 = labelchild;
						break;
					case "Btn2":
						Bottom2 = labelchild;
						break;
					case "Btn3":
						Bottom3 = labelchild;
						break;
					}
				}
			}
		}
		
		// Outside debug mode the three debug panels are switched off by path. Find does not return
		// inactive objects, so this only works while they are still active.
		if(!SingletonMonoBehaviour<CommonController>.Instance.debugMode){
			GameObject.Find("UIRoot/Debug").SetActive(false);
			GameObject.Find("UIRoot/UnitStatusWindow/info/Debug").SetActive(false);
			GameObject.Find("UIRoot/MissionList/DebugMission").SetActive(false);
		}
		
		// BackKeyWatch waits on mainReady, so its main loop starts only after initializeWindow has
		// finished.
		StartCoroutine(initializeWindow());
		StartCoroutine(BackKeyWatch());
	}
	
	/// <summary>
	/// Polling loop that runs once per frame for the life of the scene. It keeps the map arrows,
	/// MapMask and StatusBack in step with the window state and handles the Escape key.
	/// </summary>
	private IEnumerator BackKeyWatch()
	{
		// Nothing happens until the scene setup has finished and mainReady is set.
		while (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			yield return 0;
		}

		Transform questScrollTrans = questScrollView.transform;
		while (true) {
			// While the back key is disabled, the loop checks only every half second, and the
			// arrows and mask are not updated in that time.
			while (! SingletonMonoBehaviour<CommonController>.Instance.enableBackKey) {
				yield return new WaitForSeconds(0.5f);
			}
			
			// A local x above 200 hides the left arrow, below -200 hides the right arrow, and
			// anything in between shows both. For example, x = 250 shows only the right arrow.
			// MapMove keeps its moves within ±230.
			if(questScrollTrans.localPosition.x > 200f){
				mapLeftArrow.SetActive(false);
				mapRightArrow.SetActive(true);
			}else if(questScrollTrans.localPosition.x < -200f){
				mapLeftArrow.SetActive(true);
				mapRightArrow.SetActive(false);
			}else{
				mapLeftArrow.SetActive(true);
				mapRightArrow.SetActive(true);
			}

			// Escape is handled in this order: a pending decision prompt is answered "no"; with no
			// window open, the back key goes to DetectBackKey for the current scene; otherwise the
			// open window is returned from.
			if (Input.GetKey(KeyCode.Escape)) {
				if (SingletonMonoBehaviour<CommonController>.Instance.windowController.WaitInput) {
					SingletonMonoBehaviour<CommonController>.Instance.windowController.inputDecide("no");
				} else if (! SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive) {
					SingletonMonoBehaviour<CommonController>.Instance.DetectBackKey(Application.loadedLevelName);
				} else {
					int actNo = SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber;
					// For these window numbers Escape goes back to window 0. Any other window gets
					// WindowReturn with its own number, which closes it because opening and
					// closing numbers match.
					if (actNo == 1 || 
					    actNo == 2 || 
					    actNo == 7 || 
					    actNo == 9 || 
					    actNo == 10 || 
					    actNo == 11 ||
					    actNo == 12 ||
					    actNo == 20) {
						WindowReturn(0);
					} else {
						// Leaving window 5 has to play StatusBack's closing animation, because the
						// per-frame check further down only runs on frames without Escape.
						if (StatusBack.activeSelf && SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 5) {
							StatusBack.SendMessage("WindowAnim", "AnimOff");
						}
						WindowReturn(SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber);
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.windowController.PopupBox.activeSelf) {
						SingletonMonoBehaviour<CommonController>.Instance.windowController.PopupBox.SetActive(false);
					}
				}
				// GetKey stays true while Escape is held, so this half-second wait limits a held
				// key to one action per half second.
				yield return new WaitForSeconds(0.5f);
			} else {
				// On frames without Escape the mask follows the window state: shown while a window
				// is open and not fading, otherwise hidden.
				if (SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive && ! SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading) {
					if (! MapMask.activeSelf) {
						MapMask.SetActive(true);
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber == 5 && ! StatusBack.activeSelf) {
						StatusBack.SetActive(true);
						StatusBack.SendMessage("WindowAnim", "AnimOn");
					}
				} else if (MapMask.activeSelf) {
					MapMask.SetActive(false);
				} else if (! SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive) {
					UnHoldButtom(9);
				}
				
				// Plays StatusBack's closing animation whenever it is still visible but window 5
				// is not the active window.
				if (StatusBack.activeSelf && SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 5) {
					StatusBack.SendMessage("WindowAnim", "AnimOff");
				}
			}
			yield return 0;
		}
	}
	
	/// <summary>
	/// Sets up the scene. It waits for CommonController, collects the stage box parts, reveals the
	/// unlocked map nodes, places the marker, totals the stars, fades in and plays the new-stage
	/// animation. Its last step sets mainReady, which enables input everywhere else.
	/// </summary>
	private IEnumerator initializeWindow()
	{
		// Checks every 0.2 seconds until CommonController reports commonReady, because every step
		// below reads its data.
		while (! SingletonMonoBehaviour<CommonController>.Instance.commonReady) {
			yield return new WaitForSeconds(0.2f);
		}
		
		// An empty player name gets a fixed default before anything else reads it.
		if (string.IsNullOrEmpty(SingletonMonoBehaviour<CommonController>.Instance.mydata.Name)){
			SingletonMonoBehaviour<CommonController>.Instance.mydata.Name = "アルフ";
		}

		selectedQuestNo = SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo;
		if (StageBoxListRoot != null) {
			StageBoxListRoot.SetActive(true);
			
			int boxNumber = 0;
			UILabel[] labelArr = null;
			UISprite[] spriteArr = null;
			StageListGrid = StageBoxListRoot.GetComponent<UIGrid>();
		
			// Each child name is parsed as the box index. A box numbered 10 or higher is ignored,
			// and a non-numeric name throws.
			foreach(Transform listchild in StageBoxListRoot.transform){
				boxNumber = System.Convert.ToInt32(listchild.name);
				
				if (stageBoxData.Length > boxNumber) {
					stageBoxData[boxNumber].stageBox = listchild.gameObject;
					labelArr = listchild.GetComponentsInChildren<UILabel>();
					
					foreach(UILabel labelchild in labelArr){
						switch(labelchild.name){
						case "QuestNo":
							stageBoxData[boxNumber].stageNo = labelchild;
							break;
						case "QuestName":
							stageBoxData[boxNumber].stageName = labelchild;
							break;
						case "UseAP":
							stageBoxData[boxNumber].apLabel = labelchild;
							break;
						case "Preferred":
							stageBoxData[boxNumber].lvLabel = labelchild;
							break;
						}
						
						if (stageBoxData[boxNumber].stageName != null && 
						    stageBoxData[boxNumber].apLabel != null && 
						    stageBoxData[boxNumber].newLabel != null && 
						    stageBoxData[boxNumber].clearLabel != null) {
							break;
						}
					}
					
					spriteArr = listchild.GetComponentsInChildren<UISprite>();
					
					foreach(UISprite spritechild in spriteArr){
						switch(spritechild.name){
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

		// Falls back to stage 1 when the saved selection is 0 or negative.
		int SelectStageNo = 1;
		if (SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo > 0) {
			SelectStageNo = SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo;
		}
		
		// Looks up the stage record for the newest stage. If that number has no record, the
		// previous stage is used instead.
		GameDataList.StageList newStage = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage);
		if (newStage == null) {
			newStage = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage - 1);
		}

		// limitQuestNo can only be lowered here. The inspector value caps how many map nodes are
		// shown, and the newest stage's quest can reduce it. With the default of 2, a newest stage
		// in quest 1 gives 1, while a newest stage in quest 5 keeps 2.
		if (newStage != null && newStage.questNo < limitQuestNo) {
			limitQuestNo = newStage.questNo;
		}
			
		int chkNumber = 0;
		int currentQuestNo = 1;
		// currentQuestNo stays 1 when the selected stage has no entry in stageList.
		int listNo = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.FindIndex(x => x.stageNo == SelectStageNo);
		if (listNo >= 0) {
			currentQuestNo = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList[listNo].questNo;
		}
		int popupIconNO = 0;
		// After a clear, a node reveal is queued when newStage - 1 is a multiple of 5 or newStage
		// is 2. The node is (newStage - 1) / 5 + 2, so newStage 6 gives 3 and newStage 11 gives 4.
		// clearQuest is consumed only when a reveal is queued.
		if (SingletonMonoBehaviour<CommonController>.Instance.clearQuest) {
			if (((SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage - 1) % 5 == 0 || SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage == 2)) {
				SingletonMonoBehaviour<CommonController>.Instance.clearQuest = false;
				if (SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage == 2) {
					popupIconNO = 2;//チュートリアルはクリアが無いため、2を無理くり入れる
				} else {
					popupIconNO = ((SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage - 1) / 5) + 2;
				}
			}
		}
		
		Transform popupMapIcon = null;
		Transform IconLine = null;
		
		// The first pass puts CharaChip and newMark on node "1" as a default, so both have a
		// position even if no later match moves them.
		if (QuestList.transform.childCount > 0) {
			foreach (Transform child in QuestList.transform)
			{
				if(child.name == "1"){
					CharaChip.transform.localPosition = child.localPosition;
					CharaChip.transform.localPosition += CharaChipOffset;
					if (newMark != null) {
						newMark.transform.localPosition = new Vector3(child.localPosition.x, child.localPosition.y + 80, child.localPosition.z);
					}
					break;
				}
			}
			// The second pass shows every node up to limitQuestNo and hides the rest. A queued
			// reveal node is shown with its Icon and Line segments hidden, so the animation after
			// the fade can bring them in.
			foreach (Transform child in QuestList.transform)
			{
				chkNumber = System.Convert.ToInt32(child.name);
				if(limitQuestNo >= chkNumber){
					if (popupIconNO == chkNumber) {
			 			popupMapIcon = child.FindChild("Icon");				
			 			IconLine = child.FindChild("Line");
						NGUITools.SetActiveChildren(IconLine.gameObject, false);
						NGUITools.SetActive(popupMapIcon.gameObject, false);
						NGUITools.SetActive(child.gameObject, true);
						popupParticle.transform.localPosition = new Vector2(child.localPosition.x, child.localPosition.y - 20);
					}else{						
						NGUITools.SetActive(child.gameObject, true);
					}
					// newMark moves to the highest unlocked node only on the first lap or when
					// sideStage is 5. Otherwise it stays on node "1".
					if (limitQuestNo == chkNumber && newMark != null) {
						if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap == 0 || SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage == 5) {
							newMark.transform.localPosition = new Vector3(child.localPosition.x, child.localPosition.y + 80, child.localPosition.z);
						}
					}

					// Side stages, numbered 100 and up, leave CharaChip on node "1". Main stages
					// move it to their quest's node.
					if (SelectStageNo < 100 && currentQuestNo == chkNumber) {
						if (CharaChip != null) {
							CharaChip.transform.localPosition = child.localPosition;
							CharaChip.transform.localPosition += CharaChipOffset;
						}
					}
				}else{
					child.gameObject.SetActive(false);
				}
			}
		}
		
		// Passing true skips the mainReady check and the tap sound, so the map centres on
		// CharaChip while mainReady is still false.
		MapMove(true);
		SingletonMonoBehaviour<CommonController>.Instance.effectController.initializeUIEffectData();
		
		// Saved scores are loaded only if the PlayerPrefs key exists. totalStar starts at 0 and
		// adds one for each true flag of each stage.
		if (PlayerPrefs.HasKey("HIScoreList")) {
			GameDataList.HIScoreList loadScoreList  = SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataLoad<GameDataList.HIScoreList>(SingletonMonoBehaviour<CommonController>.Instance.questScoreList);
			if (loadScoreList != null) {
				SingletonMonoBehaviour<CommonController>.Instance.questScoreList = loadScoreList;
				loadScoreList = null;
				
				foreach(string stageKey in SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.Keys){
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageKey].alive) {
						totalStar = totalStar + 1;
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageKey].safety) {
						totalStar = totalStar + 1;
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageKey].inTime) {
						totalStar = totalStar + 1;
					}
				}
			}
		}
		
		if (StatusBack == null) {
			StatusBack = SingletonMonoBehaviour<CommonController>.Instance.mainPanel.transform.FindChild("BgPanel/Bg").gameObject;
		}
		SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(1, 0f);
		SingletonMonoBehaviour<CommonController>.Instance.resourcesUnload();
		// The scene fades in completely before the reveal animation starts.
		yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.FadeIn(FadeInTime, true));
		// Reveal sequence: the node's collider is turned off so it cannot be tapped, each Line
		// segment appears every 0.2 seconds with a sound, then the particle and tween group 1 play
		// on the icon. After one second the collider comes back. The tween group is set back to 0
		// right after Play.
		if (popupMapIcon != null) {
			popupMapIcon.gameObject.collider.enabled = false;
			IconLine.gameObject.SetActive(true);
			foreach(Transform child in IconLine){
				yield return new WaitForSeconds(0.2f);
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CurrentSePlay("se_new_stage_path");
				child.gameObject.SetActive(true);
			}
			yield return new WaitForSeconds(0.4f);
			popupParticle.SetActive(true);
		 	UIPlayTween popupTween = popupMapIcon.GetComponent<UIPlayTween>();
			popupMapIcon.gameObject.SetActive(true);
			popupTween.tweenGroup = 1;
			popupTween.Play(true);
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CurrentSePlay("se_new_stage_appear");
			popupTween.tweenGroup = 0;
			newMark.SetActive(true);
			yield return new WaitForSeconds(1f);
			popupMapIcon.gameObject.collider.enabled = true;
			popupParticle.SetActive(false);
		}else{
			newMark.SetActive(true);
		}

		// From here BackKeyWatch runs its main loop and the handlers accept input. The back key is
		// enabled at the same moment.
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
		SingletonMonoBehaviour<CommonController>.Instance.inputEnable = false;
		SingletonMonoBehaviour<CommonController>.Instance.enableBackKey = true;
	}
	
	/// <summary>
	/// Moves BottomMenu to y = 25 only when CommonController reports one specific device model
	/// string.
	/// </summary>
	private void DeviceProblem()
	{
		//URBANO V01用バグ対応
		if (! string.IsNullOrEmpty(SingletonMonoBehaviour<CommonController>.Instance.deviceModel) && SingletonMonoBehaviour<CommonController>.Instance.deviceModel == "KYOCERA URBANO PROGRESSO") {
			GameObject bottomObj = GameObject.Find("UIRoot/MainPanel/BottomMenu");
			if (bottomObj != null) {
				bottomObj.transform.localPosition = new Vector3(0f, 25f, 0f);
			}
		}
	}

	/// <summary>
	/// Toggles a scene window from a numeric string sent by the UI; Convert.ToInt32 throws on text
	/// that is not a number. Numbers outside SceneWindows, including 99, are ignored. Example: with
	/// window 3 active, "8" closes 3 silently and opens 8 with sound, while "3" closes 3 and leaves
	/// nothing open.
	/// </summary>
	public void WindowChange(string Value)
	{
		int openNumber = System.Convert.ToInt32(Value);
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows.Length <= openNumber) {
			return;
		}
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		// An ActiveWindowNumber of 99 or more means no window is open, so there is nothing to
		// close.
		int closingNumber = SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber;
		
		if (closingNumber < 99) {
			bool closeSe = false;
			// Re-selecting the open window closes it with the close sound and does not reopen it, so
			// a second tap toggles it off.
			if (closingNumber == openNumber) {
				closeSe = true;
			}
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber, false, true, closeSe);
		}
		
		if (openNumber < 99 && closingNumber != openNumber) {
			bool openSe = true;
			// The stage list window 3 opens without the open sound and plays its own tap sound.
			if (openNumber == 3) {
				openSe = false;
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap3");
			}
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(openNumber, false, true, openSe);
		}
	}
	
	/// <summary>
	/// Like WindowChange, but takes an int and accepts 99, which means close the current window
	/// without opening another. It also picks the sound differently. Example: with window 5 active,
	/// WindowReturn(4) closes 5 with the close sound and opens 4 silently.
	/// </summary>
	public void WindowReturn(int openNumber)
	{
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		if(openNumber != 99){
			if (SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows.Length <= openNumber) {
				return;
			}
		}
		
		bool openSe = true;
		bool closeSe = false;
		int closingNumber = SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber;
		
		if (closingNumber < 99) {
			// && binds tighter than ||. Going from 5 to 4, closing only (99), or re-tapping the
			// open window plays the close sound and not the open sound.
			if (closingNumber == 5 && openNumber == 4 || openNumber == 99 || openNumber == closingNumber) {
				openSe = false;
				closeSe = true;
			}
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(closingNumber, false, true, closeSe);
		}
		
		if (openNumber != 99 && openNumber != closingNumber) {
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(openNumber, false, true, openSe);
		}
	}

	/// <summary>
	/// Footer tap handler. It flips the tapped button between its normal and held sprites and then
	/// acts: 0 recentres the map, 1 opens window 4, 2 shows missions and 3 returns to window 0.
	/// Buttons 1 to 3 then reset the other buttons through UnHoldButtom.
	/// </summary>
	public void holdButtom(int openNumber)
	{
		if (!SingletonMonoBehaviour<CommonController>.Instance.mainReady || Bottom0 == null || Bottom1 == null || Bottom2 == null|| Bottom3 == null) {
			return;
		}
		switch(openNumber){
		case 0:
			if(Bottom0.spriteName == "footer_1_quest"){
				Bottom0.spriteName = "footer_1_quest2";
			}else{
				Bottom0.spriteName = "footer_1_quest";
			}
			// MapMove(false) closes any open window instead of scrolling, so the first tap on the
			// quest button only clears the screen.
			MapMove(false);
			break;
		case 1:
			// The party sprite is left as it is while window 5 is active.
			if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 5) {
				if(Bottom1.spriteName == "footer_2_party"){
					Bottom1.spriteName = "footer_2_party2";
				}else{
					Bottom1.spriteName = "footer_2_party";
				}
			}
			// Window 4 is opened by sending it "WindowOpen" directly, not through the window
			// controller's opening.
			WindowOpenCoroutine(4);
			UnHoldButtom(openNumber);
			break;
		case 2:
			if(Bottom2.spriteName == "footer_3_mission"){
				Bottom2.spriteName = "footer_3_mission2";
			}else{
				Bottom2.spriteName = "footer_3_mission";
			}
			ShowMission();
			UnHoldButtom(openNumber);
			break;
		case 3:
			// The menu sprite is set to held unless window 0 is already active. WindowReturn(0)
			// then closes window 0 if it is open.
			if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 0) {
				Bottom3.spriteName = "footer_4_menu2";
			} else {
				Bottom3.spriteName = "footer_4_menu";
			}
			WindowReturn(0);
			UnHoldButtom(openNumber);
			break;
		}
	}
	
	/// <summary>
	/// notUnHold names the button to leave alone. 9 is special: it forces the quest button into its
	/// held sprite, while 0 leaves the quest button untouched. Example: UnHoldButtom(2) resets
	/// buttons 0, 1 and 3 and keeps button 2.
	/// </summary>
	public void UnHoldButtom(int notUnHold)
	{
		if (Bottom0 == null || Bottom1 == null || Bottom2 == null|| Bottom3 == null) {
			return;
		}
		
		if(notUnHold == 9 && Bottom0.spriteName != "footer_1_quest2"){
			Bottom0.spriteName = "footer_1_quest2";
		}else if(notUnHold != 9 && notUnHold != 0 && Bottom0.spriteName != "footer_1_quest"){
			Bottom0.spriteName = "footer_1_quest";
		}
		if(notUnHold != 1 && Bottom1.spriteName != "footer_2_party"){
			Bottom1.spriteName = "footer_2_party";
		}
		if(notUnHold != 2 && Bottom2.spriteName != "footer_3_mission"){
			Bottom2.spriteName = "footer_3_mission";
		}
		if(notUnHold != 3 && Bottom3.spriteName != "footer_4_menu"){
			Bottom3.spriteName = "footer_4_menu";
		}
	}
	
	/// <summary>
	/// 1 scrolls the map by +0.35 and 2 by -0.35, each with a tap sound. Other values do nothing.
	/// </summary>
	public void MapArrow(int direction)
	{
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		if(direction == 1){ //右
			Garvevik.Debug.Log("1");
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap5");
			questScrollView.Scroll(0.35f);
		}else if(direction == 2){ //左
			Garvevik.Debug.Log("2");
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap5");
			questScrollView.Scroll(-0.35f);
		}
	}

	/// <summary>
	/// Recentres the map on CharaChip, or closes the open window instead. During boot WindowReturn
	/// exits early because mainReady is still false.
	/// </summary>
	public void MapMove(bool boot)
	{
		if (! boot && ! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive) {
			WindowReturn(99);
		} else if (CharaChip.activeSelf && questScrollView.currentMomentum == Vector3.zero) { 
			if (! boot) {
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap5");
			}
			questScrollView.DisableSpring();
			float len = 0f;
			// The view is centred on the chip when the panel's x equals minus the chip's x. Panel
			// x 0 with chip x 300 gives a length of 300. That would pass -230, so it is limited to
			// 230 and the panel moves to -230. Moves of 50 or less are skipped.
			if (-questScrollView.transform.localPosition.x < CharaChip.transform.localPosition.x) {
				len = Mathf.Abs( - questScrollView.transform.localPosition.x - CharaChip.transform.localPosition.x);
				if (questScrollView.transform.localPosition.x - len < -230f) {
					len = questScrollView.transform.localPosition.x + 230f;
				}
				if (len > 50f) {
					questScrollView.MoveRelative(new Vector3(-len, 0f, 0f));
				}
			} else {
				// Mirror case: panel x 0 with chip x -100 gives a length of 100, which stays
				// within 230, so the panel moves to 100.
				len = Mathf.Abs(questScrollView.transform.localPosition.x + CharaChip.transform.localPosition.x);
				if (questScrollView.transform.localPosition.x + len > 230f) {
					len = 230f - questScrollView.transform.localPosition.x;
				}
				if (len > 50f) {
					questScrollView.MoveRelative(new Vector3(len, 0f, 0f));
				}
			}
		}
	}
	
	/// <summary>
	/// Tap on a map node. The quest shown last just toggles window 3, and a different quest
	/// rebuilds the list. The quest button is always reset to its normal sprite.
	/// </summary>
	public void ShowList(int questNo)
	{
		if (questNo <= 0 || ! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		if (ActiveListNumber == questNo) {
			WindowChange("3");
		} else {
			QuestListShow(questNo);
		}
		Bottom0.spriteName = "footer_1_quest";
	}

	/// <summary>
	/// Fills the stage boxes for one quest and opens window 3. It returns without doing anything
	/// for quests above limitQuestNo, or when stageList has no more entries than questNo.
	/// </summary>
	private void QuestListShow(int questNo)
	{
		if (StageListGrid == null || ! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		if (SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Count <= questNo || limitQuestNo < questNo) {
			return;
		}

		// The marker moves to the node before the stage filter runs, so it moves even if no stage
		// box is filled.
		ChangeCharaChip(questNo);
		string key = questNo.ToString();
		
		if (questShowList == null || ! questShowList.ContainsKey(key)) {
			questShowList[key] = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.FindAll(x => x.questNo == questNo);
		}
		
		if (questShowList[key].Count > 0 && StageBoxPrefab != null) {
						
			int loopCnt = 0;
			int activeBox = 0;
			int boxCount = questShowList[key].Count;
			// side is the highest unlocked side-stage number, sideStage + 100. On the first lap it
			// is 0, so no side stage passes the unlock test.
			int newStage = SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage; 
			int side = SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage + 100;
			string setNo = string.Empty;
			
			if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap < 1) {
				side = 0;
			}
			
			//並び替え処理
			questShowList[key].Sort((a, b) => b.stageNo - a.stageNo);
			
			SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[3].SetActive(true);
			
			if (AreaName != null) {
				if (QuestTitleList.ContainsKey(questNo)) {
					AreaName.text = QuestTitleList[questNo];
				} else {
					AreaName.text = "ホルティス城";
				}
			}
			
			//ステージデータ設定
			for(int i = stageBoxData.Length - 1; i >= 0 ; loopCnt++, i--){
				if (boxCount > loopCnt) {
					// && binds tighter than ||. A stage is shown if its number is at most
					// newStage, or if it is at most side and this is quest 1. Example: newStage 7
					// with stages 6, 7 and 8 shows 6 as cleared and 7 as new, and hides 8.
					if (questShowList[key][loopCnt].stageNo <= newStage || questShowList[key][loopCnt].stageNo <= side && questNo == 1) {
						setNo = questShowList[key][loopCnt].stageNo.ToString();
						NGUITools.SetActive(stageBoxData[i].stageBox, true);
						stageBoxData[i].stageBox.SendMessage("SetValue", setNo);
						
						if (questShowList[key][loopCnt].stageNo == newStage || 
						    questShowList[key][loopCnt].stageNo == side && questNo == 1) {
							stageBoxData[i].newLabel.alpha = 1f;
							stageBoxData[i].clearLabel.alpha = 0f;
						} else {
							stageBoxData[i].newLabel.alpha = 0f;
							stageBoxData[i].clearLabel.alpha = 1f;
						}
						
						// Side-stage labels take the number modulo questNo × 10 with an "S" in
						// front. In quest 1, stage 103 becomes "S3".
						if(questShowList[key][loopCnt].stageNo >= 100){
							stageBoxData[i].stageNo.text = "S" + (questShowList[key][loopCnt].stageNo % (questNo * 10)).ToString();
						}else{
							stageBoxData[i].stageNo.text = setNo;
						}
						stageBoxData[i].stageName.text = questShowList[key][loopCnt].stageName.ToString();
						stageBoxData[i].apLabel.text = questShowList[key][loopCnt].useAP.ToString();
						stageBoxData[i].lvLabel.text = questShowList[key][loopCnt].PreferredLV.ToString();
						
						// Stage 1 shows all three stars lit as soon as newStage is past 1,
						// whatever its saved score. The other stages light star0 from inTime,
						// star1 from alive and star2 from safety.
						if (questShowList[key][loopCnt].stageNo == 1 && SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage > 1) {
							stageBoxData[i].star0.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
							stageBoxData[i].star1.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
							stageBoxData[i].star2.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
						} else if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.ContainsKey(setNo)) {
							if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[setNo].inTime) {
								stageBoxData[i].star0.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
							} else {
								stageBoxData[i].star0.color = SingletonMonoBehaviour<CommonController>.Instance.nonActiveColor;
							}
							if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[setNo].alive) {
								stageBoxData[i].star1.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
							} else {
								stageBoxData[i].star1.color = SingletonMonoBehaviour<CommonController>.Instance.nonActiveColor;
							}
							if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[setNo].safety) {
								stageBoxData[i].star2.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
							} else {
								stageBoxData[i].star2.color = SingletonMonoBehaviour<CommonController>.Instance.nonActiveColor;
							}
						} else {
							stageBoxData[i].star0.color = SingletonMonoBehaviour<CommonController>.Instance.nonActiveColor;
							stageBoxData[i].star1.color = SingletonMonoBehaviour<CommonController>.Instance.nonActiveColor;
							stageBoxData[i].star2.color = SingletonMonoBehaviour<CommonController>.Instance.nonActiveColor;
						}
						activeBox++;
					} else {
						NGUITools.SetActive(stageBoxData[i].stageBox, false);
					}
				} else {
					NGUITools.SetActive(stageBoxData[i].stageBox, false);
				}
			}
			
			StageListGrid.Reposition();
			
			// The list scrolls only when more than five boxes are visible. The position is reset
			// before scrolling is disabled, so a short list is not left scrolled.
			if (activeBox > 5) {
				uiScrollView.enabled = true;
				uiScrollView.ResetPosition();
			} else {
				uiScrollView.ResetPosition();
				uiScrollView.enabled = false;
			}
			
			// ActiveListNumber is recorded only when at least one stage exists for the quest, so
			// an empty quest is looked up again on each tap.
			WindowChange("3");
			ActiveListNumber = questNo;
		}
	}
	
	//キャラのいる位置を変更させる
	private void ChangeCharaChip(int QuestNumber)
	{
		if(CharaChip == null || QuestNumber < 1){
			return;
		}
		string stgNo = QuestNumber.ToString();
		
		if(QuestNumber < 100){ //１，２，３とか、主線を指す
			if (QuestList.transform.childCount > 0) {
				foreach (Transform child in QuestList.transform)
				{
					if (child.gameObject.activeSelf && child.name == stgNo) {
						CharaChip.transform.position = child.position;
						CharaChip.transform.localPosition += CharaChipOffset;
						break;
					}
		   		}
			}
		}else{  //100とか1002とかが来た場合はただの１でいい
			if (QuestList.transform.childCount > 0) {
				foreach (Transform child in QuestList.transform)
				{
					if (child.name == "1") {
						CharaChip.transform.position = child.position;
						CharaChip.transform.localPosition += CharaChipOffset;
						break;
					}
		   		}
			}
		}
	}
	
	/// <summary>
	/// The first call builds one mission box per kind and opens window 8. Later calls toggle window
	/// 8. When no box is still active, the all-missions-complete message is started.
	/// </summary>
	public void ShowMission()
	{
		if (missionCreated) {
			WindowChange("8");
			bool allComp = false;
			foreach (Transform child in MissionListRoot.transform) {
				if (child.gameObject.activeSelf) {
					allComp = true;
					break;
				}
			}
			if (! allComp) {
				compCoroutine = MissionComp();
				StartCoroutine(compCoroutine);
			}
			return;
		}
		
		if (MissionListRoot == null || MissionBoxPrefab == null || ! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		
		GameObject clone = null;
		UILabel[] label = null;
		UISprite sprite = null;
		UISprite image = null;
		GameObject targetObj = null;
		UISlider slider = null;
		ButtonMessenger bm = null;
		bool create = true;
		bool active = false;
		bool barOn = false;
		int kind = 0;
		int progress = 0;
		string defeatKey = string.Empty;
		
		MissionListRoot.SetActive(true);
		
		// Within a run of entries of the same kind, only the first uncollected one gets a box. A
		// collected entry leaves kind unchanged, so the next entry of that kind is checked in its
		// place. Example: with STORY_1 collected, STORY_5 gets a box and STORY_10 is skipped.
		foreach(string key in MissionList.Keys){
			create = true;
			active = false;
			barOn = false;
			defeatKey = string.Empty;
			targetObj = null;
			bm = null;
			progress = 0;
			
			if (kind != MissionList[key].kind) {
				if (SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.ContainsKey(key)) {
					if (SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData[key].Get) {
						create = false;
					} else {
						kind = MissionList[key].kind;
					}
				} else {
					kind = MissionList[key].kind;
				}
			} else {
				create = false;
			}
			
			if(create){
				clone = NGUITools.AddChild(MissionListRoot, MissionBoxPrefab);
				clone.name = key;

				label = clone.GetComponentsInChildren<UILabel>();
				
				foreach(UILabel chdLabel in label) {
					switch(chdLabel.name){
					case "Name":
						chdLabel.text = MissionList[key].name;
						break;
					case "Request":
						chdLabel.text = MissionList[key].request;
						break;
					case "ItemNum":
						chdLabel.text = "×" + MissionList[key].gem;
						break;
					case "ProgressLabel":
						// Kind 10 and up shows defeats capped at needNum, or 0 when there is no
						// count yet. Kind 2 caps totalStar at needNum. Kind 1 shows "1 / 1" once
						// newStage reaches needNum or any lap is complete.
						if(MissionList[key].kind >= 10){
							defeatKey = MissionList[key].kind.ToString();
							if (SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount.ContainsKey(defeatKey)) {
								barOn = true;
								progress = SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount[defeatKey];
								if (progress >= MissionList[key].needNum) {
									progress = MissionList[key].needNum;	
								}
								chdLabel.text = progress + "/" + MissionList[key].needNum;
							} else {
								chdLabel.text = "0/" + MissionList[key].needNum;
							}
						} else if(MissionList[key].kind == 2){
							if (totalStar > MissionList[key].needNum) {
								chdLabel.text = MissionList[key].needNum + "/" + MissionList[key].needNum;
							} else {
								chdLabel.text = totalStar + "/" + MissionList[key].needNum;
							}
						} else if(SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= MissionList[key].needNum || SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap >= 1){
							chdLabel.text = "1 / 1";
						} else {
							chdLabel.text = "0 / 1";
						}
						break;
					}
				}

				// Fill ratio: 30 slimes against 50 gives 0.6. A box can be claimed only when it is
				// full and Gem plus the reward is at most 999.
				slider = clone.transform.FindChild ("Progress").GetComponent<UISlider>();
				if (slider != null) {
					if (MissionList[key].kind >= 10) {
						if (barOn) {
							if (progress >= MissionList[key].needNum) {
								slider.value = 1f;
								if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[key].gem <= 999) {
									active = true;
								}
							} else {
								slider.value = ((float)progress / (float)MissionList[key].needNum);
							}
						} else {
							slider.value = 0f;
						}
					} else if(MissionList[key].kind == 2){
						if (totalStar >= MissionList[key].needNum) {
							slider.value = 1f;
							if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[key].gem <= 999) {
								active = true;
							}
						} else {
							slider.value = ((float)totalStar / (float)MissionList[key].needNum);
						}
					} else if(SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= MissionList[key].needNum || SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap >= 1){
						slider.value = 1f;
						if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[key].gem <= 999) {
							active = true;
						}
					} else {
						slider.value = 0f;
					}
				}
				
				targetObj = clone.transform.FindChild("RewardBase/Reward").gameObject;
				GameObject gemObj = clone.transform.FindChild("RewardItem").gameObject;
				
				if (targetObj != null && gemObj != null) {
					sprite = targetObj.GetComponent<UISprite>();
					image = gemObj.GetComponent<UISprite>();
					// A claimable box enables the reward collider, uses the active sprite and
					// colour, and gives its ButtonMessenger this object and the mission key.
					// Otherwise the collider is disabled and the button is greyed.
					if (active) {
						targetObj.collider.enabled = true;
						sprite.spriteName = "btn4_02";
						image.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
						bm = targetObj.GetComponent<ButtonMessenger>();
						bm.target = this.gameObject;
						bm.SetValue(key);
					} else {
						targetObj.collider.enabled = false;
						sprite.spriteName = "btn4_no";
						image.color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
					}
				}
			}
		}
		
		// The first layout happens without animation. Later reward updates switch animation on.
		MissionListGrid.animateSmoothly = false;
		MissionListGrid.Reposition();
		
		if (MissionList.Count > 5) {
			MissionScrollView.enabled = true;
			MissionScrollView.ResetPosition();
		} else {
			MissionScrollView.ResetPosition();
			MissionScrollView.enabled = false;
		}
		// missionCreated is set before the window opens, so later calls take the reuse path.
		missionCreated = true;
		WindowChange("8");
		
		// No box was created, meaning every mission has been collected, so the completion message
		// runs at once.
		if (MissionListRoot.transform.childCount == 0) {
			compCoroutine = MissionComp();
			StartCoroutine(compCoroutine);
		}
	}
	
	/// <summary>
	/// Shows the all-complete message and waits for it to close. The following WindowChange("8")
	/// then closes the mission window if it is open.
	/// </summary>
	private IEnumerator MissionComp()
	{
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		string labelText = "ミッションは全てクリアしました";
		yield return StartCoroutine (SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont ("MiniMessage", labelText, "ミッション完了", true, false));
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
		WindowChange("8");
		compCoroutine = null;
	}

	/// <summary>
	/// Already-collected keys are ignored. Otherwise mainReady is cleared so no other handler runs
	/// during the reward sequence.
	/// </summary>
	private void GetMissionReward(string key)
	{
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		bool missionComp = false;
		if (MissionList.ContainsKey(key) && 
		    SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.ContainsKey(key) && 
		    SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData[key].Get) {
			missionComp = true;
		}
		if (! missionComp) {
			SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
			StartCoroutine(GetRewardProcess(key));
		}
	}
	
	/// <summary>
	/// Checks the mission again, grants the gems, saves, shows the reward dialog and then turns the
	/// box into the next tier or removes it. It sets mainReady again on every path.
	/// </summary>
	private IEnumerator GetRewardProcess(string key)
	{
		yield return new WaitForSeconds(0.3f);
		
		GameObject targetObj = null;
		bool completeFlag = false;
		string defeatKeyTEXT = string.Empty;
		bool missionEnable = false;
		
		// Boxes are named after the key they currently show, because MissionBoxUpdate renames a
		// reused box.
		foreach(Transform child in MissionListRoot.transform){
			if (child.name == key) {
				targetObj = child.gameObject;
				break;
			}
		}

		// Completion is checked again with the same rules as ShowMission. The 999 gem limit is not
		// checked here.
		if (targetObj != null) {
			if (MissionList[key].kind >= 10) {
				defeatKeyTEXT = MissionList[key].kind.ToString();
				if (SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount.ContainsKey(defeatKeyTEXT)) {
					if (SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount[defeatKeyTEXT] >= MissionList[key].needNum) {
						completeFlag = true;
					}
				}
			} else if (MissionList[key].kind == 2) {
				if (totalStar >= MissionList[key].needNum) {
					completeFlag = true;
				}
			} else if(SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= MissionList[key].needNum || SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap >= 1){
				completeFlag = true;
			}
			
			if (completeFlag) {
				// Marks the mission as collected, creating the record with Value 100 when none
				// exists.
				if (SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.ContainsKey(key)) {
					SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData[key].Get = true;
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.Add(key, new GameDataList.AchieveData(){ Value = 100, Get = true });
				}
				
				int getGem = MissionList[key].gem;
				// The dialog text shows the old gem count followed by the new one, using colour
				// tags.
				string rewardText = "[675442]" + SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + "→[5fdbee]" + (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + getGem) + "[-]";
				
				SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem = SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + getGem;
				SingletonMonoBehaviour<CommonController>.Instance.saveMyData = true;
				SingletonMonoBehaviour<CommonController>.Instance.saveAchieve = true;
				
				// The save flags are set before SaveCheck(true), so the gems and the achievement
				// are both stored.
				SingletonMonoBehaviour<CommonController>.Instance.SaveCheck(true);
				SingletonMonoBehaviour<AchieveManager>.Instance.CompleteAchievement(key);
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_mission_reward");
				
				string seName = string.Empty;
				
				SendMessage("UpdateLabel");
				
				yield return StartCoroutine (SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont ("Reward", rewardText, "報酬獲得!!", true, false));
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
	
				// When a next tier exists, the same box is reused. It is hidden, the grid is laid
				// out again, and 0.3 seconds later it is shown again so the grid animates the
				// swap. With no next tier, the box stays hidden and missionEnable records whether
				// any other box is still active.
				if (MissionBoxUpdate(key, targetObj)) {
					MissionListGrid.animateSmoothly = true;
					NGUITools.SetActive(targetObj, false);
					MissionListGrid.Reposition();
					yield return new WaitForSeconds(0.3f);
					MissionListGrid.animateSmoothly = true;
					NGUITools.SetActive(targetObj, true);
					MissionListGrid.Reposition();
					seName = "se_char_set1";
					missionEnable = true;
				} else {
					MissionListGrid.animateSmoothly = true;
					NGUITools.SetActive(targetObj, false);
					MissionListGrid.Reposition();
					seName = "se_char_set1";
					
					foreach (Transform child in MissionListRoot.transform) {
						if (child.gameObject.activeSelf) {
							missionEnable = true;
							break;
						}
					}
				}
				// A "yes" from the reward dialog goes on to holdButtom(1), the party window.
				// mainReady is set first because holdButtom returns while it is false.
				if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes") {
					SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
					holdButtom(1);
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay(seName);
					SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
					// When no box is left, the mission window is closed.
					if(! missionEnable){
						WindowChange("8");
					}
				}
			}
		}
		// Also reached when the box is missing or the mission is not complete, so input always
		// comes back.
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
	}
	
	/// <summary>
	/// Finds the next tier of the same kind (no + 1) and rewrites the given box for it, including
	/// label, slider and reward button. Returns true whenever a next tier exists, even if it cannot
	/// be claimed yet. Example: ENEMY_1_2 (12) leads to ENEMY_1_3 (13). STAR_150 (10) matches no
	/// entry, because the entry numbered 11 has kind 10.
	/// </summary>
	private bool MissionBoxUpdate(string nowkey, GameObject clone)
	{
		bool active = false;
		string nextKey = string.Empty;
		int no = MissionList[nowkey].no;
		int kind = MissionList[nowkey].kind;
		
		foreach(string key in MissionList.Keys){
			if (MissionList[key].kind == kind && MissionList[key].no == no + 1) {
				nextKey = key;
				break;
			}
		}
		
		if (! string.IsNullOrEmpty(nextKey)) {
			GameObject targetObj = null;
			UILabel[] label = null;
			UISprite sprite = null;
			UISprite image = null;
			UISlider slider = null;
			ButtonMessenger bm = null;
			string defeatKeyTEXT = string.Empty;
			bool getReward = false;
			int progress = 0;
			
			// The box is renamed to the new key, so later lookups by name find it.
			clone.name = nextKey;
			label = clone.GetComponentsInChildren<UILabel>();
			
			foreach(UILabel chdLabel in label) {
				switch(chdLabel.name){
				case "Name":
					chdLabel.text = MissionList[nextKey].name;
					break;
				case "Request":
					chdLabel.text = MissionList[nextKey].request;
					break;
				case "ItemNum":
					chdLabel.text = "×" + MissionList[nextKey].gem;
					break;
				case "ProgressLabel":
					if(MissionList[nextKey].kind >= 10){
						defeatKeyTEXT = MissionList[nextKey].kind.ToString();
						progress = SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount[defeatKeyTEXT];
						if(progress >= MissionList[nextKey].needNum){
							progress = MissionList[nextKey].needNum;
						}
						chdLabel.text = progress + "/" + MissionList[nextKey].needNum;
					} else if(MissionList[nextKey].kind == 2){
						if (totalStar > MissionList[nextKey].needNum) {
							chdLabel.text = MissionList[nextKey].needNum + "/" + MissionList[nextKey].needNum;
						} else {
							chdLabel.text = totalStar + "/" + MissionList[nextKey].needNum;
						}
					} else if(SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= MissionList[nextKey].needNum || SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap >= 1){
						chdLabel.text = "1 / 1";
					} else {
						chdLabel.text = "0 / 1";
					}
					break;
				}
			}
			
			slider = clone.transform.FindChild ("Progress").GetComponent<UISlider>();
			if (slider != null) {
				if (MissionList[nextKey].kind >= 10) {
					if(progress >= MissionList[nextKey].needNum){
						slider.value = 1f;
						if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[nextKey].gem <= 999) {
							getReward = true;
						}
					} else {
						slider.value = ((float)progress / (float)MissionList[nextKey].needNum);
					}
				} else if(MissionList[nextKey].kind == 2){
					if (totalStar >= MissionList[nextKey].needNum) {
						slider.value = 1f;
						if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[nextKey].gem <= 999) {
							getReward = true;
						}
					} else {
						slider.value = ((float)totalStar / (float)MissionList[nextKey].needNum);
					}
				} else if(SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= MissionList[nextKey].needNum || SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap >= 1){
					slider.value = 1f;
					if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[nextKey].gem <= 999) {
						getReward = true;
					}
				} else {
					slider.value = 0f;
				}
			}
			
			targetObj = clone.transform.FindChild("RewardBase/Reward").gameObject;
			GameObject gemObj = clone.transform.FindChild("RewardItem").gameObject;
			
			if (targetObj != null && gemObj != null) {
				sprite = targetObj.GetComponent<UISprite>();
				image = gemObj.GetComponent<UISprite>();
				if (getReward) {
					targetObj.collider.enabled = true;
					sprite.spriteName = "btn4_02";
					image.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
					bm = targetObj.GetComponent<ButtonMessenger>();
					bm.target = this.gameObject;
					bm.SetValue(nextKey);
				} else {
					targetObj.collider.enabled = false;
					sprite.spriteName = "btn4_no";
					image.color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
				}
			}
			// Once gems plus the next reward pass 999, every reward button in the list is greyed
			// out.
			if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + MissionList[nextKey].gem > 999) {
				MissionAllOff();
			}
			active = true;
		}
		return active;
	}
	
	/// <summary>
	/// Turns off every reward button in the list: colliders are disabled and the sprites turned
	/// grey. Unlike a single disabled box, the sprite name is left as it is.
	/// </summary>
	private void MissionAllOff()
	{
		UISprite[] sprites = MissionListRoot.GetComponentsInChildren<UISprite>();
		
		if (sprites != null && sprites.Length > 0) {
			for(int i = 0; i < sprites.Length; i++) {
				if (sprites[i].name == "Reward") {
					sprites[i].gameObject.collider.enabled = false;
					sprites[i].color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
				}
			}
		}
	}

	/// <summary>
	/// Stage button handler. &amp;&amp; binds tighter than ||. Main stages (below 100) need
	/// newStage ≥ number, and side stages (101 and up) need sideStage + 100 ≥ number. 100 itself
	/// passes neither test. Example: sideStage 3 allows 101 to 103.
	/// </summary>
	public void SelectQuest(int selectNumber)
	{
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}

		if (selectNumber < 100 && SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage >= selectNumber || selectNumber >= 101 && SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage + 100 >= selectNumber) {
			// mainReady stays false until SelectQuestStart sets it again on every exit.
			SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
			if (star0 != null && star1 != null && star2 != null) {
				string key = selectNumber.ToString();
				if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.ContainsKey(key)) {
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[key].inTime) {
						star0.spriteName = "quest_star_02";
					} else {
						star0.spriteName = "quest_star_01";
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[key].alive) {
						star1.spriteName = "quest_star_02";
					} else {
						star1.spriteName = "quest_star_01";
					}
					if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[key].safety) {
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
	/// Before starting a stage it checks the party, the AP and the player's confirmation, then
	/// loads the stage data and changes scene. Any failed check leaves the player on this screen
	/// with input enabled again.
	/// </summary>
	private IEnumerator SelectQuestStart(int selectNumber)
	{
		bool decide = true;
		string labelText = string.Empty;
		bool deckActive = false;

		// The party counts as set if any entry of set0 is above 0.
		for(int i = 0; i < SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0.Length; i ++){
			if (SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[i] > 0) {
				deckActive = true;
				break;
			}
		}
		
		GameDataList.StageList selectStage = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == selectNumber);
		
		if (selectStage != null) {
			if (deckActive) {
				if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap >= selectStage.useAP) {
					// Any window other than the stage list is closed before the confirmation
					// dialog.
					if(SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 3){
						SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowClose(false,false);
					}
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
					yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("CustomWindow2", string.Empty, "クエストを開始します", false, false));
					if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn != "yes") {
						SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
						decide = false;
					}
				} else if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap < SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getMaxAP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank) && SingletonMonoBehaviour<CommonController>.Instance.CheckRecovery()) {
					bool result = false;
					yield return StartCoroutine(SingletonMonoBehaviour<ServerAPI>.Instance.ServerTimeCheck((r) => result = r));
					if (result) {
						result = false;
						yield return StartCoroutine(RecoveryShare((r) => result = r));
					} else {
						labelText = "[675442][d88080]APが不足しています。[-]";
						SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
						yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", labelText, "クエスト確認"));
						SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
					}
					decide = false;
				} else {
					labelText = "[675442][d88080]APが不足しています。[-]";
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
					yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", labelText, "クエスト確認"));
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
					decide = false;
				}
			} else {
				decide = false;
				labelText = "[675442][d88080]出撃するキャラクターがいません。[-]\nパーティーをセットしてください。";
				yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", labelText, "クエスト確認"));
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
				SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
				yield break;
			}

			if (decide){
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_decide1");
				// Stage data is loaded from the resource path Stage/StageData plus the stage
				// number.
				GameDataList.StageData stageData = SingletonMonoBehaviour<CommonController>.Instance.dataManager.ParamLoadResources<GameDataList.StageData>(new GameDataList.StageData(),string.Format("Stage/StageData{0}", selectNumber));
				if (stageData != null) {
					SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo = selectNumber;
					// MovieKind is written only for a positive movie value, so a 0 keeps the value
					// stored earlier.
					if(stageData.movie > 0){
						SingletonMonoBehaviour<CommonController>.Instance.commonTempData.MovieKind = stageData.movie;
					}
					SingletonMonoBehaviour<CommonController>.Instance.saveCommonTemp = true;
					// mainReady must be true before ChangeLevel, which returns while it is false.
					// Movie values 1, 4 and 5 go to the Movie scene when movieEnable is on.
					SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
					if(movieEnable && (stageData.movie == 1 || stageData.movie == 4 || stageData.movie == 5)){
						SingletonMonoBehaviour<CommonController>.Instance.startMovie = true;
						ChangeLevel("Movie");
					}else{
						ChangeLevel("Quest");
					}
					yield break;
				} else {
					Garvevik.Debug.LogError("StageData Empty : ");
				}
			}
		}
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
	}
	
	/// <summary>
	/// Offers AP recovery in exchange for a share post. The callback gets true whenever the player
	/// chose "yes", whether or not ShareRecovery succeeded.
	/// </summary>
	private IEnumerator RecoveryShare(System.Action<bool> callback)
	{
		bool res = false;
		
		string labelText = "[675442][d88080]APが不足しています。[-]\n\nこの画面からツイートすると、\n[ff7a03]1日1回までAPを回復できます。[-]\nツイートしますか？";
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		// decideBtn is cleared before the dialog, so a "yes" left from an earlier prompt is not
		// read as this answer.
		SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = string.Empty;
		yield return StartCoroutine (SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont ("Decide", labelText, "ツイート確認"));
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes") {
			res = true;
			gameObject.SendMessage("twitterShareWithResourceImg");
			// Waits a second after the share message before ShareRecovery is asked.
			yield return new WaitForSeconds(1f);
			if (SingletonMonoBehaviour<CommonController>.Instance.ShareRecovery()) {
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_mission_reward");
				labelText = "[675442][ff7a03]APが回復しました！[-]";
				yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", labelText, "ツイート結果"));
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
			}
		} else {
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
		}
		callback(res);
	}
	
	private void ReviewPlease()
	{
		StartCoroutine(ReviewPleaseStart());
	}

	/// <summary>
	/// Asks whether to leave a review and sends "GoReview" to this GameObject on "yes". decideBtn
	/// is cleared first for the same reason as in RecoveryShare.
	/// </summary>
	private IEnumerator ReviewPleaseStart()
	{
		string labelText = "[675442]よろしければゲームの評価をしてください。レビューしていただけますか？";
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = string.Empty;
		yield return StartCoroutine (SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont ("MiniDecide", labelText, "レビュー確認"));
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes") {
			gameObject.SendMessage("GoReview");
		} else {
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
		}
	}

	/// <summary>
	/// Sets MovieKind to 0, saves the temp data and goes to the Movie scene. ChangeLevel ignores
	/// this while mainReady is false.
	/// </summary>
	private void OpeningReStart()
	{
		SingletonMonoBehaviour<CommonController>.Instance.commonTempData.MovieKind = 0;
		SingletonMonoBehaviour<CommonController>.Instance.saveCommonTemp = true;
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		ChangeLevel("Movie");
	}
	
	/// <summary>
	/// Runs at once rather than as a coroutine. It activates the numbered window if it is inactive
	/// and sends it "WindowOpen" with its number.
	/// </summary>
	protected void WindowOpenCoroutine(int windowNumber)
	{
		if (! SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[windowNumber].activeSelf) {
			NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[windowNumber], true);
		}
		SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[windowNumber].SendMessage("WindowOpen", windowNumber);
	}
	
	/// <summary>
	/// Leaves this scene. It returns during a fade, for an empty name or while mainReady is false.
	/// Then it closes any open window silently, clears mainReady to block further taps, fades the
	/// music, saves, and starts the scene change with FadeOutTime.
	/// </summary>
	protected void ChangeLevel(string SceneName)
	{
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading || string.IsNullOrEmpty(SceneName)) {
			return;
		}
		
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive && 
		    SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber < 99) {
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber, false, true, false);
		}
		SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
		SingletonMonoBehaviour<CommonController>.Instance.musicController.fadeOut(0f, 1f);
		SingletonMonoBehaviour<CommonController>.Instance.SaveCheck(true);
		SingletonMonoBehaviour<CommonController>.Instance.omotenashiController.HidePromise();
		StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.changeScene(SceneName, FadeOutTime));
	}

	/// <summary>
	/// Starts the Quest scene change directly and returns false only while a fade is running. It
	/// does not check mainReady or save the way ChangeLevel does.
	/// </summary>
	private bool TempQuestStart()
	{
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading) {
			return false;
		}
		
		StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.changeScene("Quest", FadeOutTime));
		return true;
	}
	
	/// <summary>
	/// Debug builds only: sets ChargeTime to the Unix epoch in UTC and raises AP to the rank
	/// maximum.
	/// </summary>
	private void APRecovery()
	{
		if (Debug.isDebugBuild) {
			SingletonMonoBehaviour<CommonController>.Instance.mydata.ChargeTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			SingletonMonoBehaviour<CommonController>.Instance.changeAP(SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getMaxAP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank));
		}
	}
	
	/// <summary>
	/// Saves first, then closes any open window silently and passes the back key to DetectBackKey
	/// for the current scene.
	/// </summary>
	private void Quit()
	{
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading) {
			return;
		}
		if (! SingletonMonoBehaviour<CommonController>.Instance.mainReady) {
			return;
		}
		
		SingletonMonoBehaviour<CommonController>.Instance.SaveCheck(true);
		
		if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber < 99) {
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber, false, true, false);
		}
		SingletonMonoBehaviour<CommonController>.Instance.DetectBackKey(Application.loadedLevelName);
	}

	/// <summary>
	/// Hides the mask. BackKeyWatch shows it again on the next frame if a window is still open.
	/// </summary>
	private void QuitCancel()
	{
		MapMask.SetActive(false);
	}
	
	/// <summary>
	/// Debug builds only: toggles the numbered scene window on or off.
	/// </summary>
	private void ShowDebugWindow(int windowNo)
	{
		if (Debug.isDebugBuild) {
			if (SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[windowNo].activeSelf) {
				SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[windowNo].SetActive(false);
			} else {
				SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[windowNo].SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Debug builds only: adds the parsed amount to RP, refreshes the labels through MainController
	/// and marks the data for saving.
	/// </summary>
	public void giveRP(string exp)
	{
		if (Debug.isDebugBuild) {
			SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp = SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp + System.Convert.ToInt32(exp);
			SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("UpdateLabel");
			SingletonMonoBehaviour<CommonController>.Instance.saveMyData = true;
		}
	}
	
	/// <summary>
	/// Debug builds only. Ranks of 0 or below are ignored. For rank 2 and up, RP is set to
	/// getNeedRP(rank - 1, false); for rank 1 it is set to 0.
	/// </summary>
	public void changeRank(string textValue)
	{
		if (Debug.isDebugBuild) {
			int rank = System.Convert.ToInt32(textValue);
			if (rank > 0) {
				SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank = rank;
				if (rank > 1) {
					SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(rank - 1, false);
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp = 0;
				}
				SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("UpdateLabel");
				SingletonMonoBehaviour<CommonController>.Instance.saveMyData = true;
			}
		}
	}
	
	/// <summary>
	/// Debug builds only: sets Gold to the parsed value when it is positive.
	/// </summary>
	public void changeGold(string textValue) 
	{
		if (Debug.isDebugBuild) {
			int setGold = System.Convert.ToInt32(textValue);
			if (setGold > 0) {
				SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold = setGold;
				SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("UpdateLabel");
				SingletonMonoBehaviour<CommonController>.Instance.saveMyData = true;
			}
		}
	}
	
	/// <summary>
	/// Debug builds only: sets Gem when it is positive. At 999 or above no mission reward can be
	/// claimed, because Gem plus reward must stay at or below 999.
	/// </summary>
	public void changeGem(string textValue) 
	{
		if (Debug.isDebugBuild) {
			int setGem = System.Convert.ToInt32(textValue);
			if (setGem > 0) {
				SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem = setGem;
				SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("UpdateLabel");
				SingletonMonoBehaviour<CommonController>.Instance.saveMyData = true;
			}
		}
	}
	
	/// <summary>
	/// Debug builds only. The three flags set inTime, alive and safety, and the whole score list is
	/// saved before debug window 19 is toggled. totalStar is not worked out again, so kind 2
	/// missions see the change only after initializeWindow runs again.
	/// </summary>
	public void changeStar(string stageNo, bool starFlg0, bool starFlg1, bool starFlg2)
	{
		if (Debug.isDebugBuild && ! string.IsNullOrEmpty(stageNo)) {
			if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.ContainsKey(stageNo)) {
				if (starFlg0) {
					SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageNo].inTime = true;
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageNo].inTime = false;
				}
				if (starFlg1) {
					SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageNo].alive = true;
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageNo].alive = false;
				}
				if (starFlg2) {
					SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageNo].safety = true;
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[stageNo].safety = false;
				}
			} else {
				SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.Add(stageNo, new GameDataList.recordData(){ inTime = starFlg0, alive = starFlg1, safety = starFlg2 });
			}
			SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.HIScoreList>(SingletonMonoBehaviour<CommonController>.Instance.questScoreList);
			ShowDebugWindow(19);
		}
	}

	/// <summary>
	/// Debug builds only: sets a defeat count from the parsed value. An unknown selector leaves
	/// kind empty, and nothing changes.
	/// </summary>
	public void giveMissionValue(string value, string select)
	{
		if (Debug.isDebugBuild) {
			string kind = string.Empty;
			string key = string.Empty;
			switch(select){
			case "スライム":
				kind = "10";
				key = "ENEMY_1_";
				break;
			case "ローパー":
				kind = "20";
				key = "ENEMY_2_";
				break;
			case "オーク":
				kind = "30";
				key = "ENEMY_3_";
				break;
			case "ゴースト":
				kind = "40";
				key = "ENEMY_4_";
				break;
			case "ボス":
				kind = "100";
				key = "ENEMY_5_";
				break;
			}
			
			if (kind != string.Empty) {
				if (SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount.ContainsKey(kind)) {
					SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount[kind] = System.Convert.ToInt32(value);
				} else {
					SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount.Add(kind, System.Convert.ToInt32(value));
				}
				SingletonMonoBehaviour<CommonController>.Instance.saveDefeat = true;
				GameObject targetObj = null;
				string targetKey = string.Empty;
				// Only the first box whose name starts with the kind's key prefix gets its
				// progress text updated. Its slider and reward button are left as they were.
				foreach(Transform child in MissionListRoot.transform){
					if (child.name.StartsWith(key)) {
						targetKey = child.name;
						targetObj = child.gameObject;
						break;
					}
				}
				if (targetObj != null) {
					UILabel[] label = targetObj.GetComponentsInChildren<UILabel>();
					foreach(UILabel chdLabel in label){
						if (chdLabel.name == "ProgressLabel") {
							if(MissionList[targetKey].kind >= 10){
								chdLabel.text = SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount[kind] + "/" + MissionList[targetKey].needNum;
							}
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// One row of the MissionList table. MissionList explains what no, kind, needNum and gem
	/// control.
	/// </summary>
	public class MissionData
	{
		public int no;
		public int kind;
		public string name;
		public string request;
		public int needNum;
		public int gem;
	}
	
	/// <summary>
	/// Holds the parts of one prebuilt stage box. initializeWindow finds them by child name.
	/// </summary>
	[System.Serializable]
	public class StageBoxData
	{
		public GameObject stageBox;
		public UISprite newLabel;
		public UISprite clearLabel;
		public UILabel stageNo;
		public UILabel stageName;
		public UILabel apLabel;
		public UILabel lvLabel;
		public UISprite star0;
		public UISprite star1;
		public UISprite star2;
	}
}
