// Stands in for NGUI's tweens: UITweener, TweenPosition, TweenScale, TweenAlpha, UIPlayTween.
using UnityEngine;
using System.Collections.Generic;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop }

	public Style style = Style.Once;
	public float duration = 1f;
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor = 0f;
	float mDirection = 1f;

	// Moves the factor from 0 to 1 (or back) over duration in unscaled time; Once stops at the end and runs onFinished.
	void Update()
	{
		mFactor += (duration > 0f ? 1f / duration : 1000f) * mDirection * RealTime.deltaTime;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
		Update();
	}

	public void PlayForward()
	{
		Play(true);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = new Vector3(1f, 1f, 1f);
	public Vector3 to = new Vector3(1f, 1f, 1f);

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}

// Drives the alpha of the widget or panel on its object (looked up without adding one); with neither it keeps its own.
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	float mAlpha = 1f;

	public float value {
		get {
			UIWidget[] widgets = GetComponents<UIWidget>();
			if (widgets.Length > 0) return widgets[0].alpha;
			UIPanel[] panels = GetComponents<UIPanel>();
			if (panels.Length > 0) return panels[0].alpha;
			return mAlpha;
		}
		set {
			mAlpha = value;
			UIWidget[] widgets = GetComponents<UIWidget>();
			UIPanel[] panels = GetComponents<UIPanel>();
			if (widgets.Length > 0) widgets[0].alpha = value;
			else if (panels.Length > 0) panels[0].alpha = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}
}

// Plays the tweens of its target (its own object when none is set) whose group matches; a disabled target is switched on first when the scene says so.
public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public bool enableDisabledTarget;

	public void Play(bool forward)
	{
		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
		if (enableDisabledTarget && !go.activeSelf) NGUITools.SetActive(go, true);
		foreach (UITweener tw in go.GetComponents<UITweener>())
		{
			if (tw.tweenGroup != tweenGroup) continue;
			tw.Play(forward);
		}
	}
}
