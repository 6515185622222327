/*
 * Loads a movie JSON resource chosen as EditText and exposes its talk texts and talk images in
 * movieDataArr for editing. checkEditFile is the entry point. When EditText changes, it checks
 * dataPath, remembers the asset in prevText and calls setTextFile. setTextFile turns the asset
 * path into a Resources-relative name, loads GameDataList.MovieData through dataManager and passes
 * the result on to setInspectorData. dataPath has to be set together with EditText, because the
 * checks in checkEditFile call methods on it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using LitJson;

// Json変更ツール
public class MovieCreate : MonoBehaviour
{
	// 編集済みのファイル
	[HideInInspector]
	public TextAsset EditText;

	// 編集済み前のファイル
	[HideInInspector]
	public TextAsset prevText;

	// データマネージャ
	public DataManager dataManager;

	// ロード時のパス設定
	[HideInInspector]
	public string dataPath;

	// ロードしたファイルのデータ
	public GameDataList.MovieData movieList;

	// ドロップしたファイル
	[HideInInspector]
	public TextAsset addTextFile;

	// 変更フラグ
	public bool ChangeFlag = false;

	public bool WarningMsg = false;

	// ファイルタイプ
	[HideInInspector]
	public string fileExtension = ".json";

	// フォルダパス
	[HideInInspector]
	public string fileDirectory = "Assets/Resources/";

	// 編集データ
	[HideInInspector]
	public JsonInfo movieDataArr = new JsonInfo();

	// ロードの際のパス
	[HideInInspector]
	public string loadDirectory = "Movie/";

	// 新規ファイル
	[HideInInspector]
	public string newFileName = "Movie.json";

	// 新規ファイルのパス
	[HideInInspector]
	public string newFileDirectory = "Assets/Resources/Movie/";

	// jsonファイルのデータの保存先
	[Serializable]
	public class JsonInfo
	{
		/// <summary>
		/// Talk image entries keyed by string, filled from the loaded MovieData by
		/// setInspectorData.
		/// </summary>
		public Dictionary<string, GameDataList.TalkImageData> talkImageList = new Dictionary<string, GameDataList.TalkImageData>();

		// ダイアログ保存
		public List<string> talkTextList = new List<string>();
	}

	public class CharaImgToName
	{
		// どのタイミングでどの画像が現れるか保存する連想配列
		public Dictionary<string, string> charaImgToName = new Dictionary<string, string>();
	}

	// ファイル差し替え
	public void checkEditFile()
	{
		// Acts only on a newly assigned asset. Calling again with the asset last accepted does
		// nothing, so the file is not reloaded on every call.
		if (EditText != null && EditText != prevText) {
			Debug.Log ("Path : " + dataPath);

			// フラグ初期化
			ChangeFlag = false;
			WarningMsg = false;

			// ファイルチェック
			if (!dataPath.EndsWith (fileExtension) || !dataPath.StartsWith (fileDirectory)) {
				// Reached when the path lacks the .json ending or lies outside Assets/Resources/.
				// Clearing EditText and dataPath rejects the choice, and prevText is left as it
				// was.
				Debug.Log ("Only JSON : " + dataPath);
				EditText = null;
				dataPath = null;
			} else {
				prevText = EditText;
				setTextFile ();
			}
		}
	}

	// 差し替えファイルの反映
	public void setTextFile ()
	{
		// 初期値チェック
		if (EditText == null || string.IsNullOrEmpty (dataPath)) {
			Debug.Log ("ファイルが正しくありません。" + dataPath);
			return;
		}
		// The path is cut at its first dot, which drops the extension, and the folder prefix is
		// then removed. For example, "Assets/Resources/Movie/Movie.json" becomes "Movie/Movie".
		string[] splitPath = dataPath.Split ('.');

		// 取得してきたパスはアセットの物から始まるので消す
		string fullContext = splitPath [0].Replace (fileDirectory, string.Empty);
		Debug.Log (fullContext);

		// クエスト画面の会話をロードする
		movieList = dataManager.ParamLoadResources<GameDataList.MovieData> (new GameDataList.MovieData (), fullContext);

		// ロード出来ている
		if (movieList != null) {
			// 最終的なデータをクラスに反映する
			setInspectorData ();
		} else {
			Debug.Log ("ファイルが異常です。" + movieList);
		}
	}

	// ドロップしたファイルの追加
	public void dropFile (string filePath)
	{
		// 初期値チェック
		if (addTextFile == null || string.IsNullOrEmpty (filePath)) {
			Debug.Log ("ファイルが正しくありません。" + filePath);
			return;
		}
		string[] splitPath = filePath.Split ('.');

		// 取得してきたパスはアセットの物から始まるので消す
		string fullContext = splitPath [0].Replace (fileDirectory, string.Empty);

		// ロードするファイルのクエスト番号、ステージ番号
		int stageNo;
		// Only paths of the form Stage/StageDataN get past this check. "Stage/StageData7" leaves
		// "7" and parses to 7; any other name leaves text that fails to parse, and the call ends
		// here.
		if (!int.TryParse (fullContext.Replace ("Stage/StageData", string.Empty), out stageNo)) {
			Debug.Log ("ファイルが正しくありません。" + filePath);
			return;
		}

		Debug.Log (fullContext + " : " + stageNo);

		// 追加されたステージデータを取得して
		GameDataList.StageData stageData = dataManager.ParamLoadResources<GameDataList.StageData> (new GameDataList.StageData (), fullContext);

		if (stageData != null) {
			Debug.Log ("ADDList");
		} else {
			Debug.Log ("ファイルが異常です。" + stageData);
		}
	}

	// ロードしたデータをインスペクターに反映させる
	public void setInspectorData ()
	{
		// 初期値チェック
		if (movieList == null) {
			Debug.Log ("ファイルが異常です。");
			return;
		}

		// A fresh JsonInfo is built on each load, so the text list and image dictionary come only
		// from the file just loaded.
		movieDataArr = new JsonInfo ();

		movieDataArr.talkTextList = movieList.talkTextList;

		movieDataArr.talkImageList = movieList.talkImageList;
	}
}
