/*
 * Shows a combo count as up to three digit sprites plus a label sprite, then plays a
 * shrink-and-fade animation. Start finds the digit sprites among the direct children and hides
 * them. It sets ready only when all three sprites and comboLabel exist, and receiveCombo does
 * nothing until then. receiveCombo picks the sprites and the position for the count, then restarts
 * StartAnimation, which is kept in currentIEnumerator so that a new combo cuts the running
 * animation short.
 */
using UnityEngine;
using System.Collections;

public class PopUpCombo : MonoBehaviour
{
	public UISprite	comboLabel;
	//連続攻撃ポップアップのルートオブジェクト
	public GameObject ComboObj;
	//連続攻撃ポップアップのルートパネル
	public UIPanel ComboPanel;

	public UISprite[] comboSprite = new UISprite[3];

	public float scale = 1.5f;

	public float AnimTime = 0.1f;
	
	public float fadeDelay = 1.0f;
	
	public float fadeSpeed = 0.5f;

	public Vector3 endScale;

	public string spritePrefix = "skill";
	
	public Vector3[] positonOffset = new Vector3[]{Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero};
	
	public bool ready = false;
	
	IEnumerator currentIEnumerator;
	public float testModeTime = 0.0f;
	
	void Start ()
	{
		//数が登録されているか判定
		bool completeCheck = false;
		// Children are matched by name suffix: a name ending in "1" fills slot 0 (ones), "2" fills
		// slot 1 (tens) and "3" fills slot 2 (hundreds), and a later match overwrites an earlier
		// one.
		foreach (Transform obj in transform)
		{
			if (obj.name.EndsWith("1"))
			{
				comboSprite[0] = obj.GetComponent<UISprite>();
			}
			else if (obj.name.EndsWith("2"))
			{
				comboSprite[1] = obj.GetComponent<UISprite>();
			}
			else if (obj.name.EndsWith("3"))
			{
				comboSprite[2] = obj.GetComponent<UISprite>();
			}
		}
		//アタッチ忘れ確認
		for (int i = 0; i < 3; i++)
		{
			if (comboSprite[i] != null)
			{
				comboSprite[i].gameObject.SetActive(false);
			}
			else
			{
				completeCheck = true;
				break;
			}
		}
		
		if (comboLabel != null)
		{
			comboLabel.gameObject.SetActive(false);
		}
		else
		{
			completeCheck = true;
		}
		
		if (null == ComboObj)
		{
			ComboObj = this.gameObject;
		}
		
		endScale = ComboObj.transform.localScale;
		
		if (completeCheck == false)
		{
			ready = true;
		}
		
		StartCoroutine(test());
	}
	
	IEnumerator test ()
	{
		// A testModeTime of zero turns the self-test off; any other value pops a random combo from
		// 1 to 998 every testModeTime seconds.
		if (testModeTime == 0.0f)
		{
			yield break;
		}
		while(true)
		{
			receiveCombo(Random.Range(1, 999));
			yield return new WaitForSeconds(testModeTime);
		}
	}
	
	//数値の頭と反映するポジションを設定
	/// <summary>
	/// 連続攻撃ポップアップ起動メソッド
	/// </summary>
	/// <param name='count'>
	/// 連続攻撃した回数
	/// </param>
	public void receiveCombo(int count)
	{
		if (!ready || count <= 0)
		{
			return;
		}
		// Splits the count into hundreds, tens and ones, e.g. 105 gives 1, 0 and 5; the
		// three-digit branch still shows the tens sprite, here spritePrefix + "0".
		int number3 = count / 100;
		int number2 = count % 100 / 10;
		int number1 = count % 10;

		//数値の数によって表示する場所を調整
		if (number3 > 0)
		{
			//3桁
			comboSprite[2].spriteName = spritePrefix + number3.ToString();
			comboSprite[2].gameObject.SetActive(true);
			comboSprite[1].spriteName = spritePrefix + number2.ToString();
			comboSprite[1].gameObject.SetActive(true);
			this.gameObject.transform.localPosition = positonOffset[2];
			comboLabel.SetDimensions(200, 200);
		}
		else if (number2 > 0)
		{
			//2桁
			comboSprite[2].gameObject.SetActive(false);
			comboSprite[1].spriteName = spritePrefix + number2.ToString();
			comboSprite[1].gameObject.SetActive(true);
			this.gameObject.transform.localPosition = positonOffset[1];
			comboLabel.SetDimensions(160, 160);
		}
		else
		{
			//1桁
			comboSprite[2].gameObject.SetActive(false);
			comboSprite[1].gameObject.SetActive(false);
			this.gameObject.transform.localPosition = positonOffset[0];
			comboLabel.SetDimensions(140, 140);
		}
		comboSprite[0].spriteName = spritePrefix + number1.ToString();
		comboSprite[0].gameObject.SetActive(true);
		comboLabel.gameObject.SetActive(true);

		//コンボアニメコルーチンが起動していれば即時終了させる
		if (null != currentIEnumerator)
		{
			// Stopping the old coroutine skips its hiding step, so the sprites just set stay shown
			// for the new run.
			StopCoroutine(currentIEnumerator);
		}
		currentIEnumerator = StartAnimation();
		StartCoroutine(currentIEnumerator);
	}
	
	IEnumerator StartAnimation()
	{
		float fadeStartDelay = fadeDelay;
		if (null != ComboPanel)
		{
			ComboPanel.alpha = 1.0f;
		}
		
		//スケール収縮
		ComboObj.transform.localScale = new Vector3(scale, scale, 1.0f);
		// Per-second shrink rate that reaches endScale after AnimTime seconds, e.g. scale 1.5,
		// endScale 1 and AnimTime 0.1 give 5 per second; the loop below tests only x.
		Vector3 scaleValue = (ComboObj.transform.localScale - endScale) / AnimTime;
		
		if (endScale.x < ComboObj.transform.localScale.x)
		{
			while (endScale.x < ComboObj.transform.localScale.x)
			{
				ComboObj.transform.localScale -= scaleValue * Time.deltaTime;
				yield return 0;
			}
		}

		// Snaps to endScale because the last frame's step usually goes below it.
		ComboObj.transform.localScale = endScale;

		//フェード
		if (fadeSpeed > 0.0f && null != ComboPanel)
		{
			if (fadeStartDelay > 0.0f)
			{
				while (fadeStartDelay > 0.0f)
				{
					fadeStartDelay -= Time.deltaTime;
					yield return 0;
				}
			}
			// Alpha falls by fadeSpeed per second, so starting from 1 at 0.5 the fade takes about
			// two seconds after fadeDelay.
			while (ComboPanel.alpha > 0.0f)
			{
				ComboPanel.alpha -= fadeSpeed * Time.deltaTime;
				yield return 0;
			}
		}
		
		//非表示処理
		for (int i = 0; i < 3; ++i)
		{
			comboSprite[i].gameObject.SetActive(false);
		}
		comboLabel.gameObject.SetActive(false);
		
		//アニメ終了時は必ずnull
		currentIEnumerator = null;
	}
}
