// Stands in for the Kamcord video recording and sharing plug-in.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Kamcord
{
	public enum ShareTarget { YouTube, NicoNico, Twitter, All }

	public enum YouTubeVideoCategory { Games }

	// The service asks the game for its device list once, before it first says whether it runs here.
	public static event Action adjustAndroidWhitelist;

	static bool whitelistAsked;
	static bool recording;
	static List<string> blacklist = new List<string>();

	static void Print(string call)
	{
		Console.WriteLine("[device] Kamcord." + call);
	}

	public static bool IsEnabled()
	{
		if (!whitelistAsked) {
			whitelistAsked = true;
			if (adjustAndroidWhitelist != null) adjustAndroidWhitelist();
		}
		return !blacklist.Contains(SystemInfo.deviceModel);
	}

	public static bool IsRecording()
	{
		return recording;
	}

	public static void StartRecording()
	{
		Print("StartRecording()");
		if (!IsEnabled()) return;
		// Only sets the flag that IsRecording returns; no video is captured, unlike the Kamcord
		// plug-in, which records the screen.
		recording = true;
	}

	public static void StopRecording()
	{
		Print("StopRecording()");
		recording = false;
	}

	public static void ShowView()
	{
		Print("ShowView()");
	}

	public static void ShowWatchView()
	{
		Print("ShowWatchView()");
	}

	public static void BlacklistDevice(string model)
	{
		Print("BlacklistDevice(" + model + ")");
		if (!blacklist.Contains(model)) blacklist.Add(model);
	}

	public static void SetShareTargets(params ShareTarget[] targets)
	{
		Print("SetShareTargets(" + string.Join(", ", Array.ConvertAll(targets, t => t.ToString())) + ")");
	}

	public static void SetNicoNicoDeveloperCredentials(string clientId, string clientSecret)
	{
		Print("SetNicoNicoDeveloperCredentials(" + clientId + ", " + clientSecret + ")");
	}

	public static void SetDefaultTitle(string title)
	{
		Print("SetDefaultTitle(" + title + ")");
	}

	public static void SetVideoTitle(string title)
	{
		Print("SetVideoTitle(" + title + ")");
	}

	public static void SetYouTubeSettings(string description, string tags)
	{
		Print("SetYouTubeSettings(" + description + ", " + tags + ")");
	}

	public static void SetYouTubeVideoCategory(YouTubeVideoCategory category)
	{
		Print("SetYouTubeVideoCategory(" + category + ")");
	}

	public static void SetDefaultTweet(string tweet)
	{
		Print("SetDefaultTweet(" + tweet + ")");
	}

	public static void SetDefaultNicoNicoDescription(string description)
	{
		Print("SetDefaultNicoNicoDescription(" + description + ")");
	}
}
