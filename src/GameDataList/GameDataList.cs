/*
 * Plain data classes whose public fields and initial values make up the saved or loaded state;
 * DataManager serializes them to JSON with LitJson, and the initializers are the values a fresh
 * save starts with. Save classes are keyed by their class name, so renaming one changes which
 * PlayerPrefs entry it reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//ゲームで使うマスタの格納庫
//ワールドシフトを使ったものは管理外
namespace GameDataList
{
	#region キャラ、ステージ、スキル、アイテム
	public static class defaultName
	{
		/// <summary>
		/// A fixed pool of 44 character names held in a static array.
		/// </summary>
		public static readonly string[] randomName = new string[]{
			"アルフ",  "ケイン",    "ソルト",   "ダリウス",  "ネスタ",   "ファネル",  "ミラノ",
			"ヤング",  "リオン",    "イクシア", "ウィラード","エクソン", "オルティス",  "カナル",
			"キース",  "クリーズ",  "コッド",   "サイヴァス",  "シーガット",  "スカイヤ",  "セティオス",
			"チェンネル", "ツィーディ", "デュラン", "ドルツ",  "ナズティム",  "ニル",      "ヌーゼィ",
			"ノイマン", "ハルス",     "ヒーリオ", "ベイツ", "ホッコラ",  "マッシュ",   "ムッセル",
			"メフェオ",  "モーエン",   "ユオセット",  "ヨルム",    "ラフェイド",  "ルガッシュ",  "レオーネ",
			"ロウレン",   "ワスター"
		};
	}

	/// <summary>
	/// A new save starts at rank 1 with 500 gold, 10 Ap, 5 Gem and newStage 1.
	/// </summary>
	public class MyData
	{
		public string Name = string.Empty;
		public int Rank = 1;
		public int Rp;
		public int Gold = 500;
		public int Ap = 10;
		public int Gem = 5;

		public int sideStage;
		public int newStage = 1;
		public DateTime ApUsed;
		public DateTime ChargeTime;
		public int Lap;
	}


	public class UnitData
	{
		public int Id;
		public int Lv = 1;
		public int Exp;
		public int SkillLV = 1;
	}

	public class UnitList
	{
		/// <summary>
		/// A fresh list holds five units with Ids 1 to 5, each at level 1 and skill level 1.
		/// </summary>
		public List<UnitData> unitData = new List<UnitData>
		{
			new UnitData(){Id=1, Lv=1, SkillLV=1},
			new UnitData(){Id=2, Lv=1, SkillLV=1},
			new UnitData(){Id=3, Lv=1, SkillLV=1},
			new UnitData(){Id=4, Lv=1, SkillLV=1},
			new UnitData(){Id=5, Lv=1, SkillLV=1}
		};
	}

	public class recordData
	{
		public float ClearTime;
		public bool inTime;
		public bool alive;
		public bool safety;
	}

	public class HIScoreList
	{
		//Keyはイルミナのキー
		public Dictionary<string,recordData> HIScore = new Dictionary<string, recordData>();
	}

	public class DefeatList
	{
		//Keyはイルミナのキー
		public Dictionary<string,int> defeatCount = new Dictionary<string, int>();
	}

	public class AchieveData
	{
		public int Value;
		public bool Get;
		public bool Sended;
	}

	public class AchieveList
	{
		public Dictionary<string,AchieveData> AchieveData = new Dictionary<string, AchieveData>();
	}

	public class UnitSet
	{
		/// <summary>
		/// The default set lists the same five Ids, 1 to 5, that a new UnitList contains.
		/// </summary>
		public int[] set0 = new int[]{1, 2, 3, 4, 5};
	}

	public class StageData
	{
		public int movie;
		public int questNo = 1;
		public int wave = 3;
		/// <summary>
		/// A new StageData carries one EnemyData with its default field values, so an exported
		/// template shows every enemy field.
		/// </summary>
		public List<EnemyData> enemyData = new List<EnemyData>
		{
			new EnemyData(){}
		};
	}

	public class EnemyData
	{
		public float offsetX;
		public float offsetY;
		public float offsetZ;
		public float scaleX;
		public float scaleY;
		public float scaleZ;
		public float angleY;
		public int objKind;

		public float velocityX;
		public float velocityY;
		public float velocityZ;

		public int wave = 1;
		public string ObjName = "slime1";//オブジェクト名
		public int lv = 1;
		public int objNumber = 1;
		public int toNumber = 1;
		public int tough = 1;
		public float ActWait = 1;
		public float Delay = 1;

		public float Speed = 15;//経過時間にかける数字
		public int moveKind = 1;
		public float moveDistance = 50;
	}

	//カードスキルデータ
	public class SkillData
	{
		public int Id = 1;
		public string skillName = string.Empty;
		public string description = string.Empty;
		public string talk = string.Empty;
		public float OffsetX = 1;
		public float OffsetY = 0.8f;
		public float LifeTime = 3;
		public float DelayTime = 8;

		public int Type;
		public int Power = 30;
		public int ADDPower = 10;
		public float Speed = 5;
		public float ScaleX = 20;
		public float ScaleY = 20;

		public int AddStatus;
		public int UPPower = 30;
		public float UPSpeed = 5;
		public float UPScaleX = 20;
		public float UPScaleY = 20;
	}
		
	/// <summary>
	/// Holds three separate float fields, defaulting to 12, 0.5 and -10.
	/// </summary>
	public class vector3Tofloat
	{
		public float x = 12;
		public float y = 0.5f;
		public float z = -10;

	}
		
	#endregion

	#region 共通 設定とか一時データ

	//設定系セーブデータ
	public class SettingData {
		/// <summary>
		/// Sound starts on at full volume (1f) and quality starts at 3.
		/// </summary>
		public bool music = true;
		public bool se = true;
		public float musicVolume = 1f;
		public float seVolume = 1f;

		public bool gpsOn;
		public int quality = 3;
		public bool MannerON = true;

		public bool questTutorial;
		public bool growTutorial;
	}


	//共用セーブデータ
	public class CommonTempData {
		public int SelectStageNo = 1;//ステータスとかに移動
		public int MovieKind;
	}
	#endregion

	#region GM専用
	//エラーの記録
	public class ErrorRecord
	{
		public List<string> errorRecord = new List<string>();
	}
	#endregion

	#region パラメータ生成用級
	
	//金貨ボーナスとかとどめとか、3リアクションとかもこちらで処理
	public class QuestList
	{
		/// <summary>
		/// Starts empty; entries are expected to come from loaded parameter data.
		/// </summary>
		public List<StageList> stageList = new List<StageList>();
	}

	//ステージでしか使わない
	public class StageList
	{
		public int questNo = 1;

		public int stageNo = 1;
		public string stageName = string.Empty;
		public int useAP = 1;

		public int shotNum = 10;
		public int parShot = 5;
		public float limitTime = 60;
		public float justTime;

		public int clearGold = 50;
		public int clearRP = 50;
		public int clearEXP = 50;
		public int PreferredLV = 1;
	}
	#endregion



	//こっちはデータ
	public class MovieData
	{
		/// <summary>
		/// Maps a string key to the image and sound settings for one line of talk, kept apart from
		/// the plain text list.
		/// </summary>
		public Dictionary<string,TalkImageData> talkImageList = new Dictionary<string, TalkImageData>();

		public List<string> talkTextList = new List<string>();
	}

	public class TalkImageData
	{
		public string WorldImage;
		public int Music;
		public string CharaName;
		public string Chara0;
		public string Chara1;
		public string Chara2;
		public string Move0;
		public string Move1;
		public string Move2;
		public string useEffect;
		public int effectPosNo;
		public float effectDelay;

		public bool CommonSEFlag;
		public string SeName;
		public float SeDelay;
	}
}
