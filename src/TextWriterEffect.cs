/*
 * Reveals a UILabel's text gradually. The object is armed by ResetToBeginning or by being enabled;
 * Update then resets the offset and advances mCurrentOffset through mFullText, timed with
 * RealTime. It skips NGUI markup with ParseSymbol and adds extra delay after newlines and after
 * configured punctuation. New characters appear at once, or, when fadeInTime is set, they are
 * queued in mFade and drawn behind rising alpha tags. When the end is reached and no fades remain,
 * onFinished runs while current points at this writer; Finish ends a running reveal early by
 * showing the whole text.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
[RequireComponent(typeof(UILabel))]

/// <summary>
/// Standard text writer script creates an appearance of a text slowly being typed out.
/// </summary>

public class TextWriterEffect : MonoBehaviour
{
	[System.Serializable]
	public struct DelayOnPeriod2
	{
		public string Char;
		public float Delay;
	}
	
	/// <summary>
	/// Store the current printing instance.
	/// </summary>
	public static TextWriterEffect current;
	private int textNum = 2;
	public bool textSE = true;					//	文字がスクロールする度にSEを鳴らすか
	public string SeName = "se_message1";
	public float fadeInTime;
	public int charsPerSecond = 20;
	public bool PeriodDelay;
	public float delayOnNewLine;
	public DelayOnPeriod2[] delayOnPeriod = new DelayOnPeriod2[3];
	public UIScrollView scrollView;
	public bool keepFullDimensions;
	public UILabel mLabel;
	public string mFullText = string.Empty;
	public int mCurrentOffset = 0;
	public float mNextChar = 0f;
	public bool mReset = true;
	public bool mActive = false;
	public bool mFinish = false;
	public bool mDelay = false;
	
	/// <summary>
	/// Event delegates triggered when the typing has finished.
	/// </summary>
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	
	struct FadeEntry
	{
		public int index;
		public string text;
		public float alpha;
	}
	
	BetterList<FadeEntry> mFade = new BetterList<FadeEntry>();
	
	/// <summary>
	/// Whether the print operation is still in progress.
	/// </summary>
	public bool isActive { get { return mActive; } }
	
	/// <summary>
	/// Reset the text writer to the beginning.
	/// </summary>
	public void ResetToBeginning ()
	{
		// 強制終了
		Finish();
		// Finish runs while mActive still holds its old value, so a reveal already in progress
		// fires onFinished before the restart; these flags then make the next Update begin from
		// offset zero.
		mReset = true;
		mActive = true;
		mFinish = false;
	}
	
	/// <summary>
	/// Finish playing sequence.
	/// </summary>
	public void Finish ()
	{
		if (mActive)
		{
			mActive = false;
			// If the reset has not been processed yet, nothing has been printed, so the full text
			// is not forced onto the label.
			if (!mReset)
			{
				mCurrentOffset = mFullText.Length;
				mFade.Clear();
				mLabel.text = mFullText;
			}
			
			if (keepFullDimensions && scrollView != null) scrollView.UpdatePosition();

			// current is set only while the callbacks run, so a handler can find the writer that
			// finished.
			current = this;
			EventDelegate.Execute(this.onFinished);
			current = null;
		}
	}
	
	/// <summary>
	/// Cache the label and clear the text.
	/// </summary>
	void Start () 
	{
		if (mLabel == null)
		{
			mLabel = GetComponent<UILabel>();
		}

		mFullText = string.Empty;
	}

	void OnEnable () {
		// This arms the same restart as ResetToBeginning but skips Finish, so no onFinished fires
		// on enable.
		mReset = true;
		mActive = true;
		mFinish = false;
	}
	
	/// <summary>
	/// Update the text animation.
	/// </summary>
	void Update ()
	{
		if (!mActive) return;

		// 初期化処理
		if (mReset)
		{
			mCurrentOffset = 0;
			mNextChar = 0f;
			mReset = false;
			mFinish = false;
			mFade.Clear();

			if (keepFullDimensions && scrollView != null) scrollView.UpdatePosition();
		}
		
		// Continue printing while time permits
		while (mCurrentOffset < mFullText.Length && mNextChar <= RealTime.time)
		{
			int offsetPrev = mCurrentOffset;
			
			// Clamped to at least 1 so the delay below never divides by zero.
			charsPerSecond = Mathf.Max(1, charsPerSecond);
			// Whole markup tags at the offset are consumed without costing time, then one visible
			// character is consumed.
			while (NGUIText.ParseSymbol(mFullText, ref mCurrentOffset)) { }

			++mCurrentOffset;
			float delay = (1f / charsPerSecond);
			
			char ch = offsetPrev < mFullText.Length ? mFullText[offsetPrev] : '\n';
			
			mDelay = false;
			if (ch == '\n')
			{
				delay += delayOnNewLine;
			}
			else if(PeriodDelay)
			{
				// Punctuation pauses apply only when at least two characters follow, so a mark at
				// the very end gets no pause.
				if(offsetPrev + 2 < mFullText.Length){
					for(int i = 0; i < delayOnPeriod.Length; ++i)
					{
						if(delayOnPeriod[i].Char.Length > 0 
							&& delayOnPeriod[i].Delay > 0 
							&& ch == delayOnPeriod[i].Char[0])
						{
							// A full-width exclamation followed by one or two more full-width ! or
							// ? marks is shown as one step with 0.1 s extra. For example, with
							// "！？！x" both offsets advance by 2, so all three marks appear
							// together.
							if(ch == '！'){
								if(mFullText[offsetPrev + 1] == '！' || mFullText[offsetPrev + 1] == '？')
								{
									if(mFullText[offsetPrev + 2] == '！' || mFullText[offsetPrev + 2] == '？'){
										delay += 0.1f;
										offsetPrev += 2;
										mCurrentOffset += 2;
									} else {
										delay += 0.1f;
										offsetPrev++;
										mCurrentOffset++;
									}
								}
							}
							// The first matching entry wins; entries with an empty Char or a
							// non-positive Delay are skipped.
							delay += delayOnPeriod[i].Delay;
							mDelay = true;
							break;
						}
					}
				}
			}
			
			// Zero marks the first step since the reset, so the schedule is anchored to the
			// current time. After that, delays add to the scheduled time, which keeps the rate
			// steady despite frame jitter.
			if (mNextChar == 0f)
			{
				mNextChar = RealTime.time + delay;
			}
			else
			{
				mNextChar += delay;
			}

			if (fadeInTime != 0f)
			{
				FadeEntry fade;
				fade.index = offsetPrev;
				fade.alpha = 0f;
				// An entry covers the whole span printed this step, including any skipped tags and
				// grouped marks.
				fade.text = mFullText.Substring(offsetPrev, mCurrentOffset - offsetPrev);
				mFade.Add(fade);
			}
			else
			{
				// テキストを更新
				mLabel.text = keepFullDimensions ?
					(mFullText.Substring(0, mCurrentOffset) + "[00]" + mFullText.Substring(mCurrentOffset)) :
					mFullText.Substring(0, mCurrentOffset);
					
				// With keepFullDimensions the label already holds the full text, so the scroll
				// view is only repositioned as the label grows.
				if ((keepFullDimensions == false) && scrollView != null){
					scrollView.UpdatePosition();
				}
			}
		}
		
		// フェードインさせながら文章を進ませる
		if (mFade.size != 0)
		{
			for (int i = 0; i < mFade.size;)
			{
				FadeEntry fade = mFade[i];
				// Alpha rises by frame time over fadeInTime; for example, with 0.5 s at 60 fps an
				// entry lasts about 30 frames.
				fade.alpha += RealTime.deltaTime / fadeInTime;
				
				if (fade.alpha < 1f)
				{
					mFade[i] = fade;
					++i;
				}
				else
				{
					// i is not advanced here, because the next entry shifts into slot i.
					mFade.RemoveAt(i);
				}
			}
			
			// テキストを更新
			if (mFade.size == 0)
			{
				if (keepFullDimensions) mLabel.text = mFullText.Substring(0, mCurrentOffset) + "[00]" + mFullText.Substring(mCurrentOffset);
				else mLabel.text = mFullText.Substring(0, mCurrentOffset);
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				
				for (int i = 0; i < mFade.size; ++i)
				{
					FadeEntry fade = mFade[i];
					// Text before the first fading entry is written without a tag; each fading
					// span then gets its own encoded alpha prefix.
					if (i == 0) sb.Append(mFullText.Substring(0, fade.index));
					sb.Append('[');
					sb.Append(NGUIText.EncodeAlpha(fade.alpha));
					sb.Append(']');
					sb.Append(fade.text);
				}

				if (keepFullDimensions)
				{
					sb.Append("[00]");
					sb.Append(mFullText.Substring(mCurrentOffset));
				}
				
				mLabel.text = sb.ToString();
			}
		}	// 文章を流し終わった時の処理
		else if (mCurrentOffset == mFullText.Length){
			current = this;
			mActive = false;
			mFinish = true;
			EventDelegate.Execute(this.onFinished);
			current = null;
		}
	}
}
