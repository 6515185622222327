/*
 * Loads a skill JSON chosen as EditText into skillArrData, and that skill's effect prefab into
 * EffectPrefab. checkEditFile accepts a newly assigned asset only when dataPath ends in .json and
 * starts with Assets/Resources/. setTextFile then strips that prefix and the extension to get the
 * Resources path, and loads GameDataList.SkillData through dataManager. On success it also loads
 * the prefab named after the skill's Id and calls setInspectorData.
 */
using UnityEngine;
using System;
using System.IO;
using LitJson;

public class SkillDataCreate : MonoBehaviour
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
	public GameDataList.SkillData skillArrData;

	public bool ChangeFlag = false;

	public bool WarningMsg = false;

	// ファイルタイプ
	[HideInInspector]
	public string fileExtension = ".json";

	// フォルダパス
	[HideInInspector]
	public string fileDirectory = "Assets/Resources/";

	// エフェクトプレハブ
	[HideInInspector]
	public GameObject EffectPrefab;

	// エフェクトプレハブのフォルダパス
	[HideInInspector]
	public string effectPrefabDirectory = "Skill/Prefabs/";

	// 新規ファイル
	[HideInInspector]
	public string newFileName = "SkillData.json";

	// 新規ファイルのパス
	[HideInInspector]
	public string newFileDirectory = "Assets/Resources/Skill/Status/";

	// ファイル差し替え
	public void checkEditFile()
	{
		// Reacts only when EditText differs from the last accepted asset, and resets both flags
		// before checking the path.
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
		// For example, "Assets/Resources/Skill/Status/SkillData.json" gives
		// "Skill/Status/SkillData". A loaded skill with Id 3 then takes its effect from
		// "Skill/Prefabs/Skill3".
		string[] splitPath = dataPath.Split ('.');

		// 取得してきたパスはアセットの物から始まるので消す
		string fullContext = splitPath [0].Replace (fileDirectory, string.Empty);

		Debug.Log (fullContext);

		// スキルデータをロードする
		skillArrData = dataManager.ParamLoadResources<GameDataList.SkillData> (new GameDataList.SkillData (), fullContext);

		// ロード出来ている
		if (skillArrData != null) {
			// エフェクトのロード
			this.EffectPrefab = dataManager.LoadGameObjectResources (effectPrefabDirectory + "Skill" + skillArrData.Id);

			// 最終的なデータをクラスに反映する
			setInspectorData ();
		} else {
			// Without loaded data, EffectPrefab keeps whatever it held before.
			Debug.Log ("ファイルが異常です。" + fullContext);
		}
	}

	// ロードしたデータをインスペクターに反映させる
	public void setInspectorData ()
	{
		// 初期値チェック
		if (skillArrData == null) {
			Debug.Log ("ファイルが異常です。");
			return;
		}
	}
}
