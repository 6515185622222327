using UnityEngine;
using System;
using System.Collections.Generic;

namespace Garvevik {
	/// <summary>
	/// Asks the device, through the plugin bridge, for its sound mode and headset, and calls the
	/// registered listeners when either changes. Update asks once a second of real time, so the
	/// check goes on while the game is paused with timeScale 0.
	/// </summary>
	public class MuteModeListener : MonoBehaviour {

		public enum HeadsetMode {
			IN,
			OUT
		}

		/// <summary>
		/// The bridge answers getSoundMode with these values in this order (0 = NORMAL).
		/// </summary>
		public enum SoundMode {
			NORMAL,
			VIBRATE,
			SILENT
		}

		const string BRIDGE_CLASS = "jp.co.dortedor.chogeplugin.Bridge";
		const float CHECK_INTERVAL = 1.0f;

		static MuteModeListener instance;

		List<Action<HeadsetMode>> headsetListeners = new List<Action<HeadsetMode>>();
		List<Action<SoundMode>> ringerListeners = new List<Action<SoundMode>>();

		HeadsetMode headsetMode;
		SoundMode soundMode;
		float lastCheckTime;

		/// <summary>
		/// Made on first use on an object of its own that is kept across scene loads.
		/// </summary>
		public static MuteModeListener Instance {
			get {
				if (instance == null) {
					GameObject obj = new GameObject("MuteModeListener");
					DontDestroyOnLoad(obj);
					instance = obj.AddComponent<MuteModeListener>();
				}
				return instance;
			}
		}

		void Awake(){
			headsetMode = CheckHeadsetMode();
			soundMode = GetSilentModeRealtime();
			lastCheckTime = Time.realtimeSinceStartup;
		}

		public void registerHeadsetModeChangeListener(Action<HeadsetMode> listener){
			headsetListeners.Add(listener);
		}

		public void registerRingerModeChangeListener(Action<SoundMode> listener){
			ringerListeners.Add(listener);
		}

		public static HeadsetMode CheckHeadsetMode(){
			AndroidJavaClass plugin = new AndroidJavaClass(BRIDGE_CLASS);
			if (plugin.CallStatic<bool>("isHeadsetIn")) {
				return HeadsetMode.IN;
			}
			return HeadsetMode.OUT;
		}

		public static SoundMode GetSilentModeRealtime(){
			AndroidJavaClass plugin = new AndroidJavaClass(BRIDGE_CLASS);
			return (SoundMode)plugin.CallStatic<int>("getSoundMode");
		}

		void Update(){
			if (Time.realtimeSinceStartup - lastCheckTime < CHECK_INTERVAL) {
				return;
			}
			lastCheckTime = Time.realtimeSinceStartup;

			HeadsetMode newHeadsetMode = CheckHeadsetMode();
			if (newHeadsetMode != headsetMode) {
				headsetMode = newHeadsetMode;
				for (int i = 0; i < headsetListeners.Count; i++) {
					headsetListeners[i](headsetMode);
				}
			}

			SoundMode newSoundMode = GetSilentModeRealtime();
			if (newSoundMode != soundMode) {
				soundMode = newSoundMode;
				for (int i = 0; i < ringerListeners.Count; i++) {
					ringerListeners[i](soundMode);
				}
			}
		}
	}
}
