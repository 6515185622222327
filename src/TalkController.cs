/*
 * Drives a scripted conversation scene. movieSet builds a data file name from a kind and a number,
 * loads the script's lines and per-line image data, and preloads the portraits, faces and effects
 * it names. TalkStart then runs TalkActive, which walks the lines one at a time. For each line it
 * may fade in a new background, change music, play effects and sounds, update the left, center and
 * right portraits through CharaChange and MoveStart, type the text, and wait for a touch. The
 * flags isStart, ready, finish, isTalking, touchPause and nextSkip are how these coroutines and
 * outside callers wait on each other. initializeWindow must raise isStart before movieSet loads,
 * and movieSet must raise ready before TalkActive goes past its first wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Talkコントローラ
/// </summary>
public class TalkController : MonoBehaviour {
	/// <summary>
	/// Every built file name starts with this prefix; movieSet and setMovieFile append the number
	/// and a kind suffix to it.
	/// </summary>
	private string moviePrefix = "movie";

	/// <summary>
	/// Index of the line being shown in the loaded text list. TalkActive advances it, and its
	/// string form is the key into the per-line image data.
	/// </summary>
	[SerializeField]
	private int currentOffset;
	public string movieFile;
	[SerializeField]
	private int movieKind = 0;
	/// <summary>
	/// TalkClear writes this into the writer's charsPerSecond, so every clear restores this typing
	/// speed.
	/// </summary>
	private int TextSpeed = 22;//テキスト表示速度
	/// <summary>
	/// Seconds between the typing sounds played by SEIntervalStart.
	/// </summary>
	[SerializeField]
	private float SEInterval = 0.06f;
	/// <summary>
	/// TalkActive sets this once and this class never stops it, so at most one typing-sound loop
	/// runs per controller.
	/// </summary>
	private IEnumerator SEIntervalCoroutine = null;

	#region インスペクタからアサイン
	//マスク
	[SerializeField]
	private UISprite MovieMask;
	//シェード
	[SerializeField]
	private Shader defaultShader, sepiaShader;
	//シェーダー
	private bool shaderON = false;

	/// <summary>
	/// nextSkip is set from outside and counts as one tap in TalkActive's input wait, which clears
	/// it when used. isSkip makes TalkActive end right after the next tap.
	/// </summary>
	public bool isSkip, nextSkip;//スキップ/次へ　状態変数
	/// <summary>
	/// Progress flags read by other code. isStart is raised after initializeWindow, ready after
	/// movieSet, isTalking while a line is prepared and typed, and finish when the script ends or
	/// has no data.
	/// </summary>
	public bool isStart, isTalking, ready, finish;
	/// <summary>
	/// WaitSE raises touchPause to hold TalkActive until a blocking sound ends. TalkBalloon selects
	/// the mode without portraits, name label or background. typeSkip makes every line skip its
	/// typing.
	/// </summary>
	[ SerializeField ]
	private bool 
		touchPause,
		TalkBalloon,//ふきだしか別カメラ表示か？
		typeSkip;//テキスト表示をとばす時

	/// <summary>
	/// Kept so TalkStart can stop a running pass before starting a new one.
	/// </summary>
	private IEnumerator talkCoroutine = null;



	#region 背景

	/// <summary>
	/// initializeWindow finds this under the main panel, and clears its texture, when it is
	/// unassigned outside balloon mode.
	/// </summary>
	[SerializeField]
	UITexture WorldSprite;
	/// <summary>
	/// Used by WorldShake. EffectStart shakes the background only when both this and WorldSprite
	/// are set.
	/// </summary>
	[SerializeField]
	TweenPosition WorldTween;
	#endregion

	#region キャラクター関連
	//キャラクターが表示されているウィンドウ
	[SerializeField]
	GameObject CharaWindow;
	//左右中央のキャラを表示しているUIパネル
	[SerializeField]
	UIPanel LeftPanel, CenterPanel, RightPanel;
	//左右中央のキャラUITexture
	[SerializeField]
	UITexture
		LeftChara,
		CenterChara,
		RightChara;
	//左右中央のキャラの表情
	[SerializeField]
	UITexture
		LeftFace,
		CenterFace,
		RightFace;
	//左右中央のキャラのTransform
	[SerializeField]
	Transform
		LeftTransform,
		CenterTransform,
		RightTransform;
	//左右中央のキャラの表情のTransform
	[SerializeField]
	Transform
		LeftFaceTransform,
		CenterFaceTransform,
		RightFaceTransform;
	//左右中央のキャラのUITween
	[SerializeField]
	UIPlayTween
		PlayTweenLeft,
		PlayTweenCenter,
		PlayTweenRight;

	//キャラの初期位置
	private Vector3
		LeftPosition,
		CenterPosition,
		RightPosition;


	//表情固有の補正
	private static readonly Dictionary <string, Vector2> faceOffset = new Dictionary<string, Vector2>(){
		{"Left1", new Vector2(9,276)},
		{"Left2", new Vector2(3,255)},
		{"Left3", new Vector2(-13,276)},
		{"Left4", new Vector2(4,268)},
		{"Left5", new Vector2(8,277)},
		{"Left6", new Vector2(26,254)},
		{"Left7", new Vector2(5,288)},
		{"Left8", new Vector2(13,162)},
		{"Left9", new Vector2(9,217)},
		{"Left10", new Vector2(3,199)},
		{"Left11", new Vector2(-13,279)},
		{"Left12", new Vector2(155,254)},
		{"Left13", new Vector2(-20,105)},
		{"Left14", new Vector2(-11,236)},
		{"Left15", new Vector2(7,158)},
		{"Left16", new Vector2(0,0)},
		{"Center1", new Vector2(-9,276)},
		{"Center2", new Vector2(-3,255)},
		{"Center3", new Vector2(13,276)},
		{"Center4", new Vector2(-4,268)},
		{"Center5", new Vector2(-8,277)},
		{"Center6", new Vector2(-26,254)},
		{"Center7", new Vector2(-5,288)},
		{"Center8", new Vector2(-13,162)},
		{"Center9", new Vector2(-9,217)},
		{"Center10", new Vector2(-3,199)},
		{"Center11", new Vector2(13,279)},
		{"Center12", new Vector2(-155,254)},
		{"Center13", new Vector2(20,105)},
		{"Center14", new Vector2(11,236)},
		{"Center15", new Vector2(-7,158)},
		{"Center16", new Vector2(0,0)},
		{"Right1", new Vector2(-9,276)},
		{"Right2", new Vector2(-3,255)},
		{"Right3", new Vector2(13,276)},
		{"Right4", new Vector2(-4,268)},
		{"Right5", new Vector2(-8,277)},
		{"Right6", new Vector2(-26,254)},
		{"Right7", new Vector2(-5,288)},
		{"Right8", new Vector2(-13,162)},
		{"Right9", new Vector2(-9,217)},
		{"Right10", new Vector2(-3,199)},
		{"Right11", new Vector2(13,279)},
		{"Right12", new Vector2(-155,254)},
		{"Right13", new Vector2(20,105)},
		{"Right14", new Vector2(11,236)},
		{"Right15", new Vector2(-7,158)},
		{"Right16", new Vector2(0,0)}
	};
	//キャラクター固有の補正
	private static readonly Dictionary <string, Vector2> CharaOffset = new Dictionary<string, Vector2>(){
		{"player10L", new Vector2(0, 30)},
		{"player12L", new Vector2(0, 120)},
		{"player10C", new Vector2(0, 30)},
		{"player12C", new Vector2(0, 120)},
		{"player10R", new Vector2(0, 30)},
		{"player12R", new Vector2(0, 120)}
	};

	//読み込み済みのキャラ画像
	private Dictionary<string, Texture> charaTexture = new Dictionary<string, Texture>();
	//読み込み済みの表情画像
	private Dictionary<string, Texture> faceTexture = new Dictionary<string, Texture>();

	#endregion

	#region テキスト関連
	//名前
	[SerializeField]
	UILabel CharaNameLabel;
	//会話ウィンドウ
	[SerializeField]
	GameObject TalkWindow;
	//会話テキストを表示しているGameObject
	[SerializeField]
	GameObject TalkBox;
	//テキスト表示エフェクト
	public TextWriterEffect textWriterEffect;
	//会話テキスト表示エフェクトのLabel
	[SerializeField]
	private UILabel textLabel;
	//次のテキストへ進むボタン
	[SerializeField]
	GameObject NextIcon;

	//通常時のテキストカラー
	private Color OnColor = new Color(1,1,1,1);
	//未使用時のテキストカラー
	private Color OffColor = new Color(1,1,1,0);
	//マスク時のテキストカラー
	private Color grayColor = new Color(0.4f,0.4f,0.4f,1);
	//キャラのテキストの色前置き
	private string defaultTextColor = "[675442]";
	//ユーザーテキストの色前置き
	private string userTextColor = "[4a91ab]";
	//システムテキストの色前置き
	private string systemTextColor = "[db536d]";
	//非アクティブキャラのDepth
	[SerializeField]
	private int 
		onDepth = 2,
		grayDepth = 1;

	/// <summary>
	/// Holds the pending delayed sound from SePlayDelay. Only one is kept, so starting another
	/// stops the previous one.
	/// </summary>
	private IEnumerator seCoroutine = null;
	/// <summary>
	/// When this is false, EffectStart never starts WaitSE, so sounds listed in WaitSeList no
	/// longer pause the talk.
	/// </summary>
	[SerializeField]
	private bool seWaitEnable = true;

	//会話中にSEの間延びが起こると値が入る
	private string waitSeName = string.Empty;

	//会話中に止まるSEとその挙動
	private static readonly Dictionary<string, string> WaitSeList = new Dictionary<string, string>(){
		{"se_adv_golem", "Shake"}
	};
	#endregion


	/// <summary>
	/// Script loaded by movieSet. Null means the file was not found, and TalkActive then finishes
	/// at once.
	/// </summary>
	GameDataList.MovieData movieData;

	#endregion



	// Use this for initialization
	void Start() {
		// Setup runs as a coroutine because it has to wait for the common controller.
		StartCoroutine(initializeWindow());
	}

	/// <summary>
	/// Fills in any references the inspector left empty, records the portrait rest positions,
	/// clears the text side, raises isStart and hides the windows.
	/// </summary>
	private IEnumerator initializeWindow(){
		isStart = false;
		//参照データ読み込みまで待つ
		while (!CommonController.Instance.commonReady) {
			// Polls once per frame until the shared data is ready; nothing below runs before that.
			yield return 0;
		}
		//ふきだしか
		if(!TalkBalloon){

			#region インスペクタにアサインされていない場合、クリアしておく
			// An unassigned reference is looked up by child path under the common controller's
			// panels, so these names must exist in the hierarchy.
			if(WorldSprite == null){
				WorldSprite = SingletonMonoBehaviour<CommonController>.Instance.mainPanel.transform.FindChild("WorldImage").GetComponent<UITexture>();
				WorldSprite.mainTexture = null;
			}
			if(CharaWindow == null){
				CharaWindow = SingletonMonoBehaviour<CommonController>.Instance.windowController.Windows.transform.FindChild("CharaWindow").gameObject;
			}
			// Only LeftChara is tested, but the whole left slot (panel, tween, body, face and face
			// transform) is fetched together. Assigning LeftChara in the inspector therefore means
			// the other left-slot fields must be assigned too. The same holds for center and
			// right.
			if(LeftChara == null){
				LeftTransform = CharaWindow.transform.FindChild("LeftPanel");
				LeftPanel = LeftTransform.GetComponent<UIPanel>();
				PlayTweenLeft = LeftTransform.GetComponent<UIPlayTween>();
				LeftChara = LeftTransform.transform.FindChild("LeftChara").GetComponent<UITexture>();
				LeftFace = LeftTransform.transform.FindChild("LeftChara/LeftFace").GetComponent<UITexture>();
				LeftFaceTransform = LeftFace.transform;
			}
			// Cleared in every case so no portrait from an earlier scene shows.
			LeftChara.mainTexture = null;
			if(CenterChara == null){
				CenterTransform = CharaWindow.transform.FindChild("CenterPanel");
				CenterPanel = CenterTransform.GetComponent<UIPanel>();
				PlayTweenCenter = CenterTransform.GetComponent<UIPlayTween>();
				CenterChara = CenterTransform.transform.FindChild("CenterChara").GetComponent<UITexture>();
				CenterFace = CenterTransform.transform.FindChild("CenterChara/CenterFace").GetComponent<UITexture>();
				CenterFaceTransform = CenterFace.transform;
			}
			CenterChara.mainTexture = null;
			if(RightChara == null){
				RightTransform = CharaWindow.transform.FindChild("RightPanel");
				RightPanel = RightTransform.GetComponent<UIPanel>();
				PlayTweenRight = RightTransform.GetComponent<UIPlayTween>();
				RightChara = RightTransform.transform.FindChild("RightChara").GetComponent<UITexture>();
				RightFace = RightTransform.transform.FindChild("RightChara/RightFace").GetComponent<UITexture>();
				RightFaceTransform = RightFace.transform;
			}
			RightChara.mainTexture = null;

			//初期位置を保持しておく
			if(LeftTransform != null){
				// These are the rest positions. TalkChange restores them before each line, and
				// EffectStart uses them as effect anchors for slots 0, 1 and 2.
				LeftPosition = LeftTransform.localPosition;
			}
			if(CenterTransform != null){
				CenterPosition = CenterTransform.localPosition;
			}
			if(RightTransform != null){
				RightPosition = RightTransform.localPosition;
			}
		}
		#endregion

		// The talk window parts are looked up in both modes.
		if(TalkWindow == null){
			TalkWindow = SingletonMonoBehaviour<CommonController>.Instance.windowController.Windows.transform.FindChild("TalkWindow").gameObject;
		}
		if(TalkBox == null){
			TalkBox = TalkWindow.transform.FindChild("TalkBox").gameObject;
		}
		if(textWriterEffect == null){
			textWriterEffect = TalkBox.GetComponent<TextWriterEffect>();
		}
		if(textLabel == null){
			textLabel = TalkBox.GetComponent<UILabel>();
		}
		// The name label is needed only outside balloon mode.
		if(!TalkBalloon && CharaNameLabel == null){
			CharaNameLabel = TalkWindow.transform.FindChild("NameWindow/NameLabel").GetComponent<UILabel>();
		}
		if(NextIcon == null){
			NextIcon = TalkWindow.transform.FindChild("TapIcon").gameObject;
		}

		// TalkClear runs before isStart is raised, so the typing speed and the hidden text box are
		// set before movieSet can continue.
		TalkClear();
		isStart = true;

		// Windows start hidden; TalkStart shows them.
		EnableWindow(false);
	}

	/// <summary>
	/// Endless loop started once by TalkActive.
	/// </summary>
	private IEnumerator SEIntervalStart(){ 
		while(true){
			// Plays only while the writer is typing and not in its delay. It uses whatever SeName
			// TalkActive set for the current speaker kind.
			if(textWriterEffect.mActive && !textWriterEffect.mDelay){ 
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay(textWriterEffect.SeName); 
			}
			yield return new WaitForSeconds(SEInterval); 
		}
	}

	/// <summary>
	/// Loads a script and preloads its assets, then raises ready. It must finish before TalkActive
	/// can show anything.
	/// </summary>
	public IEnumerator movieSet(int Number, int movieKind, bool unLoad = false){
		//事前データのHit率判定
		switch(movieKind){
			case 0:	//チュートリアル開始
				movieFile = moviePrefix + "0";
				break;
			case 1:	//ステージ開始
				movieFile = moviePrefix + Number + "s";
				break;
			case 2:	//ステージ終了
				movieFile = moviePrefix + Number + "e";
				break;
			case 3:	//! 今はまだ使わない
				movieFile = moviePrefix + Number + "b";
				break;
			case 4:	//! Number　今はまだ使わない
				// Kinds 4 and 5 take the suffix from the common startMovie flag, which is cleared
				// right after the switch.
				if(CommonController.Instance.startMovie){
					movieFile = moviePrefix + Number + "s";
				}else{
					movieFile = moviePrefix + Number + "e";
				}
				break;
			case 5:	//! Number　今はまだ使わない
				if(CommonController.Instance.startMovie){
					movieFile = moviePrefix + Number + "s";
				}else{
					movieFile = moviePrefix + Number + "b";
				}
				break;
			case 12:	//tutorial2
				movieFile = "tutorial2";
				break;
			case 99:	//ゲーム終了前
				movieFile = moviePrefix + "End";
				break;
			default:	//! Number
				movieFile = moviePrefix + Number;
				break;
		}
		// Cleared for every kind, so the flag affects only one call.
		CommonController.Instance.startMovie = false;
		// Waits for initializeWindow so loading never runs against unset window references.
		while(!isStart){
			yield return 0;
		}

		//データ取得
		movieData = CommonController.Instance.dataManager.ParamLoadResources(new GameDataList.MovieData(), "Movie/" + movieFile);

		// A missing file marks the talk finished but still raises ready, so TalkActive stops
		// waiting and exits.
		if(movieData != null){
			//事前データのあるイベントのみなのでNullチェック不要
			if(movieData.talkImageList.Count > 0){
				string currentOffsetText = "0";
				for (int i = 0; i < movieData.talkTextList.Count; i++) {
					currentOffsetText = i.ToString();
					if(movieData.talkImageList.ContainsKey(currentOffsetText)){
						//エフェクトロード
						if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].useEffect)){
							// Effects named by any line are loaded up front, so EffectStart only
							// has to play them.
							CreateUIEffect(movieData.talkImageList[currentOffsetText].useEffect);
						}
						//キャラ画像事前ロード
						if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Chara0)){
							// Portrait and face textures are cached now, so CharaChange later
							// reads only the dictionaries.
							CharaTextureSet(movieData.talkImageList[currentOffsetText].Chara0);
						}
						if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Chara1)){
							CharaTextureSet(movieData.talkImageList[currentOffsetText].Chara1);
						}
						if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Chara2)){
							CharaTextureSet(movieData.talkImageList[currentOffsetText].Chara2);
						}
					}
				}
				//背景画像初期設定
				if(!string.IsNullOrEmpty(movieData.talkImageList["0"].WorldImage)){
					// Key "0" is read here without a ContainsKey check, so any script with image
					// data is expected to have an entry for offset 0.
					SetWorldImage(movieData.talkImageList["0"].WorldImage);
				}
				//BGM変更
				if(movieData.talkImageList["0"].Music > 0){
					// Music is started here for offset 0 only; TalkActive handles music for later
					// offsets.
					CommonController.Instance.musicController.changeMusic(movieData.talkImageList["0"].Music,0.1f);
				}

				//シーン移動時に前シーンが破棄されており、プレファブの参照が切れてしまっているため再起動
				CommonController.Instance.effectController.initializeUIEffectData();
			}
			//メモリが足りないのでアンロード入れておく
			if(unLoad){
				// Frees unused assets only when the caller asks for it.
				CommonController.Instance.resourcesUnload();
			}
		}else{
			finish = true;
		}
		// Raised on both paths, including a missing file.
		ready = true;
	}

	/// <summary>
	/// Caches a texture by file name. Names starting with player go to the body cache; names
	/// starting with face, except face0, go to the face cache; any other name is ignored. A name
	/// already cached is not loaded again, and a failed load adds nothing.
	/// </summary>
	public void CharaTextureSet(string fileName){
		Texture tex;
		if( fileName.StartsWith("player")){
			if(!charaTexture.ContainsKey(fileName)){
				tex = CommonController.Instance.dataManager.LoadTextureResources("Texture/Player/" + fileName);
				if(tex != null){
					charaTexture.Add(fileName, tex);
				}
			}
		}else if(fileName.StartsWith("face") && fileName != "face0" && !faceTexture.ContainsKey(fileName)){
			// Faces are loaded from the same folder as bodies.
			tex = CommonController.Instance.dataManager.LoadTextureResources("Texture/Player/" + fileName);
			if(tex != null){
				faceTexture.Add(fileName, tex);
				//対応キャラのデータを読み込む
				string faceChara = string.Empty;
				// The owning character id starts at position 4. A six-character name such as
				// face31 gives player3, and a seven-character name such as face101 gives player10.
				// Other lengths load no body.
				if(fileName.Length == 6){
					faceChara = "player" + fileName.Substring(4,1);
				}else if(fileName.Length == 7){
					faceChara = "player" + fileName.Substring(4,2);
				}
				if(faceChara != string.Empty){
					// The matching body is loaded too, since CharaChange needs it to show a face.
					CharaTextureSet(faceChara);
				}
			}
		}
	}

	/// <summary>
	/// An endCount of 0 runs from the first line to the end. A nonzero endCount keeps
	/// currentOffset, so SetcurrentOffset can resume partway through and stop before that index.
	/// </summary>
	public void TalkStart(int endCount){

		finish = false;
		EnableWindow(true);

		// Only one talk pass runs at a time.
		if(talkCoroutine != null){
			StopCoroutine(talkCoroutine);
		}

		if(endCount == 0){
			currentOffset = 0;
		}
	
		talkCoroutine = TalkActive(endCount);
		StartCoroutine(talkCoroutine);
	}

	/// <summary>
	/// Takes effect only when TalkStart is then called with a nonzero endCount, because an endCount
	/// of 0 resets the offset.
	/// </summary>
	public void SetcurrentOffset(int offset){
		currentOffset = offset;
	}

	/// <summary>
	/// The main per-line loop: it sets up each line, types it, and waits for a tap to go on.
	/// </summary>
	public IEnumerator TalkActive(int endCount){

		//不定なキー変数群
		string currentOffsetText = currentOffset.ToString();
		// effectON defers a line's effect until after the portraits change. finishForce makes the
		// current line skip typing.
		bool effectON = false;
		bool finishForce = false;
		int talkKind = 0;

		//読込完了まで待つ
		while(!ready){
			yield return 0;
		}

		// Cleared once loading is done and the talk begins.
		CommonController.Instance.movieReady = false;

		if(movieData == null){
			Garvevik.Debug.Log("movieData Empty:" + movieFile);
			finish = true;
			yield break;
		}

		// For example, 12 lines with endCount 0 run offsets 0 through 11.
		if(endCount == 0){
			endCount = movieData.talkTextList.Count;
		}

		// The typing-sound loop is started only once and then keeps running.
		if(SEIntervalCoroutine == null){
			SEIntervalCoroutine = SEIntervalStart();
			StartCoroutine(SEIntervalCoroutine);
		}

		// Each pass shows one line. Empty entries are skipped, but they still advance the offset
		// and its string key.
		while(endCount > currentOffset){
			if(!string.IsNullOrEmpty(movieData.talkTextList[currentOffset])){

				touchPause = false;
				// typeSkip holds for every line after a skip.
				if(typeSkip){
					finishForce = true;
				}else{
					finishForce = false;
				}

				// TalkChange hides the box and the tap icon and puts the portraits back at rest
				// before the new line is set up.
				TalkChange();

				//呼び出して使用したが、呼び出し先で1,2,3を使っていたため、通常時0で行かないといけない
				talkKind = 0;
				// Reset for each line so an effect from the previous line is not repeated.
				effectON = false;

				//会話モードではキー変数群のセット
				if(!TalkBalloon && movieData.talkImageList.ContainsKey(currentOffsetText)){
					//背景画像アセットロードが最後になります
					//最初の表示(offset = 0)には、背景を表示しない
					if(currentOffset > 0){
						//遷移がある
						if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].WorldImage)){
							// The loop waits here until the mask fade is over, and this call also
							// starts the line's music. The background and music for offset 0 were
							// already set by movieSet.
							yield return StartCoroutine(ChangeWorldImage(movieData.talkImageList[currentOffsetText].WorldImage, 1.0f, true, movieData.talkImageList[currentOffsetText].Music));
							//上の行に記述するのでここは処理不要
						}else{
						//遷移がない場合は、音楽再生だけ
							if(movieData.talkImageList[currentOffsetText].Music > 0){
								// Without a new background, only the music changes.
								CommonController.Instance.musicController.changeMusic(movieData.talkImageList[currentOffsetText].Music,0.5f);
							}
						}
					}
					//対象エフェクトがあるならロードの事前起動
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].useEffect)){
						// A negative effectDelay plays the effect before the portraits change and
						// is waited on here. Zero or a positive delay defers the effect, through
						// effectON, until after the portraits change.
						if(movieData.talkImageList[currentOffsetText].effectDelay < 0.0f){
							yield return StartCoroutine(EffectStart(movieData.talkImageList[currentOffsetText].useEffect, movieData.talkImageList[currentOffsetText].effectPosNo, movieData.talkImageList[currentOffsetText].effectDelay, movieData.talkImageList[currentOffsetText].SeName, movieData.talkImageList[currentOffsetText].SeDelay));
						}else{
							effectON = true;
						}
					}
					//名前ノード
					if(!TalkBalloon){
						// A missing speaker name means a system message (talkKind 2).
						if(string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].CharaName)){
							//無ければシステム扱い
							talkKind = 2;
						}else if(movieData.talkImageList[currentOffsetText].CharaName.IndexOf ("[USER]") >= 0){
							// The [USER] tag is replaced by the player's name, or by a fixed
							// fallback name when none is set. talkKind 1 selects the user color.
							if(string.IsNullOrEmpty(CommonController.Instance.mydata.Name)){
								CharaNameLabel.text = movieData.talkImageList[currentOffsetText].CharaName.Replace ("[USER]", "アルフ");
							}else{
								CharaNameLabel.text = movieData.talkImageList[currentOffsetText].CharaName.Replace ("[USER]", CommonController.Instance.mydata.Name);
							}
							//1階層目はUserなので色を変更
							talkKind = 1;
						}else{
							CharaNameLabel.text = movieData.talkImageList[currentOffsetText].CharaName;
							talkKind = 0;
						}
					}else{
						talkKind = 0;
					}

					//立ち絵表示関連
					bool leftMove = false;
					// Move flags are read before CharaChange so that a slot which is also moving
					// skips CharaChange's own fade-in.
					bool centerMove = false;
					bool rightMove = false;

					//事前に確認しておかないと背景を変更して終了した直後になってしまう

					//事前にTween行動をみておく
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Move0)){
						leftMove = true;
					}
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Move1)){
						centerMove = true;
					}
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Move2)){
						rightMove = true;
					}

					//キャラの遷移を処理
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Chara0)){
						// Slots 0, 1 and 2 are left, center and right.
						CharaChange(0, movieData.talkImageList[currentOffsetText].Chara0, leftMove);
					}
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Chara1)){
						CharaChange(1, movieData.talkImageList[currentOffsetText].Chara1, centerMove);
					}
					if(!string.IsNullOrEmpty(movieData.talkImageList[currentOffsetText].Chara2)){
						CharaChange(2, movieData.talkImageList[currentOffsetText].Chara2, rightMove);
					}

					//Twnee動作をかける、逆再生の指定なので、ONのみの指示や、Offのみの指定がしにくい
					if(leftMove){
						// Moves are started without waiting, so they run alongside the text.
						StartCoroutine(MoveStart(0, movieData.talkImageList[currentOffsetText].Move0));
					}
					if(centerMove){
						StartCoroutine(MoveStart(1, movieData.talkImageList[currentOffsetText].Move1));
					}
					if(rightMove){
						StartCoroutine(MoveStart(2, movieData.talkImageList[currentOffsetText].Move2));
					}

					//エフェクトはキャラアニメーションの後に反映
					//キャラアニメーションを実行しているTweenUIから更新を呼び釣るので
					if(effectON){
						// A deferred effect is awaited before the text starts.
						yield return StartCoroutine(EffectStart(movieData.talkImageList[currentOffsetText].useEffect, movieData.talkImageList[currentOffsetText].effectPosNo, movieData.talkImageList[currentOffsetText].effectDelay, movieData.talkImageList[currentOffsetText].SeName, movieData.talkImageList[currentOffsetText].SeDelay));
					}
				}

				//1ならユーザー発言、2ならシステムメッセージ
				if(talkKind == 2){
					// Each kind puts a color tag in front of the text and picks its typing sound.
					// System messages are also shown all at once.
					textWriterEffect.mFullText = systemTextColor;
					textWriterEffect.SeName = "se_message1";
					finishForce = true;	//システムメッセージは一瞬で吹き出します
				}else if(talkKind == 1){
					textWriterEffect.mFullText = userTextColor;
					textWriterEffect.SeName = "se_message1";
				}else{
					textWriterEffect.mFullText = defaultTextColor;
					textWriterEffect.SeName = "se_message2";
				}
				//ユーザーデータをセットする
				if(movieData.talkTextList[currentOffset].IndexOf ("[USER]") >= 0){
					if(string.IsNullOrEmpty(CommonController.Instance.mydata.Name)){
						// The same [USER] replacement as for the name is applied to the text body.
						textWriterEffect.mFullText += movieData.talkTextList[currentOffset].Replace ("[USER]", "アルフ");
					}else{
						textWriterEffect.mFullText += movieData.talkTextList[currentOffset].Replace ("[USER]", CommonController.Instance.mydata.Name);
					}
				}else{
					textWriterEffect.mFullText += movieData.talkTextList[currentOffset];
				}
				//なんかこれないと会話ウィンドウ開いた瞬間に最初のテキストが表示される、エフェクト??
				textLabel.text = string.Empty;

				//遷移アニメーションがあるときは、少し会話を保留する
				yield return new WaitForSeconds(0.2f);

				// The box is shown only after the text is set and a 0.2 s pause has passed.
				TalkBox.SetActive(true);

				//テキスト演出終了待ち
				while(!textWriterEffect.mFinish){
					//テキストの演出を強制終了する処理
					if(CommonController.Instance.isTouch() || finishForce){
						// A touch or finishForce completes the typing at once and plays any
						// delayed sound early through SeForce.
						textWriterEffect.mReset = false;
						textWriterEffect.Finish();
						SeForce();
						break;
					}else{
						yield return 0;
					}
				}

				yield return new WaitForSeconds(0.2f);

				//起動中のエフェクトを強制終了する場合はここ
				if(touchPause){
					// Holds while WaitSE has a blocking sound playing, checking every half second.
					while(touchPause){
						yield return new WaitForSeconds (0.5f);
					}
				}

				// isTalking drops here, once the line is fully shown and waiting for input.
				NextIcon.SetActive(true);
				isTalking = false;
				//対象入力待ち
				while(true){
					// Either a touch or a pending nextSkip ends the wait; nextSkip is used up.
					if(CommonController.Instance.isTouch()){
						break;
					}else if(nextSkip){
						nextSkip = false;
						break;
					}else{
						yield return 0;
					}
				}

				// Ends right after the tap, without the tap sound or the remaining lines; finish
				// is not set on this path.
				if(isSkip){
					yield break;
				}

				//次のテキストへスキップを開始したらタップ音はなし
				CommonController.Instance.soundEffectController.CommonSePlay("se_tap2");
				NextIcon.SetActive(false);
			}
			currentOffset++;
			currentOffsetText = currentOffset.ToString();
		}

		// Reached after the last offset below endCount.
		finish = true;
	}

	//キャラの表示変更
	private void CharaChange(int charaKind, string changeName, bool fadeCancel){
		//会話の度に変更されるので、TextはnullかStringEmptyにしてある
		UITexture charaTexture = null;
		// changeName is a Move value (ignored here), off, on, gray, face0, a face name or a body
		// name. The local charaTexture and faceTexture hide the cache dictionaries of the same
		// names, which are reached through this.
		UITexture faceTexture = null;
		UIPanel getPanel = null;
		string partialFaceOffsetKeyWord = string.Empty;
		string partialCharaOffsetKeyWord = string.Empty;
		Transform getTransform = null;

		//移動の時はreturnかいとく
		if(changeName.StartsWith("Move")){
			// Move values are handled by MoveStart from the line's move fields.
			return;
		}

		// A charaKind outside 0 to 2 leaves the locals null, and the method then does nothing.
		switch (charaKind) {
		case 0:
			charaTexture = LeftChara;
			faceTexture = LeftFace;
			getPanel = LeftPanel;
			partialFaceOffsetKeyWord = "Left";
			partialCharaOffsetKeyWord = "L";
			getTransform = LeftFaceTransform;
			break;
		case 1:
			charaTexture = CenterChara;
			faceTexture = CenterFace;
			getPanel = CenterPanel;
			partialFaceOffsetKeyWord = "Center";
			partialCharaOffsetKeyWord = "C";
			getTransform = CenterFaceTransform;
			break;
		case 2:
			charaTexture = RightChara;
			faceTexture = RightFace;
			getPanel = RightPanel;
			partialFaceOffsetKeyWord = "Right";
			partialCharaOffsetKeyWord = "R";
			getTransform = RightFaceTransform;
			break;
		}

		//キャラが空じゃない時
		if(charaTexture != null && faceTexture != null && getPanel != null){
			// off plays the slot's fade group backward through MoveStart.
			if(changeName == "off"){
				StartCoroutine(MoveStart(charaKind, "FadeOut"));

			}else if(changeName == "on"){
				// on lights the body, lights the face only if one is set, and raises the panel
				// depth. gray darkens both and lowers the depth, so the active speaker draws on
				// top.
				charaTexture.color = OnColor;
				if(faceTexture.mainTexture != null){
					faceTexture.color = OnColor;
				}
				getPanel.depth = onDepth;
			}else if(changeName == "gray"){
				charaTexture.color = grayColor;
				faceTexture.color = grayColor;
				getPanel.depth = grayDepth;
			}else{
				//キャラのテクスチャ名をいれる
				string changeTextureKey = string.Empty;
				//diffユーザー用のフラグを有効化する
				bool diffUserFlag = false;
				//キャラと表情には補正値がある場合がある
				bool effectFlag = false;
				//表情設定がある場合は、テクスチャの当たり付けに必要なので、キャラのTextureを分解しておく
				if(changeName == "face0"){
					// face0 removes the expression but keeps the body lit.
					faceTexture.mainTexture = null;
					faceTexture.color = OffColor;
					charaTexture.color = OnColor;
					getPanel.depth = onDepth;
				}else if(changeName.StartsWith("face")){
					// If the face is not cached, or its slot key is not in faceOffset,
					// changeTextureKey stays empty and only the face is hidden below.
					if(this.faceTexture.ContainsKey(changeName)){

						//表情補正ずらし用のキー変数に付加するため、キャラIDを抜き取る
						string faceCharaID = string.Empty;
						// Example: face101 in the left slot gives id 10, offset key Left10 and
						// body key player10.
						if(changeName.Length == 6){
							faceCharaID = changeName.Substring(4,1);
						}else if(changeName.Length == 7){
							faceCharaID = changeName.Substring(4,2);
						}
						//ずらしは固有パーツ + キャラID
						partialFaceOffsetKeyWord += faceCharaID;

						//補正に含まれていなければ、diffならエラー、normalのみなら補正0でええやろ
						if(faceOffset.ContainsKey(partialFaceOffsetKeyWord)){
							changeTextureKey = "player" + faceCharaID;
							diffUserFlag = true;
						}
					}
				}else{
					//表情設定がなく、キャラ設定が来れば非表示にしておく
					faceTexture.color = OffColor;
					// A plain body name hides the face and uses the name itself as the body key.
					changeTextureKey = changeName;
				}

				//振り分けたTexとフォーマットを利用
				if(changeTextureKey != string.Empty){
					// The body must already be cached by CharaTextureSet; otherwise only the face
					// is hidden.
					if(this.charaTexture.ContainsKey(changeTextureKey)){
						getPanel.depth = onDepth;

						//同じでもアルファが0の時は表示状態にしないと表示されない、これで補正しよう
						if(charaTexture.mainTexture != this.charaTexture[changeTextureKey]){
							//必ず非表示にしたあとで処理
							getPanel.alpha = 0f;
							// A new body is swapped in with the panel alpha at 0 so the fade
							// starts from invisible. A body that is the same but hidden (color
							// alpha 0) is faded in the same way. Otherwise it is simply lit again.
							charaTexture.color = OnColor;
							charaTexture.mainTexture = this.charaTexture[changeTextureKey];

							//キャラを補正をかけてここにもってくる
							if(CharaOffset.ContainsKey(changeTextureKey + partialCharaOffsetKeyWord)){
								// The key is the body key plus the slot letter. player10 in the
								// left slot gives player10L, which is (0, 30). Bodies without an
								// entry sit at zero.
								charaTexture.transform.localPosition = CharaOffset[changeTextureKey + partialCharaOffsetKeyWord];
							}else{
								charaTexture.transform.localPosition = Vector2.zero;
							}

							effectFlag = true;
						}else if(charaTexture.color.a == 0.0f){
							getPanel.alpha = 0.0f;
							charaTexture.color = OnColor;
							effectFlag = true;
						}else{
							charaTexture.color = OnColor;
						}

						if(diffUserFlag){//表情が必要なら
							//まず位置補正
							getTransform.localPosition = faceOffset[partialFaceOffsetKeyWord];
							//そのあと表情画像を張る
							faceTexture.mainTexture = this.faceTexture[changeName];
							// The face widget is resized when its width differs from the texture
							// width, and the texture width is passed for both dimensions.
							if(faceTexture.localSize.x != faceTexture.mainTexture.width){
								faceTexture.SetDimensions(faceTexture.mainTexture.width, faceTexture.mainTexture.width);
							}
							//アルファを表示に
							faceTexture.color = OnColor;
							charaTexture.color = OnColor;	//キャラ表情のみ変更だとキャラの立ち絵一体しかない場合に表示されない
						}else{
							//キャラだけの場合
							faceTexture.color = OffColor;	//表情をデフォルトに戻す
							faceTexture.mainTexture = null;
						}

						//charaTextureの変更はfadeのアニメーションをかける
						if(effectFlag && !fadeCancel){
							StartCoroutine(MoveStart(charaKind, "FadeIn"));
						}else{
							getPanel.alpha = 1.0f;
						}





					}else{
						//画像がない場合は、charaTexなし,faceTexなし
						faceTexture.color = OffColor;
					}
				}else{
					//画像がない場合は、charaTexなし,faceTexなし
					faceTexture.color = OffColor;
				}
			}
		}
	}

	//左中央右の場所番号順、ON開始、Offの有効無効
	//デフォルトオンから表示アニメーション
	//会話UI閉じるときに直接off、会話中の表情切り替えはshow、hide比較のため残す
	private IEnumerator MoveStart(int charaKind, string moveKind){

		// Plays the slot's UIPlayTween with a tween group picked by name. Names come in pairs that
		// share a group and differ in direction: FadeIn plays group 0 forward and FadeOut plays it
		// backward, Exit and Enter use group 1, Down and Jump use group 2. Unknown names play
		// nothing.
		UIPlayTween charaTween = null;
		UITexture getTexture = null;
		UIPanel getPanel = null;
		bool enable = true;
		int GroupNumber = 0;
		//パネルやFlipBook用
		bool forward = true;

		switch (charaKind) {
		case 0:
			charaTween = PlayTweenLeft;
			getPanel = LeftPanel;
			getTexture = LeftChara;
			break;
		case 1:
			charaTween = PlayTweenCenter;
			getPanel = CenterPanel;
			getTexture = CenterChara;
			break;
		case 2:
			charaTween = PlayTweenRight;
			getPanel = RightPanel;
			getTexture = RightChara;
			break;
		}

		// A charaKind outside 0 to 2, or an unassigned tween, ends here.
		if(charaTween == null){
			yield break;
		}

		//キャラのTweenポインタはそのままなのでグループ切り替えしてやらねば
		switch (moveKind) {
			case "FadeIn":
			GroupNumber = 0;
			break;
			case "FadeOut":
			GroupNumber = 0;
			forward = false;
			break;
			case "Exit":
			GroupNumber = 1;
			break;
			case "Enter":
			GroupNumber = 1;
			forward = false;
			break;
			case "Down":
			GroupNumber = 2;
			break;
			case "Jump":
			GroupNumber = 2;
			forward = false;
			break;
			case "Atk":
			GroupNumber = 3;
			break;
			case "Walk":
			GroupNumber = 4;
			break;
			case "Shake":
			GroupNumber = 5;
			break;
			case "Appeal":
			GroupNumber = 6;
			break;
			case "Damage":
			GroupNumber = 7;
			break;
			default:
			enable = false;	//再生を止める
			break;
		}
		if(enable){
			// The moving slot's depth is raised so it draws on top during the tween.
			getPanel.depth = onDepth;
			charaTween.tweenGroup = GroupNumber;
			charaTween.Play(forward);
		}
	}

	/// <summary>
	/// Plays an optional sound and an optional effect for one line. Negative delays are used as
	/// their absolute value, and the sound's delay counts toward the effect's. Example: effectDelay
	/// -1.5 with seDelay 0.5 plays the sound after 0.5 s and waits 1.0 s more here before the
	/// effect.
	/// </summary>
	private IEnumerator EffectStart(string effectName, int effectPos, float effectDelay, string seName, float seDelay){
		//決めないと強制終了でバグる
		float delayOffset = 0.0f;

		if(effectDelay < 0.0f){
			effectDelay = Mathf.Abs (effectDelay);
		}

		if(seDelay < 0.0f){
			seDelay = Mathf.Abs (seDelay);
		}

		if(!string.IsNullOrEmpty(seName)){

			//SEは先読み不要
			if(seDelay > 0.0f){
				// delayOffset records time already covered by the sound's delay.
				delayOffset = seDelay;
				//SEも遅延が必要
				SePlayDelay(seName, seDelay);
			}else{
				//今のところない
				CommonController.Instance.soundEffectController.CurrentSePlay(seName);
			}
			// Sounds listed in WaitSeList also pause the talk until they end, through WaitSE.
			if(seWaitEnable && WaitSeList.ContainsKey(seName)){
				StartCoroutine (WaitSE(seName));
			}
		}

		// An empty name or None means sound only.
		if(!string.IsNullOrEmpty(effectName) && effectName != "None"){
			Vector3 effectPositoin = new Vector3();
			// The effect anchor is a slot's rest position; any other number leaves it at zero.
			switch (effectPos) {
			case 0:
				effectPositoin = LeftPosition;
				break;
			case 1:
				effectPositoin = CenterPosition;
				break;
			case 2:
				effectPositoin = RightPosition;
				break;
			}
			//量が足りない場合のみ
			if(effectDelay - delayOffset > 0.0f){
				yield return new WaitForSeconds(effectDelay - delayOffset);
				delayOffset = effectDelay;	//次に切り替わる場合の計算用、今回は処理しない
			}
			//画面振動の場合は取っ手も遷移するので例外処理
			if(effectName == "ShakeStart" || effectName == "ShakeEnd"){
				// Shake names drive the background tween instead of an effect. If the background
				// or its tween is unset, they fall through and are played as an effect by name.
				if(WorldSprite != null && WorldTween != null){
					if(effectName == "ShakeStart"){
						WorldShake(true);
					}else{
						WorldShake(false);
					}
					//しゅうりょう、エフェクトも起動しないので
					yield break;
				}
			}
			// Start and end positions are the same anchor.
			CommonController.Instance.effectController.UIEffectPlay(effectName, effectPositoin, effectPositoin, null, 0f, 0f, 2);
		}
	}

	/// <summary>
	/// Acts only on sounds registered in the sound controller, and for Shake entries it shakes the
	/// background while the sound plays. After a 0.2 s wait it polls every 0.5 s; if the source is
	/// not playing by then, the pause ends at once.
	/// </summary>
	private IEnumerator WaitSE(string seName){
		if(CommonController.Instance.soundEffectController.SeDictionary.ContainsKey(seName)){
			if(WaitSeList[seName] == "Shake"){
				WorldShake(true);
			}
			//会話の進行中止
			touchPause = true;
			// The source is read once and then polled.
			AudioSource targetAudio = CommonController.Instance.soundEffectController.SeDictionary[seName].audioSource;
			//しばしまって、先に終了していないことの突合
			yield return new WaitForSeconds(0.2f);
			while(targetAudio.isPlaying){
				Garvevik.Debug.Log("WAIT");
				yield return new WaitForSeconds(0.5f);
			}
			if(WaitSeList[seName] == "Shake"){
				WorldShake(false);
			}
			touchPause = false;
		}
	}

	/// <summary>
	/// Prepares for a new line: it raises isTalking, hides the box and icon, and empties the text.
	/// </summary>
	private void TalkChange(){
		isTalking = true;
		NGUITools.SetActive(TalkBox, false);
		textWriterEffect.mFullText = string.Empty;
		NGUITools.SetActive(NextIcon, false);

		if(!TalkBalloon){
			//Transformをしまい直すことで位置補正をかける
			LeftTransform.localPosition = LeftPosition;
			CenterTransform.localPosition = CenterPosition;
			RightTransform.localPosition = RightPosition;
		}
	}

	/// <summary>
	/// Resets the text side. In portrait mode it also blanks the name and hides all three bodies by
	/// color only, so their textures stay assigned and an on command can show them again. It also
	/// clears typeSkip and re-enables the writer that ReceiveSkip disables.
	/// </summary>
	public void TalkClear (){
		if(!TalkBalloon){
			CharaNameLabel.text = string.Empty;
			LeftChara.color = OffColor;
			CenterChara.color = OffColor;
			RightChara.color = OffColor;
		}
		NGUITools.SetActive(TalkBox, false);
		textWriterEffect.mFullText = string.Empty;
		NGUITools.SetActive(NextIcon, false);
		textWriterEffect.charsPerSecond = TextSpeed;
		typeSkip = false;
		textWriterEffect.enabled = true;
	}

	//共通使用のエフェクトをコモンコントローラにロードさせる
	//起動も含めて変更の必要性がありそうだが、時間の都合で妥協
	//現在の会話エフェクトで一致したもののみを撃つので
	//ロード→カメラセット→エフェクト起動の順番
	private void CreateUIEffect(string effectName){
		// Adds the effect prefab to the shared list only when no entry with that name is already
		// there, so a name used on several lines is loaded once. A failed load adds nothing.
		GameObject uiEffect = null;
		if(CommonController.Instance.effectController.UIEffectList.Count > 0){
			uiEffect = CommonController.Instance.effectController.UIEffectList.Find(x => x.name == effectName);
		}
		if(uiEffect == null){
			GameObject effectObj;

			effectObj = CommonController.Instance.dataManager.LoadGameObjectResources("Effect/UI/" + effectName);
			if(effectObj != null){
				CommonController.Instance.effectController.UIEffectList.Add(effectObj);
			}
		}
	}

	//右側のスキップボタンで一応持ってあるが、wwwとしかのフラグがいる
	//使っていない
	private void ReceiveSkip(bool skip){
		// Runs only once, since nothing in this class clears isSkip. It finishes the current
		// typing, disables the writer and marks finish; TalkActive then leaves after the next tap.
		if(!isSkip){
			isSkip = true;
			typeSkip = true;
			finish = true;	//ある段階にいけば自動で終了した扱いにして良いので、これでいいよん
			textWriterEffect.mReset = false;
			textWriterEffect.Finish();
			textWriterEffect.enabled = false;
			CommonController.Instance.soundEffectController.CommonSePlay("se_tap1");
		}
	}

	//CommonControllerから呼ばれるので mainPanelから呼ばれる（） DungeonManagerだっけなぁw
	public void setMovieFile(int kind, int stageNo){
		// Uses the same naming as movieSet but has no cases for 0, 12 or 99, which fall to the
		// default; kind 0 with stage 5 gives movie5. Kind 5 always uses the b suffix here.
		movieKind = kind;
		//事前データのHit率判定
		switch(movieKind){
			case 1:	//ステージ開始
				movieFile = moviePrefix + stageNo + "s";
				break;
			case 2:	//ステージ終了
				movieFile = moviePrefix + stageNo + "e";
				break;
			case 3:	//! 今はまだ使わない
				movieFile = moviePrefix + stageNo + "b";
				break;
			case 4:	//! Number　今はまだ使わない
				if(CommonController.Instance.startMovie){
					movieFile = moviePrefix + stageNo + "s";
				}else{
					movieFile = moviePrefix + stageNo + "e";
				}
				break;
			case 5:	//! Number　今はまだ使わない
				movieFile = moviePrefix + stageNo + "b";
				break;
			default:	//! Number
				movieFile = moviePrefix + stageNo;
				break;
		}
		//イベント計上をOFFで初期化する
		CommonController.Instance.startMovie = false;
	}

	//会話ウィンドウを操作する
	//破棄して綺麗に消すために1直接代入
	public void EnableWindow(bool enable){
		// Hiding in portrait mode also hides the background, but showing does not bring it back;
		// SetWorldImage and ChangeWorldImage do that.
		if(enable){
			if(!TalkBalloon){
				CharaWindow.SetActive(true);
			}
			TalkWindow.SetActive(true);
		}else{
			if(!TalkBalloon){
				CharaWindow.SetActive(false);
				WorldSprite.gameObject.SetActive(false);
			}
			TalkWindow.SetActive(false);
		}
	}
	//会話中の仮実装 プレイヤー用の会話タイプを持ってない？
	//ダンジョンを続けて挑戦する場合は、破棄されないので直接代入
	public void EnableTalkWindow(bool enable){
		// Toggles only the text window and leaves the portraits and background as they are.
		if(enable){
			TalkWindow.SetActive(true);
		}else{
			TalkWindow.SetActive(false);
		}
	}
	#region 背景画像


	//背景画像を変更
	public void SetWorldImage(string getName){
		// Changes the background at once, with no fade; movieSet uses it for offset 0. A name
		// starting with Sepia turns on the sepia shader and loads the name without that prefix, so
		// SepiaRoom loads Texture/World/Room. Any other name turns sepia off if it is on. The
		// shader changes even when the texture is missing, in which case the old image stays.
		if(WorldTween != null){
			WorldTween.style = UITweener.Style.Once;
		}
		string imageName = getName;
		if(getName.StartsWith("Sepia")){
			ChangeShader(true);
			imageName = getName.Replace("Sepia", string.Empty);
		}else if(shaderON){
			ChangeShader(false);
		}
		
		Texture worldTexture = CommonController.Instance.dataManager.LoadTextureResources("Texture/World/" + imageName);
		if(worldTexture != null){	//なかったら更新しない
			WorldSprite.mainTexture = worldTexture;
			WorldSprite.gameObject.SetActive (true);
		}
	}
	
	//背景画像を変更
	private IEnumerator ChangeWorldImage(string getName, float fadeTime, bool fadeOut ,int musicNo){
		//アニメーションの途中ならStyle戻してやらないと、初期化されない
		if(WorldTween != null){
			WorldTween.style = UITweener.Style.Once;
		}
		Texture worldTexture = null;
		string imageName = getName;
		// The shader change is held until the mask is opaque, so the switch is not seen.
		int shaderChange = 0;	//1はON,-1はOFF
		if(getName.StartsWith("Sepia")){
			shaderChange = 1;
			imageName = getName.Replace("Sepia", string.Empty);
		}else if(shaderON){
			shaderChange = -1;
		}
		
		
		// The image is loaded only when its name differs from the texture on screen. Both branches
		// force fadeOut to true, so the mask always fades in before the swap.
		if(WorldSprite.mainTexture == null || imageName != WorldSprite.mainTexture.name){
			//名前が違う場合は、切り替え先の画像をセットする	//最初の設定は待機
			fadeOut = true;	//強制でフェードインでいくはい
			worldTexture = CommonController.Instance.dataManager.LoadTextureResources("Texture/World/" + imageName);
		}else{
			//画像は推しっぱな
			fadeOut = true;	//強制でフェードインでいくはい
			worldTexture = WorldSprite.mainTexture;
		}

		//画像なかったらフェードさせない
		if(worldTexture != null){
			//フェードが0でマスクがついていないなら変更だけして終了
			if(fadeTime > 0.0f && MovieMask != null){
				// With a mask, it fades the mask from 0 to 1 over fadeTime, swaps the image,
				// shader and music behind it, then fades from 1 to 0. With fadeTime 1.0 each half
				// lasts about one second, timed by RealTime.deltaTime so time scale does not slow
				// it.
				MovieMask.gameObject.SetActive(true);
				
				float time = 0.0f;
				float fadeAlpha = 0.0f;
				
				if(fadeOut){
					//音楽の方で特殊な停止方法を希望される可能性が市内
					if(musicNo > 0){
						// The old music fades out while the mask closes, but only when a new track
						// follows.
						CommonController.Instance.musicController.fadeOut(0, fadeTime);
					}
					//時間を0にする前にまずマスクは透過にしておくこと！　最初にマスクを表示した場合この処理は必要ない
					MovieMask.alpha = 0.0f;
					while(time <= fadeTime) {
						fadeAlpha = Mathf.Lerp(0.0f, 1.0f, time / fadeTime);
						MovieMask.alpha = fadeAlpha;
						time += RealTime.deltaTime; 
						yield return 0; 
					}
					//マスク操作タイマーリセット
					time = 0.0f; 
				}
				
				MovieMask.alpha = 1.0f;
				
				//テキストがまだ変える予定のキャラなので、テキストクリアを挟む
				TalkClear();
				
				// TalkClear has already run behind the opaque mask, so the previous line's name,
				// bodies and text vanish unseen.
				WorldSprite.mainTexture = worldTexture;
				
				if(shaderChange > 0){
					ChangeShader(true);
				}else if(shaderChange < 0){
					ChangeShader(false);
				}
				
				//非表示になってたら戻す
				WorldSprite.gameObject.SetActive (true);
				
				//再生
				if(musicNo > 0){
					// The new track fades in over the same time as the mask opens.
					CommonController.Instance.musicController.changeMusic(musicNo, fadeTime);
				}
				
				while(time <= fadeTime) {
					fadeAlpha = Mathf.Lerp(1.0f, 0.0f, time / fadeTime);
					MovieMask.alpha = fadeAlpha;
					time += RealTime.deltaTime; 
					yield return 0; 
				}
				
				MovieMask.alpha = 0.0f;	//これして置かないと、次回エラーになっちゃう（それはないww
				
				MovieMask.gameObject.SetActive(false);
			}else{
				//音がなるように～
				if(musicNo > 0){
					// Without a mask or fade time, the swap is skipped; only the music and
					// visibility change.
					CommonController.Instance.musicController.changeMusic(musicNo, 0.1f);
				}
				//非表示になってたら戻す
				WorldSprite.gameObject.SetActive (true);
			}
		}
		
		// Ends one frame later, even when there is no texture.
		yield return 0;
	}

	/// <summary>
	/// Does nothing unless both shaders are assigned. shaderON records the current shader, so both
	/// background setters turn sepia off only when it is on.
	/// </summary>
	private void ChangeShader(bool enable){
		if(sepiaShader == null || defaultShader == null){
			return;
		}

		if(enable){
			WorldSprite.shader = sepiaShader;
			shaderON = true;
		}else{
			WorldSprite.shader = defaultShader;
			shaderON = false;
		}
	}

	/// <summary>
	/// Starting loops the background tween forward. Stopping only sets Once, so the running cycle
	/// ends instead of being cut off.
	/// </summary>
	private void WorldShake(bool start){
		if(start){
			WorldTween.style = UITweener.Style.Loop;
			WorldTween.PlayForward();
		}else{
			WorldTween.style = UITweener.Style.Once;
		}
	}
	#endregion

	#region SE back
	/// <summary>
	/// Keeps one pending delayed sound. Its name is stored in waitSeName so SeForce can play it
	/// early.
	/// </summary>
	private void SePlayDelay(string seName, float delay){
		//前に何か起動中だったら終了しておく
		if(seCoroutine != null){
			StopCoroutine(seCoroutine);
		}

		waitSeName = seName;
		seCoroutine = SeDelayStart(seName, delay);
		StartCoroutine(seCoroutine);
	}

	/// <summary>
	/// When the delay ends, it plays the sound and clears both the handle and the name.
	/// </summary>
	private IEnumerator SeDelayStart(string seName, float delay){ 
		yield return new WaitForSeconds (delay);
		CommonController.Instance.soundEffectController.CommonSePlay(seName);
		//名前を破棄しておく
		seCoroutine = null;
		// An empty name tells SeForce that nothing is pending.
		waitSeName = string.Empty;
	}

	//強制でならす
	private void SeForce(){
		//再生中だったら終了しておく
		if(seCoroutine != null){
			// Called when typing is cut short. It cancels the pending delay and plays the sound
			// now, so the sound is neither lost nor played twice.
			StopCoroutine(seCoroutine);
		}
		//再生が終了していないものを射出する
		if(!string.IsNullOrEmpty(waitSeName)){
			CommonController.Instance.soundEffectController.CommonSePlay(waitSeName);
			waitSeName = string.Empty;
		}
	}

	#endregion
}
