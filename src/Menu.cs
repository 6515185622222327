/*
 * Draws a test panel of buttons, each calling OmotePlugin to send tracking data, show ads, delete
 * stored IDs, or load next_scene. OnGUI runs on every GUI event, so each block acts only when its
 * button is clicked. The showAd button keeps its seven results in promise, which the delete ads
 * button later uses.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
	/// <summary>
	/// One slot per ad placed by the showAd button, indexed 0 to 6; slots stay null until it is
	/// pressed.
	/// </summary>
	AdViewPromise[] promise = new AdViewPromise[7];

	void Start()
	{
	}

	void Update()
	{
	}


	//GUI
	void OnGUI()
	{
		if (GUI.Button (new Rect ( 10, 20 , 600, 100), "sendConversion")) {
			string cvId = "AZ12345678";
			OmotePlugin.SendConversion(cvId);
		}

		if (GUI.Button (new Rect ( 10, 130, 600, 100), "sendSession")) {
			OmotePlugin.SendSession ();
		}

		if (GUI.Button (new Rect ( 10, 240, 600, 100), "sendLtv")) {
			// These three parameters are added in the same click, just before SendLtv is called.
			OmotePlugin.AddParameter ("LTV_PARAM_PRICE", "1000");
			OmotePlugin.AddParameter ("LTV_PARAM_QUANTITY", "3");
			OmotePlugin.AddParameter ("LTV_PARAM_CURRENCY", "USD");
			OmotePlugin.SendLtv (1);
		}

		if (GUI.Button (new Rect ( 10, 350, 600, 100), "sendEvent")) {
			OmotePlugin.SendEvent (12, "Raid boss defeated", "label_test", "1234", "item123", "cure water", 123.03, 30, "JPY");
		}

		if (GUI.Button (new Rect ( 10, 460, 600, 100), "showAd")) {
			promise[0] = OmotePlugin.ShowAd ("ICON", "TOP_LEFT", 1, 1);
			promise[1] = OmotePlugin.ShowAd ("ICON", "TOP_RIGHT", 1, 1);
			promise[2] = OmotePlugin.ShowAd ("ICON", "BOTTOM_LEFT", 1, 1);
			promise[3] = OmotePlugin.ShowAd ("ICON", "BOTTOM_RIGHT", 1, 1);
			promise[4] = OmotePlugin.ShowAd ("BANNER", "TOP", 1, 1);
			promise[5] = OmotePlugin.ShowAd ("BANNER", "BOTTOM", 1, 1);
			promise[6] = OmotePlugin.ShowAd ("POPUP", string.Empty, 1, 1);
		}
			
		if (GUI.Button (new Rect ( 650, 100, 300, 100), "delete appViewerId")) {
			OmotePlugin.DeleteAppViewerId ();
		}

		if (GUI.Button (new Rect ( 10, 570, 600, 100), "Next Scene")) {
			Debug.Log ("Current scene is "+ Application.loadedLevelName);
			Application.LoadLevel("next_scene");
		}

		if (GUI.Button (new Rect ( 650, 200, 300, 200), "delete ads")) {
			// Null slots are skipped, so pressing this before showAd does nothing. Removed
			// promises stay in the array, so a second press calls remove on them again.
			for (var i = 0; i < 7; i++) {
				if (promise[i] != null) {
					promise[i].remove ();
				}
			}
		}

		if (GUI.Button (new Rect ( 650, 410, 310, 200), "delete installId")) {
			OmotePlugin.deleteInstallId ();
		}
	}
}
