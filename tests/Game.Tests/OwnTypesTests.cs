/*
 * Tests smaller game types on their own, on GameObjects made in each test rather than in a scene.
 * The mute listener is driven by answers given to AndroidJavaObject, and AchieveManager by
 * Social's sign-in answer. ToggleColor, TextWriterEffect and WindowAnimation are tested on objects
 * built in place. The constructor resets the static answers and signs out before each test, and
 * Common() makes the CommonController whose AchieveList AchieveManager writes to.
 */
using System.Collections.Generic;
using Garvevik;
using GameDataList;
using UnityEngine;
using Xunit;

public class OwnTypesTests : EngineTest
{
	/// <summary>
	/// Keys in AndroidJavaObject.answers are this class prefix followed by the Java method name.
	/// </summary>
	const string Bridge = "jp.co.dortedor.chogeplugin.Bridge.";

	public OwnTypesTests()
	{
		// answers and signInAnswer are static, so they are reset here; Authenticate then runs with
		// a false answer, and each test starts signed out.
		AndroidJavaObject.answers.Clear();
		Social.signInAnswer = false;
		Social.localUser.Authenticate(null);
	}

	[Fact]
	public void MuteModeListenerCallsListenersOnlyWhenTheDeviceChanges()
	{
		List<MuteModeListener.SoundMode> rings = new List<MuteModeListener.SoundMode>();
		List<MuteModeListener.HeadsetMode> heads = new List<MuteModeListener.HeadsetMode>();
		MuteModeListener.Instance.registerRingerModeChangeListener(m => rings.Add(m));
		MuteModeListener.Instance.registerHeadsetModeChangeListener(m => heads.Add(m));
		// With the default answers, 2 s of polling find no change, so no listener is called.
		Host.Run(2f);
		Assert.Empty(rings);

		AndroidJavaObject.answers[Bridge + "getSoundMode"] = (int)MuteModeListener.SoundMode.SILENT;
		AndroidJavaObject.answers[Bridge + "isHeadsetIn"] = true;
		Host.Run(2f);
		// Each listener is called once; Single fails if later polls called it again for the
		// unchanged mode.
		Assert.Equal(MuteModeListener.SoundMode.SILENT, Assert.Single(rings));
		Assert.Equal(MuteModeListener.HeadsetMode.IN, Assert.Single(heads));
		Assert.Equal(MuteModeListener.SoundMode.SILENT, MuteModeListener.GetSilentModeRealtime());
	}

	CommonController Common()
	{
		CommonController common = new GameObject("CommonController").AddComponent<CommonController>();
		// AchieveManager writes to this list; it starts empty, so each key the test reads was
		// added by the test or by the manager.
		common.achieveList = new AchieveList();
		return common;
	}

	[Fact]
	public void CompleteAchievementSignedOutKeepsTheKeyUnsent()
	{
		CommonController common = Common();
		AchieveManager manager = new GameObject("AchieveManager").AddComponent<AchieveManager>();
		// Signed out, the key is still added but left unsent, and saveAchieve is set so the entry
		// is stored; the CheckALL test sends such a key later.
		manager.CompleteAchievement("TUTORIAL");
		Assert.False(common.achieveList.AchieveData["TUTORIAL"].Sended);
		Assert.True(common.saveAchieve);
	}

	[Fact]
	public void CompleteAchievementSignedInMarksSentButLeavesMissionUnclaimed()
	{
		CommonController common = Common();
		common.achieveList.AchieveData.Add("STORY_1", new AchieveData());
		AchieveManager manager = new GameObject("AchieveManager").AddComponent<AchieveManager>();
		Social.signInAnswer = true;
		bool signedIn = false;
		// signedIn is true right after SignIn returns, so the callback has run by then.
		manager.SignIn(r => signedIn = r);
		Assert.True(signedIn);
		// Sending sets only Sended; Get, the claimed mission reward, stays false and is set by the
		// quest map's reward.
		manager.CompleteAchievement("STORY_1");
		Assert.True(common.achieveList.AchieveData["STORY_1"].Sended);
		Assert.False(common.achieveList.AchieveData["STORY_1"].Get);
	}

	[Fact]
	public void CheckAllSendsCompletedAndClaimedButNotOpenMissions()
	{
		CommonController common = Common();
		common.achieveList.AchieveData.Add("STAR_10", new AchieveData() { Value = 100, Get = true });
		common.achieveList.AchieveData.Add("STAR_30", new AchieveData() { Value = 100 });
		common.achieveList.AchieveData.Add("TUTORIAL", new AchieveData());
		AchieveManager manager = new GameObject("AchieveManager").AddComponent<AchieveManager>();
		// TWITTER is completed while signed out, so only CheckALLAchievement can send it.
		manager.CompleteAchievement("TWITTER");
		Social.signInAnswer = true;
		manager.SignIn(r => { });
		// Sent: the unsent TWITTER, STAR_10 with Value 100 and Get, and TUTORIAL with default
		// data. Not sent: STAR_30, which has Value 100 but no Get.
		manager.CheckALLAchievement();
		Assert.True(common.achieveList.AchieveData["TWITTER"].Sended);
		Assert.True(common.achieveList.AchieveData["STAR_10"].Sended);
		Assert.True(common.achieveList.AchieveData["TUTORIAL"].Sended);
		Assert.False(common.achieveList.AchieveData["STAR_30"].Sended);
		manager.SignOut();
		Assert.False(manager.isSignIn());
	}

	[Fact]
	public void ToggleOnAwakeTurnsOnWhenFirstShown()
	{
		CommonController common = Common();
		GameObject button = new GameObject("Toggle");
		// The object starts inactive, so Awake of the added components waits until
		// SetActive(true), which is when the OnAwake trigger fires.
		button.SetActive(false);
		ButtonMessenger messenger = button.AddComponent<ButtonMessenger>();
		messenger.sendValue = "true";
		ToggleColor toggle = button.AddComponent<ToggleColor>();
		toggle.trigger = ToggleColor.Trigger.OnAwake;
		button.SetActive(true);
		// The toggle turns on, sendValue is emptied and the sprite gets common.activeColor;
		// Common() is created first so that color exists.
		Assert.True(toggle.value);
		Assert.Equal("", messenger.sendValue);
		Assert.Equal(common.activeColor, button.GetComponent<UISprite>().color);
	}

	[Fact]
	public void TypingFinishedHandlersSeeTheWriter()
	{
		TextWriterEffect writer = new GameObject("Text").AddComponent<TextWriterEffect>();
		TextWriterEffect seen = null;
		// One step lets the writer start before the handler and the text are given.
		Host.Step();
		writer.onFinished.Add(new EventDelegate(delegate { seen = TextWriterEffect.current; }));
		writer.mFullText = "ab";
		// ResetToBeginning types mFullText from its start. Within 1 s both characters are shown
		// and onFinished runs, and while it runs current is this writer.
		writer.ResetToBeginning();
		Host.Run(1f);
		Assert.Equal("ab", writer.mLabel.text);
		Assert.Same(writer, seen);
	}

	GameObject Window()
	{
		GameObject window = new GameObject("Window");
		window.AddComponent<WindowAnimation>();
		TweenScale tween = window.AddComponent<TweenScale>();
		// The tween runs from scale zero to one over 0.5 s; AnimOn plays it forward and AnimOff
		// plays it back.
		tween.from = Vector3.zero;
		tween.duration = 0.5f;
		return window;
	}

	[Fact]
	public void AnimOffPlaysTweensBackThenHidesTheWindow()
	{
		GameObject window = Window();
		window.SendMessage("WindowAnim", "AnimOn");
		Host.Run(1f);
		Assert.Equal(Vector3.one, window.transform.localScale);

		window.SendMessage("WindowAnim", "AnimOff");
		Host.Run(0.2f);
		// A second AnimOff during the close leaves the window shown; 0.5 s later it is hidden at
		// scale zero.
		window.SendMessage("WindowAnim", "AnimOff");
		Assert.True(window.activeSelf);
		Host.Run(0.5f);
		Assert.False(window.activeSelf);
		Assert.Equal(Vector3.zero, window.transform.localScale);
	}

	[Fact]
	public void AnimOnDuringACloseKeepsTheWindowShown()
	{
		GameObject window = Window();
		Host.Run(1f);
		window.SendMessage("WindowAnim", "AnimOff");
		Host.Run(0.2f);
		// AnimOn 0.2 s into a close turns the tween forward again, so the window stays shown and
		// ends at full scale.
		window.SendMessage("WindowAnim", "AnimOn");
		Host.Run(1f);
		Assert.True(window.activeSelf);
		Assert.Equal(Vector3.one, window.transform.localScale);
	}
}
