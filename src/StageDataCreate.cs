/*
 * Edits stage JSON by moving enemy placements between the loaded file, the EnemyDataList list and
 * enemy objects under Emitter. setTextFile loads GameDataList.StageData, and setInspectorData
 * copies it into questNo, wave, movie and EnemyDataList. MapReflection rebuilds the enemies under
 * Emitter's children named "wave1", "wave2" and so on from that list. getEnemyMap reads the scene
 * back into the list, and EnemySetGridMap snaps enemy X positions onto the five column centres.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class StageDataCreate : MonoBehaviour
{
	// 編集済みのファイル
	[HideInInspector]
	public TextAsset EditText;

	// 編集済み前のファイル
	[HideInInspector]
	public TextAsset prevText;

	// データマネージャ
	public DataManager dataManager;

	// エミッター
	public GameObject Emitter;

	// 照準ボール
	[HideInInspector]
	public GameObject aimBall;

	// ロード時のパス設定
	[HideInInspector]
	public string dataPath;

	// ロードしたファイルのデータ
	public GameDataList.StageData stageData;

	// 変更フラグ
	public bool ChangeFlag = false;

	public bool WarningMsg = false;

	[HideInInspector]
	public int questNo = 1;

	[HideInInspector]
	public int wave = 3;

	[HideInInspector]
	public int movie;

	// ファイルタイプ
	[HideInInspector]
	public string fileExtension = ".json";

	// フォルダパス
	[HideInInspector]
	public string fileDirectory = "Assets/Resources/";

	// 角度
	[Range (-35, 35)]
	[HideInInspector]
	public int angle = 0;

	// 列ごとのX座標の範囲
	[HideInInspector]
	public List<UnityEngine.Vector2> SearchPositionX = new List<Vector2> ();

	// エネミー配置データ
	public List<JsonInfo> EnemyDataList = new List<JsonInfo> ();

	// 列の中心X座標
	public float[] lineCenter = new float[]{ -50, -25, 0, 25, 50 };

	// 列の幅
	public float lineWidth = 25;

	// 新規ファイル
	[HideInInspector]
	public string newFileName = "StageData.json";

	// 新規ファイルのパス
	[HideInInspector]
	public string newFileDirectory = "Assets/Resources/Stage/";

	// jsonファイルのデータの保存先
	[Serializable]
	public class JsonInfo
	{
		// 何波目か
		public int wave = 1;
		// 相対座標
		public Vector3 offset = Vector3.zero;
		// 縮尺
		public Vector3 scale = Vector3.one;
		// 角度
		public float angleY = 0;
		// エネミー名
		public string ObjName = "slime1";
		// エネミーレベル
		public int Lv = 1;
		// 出現時間
		public float ActWait = 1f;
		// 次行動までの時間
		public float Delay = 1f;
		// スピード
		public float Speed = 15f;
		// onetime
		public int moveKind = 1;

		/// <summary>
		/// moveDistance, objNumber, toNumber, tough and velocity are set only by setInspectorData
		/// from the file. getEnemyMap leaves them at these defaults.
		/// </summary>
		public float moveDistance = 50f;
		// エネミー
		public int objKind = 1;

		public int objNumber = 1;

		public int toNumber = 1;

		public int tough = 1;

		public Vector3 velocity = new Vector3 (0.0f, 0.0f, 0.0f);

		public int movie;
	}

	// 座標の取得
	public void getEnemyMap ()
	{
		// Needs an Emitter with at least one child. Otherwise the list is left untouched.
		if (Emitter == null || Emitter.transform.childCount < 1) {
			Debug.Log ("EnemyMapが異常です。");
			return;
		}

		// 配列のクリア

		EnemyDataList.Clear ();
		// The wave number comes from each child's position under Emitter, not from its name: the
		// first child is wave 1, the second wave 2, and so on.
		int waveNumber = 1;

		CharacterStatus charaStatus = null;

		Debug.Log ("EnemyMap取得開始");

		// すべてのSphereを探して、情報を取る
		foreach (Transform line in Emitter.transform) {
			// Children after the first `wave` ones are not read.
			if (waveNumber > wave) {
				break;
			}

			// 子供の情報を取る
			foreach (Transform child in line) {
				charaStatus = child.GetComponent<CharacterStatus> ();

				string charaName;
				if (charaStatus != null) {
					// Stripping "(Clone)" keeps the stored name equal to the prefab name that
					// MapReflection loads from Enemy/Prefabs/.
					if (charaStatus.name.EndsWith ("(Clone)")) {
						// Resourcesフォルダからキャストしてくると名前にCloneが付くので、
						charaName = charaStatus.name.Replace ("(Clone)", string.Empty);
					} else {
						charaName = charaStatus.name;
					}
					// The world position is stored as offset, and only the status values shown
					// here are read from the object.
					EnemyDataList.Add (new JsonInfo () {
						wave = waveNumber,
						offset = child.position,
						scale = child.localScale,
						angleY = child.eulerAngles.y,
						ObjName = charaName,
						Lv = charaStatus.Lv,
						ActWait = charaStatus.ActWait,
						Delay = charaStatus.Delay,
						Speed = charaStatus.Speed,
						moveKind = charaStatus.moveKind,
						objKind = charaStatus.objKind
					});
				} else {
					// Children without a CharacterStatus are skipped and add no entry.
					Debug.Log ("CharacterStatusを取得できません");
				}
			}
			waveNumber++;
		}
	}

	// Mapの配置
	public void EnemySetGridMap ()
	{
		Debug.Log ("EnemySetGridMap Start");

		// 配列のクリア
		SearchPositionX.Clear ();

		// 座標決まり
		for (int i = 0; i < 5; i++) {
			// With centres {-50, -25, 0, 25, 50} and width 25, the ranges are [-62.5, -37.5],
			// [-37.5, -12.5], [-12.5, 12.5], [12.5, 37.5] and [37.5, 62.5]. The loop reads five
			// entries, so lineCenter needs at least five.
			SearchPositionX.Add (new Vector2 (lineCenter [i] - lineWidth / 2, lineCenter [i] + lineWidth / 2));
		}

		int waveNumber = 1;
		int searchIndex = 0;

		// すべてのSphereを探して、情報を取る
		foreach (Transform obj in Emitter.transform) {
			if (waveNumber > wave) {
				break;
			}

			// x 座標がここなのでそれ以外に飛ばされていたら戻す
			foreach (Transform children in obj) {
				// FindIndex returns the first matching range, so a shared edge such as -37.5 goes
				// to the left column. An X of -30 gives index 1 and is moved to -25, while an X
				// outside -62.5..62.5 gives -1 and is left alone.
				searchIndex = SearchPositionX.FindIndex (x => x.x <= children.transform.position.x && x.y >= children.transform.position.x);

				if (searchIndex >= 0) {
					children.transform.position = new Vector3 (lineCenter [searchIndex], children.transform.position.y, children.transform.position.z);
				}
			}
			waveNumber++;
		}

		// 変更終了

		ChangeFlag = false;
		Debug.Log ("EnemySetGridMap Done!");
	}

	// jsonファイルを反映させます
	public void MapReflection ()
	{
		// データマネージャがない
		if (dataManager == null) {
			Debug.Log ("DataManagerがありません。");
			return;
		}

		// 反映するデータがない
		if (EnemyDataList.Count < 1) {
			Debug.Log ("反映するデータがありません。");
			return;
		}

		// Emitterがあるか
		if (Emitter == null || Emitter.transform.childCount < 1) {
			Debug.Log ("EnemyMapが異常です。");
			return;
		}

		// 波に関係なく、すべての配置を消す
		foreach (Transform child in Emitter.transform) {
			// ゴミ箱以外の子供を消す
			if (child.name == "dustBox") {

			} else {
				child.gameObject.SetActive (false);
			}
		}

		// 1波目から調べる
		int waveNumber = 1;

		// エネミーリスト
		IList<GameObject> enemyList = new List<GameObject> ();

		// Waves are placed in order 1, 2, 3 and so on until a number has no entries. If wave 2 has
		// none, entries for wave 3 and later are not placed.
		while (true) {
			// 初期化
			Transform waveObj = null;
			List<JsonInfo> waveList = new List<JsonInfo> ();

			// 波のリストを抽出
			waveList = EnemyDataList.FindAll (x => x.wave == waveNumber);

			if (waveList.Count == 0) {
				// 次の波がない場合終了
				break;
			}

			// waveを探す
			foreach (Transform obj in Emitter.transform) {
				if (obj.name == "wave" + waveNumber) {
					// 一致する
					waveObj = obj;

					// 一応表示
					waveObj.gameObject.SetActive (true);
					break;
				}
			}

			// A missing waveN object ends the whole placement, not just that wave.
			if (waveObj == null) {
				Debug.Log ("EnemyMap wave" + waveNumber + "が見つかりません");
				break;
			}

			// waveの子供を消す
			foreach (Transform child in waveObj) {
				// Existing children are only collected here. New clones are parented afterwards,
				// so the deletion after the loop removes only the old objects.
				enemyList.Add (child.gameObject);
			}

			GameObject enemyPrefab;
			GameObject cloneObj;
			CharacterStatus charaStatus;

			string objName;

			for (int i = 0; i < waveList.Count; i++) {
				enemyPrefab = null;

				if (waveList [i].ObjName.EndsWith ("(Clone)")) {
					// Resourcesフォルダからキャストしてくると名前にCloneが付くので、
					objName = waveList [i].ObjName.Replace ("(Clone)", string.Empty);
				} else {
					objName = waveList [i].ObjName;
				}

				// エネミープレハブのロード
				enemyPrefab = dataManager.LoadGameObjectResources ("Enemy/Prefabs/" + objName);

				if (enemyPrefab != null) {
					Vector3 pos = waveList [i].offset;
					// X and Z come from the data, and Y from the prefab.
					pos.y = enemyPrefab.transform.position.y;
					// 指定Y軸は事前に作ったプレハブ
					cloneObj = Instantiate (enemyPrefab, pos, enemyPrefab.transform.rotation) as GameObject;
					// Only the Y angle comes from the data; X and Z keep the prefab's rotation.
					cloneObj.transform.eulerAngles = new Vector3 (
						enemyPrefab.transform.eulerAngles.x,
						waveList [i].angleY,
						enemyPrefab.transform.eulerAngles.z);
					cloneObj.transform.localScale = waveList [i].scale;

					// Only these six status values are applied to the clone. Fields such as
					// moveDistance, tough or velocity are not.
					charaStatus = cloneObj.GetComponent<CharacterStatus> ();
					charaStatus.ActWait = waveList [i].ActWait;
					charaStatus.Delay = waveList [i].Delay;
					charaStatus.Speed = waveList [i].Speed;
					charaStatus.moveKind = waveList [i].moveKind;
					charaStatus.Lv = waveList [i].Lv;
					charaStatus.objKind = waveList [i].objKind;
					cloneObj.transform.parent = waveObj.transform;
				} else {
					Debug.Log ("enemyPrefab　" + objName + "が見つかりません");
				}
			}

			// 次の波へ
			waveNumber++;
		}

		// 以下にクローンの消去

		for (int i = enemyList.Count - 1; i >= 0; i--) {
			// Old objects are destroyed at once rather than at the end of the frame.
			DestroyImmediate (enemyList [i]);
		}

		// 未使用のアセットも消す
		Resources.UnloadUnusedAssets ();
	}

	// 差し替えファイルの反映
	public void setTextFile ()
	{
		// 初期値チェック
		if (EditText == null || string.IsNullOrEmpty (dataPath)) {
			Debug.Log ("ファイルが正しくありません。" + dataPath);
			return;
		}
		// For example, "Assets/Resources/Stage/StageData12.json" becomes "Stage/StageData12".
		string[] splitPath = dataPath.Split ('.');

		// 取得してきたパスはアセットの物から始まるので消す
		string fullContext = splitPath [0].Replace (fileDirectory, string.Empty);

		Debug.Log (fullContext);

		// ステージデータをロードする
		stageData = dataManager.ParamLoadResources<GameDataList.StageData> (new GameDataList.StageData (), fullContext);

		// ロード出来ている
		if (stageData != null) {
			// 最終的なデータをクラスに反映する
			setInspectorData ();
		} else {
			Debug.Log ("ファイルが異常です。" + stageData);
		}
	}

	// ロードしたデータをインスペクターに反映させる
	public void setInspectorData ()
	{
		// 初期値チェック
		if (stageData == null) {
			Debug.Log ("ファイルが異常です。");
			return;
		}

		// リストを初期化
		EnemyDataList.Clear ();

		// 各データを入れる
		questNo = stageData.questNo;

		wave = stageData.wave;

		movie = stageData.movie;

		// The separate X, Y and Z floats stored in the file are recombined here into the Vector3
		// fields used by MapReflection.
		if (stageData.enemyData.Count > 0) {
			for (int i = 0; i < stageData.enemyData.Count; i++) {
				EnemyDataList.Add (new JsonInfo () {
					wave = stageData.enemyData [i].wave,
					offset = new Vector3 (stageData.enemyData [i].offsetX,
						stageData.enemyData [i].offsetY,
						stageData.enemyData [i].offsetZ),
					scale = new Vector3 (stageData.enemyData [i].scaleX,
						stageData.enemyData [i].scaleY,
						stageData.enemyData [i].scaleZ),
					angleY = stageData.enemyData [i].angleY,
					ObjName = stageData.enemyData [i].ObjName,
					Lv = stageData.enemyData [i].lv,
					ActWait = stageData.enemyData [i].ActWait,
					Delay = stageData.enemyData [i].Delay,
					Speed = stageData.enemyData [i].Speed,
					moveKind = stageData.enemyData [i].moveKind,
					moveDistance = stageData.enemyData [i].moveDistance,
					objKind = stageData.enemyData [i].objKind,
					objNumber = stageData.enemyData [i].objNumber,
					toNumber = stageData.enemyData [i].toNumber,
					tough = stageData.enemyData [i].tough,
					velocity = new Vector3 (stageData.enemyData [i].velocityX, stageData.enemyData [i].velocityY, stageData.enemyData [i].velocityZ)
				});
			}
		}
	}
}
