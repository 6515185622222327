/*
 * Waits until the shared CommonController and its effect controller both report readiness, then
 * sets ready. EffectChainStart plays every entry of a ChainSet array through the effect controller
 * in one pass when functionNo is neither 1 nor 2.
 */
using UnityEngine;
using System.Collections;

public class EffectChain : MonoBehaviour {

	/// <summary>
	/// Name, position, direction and velocity of one effect, passed as they are to
	/// CommonEffectPlay.
	/// </summary>
	public		class ChainSet{
		public		string			effectName		= string.Empty;
		public		Vector3			position		= Vector3.zero;
		public		Vector3			direction		= Vector3.one;
		public		Vector3			velocity		= Vector3.one;
		public		float			delay			= 0.1f;
	}
	
	public CommonController commonController;
	private TweenPosition	tweenPosition;
	
	public bool ready;

	void Start () {
		commonController = GameObject.FindWithTag("CommonCont").GetComponent<CommonController>();
		tweenPosition = GetComponent<TweenPosition>();
		StartCoroutine(initializeWindow());	
	}
	
	IEnumerator initializeWindow()
	{
		// mainReady is awaited first, then effectReady; ready stays false until both have been
		// seen true.
		while(!commonController.mainReady)
		{
			yield return 0;
		}
		
		while(!commonController.effectController.effectReady)
		{
			yield return 0;
		}
		
		ready = true;
	}

	public	void	EffectChainStart(ChainSet[] chainSet, int functionNo){
		if(chainSet.Length > 0){
			GameObject[] effectChild = new GameObject[chainSet.Length];
			for(int i = 0 ; i < chainSet.Length ; i ++){
				if(functionNo == 1){
					continue;
				}
				else if(functionNo == 2){
					continue;
				}
				else{
					effectChild[i] = commonController.effectController.CommonEffectPlay(chainSet[i].effectName, chainSet[i].position, chainSet[i].direction, chainSet[i].velocity);
				}
			}
		}
	}
}
