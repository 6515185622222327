/*
 * Pops up UILabel text at a world position and animates it in NGUI screen space, reusing a pool of
 * textPrefab clones. Start fills the pool, finds the UIRoot by tag and sets ready. Both
 * receiveText overloads do nothing until ready is set; after that they apply the inspector speed,
 * fade and offset and start the MoveText coroutine. MoveText takes the next pooled clone, sets its
 * text and colour, places it with getGUIScreenPosition and runs an optional scale phase. It then
 * raises and fades the clone until fadeTime and deactivates it. PopUpDamage and PopUpSplite
 * override these steps and share currentChildNo and ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopUpText : MonoBehaviour
{
	public GameObject textPrefab;
	/// <summary>
	/// Number of clones created up front; maxCreateChild caps how far MoveText can grow the pool
	/// later.
	/// </summary>
	public int startCreateChild = 10;
	public int maxCreateChild = 10;

	//Move Manager
	/// <summary>
	/// 表示
	/// </summary>
	public float delayTime = 0.3f;
	/// <summary>
	/// 移動スピード
	/// </summary>
	public float speed = 100.0f;
	/// <summary>
	/// フェード解除までの時間
	/// </summary>
	public float fadeSpeed = 0.5f;
	/// <summary>
	/// 初めに拡大する時間
	/// </summary>
	public float scaleWait = 0.0f;
	/// <summary>
	/// フェードアウトが乗　アニメーション終了まで
	/// </summary>
	public float fadeTime = 0.8f;

	public float fontSize = 2.5f;
	public float criticalFontSize = 5.0f;
	public float afterFontSize = 3.5f;
	/// <summary>
	/// 大きくする時間や小さくする時間
	/// </summary>
	public float scaleChangeSpeed = 20.0f;

	public Color normalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	public Color damageColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
	public Color criticalColor = new Color(1.0f, 1.0f, 0.0f, 1.0f);
	public Color recoveryColor = new Color(0.0f, 1.0f, 0.0f, 1.0f);

	public Vector3 offsetPosition = Vector3.zero;
	public bool positonStatic = false;
	public bool Resize = false;
	public bool useSetting = true;
	
	protected UIRoot mRoot;
	
	private float NGUIRatio = 1f;
	
	/// <summary>
	/// 生成済キャッシュInstanceList
	/// </summary>
	private List<GameObject> cloneArr = new List<GameObject>();
	public int currentChildNo = 0;
	protected float zIndex = 0.0f;
	protected bool ready = false;

	// Use this for initialization
	protected virtual void Start ()
	{
		//エラーチェック
		if (null == textPrefab)
		{
			return;
		}

		//サイズ設定
		if (Resize)
		{
			// With Resize these two sizes become percentages of the screen width, e.g. 5 on a
			// 1280-wide screen becomes 64; afterFontSize is left as it is.
			fontSize = (fontSize / 100.0f) * Screen.width;
			criticalFontSize = (criticalFontSize / 100.0f) * Screen.width;
		}
		
		//create clone & set parent
		if (startCreateChild > 0)
		{
			GameObject clone;
			for(int i = 0; i < startCreateChild; i++)
			{
				clone = NGUITools.AddChild(gameObject, textPrefab);
				cloneArr.Add(clone);
				NGUITools.SetActive(clone, false);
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
	/// 数値をもとにダメージテキスト表示．robot code is 50xx
	/// </summary>
	/// <param name="damage"></param>
	public virtual void receiveText(int damage, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed)
	{
		if (!ready)
		{
			return;
		}
		
		//move setting
		if (useSetting)
		{
			// With useSetting the caller's speed and fadeSpeed are ignored and the inspector
			// values are used instead.
			speed = this.speed;
			fadeSpeed = this.fadeSpeed;
		}

		//update position
		if (positonStatic)
		{
			// With positonStatic, offsetPosition becomes an absolute world position; otherwise it
			// is added to the given position.
			position = offsetPosition;
		}
		else
		{
			position += offsetPosition;
		}

		//move text
		StartCoroutine(MoveText(damage.ToString(), position, colorNo, moveType, speed, fadeSpeed, this.zIndex));
	}

	/// <summary>
	/// 名前をもとにダメージテキスト表示　robot code is 50xx
	/// </summary>
	/// <param name="damage"></param>
	public virtual void receiveText(string text, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed)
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
		
		StartCoroutine(MoveText(text, position, colorNo, moveType, speed, fadeSpeed, zIndex));
	}

	/// <summary>
	/// Maps a world point to coordinates centred on the screen and scaled by activeHeight /
	/// Screen.height, e.g. 720 / 1080 = 0.667 turns screen point (1440, 540) on a 1920-wide screen
	/// into (320, 0); z passes through unchanged.
	/// </summary>
	public Vector3 getGUIScreenPosition(Vector3 position,float z)
	{
		//ワールド位置->ローカルパネル位置へ変換
		Vector3 vec = Vector3.zero;

		//we use match hight ui root
		NGUIRatio = (float)mRoot.activeHeight / Screen.height;

		//現在位置をスクリーン座標系に変換
		Vector3 pos = Camera.main.WorldToScreenPoint(position);

		//アンカー座標系に変換
		vec = new Vector3((pos.x - Screen.width * 0.5f) * NGUIRatio,
		                  (pos.y - Screen.height * 0.5f) * NGUIRatio, z);
		return vec;
	}
	/// <summary>
	/// ダメージテキスト置き場
	/// </summary>
	protected virtual IEnumerator MoveText(string text, Vector3 position, int colorNo, int moveType, float speed, float fadeSpeed, float z)
	{
		//表示するダメージ
		if (string.IsNullOrEmpty(text))
		{
			yield break;
		}

		GameObject clone = null;

		//get complete?!
		int arrCount = cloneArr.Count;
		// Past the end of the pool, a new clone is added only while the pool is below
		// maxCreateChild and is empty or clone 0 is still shown; otherwise the index wraps to 0
		// and clone 0 is reused even if it is still animating.
		if (currentChildNo >= arrCount)
		{
			if (arrCount < maxCreateChild
			    && (0 == arrCount || cloneArr[0].activeSelf))
			{
				clone = NGUITools.AddChild(gameObject, textPrefab);
				cloneArr.Add(clone);
				currentChildNo = (arrCount + 1);
				NGUITools.SetActive(clone, false);
			}
			else
			{
				currentChildNo = 0;
			}
		}

		//get
		if (null == clone)
		{
			clone = cloneArr[currentChildNo];
		}

		//最小化
		Transform cloneTransform = clone.transform;
		// Parks the clone before any early exit; its real position is set after the label check.
		cloneTransform.localPosition = new Vector3(0.0f, 500.0f, 0.0f);
		
		//localpositionで生成先を指定＋アタッチされていなかったらreturn
		UILabel uiLabel = cloneTransform.GetComponent<UILabel>();
		if (null == uiLabel)
		{
			yield break;
		}
		
		//戻ってくると見にくいのでずらす
		currentChildNo++;
		
		//表示
		uiLabel.text = text;

		switch (colorNo)
		{
		//ダメージカラー
		case 1:
			uiLabel.color = damageColor;
			break;
			//クリティカルカラー
		case 2:
			uiLabel.color = criticalColor;
			break;
			//回復カラー
		case 3:
			uiLabel.color = recoveryColor;
			uiLabel.text = "+" + text;
			break;
			//ノーマルカラー
		default:
			uiLabel.color = normalColor;
			break;
		}

		Color color = uiLabel.color;
		cloneTransform.localPosition = getGUIScreenPosition(position,z);
		Vector3 nowPosition = cloneTransform.localPosition;

		//動きの数値初期化
		if (0f == speed && 0f == fadeSpeed)
		{
			// With no movement and no fade given, a fade of 0.5 per second is used so the text
			// still disappears.
			fadeSpeed = 0.5f;
		}
		float nowTime = 0f;

		//初めに拡大された状態から表示
		switch (moveType)
		{
		case 1:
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
			// Types 2 and 3 stay in place; type 1 keeps rising after its scale phase.
			speed = 0;
		}
		
		//表示
		NGUITools.SetActive(clone, true);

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
				// Shrinks from criticalFontSize until the next step would reach afterFontSize,
				// e.g. 5 to 3.5 at 20 per second takes about 0.075 s; the last scale applied stays
				// just above afterFontSize.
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
		
		// nowTime starts after the scale phase. With the defaults the text waits 0.3 s, then rises
		// 100 units and loses 0.5 alpha per second until 0.8 s, and is hidden at about 0.75 alpha.
		while(true)
		{
			nowTime += Time.deltaTime;
			if(nowTime >= delayTime)
			{
				//上に上がる
				if(speed > 0)
				{
					nowPosition.y += speed * Time.deltaTime;
					cloneTransform.localPosition = nowPosition;
				}
				//âlpha値
				if(fadeSpeed > 0)
				{
					color.a -= fadeSpeed * Time.deltaTime;
					uiLabel.color = color;
				}
				
				//時間切れで終了
				if(nowTime >= fadeTime)
				{
					NGUITools.SetActive(clone, false);
					yield break;
				}
			}

			yield return 0;
		}
	}
}
