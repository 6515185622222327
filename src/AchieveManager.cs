using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Achievements through Unity's Social sign-in service. CompleteAchievement keeps each key in
/// CommonController.achieveList and marks it Sended once the service has taken the report, so
/// callers can tell which achievements still have to be sent.
/// </summary>
public class AchieveManager : SingletonMonoBehaviour<AchieveManager> {

	/// <summary>
	/// Social has no sign-out, so SignOut is kept here until the next successful sign-in.
	/// </summary>
	private bool signedOut;

	public bool isSignIn(){
		return !signedOut && Social.localUser.authenticated;
	}

	public void SignIn(Action<bool> callback){
		Social.localUser.Authenticate((bool success) => {
			if(success){
				signedOut = false;
			}
			callback(success);
		});
	}

	public void SignOut(){
		signedOut = true;
	}

	public void ShowAchieveMent(){
		Social.ShowAchievementsUI();
	}

	/// <summary>
	/// Adds the key to achieveList when it is missing and asks CommonController to save it. Get is
	/// left alone: for mission keys it means the reward was claimed, which is SelectQuest's part.
	/// </summary>
	public void CompleteAchievement(string key){
		GameDataList.AchieveData data;
		if(!SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.TryGetValue(key, out data)){
			data = new GameDataList.AchieveData();
			SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData.Add(key, data);
		}
		SingletonMonoBehaviour<CommonController>.Instance.saveAchieve = true;

		if(isSignIn()){
			Report(key, data);
		}
	}

	/// <summary>
	/// After a sign-in: sends every achievement the save records as complete that the service has
	/// not taken yet. Only CompleteAchievement adds a key outside SelectQuestController's mission
	/// table, so such an entry means complete; a mission entry counts once its reward is claimed.
	/// </summary>
	public void CheckALLAchievement(){
		if(!isSignIn()){
			return;
		}
		foreach(KeyValuePair<string, GameDataList.AchieveData> pair in SingletonMonoBehaviour<CommonController>.Instance.achieveList.AchieveData){
			if(!pair.Value.Sended && (pair.Value.Get || !SelectQuestController.MissionList.ContainsKey(pair.Key))){
				Report(pair.Key, pair.Value);
			}
		}
	}

	private void Report(string key, GameDataList.AchieveData data){
		Social.ReportProgress(key, 100.0, (bool success) => {
			if(success){
				data.Sended = true;
				SingletonMonoBehaviour<CommonController>.Instance.saveAchieve = true;
			}
		});
	}
}
