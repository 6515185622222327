/*
 * Plays a skill cut-in animation as a coroutine. CutInAnim first resets the text, image, shadow
 * and panels to fixed start values and shifts the layout up or down by an offset that depends on
 * the skill. It then pauses the game and advances in stages. Each stage waits by polling a value
 * the tweens change (clip position, text scale, image alpha) or by counting one second of unscaled
 * time, and switches UIPlayTween groups before playing the next phase. isCutIN stays true from the
 * first step to the last.
 */
using UnityEngine;
using System.Collections;

public class CutInEffect : MonoBehaviour
{
	[SerializeField]
	private	GameObject	cutInTextObj;
	[SerializeField]
	private	GameObject	cutInTextShadowObj;
	[SerializeField]
	private	GameObject	cutInBG;
	[SerializeField]
	private	GameObject	cutInImageObj;
	[SerializeField]
	private	GameObject	CharaShadowObj;
	[SerializeField]
	private	GameObject	BgEffectObj;
	[SerializeField]
	private	UIPanel		imagePanel;
	[SerializeField]
	private	UIPanel		textPanel;
	[SerializeField]
	private	UIPanel		bgPanel;
	[SerializeField]
	private	UIPanel		bgClip;
	[SerializeField]
	private	UIPlayTween	textPanelTween;
	[SerializeField]
	private	UIPlayTween	imageTween;
	[SerializeField]
	private	UIPlayTween	clipTween;
	[SerializeField]
	private	UIPlayTween	ShadowTween;
	/// <summary>
	/// Set to true at the start of CutInAnim and back to false only after its final step, so it
	/// reads true while the animation runs.
	/// </summary>
	public	bool		isCutIN;

	private	int		SelectNo	= 8;

	public	void	SetSelectNo(int number)
	{
		SelectNo	= number;
	}

	public IEnumerator CutInAnim(int skillID)
	{
		isCutIN	= true;

		Transform	ShadowTrans	= CharaShadowObj.transform;
		Transform	clipTrans	= clipTween.transform;
		Transform	bgTrans		= cutInBG.transform;
		cutInImageObj.transform.localPosition	= Vector3.zero;
		cutInBG.transform.localPosition			= new Vector2(-170.0f, -80.0f);
		imagePanel.clipping	= UIDrawCall.Clipping.None;
		imagePanel.alpha	= 1.0f;
		textPanel.alpha		= 1.0f;
		bgClip.alpha		= 0.0f;
		cutInImageObj.gameObject.SetActive(true);

		ShadowTrans.localScale			= Vector3.one;
		CharaShadowObj.gameObject.SetActive(false);

		Transform	textTrans	= cutInTextObj.transform;
		// Text starts at three times its size; the second wait loop below ends once a tween
		// shrinks it to scale 1 or less.
		textTrans.localScale				= new Vector2(3.0f, 3.0f);
		cutInTextShadowObj.transform.localScale	= new Vector2(0.1f, 0.1f);
		textPanel.transform.localPosition	= Vector3.zero;

		float	clipYOffset		= 0.0f;
		// Only skills 6, 8, 9 and 10 shift the layout; any other ID keeps offset 0. For skillID 8
		// the offset of 100 puts this object at y 260, the image clip center at y 100, the
		// background clip center at y 50 and the background effect at y -100.
		switch (skillID)
		{
		case 6:
			clipYOffset	= 20.0f;
			break;
		case 8:
			clipYOffset	= 100.0f;
			break;
		case 9:
			clipYOffset	= 20.0f;
			break;
		case 10:
			clipYOffset	= 30.0f;
			break;
		}

		transform.localPosition				= new Vector3(0.0f,  160.0f+clipYOffset, 0.0f);
		imagePanel.baseClipRegion			= new Vector4(0.0f,  200.0f-clipYOffset, 900.0f, 1000.0f);
		imagePanel.clipping					= UIDrawCall.Clipping.SoftClip;
		bgClip.baseClipRegion				= new Vector4(0.0f,  150.0f-clipYOffset, 760.0f, 300.0f);
		BgEffectObj.transform.localPosition	= new Vector2(0.0f, -clipYOffset);

		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_useskill1");

		SingletonMonoBehaviour<CommonController>.Instance.windowController.GamePause();

		// Group 0 selects the opening tweens on each UIPlayTween; later steps switch groups before
		// calling Play again.
		clipTween.tweenGroup	= 0;
		ShadowTween.tweenGroup	= 0;
		clipTween.Play(true);
		CharaShadowObj.gameObject.SetActive(true);
		ShadowTween.Play(true);

		// Polls each frame until the clip tween has brought its transform to y -200 or above; only
		// then are the text, background and image tweens started.
		while(clipTrans.localPosition.y < -200.0f)
		{
			yield return 0;
		}

		// Text and shadow sit 230 units lower plus the skill offset, so they keep the same place
		// relative to the shifted layout.
		cutInTextObj.transform.localPosition			= new Vector2(0.0f, -230.0f-clipYOffset);
		cutInTextShadowObj.transform.localPosition		= new Vector2(0.0f, -230.0f-clipYOffset);
		imageTween.tweenGroup	= 0;
		textPanelTween.tweenGroup	= 0;
		ShadowTween.tweenGroup	= 1;
		imageTween.Play(true);
		textPanelTween.Play(true);
		ShadowTween.Play(true);
		cutInBG.SetActive(true);
		BgEffectObj.SetActive(true);
		cutInTextObj.SetActive(true);

		while(textTrans.localScale.x > 1.0f)
		{
			yield return 0;
		}

		cutInTextShadowObj.SetActive(true);

		float	waitTime	= 1.0f;
		// Holds for one second counted with RealTime.deltaTime, which does not depend on
		// Time.timeScale.
		while(waitTime > 0.0f)
		{
			waitTime	-= RealTime.deltaTime;
			yield return 0;
		}

		clipTween.tweenGroup	= 1;
		textPanelTween.tweenGroup	= 1;
		clipTween.Play(true);
		textPanelTween.Play(true);

		// This method never lowers imagePanel.alpha after setting it to 1, so the loop ends only
		// when another component fades the panel to 0.
		while(imagePanel.alpha > 0.0f)
		{
			yield return 0;
		}

		cutInTextObj.SetActive(false);
		cutInTextShadowObj.SetActive(false);
		cutInBG.SetActive(false);
		BgEffectObj.SetActive(false);

		isCutIN	= false;
	}
}
