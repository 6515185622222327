/*
 * Holds the notices received from the server as a list of ServerResponce values. SetInfomation
 * rebuilds the whole list from a parsed IList of dictionaries, and InfoCount reports its size.
 * SearchID finds an entry by comparing its string id with the decimal text of an int.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ServerInfomation : MonoBehaviour {
	/// <summary>
	/// サーバからのお知らせ得た情報を格納
	/// </summary>
	public struct ServerResponce {
		// お知らせID
		public string id;
		// お知らせタイプ
		public string type;
		// お知らせタイトル
		public string title;
		// お知らせ内容
		public string text;
		// 作成日
		public string create_time;
		// 更新日
		public string update_time;
		// お知らせ表示日
		public string info_time;
		// 作成日YYYY/MM/DD
		public string create_time_10;
		// 作成日YYYY/MM/DD hh:mm
		public string create_time_14;
		// 更新日YYYY/MM/DD
		public string update_time_10;
		// 更新日YYYY/MM/DD hh:mm
		public string update_time_14;
		// アラートを表示するかどうか
		public string show_alert;
	}


	/// <summary>
	/// サーバレスポンスリスト.
	/// </summary>
	public List<ServerResponce>	InfoList = new List<ServerResponce>();

	/// <summary>
	/// メッセージの数
	/// </summary>
	public int InfoCount {	// List.Countのプロパティとして
		get { return InfoList.Count; }
	}

	/// <summary>
	/// Clears the list first, so each call replaces the earlier notices rather than adding to them.
	/// Each element is read as an IDictionary, and every field is cast to string.
	/// </summary>
	public void SetInfomation(IList responce) {
		InfoList.Clear (); //データリセット
		foreach (IDictionary list in responce) {
			ServerResponce sr;
			sr = new ServerResponce ();
			sr.id = (string)list ["id"];
			sr.type = (string)list ["type"];
			sr.title = (string)list ["title"];
			sr.text = (string)list ["text"];
			sr.create_time = (string)list ["create_time"];
			sr.update_time = (string)list ["update_time"];
			sr.info_time = (string)list ["info_time"];
			sr.create_time_10 = (string)list ["create_time_10"];
			sr.create_time_14 = (string)list ["create_time_14"];
			sr.update_time_10 = (string)list ["update_time_10"];
			sr.update_time_14 = (string)list ["update_time_14"];
			sr.show_alert = (string)list ["show_alert"];

			InfoList.Add (sr);
		}
	}

	public void Clear () {
		InfoList.Clear ();
	}

	/// <summary>
	/// Returns the first match in list order through result. When nothing matches, it returns false
	/// and leaves result unchanged. For example, id 7 matches an entry whose id is "7" but not one
	/// whose id is "07".
	/// </summary>
	public bool SearchID (int id, ref ServerResponce result)
	{
		foreach (ServerResponce p in InfoList) {
			if (p.id == id.ToString ()) {
				result = p;
				return true;
			}
		}
		return false;
	}
}
