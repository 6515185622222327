using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Damage pop-up drawn as up to four digit sprites per pooled clone instead of a label; only the
/// int overload of receiveText is meant to be used.
/// </summary>
public class PopUpDamage : PopUpText
{
	[SerializeField]private float ZoomFontSize = 1.3f;
	
	[SerializeField]private float largeFontSize = 0.9f;

	[SerializeField]private float smallFontSize = 0.6f;

	private class CloneData
	{
		public GameObject cloneObj;
		public UIWidget cloneWidget;
		public UISprite[] cloneSplite;
	};
	private List<CloneData> cloneArr = new List<CloneData>();
	
	protected override void Start()
	{
		if (null == textPrefab)
		{
			return;
		}

		//decide label size
		if (Resize)
		{
			fontSize = (fontSize / 100.0f) * Screen.width;
			criticalFontSize = (criticalFontSize / 100.0f) * Screen.width;
		}
		
		//create clone
		if (startCreateChild > 0)
		{
			GameObject cloneObj = null;
			UISprite[] cloneSprite = null;
			UIWidget cloneWidget = null;
			
			for(int i = 0; i < startCreateChild; i++)
			{
				cloneObj = NGUITools.AddChild(this.gameObject, textPrefab);
				cloneSprite = cloneObj.GetComponentsInChildren<UISprite>();
				cloneWidget = cloneObj.GetComponent<UIWidget>();
				// A clone is pooled only when it holds exactly four UISprites, one per digit, plus
				// a UIWidget; other clones stay inactive and unused.
				if (cloneSprite != null && 4 == cloneSprite.Length && null != cloneWidget)
				{
					cloneArr.Add(new CloneData(){cloneObj = cloneObj, cloneWidget = cloneWidget, cloneSplite = cloneSprite});
				}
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
	/// don't use this method
	/// </summary>
	/// <param name='text'>
	/// Text.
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
	public override void receiveText(string text, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed)
	{
		//使わない
		Garvevik.Debug.Log("never use");
	}
	
	/// <summary>
	/// don't use this method
	/// </summary>
	/// <param name='text'>
	/// Text.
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
		Garvevik.Debug.Log("never use");
		yield break;
	}
	
	/// <summary>
	/// ダメージテキストポップアップ
	/// </summary>
	/// <remarks>robot code is 50xx
	/// move type 0 = 何もなし
	/// 1 = scaleratioで指定した大きさから徐々に戻す
	/// 2 = 開始時から即該当のスケールで表示
	/// </remarks>
	/// <param name='damage'>
	/// 表示ダメージ
	/// </param>
	/// <param name='position'>
	/// 発生位置
	/// </param>
	/// <param name='colorNo'>
	/// 色によってPrefabのUILabelのカラー変更
	/// </param>
	/// <param name='moveType'>
	/// モーションによってSKILLLABELサイズから戻るスケール・画像が異なる
	/// </param>
	/// <param name='speed'>
	/// スピード
	/// </param>
	/// <param name='fadeSpeed'>
	/// Color Aが減らなくなるまでの時間
	/// </param>
	public override void receiveText(int damage, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed)
	{
		if (!ready)
		{
			return;
		}
		
		//move setting
		if (useSetting)
		{
			speed = this.speed;
			fadeSpeed = this.fadeSpeed;
		}
		
		//update position
		if (positonStatic)
		{
			position = offsetPosition;
		}
		else
		{
			position += offsetPosition;
		}
		
		StartCoroutine(MoveText(damage, position, colorNo, moveType, speed, fadeSpeed, zIndex));
	}
	
	/// <summary>
	/// ダメージテキストポップアップコルーチン
	/// </summary>
	/// <param name='damage'>
	/// 表示ダメージ
	/// </param>
	/// <param name='position'>
	/// 発生位置
	/// </param>
	/// <param name='colorNo'>
	/// 色によってPrefabのUILabelのカラー変更
	/// </param>
	/// <param name='moveType'>
	/// モーションによってSKILLLABELサイズから戻るスケール・画像が異なる
	/// </param>
	/// <param name='speed'>
	/// スピード
	/// </param>
	/// <param name='fadeSpeed'>
	/// Color Aが減らなくなるまでの時間
	/// </param>
	/// <param name='z'>
	/// The z coordinate.
	/// </param>
	IEnumerator MoveText(int damage, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed, float z)
	{
		// Picks the next pooled clone in round-robin order, growing the pool up to maxCreateChild
		// while it is empty or the first clone is still on screen.
		int arrCount = cloneArr.Count;
		CloneData currentData = null;

		//get complete?!
		if (currentChildNo >= arrCount)
		{
			if (arrCount < maxCreateChild
			    && (0 == arrCount || cloneArr[0].cloneObj.activeSelf))
			{
				//add new clone
				GameObject clone = NGUITools.AddChild(this.gameObject, textPrefab);
				UISprite[] cloneSprite = clone.GetComponentsInChildren<UISprite>();	
				UIWidget cloneWidget = clone.GetComponent<UIWidget>();
				if (cloneSprite != null && 4 == cloneSprite.Length && null != cloneWidget)
				{
					currentData = new CloneData(){
						cloneObj = clone,
						cloneWidget = cloneWidget,
						cloneSplite = cloneSprite};
					cloneArr.Add(currentData);
				}
				// Points past the clone just added, so the next call lands in the wrap or grow
				// branch again.
				currentChildNo = arrCount + 1;
				NGUITools.SetActive(clone, false);
			}
			else
			{
				//return zero
				currentChildNo = 0;
			}
		}

		//get cloneObj
		if (null == currentData)
		{
			//取得
			currentData = cloneArr[currentChildNo];
		}

		//最小化
		Transform cloneTransform = currentData.cloneObj.transform;
		// Parks the clone off to one side before it is placed, so a reused clone does not flash at
		// its old spot.
		cloneTransform.localPosition = new Vector3(0.0f, 500.0f, 0.0f);

		if (null == currentData.cloneSplite)
		{
			yield break;
		}
		
		//戻ってくると見にくいのでずらす
		currentChildNo++;
		
		//ui color
		float uiAlpha = 1.0f;
		
		currentData.cloneWidget.alpha = uiAlpha;

		//動きの数値初期化
		if (0f == speed && 0f == fadeSpeed)
		{
			// With both speed and fade at zero, a default fade keeps the pop-up from sitting fully
			// visible until fadeTime.
			fadeSpeed = 1.0f;
		}
		//オレンジ、赤、黄色色色等に対応するスプライト
		float nowTime = 0f;
		string splitePrefix = string.Empty;
		bool movieReverse = false;
		// posCoefficient serves as both the digit-spacing factor and the default scale for each
		// colour.
		float posCoefficient = fontSize;
		switch (colorNo)
		{
		case 1:
			splitePrefix = "numbers_C_"; //orange
			// Orange numbers sink instead of rising.
			movieReverse = true;
			if (moveType > 0)
			{
				posCoefficient = criticalFontSize;
			}
			break;
		case 2:
			splitePrefix = "numbers_A_"; //red
			posCoefficient = criticalFontSize;
			break;
		case 3:
			splitePrefix = "numbers_D_"; //green
			break;
		case 4:
			splitePrefix = "numbers_E_"; //blue
			posCoefficient = largeFontSize;
			break;
		case 5:
			splitePrefix = "numbers_F_"; //purple
			posCoefficient = smallFontSize;
			break;
		default:
			splitePrefix = "numbers_B_"; //yellow
			break;
		}
		// Damage is capped at four digits because a clone has only four digit sprites.
		if (9999 < damage)
		{
			damage = 9999;
		}
		//各数値用
		int number3 = damage / 1000;
		int number2 = damage % 1000 / 100;
		int number1 = damage % 100 / 10;
		int number0 = damage % 10;

		//数値の数や種類によって表示する場所を調整
		Vector3 positionADJ = Vector3.zero;
		int digit = 1;
		if (number3 > 0)
		{
			//四桁
			digit = 4;
		}
		else if (number2 > 0)
		{
			//三桁
			digit = 3;
			// Shorter numbers are shifted left so they line up with the four-digit layout;
			// example: 7 with fontSize 2.5 moves by -112.5.
			positionADJ = new Vector3(-15.0f * posCoefficient, 0.0f, 0.0f);
		}
		else if (number1 > 0)
		{
			//二桁
			digit = 2;
			positionADJ = new Vector3(-30.0f * posCoefficient, 0.0f, 0.0f);
		}
		else
		{
			//一桁
			digit = 1;
			positionADJ = new Vector3(-45.0f * posCoefficient, 0.0f, 0.0f);
		}

		cloneTransform.localPosition = getGUIScreenPosition(position,z);
		cloneTransform.localPosition += positionADJ;
		Vector3 nowPosition = cloneTransform.localPosition;
		string keyText = string.Empty;
		
		// Digit sprites are found by child name "1" to "4", but they are written through the
		// cloneSplite array order, so the array order must match those names.
		foreach (Transform childTrans in cloneTransform)
		{
			keyText = childTrans.name;
			//0,1,2,3に対応する数値
			if (keyText == "4")
			{
				if (digit >= 4)
				{
					currentData.cloneSplite[3].spriteName = splitePrefix + number3;
				}
				else
				{
					// Blank sprite names hide the unused leading digits left over from a previous
					// number.
					currentData.cloneSplite[3].spriteName = string.Empty;
				}
			}
			else if (keyText == "3")
			{
				if (digit >= 3)
				{
					currentData.cloneSplite[2].spriteName = splitePrefix + number2;
				}
				else
				{
					currentData.cloneSplite[2].spriteName = string.Empty;
				}
			}
			else if (keyText == "2")
			{
				if (digit >= 2)
				{
					currentData.cloneSplite[1].spriteName = splitePrefix + number1;
				}
				else
				{
					currentData.cloneSplite[1].spriteName = string.Empty;
				}
			}
			else if (keyText == "1")
			{
				if (digit >= 1)
				{
					currentData.cloneSplite[0].spriteName = splitePrefix + number0;
				}
				else
				{
					currentData.cloneSplite[0].spriteName = string.Empty;
				}
			}
		}

		//初めに拡大された状態から表示(戻すときはメソッド側で分岐)
		switch (moveType)
		{
		case 1:
			cloneTransform.localScale = new Vector2(ZoomFontSize, ZoomFontSize);
			break;
		case 2:
			cloneTransform.localScale = new Vector2(ZoomFontSize, ZoomFontSize);
			break;
		case 3:
			cloneTransform.localScale = new Vector2(afterFontSize, afterFontSize);
			break;
		default:
			moveType = 0;
			cloneTransform.localScale = new Vector2(posCoefficient, posCoefficient);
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
				float changeScale = ZoomFontSize;
				while (true)
				{
					changeScale -= scaleChangeSpeed * Time.deltaTime;
					// Shrinks from ZoomFontSize until it reaches criticalFontSize; if ZoomFontSize
					// is already below that, the shrink ends at once.
					if (criticalFontSize < changeScale)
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
		
		//動き
		while(true)
		{
			nowTime += Time.deltaTime;
			if(nowTime >= delayTime)
			{
				if(speed > 0) //上に上がる動き
				{
					if(movieReverse)
					{
						nowPosition.y -= speed * Time.deltaTime;
					}
					else
					{
						nowPosition.y += speed * Time.deltaTime;
					}
					
					//set new sprite position
					cloneTransform.localPosition = nowPosition;
				}
				if(fadeSpeed > 0) //âlpha値をいじるだけ　いじるのはメンバ変数の可能性あり
				{
					uiAlpha -= fadeSpeed * Time.deltaTime;
					currentData.cloneWidget.alpha = uiAlpha;
				}
				
				//時間切れで消滅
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
