/*
 * Handles the option screen: sharing to Twitter, LINE and Facebook with text, a captured
 * screenshot or a bundled image; opening external pages; the inquiry form; issuing data-transfer
 * codes and migrating data; and recording and sharing video. Most actions go through the single
 * urlCoroutine field. A new action starts only while it is null, and each coroutine stored there
 * clears it when it finishes, so quick repeated taps don't start overlapping shares or page opens.
 * Screenshot shares save under persistentDataPath with a time-stamped name and wait for the file
 * before posting. CodeEnableCheck keeps the transfer-code button disabled until the player's
 * newStage is above 1.
 */
using System;
using UnityEngine;
using System.Collections;					// IEnumerator用
using System.IO;							// File用

public class OptionController : MonoBehaviour
{
	/// <summary>
	/// Transfer-code button; Start greys it out and turns off its collider until CodeEnableCheck
	/// enables it.
	/// </summary>
	[SerializeField] private UISprite codeSprite;
	public UISprite shareVideoSprite;

	public UILabel codeLabel;
	public UILabel passwordLabe;

	/// <summary>
	/// When true, TransferCodeProcess clears the stored password and relation code before calling
	/// DataMigrationSend.
	/// </summary>
	public bool GetCodeReStart;

	/// <summary>
	/// Body text of the confirmation dialog that ContactStart shows before device details are sent.
	/// </summary>
	string contact_TEXT = "ご利用機種の機種名、OSバージョン、アプリバージョンを送信します。送信された情報はお問い合わせの内容を確認するために使用します。情報を送信せずにお問い合わせを行う場合は、「いいえ」を選択し、公式Webサイトからお問い合わせください。";

    private string DORTEDOR_URL = "http://www.publisher.example/";
	private string GARVEVIK_URL = "http://www.fansite.example/";

	//リンク先URL
	private string REVIEW_URL = "https://play.google.com/store/apps/details?id=com.example.senhime&hl=ja";

    /// <summary>
    /// Single in-progress guard shared by shares, page opens and the unsupported-video message;
    /// null means idle.
    /// </summary>
    private IEnumerator urlCoroutine;

	void Start () {
		if (Debug.isDebugBuild) {
			REVIEW_URL = "https://play.google.com/store/apps/details?id=com.example.senhime&hl=ja";
		} else {
			REVIEW_URL = "https://play.google.com/store/apps/details?id=com.example.senhime&hl=ja";
		}

		// The button starts disabled so it can't be tapped before the player data has loaded.
		if(codeSprite != null) {
			codeSprite.spriteName = "btn2_no";
			codeSprite.gameObject.collider.enabled = false;
			StartCoroutine(CodeEnableCheck());
		}

		DeviceProblem();
	}

	IEnumerator CodeEnableCheck(){

		while(!SingletonMonoBehaviour<CommonController>.Instance.commonReady)
			yield return 0;

		// Enabled only when mydata exists and newStage is above 1; otherwise it stays disabled for
		// this scene.
		if(SingletonMonoBehaviour<CommonController>.Instance.mydata != null && SingletonMonoBehaviour<CommonController>.Instance.mydata.newStage > 1){
			codeSprite.spriteName = "btn2_03";
			codeSprite.gameObject.collider.enabled = true;
		}

	}

	/// <summary>
	/// Tweet
	/// </summary>
	//クリック開始時
	public void twitterShareStart(){
		twitterShareWithResourceImg();
	}//func end

	/// <summary>
	/// The achievement and the tweeted flag are set as soon as the share starts, before anything is
	/// posted. An empty shareTEXT falls back to the server's share text.
	/// </summary>
	public void twitterShareWithImageStart(string shareTEXT){

		if(this.urlCoroutine == null){
			string filename = GetScreenshotImageName( "screenshot", "png");
			Application.CaptureScreenshot( filename );
			// The path assumes the capture lands under persistentDataPath, which is where a bare
			// filename goes on mobile platforms.
			string filepath = Application.persistentDataPath + "/" + filename;

			if(string.IsNullOrEmpty(shareTEXT)) {
				shareTEXT = SingletonMonoBehaviour<ServerAPI>.Instance.GetShareText();
			}

			this.urlCoroutine = TwitterShareImg(shareTEXT, filepath);
			StartCoroutine(urlCoroutine);

			SingletonMonoBehaviour<AchieveManager>.Instance.CompleteAchievement("TWITTER");
			SingletonMonoBehaviour<CommonController>.Instance.tweeted = true;
		}//if end
	}//func end

	public void twitterShareWithResourceImg() {
		if(this.urlCoroutine == null){
			string filename = "bnr_share1";
			string filepath = System.IO.Path.Combine(Application.persistentDataPath, filename + ".png");
			// The bundled texture is written to disk only once; later shares reuse the existing
			// file.
			if(!File.Exists(filepath)) {
				Texture2D texture2D = (Texture2D)Resources.Load("Texture/AppliIcon/" + filename);

				if(texture2D != null) {
					File.WriteAllBytes(filepath, texture2D.EncodeToPNG());
				} else {
					Garvevik.Debug.LogError("ResourcesFileEmpty");
				}
			}

			// If no file could be written, this falls back to a text-only tweet.
			if(File.Exists(filepath)){
				this.urlCoroutine = TwitterShareImg(SingletonMonoBehaviour<ServerAPI>.Instance.GetShareText(), filepath);
			}else {
				this.urlCoroutine = TwitterShareStart(SingletonMonoBehaviour<ServerAPI>.Instance.GetShareText());
				Garvevik.Debug.LogError("FileEmpty");
			}
			StartCoroutine(urlCoroutine);

			SingletonMonoBehaviour<AchieveManager>.Instance.CompleteAchievement("TWITTER");
			SingletonMonoBehaviour<CommonController>.Instance.tweeted = true;
		}
	}

	/// <summary>
	/// Line
	/// </summary>
	//クリック開始時
	public void lineShareStart(){
		if(this.urlCoroutine == null){
			this.urlCoroutine = LineShareStart(SingletonMonoBehaviour<ServerAPI>.Instance.GetShareText());
			StartCoroutine(urlCoroutine);
		}//if end
	}//func end



	/// <summary>
	/// 画像のみ Line
	/// </summary>
	//クリック開始時
	public void lineShareOnlyImageStart(){
		if(this.urlCoroutine == null) {
			// Same capture-and-path step as the tweet variant; only the image is passed on, with
			// no text.
			string filename = GetScreenshotImageName("screenshot", "png");
			Application.CaptureScreenshot(filename);
			string filepath = Application.persistentDataPath + "/" + filename;

			this.urlCoroutine = LineShareImg(filepath);
			StartCoroutine(urlCoroutine);
		}
	}//func end


	// 予備
	public void lineShareWithResourceImg() {
		if(this.urlCoroutine == null){

		}
	}
	/// <summary>
	/// Facebook
	/// </summary>
	//クリック開始時
	public void facebookShareStart(){
		// Not guarded by urlCoroutine, so each tap starts a share.
		SingletonMonoBehaviour<CommonController>.Instance.snshare.FacebookShare ("http://www.facebook.com/", "linkName", "linkCaption", "linkDesc");
	}//func end

	//クリック開始時
	public void facebookShareWithImageStart(){
		// Also unguarded; the share runs only after the screenshot file exists.
		string filename = GetScreenshotImageName( "screenshot", "png");
		Application.CaptureScreenshot( filename );
		string filepath = Application.persistentDataPath + "/" + filename;

		// CaptureScreenshot writes the file asynchronously, so the share waits until it exists.
		StartCoroutine(ExecuteImageShare(() => {
			SingletonMonoBehaviour<CommonController>.Instance.snshare.FacebookShareWithImage ("http://www.facebook.com/", "linkName", "linkCaption", "linkDesc", filepath);
		}, filepath));
	}//func end

	/// <summary>
	/// Tweetメソッド
	/// </summary>
	private IEnumerator TwitterShareStart(string shareText){
		//SE再生
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");

		// The short delay lets the tap sound play before the share view opens.
		yield return new WaitForSeconds(0.4f);

		SingletonMonoBehaviour<CommonController>.Instance.snshare.TwitterShare(shareText, SingletonMonoBehaviour<ServerAPI>.Instance.GetShareURL(), SingletonMonoBehaviour<ServerAPI>.Instance.GetShareTag());
		// Clearing the guard lets the guarded buttons work again.
		this.urlCoroutine = null;

	}//func end

	/// <summary>
	/// Tweetメソッド 画像付き
	/// </summary>
	private IEnumerator TwitterShareImg(string shareText, string filename){
		//SE再生
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		
		yield return new WaitForSeconds(0.4f);

		// urlCoroutine stays set until the screenshot file appears and the share call has run;
		// until then every guarded button is blocked.
		yield return StartCoroutine(ExecuteImageShare(() => {
			SingletonMonoBehaviour<CommonController>.Instance.snshare.TwitterShareWithImage(shareText, SingletonMonoBehaviour<ServerAPI>.Instance.GetShareURL(), SingletonMonoBehaviour<ServerAPI>.Instance.GetShareTag(), filename);
		}, filename));
		this.urlCoroutine = null;
	}//func end

	/// <summary>
	/// Lineメソッド
	/// </summary>
	private IEnumerator LineShareStart(string shareText){
		//SE再生
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		
		yield return new WaitForSeconds(0.4f);

		SingletonMonoBehaviour<CommonController>.Instance.snshare.LineShare(shareText, SingletonMonoBehaviour<ServerAPI>.Instance.GetShareURL());
		
		this.urlCoroutine = null;
		
	}//func end

	/// <summary>
	/// LineShareメソッド 画像付き
	/// </summary>
	private IEnumerator LineShareImg(string filename){
		//SE再生
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		
		yield return new WaitForSeconds(0.4f);
		
		SingletonMonoBehaviour<CommonController>.Instance.snshare.LineShareOnlyImage(filename);

		this.urlCoroutine = null;
	}//func end

	/// <summary>
	/// Reviewメソッド
	/// </summary>
	private void GoReview(){
		// Opens the store page through the same guard as the other page opens.
		if(this.urlCoroutine == null){
			this.urlCoroutine = OpenURLStart(REVIEW_URL);
			StartCoroutine(this.urlCoroutine);
		}//if end
	}


	/// <summary>
	/// Contact
	/// </summary>
	//クリック開始時
	private void Contact(){
		// Closes the active window first; ContactStart then shows the confirmation dialog.
		SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowClose(true, false);
		if(this.urlCoroutine == null)
			StartCoroutine(ContactStart());
	}//func end

	/// <summary>
	/// Contactメソッド(ユーザー情報付き)
	/// </summary>
	private IEnumerator ContactStart(){
		//SE再生
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		// Waits until the dialog is dismissed; the choice is read from decideBtn afterwards.
		yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("Decide", contact_TEXT, "お問い合わせ確認", true, false));

		if(SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes"){

			string strUserId = string.Empty;
			// Each value is URL-escaped so spaces and symbols in device strings don't break the
			// query; a space becomes "+".
			string strModel = WWW.EscapeURL(SystemInfo.deviceModel);
			string strOs = WWW.EscapeURL(SystemInfo.operatingSystem);
			string strAppliVer= WWW.EscapeURL(CurrentBundleVersion.version);
			// The fragment starts with "&" and is appended to INQUIRY_URL as it is.
			string toiawase_data = "&entry_model=" + strModel + "&entry_os=" + strOs + "&entry_appli=" + strAppliVer + "&entry_id=" + strUserId;
			// The guard is checked again because urlCoroutine may have been set while the dialog
			// was open.
			if(this.urlCoroutine == null) {
				this.urlCoroutine = OpenURLStart(ServerAPI.INQUIRY_URL + toiawase_data);
				StartCoroutine(this.urlCoroutine);
			}
		} else {
			//SE再生
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
		}//else end
	}//func end

	/// <summary>
	/// UserPolicy
	/// </summary>
	//クリック開始時
	private void UserPolicy(){
		if(this.urlCoroutine == null){
			this.urlCoroutine = OpenURLStart(ServerAPI.KIYAKU_URL);
			StartCoroutine(this.urlCoroutine);
		}//if end
	}//func end

	/// <summary>
	/// Creditwindowへの遷移
	/// </summary>
	private void Credit(string windowNumber){
		SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("WindowChange", windowNumber);
	}//func end

	private void Copyright(string windowNumber){
		SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("WindowChange", windowNumber);
	}//func end

	private void DeviceProblem(){
		// On any other device model this does nothing.
		if (!string.IsNullOrEmpty (SingletonMonoBehaviour<CommonController>.Instance.deviceModel) && SingletonMonoBehaviour<CommonController>.Instance.deviceModel == "KYOCERA URBANO PROGRESSO") {
			GameObject tempObj = GameObject.Find("UIRoot/Windows");

			foreach (Transform child in tempObj.transform) 
			{
				if(child.name == "CreditWindow" || child.name == "CopyRightWindow"){
					child.GetComponent<UISprite>().SetDimensions(520,680);
				}
			}
		}
	}

	private void DataMigration(){
		// Both values come from labels in the migration form, and migration starts only when both
		// are non-empty.
		string idStr = GameObject.Find("UIRoot/Windows/MigrationForm/IdLabel").GetComponent<UILabel>().text;
		string passStr = GameObject.Find("UIRoot/Windows/MigrationForm/PassLabel").GetComponent<UILabel>().text;

		if(!string.IsNullOrEmpty(idStr) && !string.IsNullOrEmpty(passStr)){
			StartCoroutine(SingletonMonoBehaviour<ServerAPI>.Instance.DataMigrationRecieve(idStr, passStr));
		}
	}
	
	private void TransferCode(int windowNumber){
		// Needs a connection, both output labels and MainController; otherwise an error message is
		// shown instead.
		if(SingletonMonoBehaviour<ServerAPI>.Instance.isConnected && codeLabel != null && passwordLabe != null && SingletonMonoBehaviour<CommonController>.Instance.MainController != null){
			
			StartCoroutine(TransferCodeProcess(windowNumber));
			
		}else{
			StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", "通信エラーが発生しました。\nしばらく時間を空けてから\n再度お試しください。", "エラー", true, true));
		}
	}
	
	private IEnumerator TransferCodeProcess(int windowNumber){
		if(GetCodeReStart){
			SingletonMonoBehaviour<ServerAPI>.Instance.password = string.Empty;
			SingletonMonoBehaviour<ServerAPI>.Instance.relationCode = string.Empty;
		}
		
		// Success is judged afterwards: only when both the password and the relation code are
		// non-empty are the labels filled and the window changed. On failure nothing is shown.
		yield return StartCoroutine(SingletonMonoBehaviour<ServerAPI>.Instance.DataMigrationSend());
		
		if(!string.IsNullOrEmpty(SingletonMonoBehaviour<ServerAPI>.Instance.password) && !string.IsNullOrEmpty(SingletonMonoBehaviour<ServerAPI>.Instance.relationCode) ){
			codeLabel.text = SingletonMonoBehaviour<ServerAPI>.Instance.relationCode;
			passwordLabe.text = SingletonMonoBehaviour<ServerAPI>.Instance.password;
			SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("WindowChange", windowNumber.ToString());
		}
	}

	/// <summary>
	/// 公式サイトを開くメソッド
	/// </summary>
	public void pushCyButton(){
		// Ignored during a fade or while a window is open.
		if(SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading || SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive)return;

		if(this.urlCoroutine == null) {
			//urlオープン
			this.urlCoroutine = OpenURLStart(DORTEDOR_URL);
			StartCoroutine(urlCoroutine);

			// The achievement is completed on the tap, before the page opens.
			SingletonMonoBehaviour<AchieveManager>.Instance.CompleteAchievement("DORTEDOR");
		}
	}//func end
	
	/// <summary>
	/// ファンサイトを開くメソッド
	/// </summary>
	public void pushChoButton(){
		if(SingletonMonoBehaviour<CommonController>.Instance.windowController.fade.Fading || SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive)return;

		if(this.urlCoroutine == null) {
			//urlオープン
			this.urlCoroutine = OpenURLStart(GARVEVIK_URL);
			StartCoroutine(urlCoroutine);

			SingletonMonoBehaviour<AchieveManager>.Instance.CompleteAchievement("GARVEVIK");
		}
	}//func end
	
	/// <summary>
	/// urlを開くメソッド
	/// </summary>
	private IEnumerator OpenURLStart(string getURL){

		//SE再生
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		
		// The delay lets the tap sound play before the external page opens.
		yield return new WaitForSeconds(0.3f);

		Application.OpenURL(getURL);

		this.urlCoroutine = null;
	}//func end

    /// <summary>
    /// Sns投稿のデリゲートオブジェクト
    /// </summary>
    private delegate void SNSShareDelegate();

    /// <summary>
    /// 画像が生成されるのを待ってから指定された処理を実行するコルーチン
    /// </summary>
    /// <param name="action">生成された画像パスを利用して行う処理</param>
    /// <param name="filePath">待機する対象となる画像のパス</param>
    private IEnumerator ExecuteImageShare(SNSShareDelegate action, string filePath)
    {
        // Polls once per frame; if the file never appears, the action never runs.
        while (!File.Exists(filePath))
        {
            yield return null;
        }

        action();
    }

	/// <summary>
	/// スクリーンショット画像の名前（日時付）生成
	/// ※必ず画面表示着手前に実行してキャプチャ画像パスを生成すること
	/// パス = Application.persistentDataPath + "/" + ScreenshotImageName;
	/// </summary>
	/// <param name="baseName">ファイル名（拡張子なし）</param>
	/// <param name="extension">ファイル拡張子</param>
	private string GetScreenshotImageName(string baseName, string extension) {
		// The time stamp has one-second resolution, so two captures in the same second get the
		// same name.
		string timeStamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");
		return baseName + "_" + timeStamp + "." + extension;
	}

	/// <summary>
	/// 動画共有メソッド
	/// </summary>
	private void StartRecording(){
		// Sets isRecorded so ShareVideo knows a clip exists.
		if(!Kamcord.IsRecording()){
			Kamcord.StartRecording ();
			SingletonMonoBehaviour<CommonController>.Instance.isRecorded = true;
		}
	}//func end

	private void StopRecording(){
		if(Kamcord.IsRecording()){
			Kamcord.StopRecording ();
		}
	}//func end
	
	private void ShareVideo(){

		// If recording is not available, a message is shown instead, guarded by urlCoroutine.
		if (!Kamcord.IsEnabled()) {
			if(this.urlCoroutine == null){
				this.urlCoroutine = UnsupporteShareVideo();
				StartCoroutine(this.urlCoroutine);
			}
			return;
		}

		// If a clip was recorded, recording stops, settings are applied and the share view opens;
		// otherwise only the watch view opens.
		if (SingletonMonoBehaviour<CommonController>.Instance.isRecorded) {
			StopRecording();
			SingletonMonoBehaviour<CommonController>.Instance.KamcordSetting(string.Empty);
			Kamcord.ShowView();
		} else {
			Kamcord.ShowWatchView();
		}
	}

	private void ViewVideo(){
		Kamcord.ShowWatchView();
	}

	private IEnumerator UnsupporteShareVideo() {
		// Window 0 is closed while the message is shown and reopened after it is dismissed.
		SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing(0, false, true, false);

		yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", "お使いの端末は動画共有に\n対応しておりません。", "動画共有", true, true));

		this.urlCoroutine = null;
		SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening(0, false, true, false);
		
	}//func end
}//Script class end
