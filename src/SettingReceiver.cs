/*
 * Drives a sound settings panel. On enable it fills any unassigned UI references by child path,
 * then waits until CommonController is ready and copies the saved mute flags, volumes and
 * manner-mode state into sprites, labels and sliders. After that, setBGM and setSE round slider
 * input to tenths, store it in CommonController's settingData and pass it to the music and
 * sound-effect controllers. When a volume crosses zero they flip the matching mute flag through
 * enableBGM or enableSE. MuteSetting starts a coroutine that toggles manner mode. Every change
 * raises CommonController's saveSetting flag, and Ready holds off all handlers until setup
 * finishes.
 */
using UnityEngine;
using System.Collections;

public class SettingReceiver : MonoBehaviour
{
	/* 音量制限と現在の値を渡す宛先 */
	[SerializeField] private UISlider BGMSlider;
	[SerializeField] private UISlider SESlider;

	/* ミュートOFF時の表示用スプライトの取得 */
	[SerializeField] private UISprite BGMEnable;
	[SerializeField] private UISprite SEEnable;

	/* ミュートON/OFF文字列の取得 */
	[SerializeField] private UILabel BGMEnableLabel;
	[SerializeField] private UILabel SEEnableLabel;

	/* 消音の変更ボタン登録 */
	[SerializeField] private GameObject MannerSetting;
	/* 消音のON/OFFスプライトの取得 */
	[SerializeField] private UISprite MannerEnable;
	/* 消音のON/OFF文字列の取得 */
	[SerializeField] private UILabel MannerEnableLabel;
	[SerializeField] private GameObject notice;

	/// <summary>
	/// Becomes true only at the end of initializeSetting and is never cleared in this class, so
	/// re-enabling the panel does not rerun setup. setBGM, setSE, enableBGM and enableSE do nothing
	/// while it is false.
	/// </summary>
	public bool Ready = false;

	private void OnEnable()
	{

/* 初回起動時に各所の値などを再設定 */
		if(BGMSlider == null){
			// Each lookup runs only when the inspector slot is empty, so assigned references are
			// kept and unassigned ones rely on the child hierarchy matching these paths.
			BGMSlider = transform.FindChild("BGM/BGMSlider").GetComponent<UISlider>();
		}

		if(SESlider == null){
			SESlider = transform.FindChild("SE/SESlider").GetComponent<UISlider>();
		}

		if(BGMEnable == null){
			BGMEnable = transform.FindChild("BGM/ON").GetComponent<UISprite>();
		}

		if(SEEnable == null){
			SEEnable = transform.FindChild("SE/ON").GetComponent<UISprite>();
		}

		if(BGMEnableLabel == null){
			BGMEnableLabel = transform.FindChild("BGM/ON/NOLabel").GetComponent<UILabel>();
		}

		if(SEEnableLabel == null){
			SEEnableLabel = transform.FindChild("SE/ON/NOLabel").GetComponent<UILabel>();
		}

		if(MannerSetting == null){
		}

		if(MannerEnable == null){
		}

		if(MannerEnableLabel == null){
		}

		if(notice == null){
			notice = transform.FindChild("Info").gameObject;
		}

		// Deactivating the GameObject before setup finishes stops this coroutine, and the next
		// OnEnable starts it again because Ready is still false.
		if(!Ready){
			StartCoroutine(initializeSetting());
		}
	}

	//各所のセッティングを開始時点に同期させるメソッド
	private IEnumerator initializeSetting()
	{
		// Polls once per frame, because everything below reads CommonController's settingData and
		// controllers.
		while(!SingletonMonoBehaviour<CommonController>.Instance.commonReady)
		{
			yield return 0;
		}
	
		/* 消音機能がオフならば下記演出はスキップ */
		if(!SingletonMonoBehaviour<CommonController>.Instance.CheckMannerEnable){
			// The manner sprite and label are written only when the manner button is assigned,
			// while the notice is shown exactly when CheckMannerEnable is true.
			if(MannerSetting != null)
			{
				MannerEnable.spriteName = "btn4_no";
				MannerEnableLabel.text = "OFF";
			}
			notice.SetActive(false);
		}else{
			notice.SetActive(true);
		}

/* BGMがミュート状態だったら */
		if(!SingletonMonoBehaviour<CommonController>.Instance.settingData.music)
		{
			// Only the muted state is written, so when music is on the sprite and label keep what
			// the scene shows. Playback is paused to match the saved flag.
			BGMEnable.spriteName = "btn4_no";
			BGMEnableLabel.text = "OFF";
			SingletonMonoBehaviour<CommonController>.Instance.musicController.musicPause();
		}

		/* SEがミュート状態だったら */
		if(!SingletonMonoBehaviour<CommonController>.Instance.settingData.se)
		{
			SEEnable.spriteName = "btn4_no";
			SEEnableLabel.text = "OFF";
		}

		/* 値を宛先に送る */
		if(BGMSlider != null){
			// setBGM and setSE store the rounded slider value directly, so the stored volumes and
			// the slider values share one scale.
			BGMSlider.value = SingletonMonoBehaviour<CommonController>.Instance.settingData.musicVolume;
		}

		if(SESlider != null){
			SESlider.value = SingletonMonoBehaviour<CommonController>.Instance.settingData.seVolume;
		}

		// 一応thumb再紐づけ
		foreach(Transform child in BGMSlider.transform)
		{
			// The first direct child named VolumeBtn becomes the thumb; if there is none, the
			// thumb is left unchanged.
			if(child.name == "VolumeBtn")
			{
				BGMSlider.thumb = child;
				break;
			}
		}

		foreach(Transform child in SESlider.transform)
		{
			if(child.name == "VolumeBtn")
			{
				SESlider.thumb = child;
				break;
			}
		}

		// Set last, so the handlers below cannot act on a half-synchronised panel.
		Ready = true;
	}

	/* BGM音量設定 */
	public void setBGM(float value)
	{
		if(Ready && BGMSlider != null)
		{
			// Snaps input to tenths, e.g. 0.46 → 4.6 → 5 → 0.5. The check below then ignores drags
			// that stay inside one step, such as from 0.46 to 0.48.
			float newSetting = Mathf.Round(value*10)/10;
	
			if(newSetting != SingletonMonoBehaviour<CommonController>.Instance.settingData.musicVolume)
			{
				SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
				
				// enableBGM toggles the flag rather than setting it, so it is called only when the
				// volume crosses zero against the current state. It reads the old flag and, when
				// turning on, applies the old stored volume, which the ChangeVolume call below
				// then replaces with the new one.
				if(newSetting > 0 && !SingletonMonoBehaviour<CommonController>.Instance.settingData.music){
					enableBGM();
				}else if(newSetting == 0 && SingletonMonoBehaviour<CommonController>.Instance.settingData.music){
					enableBGM();
				}
				
				SingletonMonoBehaviour<CommonController>.Instance.settingData.musicVolume = newSetting;
				// The controller gets the raw slider value, while settingData keeps the rounded
				// one.
				SingletonMonoBehaviour<CommonController>.Instance.musicController.ChangeVolume(value);

/* 音量が0以上、かつBGMを流してもいい状態ならば */
				if(newSetting > 0 && SingletonMonoBehaviour<CommonController>.Instance.settingData.music){
						/* マナーモード以外か、またはマナーモード中かつヘッドホン接続されているならば */
						if(!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone)
						{
							/* BGMを再生する */
							SingletonMonoBehaviour<CommonController>.Instance.musicController.musicPlay();
						}
				}

			}
		}
	}

	/* SE音量設定 */
	public void setSE(float value)
	{
		if(Ready && SESlider != null)
		{
			// Rounded to tenths as in setBGM.
			float newSetting = Mathf.Round(value*10)/10;

			if(newSetting != SingletonMonoBehaviour<CommonController>.Instance.settingData.seVolume)
			{
				SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
				
				// enableSE plays its own tap when turning on, so the tap in the else branch plays
				// only for changes that keep the mute state.
				if(newSetting > 0 && !SingletonMonoBehaviour<CommonController>.Instance.settingData.se){
					enableSE();
				}else if(newSetting == 0 && SingletonMonoBehaviour<CommonController>.Instance.settingData.se){
					enableSE();
				}else{	
				/* マナーモードならば音は鳴らさない */
					if(!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone)
					{
						// Plays before ChangeVolume below, so it is heard at the previous volume
						// level.
						SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
					}
				}
				SingletonMonoBehaviour<CommonController>.Instance.settingData.seVolume = newSetting;
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.ChangeVolume(value);
			}
		}
	}

	/* BGMのミュートON/OFF切り替え */
	private void enableBGM()
	{
		if(Ready)
		{
			// settingValue is the inverse of the saved flag, so each call toggles music.
			bool settingValue = true;
			if(SingletonMonoBehaviour<CommonController>.Instance.settingData.music)
			{
				settingValue = false;
			}

			if(settingValue)
			{
				BGMEnable.spriteName = "btn4_02";
				BGMEnableLabel.text = "ON";
			/* マナーモードじゃない時は流す */
					if(!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
						// Under manner mode without headphones, music stays silent and musicEnable
						// is set false, but the saved flag below still becomes true.
						SingletonMonoBehaviour<CommonController>.Instance.musicController.ChangeVolume(SingletonMonoBehaviour<CommonController>.Instance.settingData.musicVolume);
						SingletonMonoBehaviour<CommonController>.Instance.musicController.musicPlay();
					}else{
						SingletonMonoBehaviour<CommonController>.Instance.musicController.musicEnable = false;
					}
			}
			else
			{
				BGMEnable.spriteName = "btn4_no";
				BGMEnableLabel.text = "OFF";
				SingletonMonoBehaviour<CommonController>.Instance.musicController.musicPause();
				SingletonMonoBehaviour<CommonController>.Instance.musicController.musicEnable = false;
			}

			SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
			SingletonMonoBehaviour<CommonController>.Instance.settingData.music = settingValue;

			/* マナーモード以外か、またはマナーモード中かつヘッドホン接続されているならば */
			if(!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone)
			{
				// The tap plays in both directions; CommonSePlay also applies this same
				// manner-mode test itself.
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
			}
		}
	}

/* SEのミュートON/OFF切り替え */
	private void enableSE()
	{
		if(Ready)
		{
			// Toggles settingData.se the same way enableBGM toggles music.
			bool settingValue = true;
			if(SingletonMonoBehaviour<CommonController>.Instance.settingData.se)
			{
				settingValue = false;
			}

			if(settingValue)
			{
				SEEnable.spriteName = "btn4_02";
				SEEnableLabel.text = "ON";
/* マナーモードじゃないか、ヘッドホン接続されていれば音を流してスタート */
				if(!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
					// seEnable is the flag CommonSePlay checks, so it must be true before the tap.
					// Under manner mode without headphones it stays false even though the saved
					// flag becomes true.
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.seEnable = true;
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
				}else{
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.seEnable = false;
				}
			}
			else
			{
				SEEnable.spriteName = "btn4_no";
				SEEnableLabel.text = "OFF";
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.seEnable = false;
			}

			SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
			SingletonMonoBehaviour<CommonController>.Instance.settingData.se = settingValue;
		}
	}

	private void MuteSetting()
	{
		// Returns without effect when no manner button is assigned, when the window controller is
		// waiting for input, or when its ActiveWindowNumber is not 1.
		if(MannerSetting == null || SingletonMonoBehaviour<CommonController>.Instance.windowController.WaitInput || SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 1){
			return;
		}
		
		StartCoroutine(MuteSettingStart());
	}
	
	private IEnumerator MuteSettingStart()
	{
		// Turning the feature off needs confirmation in a Decide dialog; turning it on happens at
		// once.
		if(SingletonMonoBehaviour<CommonController>.Instance.CheckMannerEnable){
			/* 消音がONだった場合 */
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
							
			string labelText = "[675442]消音の設定を[ff7a03]OFF[-]します。\n\nマナーモード中でもゲーム音が鳴りますのでご注意ください。（[d88080]※一部の端末は本設定に対応しておりません。[-]）\n\n変更してよろしいですか？";
	
			// Waits for the dialog coroutine to finish, then reads the answer from decideBtn;
			// anything other than "yes" counts as cancel.
			yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("Decide", labelText, "変更確認", false, true));
	
			if(SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn == "yes")
			{
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
				
				MannerEnable.spriteName = "btn4_no";
				MannerEnableLabel.text = "OFF";
				// CheckMannerEnable is the live value and settingData.MannerON the saved copy, so
				// both change together with saveSetting.
				SingletonMonoBehaviour<CommonController>.Instance.CheckMannerEnable = false;
				notice.SetActive(false);
				SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
				SingletonMonoBehaviour<CommonController>.Instance.settingData.MannerON = false;
			}
			else
			{
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_cancel1");
				// On cancel nothing is changed.
				yield break;
			}
		}
		else
		{
			MannerEnable.spriteName = "btn4_02";
			MannerEnableLabel.text = "ON";
			SingletonMonoBehaviour<CommonController>.Instance.CheckMannerEnable = true;
			if(!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
			}
			notice.SetActive(true);
			SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
			SingletonMonoBehaviour<CommonController>.Instance.settingData.MannerON = true;
		}
		yield return 0;
	}
}
