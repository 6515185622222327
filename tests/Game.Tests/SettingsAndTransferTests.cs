/*
 * Builds a SelectQuest menu scene through Host.sceneBuilder, then drives the settings, sound,
 * share, contact and save-transfer code through its controllers. Results are checked on
 * CommonController, the stored save data and the captured console output. The constructor
 * redirects Console.Out into a StringWriter so the tests can find the logged OpenURL calls.
 * Dispose restores the console and removes the sound-mode answer and texture asset entry the tests
 * add, before the base reset. The transfer test converts a save into field dictionaries, rebuilds
 * the nested answer from them and feeds it into a fresh save. Another test serves a result code
 * from a local HTTP listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

// Settings, the option menu and the data transfer, on a menu scene built as the game's scenes are.
public class SettingsAndTransferTests : EngineTest, IDisposable
{
	/// <summary>
	/// Key under which AndroidJavaObject.answers gives the device's sound mode; the silent-mode
	/// test sets it to SILENT and then runs the scene.
	/// </summary>
	const string SOUND_MODE = "jp.co.dortedor.chogeplugin.Bridge.getSoundMode";
	static readonly KeyValuePair<string, Type> TEXTURES = new KeyValuePair<string, Type>("Texture/*", typeof(Texture2D));
	CommonController common;
	GameObject menu;
	/// <summary>
	/// Collects everything written to the console; the previous writer is kept in the next field so
	/// Dispose can put it back.
	/// </summary>
	StringWriter output = new StringWriter();
	TextWriter console = Console.Out;

	public SettingsAndTransferTests()
	{
		Console.SetOut(output);
		// The builder creates the menu scene's objects when LoadScene runs; it is cleared right
		// after, so it serves this one load only.
		Host.sceneBuilder = delegate(string scene) {
			Add("CommonController", "CommonCont", typeof(CommonController), typeof(Garvevik.SNSShare), typeof(AchieveManager));
			Add("SoundEffectController", null, typeof(SoundEffectController));
			Add("ServerAPI", null, typeof(ServerAPI), typeof(TransferConvert));
			Add("UIRoot", "UIRoot");
			Add("MainCont", "MainCont");
			Add("WindowCont", "WindowCont", typeof(WindowController), typeof(FadeController));
			Add("EffectController", null, typeof(EffectController));
			menu = Add("Menu", null, typeof(OptionController), typeof(SettingReceiver));
			// An array the scene reads under this key, here with two empty entries.
			Host.arrays["WindowController.SceneWindows"] = new string[] { "", "" };
		};
		Host.LoadScene("SelectQuest");
		Host.sceneBuilder = null;
		common = CommonController.Instance;
		// Runs the scene before any test, so its start-up has finished; the settings test relies
		// on SettingReceiver already being Ready.
		Host.Run(3);
	}

	/// <summary>
	/// Creates a named object, tags it only when a tag is given and adds each component in the
	/// order passed; it returns the object so callers can keep it, as menu is kept.
	/// </summary>
	static GameObject Add(string name, string tag, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (tag != null) go.tag = tag;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>
	/// Hides EngineTest.Dispose with new; because this class lists IDisposable again, xUnit's
	/// IDisposable call reaches this method. It calls the base last so the engine reset comes after
	/// the test's own entries are removed.
	/// </summary>
	public new void Dispose()
	{
		Console.SetOut(console);
		AndroidJavaObject.answers.Remove(SOUND_MODE);
		Host.assets.Remove(TEXTURES);
		base.Dispose();
	}

	[Fact]
	public void SettingsChangeTheSoundFollowSilentModeAndAreSaved()
	{
		SettingReceiver settings = menu.GetComponent<SettingReceiver>();
		Assert.True(settings.Ready);
		// The volume slider's messenger sends its value, authored with a dot, on a device whose locale writes a comma.
		ButtonMessenger slider = Add("BGMSlider", null, typeof(ButtonMessenger)).GetComponent<ButtonMessenger>();
		slider.target = menu;
		slider.functionName = "setBGM";
		slider.valueType = ButtonMessenger.ValueType.Float;
		// Under de-DE a culture-sensitive parse would read "0.34" differently, so the 0.34
		// asserted below shows that Send reads the dot independently of the thread culture.
		slider.sendValue = "0.34";
		System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try {
			slider.Send();
		} finally {
			// Restored in finally, so a failing Send does not leave the rest of the run on de-DE.
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
		}
		// A value of 0 turns the sound effects off: it stores se as false and disables the effect
		// controller.
		settings.setSE(0f);
		// The stored setting and the playing volume differ: settingData holds 0.3 while the music
		// controller plays at 0.34.
		Assert.Equal(0.3f, common.settingData.musicVolume);
		Assert.Equal(0.34f, common.musicController.currentVolume);
		Assert.False(common.settingData.se);
		Assert.False(common.soundEffectController.seEnable);

		// The device goes silent: the listener hears it and the music stops.
		AndroidJavaObject.answers[SOUND_MODE] = (int)Garvevik.MuteModeListener.SoundMode.SILENT;
		Host.Run(2);
		Assert.True(common.isMannerMode);
		Assert.False(common.musicController.musicEnable);

		// The silent-mode setting turned off, once confirmed, lets the music play again.
		common.windowController.ActiveWindowNumber = 1;
		menu.SendMessage("MuteSetting");
		Host.Step();
		common.windowController.inputDecide("yes");
		Host.Run(2);
		Assert.False(common.isMannerMode);
		Assert.True(common.musicController.musicEnable);

		// Writes the settings so that loading into a fresh SettingData reads what was stored, not
		// the in-memory object.
		common.SaveCheck(true);
		GameDataList.SettingData saved = common.dataManager.DataLoad(new GameDataList.SettingData());
		Assert.Equal(0.3f, saved.musicVolume);
		Assert.False(saved.se);
		Assert.False(saved.MannerON);
	}

	[Fact]
	public void StoppingAJingleGivesTheMusicItsVolumeBack()
	{
		// The music plays at 0.4 and the jingle shares its clip. After JinglePlay and a run the
		// music is at 0.1, and after JingleStop and a run it is back at 0.4.
		AudioClip bgm = new AudioClip();
		bgm.name = "bgm";
		common.musicController.MusicList.Add(new MusicController.audioData() { audioSource = bgm });
		common.musicController.musicAudioSource.clip = bgm;
		common.musicController.musicAudioSource.volume = 0.4f;
		common.musicController.musicAudioSource.Play();
		AudioSource jingle = new GameObject("ss_lose").AddComponent<AudioSource>();
		jingle.clip = bgm;
		common.soundEffectController.JingleDictionary["ss_lose"] = new SoundEffectController.audioData() { audioSource = jingle };

		common.soundEffectController.JinglePlay("ss_lose", 0f, 0.1f, 0.1f, 0.25f, 0f);
		Host.Run(1);
		// Compared to three decimal places, so float remainders from the volume changes do not
		// fail the test.
		Assert.Equal(0.1f, common.musicController.musicAudioSource.volume, 3);
		common.soundEffectController.JingleStop("ss_lose", 0.5f);
		Host.Run(1);
		Assert.Equal(0.4f, common.musicController.musicAudioSource.volume, 3);
	}

	[Fact]
	public void OptionMenuSharesWithImageAndContactSendsTheDevice()
	{
		// The player's asset table makes the share banner a texture.
		Host.assets.Add(TEXTURES);
		menu.SendMessage("twitterShareStart");
		Host.Run(1);
		// The share writes its banner into the per-test data folder that EngineTest deletes
		// afterwards.
		Assert.True(File.Exists(Path.Combine(dataFolder, "bnr_share1.png")));
		// OpenURL calls show up as console lines, so they are read from the captured output.
		Assert.Contains("OpenURL https://twitter.com/intent/tweet?text=", output.ToString());

		// The screenshot is written when the frame ends; the Facebook share waits for it.
		menu.SendMessage("facebookShareWithImageStart");
		// Asserted before any run, to show that the share waits instead of opening at once.
		Assert.DoesNotContain("facebook.com/sharer", output.ToString());
		Host.Run(0.1f);
		Assert.Contains("OpenURL https://www.facebook.com/sharer/sharer.php?u=", output.ToString());

		menu.SendMessage("Contact");
		Host.Step();
		common.windowController.inputDecide("yes");
		Host.Run(1);
		// Opened only after the confirmation is answered yes; the inquiry URL carries the device
		// model, escaped for a query string.
		Assert.Contains("OpenURL " + ServerAPI.INQUIRY_URL + "&entry_model=" + WWW.EscapeURL(SystemInfo.deviceModel), output.ToString());

		// Starting a recording and then sharing it logs the call that shows the recording view.
		menu.SendMessage("StartRecording");
		menu.SendMessage("ShareVideo");
		Assert.Contains("Kamcord.ShowView()", output.ToString());
	}

	[Fact]
	public void TransferConvertCarriesTheSaveBothWays()
	{
		TransferConvert convert = ServerAPI.Instance.GetComponent<TransferConvert>();
		// Sample data in every converted area: stage, gold, units 6 to 8, a story achievement, an
		// enemy-10 defeat count and a record for quest 3.
		common.mydata.newStage = 30;
		common.mydata.Gold = 777;
		// Exp is 288 times the id, so unit 8 has 2304; this is checked as exp8 below and, after
		// the transfer, as level 9.
		for (int id = 6; id <= 8; id++) common.unitList.unitData.Add(new GameDataList.UnitData() { Id = id, Exp = 288 * id, SkillLV = 2 });
		common.achieveList.AchieveData["STORY_1"] = new GameDataList.AchieveData() { Value = 100, Get = true };
		common.defeatList.defeatCount["10"] = 12;
		common.questScoreList = new GameDataList.HIScoreList();
		common.questScoreList.HIScore["3"] = new GameDataList.recordData() { inTime = true, alive = true, safety = true };

		Dictionary<string, string> user = convert.SendConvertMydata();
		Dictionary<string, string> units = convert.SendConvertUnit();
		Dictionary<string, string> missions = convert.SendConvertMission();
		Dictionary<string, string> scores = convert.SendConvertScore();
		Assert.Equal("30", user["new_stage"]);
		Assert.Equal("2304", units["exp8"]);
		Assert.Equal("1", missions["story1_c_flg"]);
		Assert.Equal("12", missions["enemy1_num"]);
		// A record with all three flags true is sent as cl3 = "7".
		Assert.Equal("7", scores["cl3"]);

		// Another device's fresh save receives the record as json_read answers it: all values strings.
		common.dataManager.InitializePlayerPrefs();
		common.LoadCommonData(true);
		Dictionary<string, object> answer = new Dictionary<string, object>();
		Dictionary<string, object> userData = new Dictionary<string, object>();
		userData["nickname"] = "";
		// The sent user fields are copied as they are, with an empty nickname added.
		foreach (KeyValuePair<string, string> p in user) userData[p.Key] = p.Value;
		answer["user_data"] = userData;
		Dictionary<string, object> chara = new Dictionary<string, object>();
		// Ten character rows are built whatever the unit count; for any id whose keys the sent
		// dictionary lacks, Field fills in "0".
		for (int i = 1; i <= 10; i++) chara[i.ToString()] = Row("exp", Field(units, "exp" + i), "skill_level", Field(units, "skilllv" + i));
		answer["chara_data"] = chara;
		Dictionary<string, object> mission = new Dictionary<string, object>();
		// Story, star and enemy rows are keyed STORY_n, STAR_n and ENEMY_g_n. Each enemy row takes
		// its group's count as value, so every ENEMY_1_n row gets 12 from enemy1_num.
		foreach (int n in new int[] { 1, 5, 10 }) mission["STORY_" + n] = Row("clear_flg", Field(missions, "story" + n + "_c_flg"), "value", "0");
		foreach (int n in new int[] { 10, 30, 50, 100, 150 }) mission["STAR_" + n] = Row("clear_flg", Field(missions, "star" + n + "_c_flg"), "value", "0");
		for (int g = 1; g <= 5; g++)
			for (int n = 1; n <= 5; n++) mission["ENEMY_" + g + "_" + n] = Row("clear_flg", Field(missions, "enemy" + g + n + "_c_flg"), "value", Field(missions, "enemy" + g + "_num"));
		answer["mission_data"] = mission;
		// Score fields sit at the top level of the answer, beside the nested tables.
		foreach (KeyValuePair<string, string> p in scores) answer[p.Key] = p.Value;

		Assert.True(convert.RecieveConvert(answer));
		Assert.Equal(30, common.mydata.newStage);
		Assert.Equal(777, common.mydata.Gold);
		Assert.Equal(8, common.unitList.unitData.Count);
		// Index 7 holds unit 8, whose 2304 exp gives level 9.
		Assert.Equal(2304, common.unitList.unitData[7].Exp);
		Assert.Equal(9, common.unitList.unitData[7].Lv);
		Assert.True(common.achieveList.AchieveData["STORY_1"].Get);
		Assert.Equal(12, common.defeatList.defeatCount["10"]);
		Assert.True(common.questScoreList.HIScore["3"].safety);

		// A unit within the minimum that the record lacks comes as skill level "0" and is stored at 1.
		chara["8"] = Row("exp", "0", "skill_level", "0");
		Assert.True(convert.RecieveConvert(answer));
		Assert.Equal(1, common.unitList.unitData[7].SkillLV);
	}

	[Fact]
	public void TransferFailureWithANumericResultCodeEndsTheRequest()
	{
		// Binding to port 0 lets the system pick a free port; the listener is stopped so that port
		// can go to the HTTP listener.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		string server = "http://" + IPAddress.Loopback + ":" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
		free.Stop();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(server);
		listener.Start();
		// Answers only the first request, with a result_code given as the number 201 rather than a
		// string.
		listener.BeginGetContext(delegate(IAsyncResult r) {
			HttpListenerContext context = listener.EndGetContext(r);
			byte[] body = Encoding.UTF8.GetBytes("{\"result_code\":201}");
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}, null);
		// GAME_SERVER points at the local listener for this request; finally clears it and closes
		// the listener even when an assertion fails.
		Environment.SetEnvironmentVariable("GAME_SERVER", server);
		try {
			ServerAPI.Instance.StartCoroutine(ServerAPI.Instance.DataMigrationRecieve("ABCD1234", "123456"));
			Host.Run(1);
			// isAccess being false shows the request has ended, and the mini message window holds
			// the text expected for this code.
			Assert.False(ServerAPI.Instance.isAccess);
			Assert.Equal("この引継ぎコードと\nパスワードは使用済みです。", common.windowController.MiniMessageText.text);
		} finally {
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
			listener.Close();
		}
	}

	/// <summary>
	/// Builds one answer row of two string values, matching an answer whose values are all strings.
	/// </summary>
	static Dictionary<string, object> Row(string key1, string value1, string key2, string value2)
	{
		Dictionary<string, object> row = new Dictionary<string, object>();
		row[key1] = value1;
		row[key2] = value2;
		return row;
	}

	/// <summary>
	/// A missing key reads as "0", so every row the answer needs has a value even where the sent
	/// dictionary has none.
	/// </summary>
	static string Field(Dictionary<string, string> fields, string key)
	{
		return fields.ContainsKey(key) ? fields[key] : "0";
	}
}
