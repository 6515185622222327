/*
 * Shows the player's status panel: name, rank, rank-point progress, gold, gems, the AP gauge and
 * the AP recovery countdown, all read from the shared CommonController singleton. Start finds the
 * StatusWindow under the UIRoot-tagged object, caches its UILabel children and starts
 * InitializeLabel. InitializeLabel waits for commonReady, links the AP slider controller and
 * countdown label by child name, and fills the labels. InitializeSlider then sets both sliders and
 * starts statusUpdate, which refreshes AP every UpdateWaitTime seconds. UpdateLabel writes prevRP
 * and needRP and InitializeSlider reads them, so UpdateLabel must run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MydataController : MonoBehaviour
{

    /// <summary>
    /// Root of the panel; every label and both sliders are looked up under it, and if it is null
    /// labelArr stays null and the label methods return early.
    /// </summary>
    private GameObject StatusWindow;
    private UISlider RankSlider;
    private UISlider APSlider;
    private UILabel[] labelArr;
    /// <summary>
    /// Points earned inside the current rank, clamped by UpdateLabel to the range 0..needRP;
    /// divided by needRP it gives the rank slider's fill.
    /// </summary>
    private float prevRP;
    private float needRP;

    private SliderController APSliderController;

    private UILabel APTimeLabel;

    /// <summary>
    /// Seconds between refreshes in statusUpdate.
    /// </summary>
    public float UpdateWaitTime = 1.0f;

    /// <summary>
    /// Set true only at the end of InitializeLabel, after labels and sliders are set up;
    /// statusUpdate's wait loop reads it.
    /// </summary>
    public bool ready =  false;

    // Use this for initialization
    void Start()
    {
        StatusWindow = GameObject.FindWithTag("UIRoot").transform.FindChild("MainPanel/StatusWindow").gameObject;

        if (StatusWindow != null)
        {
            labelArr = StatusWindow.transform.GetComponentsInChildren<UILabel>();
        }

        // Label setup is a coroutine because it has to wait until CommonController reports its
        // data ready.
        StartCoroutine(InitializeLabel());
    }

    private IEnumerator statusUpdate()
    {
        while(!SingletonMonoBehaviour<CommonController>.Instance.commonReady && ready == false)
            yield return 0;

        while (true)
        {
            // TimeLabelChange subtracts this value from APrecoveryTime, so it is treated as
            // seconds already spent in the current recovery period.
            float subTime = SingletonMonoBehaviour<CommonController>.Instance.recoveryAP();

            SliderChange();
            TimeLabelChange(subTime);

            yield return new WaitForSeconds(UpdateWaitTime);
        }
    }

    private IEnumerator InitializeLabel()
    {
        // With no cached labels, nothing is linked and ready stays false.
        if (labelArr == null)
            yield break;

        while (!SingletonMonoBehaviour<CommonController>.Instance.commonReady)
            yield return 0;

        foreach (UILabel chiled in labelArr)
        {
            if (chiled.name == "APLabel")
            {
                if (APSliderController == null)
                {
                    // Fetched on the first match and reused on later runs.
                    APSliderController = chiled.GetComponent<SliderController>();
                }

                APSliderController.max = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getMaxAP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank);
                APSliderController.value = SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap;

                // For example, Ap 15 of max 30 gives a fill of 0.5; values below 1 set the fill
                // straight to 0.
                if (APSliderController.value >= 1)
                {
                    APSliderController.OnSliderChange((float)APSliderController.value / APSliderController.max);
                }
                else
                {
                    APSliderController.OnSliderChange(0);
                }
                

            }
            else if (chiled.name == "APTimeLabel")
            {
                APTimeLabel = chiled;
            }
        }

        // UpdateLabel must come first because it computes prevRP and needRP, which
        // InitializeSlider uses for the rank fill.
        UpdateLabel();
        InitializeSlider();

        ready = true;
    }

    /// <summary>
    /// Labels are matched by GameObject name, so renaming one in the scene stops it from updating
    /// without any error.
    /// </summary>
    public void UpdateLabel()
    {
        if (labelArr == null)
            return;

        foreach (UILabel chiled in labelArr)
        {
            if (chiled.name == "NameLabel")
            {
                // A null or empty name is replaced by a fixed default name.
                if (string.IsNullOrEmpty(SingletonMonoBehaviour<CommonController>.Instance.mydata.Name))
                {
                    chiled.text = "アルフ";
                }
                else
                {
                    chiled.text = SingletonMonoBehaviour<CommonController>.Instance.mydata.Name.ToString();
                }

            }
            else if (chiled.name == "RankLabel")
            {
                chiled.text = SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank.ToString();

            }
            else if (chiled.name == "RPLeftLabel")
            {
                // For example, Rp 250 with a previous-rank threshold of 200 gives prevRP 50; if
                // this rank needs 100, the label reads "50/100".
                prevRP = SingletonMonoBehaviour<CommonController>.Instance.mydata.Rp - SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank - 1, false);
                needRP = SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getNeedRP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank, true) ;

                // The clamp keeps the display inside 0..needRP when Rp is already past the next
                // threshold or below the previous one.
                if (prevRP > needRP)
                    prevRP = needRP;
                else if (prevRP < 0)
                    prevRP = 0;


                chiled.text = prevRP.ToString() + "/" + needRP.ToString();


            }
            else if (chiled.name == "GoldLabel")
            {
                chiled.text = SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold.ToString();

            }
            else if (chiled.name == "GemLabel")
            {
                chiled.text = SingletonMonoBehaviour<CommonController>.Instance.mydata.Gem.ToString();
            }

        }

    }

    private void InitializeSlider()
    {
        if (StatusWindow != null)
        {
            RankSlider = StatusWindow.transform.FindChild("RankSlider").GetComponent<UISlider>();

            if (RankSlider != null)
            {
                // The fill is the share of the rank already earned: 50 of 100 gives 0.5.
                RankSlider.value = prevRP / needRP;
            }

            APSlider = StatusWindow.transform.FindChild("APSlider").GetComponent<UISlider>();
            SliderChange();
            // Passing 0 shows the full APrecoveryTime as remaining until statusUpdate's first
            // tick.
            TimeLabelChange(0);
        }

        // The periodic refresh starts only after the sliders are assigned.
        StartCoroutine(statusUpdate());

    }

    private void SliderChange()
    {
        // The float cast makes this a floating-point division; with integer operands, 7 / 20 would
        // otherwise give 0 instead of 0.35.
        float tempAP = (float)SingletonMonoBehaviour<CommonController>.Instance.mydata.Ap / SingletonMonoBehaviour<CommonController>.Instance.dataCalculation.getMaxAP(SingletonMonoBehaviour<CommonController>.Instance.mydata.Rank);

        if (APSlider != null)
        {
            APSlider.value = tempAP;
        }
    }

    private void TimeLabelChange(float subApTIME)
    {
        // For example, APrecoveryTime 300 and subApTIME 75 leave 225 seconds, shown as "3:45".
        // TimeSpan.Minutes wraps at 60, and values past the recovery time blank the label.
        if (subApTIME <= SingletonMonoBehaviour<CommonController>.Instance.APrecoveryTime)
        {
            System.TimeSpan subTimeSpan = System.TimeSpan.FromSeconds(SingletonMonoBehaviour<CommonController>.Instance.APrecoveryTime - subApTIME);
            APTimeLabel.text = string.Format("{0}:{1:00}", subTimeSpan.Minutes, subTimeSpan.Seconds);
        }
        else
        {
            APTimeLabel.text = string.Empty;
        }

    }

    /// <summary>
    /// Refreshes only the gold text and stops at the first GoldLabel it finds; the other labels are
    /// left alone.
    /// </summary>
    public void ChangeGold()
    {
        if (labelArr != null)
        {
            foreach (UILabel chiled in labelArr)
            {
                if (chiled.name == "GoldLabel")
                {
                    chiled.text = SingletonMonoBehaviour<CommonController>.Instance.mydata.Gold.ToString();
                    break;
                }
            }
        }
    }
}
