/*
 * Acts as the persistent hub of the game. One instance survives scene loads, waits for the data,
 * music, sound-effect and effect components to report ready, loads saved player data, and applies
 * volume, frame-rate and NGUI screen metrics before it raises commonReady. Other code reads the
 * loaded data objects and the server-synced clock nowDate, grants or spends gems and AP through
 * the change methods, sets the save* dirty flags and calls SaveCheck to write only what was
 * flagged. Silent-mode and headset changes, whether seen by listener callbacks, the polling
 * coroutine or ChangeSoundMode, are applied through ChangeVolume. Focus and pause events start at
 * most one server time resync at a time, and the back key leads to confirmation dialogs that quit
 * or return to the title scene.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// These attributes guarantee the four components exist on this object, so the GetComponent
/// fallbacks in Start find them; OmotenashiController and SNSShare are not required and are
/// null-checked where used.
/// </summary>
[RequireComponent(typeof(DataManager))]
[RequireComponent(typeof(EncryptManager))]
[RequireComponent(typeof(MusicController))]
[RequireComponent(typeof(DataCalculation))]
public class CommonController : SingletonMonoBehaviour<CommonController> {

	public bool debugMode;

	[SerializeField]
	private DateTime tempDate;

	public bool isStarted;

	public bool commonReady;

	public bool mainReady;

	public bool movieReady;

	public bool clearQuest;
	
	public bool inputEnable;

	public bool isPause;

	public bool enableBackKey;

	[HideInInspector] public bool enableAP = true;

	[HideInInspector] public bool enableGem = true;

	public float APrecoveryTime = 180.0f;

	public bool setFrameRate = true;

	[SerializeField]
	private bool detectFocus = true;

	[SerializeField]
	public bool CheckMannerEnable = true;

	[SerializeField]
	private bool adjustTime = true;

	[HideInInspector] public bool startMovie = true;

	[HideInInspector] public float InitialTimeScale = 1.0f;

	[HideInInspector] public float currentTimeScale = 1.0f;

	[HideInInspector] public Color activeColor = new Color(1.0f,1.0f,1.0f,1.0f);

	[HideInInspector] public Color nonActiveColor = new Color(1.0f,1.0f,1.0f,0.01f);

	[HideInInspector] public Color GrayColor = new Color(0.4f,0.4f,0.4f,1.0f);

	public float NGUIRatio = 1.0f;

	public string deviceModel = string.Empty;
	
	public bool isMannerMode;
	
	public bool isHeadPhone;

	/// <summary>
	/// Non-null while a server time resync is running, which stops AdjustTimeStart from launching a
	/// second one.
	/// </summary>
	private System.Collections.IEnumerator AdjTimeCoroutine;

	public enum HeadsetMode {
		IN,
		OUT
	}

	public static readonly DateTime UnixEpoch = new DateTime(1970, 1,1,0,0,0,DateTimeKind.Utc);

	/// <summary>
	/// Server time advanced by the real time since the last sync; e.g. SetServerDate at realtime
	/// 100 s and a read at 160 s gives serverDate plus 60 s.
	/// </summary>
	public DateTime nowDate {
		get {
			return serverDate.AddSeconds(Time.realtimeSinceStartup - syncAppDate);
		}
	}

	private float deviceAspect;

	public float NGUIWidth;

	public float NGUIHeight;

	public int AdHeight;

	public float UpperPartsHeight;

	[HideInInspector] public int maxRank = 99;

	[HideInInspector] public int maxLV = 99;

	[HideInInspector] public int maxSkill = 30;

	public bool tweeted;

	private DateTime serverDate;

	[SerializeField]
	private float syncAppDate;

	/// <summary>
	/// The save* flags below are dirty markers: callers set them, and SaveCheck writes the matching
	/// object and clears the flag.
	/// </summary>
	[HideInInspector] public bool isRecorded;

	[HideInInspector] public bool saveMyData;

	[HideInInspector] public bool saveCharacter;

	[HideInInspector] public bool saveSetting;

	[HideInInspector] public bool saveCommonTemp;

	[HideInInspector] public bool saveDefeat;

	[HideInInspector] public bool saveAchieve;

	[HideInInspector] public bool saveSkillData;

	[HideInInspector] public bool saveUnitSet;

	[HideInInspector] public bool saveUnitData;


	private UISlider BGMSlider;

	private UISlider SESlider;

	[HideInInspector] public GameObject mainPanel;

	[HideInInspector] public GameObject MainController;

	[HideInInspector] public WindowController windowController;

	[HideInInspector] public SoundEffectController soundEffectController;

	[HideInInspector] public EffectController effectController;

	public DataManager dataManager;

	public MusicController musicController;

	public DataCalculation dataCalculation;

	public OmotenashiController omotenashiController;

	public Garvevik.SNSShare snshare;

	public TapEffect tapEffect;

	public GameDataList.MyData mydata = null;

	public GameDataList.UnitSet unitSet = null;

	public GameDataList.UnitList unitList = null;

	public GameDataList.SettingData settingData = null;

	public GameDataList.CommonTempData commonTempData = null;

	public GameDataList.QuestList questList = null;

	public GameDataList.HIScoreList questScoreList = null;

	public GameDataList.DefeatList defeatList = null;

	public GameDataList.AchieveList achieveList = null;

	/// <summary>
	/// A copy created by a later scene finds an existing Instance and destroys itself, so only the
	/// first controller persists across loads.
	/// </summary>
	public void Awake(){
		if(this != SingletonMonoBehaviour<CommonController>.Instance){
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad (gameObject);

		//Setup Kamcord delegates
		Kamcord.adjustAndroidWhitelist += MyAdjustAndroidWhitelist;
	}
	
	/// <summary>
	/// Runs once for the surviving instance; later scene loads re-enter setup through
	/// OnLevelWasLoaded instead.
	/// </summary>
	void Start () {
		
		commonReady = false;

		if(setFrameRate){
			QualitySettings.vSyncCount = 0;
			//端末による描画時間差異を考慮し、FPSの上限を60以下にして描画が安定するようにしている（暫定）
			Application.targetFrameRate = 30;
		}

		if(dataManager == null){
			dataManager = gameObject.GetComponent<DataManager>();
		}

		if(musicController == null){
			musicController = gameObject.GetComponent<MusicController>();
		}
		if(soundEffectController == null){
			soundEffectController = GameObject.Find("SoundEffectController").GetComponent<SoundEffectController>();
		}

		if(dataCalculation == null){
			dataCalculation = gameObject.GetComponent<DataCalculation>();
		}

		if(omotenashiController == null){
			omotenashiController = gameObject.GetComponent<OmotenashiController>();
		}

		if(snshare == null)
		{
			snshare = gameObject.GetComponent<Garvevik.SNSShare>();
		}

		if(snshare != null)
		{
			snshare.Init();
		}
		
		Kamcord.SetShareTargets(Kamcord.ShareTarget.YouTube, Kamcord.ShareTarget.NicoNico, Kamcord.ShareTarget.Twitter, Kamcord.ShareTarget.All);
		Kamcord.SetNicoNicoDeveloperCredentials("YOUR_NICONICO_CLIENT_ID", "YOUR_NICONICO_CLIENT_SECRET");
		
		// first is true here, so setup uses FirstLoadData instead of LoadCommonData.
		StartCoroutine(commonSetting(true, true));
		
		//マナーモードを判別する機能
		Garvevik.MuteModeListener.Instance.registerHeadsetModeChangeListener(onHeadsetChanged);
		Garvevik.MuteModeListener.Instance.registerRingerModeChangeListener(onRingerChanged);
		
		// The polling coroutine does nothing until commonSetting has raised commonReady.
		StartCoroutine(checkMannerMode());
		
		if(Garvevik.MuteModeListener.CheckHeadsetMode() == Garvevik.MuteModeListener.HeadsetMode.IN){
			isHeadPhone = true;
		}else{
			isHeadPhone = false;
		}
		
		//端末の型番を入手する
		deviceModel = SystemInfo.deviceModel;
	}

	/// <summary>
	/// Takes Unix seconds as text, e.g. "86400" becomes one day after UnixEpoch converted to local
	/// time; long.Parse throws on non-numeric text. It also restarts the nowDate base.
	/// </summary>
	public void SetServerDate(string dateTEXT){
		long lngTime = long.Parse (dateTEXT);
		DateTime newDate = UnixEpoch.AddSeconds (lngTime);
		newDate = newDate.ToLocalTime ();
		
		serverDate = newDate;
		syncAppDate = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Polls the silent mode every 1.5 s and reapplies volume only when isMannerMode actually
	/// flips, which covers devices where the ringer callback does not fire.
	/// </summary>
	IEnumerator checkMannerMode(){
		while(!commonReady){
			yield return new WaitForSeconds(1.5f);
		}
		
		while(true){
			bool currentManner = isMannerMode;
			if(CheckMannerEnable){
				if(Garvevik.MuteModeListener.GetSilentModeRealtime() == Garvevik.MuteModeListener.SoundMode.NORMAL){
					isMannerMode = false;
				}else{
					isMannerMode = true;
				}
				
				if(currentManner != isMannerMode){
					ChangeVolume();
				}
			}else{
				// With the check disabled, silent mode is forced off and volume is reapplied once
				// on that transition.
				isMannerMode = false;
				if(currentManner != isMannerMode){
					ChangeVolume();
				}
			}
			yield return new WaitForSeconds(1.5f);
		}
	}

	/// <summary>
	/// reLoad forces every saved object to be reloaded and first selects first-launch loading;
	/// every exit before the end leaves commonReady false.
	/// </summary>
	IEnumerator commonSetting(bool reLoad, bool first){
		while(!dataManager.ready){
			yield return 0;
		}
		
		// Restores the configured time scale after OnLevelWasLoaded reset it to 1.
		Time.timeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
		SingletonMonoBehaviour<CommonController>.Instance.currentTimeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;

		yield return new WaitForSeconds(0.5f);

		if(first){
			// When the first load fails, the player chooses between wiping the prefs, which
			// reloads the splash scene and destroys this controller, and quitting; yield break
			// then skips the rest of setup in both cases.
			if(!dataManager.FirstLoadData()){
				Garvevik.Debug.LogError("データ異常初期化");
				//セーブデータが異常の場合、初期化か終了か選ばせてから必ず初期化させる
				windowController = GameObject.FindWithTag("WindowCont").GetComponent<WindowController>();
				yield return StartCoroutine(windowController.fade.FadeIn(0.1f, true));
				yield return StartCoroutine(windowController.WindowCont("MiniDecide", "セーブデータが破損しています。\nデータを初期化しますか？", "データエラー", true, true));
				if(windowController.decideBtn == "yes"){
					dataManager.InitializePlayerPrefs();
					
					yield return StartCoroutine(windowController.fade.FadeOut(1.0f));
					
					Application.LoadLevel("Splash2_Black_v");
					
					Destroy(gameObject);
				}else{
					StartCoroutine(ApplicationQuit());
				}
				
				yield break;
			}
		}else{
			// On a scene change, Title reloads everything while other scenes load only missing
			// objects.
			LoadCommonData(reLoad);
		}

		yield return new WaitForSeconds(0.5f);

		if(questList == null){
			// The quest list comes from Resources once and is kept for the rest of the session.
			questList = dataManager.ParamLoadResources<GameDataList.QuestList>(new GameDataList.QuestList(), "QuestList/QuestList");
		}

		// settingData must be non-null here; LoadCommonData guarantees it by falling back to a new
		// SettingData.
		if(!SingletonMonoBehaviour<CommonController>.Instance.settingData.MannerON){
			CheckMannerEnable = false;
		}

		if(musicController != null){
			while(!musicController.musicReady){
				yield return 0;
			}
			
			if(musicController.musicAudioSource.isPlaying){
				musicController.musicAudioSource.Stop();
			}
			
			musicController.ChangeVolume(settingData.musicVolume);
			
			//マナーモードもしくはミュートの場合はBGMを鳴らないようにしておく
			if((isMannerMode && !isHeadPhone) || !settingData.music){
				musicController.musicEnable = false;
			}
		}
		
		MainController = GameObject.FindWithTag("MainCont");
		windowController = GameObject.FindWithTag("WindowCont").GetComponent<WindowController>();

		if(soundEffectController != null){
			while(!soundEffectController.seReady){
				yield return 0;
			}
			soundEffectController.ChangeVolume(settingData.seVolume);
			
			//マナーモードもしくはミュートの場合はSEが鳴らないようにしておく
			if((isMannerMode && !isHeadPhone) || !settingData.se){
				soundEffectController.seEnable = false;
			}
		}

		effectController = GameObject.Find("EffectController").GetComponent<EffectController>();
		if(effectController != null){
			while(!effectController.effectReady){
				yield return 0;
			}
		}

		deviceAspect = (float)Screen.width / (float)Screen.height;
		
		UIRoot mRoot = GameObject.FindWithTag("UIRoot").GetComponent<UIRoot>();
		// Converts screen pixels to NGUI units; e.g. activeHeight 960 on a 1080x1920 screen gives
		// ratio 0.5, NGUIWidth 540 and NGUIHeight 960.
		NGUIRatio = (float)mRoot.activeHeight / (float)Screen.height;
		NGUIWidth = Mathf.Ceil(Screen.width * NGUIRatio);
		NGUIHeight = Mathf.Ceil(Screen.height * NGUIRatio);

		mainPanel = GameObject.FindWithTag("MainPanel");
		if(omotenashiController != null){
			if(Application.loadedLevelName != "Title"){
				omotenashiController.initializeWindow();
				omotenashiController.ShowPromise();
			}
			AdHeight = omotenashiController.getAdHeight();
		}
		// Half the NGUI height minus the ad height; with 960 and an ad of 100 this is 380.
		UpperPartsHeight = NGUIHeight / 2 - AdHeight;

		GameObject tapObj = GameObject.Find("UIRoot/TouchEffect");
		if(tapObj != null){
			tapEffect = tapObj.GetComponent<TapEffect>();
		}else{
			tapEffect = null;
		}

		if(setFrameRate){
			// Quest and Tutorial run at 60 fps, every other scene at 30, with vSync off so
			// targetFrameRate takes effect.
			if(Application.loadedLevelName == "Quest" || Application.loadedLevelName == "Tutorial"){
				QualitySettings.vSyncCount = 0;
				Application.targetFrameRate = 60;
			}else{
				QualitySettings.vSyncCount = 0;
				//端末による描画時間差異を考慮し、FPSの上限を60以下にして描画が安定するようにしている（暫定）
				Application.targetFrameRate = 30;
			}
		}

		// isStarted lets OnLevelWasLoaded rerun setup; commonReady is raised last so pollers see a
		// fully set up controller.
		isStarted = true;
		commonReady = true;
	}


	/// <summary>
	/// Each object is loaded when it is null or reLoad is true. Defeat, achievement, unit set,
	/// setting and temp data fall back to new objects and set their save flag, so the next
	/// SaveCheck persists the defaults; mydata, unitList and questScoreList can stay null and are
	/// only logged.
	/// </summary>
	public void LoadCommonData(bool reLoad){
		//LoadData
		if(mydata == null || reLoad){
			mydata = dataManager.DataLoad<GameDataList.MyData>(new GameDataList.MyData());
			if(mydata == null){
				Garvevik.Debug.Log("mydata Empty");
			}
		}

		if(unitList == null || reLoad){
			unitList = dataManager.DataLoad<GameDataList.UnitList>(new GameDataList.UnitList());
			if(unitList == null && mydata != null){
				Garvevik.Debug.Log("unitList Empty");
			}
		}

		if(questScoreList == null || reLoad){
			// The score list is loaded only if its PlayerPrefs key exists; otherwise it keeps its
			// current value.
			if(dataManager.CheckPlayerPrefs("HIScoreList")){
				questScoreList = dataManager.DataLoad<GameDataList.HIScoreList>(new GameDataList.HIScoreList());
			}
			if(questScoreList == null){
				Garvevik.Debug.Log("questScoreList Empty");
			}
		}

		if(defeatList == null || reLoad){
			defeatList = dataManager.DataLoad<GameDataList.DefeatList>(new GameDataList.DefeatList());
			if(defeatList == null){
				defeatList = new GameDataList.DefeatList();
				saveDefeat = true;
			}
		}

		if(achieveList == null || reLoad){
			achieveList = dataManager.DataLoad<GameDataList.AchieveList>(new GameDataList.AchieveList());
			if(achieveList == null){
				achieveList = new GameDataList.AchieveList();
				saveAchieve = true;
			}
		}

		if(unitSet == null || reLoad){
			if(dataManager.CheckPlayerPrefs("UnitSet")){
				unitSet = dataManager.DataLoad<GameDataList.UnitSet>(new GameDataList.UnitSet());
			}
			if(unitSet == null){
				unitSet = new GameDataList.UnitSet();
				saveUnitSet = true;
			}
		}

		if(settingData == null || reLoad){
			settingData = dataManager.DataLoad<GameDataList.SettingData>(new GameDataList.SettingData());
			if(settingData == null){
				settingData = new GameDataList.SettingData();
				saveSetting = true;
			}
		}

		if(commonTempData == null || reLoad){
			commonTempData = dataManager.DataLoad<GameDataList.CommonTempData>(new GameDataList.CommonTempData());
			if(commonTempData == null){
				commonTempData = new GameDataList.CommonTempData();
				saveCommonTemp = true;
			}
		}
	}

	/// <summary>
	/// Clears commonReady and then picks the setup mode by scene: Title reloads all data, the
	/// splash scene does nothing and leaves commonReady false, and any other scene loads only
	/// missing data.
	/// </summary>
	void OnLevelWasLoaded(int level){
		
		commonReady = false;
		
		Time.timeScale = 1.0f;

		if(isStarted){
			switch(Application.loadedLevelName){

                //タイトルでの再ロード
				case "Title":
                    StartCoroutine(commonSetting(true, false));
					break;
                //スプラッシュでは処理を行わない
                case "Splash2_Black_v":
		            break;
				default:
					StartCoroutine(commonSetting(false, false));
					break;
			}
		}
	}
	//--------------------- Amount ---------------------//
	public bool changeGem(int GemValue){
		bool ret = true;
		if(GemValue > 0){
			mydata.Gem += GemValue;
		}else if(GemValue < 0){
			if(mydata.Gem >= -1 * GemValue){
				mydata.Gem += GemValue;
			}else{
				return false;
			}
		}else{
			return false;
		}
		return ret;
	}

	/// <summary>
	/// Credits time-based regeneration first, so the change applies to the current AP. An addition
	/// that would reach the maximum is capped and restarts the regeneration clock, e.g. Ap 40, max
	/// 50, +20 gives 50.
	/// </summary>
	public bool changeAP(int ApValue){
		bool ret = false;
		
		int max = dataCalculation.getMaxAP(mydata.Rank);
		
		//取得なし単体での回復処理
		recoveryAP();

		if(ApValue > 0){
			if(mydata.Ap + ApValue < max){
				mydata.Ap += ApValue;
			}else{
				mydata.Ap = max;
				mydata.ApUsed = nowDate;
				ret = true;
			}
		}else if(ApValue < 0){
			// Spending from full restarts the clock now, because ApUsed is held at the moment AP
			// became full, e.g. Ap 50 = max, spend 10 gives Ap 40 counted from now.
			if(mydata.Ap == max){
				mydata.ApUsed = nowDate;
			}
			if(mydata.Ap >= -1 * ApValue){
				mydata.Ap += ApValue;
				ret = true;
			}else{
				return false;
			}
		}else{
			return false;
		}

		return ret;
	}

	/// <summary>
	/// Credits one AP for every APrecoveryTime seconds since ApUsed and returns the seconds elapsed
	/// in the current unfinished interval, or 999 when AP is full or no server time is available.
	/// E.g. 180 s, Ap 10, max 50 and 400 s elapsed give Ap 12, ApUsed moves 360 s forward and 40 is
	/// returned.
	/// </summary>
	public float recoveryAP(){
		
		// Before SetServerDate has run, serverDate is still its early default value, so nowDate is
		// meaningless and no AP is credited.
		if(serverDate.Year < 2015){
			return 999f;
		}
		
		int max = dataCalculation.getMaxAP(mydata.Rank);
		
		int work = 0;
		float remTime = (float)nowDate.Subtract(mydata.ApUsed).TotalSeconds;
		
		if(mydata.Ap < max){
			// Clamps a negative elapsed time (ApUsed after nowDate) to zero, so AP is never
			// subtracted.
			work = Mathf.FloorToInt(Mathf.Max(remTime, 0f) / APrecoveryTime);
							
			mydata.Ap += work;
			
			if(mydata.Ap >= max){
				mydata.Ap = max;
				mydata.ApUsed = nowDate;
				remTime = 999f;
			}else{
				if(work > 0){
					remTime -= work * APrecoveryTime;
					mydata.ApUsed += TimeSpan.FromSeconds(work * APrecoveryTime);
				}
			}
		}else{
			remTime = 999f;
		}

		return remTime;
	}

	//--------------------- ここから下、セーブデータ書き込み ---------------------//
	public void SaveCheck(bool saveFlag){

		bool writeChange = false;
		
		//----------- LOAD DATA 0 ユーザー情報-----------------//
		if(saveMyData){
			if(dataManager.DataSave(mydata)){
				writeChange = true;
			}
			saveMyData = false;
		}

		//----------- LOAD DATA 3個人設定-----------------//
		//音量等、各種設定ボリューム
		if(saveSetting){
			if(dataManager.DataSave(settingData)){
				writeChange = true;
			}
			saveSetting = false;
		}
		//----------- LOAD DATA 4simpleDATA---------------//
		//主に一時利用で使用する単純なデータ
		if(saveCommonTemp){
			if(dataManager.DataSave(commonTempData)){
				writeChange = true;
			}
			saveCommonTemp = false;
		}
		//----------- LOAD DATA 5 DefeatList-----------------//
		if(saveDefeat){
			if(dataManager.DataSave(defeatList)){
				writeChange = true;
			}
			saveDefeat = false;
		}

		//----------- LOAD DATA 6実績リスト-----------------//
		if(saveAchieve){
			if(dataManager.DataSave(achieveList)){
				writeChange = true;
			}
			saveAchieve = false;
		}

		//----------- LOAD DATA 8ナースキル情報---------------//
		if(saveSkillData){
			// Skill data is not written here, but the flag still forces a commit when saveFlag is
			// true.
			writeChange = true;
			saveSkillData = false;
		}

		//----------- LOAD DATA 8配布セット情報---------------//
		if(saveUnitSet){
			//配布セットが重複していないかチェック（処理が重いらしい、直接書く）
			List<int> tempList = new List<int>();
			// Zeroes repeated IDs among the first five entries and keeps the first occurrence,
			// e.g. [3,5,3,0,5] becomes [3,5,0,0,0]; set0 must hold at least five entries.
			for(int j = 0;j < 5;j ++){
				if(unitSet.set0[j] > 0){
					if(tempList.Contains(unitSet.set0[j])){
						unitSet.set0[j] = 0;
					}else{
						tempList.Add(unitSet.set0[j]);
					}
				}
			}

			if(dataManager.DataSave(unitSet)){
				writeChange = true;
			}
			saveUnitSet = false;
		}

		//----------- LOAD DATA 7ナースデータ-----------------//
		if(saveUnitData){
			if(dataManager.DataSave(unitList)){
				writeChange = true;
			}
			saveUnitData = false;
		}

		//----------- LOAD DATA　引数が一致していて書き込んだ場合はセーブ---------------//
		if(saveFlag){
			if(writeChange){
				dataManager.SavePlayerPrefs();
			}
		}
	}

	void OnApplicationQuit(){
		
		// 起動してない場合はなにもしない
        if (!mainReady) return;
	}
	
	/// <summary>
	/// Ignored until mainReady. Going to the background in SelectQuest records the time, and coming
	/// back reinitializes the ad window for a known user and requests a time resync.
	/// </summary>
	void OnApplicationPause (bool value) {

		// 起動してない場合はなにもしない
        if (!mainReady) return;

		string levelName = Application.loadedLevelName;

		if(value){
			if(levelName == "SelectQuest" && adjustTime){
				tempDate = DateTime.Now;
			}
		}else{
			if(DataManager.user_id != string.Empty && omotenashiController != null){
				omotenashiController.initializeWindow();
			}
			AdjustTimeStart();
		}
		Garvevik.Debug.Log ("APPLICATION PAUSE :" + value);
	}

	/// <summary>
	/// Sound mode is refreshed on every focus gain, even before mainReady, so sounds played during
	/// startup respect silent mode.
	/// </summary>
	void OnApplicationFocus(bool value){
		
		if(value){

			//他、ここでシーンロード前に鳴らす音のON/OFFを切り替える
			ChangeSoundMode();
			
			if(DataManager.user_id != string.Empty && omotenashiController != null){
				omotenashiController.initializeWindow();
			}
		}
		
		if(!mainReady){
			return;
		}
		
		if(value){
			if(detectFocus){
				string levelName = Application.loadedLevelName;

				switch(levelName){
					case "Quest":
						// In Quest, any open window numbered 1 to 98 is closed, then window 0 is
						// opened and music is halved.
						int fWindowNumber = windowController.ActiveWindowNumber;
						if(fWindowNumber < 99 && fWindowNumber != 0){
							windowController.WindowClosing(fWindowNumber, false, false, false);
						}
						windowController.WindowOpening(0,true, true, false);
						musicController.VolumeHalf(true);
						break;

					default:
						break;
				}
				AdjustTimeStart();
			}
		}

		Garvevik.Debug.Log ("APPLICATION FOCUS :" + value);

	}

	/// <summary>
	/// A resync starts only when both IDs exist, adjustTime is on, no resync is running and the
	/// loading indicator is hidden; otherwise it just logs.
	/// </summary>
	private void AdjustTimeStart(){
			if(!dataManager.existUserID() || !dataManager.existUUID()){
				Garvevik.Debug.Log("*************UserID OR UUID EMPTY**************");
			} else {
				if(adjustTime && AdjTimeCoroutine == null){
					if(windowController.loading.activeSelf == false){
						Garvevik.Debug.Log("*************AdjustTimeStart**************");

						// The field is assigned before StartCoroutine, so another focus or pause
						// event cannot start a second resync while this one runs.
						AdjTimeCoroutine = AdjustNowTime();
						
						float subTime = (float)DateTime.Now.Subtract(tempDate).TotalSeconds;
						Garvevik.Debug.Log("subtime:" + subTime);
						tempDate = DateTime.Now;

						StartCoroutine(AdjTimeCoroutine);
					}else {
						Garvevik.Debug.Log("loading");
					}
				}
			}

	}


	/// <summary>
	/// Waits for the server time check and then clears AdjTimeCoroutine so a later event can resync
	/// again; the result is only logged.
	/// </summary>
	IEnumerator AdjustNowTime(){
        bool result = false;
        yield return
            StartCoroutine(SingletonMonoBehaviour<ServerAPI>.Instance.ServerTimeCheck((r) =>
        {
            result = r;
        }));
		
		AdjTimeCoroutine = null;
		Garvevik.Debug.Log ("ADJTIME :" + result);
	}
	
	///アプリがバックグラウンドからアクティブになったときにマナーモードか否かを設定する
	public void ChangeSoundMode(){
	
		if(Garvevik.MuteModeListener.GetSilentModeRealtime() == Garvevik.MuteModeListener.SoundMode.NORMAL){
			isMannerMode = false;
		}else{
			isMannerMode = true;
		}
		
		if(Garvevik.MuteModeListener.CheckHeadsetMode() == Garvevik.MuteModeListener.HeadsetMode.IN){
			isHeadPhone = true;
		}else{
			isHeadPhone = false;
		}
		
		ChangeVolume();
		
	}
	
	/// <summary>
	/// Music and SE are touched only when the player has them enabled: silent without headphones
	/// pauses music and disables SE, otherwise the saved volumes are reapplied and music resumes.
	/// </summary>
	private void ChangeVolume(){
		if(musicController != null && settingData.music){
			//マナーモードもしくはミュートの場合、BGMは鳴らないようにしておく
			if(isMannerMode && !isHeadPhone){
				musicController.musicPause();
				musicController.musicEnable = false;
			}else{
				//サウンドＯＮの場合は再生する
				musicController.ChangeVolume(settingData.musicVolume);
				musicController.musicPlay();
			}
		}
		if(soundEffectController != null && settingData.se){
			//マナーモードもしくはミュートの場合、SEは鳴らないようにしておく
			if(isMannerMode && !isHeadPhone){
				soundEffectController.seEnable = false;
			}else{
				soundEffectController.ChangeVolume(settingData.seVolume);
			}
		}
	}

	//ヘッドセット判別
	private void onHeadsetChanged(Garvevik.MuteModeListener.HeadsetMode mode){
		
		if(CheckMannerEnable){
			if(mode == Garvevik.MuteModeListener.HeadsetMode.IN){
				isHeadPhone = true;
			}else{
				isHeadPhone = false;
			}
			
			ChangeVolume();
		}
	}
	
	//マナーモード判別
	private void onRingerChanged(Garvevik.MuteModeListener.SoundMode mode){
		if(CheckMannerEnable){
			if(mode == Garvevik.MuteModeListener.SoundMode.NORMAL){
				isMannerMode = false;
			}else{
				isMannerMode = true;
			}
			
			ChangeVolume();
		}
	}

	/// <summary>
	/// True once nowDate falls on a later calendar day than ChargeTime, e.g. charged at 23:00 on
	/// day D gives false at 23:59 on day D and true at 00:30 on D+1; offline or missing data gives
	/// false.
	/// </summary>
	public bool CheckRecovery(){
		bool ret = false;
		if(mydata == null || !SingletonMonoBehaviour<ServerAPI>.Instance.isConnected){
			return false;
		}

		DateTime target = mydata.ChargeTime.Date;
		
		//境界をまたいでいれば回復
		if((nowDate - target).Days > 0){
			ret = true;
		}

		return ret;
	}

	/// <summary>
	/// Adds the full maximum through changeAP, so any Ap below max reaches the cap path and
	/// succeeds; the charge time is then stamped, saved immediately and tweeted is cleared.
	/// </summary>
	public bool ShareRecovery(){
		// AP回復ロジック

		bool ret = false;
		
		int maxAP = dataCalculation.getMaxAP(mydata.Rank);
		
		if(mydata.Ap < maxAP){
			if(changeAP(dataCalculation.getMaxAP(mydata.Rank))){
				//入力値で更新
				mydata.ChargeTime = nowDate;
				saveMyData = true;
				SaveCheck(true);

				ret = true;
				SingletonMonoBehaviour<CommonController>.Instance.tweeted = false;
			}
		}

		return ret;
	}

	/// <summary>
	/// A null or empty name is replaced with the default name; the change is only flagged for the
	/// next SaveCheck, not written here.
	/// </summary>
	public bool RenameUser(string newName){
		bool ret = false;

		if(string.IsNullOrEmpty(newName)){
			newName = "アルフ";
		}

		mydata.Name = newName;
		saveMyData = true;

		ret = true;

		return ret;
	}

	/// <summary>
	/// The back key is ignored while a fade runs or a window is open, and only Title and
	/// SelectQuest respond to it.
	/// </summary>
	public void DetectBackKey(string levelName){
		if (windowController.fade.Fading || windowController.windowActive) {
			return;
		}
		
		switch(levelName){
			case "Title":
				StartCoroutine(SceneQuit(levelName));
				break;

			case "SelectQuest":
				StartCoroutine(SceneQuit(levelName));
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// True only in the frame where the first touch begins, so a held finger counts once.
	/// </summary>
	public bool isTouch()
	{
		bool ret = false;
		if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began) {
				ret = true;
			}
		}
		
		return ret;
	}
	
	/// <summary>
	/// Maps a world point to NGUI coordinates centred on the screen; e.g. ratio 0.5 on 1080x1920
	/// and screen point (540, 1460) give (0, 250, 1).
	/// </summary>
	public Vector3 GetNguiPosition(Vector3 targetpos){
		Vector2 temppos = (Vector2)Camera.main.WorldToScreenPoint(targetpos);
		return new Vector3((temppos.x - Screen.width * 0.5f) * NGUIRatio, (temppos.y - Screen.height * 0.5f) * NGUIRatio, 1);
	}
	
	public void LoadingStart(){
		NGUITools.SetActive(windowController.loading, true);
		windowController.MaskCllider(true, 790);
	}
	
	public void LoadingStop(){
		NGUITools.SetActive(windowController.loading, false);
		windowController.MaskCllider(false, 100);
	}
	
	/// <summary>
	/// Closes the active window first, then shows a quit dialog in Title or a return-to-title
	/// dialog in SelectQuest; any other scene stops after the close.
	/// </summary>
	public IEnumerator SceneQuit(string levelName){
		windowController.ActiveWindowClose(true, true);
		string changeSceneName = "Title";
		
		string msg = "終了します";
		string title = string.Empty;
		
		switch(levelName){
			case "Title":
				title = "終了確認";
				msg = "ゲームを終了します。\nよろしいですか？";
				break;

			case "SelectQuest":
				title = "確認";
				msg = "タイトルに戻ります";
				break;
				
			default:
				yield break;
		}

		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");

		yield return StartCoroutine(windowController.WindowCont("MiniDecide", msg, title, true, false));

		if(windowController.decideBtn == "yes"){
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
			if(levelName == "Title"){
				windowController.MaskCllider(true, 690);
				
				StartCoroutine(ApplicationQuit());
		
			}else{
				SingletonMonoBehaviour<CommonController>.Instance.omotenashiController.HidePromise();
				musicController.fadeOut(0.0f, 0.0f);

				StartCoroutine(windowController.changeScene(changeSceneName, 1.0f));
			}
		}else{
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
			// On cancel, the scene's main controller is notified by message so it can restore its
			// own state.
			MainController.SendMessage("QuitCancel");
		}
	}

	/// <summary>
	/// Writes all flagged data before fading out music and screen, then hides the ad window and
	/// quits.
	/// </summary>
	private IEnumerator ApplicationQuit(){
		SaveCheck(true);
		musicController.fadeOut(0.0f, 0.5f);
		yield return StartCoroutine(windowController.fadeOutProcess(0.5f));
		yield return new WaitForSeconds(0.5f);

		SingletonMonoBehaviour<CommonController>.Instance.omotenashiController.HidePromise();

		Application.Quit();
		
	}

	//不要なリソースを削除
	public void resourcesUnload(){
		Resources.UnloadUnusedAssets();
	}
	
	//kamcord初期値
	public void KamcordSetting(string getText){

		string title = ServerAPI.ShareTitle;
		string defaultTweet = ServerAPI.PRODUCT_URL;
		string hashTag = ServerAPI.ShareHashTag;

		if(string.IsNullOrEmpty(getText)){
			getText = ServerAPI.ShareText2;
		}
		
		//title
		Kamcord.SetDefaultTitle(title);
		
		//videotitle
		Kamcord.SetVideoTitle(title);

		//youtube
		Kamcord.SetYouTubeSettings(getText + " " + defaultTweet, hashTag);
		Kamcord.SetYouTubeVideoCategory(Kamcord.YouTubeVideoCategory.Games);
		
        //Text
		if(getText.Length <= 13){
			Kamcord.SetDefaultTweet(getText + " " + defaultTweet + " #戦姫物語 #jalsarel");
        }else{
			Kamcord.SetDefaultTweet(getText + " #戦姫物語 #jalsarel");
		}

		Kamcord.SetDefaultNicoNicoDescription(getText + " " + defaultTweet);
	}

	/// <summary>
	/// Registered in Awake, it excludes one device model from Kamcord's Android whitelist.
	/// </summary>
	void MyAdjustAndroidWhitelist() {
		//SC-02Fは無理な模様
		Kamcord.BlacklistDevice("SC-02F");
	}
}
