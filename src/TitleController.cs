/*
 * Runs the title screen. Start finds the UI objects and launches initializeWindow. That coroutine
 * waits for CommonController, decides whether the player is new, connects to the server, waits for
 * the install ID and fades in. It then sets mainReady and starts two endless watchers: one for the
 * back key and one for sign-in state. Touch, window and button handlers do nothing until mainReady
 * is true, and most also stop while a fade or window is active. WaitCoroutine is shared by the
 * Google button and the achievements button, so only one of their coroutines runs at a time.
 * Debug-build-only methods edit saved player data and then reload common data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// タイトル遷移処理
/// </summary>
public class TitleController : MonoBehaviour
{

    /// <summary>
    /// Filled in by Start only when still null.
    /// </summary>
    private UILabel versionLabel = null;
    /// <summary>
    /// Sprite whose colour and collider SetEnableSignInBtn switch together; while it is null that
    /// helper returns at once.
    /// </summary>
    private UISprite signInButton = null;

    //押しっぱ防止
    private IEnumerator WaitCoroutine;
    /// <summary>
    /// Durations in seconds: FadeInTime is passed to the fade-in at the end of initialization, and
    /// FadeOutTime to changeScene in ChangeLevel.
    /// </summary>
    public float FadeInTime = 1.0f;
    public float FadeOutTime = 1.0f;
    //サーバー接続するかどうか
    public bool enableServerConnect = true;
    /// <summary>
    /// When false, TouchProcess skips the reconnect attempt for existing users; new users are
    /// reconnected regardless. EnableDebugMode sets this to false while the debug panel is shown.
    /// </summary>
    public bool needServerConnected = true;

    //新規ユーザ
    private bool newUser = false;
    /// <summary>
    /// Shown while a window is open and not fading, hidden otherwise; BackKeyWatch and WindowChange
    /// keep it in step.
    /// </summary>
    private GameObject titleMask;

    // Use this for initialization
    void Start()
    {
        // Cleared first so BackKeyWatch, SignInWatch, TouchStart and WindowChange stay idle until
        // initializeWindow sets it again.
        CommonController.Instance.mainReady = false;
        // GameObject.Find returns null when no active object matches the path, in which case the
        // next line throws.
        titleMask = GameObject.Find("/UIRoot/Windows/titleMask");
        titleMask.SetActive(false);

        if (versionLabel == null)
        {
            versionLabel = GameObject.Find("UIRoot/MainPanel/VersionLabel").GetComponent<UILabel>();
        }

        if (signInButton == null)
        {
            signInButton = GameObject.Find("UIRoot/MainPanel/Gplus").GetComponent<UISprite>();
            // The button starts greyed out and untappable until SignInWatch reports the real
            // sign-in state.
            SetEnableSignInBtn(false);
        }


        // The debug panel is hidden unless CommonController is in debug mode.
        if (!CommonController.Instance.debugMode)
        {
            GameObject.Find("UIRoot/Debug").SetActive(false);
        }
        //初期化
        enableServerConnect = true;
        // Both connection flags are forced back to true on every Start, so neither an Inspector
        // value nor an earlier debug toggle carries over.
        needServerConnected = true;
        // Everything after this point in the setup runs as a coroutine because it waits on other
        // controllers.
        StartCoroutine(initializeWindow());
    }


    /// <summary>
    /// A player counts as new when the user ID is null or empty, or when no player data is loaded;
    /// any one of these conditions is enough.
    /// </summary>
    private bool isNewUserData()
    {
        return DataManager.user_id == null ||
               DataManager.user_id == string.Empty ||
               CommonController.Instance.mydata == null;
    }

    /// <summary>
    /// The steps run in a fixed order: common data ready, new-user check, server connection,
    /// install ID, fade-in, jingle, popups, optional sign-in, then mainReady.
    /// </summary>
    private IEnumerator initializeWindow()
    {
        while (!CommonController.Instance.commonReady)
        {
            // Polls every 0.2 seconds with no timeout.
            yield return new WaitForSeconds(0.2f);
        }

        CommonController.Instance.resourcesUnload();

        if (isNewUserData())
        {
            Garvevik.Debug.Log("*********NewUser!*********");
            // This class sets newUser to true only here; nothing shown ever sets it back to false.
            newUser = true;
        }

        // Awaited, so the popups and fade below run only after the connection attempt finishes,
        // whether it succeeded or not.
        yield return StartCoroutine(ServerConnect());


        //-----------------
        // 赤子おもてなし
        //-----------------
        CommonController.Instance.omotenashiController.initializeWindow();


        // 端末管理IDが取れるまで待機（広告制御可能になるまで待機）
        while (string.IsNullOrEmpty(OmotePlugin.GetInstallIdLocal()))
        {
            // Checks once per frame with no timeout. If the ID never appears, mainReady stays
            // false and the title screen never accepts input.
            yield return null;
        }


        versionLabel.text = "Version. " + CurrentBundleVersion.version;
        // The music clip is cleared because the title screen plays a jingle instead.
        CommonController.Instance.musicController.musicAudioSource.clip = null;

        // Awaited, so the title jingle starts only after the fade-in completes.
        yield return StartCoroutine(CommonController.Instance.windowController.fade.FadeIn(FadeInTime, true));

        CommonController.Instance.soundEffectController.JinglePlay("ss_title", 0.0f, 0.0f, 0.0f, 0.0f, 0.0f);

        //-----------------
        // 赤子おもてなし
        //-----------------
        CommonController.Instance.omotenashiController.ShowAdPopup();
        CommonController.Instance.omotenashiController.ShowPromise();



        // Automatic sign-in happens only when the saved setting asks for it and the player is not
        // already signed in; onSignIn receives the result.
        if (CommonController.Instance.settingData.gpsOn)
        {
            bool bSignIn = AchieveManager.Instance.isSignIn();
            if (bSignIn == false)
            {
                AchieveManager.Instance.SignIn(onSignIn);
            }
        }
        // From here the watchers and the touch and window handlers are allowed to act.
        CommonController.Instance.mainReady = true;
        //バックキー検出
        StartCoroutine(BackKeyWatch());
        // Both watchers loop forever and stop only when this component's coroutines stop.
        StartCoroutine(SignInWatch());
    }


    /// <summary>
    /// サーバー
    /// </summary>
    /// <returns></returns>
    private IEnumerator ServerConnect()
    {

        // Reset so that callers such as TouchProcess and WindowChange see only the result of this
        // attempt.
        ServerAPI.Instance.isConnected = false;//初期化

        // New users have their saved preferences reset and common data reloaded before the first
        // server call.
        if (newUser)
        {
            //新規ユーザならサーバー接続してデータ取得
            CommonController.Instance.dataManager.InitializePlayerPrefs();//初期化
            yield return new WaitForSeconds(0.5f);
			CommonController.Instance.LoadCommonData(true);
            if (enableServerConnect)
            {
                // StartupFirst is skipped when enableServerConnect is false, which leaves
                // isConnected false.
                yield return StartCoroutine(ServerAPI.Instance.StartupFirst());
            }

            // The label is shown after a successful connection that produced a user ID, and in
            // debug builds even without one.
            if (ServerAPI.Instance.isConnected && !string.IsNullOrEmpty(DataManager.user_id))
            {
                //サーバー接続できたならラベルを表示しとく
                showUserLabel(string.Empty);
            }
            else if (UnityEngine.Debug.isDebugBuild)
            {
                //エディター接続できない時はラベルを表示
                showUserLabel(string.Empty);
            }
        }
        else
        {
            // Existing users only get a status check; the label call follows whether or not the
            // check was made.
            if (enableServerConnect)
            {
                //既存ユーザならサーバーへ問い合わせ
                yield return StartCoroutine(ServerAPI.Instance.StatusCheck());
            }
            //接続ラベル表示
            showUserLabel(string.Empty);
        }
    }

    private void showUserLabel(string error)
    {
        if (error == string.Empty && !string.IsNullOrEmpty(DataManager.user_id))
        {
        }
    }
    /// <summary>
    /// 端末のバックボタンを押したときの処理
    /// </summary>
    /// <returns></returns>
    private IEnumerator BackKeyWatch()
    {
        // Waits until initialization has finished.
        while (!CommonController.Instance.mainReady)
        {
            yield return new WaitForSeconds(0.2f);
        }
        // Runs once per frame for as long as the coroutine lives.
        while (true)
        {
            // New users cannot leave with the back key. Escape only cancels text input, and only
            // while window 3 is waiting for it.
            if (newUser)
            {
                //新規ユーザならタイトルへは戻れない
                if (Input.GetKey(KeyCode.Escape))
                {
                    //入力中なら入力終了
                    if (CommonController.Instance.windowController.WaitInput && CommonController.Instance.windowController.ActiveWindowNumber == 3)
                    {
                        // "cancel" is one of the two values FirstCheck waits on, so it closes
                        // window 3 and asks the migration question again.
                        CommonController.Instance.windowController.inputDecide("cancel");
                    }
                    // Input.GetKey stays true while the key is held, so this pause limits a held
                    // Escape to about two actions per second.
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    // The mask is shown only while a window is open and no fade is running; the
                    // activeSelf checks avoid calling SetActive every frame.
                    if (CommonController.Instance.windowController.windowActive && !CommonController.Instance.windowController.fade.Fading)
                    {
                        if (!titleMask.activeSelf)
                        {
                            titleMask.SetActive(true);
                        }
                    }
                    else
                    {
                        if (titleMask.activeSelf)
                        {
                            titleMask.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                // For existing users Escape is handled in this order: answer pending input with
                // "no", otherwise close an open window, otherwise pass the key to
                // CommonController.
                if (Input.GetKey(KeyCode.Escape))
                {
                    //入力中なら入力終了入力終了
                    if (CommonController.Instance.windowController.WaitInput)
                    {
                        CommonController.Instance.windowController.inputDecide("no");
                    }
                    else if (CommonController.Instance.windowController.windowActive)
                    {
                        int actNo = CommonController.Instance.windowController.ActiveWindowNumber;
                        // Windows 2 and 3 ignore the back key. Any other window number, for
                        // example 1 or 4, goes through WindowChange("0").
                        if (actNo <= 1 || actNo > 3)
                        {
                            // Traced through WindowChange: from window 1 this closes 1 and opens
                            // 0, while from window 0 it closes 0 and opens nothing.
                            WindowChange("0");
                        }
                    }
                    else
                    {
                        // With no window open, the current scene name is passed on for back-key
                        // handling.
                        CommonController.Instance.DetectBackKey(Application.loadedLevelName);
                    }
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    if (CommonController.Instance.windowController.windowActive && !CommonController.Instance.windowController.fade.Fading)
                    {
                        if (!titleMask.activeSelf)
                        {
                            titleMask.SetActive(true);
                        }
                    }
                    else
                    {
                        if (titleMask.activeSelf)
                        {
                            titleMask.SetActive(false);
                        }
                    }
                }
            }
            // Yields for one frame.
            yield return 0;
        }
    }

    /// <summary>
    /// Ignored until setup finishes, and while a fade runs or a window is open.
    /// </summary>
    private void TouchStart()
    {
        if (!CommonController.Instance.mainReady ||
            CommonController.Instance.windowController.fade.Fading ||
            CommonController.Instance.windowController.windowActive)
        {
            return;
        }

        StartCoroutine(TouchProcess());
    }
    /// <summary>
    /// ゲーム画面へ
    /// </summary>
    /// <returns></returns>
    private IEnumerator TouchProcess()
    {

        Garvevik.Debug.Log("TouchProcess Start");
        // Reconnects only when the connection is missing and the game requires it or the player is
        // new.
        if (!ServerAPI.Instance.isConnected)
        {
            //接続できてないならやり直す
            if (needServerConnected || newUser)
            {
                //サーバー接続必須ならば
                yield return StartCoroutine(ServerConnect());
            }
        }

        // If the connection is still missing, the touch does nothing.
        if (ServerAPI.Instance.isConnected)
        {
            // Players without saved "MyData" in PlayerPrefs are treated like new users and stay on
            // the title screen instead of moving to quest selection.
            if (newUser || !PlayerPrefs.HasKey("MyData"))
            {
                //データ引き継ぎに対応
                //ストーリー読み込み前ならデータ引き継ぎ表示
                if (CommonController.Instance.windowController.ActiveWindowNumber == 99)
                {
                    // Window 2 opens only when ActiveWindowNumber is 99, the value WindowChange
                    // also treats as having nothing to close.
                    CommonController.Instance.windowController.WindowOpening(2, false, true, true);
                }
                //-----------------
                // 赤子おもてなし
                //-----------------
                CommonController.Instance.omotenashiController.initializeWindow();
                CommonController.Instance.omotenashiController.ShowPromise();


            }
            else
            {
                // ChangeLevel repeats the fade and window checks and may still return without
                // changing scene.
                ChangeLevel("SelectQuest");
            }
        }
    }

    //こんにちは-データ引き継ぎを行いますか？
    private IEnumerator FirstCheck(Action<bool> callback)
    {

        // res becomes true only when window 3 reports "Success". The loop repeats whenever that
        // input is cancelled.
        bool res = false;
        bool confMigration = false;
        while (!confMigration)
        {
            //データ引き継ぎしますか？
            CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
            // Waits until the confirmation window returns a button in decideBtn.
            yield return StartCoroutine(CommonController.Instance.windowController.WindowCont("CustomWindow", string.Empty, "データ引継ぎ確認", false, false));
            // Answering "no" here leads to the data-entry window; any other answer ends the loop
            // with res false.
            if (CommonController.Instance.windowController.decideBtn == "no")
            {
                //データ入力欄表示
                CommonController.Instance.windowController.decideBtn = string.Empty;
                // The button value was cleared first so the wait below cannot match a stale
                // result.
                CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
                CommonController.Instance.windowController.WindowOpening(3, false, true, false);
                // While WaitInput is true, BackKeyWatch turns Escape into a "cancel" or "no" input
                // instead of closing windows.
                CommonController.Instance.windowController.WaitInput = true;
                while (CommonController.Instance.windowController.decideBtn != "Success" && 
                       CommonController.Instance.windowController.decideBtn != "cancel")
                {
                    // Polls every 0.2 seconds until window 3 returns "Success" or "cancel".
                    yield return new WaitForSeconds(0.2f);
                }
                CommonController.Instance.windowController.WaitInput = false;
                if (CommonController.Instance.windowController.decideBtn == "Success")
                {
                    //確定されたら
                    res = true;
                    confMigration = true;
                }
                else if (CommonController.Instance.windowController.decideBtn == "cancel")
                {
                    // After a cancel, window 3 is closed and the loop asks the confirmation
                    // question again.
                    CommonController.Instance.windowController.WindowClosing(3, false, true, false);
                }
            }
            else
            {
                confMigration = true;
                CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
            }
            yield return 0;
        }
        // The callback is invoked exactly once, after the loop ends.
        callback(res);
    }

    /// <summary>各種ウインドウ表示
    /// 
    /// </summary>
    /// <param name="Value">開くウインドウ:引数</param>
    public void WindowChange(string Value)
    {
        // Convert.ToInt32 turns a null string into 0 and throws FormatException on text such as
        // "abc".
        int BtnNo = Convert.ToInt32(Value);
        //引き継ぎ・データ入力
        if (!ServerAPI.Instance.isConnected)
        {
            // While disconnected, buttons 3 and 4 start a reconnect instead of opening a window,
            // so the player must press again.
            if (BtnNo == 3 || BtnNo == 4)
            {
                StartCoroutine(ServerConnect());
                return;
            }
        }
        // Numbers at or beyond the window count are ignored; with 5 scene windows only 0 to 4 get
        // past this check.
        if (CommonController.Instance.windowController.SceneWindows.Length <= BtnNo)
        {
            return;
        }
        if (!CommonController.Instance.mainReady)
        {
            //初期化完了していないなら何もしない
            return;
        }

        int activeNo = CommonController.Instance.windowController.ActiveWindowNumber;
        //ウインドウを開いて
        if (activeNo < 99)
        {
            bool same = false;
            if (activeNo == BtnNo)
            {
                // Closing the window whose own button was pressed passes same as true, and because
                // activeNo equals BtnNo the window is not reopened, so the button works as a
                // toggle.
                same = true;
            }
            CommonController.Instance.windowController.WindowClosing(CommonController.Instance.windowController.ActiveWindowNumber, false, true, same);
        }

        //同じウインドウ以外を押された時は必ず開く
        if (activeNo != BtnNo)
        {
            CommonController.Instance.windowController.WindowOpening(BtnNo, false, true, true);
        }

        // Mask and pause state follow whether any window remains open after the close and open
        // above.
        if (CommonController.Instance.windowController.windowActive)
        {
            titleMask.SetActive(true);
            CommonController.Instance.isPause = true;
        }
        else
        {
            titleMask.SetActive(false);
            CommonController.Instance.isPause = false;
        }

    }

    /// <summary>
    /// シーン変換
    /// </summary>
    /// <param name="SceneName"></param>
    private void ChangeLevel(string SceneName)
    {
        // Scene changes are refused during a fade, for an empty name, or while a window is open.
        if (CommonController.Instance.windowController.fade.Fading ||
            string.IsNullOrEmpty(SceneName) ||
            CommonController.Instance.windowController.windowActive)
        {
            return;
        }
        CommonController.Instance.soundEffectController.CommonSePlay("se_decide1");

        // The title jingle fades out over 0.5 seconds only when the scene actually changes.
        if (SceneName != Application.loadedLevelName)
        {
            CommonController.Instance.soundEffectController.JingleStop("ss_title", 0.5f);
        }

        // Data is saved before the scene transition begins.
        CommonController.Instance.SaveCheck(true);

        //-----------------
        // 赤子おもてなし
        //-----------------
        CommonController.Instance.omotenashiController.HidePromise();


        StartCoroutine(CommonController.Instance.windowController.changeScene(SceneName, FadeOutTime));
    }

    /// <summary>ゲーム終了
    /// 
    /// </summary>
    private void Quit()
    {
        // Window 0 is closed before the quit sequence starts.
        CommonController.Instance.windowController.WindowClosing(0, false, true, false);
        StartCoroutine(CommonController.Instance.SceneQuit(Application.loadedLevelName));
    }

    private void QuitCancel()
    {
        //何もしない
    }


    private IEnumerator SignInWatch()
    {
        // Waits for setup to finish before checking sign-in state.
        while (!CommonController.Instance.mainReady)
        {
            yield return new WaitForSeconds(0.2f);
        }
        while (true)
        {
            //GoogleSignin押せるか
            bool bSignIn = AchieveManager.Instance.isSignIn();
            // Every 0.3 seconds the button is enabled only while signed out, and the gpsOn setting
            // is made to mirror the sign-in state.
            SetEnableSignInBtn(!bSignIn);

            SetGooglePlayService(bSignIn);

            yield return new WaitForSeconds(0.3f);
        }
    }


    public void pushGoogleButton()
    {
        // Taps are ignored during a fade or while a window is open.
        if (CommonController.Instance.windowController.fade.Fading ||
            CommonController.Instance.windowController.windowActive
           )
        {
            return;
        }
        //押しっぱ防止
        if (WaitCoroutine == null)
        {
            // Non-null while GoogleButtonStart or ShowAchieveStart is running; both buttons check
            // it, so a second press is dropped until the running coroutine clears it.
            WaitCoroutine = GoogleButtonStart();
            StartCoroutine(WaitCoroutine);
        }
    }

    private IEnumerator GoogleButtonStart()
    {
        CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
        // A 0.3-second delay after the tap sound; WaitCoroutine is cleared only after SignIn is
        // called.
        yield return new WaitForSeconds(0.3f);
        AchieveManager.Instance.SignIn(onSignIn);
        WaitCoroutine = null;
    }

    private void SetGooglePlayService(bool bServiceOn, bool bForced = false)
    {
        // Saves only when the value changes or bForced is set. Example: gpsOn true and bServiceOn
        // true without force saves nothing, while a failed sign-in passes force and saves even
        // when gpsOn is already false.
        bool bDiff = (CommonController.Instance.settingData.gpsOn != bServiceOn);

        if (bDiff)
        {
            CommonController.Instance.settingData.gpsOn = bServiceOn;
        }
        bool bSave = false;
        if (bDiff)
        {
            bSave = true;
        }
        if (bForced)
        {
            bSave = true;
        }
        if (bSave)
        {
            // saveSetting is set before SaveCheck so that the settings are included in that save.
            CommonController.Instance.saveSetting = bSave;
            CommonController.Instance.SaveCheck(true);
        }

    }


    public void pushGoogleButtonoff()
    {
        if (CommonController.Instance.windowController.fade.Fading ||
            CommonController.Instance.windowController.windowActive
           )
        {
            return;
        }
        // After signing out, the button is enabled again and gpsOn is set to false, which saves
        // the setting if it changed.
        AchieveManager.Instance.SignOut();
        bool flg = false;
        SetEnableSignInBtn(!flg);

        SetGooglePlayService(flg);
    }


    private void SetEnableSignInBtn(bool bEnable)
    {
        if (signInButton == null)
        {
            return;
        }
        // Colour and collider change together, so a grey button also cannot be tapped.
        signInButton.color = bEnable ? CommonController.Instance.activeColor : CommonController.Instance.GrayColor;
        signInButton.gameObject.collider.enabled = bEnable;
    }


    void onSignIn(bool result)
    {
        // On success the button is disabled, gpsOn is turned on and saved if it changed, and
        // achievements are checked. On failure gpsOn is forced off and saved.
        if (result)
        {
            bool flg = true;
            SetEnableSignInBtn(!flg);
            SetGooglePlayService(flg);
            AchieveManager.Instance.CheckALLAchievement();

        }
        else
        {
            bool flg = false;
            SetGooglePlayService(flg,true);
        }
    }
    void ShowLeaderBoard()
    {
    }

    /// <summary>
    /// Unlike the Google button, this handler is blocked only by a fade, not by an open window.
    /// </summary>
    void ShowAchieveMent()
    {
        //ログインしてなくてもボタン押下可としておく
        if (CommonController.Instance.windowController.fade.Fading)
        {
            return;
        }

        //押しっぱ防止
        if (WaitCoroutine == null)
        {
            WaitCoroutine = ShowAchieveStart();
            StartCoroutine(WaitCoroutine);
        }
    }

    private IEnumerator ShowAchieveStart()
    {
        CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
        yield return new WaitForSeconds(0.3f);
        // Signed-in players see the achievements; others are asked to sign in, and onSignIn
        // handles the result.
        if (AchieveManager.Instance.isSignIn())
        {
            AchieveManager.Instance.ShowAchieveMent();
        }
        else
        {
            AchieveManager.Instance.SignIn(onSignIn);
        }
        WaitCoroutine = null;
    }

    /// <summary>
    /// ステージスキップ
    /// </summary>
    private void StageSkip()
    {
        // Debug builds only. The stage fields are overwritten with fixed values and saved, then
        // common data is reloaded before the message is shown.
        if (UnityEngine.Debug.isDebugBuild)
        {
            if (CommonController.Instance.mydata == null)
            {
                return;
            }
            CommonController.Instance.mydata.newStage = 51;
			CommonController.Instance.mydata.sideStage = 4;
            CommonController.Instance.mydata.Lap = 1;
			CommonController.Instance.dataManager.DataSave<GameDataList.MyData>(CommonController.Instance.mydata);
            CommonController.Instance.dataManager.SavePlayerPrefs();
            CommonController.Instance.LoadCommonData(true);
			StartCoroutine(CommonController.Instance.windowController.WindowCont("MiniMessage", "ステージを全開放しました。", "ステージ開放", true, true));
        }
    }

    /// <summary>
    /// ラップ追加
    /// </summary>
    private void AddLap()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            if (CommonController.Instance.mydata == null)
            {
                return;
            }
            // Toggles the lap count. A lap below 1 is increased by one with sideStage set to 4;
            // anything else resets both fields to 0. Starting from 0, presses alternate between
            // lap 1 and lap 0.
            if (CommonController.Instance.mydata.Lap < 1)
            {
                CommonController.Instance.mydata.Lap++;
                CommonController.Instance.mydata.sideStage = 4;
            }
            else
            {
                CommonController.Instance.mydata.Lap = 0;
                CommonController.Instance.mydata.sideStage = 0;
            }
            CommonController.Instance.dataManager.DataSave<GameDataList.MyData>(CommonController.Instance.mydata);
            CommonController.Instance.dataManager.SavePlayerPrefs();
            CommonController.Instance.LoadCommonData(true);
			StartCoroutine(CommonController.Instance.windowController.WindowCont("MiniMessage", "ラップ : " + CommonController.Instance.mydata.Lap, "ラップデータ更新", true, true));
        }
    }
    /// <summary>
    /// ラップクリア
    /// </summary>
    private void LapClear()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            if (CommonController.Instance.mydata == null)
            {
                return;
            }
            // Sets the same newStage as StageSkip but resets sideStage and Lap to 0.
            CommonController.Instance.mydata.newStage = 51;
            CommonController.Instance.mydata.sideStage = 0;
			CommonController.Instance.mydata.Lap = 0;
            CommonController.Instance.dataManager.DataSave<GameDataList.MyData>(CommonController.Instance.mydata);

            // Only the first unit with Id 10 is removed; if there is none, the unit list is left
            // unchanged apart from being saved again.
            int unitNo = CommonController.Instance.unitList.unitData.FindIndex(x => x.Id == 10);
            if (unitNo >= 0)
            {
                //ユーザーデータからはここで削除
                CommonController.Instance.unitList.unitData.RemoveAt(unitNo);
            }
            else
            {
                Garvevik.Debug.Log("NewUnit geted");
            }
            CommonController.Instance.dataManager.DataSave<GameDataList.UnitList>(CommonController.Instance.unitList);
            CommonController.Instance.dataManager.SavePlayerPrefs();
            CommonController.Instance.LoadCommonData(true);
			StartCoroutine(CommonController.Instance.windowController.WindowCont("MiniMessage", "最新ステージを変更しました。", "ステージ変更", true, true));
        }
    }

    /// <summary>
    /// Debug builds only. Each of units 6 to 10 is added with fixed stats only when missing; units
    /// already owned keep their current data.
    /// </summary>
    private void AddAllUnit()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            if (CommonController.Instance.unitList == null)
            {
                return;
            }

            int unitNo = -1;
            //ルーミ
            unitNo = CommonController.Instance.unitList.unitData.FindIndex(x => x.Id == 6);
            if (unitNo < 0)
            {
                CommonController.Instance.unitList.unitData.Add(new GameDataList.UnitData()
                {
                    Id = 6,
                    Lv = 2,
                    Exp = 32,//job4_1+大砲初期
                    SkillLV = 1
                });
            }
            else
            {
            }

            //マルトフ
            unitNo = CommonController.Instance.unitList.unitData.FindIndex(x => x.Id == 7);
            if (unitNo < 0)
            {
                CommonController.Instance.unitList.unitData.Add(new GameDataList.UnitData()
                {
                    Id = 7,
                    Lv = 5,
                    Exp = 512,//job3_3
                    SkillLV = 1
                });
            }
            else
            {
            }

            //ムニィ
            unitNo = CommonController.Instance.unitList.unitData.FindIndex(x => x.Id == 8);
            if (unitNo < 0)
            {
                CommonController.Instance.unitList.unitData.Add(new GameDataList.UnitData()
                {
                    Id = 8,
                    Lv = 15,
                    Exp = 6272,//Job3_7
                    SkillLV = 1
                });
            }
            else
            {
            }

            //カァス
            unitNo = CommonController.Instance.unitList.unitData.FindIndex(x => x.Id == 9);
            if (unitNo < 0)
            {
                CommonController.Instance.unitList.unitData.Add(new GameDataList.UnitData()
                {
                    Id = 9,
                    Lv = 20,
                    Exp = 11552,//job3_9
                    SkillLV = 1
                });
            }
            else
            {
            }

            //バラバアロン
            unitNo = CommonController.Instance.unitList.unitData.FindIndex(x => x.Id == 10);
            if (unitNo < 0)
            {
                CommonController.Instance.unitList.unitData.Add(new GameDataList.UnitData()
                {
                    Id = 10,
                    Lv = 40,
                    Exp = 48672,//Job3_12
                    SkillLV = 1
                });
            }
            else
            {
            }
            // Saved, written to PlayerPrefs and reloaded once after all five checks.
            CommonController.Instance.dataManager.DataSave<GameDataList.UnitList>(CommonController.Instance.unitList);
            CommonController.Instance.dataManager.SavePlayerPrefs();
            CommonController.Instance.LoadCommonData(true);
			StartCoroutine(CommonController.Instance.windowController.WindowCont("MiniMessage", "ユニットを全開放しました。", "ユニット開放", true, true));
        }
    }


    /// <summary>
    /// ユーザーデータ再設定
    /// </summary>
    private void InitializeData()
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
			// The message coroutine starts first; the reset, save and reload below then run
			// immediately, in the same frame.
			StartCoroutine(CommonController.Instance.windowController.WindowCont("MiniMessage", "データを初期化しました。\nアプリを再起動してください。", "データ初期化", true, true));
            CommonController.Instance.dataManager.InitializePlayerPrefs();
            CommonController.Instance.dataManager.SavePlayerPrefs();
            CommonController.Instance.LoadCommonData(true);
        }
    }

    /// <summary>
    /// デバッグ用のやつ表示チェック
    /// </summary>
    private void EnableDebugMode()
    {
        if (Debug.isDebugBuild)
        {
            // Transform.FindChild is used because GameObject.Find does not return inactive
            // objects, and the panel may be hidden.
            GameObject current = GameObject.Find("UIRoot").transform.FindChild("Debug").gameObject;
            if (current != null)
            {
                // Showing the panel turns on debug mode and makes the server connection optional;
                // hiding it does the reverse.
                if (current.activeSelf)
                {
                    CommonController.Instance.soundEffectController.CommonSePlay("se_cancel1");
                    current.SetActive(false);
                    CommonController.Instance.debugMode = false;
                    needServerConnected = true;
                }
                else
                {
                    CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
                    current.SetActive(true);
                    CommonController.Instance.debugMode = true;
                    needServerConnected = false;
                }
            }
            else
            {
                CommonController.Instance.debugMode = false;
            }
        }
    }
}
