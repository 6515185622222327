/*
 * Plays a story movie through the attached TalkController and then moves to the next scene. Start
 * runs initializeWindow, which waits for the shared CommonController, loads the movie chosen by
 * MovieKind and SelectStageNo, fades in and starts the talk. Update polls TalkController.finish
 * and picks a target scene from the finished movie file's name. The shared mainReady flag keeps
 * Update idle until the movie has started. When movie48e finishes, EndingProcess plays a second
 * movie with MovieKind 99, shows the ending image and may offer a carried-over new game before
 * returning to SelectQuest.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(TalkController))]
public class MovieController : MonoBehaviour
{
	/// <summary>
	/// Set in initializeWindow from MovieKind; it makes a plain finished movie go to Quest instead
	/// of SelectQuest.
	/// </summary>
	bool changeQuestFlag;
	/// <summary>
	/// Once true, Update stays idle so that EndingProcess alone handles the rest of the ending,
	/// including the second movie it starts.
	/// </summary>
	bool isEnding = false;

	public TalkController talkController;
	
	[SerializeField]
	float FadeInTime = 1.0f;
	[SerializeField]
	float FadeOutTime = 1.0f;

	/// <summary>
	/// Cap on the carry-over new game counter mydata.Lap; the offer is shown only while Lap is
	/// below this value.
	/// </summary>
	[SerializeField]
	int MaxLap = 1;
	
	void Start()
	{
		// RequireComponent keeps a TalkController on this object, so this lookup fills the field
		// when the Inspector leaves it empty.
		if ( talkController == null ){
			talkController = this.gameObject.GetComponent < TalkController > ();
		}
		
		StartCoroutine ( initializeWindow() );
	}
	
	IEnumerator initializeWindow()
	{
		while (!(SingletonMonoBehaviour < CommonController >.Instance.commonReady))yield return 0;
		// Without a TalkController nothing is loaded and mainReady is left as it was.
		if (talkController == null){
			yield break;
		}

		// Cleared before loading so that Update does not read TalkController.finish from a movie
		// that is not yet running.
		SingletonMonoBehaviour < CommonController >.Instance.mainReady = false;

		switch (SingletonMonoBehaviour < CommonController >.Instance.commonTempData.MovieKind){
			// MovieKind 1 always leads to Quest; kinds 4 and 5 do so only when startMovie is set,
			// so kind 4 with startMovie false goes to SelectQuest.
			case 1: changeQuestFlag = true; break;
			case 4: if(SingletonMonoBehaviour < CommonController >.Instance.startMovie) changeQuestFlag = true; break;
			case 5: if(SingletonMonoBehaviour < CommonController >.Instance.startMovie) changeQuestFlag = true; break;
			default: changeQuestFlag = false; break;
		}

		yield return StartCoroutine ( talkController.movieSet(SingletonMonoBehaviour < CommonController >.Instance.commonTempData.SelectStageNo, SingletonMonoBehaviour < CommonController >.Instance.commonTempData.MovieKind, false) );

		while(!talkController.ready)yield return 0;
		
		// Runs only after the talk controller reports ready, so the movie's own assets are already
		// loaded when unused resources are released.
		SingletonMonoBehaviour < CommonController >.Instance.resourcesUnload ();
		
		yield return StartCoroutine ( SingletonMonoBehaviour < CommonController >.Instance.windowController.fade.FadeIn ( FadeInTime, true ));
		
		// movieReady is set together with mainReady, after the fade-in, just before the first line
		// is shown.
		SingletonMonoBehaviour < CommonController >.Instance.mainReady = true;
		SingletonMonoBehaviour < CommonController >.Instance.movieReady = true;
		talkController.TalkStart(0);
	}

	void DeviceProblem(){
		if(!string.IsNullOrEmpty(SingletonMonoBehaviour < CommonController >.Instance.deviceModel) && SingletonMonoBehaviour < CommonController >.Instance.deviceModel == "KYOCERA URBANO PROGRESSO"){
			var talk = GameObject.Find("UIRoot/Windows/TalkWindow");
			if(talk != null){
				talk.transform.localPosition = new Vector3(0f, -450f, 0f);
				talk.transform.FindChild("Skip").localPosition = new Vector3(217f, 800f, 0f);
			}
		}
	}
		
	void Update()
	{
		// mainReady is set back to false right before each scene change, so Update does not route
		// the same finished movie twice.
		if (!(SingletonMonoBehaviour < CommonController >.Instance.mainReady) || isEnding)return;
		
		if (talkController.finish){
			SingletonMonoBehaviour < CommonController >.Instance.mainReady = false;

			if(talkController.movieFile == "movie1s"){
				ChangeLevel ("Tutorial");
			}else if(talkController.movieFile == "movie48e"){
				isEnding = true;
				StartCoroutine(EndingProcess());
			}else if(talkController.movieFile == "movie0"){
				// Only a save at newStage 1 and Lap 0 whose quest tutorial flag is unset goes to
				// SelectTutorial1 after movie0; every other save goes to SelectQuest.
				if(SingletonMonoBehaviour < CommonController >.Instance.mydata.newStage == 1 && SingletonMonoBehaviour < CommonController >.Instance.mydata.Lap == 0 && !SingletonMonoBehaviour < CommonController >.Instance.settingData.questTutorial){
					ChangeLevel ("SelectTutorial1");
				}else{
					ChangeLevel ("SelectQuest");
				}
			}else if (changeQuestFlag){
				ChangeLevel ("Quest");
			}else{
				ChangeLevel ("SelectQuest");
			}
		}
		
	}

	IEnumerator EndingProcess()
	{
		yield return StartCoroutine ( SingletonMonoBehaviour < CommonController >.Instance.windowController.fade.FadeOut ( 1.0f ));
		// Clearing skip and finish before calling initializeWindow again lets the next loop see
		// the finish of the MovieKind 99 movie and not the old one.
		talkController.isSkip = false;		
		talkController.TalkClear ();
		SingletonMonoBehaviour < CommonController >.Instance.commonTempData.MovieKind = 99;
		talkController.finish = false;
		
		StartCoroutine ( initializeWindow() );
		while (!talkController.finish)yield return 0;
		
		// Only the first child named Skip under mainPanel is hidden, so it cannot be tapped during
		// the closing sequence.
		foreach(Transform child in SingletonMonoBehaviour < CommonController >.Instance.mainPanel.transform) {
             if(child.name == "Skip")
             {
                  child.gameObject.SetActive(false);
                  break;
             }
		}
		SingletonMonoBehaviour < CommonController >.Instance.mainReady = false;
		SingletonMonoBehaviour < CommonController >.Instance.musicController.fadeOut (0.0f, 15.0f);
		
		yield return StartCoroutine ( SingletonMonoBehaviour < CommonController >.Instance.windowController.fade.FadeOut ( 4.0f ));
			
		talkController.SetWorldImage("BG11");
		talkController.TalkClear ();
		talkController.EnableTalkWindow(false);
		
		yield return StartCoroutine ( SingletonMonoBehaviour < CommonController >.Instance.windowController.fade.FadeIn ( 4.0f, false ));
		
		NGUITools.SetActive ( SingletonMonoBehaviour < CommonController >.Instance.windowController.SceneWindows[0], true );
		yield return new WaitForSeconds(13.0f);
		
		string labelText = string.Empty;
		
		// At Lap 0 the message has no level line; from Lap 1 on it includes the current Lap value.
		if(SingletonMonoBehaviour < CommonController >.Instance.mydata.Lap == 0){
			labelText = "\t[675442]現在のキャラデータを引継いで、\n難易度の高いクエストに挑戦できます。\n引継ぎニューゲームでは[ff7a03]４つの特別なクエスト[-]が追加されます。\n引継ぎニューゲームを開始しますか？";
		}else{
			labelText = "[675442]現在のキャラデータを引継いで、\n難易度の高いクエストに挑戦できます。\n[d88080](注)クエストはリセットされます。[-]\n\n現在の難易度Lv : [ff7a03]" + SingletonMonoBehaviour < CommonController >.Instance.mydata.Lap + "[-]\n\n引継ぎニューゲームを開始しますか？";
		}
		
		// With MaxLap 1, a save at Lap 0 gets the dialog and goes to Lap 1 on yes; at Lap 1 it
		// reaches the else branch and just waits for a tap.
		if(SingletonMonoBehaviour < CommonController >.Instance.mydata.Lap < MaxLap){
			SingletonMonoBehaviour < CommonController >.Instance.soundEffectController.CommonSePlay("se_tap1");
			yield return StartCoroutine ( 
				SingletonMonoBehaviour < CommonController >.Instance.windowController.WindowCont
				("CustomWindow", labelText, "引継ぎニューゲーム確認", true,false )
			);
			if(SingletonMonoBehaviour < CommonController >.Instance.windowController.decideBtn == "yes"){
				SingletonMonoBehaviour < CommonController >.Instance.soundEffectController.CommonSePlay("se_decide1");
				// Accepting sets newStage to 2 and SelectStageNo to 1, then saves CommonTempData,
				// MyData and the player prefs.
				SingletonMonoBehaviour < CommonController >.Instance.mydata.newStage = 2;
				SingletonMonoBehaviour < CommonController >.Instance.mydata.sideStage = 1;
				if(SingletonMonoBehaviour < CommonController >.Instance.mydata.Lap < MaxLap){
					SingletonMonoBehaviour < CommonController >.Instance.mydata.Lap++;
				}
				SingletonMonoBehaviour < CommonController >.Instance.commonTempData.SelectStageNo = 1;
				SingletonMonoBehaviour < CommonController >.Instance.dataManager.DataSave < GameDataList.CommonTempData >(SingletonMonoBehaviour < CommonController >.Instance.commonTempData);
				SingletonMonoBehaviour < CommonController >.Instance.dataManager.DataSave < GameDataList.MyData >(SingletonMonoBehaviour < CommonController >.Instance.mydata);
				SingletonMonoBehaviour < CommonController >.Instance.dataManager.SavePlayerPrefs();
				yield return new WaitForSeconds(1.0f);
				
			}else{
				SingletonMonoBehaviour < CommonController >.Instance.soundEffectController.CommonSePlay("se_cancel1");				
				// Declining still sets sideStage to 1 and saves it.
				SingletonMonoBehaviour < CommonController >.Instance.mydata.sideStage = 1;
				SingletonMonoBehaviour < CommonController >.Instance.dataManager.DataSave < GameDataList.MyData >(SingletonMonoBehaviour < CommonController >.Instance.mydata);
				SingletonMonoBehaviour < CommonController >.Instance.dataManager.SavePlayerPrefs();
			}
		}else{
			// Cleared first so the loop below waits for a fresh decideBtn value set by a later
			// tap.
			SingletonMonoBehaviour < CommonController >.Instance.windowController.decideBtn = null;
			yield return new WaitForSeconds(0.3f);
			NGUITools.SetActive(SingletonMonoBehaviour < CommonController >.Instance.windowController.TouchMark, true);
			while(SingletonMonoBehaviour < CommonController >.Instance.windowController.decideBtn == null)yield return 0;
			NGUITools.SetActive(SingletonMonoBehaviour < CommonController >.Instance.windowController.TouchMark, false);
		}
		
		ChangeLevel ("SelectQuest");
		
	}
	
	void ChangeLevel( string SceneName )
	{
		// While a fade is running, a window is open or the name is empty, the call does nothing
		// and mainReady keeps its value.
		if (SingletonMonoBehaviour < CommonController >.Instance.windowController.fade.Fading || string.IsNullOrEmpty(SceneName) || SingletonMonoBehaviour < CommonController >.Instance.windowController.windowActive)return;

		SingletonMonoBehaviour < CommonController >.Instance.mainReady = false;
		
		// Music is faded out only when leaving for a different scene.
		if (SceneName != Application.loadedLevelName){
			SingletonMonoBehaviour < CommonController >.Instance.musicController.fadeOut (0.0f, 0.0f);
		}
		SingletonMonoBehaviour < CommonController >.Instance.omotenashiController.HidePromise ();
		StartCoroutine ( SingletonMonoBehaviour < CommonController >.Instance.windowController.changeScene ( SceneName, FadeOutTime ) );

	}
}
