/*
 * Records the game view as a numbered PNG sequence, one file per rendered frame. StartRecording
 * runs from Start when autoRecord is set, or from the on-screen button. It builds the output
 * prefix under Application.persistentDataPath, refuses to start if the folder is missing or the
 * first frame's file already exists, then fixes Time.captureFramerate and turns recording on.
 * Update saves a screenshot each frame until Escape is held.
 */
using UnityEngine;
using System.IO;

public class ScreenCapture : MonoBehaviour {

	// 画像サイズ
	public int superSize = 0;

	// Play開始と同時にキャプチャ
	public bool autoRecord = false;

	// キャプチャ設定時のfps
	public int framerate = 30;

	// 保存先のディレクトリ
	public string fileDirectory = string.Empty;

	// ファイル名
	public string fileName = "Movie1";

	// 撮影枚数を記録する変数
	private int frameCount = 0;

	// 撮影中かどうかの状態を示すフラグ
	private bool recording = false;

	// 最終保存ディレクトリ
	private string fileFullPath = string.Empty;

	void Start () {
		if(autoRecord)
		{
			StartRecording();
		}
	}

	private void StartRecording()
	{
		// データ保存のフルパス
		// セーブディレクトリのフルパスを取る
		fileFullPath = Application.persistentDataPath;
		// A slash is inserted only for a non-empty fileDirectory without a leading slash. An empty
		// fileDirectory records straight into persistentDataPath.
		if (!fileDirectory.StartsWith ("/") && !string.IsNullOrEmpty (fileDirectory)) {
			fileFullPath += "/";
		}

		// 指定ディレクトリを結合
		fileFullPath += fileDirectory;

		// 指定ディレクトリが存在するか
		if (!Directory.Exists (fileFullPath)) {
			Debug.Log ("指定フォルダが存在しません : " + (fileFullPath));
			return;
		}

		if (!fileFullPath.EndsWith ("/")) {
			fileFullPath += "/";
		}

		// 指定ファイル名がすでに存在するか
		if (File.Exists (fileFullPath + fileName + "0000.png")) {
			// The check looks only at frame 0000, so recording stops here rather than overwriting
			// an earlier sequence with the same fileName.
			Debug.Log ("既に同名ファイルがあります : " + (fileFullPath + fileName + "0000.png"));
			return;
		}

		// ここにきてフルパスが決まる
		fileFullPath += fileName;

		Debug.Log (fileFullPath);

		// Game time now advances by 1/framerate per rendered frame, whatever the real speed, so
		// the frames match the chosen rate.
		Time.captureFramerate = framerate;
		// Starting at -1 means the first Update only moves the counter to 0; with the ">= 0" test
		// below, the first file written is numbered 0000.
		frameCount = -1; // 0から連番を作りたいので
		recording = true;
	}
	
	void Update () {
		if(recording)
		{
			// 強制止める
			if (Input.GetKey (KeyCode.Escape)) {
				recording = false;
				// Setting captureFramerate back to 0 restores normal timing; disabling the
				// component stops Update and OnGUI.
				Time.captureFramerate = 0;
				this.enabled = false;
				return;
			}

			if(frameCount >= 0)
			{
				// 撮影（正確にはファイルに書き込むタイミングを指示）
				string data = fileFullPath + frameCount.ToString("0000") + ".png";
				// With fileName "Movie1", frame 7 is written as "Movie10007.png" in the chosen
				// folder.
				Application.CaptureScreenshot(data, superSize);
			}
			// カウンタ更新
			frameCount++;
			// 何秒間撮影したかを表示
			if(framerate > 0 && frameCount > 0 && frameCount % framerate == 0)
			{
				// With framerate 30, a counter of 60 logs "2 seconds elapsed."
				Debug.Log((frameCount / framerate).ToString() + " seconds elapsed.") ;
			}
		}
	}
	
	void OnGUI()
	{
		if(!recording)
		{
			if(GUI.Button(new Rect(0, 0, 200, 50), "Start Recording"))
			{
				StartRecording();
				Debug.Log("Click Game View to stop recording.");
			}
		}
	}
}
