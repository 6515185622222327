// Stands in for UnityEngine's WWW and WWWForm: a real HTTP request, made when the WWW is created; GAME_SERVER (e.g. http://127.0.0.1:8080) replaces every URL's scheme, host and port.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public bool isDone;
		public string text = "";
		public string error;

		public WWW(string url)
		{
			Request(url, null, null);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Request(url, postData, headers);
		}

		public static string EscapeURL(string s)
		{
			StringBuilder sb = new StringBuilder();
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			for (int i = 0; i < bytes.Length; i++) {
				char c = (char)bytes[i];
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.') {
					sb.Append(c);
				} else if (c == ' ') {
					sb.Append('+');
				} else {
					sb.Append('%').Append(bytes[i].ToString("x2"));
				}
			}
			return sb.ToString();
		}

		public void Dispose()
		{
		}

		static string Redirect(string url)
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server)) return url;
			int hostStart = url.IndexOf("://");
			if (hostStart < 0) return url;
			int pathStart = url.IndexOfAny(new char[] { '/', '?' }, hostStart + 3);
			string rest = pathStart < 0 ? "" : url.Substring(pathStart);
			return server.TrimEnd('/') + rest;
		}

		/// <summary>
		/// The request runs to the end inside the constructor, so isDone is already true when new
		/// WWW returns, unlike Unity's WWW, which downloads in the background across frames.
		/// </summary>
		void Request(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Redirect(url));
				if (headers != null) {
					foreach (KeyValuePair<string, string> h in headers) {
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
						else request.Headers[h.Key] = h.Value;
					}
				}
				if (postData != null) {
					request.Method = "POST";
					request.ContentLength = postData.Length;
					using (Stream body = request.GetRequestStream()) {
						body.Write(postData, 0, postData.Length);
					}
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
					text = Read(response);
				}
			} catch (WebException e) {
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response != null) {
					error = (int)response.StatusCode + " " + response.StatusDescription;
					text = Read(response);
					response.Close();
				} else {
					error = e.Message;
				}
			} catch (Exception e) {
				error = e.Message;
			}
			isDone = true;
		}

		static string Read(HttpWebResponse response)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
				return reader.ReadToEnd();
			}
		}
	}

	// Fields are sent as Unity sends them: application/x-www-form-urlencoded, key=value joined by &.
	public class WWWForm
	{
		StringBuilder body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (body.Length > 0) body.Append('&');
			body.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(body.ToString()); } }

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}
	}
}
