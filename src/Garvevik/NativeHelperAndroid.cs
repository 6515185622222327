/*
 * Android version of the native helper. It calls static methods on a Java bridge class through
 * AndroidJavaClass and reads package data through the Android PackageManager. Dialog and battery
 * calls create a new AndroidJavaClass each time and pass only strings, so a callback target
 * reaches Java only as its GameObject name. The app version is the versionName of the running
 * package's PackageInfo, reached through Unity's current activity and its application context.
 */
using UnityEngine;

namespace Garvevik {
	public class NativeHelperAndroid : MonoBehaviour, INativeHelper {


		/// <summary>
		/// OKボタンのみのダイアログを表示する
		/// </summary>
		/// <param name="title">タイトル</param>
		/// <param name="text">テキスト</param>
		/// <param name="callbackTargetGameObject">コールバック用GameObject</param>
		/// <param name="callbackMethod">コールバック用メソッド</param>
		public void ShowDialogCustomButtonLable(string title, string text, GameObject callbackTargetGameObject = null, string callbackMethod = "", string buttonLabel1 = "", string buttonLabel2 = "")
		{
			// A null target selects the Java one-button dialog, which gets only the first label.
			// Any target selects the two-button dialog, so a single-button request that comes with
			// a callback shows OK and Cancel.
			if (callbackTargetGameObject == null)
			{
				AndroidJavaClass plugin = new AndroidJavaClass ("jp.co.dortedor.chogeplugin.Bridge");
				plugin.CallStatic ("showDialog", title, text, buttonLabel1);
			}
			else
			{
				AndroidJavaClass plugin = new AndroidJavaClass ("jp.co.dortedor.chogeplugin.Bridge");
				plugin.CallStatic ("showDialogWithOKCacel", title, text, callbackTargetGameObject.name, callbackMethod, buttonLabel1, buttonLabel2);
			}
		}

		public void ShowDialogWithOKCacelCustomButtonLabel(string title, string text, GameObject callbackTargetGameObject, string callbackMethod, string buttonLabel1, string buttonLabel2)
		{
            AndroidJavaClass plugin = new AndroidJavaClass ("jp.co.dortedor.chogeplugin.Bridge");
            // callbackTargetGameObject must be non-null, because reading .name on null throws
            // before the bridge is called.
            plugin.CallStatic ("showDialogWithOKCacel", title, text, callbackTargetGameObject.name, callbackMethod, buttonLabel1, buttonLabel2);
		}

        /// <summary>
        /// アプリバージョン取得
        /// </summary>
        /// <returns></returns>
        public string GetAppVersion()
        {
            string appVersion = string.Empty;
            var packageInfo = GetPackageInfo();
            appVersion = packageInfo.Get<string>("versionName");
            return appVersion;
        }

        /// <summary>
        /// プラットフォーム固有のパッケージ情報を取得
        /// </summary>
        /// <returns></returns>
        static AndroidJavaObject GetPackageInfo()
        {
            //アプリケーションのContext取得
            var player = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
            // UnityPlayer's static currentActivity field holds the running activity, and its
            // application context gives access to the package manager and package name.
            var context = player.GetStatic<AndroidJavaObject> ("currentActivity").Call<AndroidJavaObject> ("getApplicationContext");
            var packageManager = context.Call<AndroidJavaObject>("getPackageManager");
            // The GET_ACTIVITIES flag is read from PackageManager itself, not hard-coded. It only
            // adds activity details, and versionName is filled in either way.
            var packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), packageManager.GetStatic<int>("GET_ACTIVITIES"));
            return packageInfo;
        }

        public void TweetWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
        {
        }

		public void TweetScreenshotWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
		{
		}

		public void TweetScreenshotWithCallback(string text, string url, string callbackTargetGameObjectName, string callbackMethod)
		{
		}

		public void TweetImageWithCallback(string text, string imgName,  string callbackTargetGameObjectName, string callbackMethod)
		{
		}

		public void TweetImageWithCallback(string text, string url, string imgName, string callbackTargetGameObjectName, string callbackMethod)
		{
		}

		public void FacebookWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
        {
		}

		public void FacebookScreenshotWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
		{
		}

		public void FacebookImageWithCallback(string text, string image, string callbackTargetGameObjectName, string callbackMethod)
		{
		}

		public void InitBatteryListener(string callbackTargetGameObjectName, string callbackBatteryLevelMethod, string callbackBatteryStateMethod)
		{
			AndroidJavaClass plugin = new AndroidJavaClass ("jp.co.dortedor.chogeplugin.Bridge");
			// Hands the target name and both method names to the bridge's InitBatteryManager,
			// which stores nothing on the C# side.
			plugin.CallStatic ("InitBatteryManager", callbackTargetGameObjectName, callbackBatteryLevelMethod, callbackBatteryStateMethod);
		}

		public string GetBatteryLevel()
		{
			AndroidJavaClass plugin = new AndroidJavaClass ("jp.co.dortedor.chogeplugin.Bridge");
			// float.ToString uses the current culture, so 0.5 can become "0,5" where the comma is
			// the decimal separator.
			return plugin.CallStatic<float> ("getCurrentBatteryLevel").ToString();
		}

		public string GetBatteryState()
		{
			AndroidJavaClass plugin = new AndroidJavaClass ("jp.co.dortedor.chogeplugin.Bridge");
			// The Java integer state code is returned as a decimal string, for example 2 becomes
			// "2".
			return plugin.CallStatic<int> ("getCurrentBatteryState").ToString();	
		}
    }
}
