/*
 * Runs one battle from scene load to result screen. Start gathers the HUD widgets and launches
 * initializeWindow, which fixes the stage number, loads stage data, spawns the party, map,
 * per-wave emitters and enemies, then fades in and sets CommonController.mainReady and isActive.
 * BattleActive polls once a second, starting the next wave when the current emitter has no
 * children and running ClearProcess after the last one, while BattleCounter adds frame time to
 * nowTime. ClearProcess, DeadProcess and RetireProcess settle rewards or costs, save through the
 * shared CommonController singleton and leave through Quit; mainReady is the flag most coroutines
 * wait on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleController : MonoBehaviour
{
    // const
    const int battleBGM = 2;
    const int bossBGM = 3;
    const int ClearBGM = 4;
    const int loseBGM = 5;
    /// <summary>
    /// Stage numbers whose clear completes an achievement; ClearProcess looks nowStage up here and
    /// sends the key unless the achieve list already holds it marked Sended.
    /// </summary>
    static readonly Dictionary<int, string> Achieve_Stage = new Dictionary<int, string>(){
		{5,"STORY_1"},
		{25,"STORY_5"},
		{48,"STORY_10"},
	};

    // variables and reset to default
    public float FadeInTime = 1f;
    public float FadeOutTime = 1f;
    /// <summary>
    /// Wave now in play, counted from 1; it stays 0 until BattleActive starts the first wave, and
    /// emitterList[nowWave - 1] is the emitter holding that wave's enemies.
    /// </summary>
    public int nowWave = 0;
    /// <summary>
    /// Copied from stageData.wave; initializeWindow makes exactly this many emitters, and a value
    /// of zero makes CreatePlayer return false without building a party.
    /// </summary>
    public int totalWave = 0;
    /// <summary>
    /// True from the moment a wave's emitter runs empty until the next wave is switched on, and
    /// again after the final wave; while set, BattleCounter stops the clock and useSkill refuses to
    /// start a cut-in.
    /// </summary>
    public bool waveClear = false;
    /// <summary>
    /// Seconds CreateEnemy waits after each enemy it spawns; with zero every enemy of the stage is
    /// spawned in a single frame.
    /// </summary>
    public float createEnemyWait = 0f;

    /// <summary>
    /// Starts at the field value and is replaced in initializeWindow by the selected stage, then
    /// clamped; numbers of 100 and above take the side-stage branches throughout this class.
    /// </summary>
    public int nowStage = 1;
    /// <summary>
    /// Accumulated Time.deltaTime, so it is scaled game time: thirty real seconds at double speed
    /// add sixty. ClearProcess compares it with StageBaseData.justTime for the first star.
    /// </summary>
    public float nowTime = 0f;
    /// <summary>
    /// Forced to false in Start unless the build is a debug build and CommonController.debugMode is
    /// on.
    /// </summary>
    public bool showTimer = false;
    public bool showWaveNumber = false;

    public List<Vector3> playerPosition = new List<Vector3>();
    /// <summary>
    /// Added to every enemy's stage offset before the y coordinate is replaced by the prefab's own
    /// height; an offset of (1, 0, 2) spawns at (1, prefab y, 502).
    /// </summary>
    public Vector3 enemyOffset = new Vector3(0f, 0f, 500f);

    public List<int> tutorialList = new List<int>() { 1 };
    /// <summary>
    /// When true, DeadProcess offers a one-gem continue; when false, defeat shows a message and
    /// returns to quest selection.
    /// </summary>
    public bool useContinue = false;
    /// <summary>
    /// Checked by useSkill; with it off no skill cut-in can start, and so the skill is never sent
    /// to the player controller from here.
    /// </summary>
    public bool cutInEnable = true;
    /// <summary>
    /// When true and stageData.movie is 2 or 4, a clear leaves for the Movie scene instead of quest
    /// selection.
    /// </summary>
    public bool movieEnable = true;
    /// <summary>
    /// Unit data of the party in set0 order, with zero ids, repeated ids and ids missing from
    /// unitList dropped. Index i matches unitController.player[i], charaTexture[i] and the
    /// slot-numbered widgets of the result window. The entries are the very objects held in
    /// unitList.unitData, so the Lv and Exp gains made in ClearProcess are what the unitList save
    /// writes.
    /// </summary>
    private List<GameDataList.UnitData> setUnitList = new List<GameDataList.UnitData>();
    /// <summary>
    /// Set for stage numbers divisible by 5 and for every stage of 46 or more, side stages
    /// included; it only chooses bossBGM over battleBGM at fade-in.
    /// </summary>
    private bool bossStage = false;

    // Texture or GameObject
    public Texture[] charaTexture = new Texture[5];
    Dictionary<string, GameObject> skillList = new Dictionary<string, GameObject>();
    /// <summary>
    /// One inactive child of the scene's Emitter object per wave; enemies of wave w are parented to
    /// emitterList[w - 1], and an emitter with no children left is how BattleActive knows the wave
    /// is over.
    /// </summary>
    public IList<GameObject> emitterList = new List<GameObject>();
    /// <summary>
    /// Prefab cache keyed by enemy ObjName so a type listed many times is loaded once; CreateEnemy
    /// drops it after its pass.
    /// </summary>
    private Dictionary<string, GameObject> enemyObjChache = new Dictionary<string, GameObject>();
    /// <summary>
    /// Count per enemyCounter key, raised when each enemy is spawned rather than when it dies;
    /// ClearProcess adds these counts into defeatList.
    /// </summary>
    private Dictionary<string, int> enemyCount = new Dictionary<string, int>();

    // Flg
    public bool isActive = false;

    //following value find in Start function
    UILabel timeLabel;
    UILabel waveNumLabel;
    GameObject Skill;
    public UISprite waveSplite;
    UISprite skillBox;
    UITexture charaIcon;
    UILabel skillName;
    ButtonMessenger skillBtnMsg; // temporary
    GameObject skillNameShadow;

    //movie
    [SerializeField] CutInEffect cutInEffect;
    [SerializeField] UITexture cutInImage;
    [SerializeField] UITexture CharaShadow;
    [SerializeField] UITexture BgImage;
    [SerializeField] UISprite cutInText;
    [SerializeField] UISprite NameShadow;
    /// <summary>
    /// Non-null while a cut-in runs, which blocks useSkill from starting another; skillCutInStart
    /// clears it on both of its exits.
    /// </summary>
    IEnumerator cutInCoroutine;
    [SerializeField] ParticleSystem useSkillParticle;

    GameObject PlayerSliderRoot;
    GameObject UnitSliderPrefab;
    GameObject EnemySliderRoot;
    GameObject EnemySliderPrefab;
    GameObject mainPanel;
    [SerializeField] GameObject sharePanel;
    [SerializeField] UILabel shareTitle;
    GameObject mapObj;

    /// <summary>
    /// Found on the scene object named Unit by CreatePlayer; it owns the per-slot player,
    /// controller and status arrays this class fills and reads.
    /// </summary>
    UnitController unitController;
    /// <summary>
    /// StageBaseData is the questList entry for nowStage and supplies AP cost, gold, RP, EXP,
    /// justTime and the stage name; stageData is the per-stage resource with wave count, enemy
    /// list, map number and movie flag.
    /// </summary>
    GameDataList.StageList StageBaseData;
    GameDataList.StageData stageData;

    //MainButton
    [SerializeField] UISprite PauseSprite;
    GameObject PauseIcon;
    [SerializeField] UISprite FastSprite;
    GameObject FastIcon;
    [SerializeField] UISprite RecordSprite;
    GameObject RecordIcon;
    [SerializeField] GameObject ShareVideoIcon;

    #region Initialize
    /// <summary>
    /// Collects HUD widgets by exact child name under UIRoot/MainPanel, so renaming a scene object
    /// leaves its field null. Sprites already assigned in the inspector are kept over the found
    /// ones, while the icon objects always come from the scene. It then clears mainReady, hides the
    /// debug panel outside debug mode and starts initializeWindow and BattleActive side by side;
    /// BattleActive idles until initializeWindow sets mainReady again.
    /// </summary>
    void Start()
    {
        if (!(Debug.isDebugBuild && SingletonMonoBehaviour<CommonController>.Instance.debugMode))
        {
            showTimer = false;
        }
        mainPanel = GameObject.Find("UIRoot/MainPanel"); //  In Test scene
        if (mainPanel!=null)
        {
            foreach (Transform child in mainPanel.transform)
            {
                switch (child.name)
                {
                    case "Time":
                        // With the timer off the label is hidden and timeLabel stays null;
                        // BattleCounter only writes it when showTimer is set, so the two must
                        // agree.
                        if (showTimer)
                        {
                            child.gameObject.SetActive(true);
                            timeLabel = child.GetComponent<UILabel>();
                        }
                        else { child.gameObject.SetActive(false); }
                        break;
                    case "WaveNum":
                        waveNumLabel = child.GetComponent<UILabel>();
                        break;
                    case "SkillWindow":
                        GameObject windowRoot = child.gameObject;
                        foreach (Transform wChild in windowRoot.transform)
                        {
                            switch (wChild.name)
                            {
                                case "CharaPanel":
                                    // The icon sits one level deeper than the other skill-window
                                    // widgets, so it is fetched by name from the panel rather than
                                    // matched in this switch.
                                    charaIcon = wChild.FindChild("CharaIcon").GetComponent<UITexture>();
                                    break;
                                case "SkillName":
                                    skillName = wChild.GetComponent<UILabel>();
                                    break;
                                case "Btn0":
                                    skillBtnMsg = wChild.GetComponent<ButtonMessenger>();
                                    skillBox = wChild.GetComponent<UISprite>();
                                    break;
                                case "BtnShadow":
                                    skillNameShadow = wChild.gameObject;
                                    break;
                            }
                        }
                        break;
                    case "PlayerSlider":
                        PlayerSliderRoot = child.gameObject;
                        break;
                    case "EnemySlider":
                        EnemySliderRoot = child.gameObject;
                        break;
                    case "PauseBtn":
                        // An inspector reference wins; the child is only used to fill a sprite
                        // left empty, and the same holds for the fast and record buttons below.
                        if (PauseSprite == null)
                        {
                            PauseSprite = child.GetComponent<UISprite>();
                        }
                        PauseIcon = child.gameObject;
                        break;
                    case "FastBtn":
                        if (FastSprite == null)
                        {
                            FastSprite = child.GetComponent<UISprite>();
                        }
                        FastIcon = child.gameObject;
                        break;
                    case "RecordBtn":
                        if (RecordSprite == null)
                        {
                            RecordSprite = child.GetComponent<UISprite>();
                        }
                        RecordIcon = child.gameObject;
                        break;
                    default: break;
                }
            }
            // The share video icon is looked up inside the share panel, replacing any inspector
            // value, and only when the main panel was found.
            if (sharePanel != null)
            {
                ShareVideoIcon = sharePanel.transform.FindChild("ShareVideo").gameObject;
            }
        }

        // Cleared so that BattleActive and BattleCounter wait until initializeWindow has loaded
        // everything and finished the fade-in.
        SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
        if (!SingletonMonoBehaviour<CommonController>.Instance.debugMode)
        {
            GameObject.Find("UIRoot/Debug").SetActive(false);
        }

        StartCoroutine(initializeWindow());
        StartCoroutine(BattleActive());
        // The clock coroutine is only created here; BattleActive starts it when wave 1 begins and
        // BattleEnd stops it.
        counterCoroutine = BattleCounter();
    }

    #region エネミー、キャラ作成
    /// <summary>
    /// Loads and builds the battle once CommonController reports commonReady, polling every 0.2
    /// seconds. It decides nowStage, loads stage data, creates the party, map, wave emitters and
    /// enemies, prepares score storage, plays the stage music, fades in and finally sets mainReady
    /// and isActive, which is what lets BattleActive start wave 1. Missing stage data sends the
    /// player back to the Title scene; other missing pieces are only logged.
    /// </summary>
    IEnumerator initializeWindow()
    {
        // The pause, fast and record buttons stay gray and without colliders until BattleActive
        // starts wave 1 and turns them back on.
        MainButtonToggle(false);

        while (SingletonMonoBehaviour<CommonController>.Instance.commonReady == false)
        {
            yield return new WaitForSeconds(0.2f);
        }

        SingletonMonoBehaviour<CommonController>.Instance.tapEffect.TapEffectOFF();

        // Without temp data the stage keeps the field value and the error is only logged.
        if (SingletonMonoBehaviour<CommonController>.Instance.commonTempData != null)
        {
            nowStage = SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo;
            nowWave = 0;
        }
        else
        {
            Garvevik.Debug.LogError("commonTempData empty");
        }
        // A stage beyond progress is pulled back to the furthest one reached: selecting main stage
        // 12 with newStage 9 plays 9. Side stages are pulled back only when sideStage is between 1
        // and 4 and below the selection, so selecting 104 with sideStage 2 plays 102.
        if (nowStage < 100 && SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage < nowStage)
        {
            nowStage = SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage;
        }
        else if (nowStage >= 100 && (SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage < nowStage - 100 && SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage > 0 && SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage < 5))
        {
            nowStage = SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage + 100;
        }
        // Release builds clamp out-of-range numbers: a negative stage becomes 2, anything from 49
        // to 100 becomes 48, and anything above 104 becomes 103; 0 to 48 and 101 to 104 pass
        // through unchanged.
        if (!Debug.isDebugBuild)
        {
            if (nowStage < 0) nowStage = 2;
            else if (nowStage > 48 && nowStage < 101) nowStage = 48;
            else if (nowStage > 104) nowStage = 103;
        }
        // Null when questList has no entry for the stage; this is only logged further down, yet
        // ClearProcess, DeadProcess and RetireProcess all read fields from it.
        StageBaseData = SingletonMonoBehaviour<CommonController>.Instance.questList.stageList.Find(x => x.stageNo == nowStage);
        stageData = SingletonMonoBehaviour<CommonController>.Instance.dataManager.ParamLoadResources<GameDataList.StageData>(new GameDataList.StageData(), "Stage/StageData" + nowStage);

        // Without stage data there is no wave count or enemy list, so the battle is abandoned and
        // the scene returns to Title.
        if (stageData == null)
        {
            Garvevik.Debug.LogError("stageData empty");
            Quit("Title");
            yield break;
        }
        totalWave = stageData.wave;
        if (showWaveNumber)
        {
            NGUITools.SetActive(waveNumLabel.gameObject, true);
            waveNumLabel.text = "WAVE 1/" + totalWave.ToString();
        }
        else
        {
            NGUITools.SetActive(waveNumLabel.gameObject, false);
        }

        // The party must exist before CreateEnemy runs, because enemy setup reads the stage number
        // through unitController, which CreatePlayer assigns.
        bool resCreatePlayer = CreatePlayer();
        bool reschangeMap = changeMap(stageData.questNo);
        // The scene must contain an object named Emitter; each wave's emitter is parented to it.
        GameObject emitter = GameObject.Find("Emitter");
        GameObject newEmitter = null;
        // Emitters are numbered from 1 and created inactive, so every wave's enemies can be
        // spawned now yet stay hidden and idle until BattleActive activates their emitter.
        for (int i = 1; i <= totalWave; i++)
        {
            newEmitter = new GameObject("emitterChild" + i);
            newEmitter.SetActive(false);
            newEmitter.transform.parent = emitter.transform;
            emitterList.Add(newEmitter);
        }
        // Failures here are only logged; the battle still goes on to spawn enemies and fade in.
        if (!resCreatePlayer || !reschangeMap || emitter == null || StageBaseData == null)
        {
            Garvevik.Debug.Log("CheckData Error!!");
        }

        // Although called with 1, CreateEnemy spawns every enemy of the stage and parents each to
        // the emitter of its own wave; the argument only checks that the stage has at least one
        // wave. It is started rather than awaited, so spawning can run alongside the fade when
        // createEnemyWait is above zero.
        StartCoroutine(CreateEnemy(1)); // wave value one enemy initialized
        if (nowStage % 5 == 0 || nowStage >= 46)
        {
            bossStage = true;
        }
        // Done after CreatePlayer and the CreateEnemy start, which have added skill prefabs to the
        // effect controller's list.
        SingletonMonoBehaviour<CommonController>.Instance.effectController.initializeSkillData();


        // An empty record is added the first time a stage is played, so ClearProcess can index
        // HIScore by the stage number without a missing key.
        if (!SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.ContainsKey(nowStage.ToString()))
        {
            SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore.Add(nowStage.ToString(), new GameDataList.recordData());
        }
        // The record button and the share panel start hidden; ClearProcess shows the share panel
        // on the result screen.
        if (RecordSprite != null)
        {
            RecordSprite.gameObject.SetActive(false);
        }
        if (sharePanel != null)
        {
            sharePanel.SetActive(false);
        }

        // Unused resources are released before the music starts, followed by a half-second pause.
        SingletonMonoBehaviour<CommonController>.Instance.resourcesUnload();
        yield return new WaitForSeconds(0.5f);


        if (bossStage)
        {
            SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(bossBGM, 0);
        }
        else
        {
            SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(battleBGM, 0);
        }
        // The fade-in is awaited, then one more second passes before mainReady releases
        // BattleActive and the wave 1 banner.
        yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.FadeIn(FadeInTime, true));
        yield return new WaitForSeconds(1f);

        SingletonMonoBehaviour<CommonController>.Instance.tapEffect.TapEffectOFF();
        SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
        isActive = true;
    }

    /// <summary>
    /// Opens or closes a scene window from a button; number 0 is the pause window. An
    /// ActiveWindowNumber below 99 counts as a window being open. Asking for the open window again
    /// closes it and restores input; asking for a different one closes the current one and then
    /// opens the new one if mainReady is set. Pause uses its own sound and halves the music volume
    /// on open, restoring it when pause is asked for while a window is open.
    /// </summary>
    public void WindowChange(int openNumber)
    {
        // Numbers beyond the scene window array, and every request before initializeWindow
        // finishes or after the last wave, are ignored.
        if (SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows.Length <= openNumber || !isActive)
        {
            return;
        }
        bool seEnable = true;
        int activeNumber = SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber;
        if (activeNumber < 99)
        {
            // Asking for pause while a window is open restores full music volume; if pause itself
            // was open this is the close path, otherwise the block further down halves the volume
            // again as pause opens.
            if (openNumber == 0)
            {
                SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_pose1");
                SingletonMonoBehaviour<CommonController>.Instance.musicController.VolumeHalf(false);
                seEnable = false;
            }
            // Two different windows are switched by closing the old one here and opening the new
            // one below; the else branch closes the window whose button was pressed again and
            // returns at once.
            if (activeNumber != openNumber)
            {
                SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(activeNumber, false, true, seEnable);
            }
            else
            {
                SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(activeNumber, true, true, seEnable);
                SingletonMonoBehaviour<CommonController>.Instance.inputEnable = true;
                return;
            }
        }
        // Opening is refused while mainReady is false, so during results, defeat dialogs and
        // retire confirmation no new window appears.
        if (activeNumber != openNumber && SingletonMonoBehaviour<CommonController>.Instance.mainReady)
        {
            if (openNumber == 0)
            {
                SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_pose1");
                SingletonMonoBehaviour<CommonController>.Instance.musicController.VolumeHalf(true);
                seEnable = false;
            }
            SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(openNumber, true, true, seEnable);
            // Input stays off while a window opened here is showing; closing it through this
            // method turns input back on.
            SingletonMonoBehaviour<CommonController>.Instance.inputEnable = false;
        }
    }

    /// <summary>
    /// Drives waves, polling once a second. A wave ends when its emitter has no children, so
    /// enemies must be destroyed or reparented, not merely disabled. Between waves it hides the old
    /// emitter and enemy sliders, shows the banner, then activates the next emitter; after the last
    /// wave it clears isActive and awaits ClearProcess. Each pass first waits for mainReady, so
    /// defeat dialogs and results freeze wave progress.
    /// </summary>
    IEnumerator BattleActive()
    {
        while (totalWave >= nowWave)
        {
            while (!SingletonMonoBehaviour<CommonController>.Instance.mainReady)
            {
                yield return new WaitForSeconds(0.2f);
            }

            // nowWave 0 means no wave has started yet, which sends the first pass straight into
            // starting wave 1.
            if (nowWave == 0 || emitterList[nowWave - 1].transform.childCount == 0)
            {
                SingletonMonoBehaviour<CommonController>.Instance.inputEnable = false;
                if (totalWave > nowWave)
                {
                    // Wave 1 starts without waveClear, so the clock is not held; later waves hold
                    // it through the half-second transition.
                    if (nowWave > 0)
                    {
                        waveClear = true;
                    }
                    nowWave++;
                    if (nowWave > 1)
                    {
                        // Trace for wave 2: wait 0.5 s, disable effect 0, hide emitter 1, hide
                        // every enemy slider, call activeNguiOBJ on each enemy under emitter 2,
                        // update the wave label and banner sprite, then play the wave sound.
                        yield return new WaitForSeconds(0.5f);
                        SingletonMonoBehaviour<CommonController>.Instance.effectController.DisableEffect(0);
                        emitterList[nowWave - 2].SetActive(false);
                        NGUITools.SetActiveChildren(EnemySliderRoot, false);
                        foreach (Transform child in emitterList[nowWave - 1].transform)
                        {
                            child.GetComponent<CharacterStatus>().activeNguiOBJ();
                        }
                        if (showWaveNumber)
                        {
                            waveNumLabel.text = "WAVE " + nowWave.ToString() + "/" + totalWave.ToString();
                        }
                        waveSplite.spriteName = "text_WAVE" + nowWave.ToString();
                        SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectShow(1, false, true, false);
                        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_wave1");
                    }
                    else if (nowWave == 1)
                    {
                        // Only the first wave starts the clock coroutine and enables the pause,
                        // fast and record buttons.
                        waveSplite.spriteName = "text_WAVE1";
                        SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectShow(2, false, true, false);
                        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_wave1");
                        StartCoroutine(counterCoroutine);
                        MainButtonToggle(true);
                    }
                    // The new wave's enemies become active only after the banner is shown;
                    // waveClear then drops so the clock runs again.
                    emitterList[nowWave - 1].SetActive(true);
                    waveClear = false;
                    SingletonMonoBehaviour<CommonController>.Instance.inputEnable = true;
                }
                else
                {
                    // The final wave is done: isActive turns off so WindowChange no longer opens
                    // windows, and ClearProcess is awaited before this coroutine ends.
                    waveClear = true;
                    isActive = false;
                    yield return StartCoroutine(ClearProcess());
                    yield break;
                }
            }
            // The one-second poll means a wave change can start up to a second after its last
            // enemy leaves.
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Stops the clock and grays the main buttons, then starts the end-of-battle sequence.
    /// commonCoroutine is non-null until BattleEndSlow finishes, so further calls in that time
    /// start nothing new.
    /// </summary>
    public void BattleEnd()
    {
        MainButtonToggle(false);
        StopCoroutine(counterCoroutine);
        if (commonCoroutine == null)
        {
            commonCoroutine = BattleEndSlow();
            StartCoroutine(BattleEndSlow());
        }
    }
    IEnumerator commonCoroutine;
    /// <summary>
    /// Restores the initial time scale, cancelling fast or slow mode, waits in 0.2-second steps for
    /// unitController.winStart, then hides the main panel, switches to the clear music and disables
    /// effect 0 a second later before clearing the guard.
    /// </summary>
    IEnumerator BattleEndSlow()
    {
        Time.timeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;

        while (!unitController.winStart)
        {
            yield return new WaitForSeconds(0.2f);
        }
        mainPanel.SetActive(false);
        SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(ClearBGM, 0.1f);
        yield return new WaitForSeconds(1f);
        SingletonMonoBehaviour<CommonController>.Instance.effectController.DisableEffect(0);
        commonCoroutine = null;
    }
    #endregion
    #endregion

    #region base Function

    IEnumerator counterCoroutine;
    /// <summary>
    /// Runs once per frame; yield return 0 resumes on the next frame. Time is only added while
    /// mainReady is set and no wave change is under way, so dialogs, results and wave banners are
    /// left out of the clear time. The escape key, which Android also reports for its back button,
    /// opens pause when no window is active.
    /// </summary>
    IEnumerator BattleCounter()
    {
        while (true)
        {
            while (!SingletonMonoBehaviour<CommonController>.Instance.mainReady || waveClear)
            {
                yield return 0;
            }
            nowTime = nowTime + Time.deltaTime;
            if (showTimer)
            {
                timeLabel.text = nowTime.ToString("0.0");
            }

            // When pressed the back button to show pause menu(like ESC includes Back Button)
            // Without Debug.isDebugBuild because as security
            if (Input.GetKey(KeyCode.Escape) && !SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive)
            {
                // GetKey stays true while the key is held, but once the pause window is active the
                // windowActive check keeps this from firing again.
                WindowChange(0);
            }
            yield return 0;
        }
    }
    //this function has called initial time
    bool CreatePlayer()
    {
        // Builds the party from CommonController.unitSet.set0. For each kept unit it spawns player
        // prefab "player" plus Id under the Unit object, fills the controller and status arrays at
        // the same slot, loads the portrait and skill effect, and attaches an HP slider with its
        // SP bar and type icon. It returns true when at least one unit entry was found, even if a
        // prefab failed to load; a missing set0 or a stage with zero waves returns false.
        bool playerCreated = false;

        if (totalWave == 0)
        {
            return playerCreated;
        }

        GameObject unitObj = GameObject.Find("Unit");
        GameObject unitPrefab = null;
        // The Unit object must exist in the scene; its UnitController is fetched once and kept for
        // the whole battle.
        if (unitController == null)
        {
            unitController = unitObj.GetComponent<UnitController>();
        }

        GameObject CloneSlider;
        GameDataList.UnitData setData = null;
        IList<int> id = new List<int>();
        // Example: set0 {3, 0, 3, 5} keeps units 3 and 5 in that order, since zero ids are skipped
        // and the id list rejects the repeated 3. An id with no entry in unitList is still added
        // to the id list, so its repeats are skipped too.
        if (SingletonMonoBehaviour<CommonController>.Instance.unitSet != null
            && SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0 != null
            && SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0.Length > 0) // set Player Status Using Data
        {
            for (int i = 0; i < SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0.Length; i++)
            {
                if (SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[i] > 0
                && !id.Contains(SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[i]))
                {
                    setData = SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.Find(x => x.Id == SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[i]);
                    if (setData != null)
                    {
                        setUnitList.Add(setData);
                    }
                    id.Add(SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[i]);
                }
            }
        }

        if (setUnitList.Count > 0)
        {
            // Slots are packed from the front, so an empty set0 position leaves no gap. The same
            // index addresses charaTexture and the result-screen arrays, which all have five
            // slots.
            for (int i = 0; i < setUnitList.Count; i++)
            {
                unitPrefab = SingletonMonoBehaviour<CommonController>.Instance.dataManager.LoadGameObjectResources("Player/Prefabs/player" + setUnitList[i].Id.ToString());
                if (unitPrefab != null)
                {
                    unitController.player[i] = Instantiate(unitPrefab) as GameObject;
                    unitController.player[i].transform.parent = unitObj.transform;
                    unitController.playerController[i] = unitController.player[i].GetComponent<PlayerController>();
                    unitController.playerStatus[i] = unitController.player[i].GetComponent<CharacterStatus>();

                    // Level and skill values must be set before statusInitialize; the unit's Id
                    // also serves as its skillID.
                    unitController.playerStatus[i].Lv = setUnitList[i].Lv;
                    unitController.playerStatus[i].skillID = setUnitList[i].Id;
                    unitController.playerStatus[i].skillLV = setUnitList[i].SkillLV;
                    unitController.playerStatus[i].statusInitialize();
                    charaTexture[i] = SingletonMonoBehaviour<CommonController>.Instance.dataManager.LoadTextureResources("Texture/Player/player" + setUnitList[i].Id.ToString());
                    // Preloads the prefab named "Skill" plus the unit's Id, matching the skillID
                    // set just above.
                    CreateSkillEffect(setUnitList[i].Id);

                    // The slider prefab is loaded on first need and reused for the remaining
                    // slots.
                    if (UnitSliderPrefab == null)
                    {
                        UnitSliderPrefab = SingletonMonoBehaviour<CommonController>.Instance.dataManager.LoadGameObjectResources("Player/Prefabs/UnitSlider");
                    }
                    CloneSlider = NGUITools.AddChild(PlayerSliderRoot, UnitSliderPrefab);
                    if (CloneSlider != null)
                    {
                        // Every new slider starts at 0.8 scale and 500 units up in local space,
                        // the same placement CreateEnemySlider uses.
                        CloneSlider.transform.localScale = new Vector2(0.8f, 0.8f);
                        CloneSlider.transform.localPosition = new Vector3(0f, 500f, 0f);
                        unitController.playerStatus[i].HPSlider = CloneSlider.GetComponent<UISlider>();
                        foreach (Transform sliderChild in CloneSlider.transform)
                        {
                            if (sliderChild.name == "SkillBar")
                            {
                                unitController.playerStatus[i].SPSlider = sliderChild.GetComponent<UISprite>();
                            }
                            else if (sliderChild.name == "TypeIcon")
                            {
                                string spriteName = string.Empty;
                                // Type icons pair up unit ids: 1 and 6, 3 and 8, 5 and 9, 4 and 7,
                                // 2 and 10; any other id keeps the sprite set on the prefab.
                                if (setUnitList[i].Id == 1 || setUnitList[i].Id == 6)
                                {
                                    spriteName = "typeIcon1";
                                }
                                else if (setUnitList[i].Id == 3 || setUnitList[i].Id == 8)
                                {
                                    spriteName = "typeIcon2";
                                }
                                else if (setUnitList[i].Id == 5 || setUnitList[i].Id == 9)
                                {
                                    spriteName = "typeIcon3";
                                }
                                else if (setUnitList[i].Id == 4 || setUnitList[i].Id == 7)
                                {
                                    spriteName = "typeIcon10";
                                }
                                else if (setUnitList[i].Id == 2 || setUnitList[i].Id == 10)
                                {
                                    spriteName = "typeIcon11";
                                }
                                if (!string.IsNullOrEmpty(spriteName))
                                {
                                    sliderChild.GetComponent<UISprite>().spriteName = spriteName;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Garvevik.Debug.Log("PlayerNotFound : Player/Prefabs/");
                }
            }

            // Positions are set once, after every slot has been filled.
            unitController.PlayerSetPos();

            playerCreated = true; //base popu player
        }
        else
        {
            Garvevik.Debug.Log("unitSet Abnormal");
        }
        return playerCreated;
    }

    IEnumerator CreateEnemy(int waveNo)
    {
        // Every enemy in stageData.enemyData is spawned in one pass whatever its wave. Each one is
        // placed from its offsets, parented to its wave's emitter, levelled and initialized, given
        // a pooled HP slider and counted. Entries whose prefab cannot be loaded, or whose wave is
        // beyond the emitter list, are skipped.
        if (totalWave < waveNo)
        {
            Garvevik.Debug.Log("mapSection no:" + waveNo + "Empty");
            yield break;
        }
        string findObjName = null;
        // for check Enemy Data
        if (stageData.enemyData.Count > 0)
        {
            for (int i = 0; i < stageData.enemyData.Count; i++)
            {
                GameObject enemyPrefab = null;
                Vector3 createPosition = Vector3.zero;
                GameObject CloneObj = null;
                CharacterStatus enemyStatus = null;
                UISlider CloneSlider = null;

                findObjName = stageData.enemyData[i].ObjName;
                // The cache is keyed by ObjName, so ten copies of one enemy load the prefab once;
                // failed loads are not cached and are retried for each entry.
                if (enemyObjChache.ContainsKey(findObjName))
                {
                    enemyPrefab = enemyObjChache[findObjName];
                }
                else
                {
                    enemyPrefab = SingletonMonoBehaviour<CommonController>.Instance.dataManager.LoadGameObjectResources("Enemy/Prefabs/" + stageData.enemyData[i].ObjName);
                    if (enemyPrefab != null)
                    {
                        enemyObjChache[findObjName] = enemyPrefab;
                    }
                }

                if (enemyPrefab != null && emitterList.Count >= stageData.enemyData[i].wave)
                {
                    // Stage offsets plus enemyOffset give x and z, while y always comes from the
                    // prefab: offsets (2, 9, 30) spawn at (2, prefab y, 530).
                    createPosition = new Vector3(stageData.enemyData[i].offsetX, stageData.enemyData[i].offsetY, stageData.enemyData[i].offsetZ);
                    createPosition = createPosition + enemyOffset;
                    createPosition.y = enemyPrefab.transform.position.y;
                    // The rotation keeps the prefab's own x and z tilt and takes only the y angle
                    // from stage data.
                    CloneObj = Instantiate(enemyPrefab, createPosition, Quaternion.Euler(new Vector3(enemyPrefab.transform.eulerAngles.x, stageData.enemyData[i].angleY, enemyPrefab.transform.eulerAngles.z))) as GameObject;

                    enemyStatus = CloneObj.GetComponent<CharacterStatus>();
                    // A clone without CharacterStatus is disabled and left outside every emitter,
                    // so it never holds up a wave's end.
                    if (enemyStatus != null)
                    {
                        CloneObj.transform.parent = emitterList[stageData.enemyData[i].wave - 1].transform;
                        // Each lap adds five levels: a level 10 entry on lap 2 spawns at level 20.
                        // statusInitialize must come after the level is set.
                        enemyStatus.Lv = stageData.enemyData[i].lv + (5 * SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap);
                        enemyStatus.statusInitialize();

                        // Units numbered 1000 or more also get their skill prefab preloaded. Unit
                        // 1004 is retuned by stage: 46 gets skillRate 600, 47 gets skillID 10,
                        // skillKind 40 and rate 500, and 48 gets skillID 10, skillKind 40 and rate
                        // 600.
                        if (enemyStatus.unitID >= 1000)
                        {
                            if (enemyStatus.unitID == 1004)
                            {
                                if (unitController.battleController.nowStage >= 47)
                                {
                                    enemyStatus.skillID = 10;
                                    enemyStatus.skillKind = 40;
                                }
                                if (unitController.battleController.nowStage == 46)
                                {
                                    enemyStatus.skillRate = 600;
                                }
                                else if (unitController.battleController.nowStage == 47)
                                {
                                    enemyStatus.skillRate = 500;
                                }
                                else if (unitController.battleController.nowStage == 48)
                                {
                                    enemyStatus.skillRate = 600;
                                }
                            }
                            CreateSkillEffect(enemyStatus.skillID);
                        }

                        // May reuse a hidden slider from the pool; if none can be made the enemy
                        // simply has no HPSlider.
                        CloneSlider = CreateEnemySlider();
                        if (CloneSlider != null)
                        {
                            enemyStatus.HPSlider = CloneSlider;
                        }
                        // Counted at spawn time, before any combat, so the defeat tally equals the
                        // number of enemies that got a CharacterStatus.
                        enemyCounter(enemyStatus.unitID);
                    }
                    else
                    {
                        CloneObj.SetActive(false);
                    }
                    // The wait comes only after an enemy was actually spawned; skipped entries add
                    // no delay.
                    if (createEnemyWait > 0f)
                    {
                        yield return new WaitForSeconds(createEnemyWait);
                    }
                }
            }
            // The cache is dropped once the pass over the list is done.
            enemyObjChache = null;
        }
    }

    void CreateSkillEffect(int skillID)
    {
        // Skill prefabs are matched by their asset name "Skill" plus the id, so each skill is
        // loaded into the shared effect list at most once. A missing prefab is silently ignored.
        string findObjName = "Skill" + skillID;
        GameObject skillEffect = null;
        if (SingletonMonoBehaviour<CommonController>.Instance.effectController.SkillEffectList.Count > 0)
        {
            skillEffect = SingletonMonoBehaviour<CommonController>.Instance.effectController.SkillEffectList.Find(x => x.name == findObjName);
        }
        if (skillEffect == null)
        {
            GameObject effect = SingletonMonoBehaviour<CommonController>.Instance.dataManager.LoadGameObjectResources("Skill/Prefabs/" + findObjName);
            if (effect != null)
            {
                SingletonMonoBehaviour<CommonController>.Instance.effectController.SkillEffectList.Add(effect);
            }
        }
    }

    //stage map change
    bool changeMap(int mapNumber)
    {
        // Destroys the previous map instance, if any, and spawns "Map/Prefabs/map" plus the number
        // from Resources. The number comes from stageData.questNo, so stages sharing a quest
        // number share a map. Returns false, and leaves no map, when the prefab is missing.
        bool changeMap = false;
        if (mapObj != null)
        {
            Destroy(mapObj);
        }
        GameObject newMap = (GameObject)Resources.Load("Map/Prefabs/map" + mapNumber);
        if (newMap != null)
        {
            mapObj = Instantiate(newMap) as GameObject;
            changeMap = true;
        }
        else
        {
            Garvevik.Debug.Log("Map/Prefabs/map" + mapNumber + "Empty");
        }
        return changeMap;
    }
    #endregion

    #region Skill Cut in Function
    //for button Action
    public void useSkill(int number)
    {
        // number is a party slot. A skill starts only when no cut-in is running, no wave change is
        // under way, the slot has a skill, the status reports it usable, cut-ins are enabled,
        // input is on and the player controller accepts the skill. The controller call comes last
        // in the chain, so it runs only once every other check has passed.
        if (cutInCoroutine == null && !waveClear && unitController.playerStatus[number].skillID > 0)
        {
            bool canUsable = unitController.playerStatus[number].SkillAble();
            if (canUsable && cutInEffect != null && cutInEnable == true && SingletonMonoBehaviour<CommonController>.Instance.inputEnable == true
                && unitController.playerController[number].SkillActionReceive(unitController.playerStatus[number].skillID))
            {
                // The button is grayed and its collider turned off at once, so a second tap cannot
                // queue the skill again; showSkillWindow turns it back on when the skill is
                // usable.
                skillBox.spriteName = "skillBox_OFF";
                skillBtnMsg.collider.enabled = false;
                SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_startskill1");
                skillNameShadow.SetActive(true);
                cutInCoroutine = skillCutInStart(number);
                StartCoroutine(cutInCoroutine);
            }
        }
    }
    IEnumerator skillCutInStart(int number)
    {
        //without a texture the cut-in is skipped and the skill goes on at once
        if (charaTexture.Length <= number || charaTexture[number] == null)
        {
            // The player controller waits on skillCutInEnd, so this early exit must still set it,
            // or the skill would never proceed.
            unitController.playerController[number].skillCutInEnd = true;
            skillNameShadow.SetActive(false);
            cutInCoroutine = null;
            yield break;
        }

        // The skill name sprite and its shadow are chosen by skillID, and the slot portrait is
        // used for the main image, its shadow and the background.
        int skillID = unitController.playerStatus[number].skillID;

        // Text or Other Object Texture Set
        cutInText.spriteName = "SkillName" + skillID;
        NameShadow.spriteName = "SkillName" + skillID;
        cutInImage.mainTexture = charaTexture[number];
        CharaShadow.mainTexture = charaTexture[number];
        BgImage.mainTexture = charaTexture[number];
        CharaShadow.alpha = 0.6f;

        // A cut-in does not begin while the skill particle is still playing from an earlier use.
        while (useSkillParticle.isPlaying)
        {
            yield return 0;
        }
        yield return StartCoroutine(cutInEffect.CutInAnim(skillID));
        // If a window such as pause opened during the animation, the skill waits until
        // ActiveWindowNumber returns to 99 before going on.
        if (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 99) // not call GameUnPause Function
        {
            while (SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 99)
            { //await pause closed
                yield return 0;
            }
        }

        // After GameUnPause, skillCutInEnd hands control back to the player controller and
        // clearing cutInCoroutine lets the next skill start.
        SingletonMonoBehaviour<CommonController>.Instance.windowController.GameUnPause();// pause has closed reset for pause and timescale
        unitController.playerController[number].skillCutInEnd = true;
        skillNameShadow.SetActive(false);
        cutInCoroutine = null;
    }
    #endregion

    //for Skill Button show
    public void showSkillWindow(int number, bool close)
    {
        // With close set, window 13 is hidden only when the main panel is active and the window is
        // showing. Otherwise the skill button is enabled or grayed from SkillAble, and when the
        // slot's portrait differs from the one shown the icon, skill name and the button's send
        // value, the slot number as text, are replaced and the window is shown; the same slot only
        // reshows a hidden window.
        if (close)
        {
            if (mainPanel.activeSelf && SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[13].activeSelf)
            {
                SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectHidden(13, false, true, false);
            }
        }
        else
        {
            if (unitController.playerStatus[number].SkillAble())
            {
                skillBox.spriteName = "skillBox_ON";
                skillBtnMsg.collider.enabled = true;
            }
            else
            {
                skillBox.spriteName = "skillBox_OFF";
                skillBtnMsg.collider.enabled = false;
            }
            if (charaIcon.mainTexture != charaTexture[number])
            {
                charaIcon.mainTexture = charaTexture[number];
                skillName.text = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.GetSkillName(unitController.playerStatus[number].skillID);
                skillBtnMsg.sendValue = number.ToString();
                SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectShow(13, false, true, false);
            }
            else if (!SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[13].activeSelf)
            {
                SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectShow(13, false, true, false);
            }
        }
    }


    public UISlider CreateEnemySlider()
    {
        // Returns an HP slider placed at 0.8 scale, 500 units up. The first inactive child of
        // EnemySliderRoot is reactivated and reused; if none is inactive a new one is added from
        // the prefab, loaded on first need. Returns null when the root was not found in Start.
        UISlider newSlider = null;
        if (EnemySliderRoot != null)
        {
            GameObject unusingSlider = null;
            Vector2 reSizeWindow = Vector2.zero;
            bool objActive = true;
            if (EnemySliderPrefab == null)
            {
                EnemySliderPrefab = SingletonMonoBehaviour<CommonController>.Instance.dataManager.LoadGameObjectResources("Enemy/Prefabs/EnemySlider");
            }
            if (objActive)
            {
                foreach (Transform child in EnemySliderRoot.transform)
                {
                    if (!child.gameObject.activeSelf)
                    {
                        unusingSlider = child.gameObject;
                        child.gameObject.SetActive(true);
                        break;
                    }
                }
            }
            if (unusingSlider == null)
            {
                unusingSlider = NGUITools.AddChild(EnemySliderRoot, EnemySliderPrefab);
                objActive = false;
            }
            if (unusingSlider != null)
            {
                unusingSlider.transform.localScale = new Vector2(0.8f, 0.8f);
                unusingSlider.transform.localPosition = new Vector3(0f, 500f, 0f);
                newSlider = unusingSlider.GetComponent<UISlider>();
            }
        }
        return newSlider;
    }

    //base function
    #region Quest Clear

    IEnumerator ClearProcess()
    {
        // Runs after the last wave. It charges AP, awards up to three stars, counts RP into rank
        // progress, counts EXP into each party unit, shows any first-clear gem reward, then saves
        // scores, defeat counts, achievements, units and player data before leaving. Each result
        // window waits for a tap through windowController.decideBtn. It stops at once if mainReady
        // is already false.
        if (!SingletonMonoBehaviour<CommonController>.Instance.mainReady)
        {
            Garvevik.Debug.LogError("ClearProcess break!!");
            yield break;
        }

        // The stage's full AP cost is charged on a clear; a failed charge is only logged and the
        // rewards still follow.
        if (!SingletonMonoBehaviour<CommonController>.Instance.changeAP(-StageBaseData.useAP))
        {
            Garvevik.Debug.LogError("changeAP fail");
        }

        // Snapshot before any reward: the rank and max AP are shown as old values in the rank-up
        // window, and the RP slider shows prevRP as a share of needRP.
        int nowRank = SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank;
        int prevRP = SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp - SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank - 1, false);
        int needRP = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank, true);
        int nowMaxAP = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getMaxAP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank);

        int[] needEXP = new int[5];
        bool NewQuest = false;
        int getGem = 0;

        // NewQuest means the furthest stage reached was just cleared. It must be decided now,
        // because the stage counters are advanced near the end of this method.
        if (nowStage < 100)
        {
            GetNewUnit(nowStage);
            if (nowStage == SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage)
            {
                NewQuest = true;
            }
        }
        else
        {
            if (nowStage == SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage + 100)
            {
                NewQuest = true;
            }
        }
        // EXP needed for each party unit's next level, taken before any gain is counted.
        for (int n = 0; n < setUnitList.Count; n++)
        {
            needEXP[n] = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedEXP(setUnitList[n].Lv, true);
        }
        // Waits at most ten seconds for a running cut-in. RealTime.deltaTime is NGUI's unscaled
        // frame time, so a paused or slowed game does not stretch the limit.
        float breakTime = 10f;
        while (cutInEffect.isCutIN)
        {
            if (breakTime < 0)
            {
                Garvevik.Debug.LogWarning("cutInWaitLoop Break!");
                break;
            }
            breakTime -= RealTime.deltaTime;
            yield return 0;
        }

        // Gives the units two real seconds to raise winFlag before WinActionForce makes them start
        // the win on their own.
        breakTime = 2f;
        while (!unitController.winFlag)
        {
            if (breakTime < 0)
            {
                Garvevik.Debug.LogWarning("winFlagLoop Break!");
                unitController.WinActionForce();
                break;
            }
            breakTime -= RealTime.deltaTime;
            yield return 0;
        }

        // From here the clock is stopped and WindowChange refuses to open windows.
        SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
        NGUITools.SetActive(waveNumLabel.gameObject, false);
        SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectShow(5, false, true, false);
        GameObject victoryText = SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[5];
        GameObject[] stageStar = new GameObject[3];

        UILabel NowRankLabel = null;
        UILabel NextRankLabel = null;
        UISlider rpSlider = null;
        UnityEngine.Object[] labelArr;
        UnityEngine.Object[] sliderArr;
        string starName = string.Empty;
        // The victory window's star objects are matched by name and hidden, so each can be shown
        // one at a time below.
        for (int n = 0; n < victoryText.transform.childCount; n++)
        {
            starName = victoryText.transform.GetChild(n).name;
            switch (starName)
            {
                case "stageStar1":
                    stageStar[0] = victoryText.transform.GetChild(n).gameObject;
                    stageStar[0].SetActive(false);
                    break;
                case "stageStar2":
                    stageStar[1] = victoryText.transform.GetChild(n).gameObject;
                    stageStar[1].SetActive(false);
                    break;
                case "stageStar3":
                    stageStar[2] = victoryText.transform.GetChild(n).gameObject;
                    stageStar[2].SetActive(false);
                    break;
            }
        }

        //HighScoreSave
        bool scoreSave = false;
        string scoreKey = nowStage.ToString();

        yield return new WaitForSeconds(0.5f);

        // First star for finishing within justTime. The record changes only when no time is
        // stored, as 0, or the new time is lower: with justTime 90, record 80 and nowTime 75.3 the
        // record becomes 75.3. The star still shows when the record is not beaten.
        if (nowTime <= StageBaseData.justTime)
        {
            if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].ClearTime == 0 || nowTime < SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].ClearTime)
            {
                SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].ClearTime = nowTime;
                SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].inTime = true;
                scoreSave = true;
            }
            stageStar[0].SetActive(true);
            yield return new WaitForSeconds(0.2f);
            SetStarSE();
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
        }
        // Second star when no party member died; the alive flag is saved the first time it is
        // earned and never cleared.
        if (!unitController.playerDead)
        {
            if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].alive != true)
            {
                SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].alive = true;
                scoreSave = true;
            }
            stageStar[1].SetActive(true);
            yield return new WaitForSeconds(0.2f);
            SetStarSE();
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
        }
        // Third star when the danger flag was never raised; like the other records, a save is
        // marked only when something changes.
        if (!unitController.dangerFlag)
        {
            if (SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].safety != true)
            {
                SingletonMonoBehaviour<CommonController>.Instance.questScoreList.HIScore[scoreKey].safety = true;
                scoreSave = true;
            }
            stageStar[2].SetActive(true);
            yield return new WaitForSeconds(0.2f);
            SetStarSE();
        }
        else
        {
            yield return new WaitForSeconds(0.2f);
        }

        //----For ClearWindow Setting----
        GameObject ClearWindow = SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[6];
        // The window is switched on for a moment because GetComponentsInChildren without
        // includeInactive skips inactive objects, and would find nothing in a hidden window.
        ClearWindow.SetActive(true);
        labelArr = ClearWindow.transform.GetComponentsInChildren<UILabel>();
        sliderArr = ClearWindow.transform.GetComponentsInChildren<UISlider>();
        ClearWindow.SetActive(false);

        // Gold shown is doubled on any lap above 0, which matches the gold paid out at the end;
        // NextRank stays blank until the RP count finishes.
        foreach (UILabel chiled in labelArr)
        {
            if (chiled.name == "GetGold")
            {
                NGUITools.SetActive(chiled.gameObject, true);
                if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0)
                {
                    chiled.text = (StageBaseData.clearGold * 2).ToString();
                }
                else
                {
                    chiled.text = StageBaseData.clearGold.ToString();
                }
            }
            else if (chiled.name == "GetRP")
            {
                NGUITools.SetActive(chiled.gameObject, true);
                chiled.text = StageBaseData.clearRP.ToString();
            }
            else if (chiled.name == "NextRank")
            {
                NextRankLabel = chiled;
                NextRankLabel.text = string.Empty;
            }
            else if (chiled.name == "NowRank")
            {
                NowRankLabel = chiled;
                NowRankLabel.text = string.Empty + SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank;
            }
        }
        foreach (UISlider sliderChild in sliderArr)
        {
            if (sliderChild.name == "RPSlider")
            {
                rpSlider = sliderChild;
                rpSlider.value = (float)prevRP / (float)needRP;
            }
        }
        //---------End----------

        yield return new WaitForSeconds(2.5f);
        SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(6, false, true, false);
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap6");
        // The share title is the stage name plus "+" and the lap number when Lap is above 0; the
        // video share icon appears only while recording is active.
        if (sharePanel != null)
        {
            if (shareTitle != null)
            {
                shareTitle.text = StageBaseData.stageName;
                if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0)
                {
                    shareTitle.text += "+" + SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap;
                }
            }
            sharePanel.SetActive(true);
            if (ShareVideoIcon != null && Kamcord.IsEnabled() && Kamcord.IsRecording())
            {
                ShareVideoIcon.SetActive(true);
            }
        }

        bool isRankup = false;
        int tempGetRP = StageBaseData.clearRP;
        // tempGetRP / 50 is integer division: 120 RP counts up 2 per frame over 60 frames, and
        // anything under 50 gives a step of 0, which becomes 1. With 101 RP the last frame steps
        // by 1; with 0 RP the loop adds nothing and ends after one pass.
        int rpSliderStep = Mathf.CeilToInt(tempGetRP / 50);

        yield return new WaitForSeconds(0.5f);
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSeLoopPlay("se_result_count_up1", 0.03f, 50);
        while (tempGetRP >= 0)
        {
            if (tempGetRP < rpSliderStep || rpSliderStep == 0)
            {
                rpSliderStep = 1;
            }
            if (tempGetRP == 0)
            {
                rpSliderStep = 0;
            }
            // The RP is added to the saved player data step by step, so the counted total is the
            // real reward.
            SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp += rpSliderStep;
            prevRP += rpSliderStep;
            tempGetRP = tempGetRP - rpSliderStep;

            // Crossing needRP raises the rank, refills AP to the new rank's maximum and recomputes
            // both values against the new rank, so the slider restarts from the overflow. No
            // rank-up happens once maxRank is reached.
            if (prevRP >= needRP && SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank < SingletonMonoBehaviour<CommonController>.Instance.maxRank)
            {
                SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank++;
                SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getMaxAP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank);
                prevRP = SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp - SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank - 1, false);
                needRP = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank, true);
                isRankup = true;
            }
            rpSlider.value = (float)prevRP / (float)needRP;
            if (tempGetRP <= 0)
            {
                break;
            }
            yield return 0;
        }
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSeLoopStop();
        NowRankLabel.text = string.Empty + SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank;
        // Shows the RP still missing for the next rank, or 0 if progress already passes it.
        if (needRP >= prevRP)
        {
            NextRankLabel.text = (needRP - prevRP).ToString();
        }
        else
        {
            NextRankLabel.text = "0";
        }
        // The victory window is hidden and decideBtn reset; the loop resumes only once a tap sets
        // decideBtn again, with the touch mark shown as a hint.
        SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectHidden(5, false, false, false);
        SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = null;
        NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, true);
        while (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == null)
        {
            yield return 0;
        }
        NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, false);
        SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(6, false, true, false);

        // Window 9 may still be showing here; it is hidden before the next step.
        if (SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[9].activeSelf)
        {
            SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectHidden(9, false, false, false);
        }

        yield return new WaitForSeconds(0.3f);

        // The rank and AP lines use NGUI colour tags to show old value, an arrow and new value;
        // the effect windows come first, then the rank-up window waits for a tap.
        if (isRankup) // if Rank Up enabale
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_rank_up");
            GameObject RankUPWIndow = SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[12];
            NGUITools.SetActive(RankUPWIndow, true);
            labelArr = RankUPWIndow.transform.GetComponentsInChildren<UILabel>();
            ClearWindow.SetActive(false);
            foreach (UILabel chiled in labelArr)
            {
                if (chiled.name == "Rank")
                {
                    chiled.text = "[675442]" + nowRank + "→[ff7a03]" + SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank;
                }
                else if (chiled.name == "MaxAP")
                {
                    chiled.text = "[675442]" + nowMaxAP + "→[ff7a03]" + SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap;
                }
            }

            yield return StartCoroutine(RankUpEffectStart());
            SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(12, false, true, false);
            SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = null;
            NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, true);
            while (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == null)
            {
                yield return 0;
            }

            NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, false);

            SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(12, false, true, false);
            SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectHidden(9, false, false, false);
            yield return new WaitForSeconds(0.3f);// for button touch rest ex)UnTouch
        }
        //---For Characters Level UP Process----
        GameObject ClearCharaBOX = SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[7];
        NGUITools.SetActive(ClearCharaBOX, true);
        UISprite[] spriteArr = ClearCharaBOX.transform.GetComponentsInChildren<UISprite>();
        labelArr = ClearCharaBOX.transform.GetComponentsInChildren<UILabel>();
        sliderArr = ClearCharaBOX.transform.GetComponentsInChildren<UISlider>();
        UISlider[] expSlider = new UISlider[5];
        UILabel[] lvupLavel = new UILabel[5];
        GameObject[] lvUPMark = new GameObject[5];
        bool[] lvupFlg = new bool[5];
        int setNum = setUnitList.Count;
        int i = 0;
        bool active = false;

        foreach (UISprite chiled in spriteArr)
        {
            active = false;
            string keyText = chiled.name;
            for (i = 0; i < setNum; i++)
            {
                if (keyText == "LVUP" + i)
                {
                    active = true;
                    lvUPMark[i] = chiled.gameObject;
                    break;
                }
                else if (keyText == "Chara" + i)
                {
                    active = true;
                    chiled.spriteName = "playerIcon" + setUnitList[i].Id;
                    break;
                }
                else if (keyText == "line")
                {
                    active = true;
                    break;
                }
            }
            if (!active)
            {
                NGUITools.SetActive(chiled.gameObject, false);
            }
        }
        foreach (UISlider sliderChild in sliderArr)
        {
            active = false;
            NGUITools.SetActive(sliderChild.gameObject, true);
            for (i = 0; i < setNum; i++)
            {
                if (sliderChild.name == "EXP" + i)
                {
                    active = true;
                    expSlider[i] = sliderChild;
                    // Slider start: EXP gained inside the current level divided by the EXP the
                    // level needs.
                    expSlider[i].value = (float)(setUnitList[i].Exp - SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedEXP(setUnitList[i].Lv - 1, false)) / (float)needEXP[i];
                    break;
                }
            }
            if (!active)
            {
                NGUITools.SetActive(sliderChild.gameObject, false);
            }
        }
        foreach (UILabel labelChild in labelArr)
        {
            active = false;
            // scoreKey is reused for the label name, so after this loop it no longer holds the
            // stage number.
            scoreKey = labelChild.name;
            if (scoreKey == "GetEXP")
            {
                if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0)
                {
                    labelChild.text = (StageBaseData.clearEXP * 2).ToString();
                }
                else
                {
                    labelChild.text = StageBaseData.clearEXP.ToString();
                }
            }
            else if (scoreKey.StartsWith("name"))
            {
                for (i = 0; i < setNum; i++)
                {
                    if (scoreKey == "name" + i)
                    {
                        active = true;
                        labelChild.text = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.GetPlayerName(setUnitList[i].Id);
                        break;
                    }
                }
                if (!active)
                {
                    labelChild.gameObject.SetActive(false);
                }
            }
            else if (scoreKey.StartsWith("lv"))
            {
                for (i = 0; i < setNum; i++)
                {
                    if (scoreKey == "lv" + i)
                    {
                        if (i < setNum)
                        {
                            active = true;
                            labelChild.text = "Lv." + setUnitList[i].Lv;
                            lvupLavel[i] = labelChild;
                        }
                        break;
                    }
                }
                if (!active)
                {
                    labelChild.gameObject.SetActive(false);
                }
            }
        }
        //------End--------
        SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(7, false, true, false);
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap6");

        // Clear EXP is doubled on a lap above 0, and every party unit receives the full amount.
        // The step follows the RP scheme: 200 EXP counts 4 per frame over 50 frames.
        int tempGetEXP = StageBaseData.clearEXP;
        if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0)
        {
            tempGetEXP *= 2;
        }
        int expSliderStep = Mathf.CeilToInt(tempGetEXP / 50);
        int[] tempEXP = new int[5];
        for (i = 0; i < setUnitList.Count; i++)
        {
            // Per-unit progress inside the current level, the same quantity the EXP sliders start
            // from.
            tempEXP[i] = setUnitList[i].Exp - SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedEXP(setUnitList[i].Lv - 1, false);
        }
        for (i = 0; i < 5; i++)
        {
            if (expSlider[i] != null)
            {
                expSlider[i].gameObject.SetActive(true);
            }
        }
        yield return new WaitForSeconds(0.5f);
        active = false;
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSeLoopPlay("se_result_count_up1", 0.03f, 50);
        while (tempGetEXP >= 0)
        {
            if (tempGetEXP < expSliderStep || expSliderStep == 0)
            {
                expSliderStep = 1;
            }
            if (tempGetEXP == 0)
            {
                expSliderStep = 0;
            }

            // Each frame every unit gains the same step. A unit whose progress reaches its need
            // levels up, keeps the overflow and takes the next level's need, so at most one level
            // is gained per unit per frame. Units at maxLV keep gaining EXP but no levels.
            for (int u = 0; u < setUnitList.Count; u++)
            {
                setUnitList[u].Exp += expSliderStep;
                tempEXP[u] += expSliderStep;

                if (tempEXP[u] >= needEXP[u] && setUnitList[u].Lv < SingletonMonoBehaviour<CommonController>.Instance.maxLV)
                {
                    setUnitList[u].Lv++;
                    tempEXP[u] -= needEXP[u];
                    needEXP[u] = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedEXP(setUnitList[u].Lv, true);
                    if (!lvupFlg[u])
                    {
                        lvupFlg[u] = true;
                        active = true;
                    }
                    lvupLavel[u].text = "Lv." + setUnitList[u].Lv;
                }
                if (expSlider[u] != null)
                {
                    expSlider[u].value = (float)tempEXP[u] / needEXP[u];
                }
            }
            tempGetEXP = tempGetEXP - expSliderStep;
            if (tempGetEXP <= 0)
            {
                break;
            }
            yield return 0;
        }
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSeLoopStop();

        // The level-up jingle plays once, then every unit that levelled gets its LVUP animation,
        // followed by a three-second pause.
        if (active)
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.JinglePlay("ss_level_up", 0, 0.1f, 3, 0.25f, 0.1f);

            for (int u = 0; u < setUnitList.Count; u++)
            {
                if (lvupFlg[u])
                {
                    lvUPMark[u].SendMessage("WindowAnim", "AnimOn");
                }
            }
            yield return new WaitForSeconds(3f);
        }

        SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = null;
        NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, true);
        while (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == null)
        {
            yield return 0;
        }

        SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(7, false, true, false);
        NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, false);

        // First-clear gems: side stages 101 to 104 give 4, 6, 12 and 16. Main stage 48 gives 3,
        // other multiples of 5 give 2 and the rest 1, tripled on a lap above 0, so stage 20 on lap
        // 1 gives 6. The dialog shows the before and after totals; the gems are added near the
        // end.
        if (NewQuest) // if First Clear Reward enabale
        {
            if (nowStage == 101)
            {
                getGem = 4;
            }
            else if (nowStage == 102)
            {
                getGem = 6;
            }
            else if (nowStage == 103)
            {
                getGem = 12;
            }
            else if (nowStage == 104)
            {
                getGem = 16;
            }
            else
            {
                if (nowStage == 48)
                {
                    getGem = 3;
                }
                else if (nowStage % 5 == 0)
                {
                    getGem = 2;
                }
                else
                {
                    getGem = 1;
                }
                if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0)
                {
                    getGem *= 3;
                }
            }
            yield return new WaitForSeconds(0.3f);
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_mission_reward");
            string rewardText = "[675442]" + SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + "→[5fdbee]" + (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem + getGem) + "[-]";
            // The reward window is started but not awaited; the wait below ends on the first tap
            // that sets decideBtn.
            StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("Reward", rewardText, "初クリア報酬獲得!!", true, false));
            SingletonMonoBehaviour<CommonController>.Instance.windowController.MaskCllider(false, 0);
            SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = null;
            yield return new WaitForSeconds(0.5f);
            NGUITools.SetActive(SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark, true);

            while (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == null)
            {
                yield return 0;
            }
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap6");
        }
        else
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap6");
        }
        labelArr = null;
        sliderArr = null;
        expSlider = null;
        lvUPMark = null;
        SingletonMonoBehaviour<CommonController>.Instance.windowController.loading.SetActive(true);

        yield return new WaitForSeconds(0.3f);

        // The score list is written only when a record changed above.
        if (scoreSave)
        {
            if (!SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.HIScoreList>(SingletonMonoBehaviour<CommonController>.Instance.questScoreList))
            {
                Garvevik.Debug.Log("HIScoreList SaveError! ");
            }
        }

        //defeat record serialize
        foreach (string key in enemyCount.Keys)
        {
            // Counts gathered at spawn time are merged into the stored defeat counts by key, and
            // the defeat list is saved on every clear.
            if (SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount.ContainsKey(key))
            {
                SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount[key] += enemyCount[key];
            }
            else
            {
                SingletonMonoBehaviour<CommonController>.Instance.defeatList.defeatCount.Add(key, enemyCount[key]);
            }
        }

        if (!SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.DefeatList>(SingletonMonoBehaviour<CommonController>.Instance.defeatList))
        {
            Garvevik.Debug.Log("defeatList SaveError! ");
        }
        // An achievement is completed and the list saved when its key is missing or its entry has
        // not yet been sent.
        if (Achieve_Stage.ContainsKey(nowStage)) //for achievement getting
        {
            if (!SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.ContainsKey(Achieve_Stage[nowStage])
                || (SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.ContainsKey(Achieve_Stage[nowStage]) && !SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData[Achieve_Stage[nowStage]].Sended))
            {
                SingletonMonoBehaviour<AchieveManager>.Instance.CompleteAchievement(Achieve_Stage[nowStage]);
                if (!SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.AchieveList>(SingletonMonoBehaviour<CommonController>.Instance.achieveList))
                {
                    Garvevik.Debug.Log("achieveList SaveError! ");
                }
                SingletonMonoBehaviour<CommonController>.Instance.saveAchieve = false;
            }
        }

        // Saving unitList stores the Lv and Exp gained above, because setUnitList holds the same
        // objects, and any unit added by GetNewUnit.
        if (!SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.UnitList>(SingletonMonoBehaviour<CommonController>.Instance.unitList))
        {
            Garvevik.Debug.Log("UnitData SaveError! ");
        }

        // Progress moves on only for a first clear: newStage for main stages and sideStage for
        // side stages, each by one.
        if (NewQuest)
        {
            if (nowStage < 100)
            {
                SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage++;
            }
            else
            {
                SingletonMonoBehaviour<CommonController>.Instance.mydata.sideStage++;
            }
            if (getGem > 0)
            {
                SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem += getGem;
            }
        }
        // Gold is doubled on any lap above 0; gold is then capped at 999999 and gems at 999 before
        // the player data is saved.
        if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0)
        {
            SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold += StageBaseData.clearGold * 2;
        }
        else
        {
            SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold += StageBaseData.clearGold;
        }

        if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold > 999999)
        {
            SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold = 999999;
        }
        if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem > 999)
        {
            SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem = 999;
        }
        // PlayerPrefs are flushed only when the player data save succeeds.
        if (SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.MyData>(SingletonMonoBehaviour<CommonController>.Instance.mydata))
        {
            SingletonMonoBehaviour<CommonController>.Instance.dataManager.SavePlayerPrefs();
        }

        // An active recording is stopped before leaving, after the game is unpaused.
        if (Kamcord.IsRecording())
        {
            SingletonMonoBehaviour<CommonController>.Instance.windowController.GameUnPause();
            Kamcord.StopRecording();
        }

        yield return new WaitForSeconds(0.5f);
        SingletonMonoBehaviour<CommonController>.Instance.windowController.loading.SetActive(false);
        SingletonMonoBehaviour<CommonController>.Instance.windowController.TouchMark.SetActive(false);
        if (sharePanel != null)
        {
            if (sharePanel.activeSelf)
            {
                sharePanel.SetActive(false);
            }
        }


        // clearQuest is set only for first clears of main stages 5, 10 and so on up to 45, and
        // cleared otherwise.
        if (NewQuest && nowStage < 49 && nowStage % 5 == 0)
        {
            SingletonMonoBehaviour<CommonController>.Instance.clearQuest = true;
        }
        else
        {
            SingletonMonoBehaviour<CommonController>.Instance.clearQuest = false;
        }

        //For Movie Scene Change
        if (movieEnable && (stageData.movie == 2 || stageData.movie == 4))
        {
            Quit("Movie");
            yield break;
        }

        Quit("SelectQuest");
    }

    IEnumerator RankUpEffectStart()
    {
        // Two effect windows open half a second apart; ClearProcess later hides window 9 and shows
        // the rank-up window on top.
        SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[9].SetActive(true);// Effect1
        yield return new WaitForSeconds(0.5f);

        SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[10].SetActive(true);// Effect2
        yield return 0;
    }

    public void SetStarSE() //called by Animation
    {
        // ClearProcess also calls this directly after each star appears.
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_result_star1");
    }

    #endregion Quest Clear

    #region Quest Miss

    public void playerDead()
    {
        // The time scale is reset on every call, but only the first call while mainReady is set
        // clears it, fades the music and starts DeadProcess, so repeated deaths run the defeat
        // sequence once.
        Time.timeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
        SingletonMonoBehaviour<CommonController>.Instance.currentTimeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
        if (!SingletonMonoBehaviour<CommonController>.Instance.mainReady)
        {
            return;
        }
        SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;

        SingletonMonoBehaviour<CommonController>.Instance.musicController.fadeOut(0, 0.5f);

        StartCoroutine(DeadProcess());
    }

    IEnumerator DeadProcess()
    {
        // Shows the lose window and charges half the stage's AP, rounded up: a cost of 5 charges
        // 3. It waits for the lose window's scale to settle at 1 or below, then either offers a
        // continue or shows the defeat message. A continue removes the current wave's enemies and
        // resumes play; otherwise the scene returns to quest selection.
        yield return new WaitForSeconds(0.5f);
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.JinglePlay("ss_lose", 0.0f, 0.1f, 0.1f, 0, 0);

        SingletonMonoBehaviour<CommonController>.Instance.windowController.ObjectShow(3, false, true, false);

        int usedAP = Mathf.CeilToInt(StageBaseData.useAP / 2f);
        if (SingletonMonoBehaviour<CommonController>.Instance.changeAP(-usedAP))
        {
            if (SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.MyData>(SingletonMonoBehaviour<CommonController>.Instance.mydata))
            {
                SingletonMonoBehaviour<CommonController>.Instance.dataManager.SavePlayerPrefs();
            }
        }
        else
        {
            Garvevik.Debug.Log("changeAP fail");
        }
        Transform loseTrans = SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[3].transform;
        // Polls every 0.2 seconds until the lose window's pop-in scale has come down to 1.
        while (loseTrans.localScale.x > 1f)
        {
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(0.5f);

        string Continue = null;
        bool confirm = false;
        int needGem = 1;
        string labelText = string.Empty;
        string title = string.Empty;
        bool continuePossible = false;
        // With enough gems the player is asked twice, once to choose and once to confirm. A
        // confirmed choice leaves the loop; any other answer to the second prompt resets the
        // choice and asks again. Without gems the retire message is shown once.
        if (useContinue)
        {
            if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem >= needGem)
            {
                continuePossible = true;
            }
            while (!confirm || string.IsNullOrEmpty(Continue))
            {
                if (continuePossible)
                {
                    title = "コンティニュー";
                    labelText = "ジェムを一つ使用してコンティニューしますか？";
                    yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniDecide", labelText, title, false, false));
                    if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes")
                    {
                        Continue = "yes";
                        labelText = "ジェムを一つ使用して回復します";
                    }
                    else
                    {
                        Continue = "no";
                        labelText = "クエストをリタイアします。";
                    }
                    yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniDecide", labelText, title, false, false));
                    if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn != "yes")
                    {
                        confirm = false;
                        Continue = null;
                        SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = null;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    title = "リタイア";
                    labelText = "ジェムが足りないため\nコンティニューできません。\n\nクエストをリタイアします。";
                    yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", labelText, title, false, false));
                    Continue = "no";
                    break;
                }
            }
        }
        else
        {
            // Without continues the game is paused under the defeat message; Quit later restores
            // the time scale.
            SingletonMonoBehaviour<CommonController>.Instance.windowController.GamePause();
            title = "敗北しました";
            labelText = "消費APは半分になります。\nレベルを上げて再挑戦しよう。\nキャラ詳細からスキルレベルを上げよう。";
            yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", labelText, title, true, true));
            Continue = "no";
        }

        // Continuing spends one gem, then restarts the music, bossBGM when the current wave is the
        // last one, unpauses and hides the lose window. Every enemy of the current wave is sent
        // EnemyGoAway, and mainReady lets BattleActive and the clock resume.
        if (Continue == "yes")
        {
            confirm = true;
            SingletonMonoBehaviour<CommonController>.Instance.windowController.loading.SetActive(true);
            if (SingletonMonoBehaviour<CommonController>.Instance.changeGem(-1) && SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.MyData>(SingletonMonoBehaviour<CommonController>.Instance.mydata))
            {
                SingletonMonoBehaviour<CommonController>.Instance.dataManager.SavePlayerPrefs();
            }
            yield return new WaitForSeconds(0.5f);
            SingletonMonoBehaviour<CommonController>.Instance.windowController.loading.SetActive(false);
            if (totalWave == nowWave)
            {
                SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(bossBGM, 0);
            }
            else
            {
                SingletonMonoBehaviour<CommonController>.Instance.musicController.changeMusic(battleBGM, 0);
            }

            SingletonMonoBehaviour<CommonController>.Instance.windowController.GameUnPause();
            SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[3].SetActive(false);
            foreach (Transform child in emitterList[nowWave - 1].transform)
            {
                child.SendMessage("EnemyGoAway");
            }
            SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
        }
        else
        {
            if (sharePanel != null)
            {
                if (sharePanel.activeSelf)
                {
                    sharePanel.SetActive(false);
                }
            }
            Quit("SelectQuest");
        }
    }
    #endregion Quest Miss

    #region share Player Dengered
    public void dengerEnable(bool active)
    {
        // Shows or hides window 11 as the danger indicator.
        SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[11].SetActive(active);
    }

    #endregion share Player Dengered

    #region Other Option

    void QuestRetire()
    {
        // The retire flow runs as a coroutine because it waits on a confirmation dialog.
        StartCoroutine(RetireProcess());
    }

    IEnumerator RetireProcess()
    {
        // Closes the pause window, holds the battle with mainReady false and asks for
        // confirmation. On yes, unless a fade is running, it charges half the AP, rounded up, and
        // leaves after half a second of real time. On any other answer it reopens pause and sets
        // mainReady again.
        string labelText = string.Empty;
        string title = string.Empty;
        SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(0, false, false, false);
        SingletonMonoBehaviour<CommonController>.Instance.mainReady = false;
        title = "リタイア確認";
        int usedAP = Mathf.CeilToInt(StageBaseData.useAP / 2f);
        labelText = string.Empty;
        SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
        yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("CustomWindow", labelText, title, false, false));

        if (SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes" && !SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading)
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
            SingletonMonoBehaviour<CommonController>.Instance.windowController.loading.SetActive(true);
            if (SingletonMonoBehaviour<CommonController>.Instance.changeAP(-usedAP))
            {
                if (SingletonMonoBehaviour<CommonController>.Instance.dataManager.DataSave<GameDataList.MyData>(SingletonMonoBehaviour<CommonController>.Instance.mydata))
                {
                    SingletonMonoBehaviour<CommonController>.Instance.dataManager.SavePlayerPrefs();
                }
            }
            else
            {
                Garvevik.Debug.Log("changeAP fail");
            }
            // Counted with RealTime so the half second passes whatever Time.timeScale is while the
            // game is paused.
            float breakTime = 0.5f;
            while (breakTime > 0f)
            {
                breakTime -= RealTime.deltaTime;
                yield return 0;
            }
            SingletonMonoBehaviour<CommonController>.Instance.windowController.loading.SetActive(false);
            Quit("SelectQuest");
        }
        else
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
            SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(0, false, true, false);
            SingletonMonoBehaviour<CommonController>.Instance.mainReady = true;
        }
    }

    void enemyCounter(int enemyID)
    {
        string searchKey = string.Empty;

        // Groups enemy ids for the defeat tally: every id of 1000 or more counts under "100", ids
        // 100 to 999 count under their hundreds digit times ten (250 becomes "20"), and ids below
        // 100 are not counted.
        if (enemyID >= 1000)
        {
            searchKey = "100";
        }
        else if (enemyID >= 100)
        {
            searchKey = (Mathf.FloorToInt(enemyID / 100) * 10).ToString();
        }

        if (!string.IsNullOrEmpty(searchKey))
        {
            if (enemyCount.ContainsKey(searchKey))
            {
                enemyCount[searchKey]++;
            }
            else
            {
                enemyCount.Add(searchKey, 1);
            }
        }
    }

    void GetNewUnit(int stage)
    {
        // On clears of main stages 5, 15, 25, 30 and 48 a new unit with a preset level and EXP
        // joins unitList, unless that id is already owned, so repeat clears add nothing. It is not
        // part of the current party, so it gains no EXP from this clear.
        int Index = -1;
        switch (stage)
        {
            case 5:
                Index = SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.FindIndex(x => x.Id == 6);
                if (Index < 0)
                {
                    SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.Add(new GameDataList.UnitData { Id = 6, Lv = 2, Exp = 32, SkillLV = 1 });
                }
                break;
            case 15:
                Index = SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.FindIndex(x => x.Id == 7);
                if (Index < 0)
                {
                    SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.Add(new GameDataList.UnitData { Id = 7, Lv = 5, Exp = 512, SkillLV = 1 });
                }
                break;
            case 25:
                Index = SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.FindIndex(x => x.Id == 8);
                if (Index < 0)
                {
                    SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.Add(new GameDataList.UnitData { Id = 8, Lv = 15, Exp = 6272, SkillLV = 1 });
                }
                break;
            case 30:
                Index = SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.FindIndex(x => x.Id == 9);
                if (Index < 0)
                {
                    SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.Add(new GameDataList.UnitData { Id = 9, Lv = 20, Exp = 11552, SkillLV = 1 });
                }
                break;
            case 48:
                Index = SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.FindIndex(x => x.Id == 10);
                if (Index < 0)
                {
                    SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData.Add(new GameDataList.UnitData { Id = 10, Lv = 40, Exp = 48672, SkillLV = 1 });
                }
                break;
        }
    }

    void ToggleRecording()
    {
        // Stopping plays the off sound, resets the recorder setting, restores the start sprite and
        // calls WindowChange(0). Starting flips the sprite and sets isRecorded, which
        // BattleShareVideo reads.
        if (Kamcord.IsRecording())
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_speed_off1");
            Kamcord.StopRecording();
            SingletonMonoBehaviour<CommonController>.Instance.KamcordSetting(string.Empty);
            if (RecordSprite != null)
            {
                RecordSprite.spriteName = "btn_RecStart";
            }
            WindowChange(0);
        }
        else
        {
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_camera_on");
            Kamcord.StartRecording();
            if (RecordSprite != null)
            {
                RecordSprite.spriteName = "btn_RecStop";
            }
            SingletonMonoBehaviour<CommonController>.Instance.isRecorded = true;
        }
    }
    void BattleShareVideo()
    {
        // Once anything has been recorded, recording stops, the share icon is hidden and the share
        // view opens; otherwise the watch view opens.
        if (SingletonMonoBehaviour<CommonController>.Instance.isRecorded)
        {
            Kamcord.StopRecording();

            if (ShareVideoIcon != null && ShareVideoIcon.activeSelf)
            {
                ShareVideoIcon.SetActive(false);
            }
            SingletonMonoBehaviour<CommonController>.Instance.KamcordSetting(string.Empty);
            Kamcord.ShowView();

        }
        else
        {
            Kamcord.ShowWatchView();
        }
    }
    void MainButtonToggle(bool Flg)
    {
        // All three buttons are switched together: active colour with colliders on, or gray with
        // colliders off. Every sprite and icon reference must have been found in Start.
        if (Flg)
        {
            PauseSprite.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
            PauseIcon.collider.enabled = true;
            FastSprite.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
            FastIcon.collider.enabled = true;
            RecordSprite.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
            RecordIcon.collider.enabled = true;
        }
        else
        {
            PauseSprite.color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
            PauseIcon.collider.enabled = false;
            FastSprite.color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
            FastIcon.collider.enabled = false;
            RecordSprite.color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
            RecordIcon.collider.enabled = false;
        }
    }
    /// <summary>
    /// fastボタンに依存するタイムスケール変更
    /// </summary>
    public void changeTimeScale()
    {
        // Only an exact scale of 1 switches to double speed; any other scale, including 0.2 slow
        // motion, returns to InitialTimeScale. currentTimeScale is kept equal to Time.timeScale.
        if (Time.timeScale == 1f)
        {
            FastSprite.spriteName = "btn_Fast_2";
            Time.timeScale = 2f;
            SingletonMonoBehaviour<CommonController>.Instance.currentTimeScale = 2f;
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_speed_on1");
        }
        else
        {
            FastSprite.spriteName = "btn_Fast";
            Time.timeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
            SingletonMonoBehaviour<CommonController>.Instance.currentTimeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
            SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_speed_off1");
        }
    }
    /// <summary>
    /// 各スクリプトからの呼び出しに使用
    /// </summary>
    /// <param name="slow"></param>
    public void clearTimeScale(bool slow)
    {
        // Slow mode runs at 0.2; otherwise InitialTimeScale is restored, and currentTimeScale
        // follows in both cases.
        if (slow)
        {
            Time.timeScale = 0.2f;
            SingletonMonoBehaviour<CommonController>.Instance.currentTimeScale = 0.2f;
        }
        else
        {
            Time.timeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
            SingletonMonoBehaviour<CommonController>.Instance.currentTimeScale = SingletonMonoBehaviour<CommonController>.Instance.InitialTimeScale;
        }
    }

    void Quit(string scenesName)
    {
        // Leaves the battle: any recording is stopped, an open pause window closed and the time
        // scale restored before the music fades and the scene change runs, both over FadeOutTime.
        SingletonMonoBehaviour<CommonController>.Instance.omotenashiController.HidePromise();
        if (Kamcord.IsRecording())
        {
            Kamcord.StopRecording();
        }
        if (SingletonMonoBehaviour<CommonController>.Instance.windowController.SceneWindows[0].activeSelf)
        {
            SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClose("0");
        }
        clearTimeScale(false);

        SingletonMonoBehaviour<CommonController>.Instance.musicController.fadeOut(0, FadeOutTime);
        StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.changeScene(scenesName, FadeOutTime));
    }



    //For ShareButton
    void TwitterShare()
    {
        // The message is the game title with the stage name, plus a second-lap note for main
        // stages on a lap above 0. It goes out through SendMessage, so a component on this
        // GameObject must handle twitterShareWithImageStart.
        string message = string.Empty;
        message = "戦姫物語 「" + StageBaseData.stageName + "」";

        if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Lap > 0 && nowStage < 100)
        {
            message += "２周目をクリア！";
        }
        else
        {
            message += "をクリア！";
        }
        gameObject.SendMessage("twitterShareWithImageStart", message);
    }

    void BlackMask(bool changeFlg)
    {
        // Debug builds only: finds RecMask under UIRoot/Debug. True starts recording, pauses the
        // game and shows the mask; false stops recording, unpauses and hides it.
        if (Debug.isDebugBuild)
        {
            GameObject Debug = GameObject.Find("UIRoot/Debug");
            foreach (Transform child in Debug.transform)
            {
                if (child.name == "RecMask")
                {
                    if (changeFlg)
                    {
                        Kamcord.StartRecording();
                        if (RecordSprite != null)
                        {
                            RecordSprite.spriteName = "btn_RecStop";
                        }
                        SingletonMonoBehaviour<CommonController>.Instance.windowController.GamePause();
                        SingletonMonoBehaviour<CommonController>.Instance.isRecorded = true;
                        child.gameObject.SetActive(true);
                    }
                    else
                    {
                        Kamcord.StopRecording();
                        if (RecordSprite != null)
                        {
                            RecordSprite.spriteName = "btn_RecStart";
                        }
                        SingletonMonoBehaviour<CommonController>.Instance.windowController.GameUnPause();
                        child.gameObject.SetActive(false);
                    }
                    break;
                }
            }
        }
    }
    #endregion
}
