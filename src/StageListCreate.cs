/*
 * Edits the quest list JSON: it loads GameDataList.QuestList into stageDataArr, one JsonInfo per
 * stage, and lets a stage file be dropped in to append an entry. checkEditFile checks a newly
 * assigned EditText by its dataPath and calls setTextFile. setTextFile derives the Resources path,
 * loads the list through dataManager and calls setInspectorData to rebuild stageDataArr. dropFile
 * works from its own path argument and needs stageFile to be set.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using LitJson;

public class StageListCreate : MonoBehaviour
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
	public GameDataList.QuestList questList;

	// ドロップしたファイル
	[HideInInspector]
	public TextAsset stageFile;

	// 変更フラグ
	public bool ChangeFlag = false;

	public bool WarningMsg = false;

	// ファイルタイプ
	[HideInInspector]
	public string fileExtension = ".json";

	// フォルダパス
	[HideInInspector]
	public string fileDirectory = "Assets/Resources/";

	// 編集クエスト
	public List<JsonInfo> stageDataArr = new List<JsonInfo> ();

	// ロードの際のパス
	[HideInInspector]
	public string loadDirectory = "QuestList/QuestList";

	// 新規ファイル
	[HideInInspector]
	public string newFileName = "QuestList.json";

	// 新規ファイルのパス
	[HideInInspector]
	public string newFileDirectory = "Assets/Resources/QuestList/";

	// jsonファイルのデータの保存先
	public class JsonInfo
	{
		// クエスト番号
		public int questNo = 1;

		// ステージ番号
		public int stageNo = 1;

		// ステージ名
		public string stageName = "始まり";

		// 消費AP
		public int useAP = 1;
		// 獲得金額
		public int clearGold = 50;
		// 獲得PP
		public int clearRP = 50;
		// 獲得EXP
		public int clearEXP = 50;
		// 発射数
		public int shotNum = 10;
		// Par回数
		public int parShot = 5;
		// A が突破可能な秒数
		public float justTime = 30f;
		// A 判定となるまでの秒数
		public float limitTime = 60f;
		// 推奨LV
		public int PreferredLV = 1;
	}

	// ファイル差し替え
	public void checkEditFile ()
	{
		// A reload happens only when a different asset is assigned. A path without .json or
		// outside Assets/Resources/ clears EditText and dataPath instead of loading.
		if (EditText != null && EditText != prevText) {
			Debug.Log ("Path : " + dataPath);

			// フラグ初期化
			ChangeFlag = false;
			WarningMsg = false;

			// ファイルチェック
			if (!dataPath.EndsWith (fileExtension) || !dataPath.StartsWith (fileDirectory)) {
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
		// For example, "Assets/Resources/QuestList/QuestList.json" becomes "QuestList/QuestList",
		// which matches loadDirectory.
		string[] splitPath = dataPath.Split ('.');

		// 取得してきたパスはアセットの物から始まるので消す
		string fullContext = splitPath [0].Replace (fileDirectory, string.Empty);

		Debug.Log (fullContext);

		// クエストリストをロードする
		questList = dataManager.ParamLoadResources<GameDataList.QuestList> (new GameDataList.QuestList (), fullContext);

		// ロード出来ている
		if (questList != null) {
			// 最終的なデータをクラスに反映する
			setInspectorData ();
		} else {
			Debug.Log ("ファイルが異常です。" + questList);
		}
	}

	// ドロップしたファイルの追加
	public void dropFile (string filePath)
	{
		// 初期値チェック
		if (stageFile == null || string.IsNullOrEmpty (filePath)) {
			Debug.Log ("ファイルが正しくありません。" + filePath);
			return;
		}
		string[] splitPath = filePath.Split ('.');

		// 取得してきたパスはアセットの物から始まるので消す
		string fullContext = splitPath [0].Replace (fileDirectory, string.Empty);

		// ロードするファイルのクエスト番号、ステージ番号
		int stageNo;
		// "Assets/Resources/Stage/StageData12.json" reduces to "Stage/StageData12", then "12",
		// which parses to 12. Any other file name fails here and nothing is added.
		if (!int.TryParse (fullContext.Replace ("Stage/StageData", string.Empty), out stageNo)) {
			Debug.Log ("ファイルが正しくありません。" + filePath);
			return;
		}

		Debug.Log (fullContext + " : " + stageNo);

		// 追加されたステージデータを取得して
		GameDataList.StageData stageData = dataManager.ParamLoadResources<GameDataList.StageData> (new GameDataList.StageData (), fullContext);

		if (stageData != null) {
			// The new entry takes questNo from the stage file and stageNo from its file name.
			// Every other field keeps the JsonInfo defaults until it is edited.
			stageDataArr.Add (new JsonInfo () {
				questNo = stageData.questNo,
				stageNo = stageNo
			});
			Debug.Log ("ADDList");
		} else {
			Debug.Log ("ファイルが異常です。" + stageData);
		}
	}

	// ロードしたデータをインスペクターに反映させる
	public void setInspectorData ()
	{
		// 初期値チェック
		if (questList == null) {
			Debug.Log ("ファイルが異常です。");
			return;
		}

		// リストを初期化
		stageDataArr.Clear ();

		// 各データを入れる
		if (questList.stageList.Count > 0) {
			// The list is rebuilt from scratch, so entries added earlier by dropFile are discarded
			// when a quest list is loaded.
			for (int i = 0; i < questList.stageList.Count; i++) {
				stageDataArr.Add (new JsonInfo () {
					questNo = questList.stageList [i].questNo,
					stageNo = questList.stageList [i].stageNo,
					stageName = questList.stageList [i].stageName,
					useAP = questList.stageList [i].useAP,
					PreferredLV = questList.stageList [i].PreferredLV,
					clearGold = questList.stageList [i].clearGold,
					clearRP = questList.stageList [i].clearRP,
					clearEXP = questList.stageList [i].clearEXP,
					shotNum = questList.stageList [i].shotNum,
					parShot = questList.stageList [i].parShot,
					justTime = questList.stageList [i].justTime,
					limitTime = questList.stageList [i].limitTime
				});
			}
		}
	}
}
