/*
 * Pools effect objects under four root transforms and plays them by name. Start fills in any unset
 * roots by scene path, then clones the common and environment prefabs as inactive children. Skill
 * and UI clones are made only when initializeSkillData or initializeUIEffectData is called. Each
 * play method reuses the first inactive child with the matching name, or clones the matching
 * prefab, then hands it to a coroutine that moves it in 0.2 s steps and deactivates it when done,
 * which returns it to the pool. ShakeObject separately swings a transform back and forth on x for
 * a set time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectController : MonoBehaviour
{
	/// <summary>
	/// Set false in Start and true once initializeCommonData has cloned the common and environment
	/// prefabs; no method here waits on it.
	/// </summary>
	public bool effectReady;
	
	/// <summary>
	/// These parents double as the pools: the play methods search their children by name and by
	/// active state, so the inactive children of each root are the free instances of that kind.
	/// </summary>
	public Transform CommonEffectRoot;
	public Transform SkillEffectRoot;
	public Transform EnvironmentEffectRoot;
	public Transform UIEffectRoot;
	
	public int     effectQuality = 1;
	/// <summary>
	/// Distance on each of x and y under which mode 0 counts the effect as arrived; z is never
	/// compared.
	/// </summary>
	public float   effectEndMargin = 5.0f;
	/// <summary>
	/// Upper bound in seconds for the targeted coroutines; with 0.2 s steps, 10 s allows about 50
	/// steps before the loop exits, whatever the mode.
	/// </summary>
	public float   breakeTime      = 10.0f;
	public float   swellingCoefficient = 100.0f;
	/// <summary>
	/// Render queue forced onto UI effect materials and those of their direct children, which sets
	/// the order in which they draw against other materials.
	/// </summary>
	public int     rQueue = 4000;
	
	/// <summary>
	/// Prefabs by kind; each clone is renamed to its prefab's name so the play methods can find it
	/// by effectName.
	/// </summary>
	public List<GameObject> CommonEffectList = new List<GameObject>();
	public List<GameObject> SkillEffectList  = new List<GameObject>();
	public List<GameObject> EnvironmentEffectList = new List<GameObject>();
	public List<GameObject> UIEffectList    = new List<GameObject>();


    void Start()
    {
		effectReady = false;
		
        // Roots left unassigned in the inspector are looked up by hierarchy path; if Find returns
        // null, reading transform throws, so these objects must exist when Start runs.
        if( CommonEffectRoot == null )
        {
			CommonEffectRoot = GameObject.Find("EffectRoot/CommonEffect").transform;
        }

        if( SkillEffectRoot == null )
        {
			SkillEffectRoot = GameObject.Find("EffectRoot/SkillEffect").transform;
        }

        if( EnvironmentEffectRoot == null )
        {
			EnvironmentEffectRoot = GameObject.Find("EffectRoot/EnvironmentEffect").transform;
        }

        if( UIEffectRoot == null )
        {
			UIEffectRoot  = GameObject.Find("UIRoot/UIEffectRoot").transform;
        }
		// The coroutine does all of its cloning before its single yield, so the prewarm finishes
		// within this first step.
		StartCoroutine(initializeCommonData());
    }
	
	/// <summary>
	/// Creates one inactive clone per non-null prefab in the common and environment lists, then
	/// sets effectReady.
	/// </summary>
	IEnumerator initializeCommonData()
    {
		GameObject CloneObj = null ;
		
		if( CommonEffectList.Count > 0 )
        {
       		for( int i=0; i<CommonEffectList.Count; i++ )
        	{
				if( CommonEffectList[i] != null )
				{
					CloneObj = Instantiate(CommonEffectList[i]) as GameObject;
					// Resetting the name drops the clone suffix Unity adds, so the clone matches
					// the effectName lookups.
					CloneObj.name = CommonEffectList[i].name;
					
					CloneObj.transform.parent = CommonEffectRoot;
					// Starting inactive is what marks a clone as free for the play methods.
					CloneObj.gameObject.SetActive(false);
				}
			}
		}
    
        if ( EnvironmentEffectList.Count > 0 )
        {
        	for (int i = 0; i < EnvironmentEffectList.Count; i++)
        	{
				if( EnvironmentEffectList[i] != null )
				{
		            CloneObj = Instantiate(EnvironmentEffectList [i]) as GameObject;
		            CloneObj.name = EnvironmentEffectList [i].name;
		            
		            CloneObj.transform.parent = EnvironmentEffectRoot;
		            CloneObj.gameObject.SetActive(false);
				}
			}
		}
			
		effectReady = true;
		
        yield return 0 ;
    }
	
	#region public メソッド
	
	/// <summary>
	/// Clones each skill prefab once under SkillEffectRoot, inactive; each call adds another clone
	/// per prefab to the pool.
	/// </summary>
	public void initializeSkillData()
	{
		if ( SkillEffectList.Count > 0 )
		{
			for ( int i=0; i<SkillEffectList.Count; i++ )
			{
		        GameObject CloneObj = Instantiate(SkillEffectList [i]) as GameObject;
		        CloneObj.name = SkillEffectList [i].name;
		        
		        CloneObj.transform.parent = SkillEffectRoot;
		        CloneObj.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Like initializeSkillData for UI prefabs, but it parents through NGUITools.AddChild and sets
	/// rQueue on the clone's material and on each direct child's; grandchildren keep their own
	/// queue.
	/// </summary>
	public void initializeUIEffectData()
	{
		if ( UIEffectList.Count > 0 )
		{
			for ( int i=0; i<UIEffectList.Count; i++ )
			{
		        GameObject CloneObj = NGUITools.AddChild( UIEffectRoot.gameObject, UIEffectList[i] ) ;
		        CloneObj.name = UIEffectList[i].name;
		        CloneObj.SetActive(false);
				// renderer.material gives this object its own material instance, so the queue
				// change does not touch the shared prefab material.
				CloneObj.renderer.material.renderQueue = rQueue;
				Transform childrenTrans = CloneObj.transform;
				for( int j = 0 ; j < childrenTrans.childCount ; j++ )
				{
					childrenTrans.GetChild(j).gameObject.renderer.material.renderQueue = rQueue;
				}
			}
		}
	}


    /// <summary>
    /// エフェクト終了
    /// </summary>
    /// <param name="kind">0:CommonEffect、1:SkillEffect、2:EnvironmentEffect、3:UIEffect</param>
    public void DisableEffect(int kind)
    {
        // Deactivating every child of the chosen root returns that whole kind to the pool; a kind
        // outside 0 to 3 does nothing.
        if (kind == 0)
        {
            foreach (Transform child in CommonEffectRoot)
            {
                child.gameObject.SetActive(false);
            }
        }
        else if (kind == 1)
        {
            foreach (Transform child in SkillEffectRoot)
            {
                child.gameObject.SetActive(false);
            }
        }
        else if (kind == 2)
        {
            foreach (Transform child in EnvironmentEffectRoot)
            {
                child.gameObject.SetActive(false);
            }
        }
        else if (kind == 3)
        {
            foreach (Transform child in UIEffectRoot)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Common Effect 再生
    /// </summary>
    /// <param name="effectName">エフェクト名</param>
    /// <param name="position">エフェクトを表示する位置</param>
    /// <param name="direction">エフェクトを表する方向</param>
    /// <param name="velocity">進む速度</param>
    public GameObject CommonEffectPlay(string effectName, Vector3 position, Vector3 direction, Vector3 velocity)
    {
        GameObject effectObj = null;
        // The first inactive child with exactly this name wins, so instances that are still
        // playing are never taken over.
        foreach ( Transform child in CommonEffectRoot )
        {
            if (child.gameObject.activeSelf == false && child.name == effectName )
            {
                effectObj = child.gameObject;
                break;
            }
        }
		
        // With no free instance, the first prefab with this name is cloned into the pool; an
        // unknown name leaves effectObj null, and the method returns null.
        if (effectObj == null)
        {
            for (int i = 0; i < CommonEffectList.Count; i++)
            {
				if( CommonEffectList[i].name == effectName )
				{
                	effectObj = Instantiate(CommonEffectList[i]) as GameObject;
                	effectObj.name = CommonEffectList[i].name;
                	
	                effectObj.transform.parent = CommonEffectRoot;
	                effectObj.SetActive(false);
	                break;
				}
            }
        }
		
        if (effectObj != null)
        {
            // Particle effects go to the coroutine, which drifts them by velocity and deactivates
            // them once the particles stop; the direction argument is not applied on this path.
            // Other objects are only placed, rotated and shown, and stay active until
            // DisableEffect.
            if (effectObj.particleSystem != null)
            {
                StartCoroutine(EffectStart(effectObj, position, direction, velocity, true));
            }
            else
            {
                effectObj.transform.position = position;
                effectObj.transform.rotation = Quaternion.LookRotation(direction);
                effectObj.SetActive(true);
            }
        }

        // Returning the instance lets the caller adjust or track it; it is null for an unknown
        // name.
        return effectObj;
    }
	
    /// <summary>
    /// Skill Effect 再生
    /// </summary>
    /// <param name="effectName">エフェクト名.</param>
    /// <param name="position">エフェクトを表示する位置</param>
    /// <param name="direction">エフェクトを表する方向</param>
    /// <param name="velocity">進む速度</param>
    public GameObject SkillEffectPlay(string effectName, Vector3 position, Vector3 direction, Vector3 velocity)
    {
        GameObject effectObj = null;
        // Same reuse-then-clone flow as CommonEffectPlay, over SkillEffectRoot and
        // SkillEffectList.
        foreach (Transform child in SkillEffectRoot)
        {
            if (child.gameObject.activeSelf == false && child.name == effectName )
            {
                effectObj = child.gameObject;
                break;
            }
        }
		
        if (effectObj == null)
        {
            for (int i = 0; i < SkillEffectList.Count; i++)
            {
				if( SkillEffectList[i].name == effectName )
				{
                	effectObj = Instantiate(SkillEffectList [i]) as GameObject;
                	effectObj.name = SkillEffectList [i].name;

                	effectObj.transform.parent = SkillEffectRoot;
                	effectObj.SetActive(false);
                	break;
				}
            }
        }

        if (effectObj != null)
        {
            if (effectObj.particleSystem != null)
            {
                StartCoroutine(EffectStart(effectObj, position, direction, velocity, true));
            }
            else
            {
                effectObj.transform.position = position;
                effectObj.transform.rotation = Quaternion.LookRotation(direction);
                effectObj.SetActive(true);
            }
        }

        return effectObj;
    }


    /// <summary>
    /// Environment Effect 再生
    /// </summary>
    /// <param name="effectName">エフェクト名.</param>
    /// <param name="position">エフェクトを表示する位置</param>
    /// <param name="direction">エフェクトを表する方向</param>
    /// <param name="velocity">進む速度</param>
    public GameObject EnvironmentEffectPlay(string effectName, Vector3 position, Vector3 direction, Vector3 velocity)
    {
        GameObject effectObj = null;
        // Same reuse-then-clone flow as CommonEffectPlay, over EnvironmentEffectRoot and
        // EnvironmentEffectList.
        foreach (Transform child in EnvironmentEffectRoot)
        {
            if (child.gameObject.activeSelf == false && child.name == effectName)
            {
                effectObj = child.gameObject;
                break;
            }
        }

        if (effectObj == null)
        {
            for (int i = 0; i < EnvironmentEffectList.Count; i++)
            {
                if (EnvironmentEffectList[i].name == effectName)
				{
					effectObj = Instantiate(EnvironmentEffectList [i]) as GameObject;
					effectObj.name = EnvironmentEffectList [i].name;

					effectObj.transform.parent = EnvironmentEffectRoot;
					effectObj.SetActive(false);
					
					break;
				}
            }
        }
        if (effectObj != null)
        {
            if (effectObj.particleSystem != null)
            {
                StartCoroutine(EffectStart(effectObj, position, direction, velocity, true));
            }
            else
            {
                effectObj.transform.position = position;
                effectObj.transform.rotation = Quaternion.LookRotation(direction);
                effectObj.SetActive(true);
            }
        }

        return effectObj;
    }
	#endregion public メソッド

    #region private メソッド
    /// <summary>
    /// The move runs every 0.2 s and advances the effect by 0.2 s of velocity each step.
    /// </summary>
    IEnumerator EffectStart(GameObject effectObj, Vector3 position, Vector3 direction, Vector3 velocity, bool move)
    {
        // Needs a ParticleSystem on the object; every caller shown checks for one before starting
        // this.
        ParticleSystem targetParticle = effectObj.particleSystem;
        Transform targetTrans = effectObj.transform;

        targetTrans.position = position;
        effectObj.SetActive(true);
		
        // The loop ends at the first 0.2 s check after the system stops playing, so a system that
        // keeps playing keeps this loop running. Example: velocity (5,0,0) moves the effect 1 unit
        // a step, or 5 units a second.
        while (targetParticle.isPlaying)
        {
            if (move)
            {
                //速度移動
                targetTrans.position += (velocity * 0.2f);
            }
            yield return new WaitForSeconds(0.2f);
        }
        // Deactivating returns the object to its pool for the next play call.
        effectObj.SetActive(false);
    }

    /// <summary>
    /// World-space counterpart of UIEffectStart: steers toward toPosition, or toward target's
    /// current position each step when target is set, and stops by mode or by breakeTime.
    /// </summary>
    IEnumerator EffectStart(GameObject effectObj, Vector3 toPosition, GameObject target, float speed, float time, int mode)
    {
        effectObj.SetActive(true);
		
        float nowTime = 0.0f;
        while (true)
        {
            // Each step is 0.2 s apart, so nowTime and the move grow by 0.2 s a step.
            nowTime += 0.2f;

            if (target != null)
            {
                toPosition = target.transform.position;
            }

            // The timeout is tested before any move or mode check, so it overrides every mode;
            // with mode 1 and a time above breakeTime, the effect still stops at breakeTime.
            if (nowTime > breakeTime)
            {
                break;
            }

            // Turns 10 percent of the way toward the goal each step, then advances along the new
            // forward by speed*0.2. With speed 0 it never moves, so mode 0 ends only if it starts
            // within the margin.
            if (speed > 0)
            {
                effectObj.transform.rotation = Quaternion.Slerp(effectObj.transform.rotation, Quaternion.LookRotation(toPosition - effectObj.transform.position), 0.1f);
                effectObj.transform.position += effectObj.transform.forward * speed * 0.2f;
            }

            if (mode == 0)
            {
                if (Mathf.Abs(effectObj.transform.position.x - toPosition.x) < effectEndMargin)
                {
                    if(Mathf.Abs(effectObj.transform.position.y - toPosition.y) < effectEndMargin)
                    {
                        break;
                    }
                }
            }
            else if (mode == 1)
            {
               if (nowTime > time)
               {
                    break;
               }
            }
            else if (mode == 2)
            {
                // Mode 2 without a ParticleSystem, or any mode value other than 0 to 2, runs until
                // breakeTime.
                if (effectObj.particleSystem != null)
                {
                    if (!effectObj.particleSystem.isPlaying)
                    {
                        break;
                    }
                }
            }

            yield return new WaitForSeconds(0.2f);
        }

        effectObj.SetActive(false);

    }
	
    #endregion private メソッド

    #region UI用Effect
    /// <summary>
    /// エフェクト再生
    /// </summary>
    /// <param name="effectName">エフェクト名.</param>
    /// <param name="fromPosition">エフェクト発生座標</param>
    /// <param name="toPosition">目標座標</param>
    /// <param name="target">エフェクト描画後の目標オブジェクト(ローカル座標)</param>
    /// <param name="speed">エフェクトの移動速度</param> 
    /// <param name="time">エフェクト描画時間</param>
    /// <param name="mode">(0)到着後 (1)move時間後 (2)パーティクル再生終了後 にエフェクト非表示</param>
    public GameObject UIEffectPlay(string effectName, Vector3 fromPosition, Vector3 toPosition, GameObject target = null, float speed = 0f, float time = 0f, int mode = 2)
    {
        GameObject effectObj = null;
        // Free instances are found through NGUITools.GetActive, and only the reused one is placed
        // here; fromPosition is in UIEffectRoot's local space.
        foreach (Transform child in UIEffectRoot.transform)
        {
            if (NGUITools.GetActive(child.gameObject) == false && child.name == effectName )
            {
                effectObj = child.gameObject;
                effectObj.transform.localPosition = fromPosition;
                break;
            }
        }

        // New clones get the same rQueue treatment as initializeUIEffectData.
        if (effectObj == null)
        {
            for (int i = 0; i < UIEffectList.Count; i++)
            {
				if( UIEffectList[i].name == effectName )
				{
                	effectObj = NGUITools.AddChild( UIEffectRoot.gameObject, UIEffectList[i] ) ;
                	effectObj.name = UIEffectList [i].name;
        	        effectObj.transform.localPosition = fromPosition;
        	        effectObj.SetActive(false);
					//RenderQueue変更
					effectObj.renderer.material.renderQueue = rQueue;
					Transform childrenTrans = effectObj.transform;
					for( int j = 0 ; j < childrenTrans.childCount ; j++ )
					{
						childrenTrans.GetChild(j).gameObject.renderer.material.renderQueue = rQueue;
					}
					
					break;
				}
            }
        }

        if (effectObj != null)
        {
            // Every UI effect, particle or not, goes through UIEffectStart, and mode defaults to 2
            // (end when the particles stop).
            StartCoroutine(UIEffectStart(effectObj, toPosition, target, speed, time, mode));
        }

        return effectObj;
    }

    /// <summary>
    /// Same loop as the world-space EffectStart, but it reads local positions, follows target's
    /// localPosition and toggles activity through NGUITools.
    /// </summary>
    IEnumerator UIEffectStart(GameObject effectObj, Vector3 toPosition, GameObject target, float speed, float time, int mode)
    {
        NGUITools.SetActive( effectObj, true ) ;
		
        float nowTime = 0.0f;
        while (true)
        {
            nowTime += 0.2f;

            if (target != null)
            {
                toPosition = target.transform.localPosition;
            }

            if (nowTime > breakeTime)
            {
                break;
            }

            if (speed > 0)
            {
                // Rotation and forward are world-space, while the positions are local to
                // UIEffectRoot, so the steering lines up with the goal when UIEffectRoot has no
                // world rotation.
                effectObj.transform.rotation = Quaternion.Slerp(effectObj.transform.rotation, Quaternion.LookRotation(toPosition - effectObj.transform.localPosition), 0.1f);
                effectObj.transform.localPosition += effectObj.transform.forward * speed * 0.2f;
            }

            // Example: margin 5, an effect at x 100 already facing a goal at x 0, speed 50: it
            // advances 10 a step and stops once x and y are both within 5, after about 10 steps or
            // 2 s.
            if (mode == 0)
            {
                if (Mathf.Abs(toPosition.x - effectObj.transform.localPosition.x) < effectEndMargin)
                {
                    if (Mathf.Abs(toPosition.y - effectObj.transform.localPosition.y) < effectEndMargin)
                    {
                        break;
                    }
                }
            }
            else if (mode == 1)
            {
                if (nowTime > time)
                {
                    break;
                }
            }
            else if (mode == 2)
            {
                if (effectObj.particleSystem != null)
                {
                    if (!effectObj.particleSystem.isPlaying)
                    {
                        break;
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }

        NGUITools.SetActive( effectObj, false ) ;
    }

    /// <summary>
    /// シェイクエフェクトを起動する
    /// </summary>
    /// <param name="target">エフェクトをかけたいオブジェクト</param>
    /// <param name="breakTime">持続時間</param>
    /// <param name="speed">速さ</param>
    /// <param name="distance">振れ幅</param>
    public void ShakeObject(GameObject target, float breakTime, float speed, float distance)
    {
        // Null targets are ignored. The shake runs as a coroutine on this controller, so
        // deactivating or destroying this object stops it before the position is reset.
        if (target != null)
        {
			Transform targetTransform = target.transform;
            StartCoroutine(ShakeStart(targetTransform, breakTime, speed, distance));
        }
    }

    /// <summary>
    /// シェイクエフェクトコルーチン
    /// </summary>
    /// <param name="targetTransform">エフェクトをかけたいオブジェクト</param>
    /// <param name="breakTime">持続時間</param>
    /// <param name="speed">速さ</param>
    /// <param name="distance">振れ幅</param>
    public IEnumerator ShakeStart(Transform targetTransform, float breakTime, float speed, float distance)
    {
        // direction starts at -1, so the first pass moves right to start.x + distance; after that,
        // passes alternate between start.x - distance and start.x + distance.
        int direction = -1;
        Vector3 startPosition = targetTransform.localPosition;
        float nowTime = 0.0f;
        // The swing is around the start x.
        float move = startPosition.x;

        // breakTime is checked only between passes, so the shake can overrun it by up to one full
        // pass. Example: distance 10 and speed 100 make each 20-unit pass take about 0.2 s.
        while (breakTime > nowTime)
        {
            if (direction > 0)
            {
                direction = -1;
                // Each inner loop runs until x crosses its bound, so a positive speed is needed
                // for a pass to finish.
                while (targetTransform.localPosition.x > (startPosition.x + direction * distance))
                {
                    move -= speed * RealTime.deltaTime;
                    // y and z are pinned to their start values every frame, so other movement of
                    // the target on those axes is overwritten while it shakes.
                    targetTransform.localPosition = new Vector3(move, startPosition.y, startPosition.z);
                    nowTime += RealTime.deltaTime;
                    yield return 0;
                }
            }
            else
            {
                direction = 1;
                while (targetTransform.localPosition.x < (startPosition.x + direction * distance))
                {
                    move += speed * RealTime.deltaTime;
                    targetTransform.localPosition = new Vector3(move, startPosition.y, startPosition.z);
                    nowTime += RealTime.deltaTime;
                    yield return 0;
                }
            }
            nowTime += RealTime.deltaTime;
            yield return 0;
        }

        // Snapping back to the start position also undoes the overshoot past the last bound.
        targetTransform.localPosition = startPosition;
    }

    #endregion UI用Effect

}
