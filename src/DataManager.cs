/*
 * Keeps the game's save data in Unity PlayerPrefs as LitJson strings, each stored under the
 * runtime type name of its object and encrypted only when useEncryption is on and that name is in
 * EncryptList. At startup Start calls CheckSavedData, which writes a default object for every
 * CheckList key that is missing. FirstLoadData then reads each key back and hands the objects to
 * the CommonController singleton. Static properties cache a GUID, a user ID and a relation code,
 * each backed by its own PlayerPrefs key. Further helpers load Resources assets and read or write
 * unencrypted JSON files at outside paths.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using GameDataList;
using System.Text;
using LitJson;
using System;

public class DataManager : MonoBehaviour
{
	private static readonly string UUID_KEY = "Uuid_Key";
	private static readonly string USERID_KEY = "UserID_Key";
	private static readonly string RELATIONCODE_KEY = "RelationCodeKey";

	public bool useEncryption;
	public bool initializePlayerPrefs = false;
	public bool ClearPlayerPrefs = false;
	public bool PlayerPrefsCheck = true;
	public bool ready = false;

	/// <summary>
	/// Type names whose saved JSON passes through EncryptManager; the name must match exactly,
	/// because DataSave and DataLoad compare it against GetType().Name.
	/// </summary>
	private static readonly List<string> EncryptList = new List<string>{
		"MyData",
		"UnitList",
		"HIScoreList",
		"DefeatList",
		"AchieveList",
	};

	/// <summary>
	/// FirstLoadData walks these keys in this order and stops at the first failure, so a failing
	/// key skips every key after it.
	/// </summary>
	private static readonly string[] CheckList = 
	{
		"MyData",
		"SettingData",
		"CommonTempData",
		"UnitSet",
		"UnitList",
		"HIScoreList",
		"DefeatList",
		"AchieveList"
	};


	//ユニークID処理
	private static string _uuid = string.Empty;

	//UserID処理
	private static string _user_id = string.Empty;

	//ユーザー固有値（login用)
	private static string _relation_code = string.Empty;

	void Start()
	{
		bool ret = true;

		// Both flags are reset here, so the first two checks below never pass; with
		// PlayerPrefsCheck true only CheckSavedData runs.
		initializePlayerPrefs = false;
		ClearPlayerPrefs = false;

		if (initializePlayerPrefs == true)
		{
			//初期化
			InitializePlayerPrefs ();
		} else if (PlayerPrefsCheck == true)
		{
			//初回起動時のセーブを生成
			ret = CheckSavedData ();
		} else if (ClearPlayerPrefs == true)
		{
			PlayerPrefsAllClear (false);
		}

		ready = true;
	}

	#region UUID処理群
	/// <summary>
	/// ユニークIDを取得する
	/// 存在していない場合は作成して返す
	/// </summary>
	/// <value>The UUID.</value>
	public static string uuid
	{
		get
		{
			// The empty string marks "not yet read", so PlayerPrefs is consulted only once per run
			// unless a setter or clearUUID resets the cache.
			if (_uuid == string.Empty)
			{
				if (PlayerPrefs.HasKey (UUID_KEY))
				{
					string _currentUuuid = PlayerPrefs.GetString (UUID_KEY);
					if (!string.IsNullOrEmpty (_currentUuuid))
					{
						// 取得できた値を返す
						_uuid = EncryptManager.Decrypt (_currentUuuid);

					} else
					{
						_uuid = string.Empty;
					}
				}

				// 取得値が空の時は新規に作成
				if (string.IsNullOrEmpty (_uuid))
				{
					Guid guid = Guid.NewGuid ();
					_uuid = guid.ToString ();

					// 暗号化して保存
					string encryptString = EncryptManager.Encrypt (_uuid);
					PlayerPrefs.SetString (UUID_KEY, encryptString);
					PlayerPrefs.Save ();
				}
			}
			return _uuid;
		}
		set
		{
			_uuid = value;

			//暗号化して保存
			string encryptString = EncryptManager.Encrypt (_uuid);
			PlayerPrefs.SetString (UUID_KEY, encryptString);
			PlayerPrefs.Save ();
		}
	}
	#endregion



	#region UserID処理群
	/// <summary>
	/// ユーザIDを取得する
	/// </summary>
	/// <value>The user ID.</value>
	public static string user_id
	{
		get
		{
			if (_user_id == string.Empty)
			{
				if (PlayerPrefs.HasKey (USERID_KEY))
				{
					string _currentID = PlayerPrefs.GetString (USERID_KEY);
					if (!string.IsNullOrEmpty (_currentID))
					{
						// Unlike the UUID and the relation code, the user ID is stored and read as
						// plain text with no decryption.
						_user_id = _currentID;
					} else
					{
						_user_id = string.Empty;
					}
				}
			}

			return _user_id;
		}
		set
		{
			_user_id = value;
			PlayerPrefs.SetString (USERID_KEY, _user_id);
			PlayerPrefs.Save ();
		}
	}
	#endregion


	#region RelationCode処理群
	/// <summary>
	/// レイションコードを取得する
	/// </summary>
	/// <value>The relation code.</value>
	public static string relation_code
	{
		get
		{
			// Unlike uuid, nothing is generated when the key is absent; the getter then returns
			// the empty string, and the next read tries PlayerPrefs again.
			if (_relation_code == string.Empty)
			{
				if (PlayerPrefs.HasKey (RELATIONCODE_KEY))
				{
					string _currentCode = PlayerPrefs.GetString (RELATIONCODE_KEY);
					if (!string.IsNullOrEmpty (_currentCode))
					{
						// 取得できた値を返す
						_relation_code = EncryptManager.Decrypt (_currentCode);

					} else
					{
						_relation_code = string.Empty;
					}
				}
			}
			return _relation_code;
		}
		set
		{
			_relation_code = value;

			//暗号化して保存
			string encryptString = EncryptManager.Encrypt (_relation_code);
			PlayerPrefs.SetString (RELATIONCODE_KEY, encryptString);
		}
	}
	#endregion


	#region Exichsts系UUID/UserID処理群
	/// <summary>
	/// Checks only the stored PlayerPrefs value, not the static cache, and does not decrypt it, so
	/// a key blanked by clearUUID reports false.
	/// </summary>
	public bool existUUID()
	{
		bool _exists = false;
		if (PlayerPrefs.HasKey (UUID_KEY))
		{
			string _currentUuuid = PlayerPrefs.GetString (UUID_KEY);
			if (!string.IsNullOrEmpty (_currentUuuid))
			{
				_exists = true;
			}
		}
		return _exists;
	}

	public bool existUserID()
	{
		bool _exists = false;
		if (PlayerPrefs.HasKey (USERID_KEY))
		{
			string _currentID = PlayerPrefs.GetString (USERID_KEY);
			if (!string.IsNullOrEmpty (_currentID))
			{
				_exists = true;
			}
		}
		return _exists;
	}
	#endregion


	#region uuid/userID/relationCodeクリア
	//restore時に使う想定
	public void clearUUID()
	{
		_uuid = string.Empty;
		if (PlayerPrefs.HasKey (UUID_KEY))
		{
			// The key is overwritten with an empty string rather than deleted; the uuid getter
			// treats that as missing and creates a new GUID on its next read.
			PlayerPrefs.SetString (UUID_KEY, string.Empty);
			PlayerPrefs.Save ();
		}
	}


	public void clearUserID()
	{
		_user_id = string.Empty;
		if (PlayerPrefs.HasKey (USERID_KEY))
		{
			PlayerPrefs.SetString (USERID_KEY, string.Empty);
			PlayerPrefs.Save ();
		}
	}


	#endregion


	#region プレイヤープレフ。セーブデータの生成。
	//プレイヤープレフ。セーブデータの生成。
	public bool CheckSavedData()
	{
		//返答
		bool returnflg = true;
		bool loadFlg = false;
		Garvevik.Debug.Log ("**********CheckSavedData Start!*********");

		//セーブデータ確認
		for (int i = 0; i < CheckList.Length; i++)
		{

			if (PlayerPrefs.HasKey (CheckList [i]))
			{

			} else
			{
				//初期値で作成
				loadFlg = CreatePlayerPrefs (CheckList [i]);

				if (loadFlg == false)
				{
					returnflg = false;
				}
			}
		}

		return returnflg;
	}
		
	public bool FirstLoadData()
	{
		bool returnflg = true;

		Garvevik.Debug.Log ("**********FirstLoad Start!*********");

		for (int i = 0; i < CheckList.Length; i++)
		{
			if(VerifyData(CheckList [i]) == false)
			{
				returnflg = false;
				break;
			}
		}

		return returnflg;
	}

	/// <summary>
	/// MyData, UnitList, HIScoreList, DefeatList and AchieveList count as failures when they are
	/// missing or unreadable. UnitSet and SettingData fall back to new defaults and raise a save
	/// flag. CommonTempData never fails.
	/// </summary>
	private bool VerifyData(string key)
	{
		bool returnflg = true;

		switch (key)
		{
		case "MyData":
			GameDataList.MyData mydata = DataLoad (new GameDataList.MyData ());

			if (mydata == null)
			{
				returnflg = false;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.mydata = mydata;
			}
			break;

		case "UnitSet":
			GameDataList.UnitSet unitSet = DataLoad (new GameDataList.UnitSet ());

			if (unitSet == null)
			{
				SingletonMonoBehaviour<CommonController>.Instance.unitSet = new UnitSet ();

				SingletonMonoBehaviour<CommonController>.Instance.saveUnitSet = true;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.unitSet = unitSet;
			}
			break;

		case "UnitList":
			GameDataList.UnitList unitlist = DataLoad (new GameDataList.UnitList ());

			if (unitlist == null)
			{
				returnflg = false;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.unitList = unitlist;
			}
			break;

		case "SettingData":
			GameDataList.SettingData settingdata = DataLoad (new GameDataList.SettingData ());

			if (settingdata == null)
			{
				SingletonMonoBehaviour<CommonController>.Instance.settingData = new GameDataList.SettingData ();
				SingletonMonoBehaviour<CommonController>.Instance.saveSetting = true;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.settingData = settingdata;
			}
			break;

		case "CommonTempData":
			GameDataList.CommonTempData commontempdata = DataLoad (new GameDataList.CommonTempData ());

			// The save flag is raised whether or not loading succeeded, unlike the UnitSet and
			// SettingData cases.
			SingletonMonoBehaviour<CommonController>.Instance.saveCommonTemp = true;

			if (commontempdata == null)
			{
				SingletonMonoBehaviour<CommonController>.Instance.commonTempData = new GameDataList.CommonTempData ();
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.commonTempData = commontempdata;
			}
			break;

		case "HIScoreList":
			GameDataList.HIScoreList HIScore = DataLoad (new GameDataList.HIScoreList ());

			if (HIScore == null)
			{
				returnflg = false;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.questScoreList = HIScore;
			}
			break;

		case "DefeatList":
			GameDataList.DefeatList DefeatList = DataLoad (new GameDataList.DefeatList ());

			if (DefeatList == null)
			{
				returnflg = false;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.defeatList = DefeatList;
			}
			break;

		case "AchieveList":
			GameDataList.AchieveList AchieveList = DataLoad (new GameDataList.AchieveList ());

			if (AchieveList == null)
			{
				returnflg = false;
			} else
			{
				SingletonMonoBehaviour<CommonController>.Instance.achieveList = AchieveList;
			}
			break;
		}

		return returnflg;
	}

	//マスタ問わす。バージョンアップもしくは初回起動時に呼ばれる
	//プレイヤープレフ。セーブデータの生成。
	public bool CreatePlayerPrefs(string key)
	{
		bool ret = true;
		//なかったら作成というか初期化
		switch (key)
		{
		//セーブデータの初期化
		case "MyData":
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.MyData ());
			break;

		case "UnitSet":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.UnitSet ());
			break;

		case "UnitList":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.UnitList ());
			break;

		case "SettingData":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.SettingData ());
			break;

		case "CommonTempData":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.CommonTempData ());
			break;

		case "HIScoreList":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.HIScoreList ());
			break;

		case "DefeatList":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.DefeatList ());
			break;

		case "AchieveList":   
			Garvevik.Debug.Log (key + "Create!");
			DataSave (new GameDataList.AchieveList ());
			break;

		default:
			Garvevik.Debug.Log (key + " CreateFail");
			ret = false;
			break;
		}
		return ret;
	}
	#endregion

	#region バイナリセーブ・ロード処理

	//セーブ処理 対象の型のみ暗号化
	public bool DataSave<T>(T data)
	{
		if (data == null)
		{
			return false;
		}

		// The runtime type, not T, names the PlayerPrefs key, so an instance of a derived class
		// would be saved under the derived class's name.
		string Savekey = data.GetType ().Name;
		bool encryptFlg = false;

		int index = EncryptList.FindIndex(x => x == Savekey);

		if (index >= 0)
		{
			encryptFlg = true;
		}

		//json前文字列化処理
		string strdata = ConvertSaveData<T> (data, encryptFlg);
		// ConvertSaveData returns null when serialization throws, so a failed conversion leaves
		// the existing stored value untouched.
		if (string.IsNullOrEmpty (strdata) || string.IsNullOrEmpty (Savekey))
		{
			Garvevik.Debug.Log ("DataSave Fail:" + Savekey);
			return false;
		}

		//プレイヤープレフに保存
		PlayerPrefs.SetString (Savekey, strdata);

		return true;
	}

	//ロード処理
	public T DataLoad<T>(T key)
	{
		if (key != null)
		{
			string loadkey = key.GetType ().Name;
			bool encryptFlg = false;

			int index = EncryptList.FindIndex(x => x == loadkey);

			if (index >= 0)
			{
				encryptFlg = true;
			}

			if (PlayerPrefs.HasKey (loadkey))
			{
				string finalObj = PlayerPrefs.GetString (loadkey);
				T obj = ConvertObjectData<T> (key, finalObj, encryptFlg);
				return obj;
			}
		}

		Garvevik.Debug.Log ("DataLoad NG : " + key);
		//NG
		return default(T);
	}

	public void SavePlayerPrefs()
	{
		PlayerPrefs.Save ();
	}

	public bool CheckPlayerPrefs(string key)
	{
		bool ret = PlayerPrefs.HasKey (key);
		return ret;
	}

	public void DeletePlayerPrefs(string key)
	{
		if (PlayerPrefs.HasKey (key))
		{
			PlayerPrefs.DeleteKey (key);
		}
	}

	#endregion

	#region インポット・アウトプット

	public Texture LoadTextureResources(string path)
	{
		Texture returnflg = (Texture)Resources.Load (path);
		return returnflg;
	}

	public GameObject LoadGameObjectResources(string path)
	{
		Garvevik.Debug.Log (path);

		GameObject returnflg = (GameObject)Resources.Load (path);
		return returnflg;
	}

	public Material LoadMaterialResources(string path)
	{
		Material returnflg = (Material)Resources.Load (path);
		return returnflg;
	}

	public TextAsset LoadTextResources(string path)
	{
		TextAsset returnflg = (TextAsset)Resources.Load (path);
		return returnflg;
	}

	//直接ファイルロードされたファイルからパラメータ生成
	public T ParamLoadResources<T>(T key,string fileName)
	{
		T returnflg;
		returnflg = default(T);

		if (key != null)
		{
			bool encryptFlg = false;

			TextAsset target = (TextAsset)Resources.Load (fileName);
			if (target != null)
			{
				returnflg = ConvertObjectData<T> (key, target.text, encryptFlg);
				return returnflg;
			}
		}

		Garvevik.Debug.Log ("ParamLoadResources Fail!:" + fileName);
		return returnflg;
	}

	//データアウトプット。引数は出力先とファイル名
	public bool DataSaveExternal<T>(T data, string path, string Savekey)
	{
		bool ret = false;

		if (data == null)
		{
			return ret;
		}

		// When no name is given, the type name becomes the file name with no extension, for
		// example "StageData".
		if (Savekey == null)
		{
			Savekey = data.GetType ().Name;
		}

		//json前文字列化処理
		string strdata = ConvertSaveData<T> (data, false);

		if (string.IsNullOrEmpty (strdata) || string.IsNullOrEmpty (Savekey))
		{
			return ret;
		}

		// The output is always plain JSON encoded as UTF-8; the encryption settings do not apply
		// to files.
		byte[] bytes = Encoding.UTF8.GetBytes (strdata);

		ret = OutputByte (bytes, path, Savekey);
		return ret;
	}

	//データロード。アプリ外のパスからロードする
	public T DataLoadExternal<T>(T key,string path, string loadkey)
	{
		T returnflg;
		returnflg = default(T);

		if (key != null)
		{
			//条件がなければファイル名から取得する感じ
			if (loadkey == null)
			{
				loadkey = key.GetType ().Name;
			}

			byte[] buffer = importByte (path, loadkey);
			if (buffer != null)
			{
				string finalObj = Encoding.UTF8.GetString (buffer);
				returnflg = ConvertObjectData<T> (key, finalObj, false);
				return returnflg;
			}
		}

		Garvevik.Debug.Log ("NG");
		return returnflg;
	}

	//アプリ外パスにデータファイルアウトプット
	public bool OutputByte(byte[] data, string path, string fileName)
	{
		// パスやオブジェクトがnullの場合は処理しない
		if (path == null || data == null)
		{
			Garvevik.Debug.Log ("param abnoraml");
			return false;
		}

		// 最後が "/"で終わっていない場合は "/" を追加
		if (!path.EndsWith ("/"))
		{
			path = path + "/";
		}

		//パスが存在しない場合は処理しない
		if (!Directory.Exists (path))
		{
			Garvevik.Debug.Log ("Directory not found");
			return false;
		}
		try
		{
			File.WriteAllBytes (path + fileName, data);
		} catch (Exception e)
		{
			Garvevik.Debug.Log ("OutPutFile Fail!: " + e);
			return false;
		} finally
		{
		}
		return true;
	}

	//アプリ外パスからデータファイルインポット
	public byte[] importByte(string path, string fileName)
	{
		byte[] returnflg = null;
		// パスやオブジェクトがnullの場合は処理しない
		if (path == null || fileName == null)
		{
			Garvevik.Debug.Log ("param abnoraml");
			return null;
		}

		// 最後が "/"で終わっていない場合は "/" を追加
		if (!path.EndsWith ("/"))
		{
			path = path + "/";
		}

		//ファイルが存在しない場合は処理しない
		if (!File.Exists (path + fileName))
		{
			Garvevik.Debug.Log ("file not found");
			return null;
		}
		try
		{
			returnflg = File.ReadAllBytes (path + fileName);
		} catch (Exception e)
		{
			Garvevik.Debug.Log ("ReedFile Fail!: " + e);
			return null;
		} finally
		{
		}
		return returnflg;
	}

	#endregion

	#region データの前文字列化処理

	//データの前文字列化処理
	private string ConvertSaveData<T>(T data, bool encryptFlg)
	{
		string returnflg = null;
		string tmpflg = string.Empty;

		try
		{
			//データを文字列で返してもらう
			tmpflg = JsonMapper.ToJson (data);

			if (useEncryption == true && encryptFlg == true)
			{
				//暗号化処理
				returnflg = EncryptManager.Encrypt (tmpflg);

				Garvevik.Debug.Log (returnflg);
			} else
			{
				returnflg = tmpflg;
			}
		} catch (Exception e)
		{
			Garvevik.Debug.Log ("ToJson Fail!: " + e);

			returnflg = null;
			return returnflg;
		} finally
		{
		}
		return returnflg;
	}

	//データの前文字列化されたものからデータへ戻す
	private T ConvertObjectData<T>(T key, string data, bool encryptFlg)
	{
		T returnflg;
		returnflg = default(T);

		string tmpflg = string.Empty;
		try
		{
			if (useEncryption == true && encryptFlg == true)
			{
				tmpflg = EncryptManager.Decrypt (data);

				Garvevik.Debug.Log (tmpflg);
			} else
			{
				tmpflg = data;
			}

			returnflg = JsonMapper.ToObject<T> (tmpflg);
			
		} catch (Exception e)
		{
			Garvevik.Debug.Log ("ToObject Fail! : " + key +" : "+ e);

			returnflg = default(T);
			return returnflg;
		} finally
		{
		}
		return returnflg;
	}

	#endregion

	//外部データ作成サンプル
	private void CreateExternalData()
	{
		GameDataList.StageData stage = new StageData ();
		GameDataList.SkillData skilllist = new SkillData ();
		GameDataList.QuestList questlist = new QuestList ();


		Garvevik.Debug.Log (Application.persistentDataPath);

		bool ret = DataSaveExternal<StageData> (stage, Application.persistentDataPath, null);
		bool ret2 = DataSaveExternal<SkillData> (skilllist, Application.persistentDataPath , null);
		bool ret3 = DataSaveExternal<QuestList> (questlist, Application.persistentDataPath , null);

	}


	#region ゲーム開始時の初期化処理

	//これを走らせるとゲーム開始時の状態に戻ります
	public void InitializePlayerPrefs()
	{
		Garvevik.Debug.Log ("**************InitializePlayerPrefs***************");
		//一括クリア
		PlayerPrefsAllClear (false);

		//セーブデータの初期化
		bool MyDataFlg = DataSave (new GameDataList.MyData ());
		bool UnitSetFlg = DataSave (new GameDataList.UnitSet ());
		bool UnitList = DataSave (new GameDataList.UnitList ());
		bool settingData = DataSave (new GameDataList.SettingData ());
		bool commonTempData = DataSave (new GameDataList.CommonTempData ());
		bool HIScore = DataSave (new GameDataList.HIScoreList ());
		bool DefeatList = DataSave (new GameDataList.DefeatList ());
		bool AchieveList = DataSave (new GameDataList.AchieveList ());

		//ローカルの保存。初期化場合は強制で保存
		//最後に実行する
		SavePlayerPrefs ();
	}

	//プレイヤープレフのを一旦クリアする
	private void PlayerPrefsAllClear(bool showMsg)
	{
		// DeleteAll has already removed the UUID and user ID keys, so the two clear calls after it
		// find no key and only reset the static caches.
		PlayerPrefs.DeleteAll ();

		clearUserID ();
		clearUUID ();
		_relation_code = string.Empty;
	}
	#endregion
}
