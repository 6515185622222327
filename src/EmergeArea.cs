/*
 * Lays out five enemy lanes and plays the particle effect of the lane where an enemy touches the
 * trigger. Start builds each lane's X range and moves the child markers onto their lanes before
 * setting ready, and OnTriggerEnter ignores hits until then.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmergeArea : MonoBehaviour {

	IList<GameObject> EmergeMark = new List<GameObject>();//敵人出沒的預告偵測點及作用效果
	
	public bool ready = false;
	public float markOffsetZ = -60;//預告偵測點的Z座標
	
	public float[] lineCenter = new float[]{-50, -25, 0, 25, 50};//用來設定五線各自的中心點
	public float lineWidth = 25;//設定五線寬度
	private List<Vector2> SearchPositionX = new List<Vector2>();
	
	void Start () {
		for(int i=0;i<5;i++)//五線寬度設定
		{
			// Each lane spans its center plus or minus half the width, so with the defaults the
			// center lane covers -12.5 to 12.5.
			SearchPositionX.Add(new Vector2(lineCenter[i]-lineWidth/2f,lineCenter[i]+lineWidth/2f));
		}
		foreach(Transform child in transform)//設定五線敵人出現點的Z軸
		{
			EmergeMark.Add(child.gameObject);
		}
		// Children beyond the number of lane centers keep their positions.
		for( int i=0;i<EmergeMark.Count;i++)
		{
			if(lineCenter.Length > i)
			{
				EmergeMark[i].transform.position = 
					new Vector3(lineCenter[i],EmergeMark[i].transform.position.y,markOffsetZ);
			}
		}
		ready = true;//完成初始化後，設定為"可用"
	}
	
	void OnTriggerEnter(Collider target)//敵人出沒預告偵測
	{
		if(!ready) return;//判斷是否為"可用"
		
		string layerName = LayerMask.LayerToName(target.gameObject.layer);
		if(layerName == "Enemy")//敵人碰觸判斷
		{
			// Neighbouring ranges share an edge, so an X of exactly 12.5 matches the lower lane
			// first.
			int i = SearchPositionX.FindIndex(x => x.x <= target.transform.position.x && x.y >= target.transform.position.x);
			if(i >= 0)//比對敵人碰觸位置，並驅動對應線的特殊效果
			{
				EmergeMark[i].particleSystem.Play();
			}
		}
		
	}
	
}
