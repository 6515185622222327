/*
 * Shows the splash image and moves to the Title scene, either when its alpha tween finishes or
 * when the player taps the logo. initializeWindow enables the tap collider once alpha reaches 1 or
 * after 2.5 seconds, and skipPushed then fades the image out over about a second. isFinish lets
 * only the first of these paths proceed, and isChange keeps ChangeLevel from loading twice.
 */
using UnityEngine;
using System.Collections;

public class SplashController : MonoBehaviour {
	[SerializeField] GameObject		ScreenMask;
	[SerializeField] UITexture		splashImage;
	[SerializeField] TweenAlpha		tweenAlpha;
	[SerializeField] Collider		logoCollider;
	[SerializeField] TapEffect		tapEffect;
	[SerializeField] GameObject		loading;
	
	private float		elapsedTime		= 0.0f;
	private bool		isFinish		= false;
	private bool		isChange		= false;
	private bool		ready			= false;
	private float		brakeTime		= 2.5f;

	void Start ()	{
		Resolution currentResolution = Screen.currentResolution;
		Screen.SetResolution(currentResolution.width, currentResolution.height, false);
		tweenAlpha.onFinished.Add(new EventDelegate(TweenFinish));
		StartCoroutine(initializeWindow());
	}
	
	IEnumerator initializeWindow() {
		elapsedTime = brakeTime;
		while(tweenAlpha.value < 1.0f) {
			if (elapsedTime <= 0.0f) { break; }
			elapsedTime -= Time.deltaTime;
			yield return 0;
		}
		elapsedTime = 0.0f;
		
		logoCollider.enabled = true;
		ready = true;
	}
	
	public void skipPushed() {
		if (!ready) { return; }
		
		if (!isFinish) {
			isFinish = true;
			tweenAlpha.enabled = false;
			logoCollider.enabled = false;
			tapEffect.pushButton();
			StartCoroutine(FinishStart());
		}
	}
	
	public void TweenFinish(){
		if (!isFinish) {
			isFinish = true;
			StartCoroutine(ChangeLevel("Title"));
		}
	}
	
	IEnumerator FinishStart() {
		yield return new WaitForSeconds(0.3f);
		
		float nowAlpha = splashImage.alpha;
		
		brakeTime = 1.0f;
		while(brakeTime > elapsedTime) {
			// Each frame lerps from the current alpha, so the fade speeds up as
			// elapsedTime/brakeTime grows; elapsedTime was zeroed in initializeWindow.
			nowAlpha = Mathf.Lerp(nowAlpha ,0.0f , elapsedTime / brakeTime);
			splashImage.alpha = nowAlpha;
			elapsedTime += Time.deltaTime;
			yield return 0;
		}
		splashImage.alpha = 0.0f;

		StartCoroutine(ChangeLevel("Title"));
	}
	
	// レベル遷移
	IEnumerator ChangeLevel(string SceneName) {
		ScreenMask.SetActive(true);
		if (!isChange) {
			isChange = true;
			yield return new WaitForSeconds(0.5f);
			Application.LoadLevel(SceneName);
		}
		yield return 0;
	}
}
