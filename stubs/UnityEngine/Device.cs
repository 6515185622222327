// Stands in for the device: Screen, SystemInfo, QualitySettings, the Android bridge (AndroidJavaClass/AndroidJavaObject) and the sign-in service (Social).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	// A portrait phone screen, as the game is laid out (9:16).
	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = width;
				r.height = height;
				return r;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	// This machine's model and system.
	public static class SystemInfo
	{
		public static string deviceModel
		{
			get
			{
				try {
					string model = File.ReadAllText("/sys/class/dmi/id/product_name").Trim();
					if (model.Length > 0) return model;
				} catch (Exception) {
				}
				return Environment.MachineName;
			}
		}

		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
	}

	// The device's Java side: each call is printed and answered with the value kept under
	// "class.member" in answers (set by the host or a test), else the type's default.
	public class AndroidJavaObject
	{
		public static Dictionary<string, object> answers = new Dictionary<string, object>();
		protected string className;

		internal AndroidJavaObject()
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>("Call", methodName, args);
		}

		public T Get<T>(string fieldName)
		{
			return Answer<T>("Get", fieldName, new object[0]);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>("GetStatic", fieldName, new object[0]);
		}

		protected T Answer<T>(string kind, string member, object[] args)
		{
			Console.WriteLine("[device] AndroidJava " + className + "." + kind + " " + member + "(" + Join(args) + ")");
			object value;
			if (answers.TryGetValue(className + "." + member, out value) && value is T) return (T)value;
			if (typeof(T) == typeof(string)) return (T)(object)"";
			return default(T);
		}

		static string Join(object[] args)
		{
			string s = "";
			for (int i = 0; i < args.Length; i++) {
				if (i > 0) s += ", ";
				s += args[i] == null ? "null" : args[i].ToString();
			}
			return s;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Answer<object>("CallStatic", methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Answer<T>("CallStatic", methodName, args);
		}
	}

	// The sign-in service: nobody is signed in unless signInAnswer says the sign-in succeeds.
	public static class Social
	{
		public static bool signInAnswer;
		static LocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Console.WriteLine("[device] Social.ReportProgress " + achievementID + " " + progress);
			if (callback != null) callback(user.authenticated);
		}

		public static void ShowAchievementsUI()
		{
			Console.WriteLine("[device] Social.ShowAchievementsUI");
		}

		class LocalUser : ILocalUser
		{
			bool signedIn;

			public bool authenticated { get { return signedIn; } }

			public void Authenticate(Action<bool> callback)
			{
				Console.WriteLine("[device] Social.localUser.Authenticate");
				signedIn = signInAnswer;
				if (callback != null) callback(signedIn);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}
