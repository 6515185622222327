/*
 * Static entry point for platform services: dialogs, the app version, social posts and battery
 * status. Init attaches a NativeHelperAndroid component to the singleton's GameObject and keeps it
 * in the static helper field. Each static method then forwards to that helper, so any call made
 * before Init throws a NullReferenceException. The two label fields are the default button texts
 * used here and by DialogManager. They are public and static, so a change at run time affects
 * every later dialog.
 */
using UnityEngine;

namespace Garvevik{
	public class Native : SingletonMonoBehaviour<Native>, IInitializable{

		/// <summary>
		/// Shared by all static calls and set only in Init.
		/// </summary>
		static INativeHelper helper;

        public static string BUTTON_OK_LABEL = "OK";
        public static string BUTTON_Cancel_LABEL = "Cancel";

		public void Init(){
			// Each call adds one more component to the GameObject and replaces the stored helper.
			helper = base.gameObject.AddComponent<NativeHelperAndroid> ();
		}

        public static void ShowDialog(string title, string text, GameObject callbackTargetGameObject = null, string callbackMethod = "")
        {
			// Both default labels are passed. The Android helper shows a one-button dialog when
			// the target is null and an OK/Cancel dialog otherwise.
			ShowDialogCustomButtonLable(title, text, callbackTargetGameObject, callbackMethod, BUTTON_OK_LABEL, BUTTON_Cancel_LABEL);
        }

		public static void ShowDialogCustomButtonLable(string title, string text, GameObject callbackTargetGameObject = null, string callbackMethod = "", string buttonLabel1 = "", string buttonLabel2 = "")
		{
			helper.ShowDialogCustomButtonLable(title, text, callbackTargetGameObject, callbackMethod, buttonLabel1, buttonLabel2);
		}


		/// <summary>
		/// Here the target is required, because the Android helper reads its name without a null
		/// check.
		/// </summary>
		public static void ShowDialogWithOKCacel(string title, string text, GameObject callbackTargetGameObject, string callbackMethod)
        {
			ShowDialogWithOKCacelCustomButtonLabel(title, text, callbackTargetGameObject, callbackMethod, BUTTON_OK_LABEL, BUTTON_Cancel_LABEL);
        }

		public static void ShowDialogWithOKCacelCustomButtonLabel(string title, string text, GameObject callbackTargetGameObject, string callbackMethod, string buttonLabel1, string buttonLabel2)
		{
			helper.ShowDialogWithOKCacelCustomButtonLabel(title, text, callbackTargetGameObject, callbackMethod, buttonLabel1, buttonLabel2);
		}

		public static string GetAppVersion()
        {
            return helper.GetAppVersion();
        }

        /// <summary>
        /// Callback targets in the social and battery methods are passed by GameObject name, not by
        /// reference.
        /// </summary>
        public static void TweetWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
        {
            helper.TweetWithCallback(text, callbackTargetGameObjectName, callbackMethod);
        }


		public static void TweetWithCallback(string text, string url, string callbackTargetGameObjectName, string callbackMethod)
		{
			// This url overload goes to the image-posting method with an empty image name, not to
			// a plain text post.
			helper.TweetImageWithCallback(text, url, string.Empty, callbackTargetGameObjectName, callbackMethod);
		}

		public static void TweetScreenshotWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
		{
			helper.TweetScreenshotWithCallback(text, callbackTargetGameObjectName, callbackMethod);
		}

		public static void TweetScreenshotWithCallback(string text, string url, string callbackTargetGameObjectName, string callbackMethod)
		{
			helper.TweetScreenshotWithCallback(text, url, callbackTargetGameObjectName, callbackMethod);
		}

		public static void TweetImageWithCallback(string text, string imgName,  string callbackTargetGameObjectName, string callbackMethod)
		{
			helper.TweetImageWithCallback(text, imgName, callbackTargetGameObjectName, callbackMethod);
		}

		public static void TweetImageWithCallback(string text, string url, string imgName, string callbackTargetGameObjectName, string callbackMethod)
		{
			helper.TweetImageWithCallback(text, url, imgName, callbackTargetGameObjectName, callbackMethod);
		}

		public static void FacebookWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
        {
            helper.FacebookWithCallback(text, callbackTargetGameObjectName, callbackMethod);
        }

		public static void FacebookScreenshotWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod)
		{
			helper.FacebookScreenshotWithCallback(text, callbackTargetGameObjectName, callbackMethod);
		}

		public static void FacebookImageWithCallback(string text, string image, string callbackTargetGameObjectName, string callbackMethod)
		{
			helper.FacebookImageWithCallback(text, image, callbackTargetGameObjectName, callbackMethod);
		}

		/// <summary>
		/// Passes the target name and the names of the two callback methods, one for level and one
		/// for state, to the helper.
		/// </summary>
		public static void InitBatteryListener(string callbackTargetGameObjectName, string callbackBatteryLevelMethod, string callbackBatteryStateMethod)
		{
			helper.InitBatteryListener(callbackTargetGameObjectName, callbackBatteryLevelMethod, callbackBatteryStateMethod);
		}

		public static string GetBatteryLevel()
		{
			// Returned as a string: the Android helper formats a float level.
			return helper.GetBatteryLevel();
		}

		public static string GetBatteryState()
		{
			// Returned as a string: the Android helper formats an integer state code.
			return helper.GetBatteryState();
		}
	}
}
