/*
 * At start, sets the render queue of its own material and of each direct child's material to
 * rQueue.
 */
using UnityEngine;

public class TouchEffectPlay : MonoBehaviour {
	[SerializeField]
	private int rQueue = 4000;								//　描画優先度

	private void Start () {
		renderer.material.renderQueue = rQueue;		//　描画優先度を設定
		Transform trans = transform;
		for(int i=0; i<trans.childCount; i++){
			trans.GetChild(i).gameObject.renderer.material.renderQueue = rQueue;
		}
	}
}
