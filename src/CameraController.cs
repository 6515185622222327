/*
 * Eases the camera toward toPos each frame while moveFlag is set, and restores the saved start
 * position and orthographic size. Start overwrites the field initializers with the scene's actual
 * camera position and size. The move only ends when other code calls ReturnIniPosCheck.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	[System.NonSerialized]
	public bool moveFlag;	//移動中かどうか
	[System.NonSerialized]
	public int moveKind;	//どちらの方向に動くか
	[System.NonSerialized]
	public Vector3 toPos;		//移動先
	[System.NonSerialized]
	public Vector3 iniPos = new Vector3(0,129,-208);		//初期位置
	private float speed = 3;	//速度
	private float goalDis = float.MaxValue;
	[System.NonSerialized]
	public float iniSize = 115;

	// Use this for initialization
	void Start () {
		iniPos = this.transform.position;
		iniSize = Camera.main.orthographicSize;
	}
	
	// Update is called once per frame
	void Update () {
		if(moveFlag){
			MovePosition();
			if(moveKind == 99){
			}
		}
	}
	
	//位置調整
	public void MovePosition(){
		// The factor speed * deltaTime closes a fixed share of the remaining gap each frame, e.g.
		// 3 * 0.016 ≈ 4.8%, so motion slows near toPos and never lands exactly on it.
		this.transform.position = Vector3.Lerp (this.transform.position, toPos, speed * Time.deltaTime);
	}
	
	//初期位置にもどるか確認
	public void ReturnIniPosCheck(){
		float constDis;
		float whiteDis = 2;
		bool finCheck = false;
		bool nowCheck = false;
		
		constDis = Vector3.Distance(toPos,this.transform.position);
		// The move stops within 2 units of toPos, or as soon as the distance grows past the
		// smallest distance recorded in goalDis.
		if(constDis < whiteDis){
			nowCheck = true;
		}
		else if(constDis <= goalDis){
			goalDis = constDis;
		}
		else{
			nowCheck = true;
		}
		
		//nowCheck が True なら 位置調整を終了
		if(nowCheck){
			// Finishing snaps back to the initial position and size rather than staying at toPos.
			IniPosition();
			moveFlag = false;
			// Resetting goalDis lets the next move start its closest-distance tracking fresh.
			goalDis = float.MaxValue;
		}
	}
	
	//初期位置の復帰
	public void IniPosition(){
		this.transform.position = iniPos;
		Camera.main.orthographicSize = iniSize;
	}
}
