/*
 * Drives NGUI windows for a scene: modal dialogs such as message, decide and error, groups of
 * scene windows opened by index, a tooltip popup, screen fades and game pause. Start first fills
 * any unassigned references by looking up named children under UIRoot/Windows and UIRoot/Telop,
 * then sets ready. WindowCont shows a dialog and waits until inputDecide stores a button name in
 * decideBtn, which the caller reads afterwards. Scene windows are opened and closed through
 * windwSet groups; windowActive and ActiveWindowNumber record the open one, with 99 meaning none.
 * Pausing sets Time.timeScale to zero and unpausing restores CommonController's currentTimeScale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Start falls back to GetComponent for fade, and every fade, input-mask and pause call goes
/// through that FadeController.
/// </summary>
[RequireComponent(typeof(FadeController))]
public class WindowController : MonoBehaviour
{
	/// <summary>
	/// Name of the button pressed in a dialog; WindowCont sets it to null and waits until it
	/// becomes non-null.
	/// </summary>
	public string decideBtn;
	/// <summary>
	/// True while a scene window or dialog is open; WindowCont saves the earlier value so a dialog
	/// opened over another window leaves it true when it closes.
	/// </summary>
	public bool windowActive;
	public bool WaitInput;
	[SerializeField]bool SeEnable = true;
	/// <summary>
	/// When set, WindowCont plays the close animation on the active scene window group while a
	/// dialog is up and replays its open animation afterwards.
	/// </summary>
	[SerializeField]bool backWinHide;
	[HideInInspector]
	public bool ready = false;
	public GameObject Telop;
	public GameObject Windows;
	public GameObject TouchMark;
	/// <summary>
	/// Index into SceneWindows and windwSet of the open scene window; 99 means none, and the dialog
	/// code treats only values below 99 as open.
	/// </summary>
	public int ActiveWindowNumber=99;
	public GameObject MiniDecideWindow;
	public UILabel MiniDecideText;
	public UILabel MiniDecideTitle;
	public GameObject DecideWindow;
	public UILabel DecideText;
	public UILabel DecideTitle;
	public GameObject MessageWindow;
	public UILabel MessageText;
	public UILabel MessageTitle;
	public GameObject MiniMessageWindow;
	public UILabel MiniMessageText;
	public UILabel MiniMessageTitle;
	public GameObject RewardWindow;
	public UILabel RewardText;
	public UILabel RewardTitle;
	public GameObject ErrorWindow;
	public UILabel ErrorText;
	public UILabel ErrorTitle;
	public GameObject CustomWindow;
	public UILabel CustomText;
	public UILabel CustomTitle;
	public GameObject CustomWindow2;
	public UILabel CustomText2;
	public UILabel CustomTitle2;
	[System.Serializable]
	public class WindowSets{
		public int[] Set;
	}
	public List<WindowSets> windwSet = new List<WindowSets>();
	public GameObject[] SceneWindows;
	
	public GameObject PopupBox;
	public UILabel PopupLabel;
	
	/// <summary>
	/// The fade coroutine that is running, if any; each fade method stops it before starting a new
	/// one so two fades never drive the mask together, and clears it on completion.
	/// </summary>
	public IEnumerator fadeCoroutine;
	public GameObject loading;
	public FadeController fade;
	
	readonly string OpenSe="se_tap1";
	readonly string CloseSe="se_cancel1";
	
	/// <summary>
	/// Inspector assignments are kept; only null references are looked up. Windows and Telop must
	/// resolve first because the later lookups search their children. Reward, Error and Custom
	/// windows are never searched for; their labels are found only when the window itself is
	/// assigned.
	/// </summary>
	void Start ()
	{
		//必須ファイルを見つける
		//変数の初期化等
		ready = false;
		decideBtn=string.Empty;
		
		//windows
		if(Windows==null){
			Windows = GameObject.Find("UIRoot/Windows");
		}
		//Telop
		if(Telop==null){
			Telop = GameObject.Find("UIRoot/Telop");
		}
		//fade
		if(fade==null){
			fade = GetComponent<FadeController>();
		}
		//TouchMark
		if(TouchMark==null){
			TouchMark=Telop.transform.FindChild("TouchMark").gameObject;
		}
		//loading
		if(loading==null){
			loading=Telop.transform.FindChild("Loading").gameObject;
		}
		
		//MiniDecideWindow
		if(MiniDecideWindow==null){
			MiniDecideWindow=Windows.transform.FindChild("MiniDecideWindow").gameObject;
		}
		if(MiniDecideWindow!=null){
			//MiniDecideText
			if(MiniDecideText==null){
				MiniDecideText=MiniDecideWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//MiniDecideTitle
			if(MiniDecideTitle==null){
				MiniDecideTitle=MiniDecideWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//DecideWindow
		if(DecideWindow==null){
			DecideWindow=Windows.transform.FindChild("DecideWindow").gameObject;
		}
		if(DecideWindow!=null){
			//DecideText
			if(DecideText==null){
				DecideText=DecideWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//DecideTitle
			if(DecideTitle==null){
				DecideTitle=DecideWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//MessageWindow
		if(MessageWindow==null){
			MessageWindow=Windows.transform.FindChild("MessageWindow").gameObject;
		}
		if(MessageWindow!=null){
			//MessageText
			if(MessageText==null){
				MessageText=MessageWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//MessageTitle
			if(MessageTitle==null){
				MessageTitle=MessageWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		
		//MiniMessageWindow
		if(MiniMessageWindow==null){
			MiniMessageWindow=Windows.transform.FindChild("MiniMessageWindow").gameObject;
		}
		if(MiniMessageWindow!=null){
			//MiniMessageText
			if(MiniMessageText==null){
				MiniMessageText=MiniMessageWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//MiniMessageTitle
			if(MiniMessageTitle==null){
				MiniMessageTitle=MiniMessageWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//RewardWindow
		if(RewardWindow!=null){
			//RewardText
			if(RewardText==null){
				RewardText=RewardWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//RewardTitle
			if(RewardTitle==null){
				RewardTitle=RewardWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//ErrorWindow
		if(ErrorWindow!=null){
			//ErrorText
			if(ErrorText==null){
				ErrorText=ErrorWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//ErrorTitle
			if(ErrorTitle==null){
				ErrorTitle=ErrorWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//CustomWindow
		if(CustomWindow!=null){
			//CustomText
			if(CustomText==null){
				CustomText=CustomWindow.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//CustomTitle
			if(CustomTitle==null){
				CustomTitle=CustomWindow.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//CustomWindow2
		if(CustomWindow2!=null){
			//CustomText2
			if(CustomText2==null){
				CustomText2=CustomWindow2.transform.FindChild("Text").GetComponent<UILabel>();
			}
			//CustomTitle2
			if(CustomTitle2==null){
				CustomTitle2=CustomWindow2.transform.FindChild("Title").GetComponent<UILabel>();
			}
		}
		//windwSet
		if(windwSet.Count == 0 && SceneWindows.Length != 0){
			for(int i=0;i<SceneWindows.Length;i++){
				windwSet.Add (new WindowSets{Set = new int[]{i}});
			}
		}
		//終了処理
		ready=true;
	}
	
	/// <summary>
	/// An empty scene name does nothing; otherwise the screen fades out over interval before the
	/// level loads, so the switch happens behind a covered screen.
	/// </summary>
	public IEnumerator changeScene(string scene,float interval){
		if(!string.IsNullOrEmpty (scene)){
			if(fadeCoroutine!=null){
				StopCoroutine(fadeCoroutine);
			}
			fadeCoroutine=fade.FadeOut(interval);
			yield return StartCoroutine(fadeCoroutine);
			fadeCoroutine=null;
			Application.LoadLevel(scene);
		}
	}
	
	public IEnumerator fadeOutProcess(float interval){
		if(fadeCoroutine!=null){
			StopCoroutine(fadeCoroutine);
		}
		fadeCoroutine=fade.FadeOut(interval);
		yield return StartCoroutine(fadeCoroutine);
		fadeCoroutine=null;
	}
	
	public IEnumerator fadeInProcess(float interval){
		if(fadeCoroutine!=null){
			StopCoroutine(fadeCoroutine);
		}
		fadeCoroutine=fade.FadeIn(interval,false);
		yield return StartCoroutine(fadeCoroutine);
		fadeCoroutine=null;
	}
	//window
	public void inputDecide(string input){
		if(string.IsNullOrEmpty (input)){
			return;
		}
		decideBtn=input;
	}
	/// <summary>
	/// An unknown window key, or a Custom window that is not assigned, ends the coroutine at once
	/// without masking or waiting. closeAnim sends AnimOff instead of deactivating, leaving the
	/// window object active while it animates.
	/// </summary>
	public IEnumerator WindowCont(string window,string text,string title,bool closeAnim=false,bool SeFlg=false){
		GameObject targetWindow=null;
		UILabel targetText=null;
		UILabel targetTitle=null;
		bool afterActive=false;
		
		if(window=="MiniDecide"){
			targetWindow=MiniDecideWindow;
			targetText=MiniDecideText;
			targetTitle=MiniDecideTitle;
			
			// Text beginning with this tag gets a white label color; any other text gets the fixed
			// default color, so a color from an earlier call never carries over.
			if(text!=null&&text.StartsWith("[675442]")){
				targetText.color=new Color(1,1,1,1);
			}else{
				targetText.color=new Color(0.404f,0.329f,0.259f,1);
			}
			// The confirmation titles listed here get left-aligned text; all other titles are
			// centered.
			if(title=="ツイート確認"){
				targetText.pivot=UIWidget.Pivot.Left;
			}else{
				targetText.pivot=UIWidget.Pivot.Center;
			}
		}else if(window=="Decide"){
			targetWindow=DecideWindow;
			targetText=DecideText;
			targetTitle=DecideTitle;
			
			if(text!=null&&text.StartsWith("[675442]")){
				targetText.color=new Color(1,1,1,1);
			}else{
				targetText.color=new Color(0.404f,0.329f,0.259f,1);
			}
			
			if(title=="お問い合わせ確認" || title=="変更確認"){
				targetText.pivot=UIWidget.Pivot.Left;
			}else if(title=="ツイート確認"){
				targetText.pivot=UIWidget.Pivot.Left;
			}else if(targetText.pivot!=UIWidget.Pivot.Center){
				targetText.pivot=UIWidget.Pivot.Center;
			}
		}else if(window=="MiniMessage"){
			targetWindow=MiniMessageWindow;
			targetText=MiniMessageText;
			targetTitle=MiniMessageTitle;
			if(text!=null&&text.StartsWith("[675442]")){
				targetText.color=new Color(1,1,1,1);
			}else{
				targetText.color=new Color(0.404f,0.329f,0.259f,1);
			}
		}else if(window=="Message"){
			targetWindow=MessageWindow;
			targetText=MessageText;
			targetTitle=MessageTitle;
			
		}else if(window=="Reward"){
			targetWindow=RewardWindow;
			targetText=RewardText;
			targetTitle=RewardTitle;
		}else if(window=="Error"){
			targetWindow=ErrorWindow;
			targetText=ErrorText;
			targetTitle=ErrorTitle;
		}else if(CustomWindow!=null&&window=="CustomWindow"){
			targetWindow=CustomWindow;
			targetText=CustomText;
			targetTitle=CustomTitle;
		}else if(CustomWindow2!=null&&window=="CustomWindow2"){
			targetWindow=CustomWindow2;
			targetText=CustomText2;
			targetTitle=CustomTitle2;
		}
		
		if(targetWindow==null){
			yield break;
		}
		
		// The collider mask at depth 690 blocks input to everything beneath the dialog until the
		// end of this coroutine.
		MaskCllider(true,690);
		
		// Empty text keeps the label's earlier text, while the title is overwritten on every call.
		if(!string.IsNullOrEmpty(text)&&targetText!=null){
			targetText.text=text;
		}
		targetTitle.text=title;
		
		// If a window was already open, afterActive stays true so closing this dialog does not
		// clear windowActive.
		if(windowActive){
			afterActive=true;
		}else{
			windowActive=true;
			afterActive=false;
		}
		if(backWinHide&&ActiveWindowNumber<99){
			for(int i=0;i<windwSet[ActiveWindowNumber].Set.Length;i++){
				NGUITools.SetActive(SceneWindows[windwSet[ActiveWindowNumber].Set[i]], true);
				SceneWindows[windwSet[ActiveWindowNumber].Set[i]].SendMessage("WindowAnim","AnimOff");
			}
		}
		NGUITools.SetActive(targetWindow, true);
		targetWindow.SendMessage("WindowAnim","AnimOn");
		if(SeFlg){
			CommonController.Instance.soundEffectController.CommonSePlay(OpenSe);
		}
		decideBtn=null;
		WaitInput=true;
		// The loop yields one frame at a time and does not use scaled time, so it keeps running
		// while the game is paused.
		while(decideBtn==null){
			yield return 0;
		}
		WaitInput=false;
		windowActive=afterActive;
		
		if(closeAnim){
			targetWindow.SendMessage("WindowAnim","AnimOff");
		}else{
			NGUITools.SetActive(targetWindow, false);
		}
		if(SeFlg){
			CommonController.Instance.soundEffectController.CommonSePlay(CloseSe);
		}
		if(backWinHide&&ActiveWindowNumber<99){
			for(int i=0;i<windwSet[ActiveWindowNumber].Set.Length;i++){
				NGUITools.SetActive(SceneWindows[windwSet[ActiveWindowNumber].Set[i]], true);
				SceneWindows[windwSet[ActiveWindowNumber].Set[i]].SendMessage("WindowAnim","AnimOn");
			}
		}
		// Releasing the mask also sets CommonController's isPause to false.
		MaskCllider(false,0);
	}
	
	public IEnumerator ShowServerInfo(IList infos){
		yield break;
	}
	
	/// <summary>
	/// Value must be an integer index in text; Convert.ToInt32 throws FormatException on
	/// non-numeric text and turns null into 0. This variant pauses without animation or sound.
	/// </summary>
	public void WindowOpen(string Value){
		int number = System.Convert.ToInt32(Value);
		WindowOpening(number,true,false,false);
	}
	/// <summary>
	/// Pauses, animates and plays the open sound.
	/// </summary>
	public void WindowOpenAnim(string Value){
		int number = System.Convert.ToInt32(Value);
		WindowOpening(number,true,true,true);
	}
	
	public void WindowClose(string Value){
		int number = System.Convert.ToInt32(Value);
		WindowClosing(number,true,false,false);
	}
	public void WindowCloseAnim(string Value){
		int number = System.Convert.ToInt32(Value);
		WindowClosing(number,true,true,true);
	}
	
	/// <summary>
	/// Chooses close or open from whether the window at that index is active, pausing as WindowOpen
	/// does.
	/// </summary>
	public void WindowOpenClose(string Value){
		int number = System.Convert.ToInt32(Value);
		if(SceneWindows[number].activeSelf){
			WindowClosing(number,true,false,false);
		}else{
			WindowOpening(number,true,false,false);
		}
	}
	public void WindowOpenCloseAnim(string Value){
		int number = System.Convert.ToInt32(Value);
		if(SceneWindows[number].activeSelf){
			WindowClosing(number,true,true,true);
		}else{
			WindowOpening(number,true,true,true);
		}
	}
	
	/// <summary>
	/// Same switch as WindowOpenClose, but without pause, animation or sound.
	/// </summary>
	public void WindowToggle(string Value){
		int number = System.Convert.ToInt32(Value);
		if(SceneWindows[number].activeSelf){
			WindowClosing(number,false,false,false);
		}else{
			WindowOpening(number,false,false,false);
		}
	}
	
	/// <summary>
	/// Only SceneWindows[windowNumber] is null-checked; every index in its group is then activated.
	/// The open sound needs both SeFlg and SeEnable.
	/// </summary>
	public void WindowOpening(int windowNumber,bool PauseFlg,bool AnimFlg,bool SeFlg){
		if(SceneWindows[windowNumber]!=null){
			windowActive=true;
			ActiveWindowNumber=windowNumber;
			
			for(int i=0;i<windwSet[windowNumber].Set.Length;i++){
				NGUITools.SetActive(SceneWindows[windwSet[windowNumber].Set[i]],true);
				if(AnimFlg){
					SceneWindows[windwSet[windowNumber].Set[i]].SendMessage("WindowAnim","AnimOn");
				}
			}

			if(PauseFlg){
				GamePause();
			}
			if(SeFlg&&SeEnable){
				CommonController.Instance.soundEffectController.CommonSePlay(OpenSe);
			}
		}
	}
	
	/// <summary>
	/// Does nothing unless the window at that index is active. With AnimFlg the group only receives
	/// AnimOff and stays active, so hiding is left to the animation receiver. Clears windowActive
	/// and resets ActiveWindowNumber to 99.
	/// </summary>
	public void WindowClosing(int windowNumber,bool PauseFlg,bool AnimFlg,bool SeFlg){
		
		if(SceneWindows[windowNumber].activeSelf){
			for(int i=0;i<windwSet[windowNumber].Set.Length;i++){
				if(AnimFlg){
					SceneWindows[windwSet[windowNumber].Set[i]].SendMessage("WindowAnim","AnimOff");
				}else{
					NGUITools.SetActive(SceneWindows[windwSet[windowNumber].Set[i]],false);
				}
			}
			if(PauseFlg){
				GameUnPause();
			}
			windowActive=false;
			ActiveWindowNumber=99;
			if(SeFlg&&SeEnable){
				CommonController.Instance.soundEffectController.CommonSePlay(CloseSe);
			}
		}
	}
	
	/// <summary>
	/// Same as WindowOpening, but windowActive and ActiveWindowNumber are left alone, so the group
	/// is not seen by ActiveWindowClose or by the dialog's backWinHide handling.
	/// </summary>
	public void ObjectShow(int windowNumber,bool PauseFlg,bool AnimFlg,bool SeFlg){
		if(SceneWindows[windowNumber]!=null){
			for(int i=0;i<windwSet[windowNumber].Set.Length;i++){
				NGUITools.SetActive(SceneWindows[windwSet[windowNumber].Set[i]],true);
				if(AnimFlg){
					SceneWindows[windwSet[windowNumber].Set[i]].SendMessage("WindowAnim","AnimOn");
				}
			}
			
			if(PauseFlg){
				GamePause();
			}
			if(SeFlg&&SeEnable){
				CommonController.Instance.soundEffectController.CommonSePlay(OpenSe);
			}
		}
	}
	
	/// <summary>
	/// Counterpart of ObjectShow: hides the group like WindowClosing without touching windowActive
	/// or ActiveWindowNumber.
	/// </summary>
	public void ObjectHidden(int windowNumber,bool PauseFlg,bool AnimFlg,bool SeFlg){
		if(SceneWindows[windowNumber].activeSelf){
			for(int i=0;i<windwSet[windowNumber].Set.Length;i++){
				if(AnimFlg){
					SceneWindows[windwSet[windowNumber].Set[i]].SendMessage("WindowAnim","AnimOff");
				}else{
					NGUITools.SetActive(SceneWindows[windwSet[windowNumber].Set[i]],false);
				}
			}
			if(PauseFlg){
				GameUnPause();
			}
			if(SeFlg&&SeEnable){
				CommonController.Instance.soundEffectController.CommonSePlay(CloseSe);
			}
		}
	}
	
	/// <summary>
	/// Shows the group and plays seName. Only when both PauseFlg and AnimFlg are set does it pause
	/// and wait until the first window of the group deactivates or breakTime seconds pass;
	/// otherwise it returns right after showing.
	/// </summary>
	public IEnumerator ObjectShowToHidden(int windowNumber,bool PauseFlg,bool AnimFlg,float breakTime,bool SeFlg,string seName){
		if(SceneWindows[windowNumber]==null){
			yield break;
		}
		for(int i=0;i<windwSet[windowNumber].Set.Length;i++){
			NGUITools.SetActive(SceneWindows[windwSet[windowNumber].Set[i]],true);
			if(AnimFlg){
				SceneWindows[windwSet[windowNumber].Set[i]].SendMessage("WindowAnim","AnimOn");
			}
		}
		if(SeFlg&&SeEnable){
			CommonController.Instance.soundEffectController.CommonSePlay(seName);
		}
		if(PauseFlg&&AnimFlg){
			GamePause();
			// Real time is measured because timeScale is zero here; with breakTime 2 the wait ends
			// about two real seconds later even while paused.
			float prevTime = Time.realtimeSinceStartup;
			while(SceneWindows[windwSet[windowNumber].Set[0]].activeSelf && breakTime > 0f ){
				breakTime-=Time.realtimeSinceStartup-prevTime;
				prevTime = Time.realtimeSinceStartup;
				yield return 0;
			}
			GameUnPause();
		}
	}

	/// <summary>
	/// With ActiveWindowNumber at 99 and fewer than 100 SceneWindows, the check skips the close.
	/// The window closes without unpausing.
	/// </summary>
	public void ActiveWindowClose(bool anim,bool seFlg){
		if(SceneWindows.Length>ActiveWindowNumber){
			WindowClosing (ActiveWindowNumber, false, anim, seFlg);
		}
	}

	//----------show&hidden---------

	public void showSimpleWindow(Vector3 pos,int textNo,string kind){
		if(PopupBox==null||PopupLabel==null){
			return;
		}
		CommonController.Instance.soundEffectController.CommonSePlay("se_tap7");
		
		string str=string.Empty;
		if(string.IsNullOrEmpty(kind)){
			switch(textNo){
			case 0:
				str="レベルです。クエストで経験値を取得することで上昇します。";
				break;
			case 1:
				str="０になると戦闘不能になります。";
				break;
			case 2:
				str="与えるダメージに影響します。";
				break;
			case 3:
				str="クリティカル発生確率等に影響します。";
				break;
			}
			if(str!=string.Empty){
				PopupLabel.text=str;
				PopupBox.transform.position = pos;
				// Offsets are added in local space after placing at pos: status tooltips shift 155
				// to the right, type icons 155 left and 50 down.
				PopupBox.transform.localPosition+=new Vector3(155,0,0);
				PopupBox.SetActive(true);
			}
		}else if(kind.StartsWith("typeIcon")){
			switch(kind){
			case "typeIcon1":
				str = "攻撃力が高く、近接攻撃が得意\n遠距離攻撃に弱い";
				break;
			case "typeIcon2":
				str="癒しの力で周囲の味方を回復する\n攻撃力は低い";
				break;
			case "typeIcon3":
				str="敵の遠距離攻撃を防ぎ後列の味方を守る";
				break;
			case "typeIcon10":
				str="弓や銃で遠くの敵に攻撃する\n接近戦に弱い";
				break;
			case "typeIcon11":
				str="魔法で遠くの敵に攻撃する\n接近戦に弱い";
				break;
			}
			if(str!=string.Empty){
				PopupLabel.text=str;
				PopupBox.transform.position = pos;
				PopupBox.transform.localPosition+=new Vector3(-155,-50,0);
				PopupBox.SetActive(true);
			}
		}
	}
	
	public void hideSimpleWindow(){
		if(PopupBox==null||PopupLabel==null){
			return;
		}
		PopupBox.SetActive(false);
	}

	//----------option---------
	public void MaskCllider(bool Flg,int depth){
		fade.ClliderMaskActive(Flg,depth);
		CommonController.Instance.isPause=Flg;
	}

	/// <summary>
	/// Shows the mask at 0.5 and stops scaled time.
	/// </summary>
	public void GamePause(){
		fade.EnableMask(true,0.5f);
		Time.timeScale=0f;
		CommonController.Instance.isPause=true;
	}
	
	public void GameUnPause(){
		fade.EnableMask(false,0f);
		// Restores CommonController's currentTimeScale instead of 1, so a chosen game speed
		// survives the pause.
		Time.timeScale=CommonController.Instance.currentTimeScale;
		CommonController.Instance.isPause=false;
	}
}
