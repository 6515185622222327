using UnityEngine;
using System;

namespace Garvevik {
	/// <summary>
	/// Shares to Twitter, LINE and Facebook by opening each service's share address with the text
	/// escaped. Native's tweet and Facebook calls end in empty helper bodies, so they are not used.
	/// A share address carries text and links only: the image variants of Twitter and Facebook share
	/// the text and link, while LINE takes the image file by its own address.
	/// </summary>
	public class SNSShare : MonoBehaviour {

		const string TWITTER_URL = "https://twitter.com/intent/tweet";
		const string LINE_TEXT_URL = "line://msg/text/";
		const string LINE_IMAGE_URL = "line://msg/image/";
		const string FACEBOOK_URL = "https://www.facebook.com/sharer/sharer.php";

		/// <summary>
		/// Nothing to prepare: each share opens its address when it is asked for.
		/// </summary>
		public void Init(){
		}

		/// <summary>
		/// tags is a comma-separated list of hashtags without the '#'.
		/// </summary>
		public void TwitterShare(string text, string url, string tags){
			Application.OpenURL(TWITTER_URL + "?text=" + Uri.EscapeDataString(text) + "&url=" + Uri.EscapeDataString(url) + "&hashtags=" + Uri.EscapeDataString(tags));
		}

		public void TwitterShareWithImage(string text, string url, string tags, string file){
			TwitterShare(text, url, tags);
		}

		public void LineShare(string text, string url){
			Application.OpenURL(LINE_TEXT_URL + Uri.EscapeDataString(text + "\n" + url));
		}

		public void LineShareOnlyImage(string file){
			Application.OpenURL(LINE_IMAGE_URL + file);
		}

		/// <summary>
		/// The share address takes only the link; the service reads name, caption and description
		/// from the linked page.
		/// </summary>
		public void FacebookShare(string url, string name, string caption, string desc){
			Application.OpenURL(FACEBOOK_URL + "?u=" + Uri.EscapeDataString(url));
		}

		public void FacebookShareWithImage(string url, string name, string caption, string desc, string file){
			FacebookShare(url, name, caption, desc);
		}
	}
}
