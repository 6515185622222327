/*
 * Drives an ad plugin's conversion and session reporting and holds its banner, popup and icon
 * views. initializeWindow sends a conversion when one is needed and, once isConversion is true,
 * sends a session and sets ready. ShowPromise and ShowAdPopup call initializeWindow while not
 * ready and show ads only after ready becomes true. HidePromise removes every held view, stops a
 * pending banner coroutine and clears ready, so the next show call initializes again.
 */
using UnityEngine;
using System.Collections;					// IEnumerator用

public class OmotenashiController : MonoBehaviour {

	private AdViewPromise AdViewPromise;	//表示した広告
	private AdViewPromise AdViewPopUp;
	private AdViewPromise AdViewIcon;

	public bool autoSize;

	/// <summary>
	/// Handle of the pending ShowAdProcess, kept so it can be stopped before a new one starts or on
	/// hide.
	/// </summary>
	private IEnumerator ShowAdCoroutine;

	public bool isConversion;

	private bool ready;

	void Start () {
	}
	
	public void SendConversion() {

		// Without a user id nothing is sent and isConversion stays false.
		if (string.IsNullOrEmpty (DataManager.user_id))
			return;

		//コンバージョン送信
		OmotePlugin.SendConversion (DataManager.uuid);
		isConversion = true;
	}

	//匿名な状態で起動していたら実行
	public void initializeWindow() {
		if (string.IsNullOrEmpty (DataManager.user_id))
			return;
		// ready stays false unless the session is sent below.
		ready = false;

		//--- コンバージョン・セッション -------------------------------------------------------------------------
		if (!isConversion || string.IsNullOrEmpty(OmotePlugin.GetInstallId()))
		{
			//匿名でも送信しコンバージョンを実行
			SendConversion ();
		}

		//コンバージョン送信済だったら以降実行
		if (isConversion) {
			//セッション送信
			OmotePlugin.SendSession ();
			ready = true;
		}
	}


	//広告削除
	public void HidePromise() {
		if (this.AdViewPromise != null) {
			this.AdViewPromise.Remove();
			this.AdViewPromise = null;
		}
		if (AdViewPopUp != null) {
			AdViewPopUp.Remove ();
			AdViewPopUp = null;
		}
		if (AdViewIcon != null) {
			AdViewIcon.Remove ();
			AdViewIcon = null;
		}
		// A banner still waiting in ShowAdProcess would appear after this hide.
		if(ShowAdCoroutine != null) {
			StopCoroutine(ShowAdCoroutine);
			ShowAdCoroutine = null;
		}
		ready = false;
	}


	//広告表示開始前に事前描画
	public void ShowPromise() {
		if(ready) {
			if (this.AdViewPromise != null) {
				// HidePromise also clears ready, but the new banner coroutine is still started
				// because this branch is already taken.
				HidePromise ();
			}
			
			if(ShowAdCoroutine != null)
				StopCoroutine(ShowAdCoroutine);
			
			// 広告表示
			ShowAdCoroutine = ShowAdProcess();
			StartCoroutine(ShowAdCoroutine);
		}
		else {
			// 初期化処理
			initializeWindow();
			if(ready) {
				// 広告表示
				if(ShowAdCoroutine != null)
					StopCoroutine(ShowAdCoroutine);
				
				ShowAdCoroutine = ShowAdProcess();
				StartCoroutine(ShowAdCoroutine);
			}
		}
	}

	public void ShowAdPopup() {
		if (ready) {
			if (AdViewPopUp != null) {
				// Only the shown popup is removed, so the check below shows it again.
				AdViewPopUp.Remove ();
				AdViewPopUp = null;
			}
		} else {
			initializeWindow();
		}

		if (ready) {
			if (AdViewPopUp == null) {
				AdViewPopUp = OmotePlugin.ShowAdAutoSize ("POPUP", "", 1, 1);
			}
		}

	}

	//広告表示処理
	private IEnumerator ShowAdProcess() {
		int AD_id = 3;
		string type = "BANNER";
		string position = "TOP";
		int size = 1;
		yield return new WaitForSeconds(1);
		
		//広告ビューの生成処理
		if (this.AdViewPromise == null) {
			// The banner goes to the top by default; the Quest and Tutorial scenes move it to the
			// bottom with a different ad id.
			if(Application.loadedLevelName == "Quest" || Application.loadedLevelName == "Tutorial"){
				type = "BANNER";
				position = "BOTTOM";
				AD_id = 2;
				size = 1;
			}
			
			if (autoSize) {
				this.AdViewPromise = OmotePlugin.ShowAdAutoSize(type,position,AD_id,size);	//スマートバナー
			}
			else {
				this.AdViewPromise = OmotePlugin.ShowAd(type,position,AD_id,size);
			}
		}
	}

	/// <summary>
	/// 広告ビューの高さを取得
	/// </summary>
	/// <returns>広告ビューの高さ</returns>
	public int getAdHeight() {
		int height = 0;

		// The height comes straight from the plugin; none of the views held here are consulted.
		height = OmotePlugin.GetAdHeight ();

		return height;
	}
}
