/*
 * Declares what each platform must supply to Native: dialogs with two custom button labels, the
 * app version, posting text, a screenshot or an image with an optional link, and the battery level
 * and state. Each result comes back as a message to a callback method named by string on a target
 * object, which is passed as a GameObject for dialogs and by name everywhere else.
 */
using UnityEngine;

namespace Garvevik {
	/// <summary>
	/// The platform side of Native: dialogs, app version, sharing and battery.
	/// </summary>
	public interface INativeHelper {
		void ShowDialogCustomButtonLable(string title, string text, GameObject callbackTargetGameObject, string callbackMethod, string buttonLabel1, string buttonLabel2);
		void ShowDialogWithOKCacelCustomButtonLabel(string title, string text, GameObject callbackTargetGameObject, string callbackMethod, string buttonLabel1, string buttonLabel2);
		string GetAppVersion();
		void TweetWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod);
		void TweetScreenshotWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod);
		void TweetScreenshotWithCallback(string text, string url, string callbackTargetGameObjectName, string callbackMethod);
		void TweetImageWithCallback(string text, string imgName, string callbackTargetGameObjectName, string callbackMethod);
		void TweetImageWithCallback(string text, string url, string imgName, string callbackTargetGameObjectName, string callbackMethod);
		void FacebookWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod);
		void FacebookScreenshotWithCallback(string text, string callbackTargetGameObjectName, string callbackMethod);
		void FacebookImageWithCallback(string text, string image, string callbackTargetGameObjectName, string callbackMethod);
		/// <summary>
		/// Gives the target object and the methods that get battery level and state reports; the
		/// two getters below return those values as strings.
		/// </summary>
		void InitBatteryListener(string callbackTargetGameObjectName, string callbackBatteryLevelMethod, string callbackBatteryStateMethod);
		string GetBatteryLevel();
		string GetBatteryState();
	}
}
