/*
 * Drives a unit status window. Start looks up the scene controllers and child widgets and sets
 * ready only when every lookup has run. WindowOpen swaps window 4 for window 5, and a coroutine
 * waits for ready when Start has not run yet. ListSetUP shows one unit by Id: it puts its model on
 * the stage, caches its status and face texture in slots indexed Id-1, sets the type icon and
 * fills the labels through SetListLabel. SkillLvUP and the SkillUpProcess coroutine confirm, pay
 * for and animate a skill level-up, and LvUpBtnActive keeps the button in step with the player's
 * funds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UnitStatusController : MonoBehaviour {
	/// <summary>
	/// Start sets this to true as it begins. With ready still false, WindowOpen can then tell
	/// "Start ran but stopped early" (ignore the call) from "Start has not run yet" (wait for it).
	/// </summary>
	public bool	isStart;
	//表示スイッチ
	public bool	isActive = false;
	//スタートしているか
	public bool ready = false;

	[SerializeField]
	private GameObject UnitStageBase;

	[SerializeField]
	private GameObject UnitStage;

	//入手済みユニット用のキャラのボタンタイル
	[SerializeField]
	private UITexture charaIcon;

	//タイプマーク
	[SerializeField]
	private UISprite TypeIcon;
	
	//レベルアップボタン
	[SerializeField]
	private GameObject lvUpBtn;
	
	[SerializeField]
	private UISprite lvUpBtnSprite;

	//レベルアップボタンのメッセンジャー
	[SerializeField]
	private ButtonMessenger lvUpBtnMessenger;

	//ジェムと金貨の必要の確認用ラベル
	[SerializeField]
	private UILabel confirmGem;
	[SerializeField]
	private UILabel confirmGold;

	//経験値スライダー
	private	UISlider	expSlider;
	//キャラ情報を変えるラベル
	private UILabel[] labelArr;
	
	//転成前のキャラにはレベルシアターがないため
	private UILabel SkillLvLabel;

	//ウィンドウの横スクロール
	[SerializeField]
	private UICenterOnChild	infoCenter;

	/// <summary>
	/// Refreshed at the end of SetListLabel so the changed label texts are redrawn.
	/// </summary>
	private UIPanel scrollPanel;

	//開始位置
	[SerializeField]
	private Vector2 stageBasePosition = Vector2.zero;

	[SerializeField]
	private Transform childWIndow1 = null;

	[SerializeField]
	private Transform childWIndow2 = null;
	
	//使用者の画像
	[SerializeField]
	private Texture[] charaTexture = new Texture[10];
	//使用者のオブジェクト
	[SerializeField]
	private GameObject[] PlayerObject = new GameObject[10];
	//使用者のステータス
	[SerializeField]
	private DataCalculation.PlayerStatus[]	characterStatus = new DataCalculation.PlayerStatus[10];

	//レベルアップ関連ボタンの色の明るさ
	[SerializeField]
	private Color enableColor = new Color(1f,1f,1f,1f);
	/// <summary>
	/// Tints the level-up button when it is disabled. LvUpBtnActive switches between this and
	/// enableColor.
	/// </summary>
	[SerializeField]
	private Color disabledColor = new Color(0f,0f,0f,1f);

	//プロフィール文
	private static readonly Dictionary<int, string> ProfileList = new Dictionary<int,string>(){
		{1, "騎士を目指している真面目な剣士。魔法剣が\n得意で軍師としての才能もあり、軍学校では\n主人公に戦術論を教わっている。"},
		{2, "魔法学校の問題児。まだ大成にはほど遠いが\n大魔術師になりうる才能を秘めている。\n自己中心的でトラブルメーカーだが、どこまでもまっすぐな少女。"},
		{3, "修道院より参加した少女。レイリアとは儀式・式典を通じて顔見知り。主人公の過去の勇名を知っており、静かに慕っている。"},
		{4, "銃に魅せられて弓兵隊に参加した元冒険者。\n王国屈指の銃の腕前をもつ。楽天家で大ざっぱ\nいつでも笑顔のムードメーカー。"},
		{5, "フォルティス王国第二王女。騎士の称号を持ち\n「剣姫」と呼ばれ王国民にも愛されている。\n勝ち気でやや我儘だが、王女らしい慈愛の\n持ち主。"},
		{6, "主人公の騎士時代の恩師の孫娘。実力はあるが\nいつも空回りしている。主人公を何かと気に\nかけ、世話を焼こうとする。"},
		{7, "長くから森に住む誇り高きエルフ。弓の腕前は\n他の追随を許さない。人と接することが少ない\nためか世間知らず。"},
		{8, "他国から来た薬師でセモリアに師事。頼まれる\nと断れない性格で、雑用も一手に引き受ける。\nメイド服は村民からのプレゼント。"},
		{9, "砂漠に住む火の民。長老の孫で、ロカロの町の\n代表。寡黙で冷静だが、時おり少女らしい一面\nも見せる。主人公に興味があるらしい…？"},
		{10, "かつてフェルディラント城とその周囲を\n滅ぼした伝説の火竜。心に深い傷を負ったが\nレイリア姫の誠実さに徐々に心を開いていく。"}
	};
/// <summary>
/// Initialize this instance.
/// </summary>
	void Start()
	{


		isStart = true;
		ready = false;
		// GameObject.FindWithTag returns null when nothing has the tag, and the GetComponent call
		// would then throw.
		if(this.selectQuestController == null) {
			this.selectQuestController = GameObject.FindWithTag("MainCont").GetComponent<SelectQuestController>();
		}

		if(this.unitSetController == null)
		{
			var unitWindow = GameObject.Find("UIRoot/UnitWindow");
			if(unitWindow != null)
			{
				this.unitSetController = unitWindow.GetComponent<UnitSetController>();
			}
		}


		// Without a UnitSetController, Start stops here and ready stays false. Because isStart is
		// already true, every later WindowOpen call returns at once.
		if(this.unitSetController == null)
		{
			return;
		}

		//入手済みユニットの情報を切り替えるラベル類
		if(this.labelArr == null) {
			// Gets the label components under this object once. SetListLabel and SkillUpProcess
			// pick their targets from this array by object name.
			labelArr = transform.GetComponentsInChildren<UILabel>();
		}

		//キャラボタンのラベル
		if(this.charaIcon == null) {
			// Each lookup below is skipped when the reference was already set in the inspector.
			// The paths are relative to this object.
			this.charaIcon = transform.FindChild("Chara/CharaIcon").GetComponent<UITexture>();
		}
		if(this.expSlider == null) {
			this.expSlider = transform.FindChild("info/InfoBg/ExpSlider").GetComponent<UISlider>();
		}

		if(this.infoCenter == null) {
			this.infoCenter = transform.FindChild("ScrollPanel/UIGrid").GetComponent<UICenterOnChild>();
		}

		//ステージ
		if(this.UnitStageBase == null) {
			this.UnitStageBase = transform.FindChild("UnitStageBase").gameObject;
		}
		if(this.UnitStage == null) {
			this.UnitStage = transform.FindChild("UnitStageBase/UnitStage").gameObject;
		}
		
		//レベルアッププロパティ
		if(this.lvUpBtn == null) {
			this.lvUpBtn = transform.FindChild("ScrollPanel/UIGrid/SkillInfo/LevelUPBtn").gameObject;
		}
		if(this.lvUpBtnSprite == null) {
			// Needs lvUpBtn from the step above, so it must stay after that lookup; the same holds
			// for lvUpBtnMessenger.
			this.lvUpBtnSprite = this.lvUpBtn.GetComponent<UISprite>();
		}

		//タイプマークControll
		if(this.TypeIcon == null) {
			this.TypeIcon = transform.FindChild("info/TypeIcon").GetComponent<UISprite>();
		}
		if(this.lvUpBtnMessenger == null) {
			this.lvUpBtnMessenger = this.lvUpBtn.GetComponent<ButtonMessenger>();
		}

		if(this.scrollPanel == null) {
			this.scrollPanel = transform.FindChild("ScrollPanel").GetComponent<UIPanel>();
		}

		// Set only when no early return happened, which lets WindowOpen and WindowOpenStart go
		// ahead.
		this.ready = true;
	}
	
	/// <summary>
	/// Hands the return to SelectQuestController with the same number and marks this window as not
	/// shown.
	/// </summary>
	public void WindowReturn(int openNumber){
		this.selectQuestController.WindowReturn(openNumber);
		this.isActive = false;
	}
	
	private IEnumerator windowReturnCoroutine;

	public	void	WindowOpen(int openNumber)
	{
		//クエスト選択画面からキャラ選択画面を開くボタンを押したら
		//ウィンドウ開閉コントローラーに対し開閉の命令をする関数
		//戻り値なし
		
		if (this.isStart && !this.ready) {
			return;
		}

		if (this.ready) {
			// Ready: closes window 4 and opens window 5 at once, using the numbering of the shared
			// window controller.
			CommonController.Instance.windowController.WindowClosing (4, false, true, false);
			CommonController.Instance.windowController.WindowOpening (5, false, true, false);
		} else {
			// Stops a pending wait from an earlier call, so repeated presses before Start finishes
			// open the window only once.
			if (this.windowReturnCoroutine != null) {
				StopCoroutine (windowReturnCoroutine);
				this.windowReturnCoroutine = null;
			}
			this.windowReturnCoroutine = WindowOpenStart (openNumber);
			StartCoroutine (this.windowReturnCoroutine);
		}

		// Set in both branches, even while the opening is still waiting for ready.
		isActive = true;
	}

	private	IEnumerator	WindowOpenStart(int openNumber){
		// Polls once per frame until Start has set ready.
		while (!this.ready) {
			yield return 0;
		}

		CommonController.Instance.windowController.WindowClosing (4, false, true, false);
		CommonController.Instance.windowController.WindowOpening (5, false, true, false);
	}


	
	[SerializeField]
	private UnitSetController unitSetController;

	[SerializeField]
	private SelectQuestController selectQuestController;

	/// <summary>
	/// Shows the unit with Id selectID. setLabel chooses whether the text labels are rewritten too;
	/// the model, icon, button and scroll position are always updated.
	/// </summary>
	public void ListSetUP(int selectID, bool setLabel)
	{
		// Undoes any move made by the level-up effect.
		this.UnitStageBase.transform.localPosition = this.stageBasePosition;

		// List.Find returns null when the player has no unit with this Id. Only the scroll
		// recentring below then happens.
		GameDataList.UnitData unitData = CommonController.Instance.unitList.unitData.Find(x => x.Id == selectID);
		
		if(unitData != null)
		{
			string playerName = "player" + selectID;

			// In the scene named SelectTutorial1 no model is shown or created.
			if(Application.loadedLevelName != "SelectTutorial1") {
				GameObject targetPlayerObject = null;
				//まだ出していないキャラは全て非表示
				foreach(Transform target in UnitStage.transform) {
					if(target.name == playerName) {
						targetPlayerObject = target.gameObject;
						targetPlayerObject.SetActive(true);
					} else {
						target.gameObject.SetActive(false);
					}
				}
				
				//出していないキャラなら新しく作る
				if(targetPlayerObject == null) {
					targetPlayerObject = CommonController.Instance.dataManager.LoadGameObjectResources("Player/Prefabs/" + playerName);
					if(targetPlayerObject != null) {
						this.PlayerObject[selectID-1] = Instantiate(targetPlayerObject) as GameObject;
						PlayerObject[selectID-1].name = playerName;
						PlayerObject[selectID-1].transform.parent = UnitStage.transform;
						PlayerObject[selectID-1].transform.localPosition = Vector3.zero;
						PlayerObject[selectID-1].transform.localScale = Vector3.one;
						PlayerObject[selectID-1].transform.localRotation = Quaternion.LookRotation(Vector3.zero);
					}
				}
			}
			// The status is cached on first view at the level current then; giveUnitExp clears it
			// when it changes the level.
			if(this.characterStatus[selectID-1] == null) {
				characterStatus[selectID-1] = CommonController.Instance.dataCalculation.GetPlayerStatus(selectID, unitData.Lv);
			}
			//スキルレベルによるボタンの明るさチェック
			LvUpBtnActive(unitData.SkillLV, selectID);
			//顔グラとマークのセットアップ
			//顔グラ
			if(this.charaTexture[selectID-1] == null) {
				// The face texture is loaded once per Id and reused on later views.
				this.charaTexture[selectID-1] = CommonController.Instance.dataManager.LoadTextureResources ("Texture/Player/player" + selectID);
			}
			this.charaIcon.mainTexture = this.charaTexture[selectID-1];
			//タイプマークのスプライト
			string typeIconName = string.Empty;
			// Unlisted Ids leave typeIconName empty, so the previous type icon stays.
			if(selectID == 1 || selectID == 6) {
				typeIconName = "typeIcon1";
			} else if(selectID == 3 || selectID == 8) {
				typeIconName = "typeIcon2";
			} else if(selectID == 5 || selectID == 9) {
				typeIconName = "typeIcon3";
			} else if(selectID == 4 || selectID == 7) {
				typeIconName = "typeIcon10";
			} else if(selectID == 2 || selectID == 10) {
				typeIconName = "typeIcon11";
			}
			if(!string.IsNullOrEmpty(typeIconName)) {
				this.TypeIcon.spriteName = typeIconName;
			}

			//ラベルも変えるなら行う
			if(setLabel)
			{
				this.SetListLabel(unitData, selectID);
			}
		}

		// Always scrolls back to the first child window, even when the unit was not found.
		this.infoCenter.enabled = true;
		this.infoCenter.CenterOn(this.childWIndow1);
	}
	
	//ユニット情報を代入する関数
	private	void	SetListLabel(GameDataList.UnitData unitData, int selectID)
	{
		//戻り値なし
		foreach(UILabel chiled in this.labelArr)
		{
			// Each label is matched by its object name. Labels whose names are not listed keep
			// their text.
			if(chiled.name == "UnitName")
			{
				//ユニット名
				chiled.text = characterStatus[selectID-1].Name;
				if(Debug.isDebugBuild) {
					// Debug builds only: sets the give-exp popup list under UnitStatusWindow to
					// this unit's name.
					var	popF=GameObject.FindWithTag("UIRoot").transform.FindChild("UnitStatusWindow/info/Debug/GiveExpForm/popupList").GetComponent<UIPopupList>();
					popF.value=chiled.text;
				}
			}
			else if(chiled.name == "LvLabel")
			{
				//キャラレベル
				chiled.text = unitData.Lv.ToString();
			}
			else if(chiled.name == "NextExpLabel")
			{
				//次のレベルまでの経験値
				int needExp = CommonController.Instance.dataCalculation.getNeedEXP(unitData.Lv, false);
				int needLvExp = CommonController.Instance.dataCalculation.getNeedEXP(unitData.Lv - 1, false);
				// Shows progress inside the current level, and the 1.0f forces float division. For
				// example, with thresholds 100 for Lv-1 and 200 for Lv and Exp 150, the slider is
				// 0.5 and the label reads 50.
				this.expSlider.value = 1.0f * (unitData.Exp - needLvExp) / (needExp - needLvExp);
				int nextLvExp = needExp - unitData.Exp;
				// Exp can be above the next threshold, for example at the level cap, so the
				// remaining amount is clamped to 0.
				if(nextLvExp < 0)
				{
					nextLvExp = 0;
				}
				chiled.text = nextLvExp.ToString();
			}
			else if(chiled.name == "HpLabel")
			{
				//HP
				chiled.text = characterStatus[selectID-1].MaxHP.ToString();
			}
			else if(chiled.name == "AtkLabel")
			{
				//STR
				chiled.text = characterStatus[selectID-1].Power.ToString();
			}
			else if(chiled.name == "SpdLabel")
			{
				//AGI
				chiled.text = characterStatus[selectID-1].Agi.ToString();
			}
			else if(chiled.name == "LoveLabel")
			{
				//	好感度
			}
			else if(chiled.name == "SkillLvLabel")
			{
				//	スキルレベル
				if(unitData.SkillLV < 30)
				{
					chiled.text = "[675442]スキルLv.[ff7a03]" + unitData.SkillLV.ToString();
				}
				else
				{
					chiled.text = "[675442]スキルLv.[ff7a03]MAX[-]";
				}
				// Kept so SkillUpProcess can update this label after a level-up. It stays null
				// until a call with setLabel true has found it.
				SkillLvLabel=chiled;
			}
			else if(chiled.name == "SkillName")
			{
				//	スキル名
				chiled.text = CommonController.Instance.dataCalculation.GetSkillName(selectID);
			}
			else if(chiled.name == "Description1")
			{
				//	スキル説明1
				chiled.text = CommonController.Instance.dataCalculation.GetSkillDescription(selectID, 1, unitData.SkillLV);
			}
			else if(chiled.name == "Description2")
			{
				//	スキル説明2
				chiled.text = CommonController.Instance.dataCalculation.GetSkillDescription(selectID, 2, unitData.SkillLV);
			}
			else if(chiled.name == "Description3")
			{
				//	スキル説明3
				chiled.text = CommonController.Instance.dataCalculation.GetSkillDescription(selectID, 3, unitData.SkillLV);
			}
			else if(chiled.name == "CharaInfoLabel")
			{
				//	キャラのプロフィール
				chiled.text = ProfileList[selectID];
			}
		}
		// Without the refresh, the panel may keep drawing the old label geometry.
		scrollPanel.Refresh();
	}
	
	/// <summary>
	/// Enables the level-up button only when skillLV is below 30 and both gold and gems cover the
	/// cost of the next level. Otherwise the collider is off, the sprite is dimmed and the
	/// messenger value is "0". Passing 99 always disables it.
	/// </summary>
	private void LvUpBtnActive(int skillLV, int selectID)
	{
		//レベルアップボタンの表示を変更する関数
		//戻り値なし

		//レベルアップフラグ
		bool OkLevelUp = false;
		
		//レベルアップ可能なら
		if(skillLV < 30)
		{
			//needGoldにスキルレベルアップに必要なお金を、needStoneに必要なジェムを代入する
			int needGold = 0;
			int needStone = 0;
			needGold = CommonController.Instance.dataCalculation.getNeedSkillGold(skillLV);
			needStone = CommonController.Instance.dataCalculation.getNeedSkillStone(skillLV);
			
			//それぞれ必要な分を持ってそうなら
			if((CommonController.Instance.mydata.Gold >= needGold) && (CommonController.Instance.mydata.Gem >= needStone))
			{
				//レベルアップフラグを立てる
				OkLevelUp=true;
			}
		}
		
		//レベルアップできるなら
		if(OkLevelUp)
		{
			this.lvUpBtn.collider.enabled = true;
			this.lvUpBtnSprite.color = this.enableColor;
			// The messenger carries the unit Id as text while the button is usable.
			this.lvUpBtnMessenger.SetValue(selectID.ToString());
		}
		else
		{
			this.lvUpBtn.collider.enabled = false;
			this.lvUpBtnSprite.color = disabledColor;
			this.lvUpBtnMessenger.SetValue("0");
		}
	}
	
	private IEnumerator skillUpProcess = null;

	/// <summary>
	/// Does nothing for an Id of 0 or below, or while window 5 is not the active window.
	/// </summary>
	private void SkillLvUP(int selectID)
	{
		//スキルレベルアップボタンを押したら動く関数
		//戻り値なし
		if (selectID > 0) {
			//現在画面上の操作が許される状態でなければ戻る
			if (CommonController.Instance.windowController.ActiveWindowNumber != 5) {
				return;
			}
			
			//プレイヤーがOKを押したので、SEを鳴らす
			CommonController.Instance.soundEffectController.CommonSePlay ("se_tap1");
			//キャラクターリストの登録場所を検知
			int unitArrNumber = CommonController.Instance.unitList.unitData.FindIndex (x => x.Id == selectID);
			
			//そのキャラクターが存在しているなら
			if (unitArrNumber >= 0) {
				//needGoldにスキルレベルアップに必要なお金を、needStoneに必要なジェムを代入する
				int needGold = 0;
				int needStone = 0;
				needGold = CommonController.Instance.dataCalculation.getNeedSkillGold (CommonController.Instance.unitList.unitData [unitArrNumber].SkillLV);
				needStone = CommonController.Instance.dataCalculation.getNeedSkillStone (CommonController.Instance.unitList.unitData [unitArrNumber].SkillLV);
				
				//それぞれ必要な分を持ってそうなら
				if ((CommonController.Instance.mydata.Gold >= needGold) && (CommonController.Instance.mydata.Gem >= needStone)) {
					//前の処理が残っているなら停止
					if (this.skillUpProcess != null) {
						StopCoroutine (this.skillUpProcess);
						this.skillUpProcess = null;
					}

					// Description index 4 at the current skill level is used as the dialog text.
					string text = CommonController.Instance.dataCalculation.GetSkillDescription (selectID, 4, CommonController.Instance.unitList.unitData [unitArrNumber].SkillLV);
					// Confirmation labels show before and after values. With 100 gems and a cost
					// of 30, the label reads 100→70.
					this.confirmGem.text = "[675442]" + CommonController.Instance.mydata.Gem + "→[5fdbee]" + (CommonController.Instance.mydata.Gem - needStone) + "[-]";
					this.confirmGold.text = "[675442]" + CommonController.Instance.mydata.Gold + "→[5fdbee]" + (CommonController.Instance.mydata.Gold - needGold) + "[-]";
					this.skillUpProcess = SkillUpProcess (unitArrNumber, text, needGold, needStone);
					StartCoroutine (this.skillUpProcess);
				}
			}
		}
	}

	private IEnumerator SkillUpProcess(int ArrNumber, string text, int needGold , int needStone) {
		// The window may have changed since SkillLvUP started this; in that case the coroutine
		// clears its handle and ends.
		if (CommonController.Instance.windowController.ActiveWindowNumber != 5) {
			this.skillUpProcess = null;
			yield break;
		}
		// Skill level 99 is above the cap, so the button is disabled while the dialog is open.
		LvUpBtnActive(99, 0);
		// Waits for the dialog coroutine to finish, then reads which button was pressed from
		// decideBtn.
		yield return StartCoroutine(CommonController.Instance.windowController.WindowCont("CustomWindow" ,text ,"レベルアップ確認"));
		
		if(CommonController.Instance.windowController.decideBtn == "yes")
		{
			//プレイヤー側の反応をSEで表現する
			CommonController.Instance.soundEffectController.CommonSePlay ("se_tap1");

			//スキルレベルアップに必要なお金・ジェムを引く処理

			//操作をブロック
			CommonController.Instance.enableBackKey = false;
			CommonController.Instance.windowController.fade.EnableMask (true, 0.7f);
			CommonController.Instance.mydata.Gold -= needGold;
			CommonController.Instance.mydata.Gem -= needStone;

			//スキルレベルアップ
			CommonController.Instance.unitList.unitData[ArrNumber].SkillLV++;

			//セーブを飛ばす
			CommonController.Instance.saveMyData = true;
			CommonController.Instance.saveUnitData = true;
			CommonController.Instance.SaveCheck(true);

			//左下のマイページデータの表示の更新
			CommonController.Instance.soundEffectController.CommonSePlay("se_level_up1");
			selectQuestController.mydataController.UpdateLabel();
			//入手済みユニットの情報を切り替えるラベル類
			if(CommonController.Instance.unitList.unitData[ArrNumber].SkillLV < 30)
			{
				SkillLvLabel.text = "[675442]スキルLv.[ff7a03]" + CommonController.Instance.unitList.unitData[ArrNumber].SkillLV.ToString();
			}
			else
			{
				SkillLvLabel.text = "[675442]スキルLv.[ff7a03]MAX[-]";
			}
			// Rewrites the skill descriptions at the new level.
			foreach(UILabel chiled in this.labelArr)
			{
				if(chiled.name=="Description1")
				{
					//	スキル説明1
					chiled.text = CommonController.Instance.dataCalculation.GetSkillDescription(CommonController.Instance.unitList.unitData[ArrNumber].Id, 1, CommonController.Instance.unitList.unitData[ArrNumber].SkillLV);
				}
				else if(chiled.name=="Description2")
				{
					//	スキル説明2
					chiled.text = CommonController.Instance.dataCalculation.GetSkillDescription(CommonController.Instance.unitList.unitData[ArrNumber].Id, 2, CommonController.Instance.unitList.unitData[ArrNumber].SkillLV);
				}
				else if(chiled.name=="Description3")
				{
					//	スキル説明3
					chiled.text = CommonController.Instance.dataCalculation.GetSkillDescription(CommonController.Instance.unitList.unitData[ArrNumber].Id, 3, CommonController.Instance.unitList.unitData[ArrNumber].SkillLV);
				}
				else if(chiled.name=="CharaInfoLabel")
				{
					//	キャラのプロフィール
					chiled.text = ProfileList[CommonController.Instance.unitList.unitData[ArrNumber].Id];
				}
			}


			//演出
			Transform targetUnitTrans = null;
			this.UnitStageBase.transform.localPosition = new Vector2(0f, this.UnitStageBase.transform.localPosition.y);
			// Picks the first active stage child, which is the model ListSetUP showed, and
			// enlarges the stage to 1.5 times for the effect.
			foreach (Transform target in this.UnitStage.transform) {
				if (target.gameObject.activeSelf) {
					targetUnitTrans = target.transform;
					UnitStageBase.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
					target.localScale = Vector3.one;
					target.localRotation = Quaternion.LookRotation(Vector3.zero);
					break;
				}
			}

			GameObject effectObj = CommonController.Instance.effectController.UIEffectPlay("hanabi2", new Vector3(0f, -40f, -800f), new Vector3(UnitStage.transform.localPosition.x, UnitStage.transform.localPosition.y, -800f));

			// After one second shows object 6 and sends SkillLevelUP to the model.
			yield return new WaitForSeconds(1f);
			CommonController.Instance.windowController.ObjectShow (6, false, true, false);
			if (targetUnitTrans != null) {
				targetUnitTrans.SendMessage("SkillLevelUP");
			}
			// Polls every 0.05 seconds until the effect object turns itself off. It then shows the
			// touch mark and waits for a tap.
			while(effectObj.activeSelf)
			{
				yield return new WaitForSeconds(0.05f);
			}
            NGUITools.SetActive(CommonController.Instance.windowController.TouchMark, true);
			while(!CommonController.Instance.isTouch())
			{
				yield return 0;
			}
			
			if (targetUnitTrans != null) {
				targetUnitTrans.SendMessage("SkillLevelUPEnd");
			}
            NGUITools.SetActive(CommonController.Instance.windowController.TouchMark, false);
			CommonController.Instance.windowController.ObjectHidden (6, false, true, false);

			// Restores the stage position and scale, then unmasks the screen and re-enables the
			// back key.
			this.UnitStageBase.transform.localPosition = this.stageBasePosition;
			this.UnitStageBase.transform.localScale = Vector3.one;
			if (targetUnitTrans != null) {
				targetUnitTrans.localScale = Vector3.one;
				targetUnitTrans.localRotation = Quaternion.LookRotation(Vector3.zero);
			}
			CommonController.Instance.soundEffectController.CommonSePlay ("se_tap1");
			CommonController.Instance.windowController.fade.EnableMask (false, 0f);
			CommonController.Instance.enableBackKey = true;
		}
		else
		{
			//お店のウィンドウ側の反応をSEで表現する
			CommonController.Instance.soundEffectController.CommonSePlay ("se_cancel1");
		}
		//スキルレベルが足りないとかで反応しなかった
		LvUpBtnActive(CommonController.Instance.unitList.unitData[ArrNumber].SkillLV, CommonController.Instance.unitList.unitData[ArrNumber].Id);
		yield return 0;
	}

	/// <summary>
	/// Debug builds only: shows or hides scene window windowNo, switching its active state.
	/// </summary>
	private void ShowGiveExp(int windowNo){
		if(Debug.isDebugBuild){
		if(CommonController.Instance.windowController.SceneWindows[windowNo].activeSelf){

				CommonController.Instance.windowController.SceneWindows[windowNo].SetActive(false);
		}
		else{
				CommonController.Instance.windowController.SceneWindows[windowNo].SetActive(true);
		}
	}
	}

	/// <summary>
	/// Debug builds only. It maps a unit name to a zero-based index, which is 99 for any unlisted
	/// name and then skips everything. It adds exp to the unit with Id index+1. Convert.ToInt32
	/// throws on text that is not a number.
	/// </summary>
	public void giveUnitExp(string exp , string select)	{
		if(Debug.isDebugBuild){
			int selectID = 99;

			switch(select) {
			case "カリン":
				selectID = 0;
				break;
			case "ロゼッタ":
				selectID = 1;
				break;
			case "ティア":
				selectID = 2;
				break;
			case "セリカ":
				selectID = 3;
				break;
			case "レイリア":
				selectID = 4;
				break;
			case "ステラ":
				selectID = 5;
				break;
			case "ルピム":
				selectID = 6;
				break;
			case "ミリア":
				selectID = 7;
				break;
			case "ウィアナ":
				selectID = 8;
				break;
			case "グラースメイヴ":
				selectID = 9;
				break;
			}
			if(selectID < 10){
				
				int unitArrNumber = CommonController.Instance.unitList.unitData.FindIndex (x => x.Id == selectID +1);
				if(unitArrNumber > -1) {
				CommonController.Instance.unitList.unitData[unitArrNumber].Exp += Convert.ToInt32(exp);
				// The level is worked out from total exp and can only rise; a lower result leaves
				// Lv as it is.
				int lvTmp = CommonController.Instance.dataCalculation.getLV(CommonController.Instance.unitList.unitData[unitArrNumber].Exp);
				if(lvTmp > CommonController.Instance.unitList.unitData[unitArrNumber].Lv) {
					CommonController.Instance.unitList.unitData[unitArrNumber].Lv = lvTmp;
				}
				// Only marks the unit data for saving; SaveCheck is not called here.
				CommonController.Instance.saveUnitData=true;
				// Refreshes the labels, with the cached status reloaded at the new level.
				this.characterStatus[selectID] = null;
				this.ListSetUP (selectID + 1 , true);
				} else {
				// Logs when the player does not own the unit.
				Garvevik.Debug.Log("GiveEXP Fail!" + unitArrNumber);
				}
			}
		}
	}

	/// <summary>
	/// 1 scrolls to the first child window and 2 to the second, each with a tap sound; any other
	/// value does nothing.
	/// </summary>
	private void changePanelChild(int childNo) {
		if(childNo == 1) {
			CommonController.Instance.soundEffectController.CommonSePlay("se_tap5");
			this.infoCenter.CenterOn(this.childWIndow1);
		} else if (childNo == 2) {
			CommonController.Instance.soundEffectController.CommonSePlay("se_tap5");
			this.infoCenter.CenterOn(this.childWIndow2);
		}
	}
}
