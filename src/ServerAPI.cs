/*
 * Builds request URLs and form bodies for the tool and user endpoints, and runs coroutines through
 * one persistent singleton. Each public coroutine returns at once when isAccess is already true.
 * Otherwise it brackets its work with connecting(true) and connecting(false), which set isAccess
 * and start or stop the CommonController loading indicator. The transfer pair works in two
 * directions: DataMigrationSend posts converted save data to json_record and keeps the returned
 * relationCode and password, and DataMigrationRecieve sends a code and password to json_read and
 * hands the reply to TransferConvert. Both wait through ResponceCheck for at most timeout seconds,
 * parse the body with MiniJSON, and show any failure in a message window built by getErrorMessage.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Debug = Garvevik.Debug;

public class ServerAPI : SingletonMonoBehaviour<ServerAPI> {
	/// <summary>
	/// Chooses, for the two transfer requests, between a POST with a WWWForm body and a GET with
	/// every field in the query string.
	/// </summary>
	public bool usePOST;
    /// <summary>
    /// Set in Awake from isDebugBuild; while true, request URLs and response bodies are written to
    /// the log.
    /// </summary>
    private static bool showTransfer = false;

	
	public static string ShareTitle = "戦姫物語";
	public static string PRODUCT_URL = "https://www.game-studio.example/product/senhime/";
	public static string ShareHashTag = "戦姫物語,ゲームスタジオ";
	public static string ShareText = "かわいいキャラが織り成すちょっぴり切ない物語";
	public static string ShareText2 = "心温まる物語がここに";

	public static string _ProjectName_DEV = "berry";
	public static string _ProjectName_PROD = "senhime";
	/// <summary>
	/// Always returns _ProjectName_PROD, which the URLs and forms here send as the api parameter.
	/// </summary>
	public static string _ProjectName {
		get {
			return _ProjectName_PROD;
		}
	}

	/// <summary>
	/// Base for the signup, status_check, json_record and json_read endpoints.
	/// </summary>
	public static string BASE_URL {
		get {
				return "https://senhime.game-studio.example/senhime/tool";
		}
	}

	public static string INQUIRY_URL {
		get {
				return "https://www.game-studio.example/sp/inquiry/game/form.php?game_id=garvevik038";
		}
	}

	public static string User_URL {
		get {
			return "https://senhime.game-studio.example/senhime/user";
		}
	}
	public static string KIYAKU_URL {
		get {
			return "https://senhime.game-studio.example/senhime/kiyaku";
		}
	}

	/// <summary>
	/// Appends the UUID and CurrentBundleVersion's bundle and resource versions as query
	/// parameters, concatenated as given.
	/// </summary>
	public static string SignUpUrl(string unique) {
		string url = string.Empty;
		url = BASE_URL + "/signup?api=" + _ProjectName + "&version=" + CurrentBundleVersion.version + 
			"&UUID=" + unique + "&resource=" + CurrentBundleVersion.resourceVersion;
		return url;
	}
	
	public static string CheckUrl(string id, string unique) {
		string url = string.Empty;
		url = BASE_URL + "/status_check?api=" + _ProjectName + "&version=" + CurrentBundleVersion.version + 
			"&usrId=" +  id + "&UUID=" + unique + "&resource=" + CurrentBundleVersion.resourceVersion;
		
		if(showTransfer) Debug.Log(url);
		return url;
	}
	
	public static string nickNameUrl(string id, string unique, string newName) {
		return User_URL + "/nickname?&user_id=" + id + "&UUID=" + unique + "&revised_name=" + WWW.EscapeURL(newName);
	}
	
	public static string nickNameListUrl(string id, string unique) {
		return User_URL + "/nicknamelist?api=" + _ProjectName + "&type=2&gender=3&kbn=detail";
	}
	
	/// <summary>
	/// Starts with fixed api, version, usrId and UUID parameters, then appends every entry of the
	/// four dictionaries in order as key=value, escaping only the values. A key present in two
	/// dictionaries appears twice in the query.
	/// </summary>
	public static string jsonRecordUrl(string id, string unique, Dictionary<string, string> sendMydata, 
	                                   Dictionary<string, string> sendUnit, Dictionary<string, string> sendMission, Dictionary<string, string> sendScore) {
		string str = string.Empty;
		str = BASE_URL + "/json_record?api=" + _ProjectName + "&version=" + CurrentBundleVersion.version +
			"&usrId=" +  id + "&UUID=" + unique;
		
		foreach ( KeyValuePair<string, string> p in sendMydata ) {
			str = str + "&" + p.Key + "=" + WWW.EscapeURL(p.Value);
		}
		foreach ( KeyValuePair<string, string> p in sendUnit ) {
			str = str + "&" + p.Key + "=" + WWW.EscapeURL(p.Value);
		}
		foreach ( KeyValuePair<string, string> p in sendMission ) {
			str = str + "&" + p.Key + "=" + WWW.EscapeURL(p.Value);
		}
		foreach ( KeyValuePair<string, string> p in sendScore ) {
			str = str + "&" + p.Key + "=" + WWW.EscapeURL(p.Value);
		}
		if(showTransfer) Debug.Log(str);
		return str;
	}
	
	/// <summary>
	/// POST counterpart of jsonRecordUrl: the same fields go into a WWWForm, whose data and headers
	/// DataMigrationSend passes to the WWW constructor.
	/// </summary>
	public static WWWForm jsonRecordForm(string usrId, string uuid, Dictionary<string, string> sendMydata, 
	                                     Dictionary<string, string> sendUnit, Dictionary<string, string> sendMission, Dictionary<string, string> sendScore) {
		WWWForm form = new WWWForm();
		form.AddField("api", _ProjectName);
		form.AddField("usrId", usrId);
		form.AddField("UUID", uuid);
		form.AddField("version", CurrentBundleVersion.version);
		
		// AddField encodes the values itself, so they are added unescaped.
		foreach (KeyValuePair<string, string> p in sendMydata) {
			form.AddField(p.Key, p.Value);
		}
		foreach (KeyValuePair<string, string> p in sendUnit) {
			form.AddField(p.Key, p.Value);
		}
		foreach (KeyValuePair<string, string> p in sendMission) {
			form.AddField(p.Key, p.Value);
		}
		foreach (KeyValuePair<string, string> p in sendScore) {
			form.AddField(p.Key, p.Value);
		}
		
		return form;
	}
	
	public static string jsonReadUrl(string id, string unique, string relationCode, string password) {
		string str = string.Empty;
		str = BASE_URL + "/json_read?api=" + _ProjectName + "&version=" + CurrentBundleVersion.version + 
			"&usrId=" +  id + "&UUID=" + unique + "&relation_code=" + relationCode + "&password=" + password;
		// Logs only the part before relation_code, so the code and password stay out of the log.
		if(showTransfer) Debug.Log(str.Substring(0, str.IndexOf("&relation_code=")));
		return str;
	}
	
	/// <summary>
	/// Same fields as jsonReadUrl, sent as a form body when usePOST is set.
	/// </summary>
	public static WWWForm jsonReadForm(string usrId, string uuid, string relationCode, string password) {
		WWWForm form = new WWWForm();
		form.AddField("api", _ProjectName);
		form.AddField("usrId", usrId);
		form.AddField("UUID", uuid);
		form.AddField("version", CurrentBundleVersion.version);
		form.AddField("relation_code", relationCode);
		form.AddField("password", password);
		return form;
	}
	
	public string GetShareText() {
		return ShareText;
	}
	
	public string GetShareURL() {
		return PRODUCT_URL;
	}
	
	public string GetShareTag() {
        return ShareHashTag;
	}
	
	/// <summary>
	/// Within this class only connecting writes it, and every public coroutine stops early while it
	/// is true.
	/// </summary>
	public	bool	isAccess;		//	通信中であれば、trueにしていただきたい！
	/// <summary>
	/// Set true by StartupFirst and StatusCheck, and back to false when DataMigrationRecieve fails.
	/// </summary>
	public	bool	isConnected;
    public bool notConnecte;
	
	/// <summary>
	/// A second instance destroys its own GameObject, so only the singleton Instance survives scene
	/// loads.
	/// </summary>
	public void Awake() {
		if(this != SingletonMonoBehaviour<ServerAPI>.Instance) {
			Destroy(this.gameObject);
			return;
		}
		
        if (UnityEngine.Debug.isDebugBuild)
        {
            showTransfer = true;
        }
        else
        {
            showTransfer = false;
        }

        DontDestroyOnLoad(this.gameObject);
	}
	
	/// <summary>
	/// Counts whole seconds since the Unix epoch, truncated toward zero; for example 1.7e9 seconds
	/// gives "1700000000".
	/// </summary>
	private	string	getUnixTimeString() {
        DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		Double seconds = (DateTime.UtcNow.ToUniversalTime() - unixEpoch).TotalSeconds ;
        return (((long)(seconds)).ToString());
	}
	
	public	string	relationCode	= string.Empty;
	public	string	password = string.Empty;
	
	/// <summary>
	/// Looked up on this GameObject on the first transfer call and reused afterwards.
	/// </summary>
	private	TransferConvert	transferConvert;

	/// サーバー接続失敗エラー.
	private static readonly	string	ERROR_CANNOT_CONNECT				= "通信に失敗しました。\n通信環境の良いところでお試し下さい。";
	/// サーバータイムアウトエラー.
	private static readonly	string	ERROR_TIMEOUT						= "タイムアウトエラーが発生しました。\n通信環境の良いところでお試し下さい。";
    /// サーバー接続に失敗(不明なエラー).
    private static readonly string	ERROR_UNKNOWN                       = "通信エラーが発生しました。";
    /// サーバーが緊急メンテナンス中.
    private static readonly string	ERROR_EMERGENCY_SERVER_MAINTENOUNCE	= "サーバー緊急メンテナンス中です。";
	/// サーバーがメンテナンス中.
	private static readonly	string	ERROR_SERVER_MAINTENOUNCE			= "サーバーメンテナンス中です。";
	/// サーバーが使用済みのエラー.
	private static readonly	string	ERROR_ALREADY_USED					= "この引継ぎコードと\nパスワードは使用済みです。";

	/// <summary>
	/// Seconds ResponceCheck waits; a request still unfinished after that is reported with
	/// ERROR_TIMEOUT.
	/// </summary>
	private	static	float	timeout = 5.0f;
	
	/// ゲーム開始時
	public	IEnumerator	StartupFirst() {
		if(isAccess) yield break;
		
		connecting(true);
		
		// No request is made: a fixed user id is stored in DataManager and the device's Unix time
		// is passed to SetServerDate.
		string	uuid = DataManager.uuid;
		string	usrId = "garvevik038";
		string	servertime = getUnixTimeString();
		isConnected = true;		
		DataManager.user_id = usrId;
		SingletonMonoBehaviour<CommonController>.Instance.SetServerDate(servertime);

        connecting(false);
	}
	/// ステータスチェック
	public	IEnumerator	StatusCheck() {
		if(isAccess) yield break;
		// Without a stored user id and UUID the coroutine ends before the loading indicator
		// starts.
		if(!SingletonMonoBehaviour<CommonController>.Instance.dataManager.existUserID()) yield break;
		if(!SingletonMonoBehaviour<CommonController>.Instance.dataManager.existUUID()) yield break;
        connecting(true);
		string	servertime = getUnixTimeString();
		isConnected = true;
		SingletonMonoBehaviour<CommonController>.Instance.SetServerDate(servertime);

        connecting(false);
	}
	
	/// ServerTime取得処理.
	/// <param name="callback">通信終了後の動作のコールバック.</param>
	public	IEnumerator	ServerTimeCheck(Action<bool> callback) {
        if (isAccess) yield break;
		
		bool	res = false;
		connecting(true);
		res = true;
		string	servertime = getUnixTimeString();
		SingletonMonoBehaviour<CommonController>.Instance.SetServerDate(servertime);
		connecting(false);
		
		// Always receives true once the isAccess guard is passed; when the guard returns early the
		// callback is never invoked.
		callback.Invoke(res);
	}
	
	/// 通信を開始
	/// <param name="newName">考えた名前.</param>
	public	IEnumerator	UserNameSend(string newName) {
		if(isAccess) yield break;
		
		connecting(true);
		
		// Only the local mydata name changes; no request is built here.
		SingletonMonoBehaviour<CommonController>.Instance.mydata.Name = newName;
		
		connecting(false);
	}
	
	/// データ引継ぎ送信
	public	IEnumerator	DataMigrationSend() {
		// After a successful send has stored relationCode and password, later calls stop here for
		// as long as both remain non-empty.
		if(isAccess || ! string.IsNullOrEmpty(relationCode) || ! string.IsNullOrEmpty(password) ) yield break;
		
		connecting(true);
		// Runs before the converters, so they read the state left by SaveCheck.
		SingletonMonoBehaviour<CommonController>.Instance.SaveCheck(true);
		if(transferConvert == null) {
			transferConvert = this.gameObject.GetComponent<TransferConvert>();
		}
		
		string	usrId = DataManager.user_id;
		string	uuid = DataManager.uuid;
		// Starts as ERROR_UNKNOWN and is cleared only when the reply passes every check, so any
		// other path ends in a message window.
		string	error = ERROR_UNKNOWN;
		
		IDictionary		parseResult = null;
		Dictionary<string, string> sendMydata = transferConvert.SendConvertMydata();
		Dictionary<string, string> sendUnit = transferConvert.SendConvertUnit();
		Dictionary<string, string> sendMission = transferConvert.SendConvertMission();
		Dictionary<string, string> sendScore = transferConvert.SendConvertScore();
		// If any converter returns null, nothing is sent and ERROR_UNKNOWN is shown.
		if(sendMydata != null && sendUnit != null && sendMission != null && sendScore != null) {
			WWW	www = null;
			if(usePOST) {
				WWWForm	wwwForm = jsonRecordForm(usrId, uuid, sendMydata, sendUnit, sendMission, sendScore);
				www = new WWW(BASE_URL + "/json_record", wwwForm.data, getHeader(wwwForm.headers));
			}
			else {
				www = new WWW(jsonRecordUrl(usrId, uuid, sendMydata, sendUnit, sendMission, sendScore));
			}
			sendMydata = null;
			sendUnit = null;
			sendMission = null;
			sendScore = null;
			
			yield return StartCoroutine(ResponceCheck(www));
			// ResponceCheck also returns once timeout passes, so isDone still false here means the
			// wait ran out.
			if( ! www.isDone ) {
				error = ERROR_TIMEOUT;
			}
			else {
				if( ! string.IsNullOrEmpty(www.text) ) {
					try {
						// Malformed JSON or a non-object body leaves parseResult null, and the
						// exception is swallowed.
						parseResult = Json.Deserialize(www.text) as IDictionary ;
					} catch {}
				}
				
				// A transport error takes priority over whatever body was parsed.
				if( ! string.IsNullOrEmpty(www.error) ) {
					error = ERROR_CANNOT_CONNECT;
				}
				else if( www.isDone && parseResult != null &&  parseResult["result_code"] != null ) {
					
					string resultCode = parseResult["result_code"].ToString() ;
					// Success needs code 200, a usrId equal to the stored user id, and a non-empty
					// relation_code and password. A reply with code 200 but an empty password, for
					// example, keeps the error.
					if( resultCode == "200"
					   && parseResult["usrId"] != null
					   && parseResult["relation_code"] != null
					   && parseResult["password"] != null
					   && parseResult["usrId"].ToString() == DataManager.user_id
					   && parseResult["relation_code"].ToString() != string.Empty
					   && parseResult["password"].ToString() != string.Empty
					   ) {
						error = string.Empty;
						relationCode = parseResult["relation_code"].ToString();
						password = parseResult["password"].ToString();
					}
				}
			}
			
			// When a body was parsed, its message or a known result_code replaces the generic
			// text.
			if(error != string.Empty && parseResult != null) {
				error = getErrorMessage(parseResult, error);
			}
			
			if(www.isDone) www.Dispose();
			www = null;
		}
		else {
			error = ERROR_UNKNOWN;
		}
		
		connecting(false);
		
		if( ! string.IsNullOrEmpty(error) ) {
			string windowName = "MiniMessage";
			// Messages over 50 characters use the larger Error window. The longest ERROR_
			// constant, the timeout text, is about 36 characters, so only a long server message
			// switches window.
			if(error.Length > 50) {
				windowName = "Error";
			}

			StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont(windowName, error, "エラー", true, true));
		}
	}
	
	/// データ引継ぎ取得
	/// <param name="relationCode">引継ぎコード.</param>
	/// <param name="password">パスワード.</param>
	public	IEnumerator	DataMigrationRecieve(string relationCode, string password) {
		// Runs StartupFirst first so that DataManager.user_id is set; if it is still empty,
		// nothing is sent.
		yield return StartCoroutine(StartupFirst());
		if(string.IsNullOrEmpty(DataManager.user_id)) yield break;
		// Checked after StartupFirst, which has already reset isAccess through connecting(false).
		if(isAccess) yield break;
		
		connecting(true);
		
		if(transferConvert == null) {
			transferConvert = this.GetComponent<TransferConvert>();
		}
		
		string	usrId = DataManager.user_id;
		string	uuid = DataManager.uuid;
		string	error = ERROR_UNKNOWN;
		
		IDictionary		parseResult = null;
		WWW	www = null;
		
		if(usePOST) {
		WWWForm	wwwForm = jsonReadForm(usrId, uuid, relationCode, password);
		www = new WWW(BASE_URL + "/json_read", wwwForm.data, getHeader(wwwForm.headers));
		}
		else {
		www = new WWW(jsonReadUrl(usrId, uuid, relationCode, password));
		}
		
		yield return StartCoroutine(ResponceCheck(www));
		if( ! www.isDone ) {
			error = ERROR_TIMEOUT;
		}
		else {
			if( ! string.IsNullOrEmpty(www.text) ) {
				try {
					parseResult = Json.Deserialize(www.text) as IDictionary ;
				} 
				catch {}
				if(showTransfer) Debug.Log(www.text);
			}
			
			if( ! string.IsNullOrEmpty(www.error) ) {
				error = ERROR_CANNOT_CONNECT;
			}
			else if( www.isDone && parseResult != null &&  parseResult["result_code"] != null ) {
				string resultCode = parseResult["result_code"].ToString() ;
				// RecieveConvert must also return true; otherwise a 200 reply still ends as an
				// error.
				if( resultCode == "200" && transferConvert.RecieveConvert(parseResult) ) {
					error = string.Empty;
					// After conversion succeeds, the data is saved and the coroutine waits one
					// second before the loading indicator stops.
					SingletonMonoBehaviour<CommonController>.Instance.SaveCheck(true);
					yield return new WaitForSeconds(1.0f);

				}
			}
		}
		if(error != string.Empty && parseResult != null) {
			error = getErrorMessage(parseResult, error);
		}
		
		if(www.isDone) www.Dispose();
		www = null;
		
		connecting(false);
		if( ! string.IsNullOrEmpty(error) ) {
			string windowName = "MiniMessage";
			if(error.Length > 50) {
				windowName = "Error";
			}
			// On failure the error window is started without being awaited, and the stored UUID
			// and user id are cleared along with isConnected.
			SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = "Error";
			StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont(windowName, error, "エラー", true, true));
			SingletonMonoBehaviour<CommonController>.Instance.dataManager.clearUUID();
			SingletonMonoBehaviour<CommonController>.Instance.dataManager.clearUserID();
			isConnected = false;
		}
		else {
			// On success the active window closes and the completion message is awaited before
			// ChangeLevel is sent to MainController.
			SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn = "Success";
			SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowClose(false, false);
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
			yield return StartCoroutine(SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont("MiniMessage", "引継ぎが完了しました。\n再起動します。", "データ引継ぎ", true, false));
            SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("ChangeLevel", "Splash2_Black_v");
		}
    }
	
	/// <summary>
	/// Copies WWWForm.headers into the Dictionary the WWW constructor takes, casting each key and
	/// value to string.
	/// </summary>
	private	Dictionary<string, string> getHeader(Hashtable headers) {
		Dictionary<string, string> dict = new Dictionary<string, string>();
		foreach (DictionaryEntry entry in headers) {
			dict.Add((string)entry.Key, (string)entry.Value);
		}
		return dict;
	}
	
	private	IEnumerator	ResponceCheck(WWW www) {
		float requestTime = Time.time;
		while (! www.isDone) {
			if((Time.time - requestTime) >= timeout) {
                break;
			}
			yield return 0;
		}
        yield return null;
	}
	
	/// <summary>
	/// Keeps the isAccess flag and the loading indicator in step; each public coroutine calls it
	/// with true and later with false.
	/// </summary>
	private	void	connecting(bool enable) {
		isAccess = enable;
		if(enable) {
			SingletonMonoBehaviour<CommonController>.Instance.LoadingStart();
		}
		else {
			SingletonMonoBehaviour<CommonController>.Instance.LoadingStop();
		}
	}
	
	/// <summary>
	/// A server message takes priority. Otherwise result codes 201, 998 and 999 map to fixed
	/// messages, and any other code keeps the passed-in error. An empty result falls back to
	/// ERROR_UNKNOWN.
	/// </summary>
	private	string	getErrorMessage(IDictionary parseResult, string error) {
		
		if(parseResult != null) {
			// res.message があるか
			if (parseResult ["message"] != null) {
				error = (string)parseResult["message"];
			} else if (parseResult ["result_code"] != null) {
				string resultCode = parseResult ["result_code"].ToString();
                
                switch (resultCode)
                {
                    case "201": error = ERROR_ALREADY_USED; break;
                    case "998": error = ERROR_EMERGENCY_SERVER_MAINTENOUNCE; break;
                    case "999": error = ERROR_SERVER_MAINTENOUNCE;           break;
                }
			}
		}
		
		if(string.IsNullOrEmpty (error)) {
			error = ERROR_UNKNOWN;
		}
		
		return error;
	}
}
//	class ServerAPI
