/*
 * Holds fixed game data and formulas: a base status table for characters, skill names and skill
 * text templates, all keyed 1 to 10, plus curves for experience, rank points, AP and skill upgrade
 * costs. GetPlayerStatus derives levelled stats from the base table without changing it.
 * GetSkillDescription fills the text templates with numbers from GetSkillParam. The level, rank
 * and cost methods depend only on their arguments and return 0, or level 1, for non-positive
 * input. Out-of-range IDs fall back to ID 1 in the skill lookups but give null in the player
 * lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataCalculation : MonoBehaviour
{
	/// <summary>
	/// Base stats as stored in the table; UpHP, UpAtk and UpAgi are the per-level gains that
	/// GetPlayerStatus multiplies by level minus one.
	/// </summary>
	public class PlayerStatus
	{
	    public string	Name;
	    public string	ObjName;
	    public int		MaxHP;
	    public int		Power;
	    public int		Agi;
	    public float	Speed;
	    public float	ActWait;
	    public float	ActWait2;
	    public float	Delay;
	    public int		UpHP;
	    public int		UpAtk;
	    public int		UpAgi;
		public int		SkillId;
	}

	public class SkillData
	{
		public string	Name;
		public string	info1;
		public string	info2;
		public string	info3;
		public string	info4;
		public string	info5;
	}

	/// <summary>
	/// Level-1 stats keyed 1 to 10; in each entry the ObjName number and SkillId equal the key.
	/// GetPlayerStatus reads it and returns copies.
	/// </summary>
	static readonly Dictionary<int, PlayerStatus>	PlayerStatusList = new Dictionary<int, PlayerStatus>()
	{
		{ 1, new PlayerStatus()
			{
				Name		= "カリン",
				ObjName		= "player1",
				MaxHP		= 121,
				Power		=  23,
				Agi			=  40,
				Speed		=   1.0f,
				ActWait		=   1.4f,
				ActWait2	=   1.0f,
				Delay		=   0.2f,
				UpHP		= 28,
				UpAtk		=  4,
				UpAgi		=  9,
				SkillId		= 1
			}},
		{ 2, new PlayerStatus()
			{
				Name		= "ロゼッタ",
				ObjName		= "player2",
				MaxHP		= 103,
				Power		=  37,
				Agi			=  25,
				Speed		=   1.0f,
				ActWait		=   2.0f,
				ActWait2	=   1.0f,
				Delay		=   0.4f,
				UpHP		= 11,
				UpAtk		=  7,
				UpAgi		=  4,
				SkillId		= 2
			}},
		{ 3, new PlayerStatus()
			{
				Name		= "ティア",
				ObjName		= "player3",
				MaxHP		= 107,
				Power		=  31,
				Agi			=  14,
				Speed		=   1.0f,
				ActWait		=   1.6f,
				ActWait2	=   2.5f,
				Delay		=   0.2f,
				UpHP		= 11,
				UpAtk		=  5,
				UpAgi		=  1,
				SkillId		= 3
			}},
		{ 4, new PlayerStatus()
			{
				Name		= "セリカ",
				ObjName		= "player4",
				MaxHP		= 112,
				Power		=  25,
				Agi			=  31,
				Speed		=   1.0f,
				ActWait		=   1.8f,
				ActWait2	=   1.0f,
				Delay		=   0.4f,
				UpHP		= 14,
				UpAtk		=  3,
				UpAgi		=  7,
				SkillId		= 4
			}},
		{ 5, new PlayerStatus()
			{
				Name		= "レイリア",
				ObjName		= "player5",
				MaxHP		= 125,
				Power		=  28,
				Agi			=  14,
				Speed		=   1.0f,
				ActWait		=   1.8f,
				ActWait2	=   1.0f,
				Delay		=   0.2f,
				UpHP		= 21,
				UpAtk		=  6,
				UpAgi		=  2,
				SkillId		= 5
			}},
		{ 6, new PlayerStatus()
			{
				Name		= "ステラ",
				ObjName		= "player6",
				MaxHP		= 130,
				Power		=  31,
				Agi			=   5,
				Speed		=   1.0f,
				ActWait		=   1.5f,
				ActWait2	=   1.0f,
				Delay		=   0.2f,
				UpHP		= 31,
				UpAtk		=  5,
				UpAgi		=  1,
				SkillId		= 6
			}},
		{ 7, new PlayerStatus()
			{
				Name		= "ルピム",
				ObjName		= "player7",
				MaxHP		= 110,
				Power		=  23,
				Agi			=  38,
				Speed		=   1.0f,
				ActWait		=   1.7f,
				ActWait2	=   1.0f,
				Delay		=   0.4f,
				UpHP		= 15,
				UpAtk		=  2,
				UpAgi		=  8,
				SkillId		= 7
			}},
		{ 8, new PlayerStatus()
			{
				Name		= "ミリア",
				ObjName		= "player8",
				MaxHP		= 113,
				Power		=  29,
				Agi			=   9,
				Speed		=   1.0f,
				ActWait		=   1.7f,
				ActWait2	=   2.6f,
				Delay		=   0.2f,
				UpHP		= 12,
				UpAtk		=  4,
				UpAgi		=  1,
				SkillId		= 8
			}},
		{ 9, new PlayerStatus()
			{
				Name		= "ウィアナ",
				ObjName		= "player9",
				MaxHP		= 107,
				Power		=  27,
				Agi			=  38,
				Speed		=   1.0f,
				ActWait		=   1.2f,
				ActWait2	=   1.0f,
				Delay		=   0.2f,
				UpHP		= 19,
				UpAtk		=  5,
				UpAgi		=  9,
				SkillId		= 9
			}},
		{ 10, new PlayerStatus()
			{
				Name		= "グラースメイヴ",
				ObjName		= "player10",
				MaxHP		= 120,
				Power		=  35,
				Agi			=  32,
				Speed		=   1.0f,
				ActWait		=   1.8f,
				ActWait2	=   1.0f,
				Delay		=   0.4f,
				UpHP		= 20,
				UpAtk		=  7,
				UpAgi		=  6,
				SkillId		= 10
			}}
	};

	/// <summary>
	/// Keyed by the same 1 to 10 values as SkillId; GetSkillName maps any other value to 1.
	/// </summary>
	static readonly Dictionary<int, string>	SkillName = new Dictionary<int, string>()
	{
		{ 1, "サンダーブレイク" },
		{ 2, "エクスプロージョン" },
		{ 3, "エンジェルヒール" },
		{ 4, "フロストショット" },
		{ 5, "アースクエイク" },
		{ 6, "真空斬り" },
		{ 7, "レインアロー" },
		{ 8, "フェアリーキュア" },
		{ 9, "シャドウステップ" },
		{ 10, "ドラゴンブレス" }
	};

	/// <summary>
	/// info1 is a summary; info2 and info3 carry the placeholders [%P1] and [%P2], which
	/// GetSkillDescription replaces with numbers; info4 and info5 are upgrade hints chosen by
	/// level. Other bracketed tags pass through untouched.
	/// </summary>
	static readonly Dictionary<int, SkillData>	SkillList = new Dictionary<int, SkillData>()
	{
		{ 1, new SkillData()
			{
				info1	= "前方範囲内の敵に連続攻撃",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]自分のSPD [ff7a03]+[%P2][-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]自分のSPDがアップします"
			}},
		{ 2, new SkillData()
			{
				info1	= "敵を中心に範囲攻撃",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]火傷付与確率 [ff7a03][%P2]%[-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]火傷付与確率がアップします"
			}},
		{ 3, new SkillData()
			{
				info1	= "味方全員のHPを回復",
				info2	= "[675442]回復量 [ff7a03]+[%P1][-]",
				info3	= "[675442]回復持続時間 [ff7a03][%P2]秒[-]",
				info4	= "[675442][ff7a03]回復量がアップします",
				info5	= "[675442][ff7a03]回復持続時間が増えます"
			}},
		{ 4, new SkillData()
			{
				info1	= "前方直線上に貫通攻撃",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]スロウ付与確率 [ff7a03][%P2]%[-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]スロウ付与確率がアップします"
			}},
		{ 5, new SkillData()
			{
				info1	= "自分を中心に範囲攻撃",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]スタン付与確率 [ff7a03][%P2]%[-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]スタン付与確率がアップします"
			}},
		{ 6, new SkillData()
			{
				info1	= "自分の前方横一列に攻撃",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]敵のATK [ff7a03]-[%P2][-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]敵のATKがダウンします"
			}},
		{ 7, new SkillData()
			{
				info1	= "複数の敵にランダム攻撃",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]攻撃回数 [ff7a03][%P2]回[-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]攻撃回数が増えます"
			}},
		{ 8, new SkillData()
			{
				info1	= "味方全員のHPと状態異常を回復",
				info2	= "[675442]回復量 [ff7a03]+[%P1][-]",
				info3	= "[675442]味方のATK [ff7a03]+[%P2][-]",
				info4	= "[675442][ff7a03]回復量がアップします",
				info5	= "[675442][ff7a03]味方のATKがアップします"
			}},
		{ 9, new SkillData()
			{
				info1	= "自分のATK、移動速度をアップ",
				info2	= "[675442]自分のATK [ff7a03]+[%P1][-]",
				info3	= "[675442]毒付与確率 [ff7a03][%P2]%[-]",
				info4	= "[675442][ff7a03]自分のATKがアップします",
				info5	= "[675442][ff7a03]毒付与確率がアップします"
			}},
		{ 10, new SkillData()
			{
				info1	= "敵全体を攻撃し、弾き飛ばす",
				info2	= "[675442]ダメージ [ff7a03]+[%P1][-]",
				info3	= "[675442]火傷付与確率 [ff7a03][%P2]%[-]",
				info4	= "[675442][ff7a03]ダメージがアップします",
				info5	= "[675442][ff7a03]火傷付与確率がアップします"
			}}
	};

	/// <summary>
	/// ランクに対するAP上限を返します
	/// </summary>
	public int getMaxAP(int rank){
		// Rank 1 gives 10 and each further rank adds 1, so rank 5 gives 14; rank 0 or below gives
		// 0.
		int maxAP = 0;
		if (rank > 0){
			maxAP = 10 + (rank - 1);
		}
		return maxAP;
	}
	
	/// <summary>
	/// 現在のレベル、必要経験値差分計算を行うかどうか
	/// </summary>
	public int getNeedEXP(int targetLV, bool difference){
		int needExp = 0;
		if (targetLV > 0){
			// The total is 32 times the level squared: level 3 gives 288. With difference set, the
			// previous level's total is subtracted, giving 288 - 128 = 160.
			needExp = (int)Mathf.Pow(targetLV, 2) * 32;
			if (difference){
				needExp = needExp - ((int)Mathf.Pow((targetLV - 1), 2) * 32);
			}
		}
		return needExp;
	}
	
	/// <summary>
	/// 取得済み累計経験値から現在の探索者レベルを返します
	/// </summary>
	public int getLV(int totalEXP){
		int targetLv = 1;
		if (totalEXP > 0){
			// Inverse of getNeedEXP, and totalEXP / 32 is integer division. 288 gives 9, root 3,
			// plus 1 makes level 4; 31 gives level 1 and 32 gives level 2. So getNeedEXP(n) is the
			// total that reaches level n + 1.
			targetLv = Mathf.FloorToInt(Mathf.Sqrt(totalEXP / 32))+1;
			if (targetLv < 1){targetLv = 1;}
		}
		return targetLv;
	}
	
	/// <summary>
	/// 現在のランクからランク上昇に必要な経験値を計算
	/// </summary>
	public int getNeedRP(int targetRank, bool difference){
		int needRp = 0;
		if (targetRank > 0){
			// Same shape as the experience curve with factor 400: rank 2 totals 1600, and the
			// difference from rank 1 is 1600 - 400 = 1200.
			needRp = (int)Mathf.Pow(targetRank, 2) * 400;
			if (difference){
				needRp = needRp - ((int)Mathf.Pow((targetRank - 1), 2) * 400);
			}
		}
		return needRp;
	}
	
	/// <summary>
	/// スキルレベルからスキル更新に必要なゴールド計算を行う
	/// </summary>
	public int getNeedSkillGold(int skillLv){
		int needGold = 0;
		if (skillLv > 0){
			// Levels 4, 9, 14 and so on, where level + 1 is a multiple of 5, cost double: level 4
			// costs 800 gold, level 3 costs 300. The same test gives two stones instead of one
			// below and picks the info5 hint in GetSkillDescription.
			if ((skillLv+1) % 5 == 0) {
				needGold = skillLv*200;
			} else {
				needGold = skillLv*100;
			}
		}
		return needGold;
	}

	/// <summary>
	/// スキルレベルからスキル更新に必要な強化石を計算
	/// </summary>
	public int getNeedSkillStone(int skillLv){
		int needStone = 0;
		if (skillLv > 0){
			if ((skillLv+1) % 5 == 0) {
				needStone = 2;
			} else {
				needStone = 1;
			}
		}
		return needStone;
	}

	///<sammary>
	///PlayerIdを引数に、プレイヤーの名前を返します
	///</sammary>
	public string GetPlayerName(int PlayerId)
	{
		// IDs outside 1 to 10 return null, not the empty string returned when an in-range ID is
		// missing from the table.
		if((1 > PlayerId) || ( PlayerId > 10))
		{
			return null;
		}

		if(PlayerStatusList.ContainsKey(PlayerId))
		{
			return PlayerStatusList[PlayerId].Name;
		}

		return string.Empty;
	}

	///<sammary>
	///PlayerIdを引数に、プレイヤーのステータスを返します
	///</sammary>
	public PlayerStatus GetPlayerStatus(int PlayerId, int Lv)
	{
		if((1 > PlayerId) || ( PlayerId > 10))
		{
			return null;
		}

		// Level is clamped to 1..99 instead of rejected.
		if(1 > Lv)
		{
			Lv	= 1;
		}
		else if(99 < Lv)
		{
			Lv	= 99;
		}

		if(PlayerStatusList.ContainsKey(PlayerId))
		{
			// Builds a new object, so changing the result leaves the shared table as it was. Each
			// growing stat is base + gain × (Lv - 1): ID 1 at level 10 gets MaxHP 121 + 28 × 9 =
			// 373, Power 23 + 4 × 9 = 59 and Agi 40 + 9 × 9 = 121.
			return new PlayerStatus()
			{
				Name		= PlayerStatusList[PlayerId].Name,
				ObjName		= PlayerStatusList[PlayerId].ObjName,
				MaxHP		= (PlayerStatusList[PlayerId].MaxHP   + PlayerStatusList[PlayerId].UpHP  * (Lv-1)),
				Power		= (PlayerStatusList[PlayerId].Power   + PlayerStatusList[PlayerId].UpAtk * (Lv-1)),
				Agi			= (PlayerStatusList[PlayerId].Agi     + PlayerStatusList[PlayerId].UpAgi * (Lv-1)),
				Speed		= PlayerStatusList[PlayerId].Speed,
				ActWait		= PlayerStatusList[PlayerId].ActWait,
				ActWait2	= PlayerStatusList[PlayerId].ActWait2,
				Delay		= PlayerStatusList[PlayerId].Delay,
				UpHP		= PlayerStatusList[PlayerId].UpHP,
				UpAtk		= PlayerStatusList[PlayerId].UpAtk,
				UpAgi		= PlayerStatusList[PlayerId].UpAgi,
				SkillId		= PlayerStatusList[PlayerId].SkillId
			};
		}

		// Reached only for an in-range ID with no table entry; out-of-range IDs return null
		// earlier without logging.
		Garvevik.Debug.Log("GetPlayerStatus Fail!!:" + PlayerId + " LV:" + Lv);
		return null;
	}

	public	string	GetSkillName(int selectNo)
	{
		// Out-of-range numbers fall back to skill 1, so the dictionary lookup always finds a key.
		if(1 > selectNo  ||  10 < selectNo)
		{
			selectNo	= 1;
		}
		return SkillName[selectNo];
	}

	/// <summary>
	/// kind picks the text: 1 the summary, 2 the first parameter line, 3 the second parameter line,
	/// 4 the upgrade hint; any other kind returns the empty string.
	/// </summary>
	public	string	GetSkillDescription(int selectNo, int kind, int Lv)
	{
		string	strDescr	= string.Empty;
		if(1 > selectNo  ||  10 < selectNo)
		{
			selectNo	= 1;
		}

		if(1 == kind)
		{
			strDescr	= SkillList[selectNo].info1;
		}
		else if(2 == kind)
		{
			string	strText	= SkillList[selectNo].info2;
			int		work	= GetSkillParam(selectNo, 1, Lv);
			// A parameter of 0 or less leaves the result empty, which also covers level 0 or
			// below.
			if(work > 0)
			{
				strDescr	= strText.Replace("[%P1]", work.ToString());
			}
		}
		else if(3 == kind)
		{
			// The second parameter line appears only from level 5 on, even for skills 3 and 7,
			// whose second parameter is above 0 before that.
			if(Lv >= 5)
			{
				string	strText	= SkillList[selectNo].info3;
				int		work	= GetSkillParam(selectNo, 2, Lv);
				if(work > 0)
				{
					strDescr	= strText.Replace("[%P2]", work.ToString());
				}
			}
		}
		else if(4 == kind)
		{
			// Same milestone test as the upgrade costs: at levels 4, 9, 14 and so on the hint is
			// info5, because the next level raises the second parameter; otherwise it is info4.
			if((Lv+1) % 5 == 0)
			{
				strDescr	= SkillList[selectNo].info5;
			}
			else
			{
				strDescr	= SkillList[selectNo].info4;
			}
		}
		return strDescr;
	}

	/// <summary>
	/// Kind 2 gives the second parameter, which grows once per five levels; every other kind gives
	/// the first parameter, which grows on the remaining levels. An unknown selectNo gives 0.
	/// </summary>
	public	int		GetSkillParam(int selectNo, int kind, int Lv)
	{
		int		num	= 0;

		// Count of completed five-level steps, taken from the level before the decrement below; Lv
		// / 5 is already integer division.
		int		passLv	= Mathf.FloorToInt(Lv/5);

		Lv --;
		// Level 0 or below yields 0 for every skill and kind.
		if(0 > Lv)
		{
			return 0;
		}

		if(2 == kind)
		{
			// Skill 1 at level 7 has passLv 1 and gives 10; skill 3 at level 7 gives 15 + 5 = 20.
			switch(selectNo)
			{
			case 1:
				num	= passLv * 10;
				break;
			case 2:
				num	= passLv * 5;
				break;
			case 3:
				num	= 15 + (passLv * 5);
				break;
			case 4:
				num	= passLv * 5;
				break;
			case 5:
				num	= passLv * 3;
				break;
			case 6:
				num	= passLv * 5;
				break;
			case 7:
				num	= 4 + (passLv * 1);
				break;
			case 8:
				num	= passLv * 10;
				break;
			case 9:
				num	= passLv * 5;
				break;
			case 10:
				num	= passLv * 10;
				break;
			}
		}
		else
		{
			// Lv is now one less than the input, and milestone steps are subtracted so they do not
			// raise this value. Skill 1 at level 4 gives 10 + (3 - 0) × 10 = 40, at level 5 still
			// 10 + (4 - 1) × 10 = 40, and at level 7 gives 10 + (6 - 1) × 10 = 60.
			switch(selectNo)
			{
			case 1:
				num	= 10 + ((Lv - passLv) * 10);
				break;
			case 2:
				num	= 6 + ((Lv - passLv) * 8);
				break;
			case 3:
				num	= 10 + ((Lv - passLv) * 10);
				break;
			case 4:
				num	= 10 + ((Lv - passLv) * 15);
				break;
			case 5:
				num	= 10 + ((Lv - passLv) * 10);
				break;
			case 6:
				num	= 10 + ((Lv - passLv) * 10);
				break;
			case 7:
				num	= 6 + ((Lv - passLv) * 8);
				break;
			case 8:
				num	= 10 + ((Lv - passLv) * 10);
				break;
			case 9:
				num	= 6 + ((Lv - passLv) * 8);
				break;
			case 10:
				num	= 10 + ((Lv - passLv) * 10);
				break;
			}
		}

		return num;
	}

}
