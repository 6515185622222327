/*
 * Converts the game state held on CommonController.Instance to and from string dictionaries
 * exchanged with a server. Each Send method flattens one part of that state (profile, units,
 * missions with defeat counts, quest clear flags) and returns null when that part is absent.
 * RecieveConvert parses the nested received dictionary into freshly built objects and assigns them
 * to CommonController only after every section has parsed. The two mission tables share ids, which
 * link the keys sent out to the achievement keys received back. Two further components run every
 * frame, also in the editor, and keep a UIRoot in fixed-size scaling with a height raised for
 * screens narrower than the reference aspect ratio.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 送受信コンバーター
/// </summary>
public class TransferConvert : MonoBehaviour {

	// ミッション情報管理(主にフラグ)
	private static readonly Dictionary<int,string> MissionList = new Dictionary<int, string>() {
		{ 1, "story1" },		// 「あらわれた敵を倒せ!」クリア
		{ 2, "story5" },		// 「エリア5を完走せよ!」クリア
		{ 3, "story10" },		// 「魔笛エヴィリガータを破壊せよ!」クリア
		{ 6, "star10" },		// "挑戦者"クリア
		{ 7, "star30" },		// "勇敢"クリア
		{ 8, "star50" },		// "英雄"クリア
		{ 9, "star100" },		// "伝説"クリア
		{ 10, "star150" },		// "魔神殺し"クリア
		{ 11, "enemy11" },		// "目標:スモールスライムを10体倒す"クリア
		{ 12, "enemy12" },		// "目標:スライムを10体倒す"クリア
		{ 13, "enemy13" },		// "目標:バットを10体倒す"クリア
		{ 14, "enemy14" },		// "目標:おばけキノコを10体倒す"クリア
		{ 15, "enemy15" },		// "目標:ゴーレムを10体倒す"クリア
		{ 21, "enemy21" },		// "目標:チャーチを10体倒す"クリア
		{ 22, "enemy22" },		// "目標:リザードを10体倒す"クリア
		{ 23, "enemy23" },		// "目標:グレートバットを10体倒す"クリア
		{ 24, "enemy24" },		// "目標:アニマスを10体倒す"クリア
		{ 25, "enemy25" },		// "目標:メダリオンを10体倒す"クリア
		{ 31, "enemy31" },		// "目標:バーサーカーを10体倒す"クリア
		{ 32, "enemy32" },		// "目標:オーガを10体倒す"クリア
		{ 33, "enemy33" },		// "目標:デミデーモンを10体倒す"クリア
		{ 34, "enemy34" },		// "目標:ジェネレータを10体倒す"クリア
		{ 35, "enemy35" },		// "目標:ジャイアントを10体倒す"クリア
		{ 41, "enemy41" },		// "目標:ゾンビを10体倒す"クリア
		{ 42, "enemy42" },		// "目標:ウィスプを10体倒す"クリア
		{ 43, "enemy43" },		// "目標:レイスを10体倒す"クリア
		{ 44, "enemy44" },		// "目標:ソードマスターを10体倒す"クリア
		{ 45, "enemy45" },		// "目標:破壊者を10体倒す"クリア
		{ 51, "enemy51" },		// "目標:メガロスを10体倒す"クリア
		{ 52, "enemy52" },		// "目標:アモールを10体倒す"クリア
		{ 53, "enemy53" },		// "目標:ウェルスを10体倒す"クリア
		{ 54, "enemy54" },		// "目標:ムースを10体倒す"クリア
		{ 55, "enemy55" }		// "目標:オミナを10体倒す"クリア
	};

	// ミッション情報管理(主にフラグ)
	private static readonly Dictionary<int,string> RecieveList = new Dictionary<int, string>() {
		{ 1, "STORY_1" },		// 「あらわれた敵を倒せ!」クリア
		{ 2, "STORY_5" },		// 「エリア5を完走せよ!」クリア
		{ 3, "STORY_10" },		// 「魔笛エヴィリガータを破壊せよ!」クリア
		{ 6, "STAR_10" },		// "挑戦者"クリア
		{ 7, "STAR_30" },		// "勇敢"クリア
		{ 8, "STAR_50" },		// "英雄"クリア
		{ 9, "STAR_100" },		// "伝説"クリア
		{ 10, "STAR_150" },		// "魔神殺し"クリア
		{ 11, "ENEMY_1_1" },		// "目標:スモールスライムを10体倒す"クリア
		{ 12, "ENEMY_1_2" },		// "目標:スライムを10体倒す"クリア
		{ 13, "ENEMY_1_3" },		// "目標:バットを10体倒す"クリア
		{ 14, "ENEMY_1_4" },		// "目標:おばけキノコを10体倒す"クリア
		{ 15, "ENEMY_1_5" },		// "目標:ゴーレムを10体倒す"クリア
		{ 21, "ENEMY_2_1" },		// "目標:チャーチを10体倒す"クリア
		{ 22, "ENEMY_2_2" },		// "目標:リザードを10体倒す"クリア
		{ 23, "ENEMY_2_3" },		// "目標:グレートバットを10体倒す"クリア
		{ 24, "ENEMY_2_4" },		// "目標:アニマスを10体倒す"クリア
		{ 25, "ENEMY_2_5" },		// "目標:メダリオンを10体倒す"クリア
		{ 31, "ENEMY_3_1" },		// "目標:バーサーカーを10体倒す"クリア
		{ 32, "ENEMY_3_2" },		// "目標:オーガを10体倒す"クリア
		{ 33, "ENEMY_3_3" },		// "目標:デミデーモンを10体倒す"クリア
		{ 34, "ENEMY_3_4" },		// "目標:ジェネレータを10体倒す"クリア
		{ 35, "ENEMY_3_5" },		// "目標:ジャイアントを10体倒す"クリア
		{ 41, "ENEMY_4_1" },		// "目標:ゾンビを10体倒す"クリア
		{ 42, "ENEMY_4_2" },		// "目標:ウィスプを10体倒す"クリア
		{ 43, "ENEMY_4_3" },		// "目標:レイスを10体倒す"クリア
		{ 44, "ENEMY_4_4" },		// "目標:ソードマスターを10体倒す"クリア
		{ 45, "ENEMY_4_5" },		// "目標:破壊者を10体倒す"クリア
		{ 51, "ENEMY_5_1" },		// "目標:メガロスを10体倒す"クリア
		{ 52, "ENEMY_5_2" },		// "目標:アモールを10体倒す"クリア
		{ 53, "ENEMY_5_3" },		// "目標:ウェルスを10体倒す"クリア
		{ 54, "ENEMY_5_4" },		// "目標:ムースを10体倒す"クリア
		{ 55, "ENEMY_5_5" }		// "目標:オミナを10体倒す"クリア
	};

	/// <summary>コンストラクタ</summary>
	public TransferConvert() {
	}

//************************Send****************************

	/// <summary>
	/// Mydata情報の変換
	/// </summary>
	/// <returns>Dictioonary<string, string></returns>
	public Dictionary<string, string> SendConvertMydata() {

		// Stays null when no profile is loaded, so callers must handle a null result instead of an
		// empty dictionary.
		Dictionary<string, string> sendData = null;

		if(CommonController.Instance.mydata != null) {
			Dictionary<string, string> wkData = new Dictionary<string, string>();
			wkData.Add("rank", CommonController.Instance.mydata.Rank.ToString());
			wkData.Add("side_stage", CommonController.Instance.mydata.sideStage.ToString());
			wkData.Add("new_stage", CommonController.Instance.mydata.newStage.ToString());

			wkData.Add("rp", CommonController.Instance.mydata.Rp.ToString());
			wkData.Add("gold", CommonController.Instance.mydata.Gold.ToString());
			wkData.Add("lap", CommonController.Instance.mydata.Lap.ToString());
			wkData.Add("gem", CommonController.Instance.mydata.Gem.ToString());
			wkData.Add("ap", CommonController.Instance.mydata.Ap.ToString());
			sendData = wkData;
		}

		return sendData;
	}

	/// <summary>
	/// ユニット情報の変換
	/// </summary>
	/// <returns>Dictioonary<string, string></returns>
	public Dictionary<string, string> SendConvertUnit() {

		Dictionary<string, string> sendData = null;

		// The result is null unless the unit list holds between 5 and 10 entries; otherwise one
		// exp and one skilllv entry are added per unit found.
		if(CommonController.Instance.unitList != null && CommonController.Instance.unitList.unitData.Count >= 5 && CommonController.Instance.unitList.unitData.Count <= 10) {
			sendData = new Dictionary<string, string>();
			for(int i = 1; i <= 10; i++) {
				// Units are matched by Id rather than list position, so missing ids are skipped; a
				// list holding ids 1 to 7 yields 14 entries, exp1..exp7 and skilllv1..skilllv7.
				GameDataList.UnitData wkData = CommonController.Instance.unitList.unitData.Find( x => x.Id == i );
				if(wkData != null) {
					sendData.Add("exp" + i.ToString(), wkData.Exp.ToString());
					sendData.Add("skilllv" + i.ToString(), wkData.SkillLV.ToString());
				}
			}
		}
		return sendData;
	}

	/// <summary>
	/// ミッション情報の変換
	/// </summary>
	/// <returns>Dictioonary<string, string></returns>
	public Dictionary<string, string> SendConvertMission() {

		Dictionary<string, string> sendData = null;

		if(CommonController.Instance.achieveList != null) {
			sendData = new Dictionary<string, string>();
			string wkClear = string.Empty;
			// Only ids present in both tables are handled, so gaps such as 4, 5 and 16 to 20
			// produce nothing.
			for(int i = 1; i <= 55; i++) {
				if(MissionList.ContainsKey(i) && RecieveList.ContainsKey(i)) {
					wkClear = "0";
					// An entry is written only for achievements that exist and have Get set, so
					// every flag sent is "1" and unachieved missions are left out rather than sent
					// as "0".
					if(CommonController.Instance.achieveList.AchieveData.ContainsKey(RecieveList[i]) && CommonController.Instance.achieveList.AchieveData[(RecieveList[i])].Get) {
					Garvevik.Debug.Log( i + "******geted***************************************");
						if(CommonController.Instance.achieveList.AchieveData[(RecieveList[i])].Get) {
							wkClear = "1";
						}
						// All three branches write the same key form, missionName_c_flg, and i
						// never exceeds 55, so every matching id reaches one of them.
						if(i <= 3) {
							// ストーリーミッション情報
							sendData.Add(MissionList[i] + "_c_flg", wkClear);
						} else 	if(i <= 10) {
							// アイテムミッション情報
							sendData.Add(MissionList[i] + "_c_flg", wkClear);
						} else 	if(i < 60) {
							// 討伐ミッション情報
							sendData.Add(MissionList[i] + "_c_flg", wkClear);
						}
					}
				}
			}

			// Defeat totals live under the group keys "10", "20", "30", "40" and "100" and go out
			// as enemy1_num to enemy5_num; zero or missing totals are omitted. RecieveConvert
			// fills the same group keys.
			if(CommonController.Instance.defeatList.defeatCount.ContainsKey("10") && CommonController.Instance.defeatList.defeatCount["10"] > 0) {
				sendData.Add("enemy1_num", CommonController.Instance.defeatList.defeatCount["10"].ToString());
			}
			if(CommonController.Instance.defeatList.defeatCount.ContainsKey("20") && CommonController.Instance.defeatList.defeatCount["20"] > 0) {
				sendData.Add("enemy2_num", CommonController.Instance.defeatList.defeatCount["20"].ToString());
			}
			if(CommonController.Instance.defeatList.defeatCount.ContainsKey("30") && CommonController.Instance.defeatList.defeatCount["30"] > 0) {
				sendData.Add("enemy3_num", CommonController.Instance.defeatList.defeatCount["30"].ToString());
			}
			if(CommonController.Instance.defeatList.defeatCount.ContainsKey("40") && CommonController.Instance.defeatList.defeatCount["40"] > 0) {
				sendData.Add("enemy4_num", CommonController.Instance.defeatList.defeatCount["40"].ToString());
			}
			if(CommonController.Instance.defeatList.defeatCount.ContainsKey("100") && CommonController.Instance.defeatList.defeatCount["100"] > 0) {
				sendData.Add("enemy5_num", CommonController.Instance.defeatList.defeatCount["100"].ToString());
			}
		}

		return sendData;
	}

	/// <summary>
	/// 討伐スコア情報の変換
	/// </summary>
	/// <returns>Dictioonary<string, string></returns>
	public Dictionary<string, string> SendConvertScore() {

		Dictionary<string, string> sendData = null;
		// Encodes the three clear flags of a quest as one code from 1 to 7; 0 means no flag is
		// set.
		int wk = 0;

		if(CommonController.Instance.questScoreList != null) {
			sendData = new Dictionary<string, string>();

			// Code table: 1 inTime only, 2 inTime and alive, 3 inTime and safety, 4 alive only, 5
			// alive and safety, 6 safety only, 7 all three. RecieveConvert decodes the same table,
			// so both must change together.
			foreach(string key in CommonController.Instance.questScoreList.HIScore.Keys) {
				if(CommonController.Instance.questScoreList.HIScore[key].inTime && !CommonController.Instance.questScoreList.HIScore[key].alive && !CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 1;
				} else if(CommonController.Instance.questScoreList.HIScore[key].inTime && CommonController.Instance.questScoreList.HIScore[key].alive && !CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 2;
				} else if(CommonController.Instance.questScoreList.HIScore[key].inTime && !CommonController.Instance.questScoreList.HIScore[key].alive && CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 3;
				} else if(!CommonController.Instance.questScoreList.HIScore[key].inTime && CommonController.Instance.questScoreList.HIScore[key].alive && !CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 4;
				} else if(!CommonController.Instance.questScoreList.HIScore[key].inTime && CommonController.Instance.questScoreList.HIScore[key].alive && CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 5;
				} else if(!CommonController.Instance.questScoreList.HIScore[key].inTime && !CommonController.Instance.questScoreList.HIScore[key].alive && CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 6;
				} else if(CommonController.Instance.questScoreList.HIScore[key].inTime && CommonController.Instance.questScoreList.HIScore[key].alive && CommonController.Instance.questScoreList.HIScore[key].safety) {
					wk = 7;
				} else {
					wk = 0;
				}

				if(wk > 0) {
					// Sent as "cl" plus the quest key, so a quest "12" with inTime and safety set
					// becomes cl12 = "3"; quests with no flag are not sent.
					sendData.Add("cl" + key, wk.ToString());
				}
			}
		}
		return sendData;
	}
	
	
	
//************************Receive****************************

	/// <summary>
	/// 受信データの変換
	/// </summary>
	/// <param name="recieveDict">Dictionary<string, object></param>
	/// <returns>bool</returns>
	public bool RecieveConvert(System.Collections.IDictionary recieveDict) {
		// Set to true on any failure; it is inverted at the end, so the method returns true only
		// on success.
		bool result = false;
		int w_lv = 1;
		int w_exp = 1;
		int w_skilllv = 1;
		bool flg = false;
		int w_value = 0;
		string w_key = string.Empty;
		string wk = string.Empty;
		System.Collections.Generic.IDictionary<string, object> wkData, wkData1;
		// Everything is parsed into new objects, so the current state on CommonController stays
		// untouched unless every step succeeds.
		GameDataList.MyData recieveMydata = new GameDataList.MyData();
		GameDataList.UnitList recieveUnitList = new GameDataList.UnitList();
		GameDataList.AchieveList recieveAchieveList = new GameDataList.AchieveList();
		GameDataList.DefeatList recieveDefeatList = new GameDataList.DefeatList();
		GameDataList.HIScoreList recieveHIScoreList = new GameDataList.HIScoreList();

		// The user, character and mission sections must all be present; if any is missing the
		// receive fails and nothing is replaced.
		if(recieveDict != null && recieveDict["user_data"] != null && recieveDict["chara_data"] != null && recieveDict["mission_data"] != null) {
			wkData = recieveDict["user_data"] as System.Collections.Generic.IDictionary<string, object>;	// ユーザー共通情報
			// All nine profile fields must exist. Each value is cast to string, so a field that
			// holds anything other than a string throws InvalidCastException instead of failing
			// softly.
			if(wkData.ContainsKey("nickname") && wkData.ContainsKey("rank") && wkData.ContainsKey("rp") && wkData.ContainsKey("gold") && wkData.ContainsKey("ap") && wkData.ContainsKey("gem") && wkData.ContainsKey("new_stage") && wkData.ContainsKey("side_stage") && wkData.ContainsKey("lap")) {
				// Mydata
				// サーバーから受信した情報を一時保存用のオブジェクトにセットする
				recieveMydata.Name = (string)wkData["nickname"];
				recieveMydata.Rank = System.Convert.ToInt32((string)wkData["rank"]);
				recieveMydata.Rp = System.Convert.ToInt32((string)wkData["rp"]);
				recieveMydata.Gold = System.Convert.ToInt32((string)wkData["gold"]);
				recieveMydata.Ap = System.Convert.ToInt32((string)wkData["ap"]);
				recieveMydata.Gem = System.Convert.ToInt32((string)wkData["gem"]);
				recieveMydata.newStage = System.Convert.ToInt32((string)wkData["new_stage"]);
				recieveMydata.Lap = System.Convert.ToInt32((string)wkData["lap"]);
				// The side stage is taken from the server only once Lap is above 0; before that it
				// is forced to 0.
				if(recieveMydata.Lap > 0) {
					recieveMydata.sideStage = System.Convert.ToInt32((string)wkData["side_stage"]);
				} else {
					recieveMydata.sideStage = 0;
				}
				// Both AP timestamps restart from the current time rather than coming from the
				// server.
				recieveMydata.ApUsed = CommonController.Instance.nowDate;
				recieveMydata.ChargeTime = CommonController.Instance.nowDate;
				// Rank is raised to at least 1, and an empty name falls back to the default name.
				if(recieveMydata.Rank < 1) {
					recieveMydata.Rank = 1;
				}
				if(string.IsNullOrEmpty(recieveMydata.Name)) {
					recieveMydata.Name = "アルフ";
				}

				// ユニットリスト
				// サーバーから受信した情報を一時保存用のオブジェクトにセットする
				wkData = recieveDict["chara_data"] as System.Collections.Generic.IDictionary<string, object>;	// ユニット情報
				// Number of leading units that must load even with skill level "0", derived from
				// progress: for example newStage 20 gives 7 (above 15), newStage 49 gives 10, and
				// any Lap above 0 gives 10.
				int unitNumMin = 5;
				if(recieveMydata.Lap > 0) {
					unitNumMin = 10;
				} else if(recieveMydata.newStage > 48) {
					unitNumMin = 10;
				} else if(recieveMydata.newStage > 30) {
					unitNumMin = 9;
				} else if(recieveMydata.newStage > 25) {
					unitNumMin = 8;
				} else if(recieveMydata.newStage > 15) {
					unitNumMin = 7;
				} else if(recieveMydata.newStage > 5) {
					unitNumMin = 6;
				}
				// Ids 1 to 10 must each be present in chara_data; a missing id fails the whole
				// receive, even past unitNumMin, because presence is checked before skill level.
				for(int i = 1; i<= 10; i++) {
					wk = i.ToString();
					if(wkData.ContainsKey(wk)) {
						wkData1 = wkData[wk] as System.Collections.Generic.IDictionary<string, object>;											// ユニットデータ
						if(wkData1.ContainsKey("skill_level") && wkData1.ContainsKey("exp")) {
							w_lv = 1;
							w_exp = 0;
							w_skilllv = 1;
							// A unit loads when its skill level is not "0" or its id is within
							// unitNumMin. With unitNumMin 7 and unit 8 at "0", the loop stops
							// quietly and units 8 to 10 are not loaded; stopping at id 5 or below
							// is a failure.
							if(((string)wkData1["skill_level"] != "0") || (i <= unitNumMin)) {
								w_exp = System.Convert.ToInt32((string)wkData1["exp"]);
								// Level is derived from exp through getLV instead of being
								// received; level and skill level are both clamped to at least 1.
								w_lv = CommonController.Instance.dataCalculation.getLV(w_exp);
								w_skilllv = System.Convert.ToInt32((string)wkData1["skill_level"]);
								if(w_lv < 1) {
									w_lv = 1;
								}
								if(w_skilllv < 1) {
									w_skilllv = 1;
								}
								// If the new list already has an entry at this position it is
								// overwritten in place; otherwise a new unit is appended.
								if(recieveUnitList.unitData.Count >= i) {
									recieveUnitList.unitData[i-1].Id = i;
									recieveUnitList.unitData[i-1].Lv = w_lv;
									recieveUnitList.unitData[i-1].Exp = w_exp;
									recieveUnitList.unitData[i-1].SkillLV = w_skilllv;
								} else {
									recieveUnitList.unitData.Add(new GameDataList.UnitData(){Id = i, Lv = w_lv, Exp = w_exp, SkillLV = w_skilllv});
								}
							} else {
								if(i <= 5) {
									// チュートリアルでおきえないハズ
									Garvevik.Debug.Log("UnitNum Fail!");
									result = true;
									break;
								} else {
									break;
								}
							}
						} else {
							Garvevik.Debug.Log("UnitData abnormal!");
							result = true;
							break;
						}
					} else {
						Garvevik.Debug.Log("UnitData empty!");
						result = true;
						break;
					}
				}

				if(!result) {

					// ミッションリスト
					// サーバーから受信した情報を一時保存用のオブジェクトにセットする
					wkData = recieveDict["mission_data"] as System.Collections.Generic.IDictionary<string, object>;
					// Every id in RecieveList must appear in mission_data or the receive fails;
					// entries lacking clear_flg or value are skipped without failing.
					for(int i = 1; i <= 55; i++) {
						if(RecieveList.ContainsKey(i)) {
							wk = string.Empty;
							flg = false;
							if(wkData.ContainsKey(RecieveList[i])) {
								wkData1 = wkData[RecieveList[i]] as System.Collections.Generic.IDictionary<string, object>;
								if(wkData1 != null && wkData1.ContainsKey("clear_flg") && wkData1.ContainsKey("value")) {
									if((string)wkData1["clear_flg"] == "1") {
										flg = true;
									}
									// ストーリーミッション情報
									if(i <= 3) {
										// Story missions are stored with a fixed value of 100,
										// whatever the server sent.
										w_value = 100;
										// アイテムミッション情報
									} else if(i <= 10) {
										w_value = System.Convert.ToInt32((string)wkData1["value"]);
										// 討伐ミッション情報
									} else if(i < 60) {
										// Defeat missions map to a group key by their tens digit:
										// 11 to 15 give "10", 21 to 25 give "20", up to 51 to 55
										// giving "100".
										if(i < 20) {
											wk = "10";
										} else if(i < 30) {
											wk = "20";
										} else if(i < 40) {
											wk = "30";
										} else if(i < 50) {
											wk = "40";
										} else if(i < 60) {
											wk = "100";
										}
										if(wk != string.Empty) {
											// Only the first mission of each group sets the defeat
											// total; later ones are ignored by this key check. For
											// example ENEMY_1_1 with value 37 sets
											// defeatCount["10"] to 37.
											if(!recieveDefeatList.defeatCount.ContainsKey(wk)) {
												recieveDefeatList.defeatCount.Add( wk, System.Convert.ToInt32((string)wkData1["value"]));
											}
										}
									}
									recieveAchieveList.AchieveData.Add(RecieveList[i], new GameDataList.AchieveData(){Value = w_value, Get = flg});
								}
							} else {
								Garvevik.Debug.Log("MissionData abnoraml!:" + RecieveList[i]);
								result = true;
								break;
							}
						}
					}
				}

				if(!result) {

					// 討伐スコア受信
					for(int i = 1; i <= 110; i++) {
						// Quest keys 1 to 48 and 101 to 110 are read as cl1..cl48 and cl101..cl110
						// from the top level of the received dictionary, not from a section.
						if(i <= 48 || i >= 101) {
							bool inTime = false;
							bool alive  = false;
							bool safety = false;
							wk = string.Empty;
							w_key = i.ToString();
							if(recieveDict.Contains("cl" + w_key)) {
								wk = (string)recieveDict["cl" + w_key];
								// Decodes the code table used by SendConvertScore; for example "5"
								// sets alive and safety, and "7" sets all three.
								if(wk == "1" || wk == "2" || wk == "3" || wk == "7") {
									inTime = true;
								}
								if(wk == "2" || wk == "4" || wk == "5" || wk == "7") {
									alive = true;
								}
								if(wk == "3" || wk == "5" || wk == "6" || wk == "7") {
									safety = true;
								}
								// Codes outside 1 to 7 set no flag, so the quest gets no record.
								if(inTime || alive || safety) {
									if(recieveHIScoreList.HIScore.ContainsKey(w_key)) {
										recieveHIScoreList.HIScore[w_key].ClearTime = 0.0f;
										recieveHIScoreList.HIScore[w_key].inTime = inTime;
										recieveHIScoreList.HIScore[w_key].alive = alive;
										recieveHIScoreList.HIScore[w_key].safety = safety;
									} else {
										recieveHIScoreList.HIScore.Add(w_key, new GameDataList.recordData(){inTime = inTime, alive = alive, safety = safety});
									}
								}
							}
						}
					}

					//受信情報をロード後に設定
					CommonController.Instance.mydata           = recieveMydata;
					// Assigned only after every section has parsed. The save flags mark each part
					// for saving later.
					CommonController.Instance.unitList         = recieveUnitList;
					CommonController.Instance.achieveList      = recieveAchieveList;
					CommonController.Instance.defeatList       = recieveDefeatList;
					CommonController.Instance.saveMyData       = true;
					CommonController.Instance.saveUnitData     = true;
					CommonController.Instance.saveAchieve      = true;
					CommonController.Instance.saveDefeat       = true;
					CommonController.Instance.questScoreList   = recieveHIScoreList;
					// The high-score list is saved at once through dataManager, while the other
					// parts are only flagged.
					CommonController.Instance. dataManager.DataSave<GameDataList.HIScoreList>(CommonController.Instance.questScoreList);

				}
				wkData   = null;
				wkData1   = null;
			} else {
				Garvevik.Debug.Log("MydataData abnoraml!");
				result = true;
			}
		} else {
			Garvevik.Debug.Log("recieveData abnoraml!");
			result = true;
		}
		
		// Turns the failure flag into the return value: true for a full successful receive, false
		// otherwise.
		if(result) {
			return false;
		} else {
			return true;
		}
	}


}

/// <summary>
/// Keeps the UIRoot on the same object in fixed-size scaling, with its manual height taken from
/// manualHeight and raised when the screen is narrower than manualWidth to manualHeight.
/// </summary>
[ExecuteInEditMode]
public class UIRootScale : MonoBehaviour
{
	/// <summary>
	/// Cached in Awake; if the object has no UIRoot, Update does nothing and ratio returns 1.
	/// </summary>
	private UIRoot uiRoot_;
	public int manualWidth = 1280;
	public int manualHeight = 720;

	public float ratio
	{
		get
		{
			// Screen pixels per UI unit: a screen 1080 pixels high with a root manualHeight of 720
			// gives 1.5.
			return (uiRoot_ == null) ? 1f : (float)Screen.height / (float)uiRoot_.manualHeight;
		}
	}


    void Awake()
    {
        uiRoot_ = GetComponent<UIRoot>();
    }


    void Update()
    {
        // Returns early when no UIRoot is cached or either reference size is not positive.
        if (uiRoot_ == null || manualWidth <= 0 || manualHeight <= 0)
            return;

        // 基準手動縦幅
        int h = manualHeight;
        // 基準縦横比(画面比)
        float horCalcTmp = (float)(Screen.height * manualWidth) /
                                  (float)(Screen.width * manualHeight);

        // 基準値以上ならmanuelHeightを縦横比比率で更新する
        if (horCalcTmp > 1.0f)
        {
            // On a 1024x768 screen with a 1280x720 reference, the ratio is (768*1280)/(1024*720) =
            // 1.333, so h becomes 960. Screens at 16:9 or wider give 1 or less and keep 720.
            h = (int)(h * horCalcTmp);
        }

        // Each property is written only when it differs from the wanted value, so unchanged frames
        // assign nothing.
        if (uiRoot_.scalingStyle != UIRoot.Scaling.FixedSize)
            uiRoot_.scalingStyle = UIRoot.Scaling.FixedSize;

        // 高さ情報が異なる場合、基準高さを反映
        if (uiRoot_.manualHeight != h)
            uiRoot_.manualHeight = h;

        // Sets the height limits to 1 and int.MaxValue, the widest range they can take.
        if (uiRoot_.minimumHeight > 1)
            uiRoot_.minimumHeight = 1;

        if (uiRoot_.maximumHeight < int.MaxValue)
            uiRoot_.maximumHeight = int.MaxValue;
    }
}


/// <summary>
/// Applies the same fixed-size height rule as UIRootScale and also logs the screen size once in
/// Awake.
/// </summary>
[ExecuteInEditMode]
public class UIRootVerticalAdjuster : MonoBehaviour {
	private UIRoot uiRoot_;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	
	public float ratio {
		get {
			// Uses Unity's object truth test, so a destroyed UIRoot also counts as missing and
			// yields 1.
			return !uiRoot_ ? 1f : (float)Screen.height / (float)uiRoot_.manualHeight;
		}
	}
	
	
	// Use this for initialization
	void Awake() {
		uiRoot_ = GetComponent<UIRoot>();
		UnityEngine.Debug.Log(Screen.width + " : " + Screen.height);
	}
	
	// Update is called once per frame
	void Update() {
		// Returns early when no UIRoot is cached or either reference size is not positive.
		if (!uiRoot_ || manualWidth <= 0 || manualHeight <= 0) return;
		
		int h = manualHeight;
		
		float horCalcTmp = (float)(Screen.height * manualWidth) / (float)(Screen.width * manualHeight);// 基準値以上ならmanuelHeightを調整する
		if(horCalcTmp > 1.0f) {
			// Enlarges the height by the aspect ratio only when the screen is narrower than the
			// reference; for example 720 becomes 960 on a 4:3 screen.
			h = (int)(h * horCalcTmp);
		}
		
		if (uiRoot_.scalingStyle != UIRoot.Scaling.FixedSize)
			uiRoot_.scalingStyle = UIRoot.Scaling.FixedSize;
		
		if (uiRoot_.manualHeight != h)
			uiRoot_.manualHeight = h;
		
		// Widens the allowed height range to 1 through int.MaxValue, as UIRootScale does.
		if (uiRoot_.minimumHeight > 1) uiRoot_.minimumHeight = 1;
		if (uiRoot_.maximumHeight < int.MaxValue) uiRoot_.maximumHeight = int.MaxValue;
	}
}
