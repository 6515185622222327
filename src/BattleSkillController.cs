/*
 * Drives the four battle skill buttons. Start finds the buttons and hides them. setSkillButton
 * arms one slot with a cooldown and a use count, enableSkillButton and disableSkillButton switch
 * all armed slots on or off, and startSkill passes a press to PlayerController and then spends a
 * use. While a slot cools down, a coroutine drains its SpriteMask from 1 to 0 over waitTime with
 * the collider off. Slot flags isSet and enable, the count and the stored enumerators are shared
 * by every method, and setSkillButton must arm a slot before the other methods act on it.
 */
using UnityEngine;
using System.Collections;

public class BattleSkillController : MonoBehaviour {
	
	public bool showSkillNum = true,useMaskTimer = true;
	public bool skillUseOnlyOnce = false;
	public bool ready = false;
	
	public GameObject SkillButtonRoot;
	
	private PlayerController playerController;
	/// <summary>
	/// One enumerator per slot: setSkillButton builds it without running it, enableSkillButton
	/// starts it, and disableSkillButton stops that same instance.
	/// </summary>
	private IEnumerator[] maskTimer = new IEnumerator[4];
	[System.Serializable]
	public class SkillBtn
	{
		public GameObject skillBtn;
		public UISprite SkillSprite;
		public UISprite SpriteMask;
		public UILabel NumLabel;
		public float waitTime;
		public int num;
		public bool isSet,enable;
	}
	
	public SkillBtn[] skillArr = new SkillBtn[4];
	
	void Start()
	{
		if(SkillButtonRoot == null)
		{
			SkillButtonRoot = GameObject.Find("UIRoot/Camera/Anchor/MainPanel/SkillButton");
		}
		
		if(SkillButtonRoot != null)
		{
			for(int i=0;i<4;i++)
			{
				// The button, its sprite and its count label are looked up when any is missing.
				if(skillArr[i].skillBtn == null ||
					skillArr[i].SkillSprite == null ||
						skillArr[i].NumLabel == null)
				{
					// Children are looked up as "Skill0" to "Skill3" under the root, each with a
					// child "Num" that holds the count label.
					skillArr[i].skillBtn = SkillButtonRoot.transform.FindChild("Skill" + i).gameObject;
					skillArr[i].SkillSprite = skillArr[i].skillBtn.GetComponent<UISprite>();
					skillArr[i].NumLabel = skillArr[i].skillBtn.transform.FindChild("Num").GetComponent<UILabel>();
					
				}
				
				if(skillArr[i].skillBtn != null)
				{				
					// Every button starts hidden and unclickable until setSkillButton shows it.
					skillArr[i].skillBtn.SetActive(false);
					skillArr[i].skillBtn.collider.enabled = false;
					skillArr[i].SkillSprite.enabled = false;
					
					if(!showSkillNum)
					{
						skillArr[i].NumLabel.gameObject.SetActive(false);
					}
				}
			}
		}
		
	}
	
	public void setSkillButton(int number, float waitTime, int Num)
	{
		if(SkillButtonRoot != null)
		{
			// An index at or past the array length is logged and the slot is left unchanged.
			if(skillArr.Length > number)
			{
				if(skillArr[number].skillBtn != null && skillArr[number].SkillSprite != null)
				{
					skillArr[number].skillBtn.SetActive(true);
					skillArr[number].SkillSprite.enabled = true;
					skillArr[number].waitTime = waitTime;
					skillArr[number].num = Num;
					if(showSkillNum)
					{
						skillArr[number].NumLabel.text = Num.ToString();
					}
					if(Num > 0)
					{
						skillArr[number].isSet = true;
						if(useMaskTimer)
						{
							// Passing 0 means the full waitTime is used, and the enumerator only
							// runs once enableSkillButton hands it to StartCoroutine.
							maskTimer[number] = MaskTimer(number, 0);
						}
						
					}
					else
					{
						// A zero or negative count clears isSet, so enable and disable skip
						// this slot and its collider stays off.
						skillArr[number].isSet = false;
						skillArr[number].skillBtn.collider.enabled = false;
					}
				}
				else
				{
					if(skillArr[number].skillBtn != null)
					{
						skillArr[number].skillBtn.collider.enabled = false;
					}
					if(skillArr[number].SkillSprite != null)
					{
						skillArr[number].SkillSprite.enabled = false;
					}
				}
			}
			else
			{
				Garvevik.Debug.Log("number out of range:" + number);
			}
			
			// ready turns true after any call while the root exists, including an out-of-range
			// number.
			ready = true;
		}
	}
	
	public void enableSkillButton(bool setTimer)
	{
		if(SkillButtonRoot != null)
		{
			for(int i=0;i<4;i++)
			{
				if(skillArr[i].isSet && skillArr[i].skillBtn != null && skillArr[i].SkillSprite != null)
				{
					skillArr[i].enable = true;
					skillArr[i].skillBtn.collider.enabled = true;
					// With setTimer the button stays locked through a full cooldown, and without
					// it the mask is cleared so the button is usable at once.
					if(setTimer)
					{
						if(useMaskTimer)
						{
							StartCoroutine(maskTimer[i]);
						}
						else
						{
							skillArr[i].SpriteMask.fillAmount = 0;
							skillArr[i].enable = true;
							skillArr[i].skillBtn.collider.enabled = true;
						}
					}
					else
					{
						skillArr[i].SpriteMask.fillAmount = 0;
					}
				}
			}
		}
	}
	
	public void disableSkillButton()
	{
		if(SkillButtonRoot != null)
		{
			for(int i=0;i<4;i++)
			{				
				if(skillArr[i].isSet && skillArr[i].skillBtn != null && skillArr[i].SkillSprite != null)
				{					
					if(useMaskTimer)
					{
						StopCoroutine(maskTimer[i]);
					}
					skillArr[i].enable = false;
					skillArr[i].skillBtn.collider.enabled = false;
					// A fill of 1 shows the button fully covered while it is disabled.
					skillArr[i].SpriteMask.fillAmount = 1;
				}
			}
		}
	}
	
	public bool startSkill(int number, int nowSkillNum)
	{
		bool result = false;
		
		// A press counts only when the slot is armed and not cooling down, because MaskTimer
		// clears enable for the whole cooldown.
		if(skillArr[number].isSet && skillArr[number].enable && skillArr[number].skillBtn != null && skillArr[number].SkillSprite != null)
		{
			if(playerController == null)
			{
				playerController = GameObject.FindWithTag("Player").GetComponent<PlayerController>();
			}
			
			if(playerController != null)
			{
				bool playerResult = false;
				
				// PlayerController decides whether the skill fires, and the count and cooldown
				// change only when it returns true.
				playerResult = playerController.SkillActionReceive(number);
				
				if(playerResult)
				{					
					// The count comes from the caller's nowSkillNum and not the stored num, so
					// nowSkillNum 3 leaves num and the label at 2.
					skillArr[number].num = nowSkillNum-1;
					if(showSkillNum)
					{
						skillArr[number].NumLabel.text = skillArr[number].num.ToString();
					}
					
					if(skillUseOnlyOnce)
					{
						skillArr[number].isSet = false;
						skillArr[number].SpriteMask.fillAmount = 1;
						skillArr[number].enable = false;
						skillArr[number].skillBtn.collider.enabled = false;
					}
					else
					{					
						if(useMaskTimer)
						{
							// A new enumerator replaces the stored one and starts at once, so
							// disableSkillButton stops this run.
							maskTimer[number] = MaskTimer(number, 0);
							StartCoroutine(maskTimer[number]);
						}
						else
						{
							skillArr[number].SpriteMask.fillAmount = 0;
							skillArr[number].enable = true;
							skillArr[number].skillBtn.collider.enabled = true;
						}
					}
					result = true;
				}
			}
		}
		else
		{
			Garvevik.Debug.Log("useSkill fail");
		}
		
		return result;
	}
	
	public IEnumerator MaskTimer(int number, float setTimer)
	{
		
		// The coroutine exits when the slot is unarmed or already disabled, so it must be started
		// while enable is still true.
		if(!skillArr[number].isSet || !skillArr[number].enable || skillArr[number].skillBtn == null  || skillArr[number].SkillSprite == null)
		{
			Garvevik.Debug.Log("MaskTimer break1");
			yield break;
		}
		
		// A zero waitTime leaves the button usable and keeps the division below from being by
		// zero.
		if(skillArr[number].waitTime == 0)
		{
			Garvevik.Debug.Log("MaskTimer break2");
			yield break;
		}
		Garvevik.Debug.Log("MaskTimer Start");
		float Timer = 0;
		
		// A positive setTimer sets the seconds left, and any other value uses the full waitTime.
		if(setTimer > 0)
		{
			Timer = setTimer;
		}
		else
		{
			Timer = skillArr[number].waitTime;
		}
		
		skillArr[number].SpriteMask.fillAmount = 1;
		skillArr[number].enable = false;
		skillArr[number].skillBtn.collider.enabled = false;
		
		while(Timer > 0)
		{
			Timer-=Time.deltaTime;
			// The fill is the time left over the total, so with waitTime 4 and 1 second left it is
			// 0.25. On the last frame it can dip below 0 before the line after the loop sets it to
			// 0.
			skillArr[number].SpriteMask.fillAmount = Timer/skillArr[number].waitTime;
			yield return 0;
		}
		skillArr[number].SpriteMask.fillAmount = 0;
		skillArr[number].enable = true;
		skillArr[number].skillBtn.collider.enabled = true;
	}
}
