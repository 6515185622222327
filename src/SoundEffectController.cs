/*
 * Keeps one sound-effect player alive across scenes. At Start it instantiates every prefab in
 * CommonSEList, CurrentSEList and JingleList as a child and indexes its AudioSource by prefab
 * name, together with that source's starting volume. Each play method looks a sound up by name,
 * sets its volume to the stored value times currentVolume, and does nothing when seEnable is false
 * or CommonController reports manner mode without headphones. Jingles are tracked one at a time
 * through JinglePlayName and two coroutine references, which JinglePlay and JingleStop stop and
 * replace, asking the music controller to duck BGM or restore it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundEffectController : SingletonMonoBehaviour< SoundEffectController >  {

	/*-------------------------------------------------------------------------------

	システム共通SE用初期化セクション

	-------------------------------------------------------------------------------*/
	public class audioData{
		public AudioSource audioSource;
		/// <summary>
		/// Volume the prefab's source had when registered. Playback uses it times currentVolume,
		/// e.g. 0.8 × 0.5 = 0.4.
		/// </summary>
		public float initVolume = 1;
	}
	
	public List<GameObject> CommonSEList = new List<GameObject>();
	public List<GameObject> CurrentSEList = new List<GameObject>();
	
	public Dictionary<string, audioData> SeDictionary = new Dictionary<string, audioData>();
	
	public List<GameObject> JingleList = new List<GameObject>();
	public Dictionary<string, audioData> JingleDictionary = new Dictionary<string, audioData>();
	
	public float currentVolume = 1;
	public float fadeHISpeed = 0.3f;
	
private	string JinglePlayName;	
	
private	IEnumerator SeLoopPlayCoroutine;
private	IEnumerator JinglePlayCoroutine;
private	IEnumerator JingleStopCoroutine;

private bool SeLoopStop;

public bool seReady;
public bool seEnable = true;
public void Awake()
{
	// A second instance destroys its own GameObject, so only the singleton instance survives and
	// is carried across scene loads.
	if ( this != SingletonMonoBehaviour< SoundEffectController >.Instance )
	{
		Destroy( this.gameObject );
		return;
	}
	
	DontDestroyOnLoad( this.gameObject );
}

	private void Start()
	{
		seReady = false;
		GameObject obj = null;
		
		AudioSource source = null;

		// Iterating from the end registers the highest-index entry when names repeat, though every
		// non-null prefab is still instantiated. Only prefabs with an AudioSource are registered.
		// Common sounds are handled first, so they win over chapter sounds with the same name.
		for(int i = CommonSEList.Count -1 ; i >= 0 ; --i)
		{
			if(CommonSEList[i]  != null)
			{
				obj = Instantiate(CommonSEList[i]) as GameObject;

				obj.name = CommonSEList[i].name;

				obj.transform.parent = this.transform;
			
				source = obj.GetComponent<AudioSource>();
				if(source != null){
					if(!SeDictionary.ContainsKey(CommonSEList[i].name)){
						SeDictionary.Add(
							CommonSEList[i].name,
							new audioData(){
								initVolume = source.volume,
								audioSource = source
							});
					}
				}
			}
		}
		
		for(int i = CurrentSEList.Count -1 ; i >= 0 ; --i)
		{
			if(CurrentSEList[i]  != null)
			{
				obj = Instantiate(CurrentSEList[i]) as GameObject;

				obj.name = CurrentSEList[i].name;

				obj.transform.parent = this.transform;
			
				source = obj.GetComponent<AudioSource>();
				if(source != null){
					if(!SeDictionary.ContainsKey(CurrentSEList[i].name)){
						SeDictionary.Add(
							CurrentSEList[i].name,
							new audioData(){initVolume = source.volume,audioSource = source
							});
					}
				}
			}
		}
		
		// Jingles have their own dictionary, so a jingle may share a name with an SE.
		for(int i = JingleList.Count -1 ; i >= 0 ; --i)
		{
			if(JingleList[i]  != null)
			{
				obj = Instantiate(JingleList[i]) as GameObject;
				
				obj.name = JingleList[i].name;
				
				obj.transform.parent = this.transform;
				
				source = obj.GetComponent<AudioSource>();
				if(source != null){
					if(!JingleDictionary.ContainsKey(JingleList[i].name)){
						JingleDictionary.Add(
							JingleList[i].name,
							new audioData(){initVolume = source.volume,audioSource = source
							});
					}
				}
			}
	
		}
		seReady = true;
	}

	/// <summary>
	/// A value at or below zero both mutes and disables every play method, and a positive value
	/// re-enables them. Sources keep their current volume until a play method next sets it.
	/// </summary>
	public void ChangeVolume(float volume){
		if(volume > 0){
			currentVolume = volume;
			seEnable = true;
		}else{
			currentVolume = 0f;
			seEnable = false;
		}
	}
	/* 共通SE演奏用メソッド */
	public void CommonSePlay(string seName){
		// && binds tighter than ||, so this reads: disabled, or in manner mode without headphones.
		if(!seEnable || SingletonMonoBehaviour<CommonController>.Instance.isMannerMode && !SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
			return;
		}
		
		if(SeDictionary.ContainsKey(seName)){
			SeDictionary[seName].audioSource.volume = SeDictionary[seName].initVolume * currentVolume;
			SeDictionary[seName].audioSource.Play();
		}else{
			Garvevik.Debug.Log("Se NOTFound :" + seName);
		}
	}
	
	public void CommonSeLoopPlay(string seName, float span, int maxNum){
		if(!seEnable || SingletonMonoBehaviour<CommonController>.Instance.isMannerMode && !SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
			return;
		}
		
		if(SeDictionary.ContainsKey(seName)){
			// Only one loop is tracked; starting a new one stops the previous coroutine.
			if(SeLoopPlayCoroutine != null){
				StopCoroutine(SeLoopPlayCoroutine);
			}
			
			SeDictionary[seName].audioSource.volume = SeDictionary[seName].initVolume * currentVolume;

			// E.g. span 0.2 and maxNum 5 play at 0, 0.2, 0.4, 0.6 and 0.8 s, then stop the source
			// after the last wait, near 1.0 s.
			SeLoopPlayCoroutine = CommonSeLoopProcess(seName, span, maxNum);
			SeLoopStop = false;
			StartCoroutine(SeLoopPlayCoroutine);

		}else{
			Garvevik.Debug.Log("Se NOTFound :" + seName);
		}
	}
	
	private IEnumerator CommonSeLoopProcess(string seName, float span ,int maxNum){
		while(maxNum > 0){
			// Checked once per iteration, so a stop request takes effect after the current wait.
			if(SeLoopStop){
				break;
			}
			
			SeDictionary[seName].audioSource.Play();

			maxNum--;
			
			if(span > 0){
				yield return new WaitForSeconds(span);
			}else{
				yield return 0;
			}
		}
		
		// Reached after maxNum plays or a stop request; clearing the reference marks that no loop
		// is running.
		SeDictionary[seName].audioSource.Stop();
		SeLoopPlayCoroutine = null;
		SeLoopStop = false;

	}
	
	public void CommonSeLoopStop(){
		SeLoopStop = true;
	}
	
	/* 章ごとのSE演奏用メソッド */
	public void CurrentSePlay(string seName){
		// Uses the same gate and the same SeDictionary as CommonSePlay, which holds both common
		// and chapter sounds.
		if(!seEnable || SingletonMonoBehaviour<CommonController>.Instance.isMannerMode && !SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
			return;
		}
		
		if(SeDictionary.ContainsKey(seName)){
			SeDictionary[seName].audioSource.volume = SeDictionary[seName].initVolume * currentVolume;
			SeDictionary[seName].audioSource.Play();
		}else{
			Garvevik.Debug.Log("Se NOTFound :" + seName);
}
	}
	
		/* ジングル再生用メソッド */
	public void JinglePlay(string seName, float fadeTime ,float fadeOUT ,float fadeIN ,float volume, float delay){
		if(!seEnable || SingletonMonoBehaviour<CommonController>.Instance.isMannerMode && !SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone){
			return;
		}
		
		if(JingleDictionary.ContainsKey(seName)){
			/* 前回のジングル再生が存在するならば */
			if(JinglePlayCoroutine != null){
				/* 終了用コルーチンが存在するならば */
				if(JingleStopCoroutine != null){
					/* 終了用コルーチンは停止 */
					StopCoroutine(JingleStopCoroutine);
				}
				
				/* 前回のサウンドが演奏されているならば */
				if(JinglePlayName != seName){
					/* 前回のジングルを即終了させるために下記設定 */
					delay = fadeHISpeed;
					// A different jingle is faded out over fadeHISpeed, and the new one is held
					// back by that same time in place of the caller's delay. E.g. with 0.3, the
					// new jingle starts about 0.3 s later.
					JingleStopCoroutine = JingleStopProcess(JinglePlayName, fadeHISpeed);
					StartCoroutine(JingleStopCoroutine);
					StopCoroutine(JinglePlayCoroutine);
				}
			}

			// Lets later calls tell which jingle the coroutine references belong to.
			JinglePlayName = seName;
			
			JinglePlayCoroutine = JinglePlayProcess(seName, fadeTime, fadeOUT, fadeIN, volume ,delay);
			StartCoroutine(JinglePlayCoroutine);
		}
	}
	
	/* ジングル終了用メソッド */
	public void JingleStop(string seName, float fadeTime){
		// Acts only while the named jingle is playing. The play coroutine is stopped only if it
		// belongs to this name, while a running fade-out is replaced in any case.
		if(JingleDictionary.ContainsKey(seName)){
			if(JingleDictionary[seName].audioSource.isPlaying){
				if(JinglePlayCoroutine != null && JinglePlayName == seName){
					StopCoroutine(JinglePlayCoroutine);
					JinglePlayCoroutine = null;
					// The stopped coroutine never reaches its end, so the ducking is released here.
					if(SingletonMonoBehaviour<CommonController>.Instance.musicController != null){
						SingletonMonoBehaviour<CommonController>.Instance.musicController.duckingStart(false,fadeTime,0f,0f);
					}
				}
				
				if(JingleStopCoroutine != null){
					StopCoroutine(JingleStopCoroutine);
				}
				
				JingleStopCoroutine = JingleStopProcess(seName, fadeTime);
				StartCoroutine(JingleStopCoroutine);
				
			}
		}
	}
	
	private IEnumerator JinglePlayProcess(string seName, float fadeTime, float fadeOUT, float fadeIN, float volume ,float delay){
		// Fixed when the coroutine starts, so a later ChangeVolume does not alter this jingle.
		float targetVolume = JingleDictionary[seName].initVolume * currentVolume;

		/* もし、ゲーム内BGMの管理コントローラーが存在するならば */
		if(SingletonMonoBehaviour<CommonController>.Instance.musicController != null){
			/* ダッキング処理開始 */
			SingletonMonoBehaviour<CommonController>.Instance.musicController.duckingStart(true,fadeIN,fadeOUT,volume);
		}
		
		// The countdown uses RealTime.deltaTime, whereas the fade-out in JingleStopProcess uses
		// Time.deltaTime.
		if(delay > 0){
			while(delay > 0){
				delay -= RealTime.deltaTime;
				yield return 0;
			}
		}
		
		if(fadeTime > 0){
			float time = 0;
			float fadeVolume = 0f;
			JingleDictionary[seName].audioSource.volume = 0f;
			JingleDictionary[seName].audioSource.Play();

			while(time <= fadeTime){
				// Each frame moves the level a growing fraction t = time/fadeTime toward the
				// target, so the first frame (t = 0) stays silent. Once time passes fadeTime, the
				// level is set exactly to the target.
				fadeVolume = Mathf.Lerp(fadeVolume, targetVolume, time/fadeTime);
				
				JingleDictionary[seName].audioSource.volume = fadeVolume;
				time += RealTime.deltaTime;
				yield return 0;
			}
			JingleDictionary[seName].audioSource.volume = targetVolume;
		}else{
			JingleDictionary[seName].audioSource.volume = targetVolume;
			JingleDictionary[seName].audioSource.Play();
		}
		
		/* 再生が終わるまで待機 */
		while(JingleDictionary[seName].audioSource.isPlaying){
			yield return 0;
		}
		//自然再生終了時のみ
		/* もし、ゲーム内BGMの管理コントローラーが存在するならば */
		if(SingletonMonoBehaviour<CommonController>.Instance.musicController != null){
			/* ダッキング処理終了 */
			SingletonMonoBehaviour<CommonController>.Instance.musicController.duckingStart(false,fadeIN,fadeOUT,volume);
		}
	
		// Clearing the reference makes isJinlePlay report false after a natural finish.
		JinglePlayCoroutine = null;
		/* 鳴らし終わった(ループ再生ではない)ならば停止 */
		JingleDictionary[seName].audioSource.Stop();

	}
	
	private IEnumerator JingleStopProcess(string seName, float fadeTime){
		// Fades out at a steady rate from the current level, e.g. 0.6 over fadeTime 0.3 drops 2
		// per second and reaches zero after about 0.3 s.
		float decVolume = JingleDictionary[seName].audioSource.volume / fadeTime;
		
		while(JingleDictionary[seName].audioSource.volume > 0){
			JingleDictionary[seName].audioSource.volume -= decVolume * Time.deltaTime;
			yield return 0;
		}
		
		JingleStopCoroutine = null;

		JingleDictionary[seName].audioSource.Stop();
	}
	
	public bool isJinlePlay(){
		// True from JinglePlay until the jingle ends by itself or JingleStop stops its coroutine;
		// a running fade-out does not count.
		if(JinglePlayCoroutine != null){
			return true;
		}
		return false;
	}

}
