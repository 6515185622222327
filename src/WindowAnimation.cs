using UnityEngine;
using System.Collections;

/// <summary>
/// Receives "WindowAnim" on a window. AnimOn shows the window and plays its tweens forward; AnimOff
/// plays them back and hides the window once they have ended.
/// </summary>
public class WindowAnimation : MonoBehaviour {

	private IEnumerator closeCoroutine;

	public void WindowAnim(string anim){
		if(anim == "AnimOn"){
			if(closeCoroutine != null){
				StopCoroutine(closeCoroutine);
				closeCoroutine = null;
			}
			NGUITools.SetActive(gameObject, true);
			UITweener[] tweens = GetComponentsInChildren<UITweener>();
			for(int i = 0; i < tweens.Length; i++){
				tweens[i].Play(true);
			}
		}else if(anim == "AnimOff"){
			// SelectQuestController sends AnimOff every frame while the window should be closed, so
			// a close under way is left to finish; a hidden window has nothing to close.
			if(closeCoroutine != null || !gameObject.activeInHierarchy){
				return;
			}
			closeCoroutine = AnimOffProcess();
			StartCoroutine(closeCoroutine);
		}
	}

	private IEnumerator AnimOffProcess(){
		UITweener[] tweens = GetComponentsInChildren<UITweener>();
		for(int i = 0; i < tweens.Length; i++){
			tweens[i].Play(false);
		}
		// A tween that plays once turns itself off at its end. Looping tweens never end, so they
		// are not waited for.
		bool playing = true;
		while(playing){
			playing = false;
			for(int i = 0; i < tweens.Length; i++){
				if(tweens[i] != null && tweens[i].style == UITweener.Style.Once && tweens[i].enabled){
					playing = true;
				}
			}
			if(playing){
				yield return 0;
			}
		}
		closeCoroutine = null;
		NGUITools.SetActive(gameObject, false);
	}

	void OnDisable(){
		// Hiding stops the close, so the next AnimOff starts a new one.
		closeCoroutine = null;
	}
}
