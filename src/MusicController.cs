/*
 * Plays background music through one AudioSource, using MusicList to map an index to a clip and
 * its base volume. Most target volumes are initVolume times currentVolume, while ChangeVolume and
 * VolumeHalf use a fixed 0.4 base. Fades share one slot, fadeCoroutine, plus the fading flag. Each
 * fade starter stops the running fade first, because a fade that begins while fading is set exits
 * without changing anything. changeMusicStart runs a fade-out and then a fade-in, polling fading
 * between them. Focus loss pauses the music, and regaining focus resumes it after a delay.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MusicController : MonoBehaviour
{
	public AudioSource musicAudioSource;
	public bool musicReady = false;

	public bool fading;
	private IEnumerator fadeCoroutine;
	private IEnumerator changeCoroutine;
	/// <summary>
	/// User volume factor; 0 also clears musicEnable.
	/// </summary>
	public float currentVolume = 1f;
	public float fadeHISpeed = 0.3f;
	public bool musicEnable = true;
	public float duckingValue = 0.6f;

	public List<audioData> MusicList = new List<audioData>();
	
	[System.Serializable]
	public class audioData
	{
		public AudioClip audioSource;
		/// <summary>
		/// Per-clip base level that fades multiply by currentVolume.
		/// </summary>
		public float initVolume = 0.4f;
	}

	private void Start()
	{
		if (null == musicAudioSource)
		{
			musicAudioSource = gameObject.GetComponent<AudioSource>();	
		}

		musicReady = true;
	}

	private void OnApplicationFocus(bool focusStatus)
	{
		if (focusStatus)
		{
			// Resumes after 0.5 s unless manner mode is on without headphones. musicPlay itself
			// does nothing when music is disabled or already playing.
			if (!SingletonMonoBehaviour<CommonController>.Instance.isMannerMode || SingletonMonoBehaviour<CommonController>.Instance.isHeadPhone)
			{
				Invoke("musicPlay", 0.5f);
			}
		}
		else
		{
			musicPause();
			Garvevik.Debug.Log("musicPause");
		}
	}

	public void ChangeVolume(float volume)
	{
		if (0f < volume)
		{
			currentVolume = volume;
			musicEnable = true;
		}
		else
		{
			currentVolume = 0f;
			musicEnable = false;
			musicPause();
		}
		// For example, volume 0.5 gives a source volume of 0.4*0.5 = 0.2. A value of 0 or below
		// pauses the music and blocks later plays.
		musicAudioSource.volume = 0.4f * currentVolume;
	}

	public void VolumeHalf(bool halfON)
	{
		if (0f < currentVolume)
		{
			if (halfON)
			{
				// Halves the fixed base. When currentVolume is 0, nothing changes.
				musicAudioSource.volume = 0.2f * currentVolume;
			}
			else
			{
				musicAudioSource.volume = 0.4f * currentVolume;
			}
		}
	}

	
	public void musicPlay()
	{
		if (musicEnable && !musicAudioSource.isPlaying)
		{
			Garvevik.Debug.Log("musicPlay");
			musicAudioSource.Play();
		}		
	}

	public void musicPause()
	{
		if (musicAudioSource.isPlaying)
		{
			Garvevik.Debug.Log("musicPause");
			musicAudioSource.Pause();
		}
	}

	public void duckingStart(bool start, float fadeINTime, float fadeOutTime, float volume)
	{
		if (musicEnable && musicAudioSource.isPlaying)
		{
			Garvevik.Debug.Log("duckingStart :" + start);
			int tempINT = -1;

			for (int i = 0, iMax = MusicList.Count; i < iMax; i++)
			{
				// The current clip is matched by name, and the first matching entry wins. With no
				// match, only a log is written.
				if (null != MusicList[i].audioSource && MusicList[i].audioSource.name == musicAudioSource.clip.name)
				{
					tempINT = i;
					break;
				}
			}
			if (0 <= tempINT)
			{
				// Example: initVolume 0.4, currentVolume 1 and volume 0.6 duck to 0.24. Ending the
				// duck fades back to 0.4.
				float targetVolume = MusicList[tempINT].initVolume * currentVolume;
				if (null != fadeCoroutine)
				{
					// Stopping the running fade also clears fading, so the new process passes its
					// fading check.
					StopCoroutine(fadeCoroutine);
					fadeCoroutine = null;
					fading = false;
				}
				
				if (start)
				{
					targetVolume *= volume;
					fadeCoroutine = fadeOUTProcess(fadeOutTime, targetVolume);
					StartCoroutine (fadeCoroutine);
				}
				else
				{
					fadeCoroutine = fadeINProcess(fadeINTime, targetVolume);
					StartCoroutine (fadeCoroutine);
				}
			}
			else
			{
				Garvevik.Debug.Log("Music notFound :" + musicAudioSource.clip.name);
			}
		}
	}
	
	public void changeMusic(int musicNumber, float fadeTime = 0f)
	{
		if (MusicList.Count > musicNumber)
		{
			Garvevik.Debug.Log("changeMusic");
			if (null != fadeCoroutine)
			{
				StopCoroutine(fadeCoroutine);
				fadeCoroutine = null;
				fading = false;
			}
			
			// A different clip gets a full fade-out then fade-in, and any earlier change sequence
			// is stopped. The same clip, stopped and enabled, plays at once at its list volume.
			if (musicAudioSource.clip != MusicList[musicNumber].audioSource)
			{
				if (null != changeCoroutine)
				{
					StopCoroutine(changeCoroutine);
				}
				
				changeCoroutine = changeMusicStart(musicNumber, fadeTime);
				StartCoroutine(changeCoroutine);
			}
			else if (!musicAudioSource.isPlaying && musicEnable)
			{
				musicAudioSource.volume = MusicList[musicNumber].initVolume * currentVolume;
				musicAudioSource.Play();
			}
		}
	}
	
	public IEnumerator changeMusicStart(int musicNumber, float fadeTime)
	{
		// The first fade starts synchronously inside fadeOut, which sets fading before this loop.
		// If no fade-out starts because music is stopped or silent, the loop ends at once.
		while (fading)
		{
			yield return 0;
		}
		
		fadeOut(0f, fadeTime);
		
		while (fading)
		{
			yield return 0;
		}
		
		// Index 10 fades in over 1 s. Every other index starts at full list volume with no ramp.
		if (10 == musicNumber)
		{
			fadeIN(musicNumber, 1f, 0f);
		}
		else
		{
			fadeIN(musicNumber, 0f, 0f);
		}
		
		while (fading)
		{
			yield return 0;
		}
		changeCoroutine = null;
	}
	
	private void stopFade()
	{
		if (null != fadeCoroutine)
		{
			StopCoroutine(fadeCoroutine);
			fadeCoroutine = null;
			fading = false;
		}
	}
	
	public void fadeIN(int musicNumber, float fadeTime, float volume)
	{
		stopFade();
		
		if (null == fadeCoroutine)
		{
			if (MusicList.Count > musicNumber)
			{
				fadeCoroutine = fadeINStart(musicNumber, fadeTime, volume);
				StartCoroutine(fadeCoroutine);
			}
		}
		else
		{
			Garvevik.Debug.Log("MusicfadeINCoroutine useing");
		}
	}
	
	public IEnumerator fadeINStart(int musicNumber, float fadeTime, float volume)
	{
		// Leaves the volume untouched and frees the slot if another fade is flagged as running.
		if (fading)
		{
			fadeCoroutine = null;
			fading = false;
			yield break;
		}

		fading = true;
		float targetVolume = 0.4f;
		Garvevik.Debug.Log("MusicfadeIN Start");
		
		if (0 < volume)
		{
			targetVolume = volume;
		}
		else
		{
			// A positive volume argument is used as is. Otherwise the target is
			// initVolume*currentVolume.
			targetVolume = MusicList[musicNumber].initVolume * currentVolume;
		}
		
		
		musicAudioSource.clip = MusicList[musicNumber].audioSource;
		float time = 0f;
		float fadeVolume = 0;
		// The new clip starts silent. When music is disabled the clip is only assigned and stays
		// unplayed.
		musicAudioSource.volume = 0;
		
		if (musicEnable)
		{
			musicAudioSource.Play();
		
			if (0f < fadeTime)
			{
				while (fadeTime >= time)
				{
					// Ramps linearly from 0. The loop ends once elapsed time passes fadeTime, and
					// the exact target is then set below.
					fadeVolume = Mathf.Lerp(0, targetVolume, time / fadeTime);
					
					if (targetVolume <= fadeVolume)
					{
						fadeVolume = targetVolume;
					}
					musicAudioSource.volume = fadeVolume;
					time += RealTime.deltaTime;
					yield return 0;
				}
			}
			musicAudioSource.volume = targetVolume;
		}
		fadeCoroutine = null;
		fading = false;
	}
	
	public void fadeOut(float volume, float fadeTime)
	{
		stopFade();
		if (null == fadeCoroutine)
		{
			if (musicEnable && musicAudioSource.isPlaying && 0 < musicAudioSource.volume)
			{
				fadeCoroutine = fadeOutStart(fadeTime, volume);
				StartCoroutine(fadeCoroutine);
			}
		}
		else
		{
			Garvevik.Debug.Log("MusicfadeOutCoroutine useing");
		}
	}
	
	public IEnumerator fadeOutStart(float fadeTime, float targetVolume)
	{
		if (fading)
		{
			fadeCoroutine = null;
			fading = false;
			yield break;
		}

		fading = true;

		
		Garvevik.Debug.Log("MusicfadeOut Start");
				
		// A fadeTime of 0 uses fadeHISpeed (0.3 s) instead of cutting off at once.
		if (0 == fadeTime)
		{
			fadeTime = fadeHISpeed;
		}
		
		float time = 0;
		float fadeVolume = 0;
		float nowVolume = musicAudioSource.volume;
		
		if (0 < fadeTime)
		{
			while (fadeTime >= time)
			{
				fadeVolume = Mathf.Lerp(nowVolume, targetVolume, time / fadeTime);
				musicAudioSource.volume = fadeVolume;
				time += RealTime.deltaTime;
				yield return 0;
			}
		}

		// Whatever target was ramped to, this ends silent and paused.
		musicAudioSource.volume = 0;
		musicAudioSource.Pause();
			
		fadeCoroutine = null;
		fading = false;
	}
	
	private IEnumerator fadeINProcess(float fadeTime, float targetVolume)
	{
		if (fading)
		{
			fadeCoroutine = null;
			fading = false;
			Garvevik.Debug.Log("Musicfading break");
			yield break;
		}
		
		fading = true;
		
		Garvevik.Debug.Log("MusicfadeIN Start");
		if (0 == fadeTime)
		{
			fadeTime = fadeHISpeed;
		}
		
		float time = 0;
		float fadeVolume = 0;
		
		// Only rises. If the target is not above the current volume, the loop is skipped and the
		// target is set directly.
		if ((0f < fadeTime) && (targetVolume > musicAudioSource.volume))
		{
			while (fadeTime >= time)
			{
				// The Lerp start is the volume set on the previous frame, so each frame closes a
				// growing fraction time/fadeTime of the remaining gap rather than rising linearly.
				fadeVolume = Mathf.Lerp(musicAudioSource.volume, targetVolume, time / fadeTime);
				
				if (targetVolume <= fadeVolume)
				{
					fadeVolume = targetVolume;
				}
				
				musicAudioSource.volume = fadeVolume;
				time += RealTime.deltaTime;
				yield return 0;
			}
		}
		
		musicAudioSource.volume = targetVolume;
		fadeCoroutine = null;
		fading = false;
	}
	
	private IEnumerator fadeOUTProcess(float fadeTime, float targetVolume)
	{
		if (fading)
		{
			fadeCoroutine = null;
			fading = false;
			Garvevik.Debug.Log("Musicfading break");
			yield break;
		}
		
		fading = true;
		
		Garvevik.Debug.Log("MusicfadeOut Start volume:" + targetVolume);
				
		if (0 == fadeTime)
		{
			fadeTime = fadeHISpeed;
		}
		
		float time = 0;
		float fadeVolume = 0;
		float nowVolume = musicAudioSource.volume;
		
		if (0 < fadeTime)
		{
			while (fadeTime >= time)
			{
				fadeVolume = Mathf.Lerp(nowVolume, targetVolume, time / fadeTime);
				musicAudioSource.volume = fadeVolume;
				time += RealTime.deltaTime;
				yield return 0;
			}
		}
		
		// Unlike fadeOutStart, this stays at the ducked volume and keeps playing.
		musicAudioSource.volume = targetVolume;
		fadeCoroutine = null;
		fading = false;
	}
}
