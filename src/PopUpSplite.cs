using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Pooled pop-up that shows one sprite named by the string passed to MoveText; the int overload of
/// receiveText does nothing.
/// </summary>
public class PopUpSplite : PopUpText
{
	private class CloneData
	{
		public GameObject cloneObj;
		public UISprite cloneSplite;
	};
	private List<CloneData> cloneArr = new List<CloneData>();
	
	/// <summary>
	/// Start
	/// </summary>
	protected override void Start()
	{
		//確認
		if (null == textPrefab)
		{
			return;
		}
		
		//size of initialize
		if (Resize)
		{
			fontSize = (fontSize / 100.0f) * Screen.width;
			criticalFontSize = (criticalFontSize / 100.0f) * Screen.width;
		}
		
		//create clone
		if (startCreateChild > 0)
		{
			GameObject cloneObj = null;
			UISprite cloneSprite = null;
			for(int i = 0; i < startCreateChild; i++)
			{
				cloneObj = NGUITools.AddChild(this.gameObject, textPrefab);
				cloneSprite = cloneObj.GetComponent<UISprite>();	
				// Clones without a UISprite are pooled too; they are skipped when drawn, but they
				// still use a slot in the rotation.
				cloneArr.Add(new CloneData(){cloneObj = cloneObj, cloneSplite = cloneSprite});
				NGUITools.SetActive(cloneObj, false);
			}
		}
		
		//UI Manager
		if (null == mRoot)
		{
			mRoot = GameObject.FindWithTag("UIRoot").GetComponent<UIRoot>();
		}
		
		ready = true;
	}
	
	/// <summary>
	/// Receives the text.
	/// </summary>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	/// <param name='position'>
	/// Position.
	/// </param>
	/// <param name='colorNo'>
	/// Color no.
	/// </param>
	/// <param name='moveType'>
	/// Move type.
	/// </param>
	/// <param name='speed'>
	/// Speed.
	/// </param>
	/// <param name='fadeSpeed'>
	/// Fade speed.
	/// </param>
	public override void receiveText(int damage, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed)
	{
		//練習は使わない
		Garvevik.Debug.Log("never use");
	}
	
	/// <summary>
	/// MoveText
	/// </summary>
	/// <param name='text'>
	/// spritename.
	/// </param>
	/// <param name='position'>
	/// Position.
	/// </param>
	/// <param name='colorNo'>
	/// Color no.
	/// </param>
	/// <param name='moveType'>
	/// Move type.
	/// </param>
	/// <param name='speed'>
	/// Speed.
	/// </param>
	/// <param name='fadeSpeed'>
	/// Fade speed.
	/// </param>
	/// <param name='z'>
	/// The z coordinate.
	/// </param>
	protected override IEnumerator MoveText(string text, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed, float z)
	{
		//スプライトが無ければ何もしない
		if (string.IsNullOrEmpty(text))
		{
			yield break;
		}
		
		GameObject clone = null;
		UISprite cloneSprite = null;

		//create or get
		int arrCount = cloneArr.Count;
		CloneData currentData = null;
		// Same round-robin pool rule as the label version: grow up to maxCreateChild only while
		// the pool is empty or the first clone is still active, otherwise wrap to zero.
		if (currentChildNo >= arrCount)
		{
			if (arrCount < maxCreateChild
			    && (0 == arrCount || cloneArr[0].cloneObj.activeSelf))
			{
				clone = NGUITools.AddChild(gameObject, textPrefab);
				cloneSprite = clone.GetComponent<UISprite>();
				if (null != cloneSprite)
				{
					currentData = new CloneData(){cloneObj = clone,
						cloneSplite = cloneSprite};
					cloneArr.Add(currentData);
				}
				currentChildNo = (arrCount + 1);
				NGUITools.SetActive(clone, false);
			}
			else
			{
				currentChildNo = 0;
			}
		}
		//create確認
		if (null == currentData)
		{
			currentData = cloneArr[currentChildNo];
		}
		
		//最小化
		Transform cloneTransform = currentData.cloneObj.transform;
		cloneTransform.localPosition = new Vector3(0.0f, 500.0f, 0.0f);
		
		//localpositionで生成先を指定＋アタッチされていなかったらreturn
		if (null == currentData.cloneSplite)
		{
			// A clone without a sprite returns before the index moves on, so every later call
			// picks the same clone again.
			yield break;
		}
		
		//戻ってくると見にくいのでずらす
		currentChildNo++;
		
		//ui color
		Color uicolor = currentData.cloneSplite.color;
		// Alpha is reset because a reused clone keeps the faded color from its last run.
		uicolor.a = 1.0f;
		currentData.cloneSplite.color = uicolor;

		cloneTransform.localPosition = getGUIScreenPosition(position,z);
		Vector3 nowPosition = cloneTransform.localPosition;
		
		//動きの数値
		if (0f == speed && 0f == fadeSpeed)
		{
			fadeSpeed = 1.0f;
		}
		float nowTime = 0f;

		//スプライトを持たせる
		currentData.cloneSplite.spriteName = text;

		//初めに拡大された状態から表示
		switch (moveType)
		{
		case 1:
			// Types 1 and 2 start at criticalFontSize and shrink to afterFontSize; type 3 grows
			// from afterFontSize to criticalFontSize.
			cloneTransform.localScale = new Vector2(criticalFontSize, criticalFontSize);
			break;
		case 2:
			cloneTransform.localScale = new Vector2(criticalFontSize, criticalFontSize);
			break;
		case 3:
			cloneTransform.localScale = new Vector2(afterFontSize, afterFontSize);
			break;
		default:
			moveType = 0;
			cloneTransform.localScale = new Vector2(fontSize, fontSize);
			break;
		}
		
		//スケール変更時に上に上がってほしくなかったので
		if (moveType >= 2)
		{
			// Scale-only types stay in place while the scale changes.
			speed = 0;
		}
		
		//表示
		NGUITools.SetActive(currentData.cloneObj, true);

		//スケールを戻す
		if (moveType == 1 || moveType == 2 || moveType == 3)
		{
			if (scaleWait > 0f)
			{
				yield return new WaitForSeconds(scaleWait);
			}
			if (moveType == 3)
			{
				//サイズを徐々に大きく
				float changeScale = afterFontSize;
				while (true)
				{
					changeScale += scaleChangeSpeed * Time.deltaTime;
					if (criticalFontSize > changeScale)
					{
						cloneTransform.localScale = new Vector2(changeScale, changeScale);
					}
					else
					{
						break;
					}
					yield return 0;
				}
			}
			else
			{
				//サイズを徐々に縮める
				float changeScale = criticalFontSize;
				while (true)
				{
					changeScale -= scaleChangeSpeed * Time.deltaTime;
					if (afterFontSize < changeScale)
					{
						cloneTransform.localScale = new Vector2(changeScale, changeScale);
					}
					else
					{
						break;
					}
					yield return 0;
				}
			}
		}
		
		while(true)
		{
			nowTime += Time.deltaTime;
			if(nowTime >= delayTime)
			{
				//上に上がる
				if(speed > 0)
				{
					// Rises in the panel's local units per second; example: speed 100 over
					// fadeTime 0.8 minus delayTime 0.3 moves about 50.
					nowPosition.y += speed * Time.deltaTime;
					cloneTransform.localPosition = nowPosition;
				}
				//âlpha値
				if(fadeSpeed > 0)
				{
					uicolor.a -= fadeSpeed * Time.deltaTime;
					currentData.cloneSplite.color = uicolor;
				}
				
				//時間切れで終了
				if(nowTime >= fadeTime)
				{
					NGUITools.SetActive(currentData.cloneObj, false);
					yield break;
				}
			}
			yield return 0;
		}
	}
}
