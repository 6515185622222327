/*
 * Plays particle effects where the screen is touched and places them on an NGUI UI. Start runs
 * only when all three effect objects are assigned: it sets the render queue on each effect and its
 * direct children, and it caches the ratio of the UIRoot's active height to the screen height.
 * Only then does the ready flag let Update run. Update reads the first touch: Began plays a tap
 * burst, Moved drags the swipe effect along, and Ended or no touch stops the swipe. pushButton
 * flags a button press and plays the second tap effect, and TapEffectOFF turns all effects off.
 */
using UnityEngine;
#pragma warning disable 0649	// 値が割り当てられない変数に付与

public class TapEffect : MonoBehaviour {
	public bool enableEffect = true;
	
	private float NGUIRatio = 1.0f;
	public GameObject touchEffect;
	public GameObject touchEffect2;
	public GameObject swipeEffect;
	private Transform effectTrans;
	private Transform effectTrans2;
	private Transform swipeEffectTrans;
	[SerializeField]
	private bool isButton;								//	ボタンを押した事を記憶させる
	[SerializeField]
	private bool isOverlap;
	[SerializeField]
	private int rQueue = 4000;								//　描画優先度
	
	private bool TouchMove;								//	スワイプ動作
	private Vector2 startScreenPosition;						//	ドラッグ開始した座標
	private Vector2 nowScreenPosition;							//	現在座標
	private bool ready;

	void Start () {
		if(touchEffect!=null&&touchEffect2!=null&&swipeEffect!=null){
			// The swipe effect is stopped at start so it stays silent until the first Moved phase
			// of a touch.
			swipeEffect.particleSystem.Stop();
			
			effectTrans = touchEffect.transform;
			effectTrans2 = touchEffect2.transform;
			swipeEffectTrans = swipeEffect.transform;
			effectTrans.renderer.material.renderQueue = rQueue;		//　描画優先度を設定
			effectTrans2.renderer.material.renderQueue = rQueue;		//　描画優先度を設定
			swipeEffectTrans.renderer.material.renderQueue = rQueue;		//　描画優先度を設定
			for(int i=0; i<effectTrans.childCount; i++){
				effectTrans.GetChild(i).gameObject.renderer.material.renderQueue = rQueue;
			}
			for(int i=0; i<effectTrans2.childCount; i++){
				effectTrans2.GetChild(i).gameObject.renderer.material.renderQueue = rQueue;
			}
			for(int i=0; i<swipeEffectTrans.childCount; i++){
				swipeEffectTrans.GetChild(i).gameObject.renderer.material.renderQueue = rQueue;
			}

			UIRoot uiRoot = GameObject.FindWithTag ("UIRoot").GetComponent<UIRoot>();
			// This converts screen pixels to UI units; for example, an active height of 640 on a
			// 1280-pixel screen gives 0.5.
			NGUIRatio = (float)uiRoot.activeHeight / (float)Screen.height;

			ready = true;
		}
	}
	
	void Update () {
		// ready stays false when any effect object is missing, so the code below never reaches an
		// unassigned effect.
		if(!ready || !enableEffect) return;
		// 1本以上指が置かれていたとき、
		if(Input.touchCount > 0){
			Touch touch = Input.GetTouch(0);

			// 始めてのタップをしたとき
			if( touch.phase == TouchPhase.Began){
				startScreenPosition = (Vector2)GetNowUIPos(touch.position);
				// When pushButton has already played the second effect for this press, the plain
				// tap burst is skipped. Because of this guard, a TouchEffectPlay call from here
				// can only take its second-effect branch through isOverlap.
				if(!isButton){
					TouchEffectPlay(startScreenPosition);
				}
			}
			
			//	スワイプのエフェクト
			if(touch.phase == TouchPhase.Moved){
				SwipeEffectPlay(true, GetNowUIPos(touch.position));
			}
			
			if(touch.phase == TouchPhase.Ended){
				TouchMove = false;
				SwipeEffectPlay(false, Vector3.zero);
			}
		} else {
			TouchMove = false;
			// A button flag lasts until every finger is lifted, and it is cleared here.
			isButton = false;
			
			//	スワイプのエフェクト
			SwipeEffectPlay(false, Vector3.zero);
		}
	}
	
	private Vector3 GetNowUIPos(Vector2 wTapPoint){
		// The origin moves to the screen centre and the result is scaled. For example, on a
		// 1080×1920 screen with a ratio of 0.5, a tap at (540, 1920) becomes (0, 480). The Vector2
		// converts to a Vector3 with z set to 0.
		Vector2 uiTapPoint = new Vector2( (wTapPoint.x-(float)Screen.width * 0.5f) * NGUIRatio, (wTapPoint.y-(float)Screen.height*0.5f) * NGUIRatio);
		return uiTapPoint;
	}
	
	private void TouchEffectPlay(Vector3 uiTapPoint){
		if(isButton || isOverlap){
			isButton = false;
			touchEffect2.transform.localPosition = uiTapPoint;
			// Clear before Play restarts the burst at the new spot and drops the particles of the
			// previous tap.
			touchEffect2.particleSystem.Clear();
			touchEffect2.particleSystem.Play();
		} else {
			touchEffect.transform.localPosition = uiTapPoint;
			touchEffect.particleSystem.Clear();
			touchEffect.particleSystem.Play();
		}
	}
	
	private void SwipeEffectPlay(bool enable, Vector3 uiTapPoint){
		if(enable){
			swipeEffect.transform.localPosition = uiTapPoint;
			// TouchMove makes the swipe restart only on the first Moved frame of a gesture; later
			// moves just reposition it.
			if(!TouchMove){
				TouchMove = true;
				swipeEffect.particleSystem.Clear();
				swipeEffect.particleSystem.Play();
			}
		} else{
			swipeEffect.particleSystem.Stop();
		}
	}
	
	public void pushButton(){
		isButton = true;
		// Uses the mouse position, put through the same centring and scaling as touches.
		touchEffect2.transform.localPosition = GetNowUIPos((Vector2)Input.mousePosition);
		touchEffect2.particleSystem.Clear();
		touchEffect2.particleSystem.Play();
	}
	
	public void TapEffectOFF(){
		// Update returns early while enableEffect is false, and nothing here sets it back to true.
		enableEffect = false;
		TouchMove = false;
		isButton = false;
		swipeEffect.particleSystem.Stop();
	}
}
