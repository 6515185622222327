/*
 * Drives a full-screen NGUI sprite used as a fade mask, plus a second mask object, both found
 * under UIRoot/Telop. Start fills in unset objects by name, shows or hides the fade mask according
 * to AwakeMask, and sets ready, which FadeIn and FadeOut wait on before they touch the sprite. The
 * fades lerp the sprite's alpha over real time. FadeIn hides the mask at the end, while FadeOut
 * leaves it opaque. Fading tracks whether a mask was last shown.
 */
using UnityEngine;
using System.Collections;

public class FadeController : MonoBehaviour
{
	public GameObject screenMask;
	public GameObject ClliderMask;
	private UISprite screenPanel;
	private UISprite clliderWidget;
	public GameObject FadeLoading;
	public bool MaskFlg;
	public bool Fading;
	public bool AwakeMask;
	
    private bool ready = false;
    void Start ()
    {
		ready = false;
		
		if( FadeLoading == null )
		{
	        // A missing path here makes the chained calls throw before the masks are resolved.
	        FadeLoading = GameObject.Find("UIRoot/Telop").transform.FindChild("ScreenMask/FadeLoading").gameObject ;
		}
	
        // If either mask is missing, both are taken from Telop's direct children by exact name,
        // which replaces an assigned one when a matching child exists.
        if (screenMask == null || ClliderMask == null)
        {
        	GameObject TelopObj = GameObject.Find("UIRoot/Telop");
			foreach (Transform child in TelopObj.transform)
			{
				if( child.name == "ScreenMask")
				{
					screenMask = child.gameObject;
				}else if( child.name == "ClliderMask" )
				{
					ClliderMask = child.gameObject;
				}
			}
        }

        // screenMask must be resolved by this point; its alpha starts at 0 unless AwakeMask makes
        // it opaque.
        screenPanel = screenMask.GetComponent<UISprite>();
        screenPanel.alpha = 0;
        if (AwakeMask)
        {
        	MaskFlg = true;
            screenPanel.alpha = 1.0f;
            screenMask.SetActive(true);
			
			if(FadeLoading != null)
			{
				FadeLoading.SetActive(true);
			}
        }
        else
        {
            MaskActive(false);
        }
		
		if( ClliderMask != null )
		{
	        clliderWidget = ClliderMask.GetComponent<UISprite>();
	        NGUITools.SetActive(ClliderMask, false);
		}
		
		ready = true;
	}


    /// <summary>
    /// フェードイン
    /// </summary>
	public IEnumerator FadeIn(float interval, bool loading)
    {
        #region 準備
        while (!ready)
        {
            yield return 0;
        }
        // realtimeSinceStartup keeps the fade moving at the same pace even when Time.timeScale is
        // 0.
        float prevTime = Time.realtimeSinceStartup;
        float time = 0.0f;
        screenPanel.alpha = 1;
        MaskActive(true); 
        if (loading && FadeLoading != null)
        {
	        FadeLoading.SetActive(false) ;
        }
        #endregion

        #region フェード実行
        // Example: interval 1 at 60 frames a second takes alpha from 1 down by about 0.017 a
        // frame; the explicit value after the loop settles the last step.
        while (time <= interval)
        {
            screenPanel.alpha = (Mathf.Lerp(1, 0, time / interval));
            time += (Time.realtimeSinceStartup - prevTime);
            prevTime = Time.realtimeSinceStartup;
            yield return 0;
        }
        #endregion

        #region 終了処理
        screenPanel.alpha = 0;
        MaskActive(false);
        #endregion
    }


    /// <summary>
    /// フェードアウト
    /// </summary>
	public IEnumerator FadeOut(float interval)
    {
        #region 準備
        while (!ready)
        {
            yield return 0;
        }
        float prevTime = Time.realtimeSinceStartup;
        float time = 0.0f;
        screenPanel.alpha = 0;
        MaskActive(true);
        if (FadeLoading != null)
        {
	        FadeLoading.SetActive(false) ;
        }
        #endregion

        #region フェード実行
        while (time <= interval)
        {
            screenPanel.alpha = (Mathf.Lerp(0, 1, time / interval));
            time += (Time.realtimeSinceStartup - prevTime);
            prevTime = Time.realtimeSinceStartup;
            yield return 0;
        }
        #endregion

        #region 終了処理
        // The mask stays active and opaque, so the screen stays covered until FadeIn or
        // EnableMask(false).
        screenPanel.alpha = 1;
        #endregion

    }
	
	/// <summary>
	/// depth is applied only when showing and only when positive; Fading is shared with MaskActive,
	/// so whichever call ran last decides its value.
	/// </summary>
	public void ClliderMaskActive(bool Flag,int depth)
	{
		if( Flag )
		{
			if( depth > 0 )
			{
				clliderWidget.depth = depth;
			}
		}
		NGUITools.SetActive(ClliderMask,Flag);
		
		Fading = Flag;
	}

	private void MaskActive(bool Flag)
	{
        screenMask.SetActive(Flag);
        Fading = Flag;
	}
	
	/// <summary>
	/// Sets MaskFlg and shows the mask at the given alpha, but leaves Fading unchanged.
	/// </summary>
	public void EnableMask(bool Flag,float alpha)
	{
		if(Flag)
		{
			MaskFlg = true;
            screenPanel.alpha = alpha;
            screenMask.SetActive(true);
		}
		else
		{
			MaskFlg = false;
            screenMask.SetActive(false);
		}
	}
}
