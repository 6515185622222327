/*
 * Drives the user-name form. Each frame it filters the text field and label through
 * InputNameUtil.validString. InputName checks the scene, the open window and a 1 to 6 character
 * limit, then starts NewUserProcess. NewUserProcess asks for confirmation in a "MiniDecide"
 * window, sends the name to the server, renames the user and moves on by scene. NewUserCoroutine
 * holds the running confirmation so a second one cannot start, and it is cleared when the
 * coroutine ends. A separate index walks GameDataList.defaultName.randomName to offer preset
 * names.
 */
using UnityEngine;
using System.Collections;

public class InputNameController : MonoBehaviour
{
	[SerializeField]
	private UIInput nameInput;
	private UILabel nameLabel;
	/// <summary>
	/// Non-null while NewUserProcess runs. InputName refuses to start another one until
	/// NewUserProcess clears it at its end.
	/// </summary>
	private IEnumerator NewUserCoroutine;
	/// <summary>
	/// Position in GameDataList.defaultName.randomName of the last preset shown. It starts at 0, so
	/// the first InputRandomName call shows entry 1.
	/// </summary>
	private int randomNameIndex = 0;
	
	[SerializeField]
	private bool needName	= true;
	[SerializeField]
	private bool setNowName = true;
	
	private void Start()
	{
		// Looks up the field only when none was assigned in the inspector. The label is always
		// looked up by path.
		if (null == nameInput)
		{
			nameInput = GameObject.Find ("UIRoot/Windows").transform.FindChild ("InputForm/inputField").GetComponent<UIInput>();
		}
		nameLabel = GameObject.Find ("UIRoot/Windows").transform.FindChild ("InputForm/inputLabel").GetComponent<UILabel>();
		// Overrides any serialized value, so the success test in NewUserProcess requires the
		// returned name to match.
		needName = true;
	}
	
	private void Update()
	{
		if (null == nameInput || null == nameLabel)
		{
			return;
		}
		
		// Filtering runs every frame, so characters rejected by validString disappear as soon as
		// they are typed. The label is cut to its first 6 characters before filtering.
		nameInput.value = InputNameUtil.validString(nameInput.value);
		nameLabel.text = InputNameUtil.validString(nameLabel.text.Substring(0, Mathf.Min(6, nameLabel.text.Length)));
	}
	
	private void SetNowName()
	{
		if (SingletonMonoBehaviour<CommonController>.Instance.mydata != null && !string.IsNullOrEmpty (SingletonMonoBehaviour<CommonController>.Instance.mydata.Name))
		{
			nameInput.value = SingletonMonoBehaviour<CommonController>.Instance.mydata.Name;
			// If the saved name is one of the presets, the preset cycle continues from it. A name
			// not in the list leaves the index unchanged.
			int num = System.Array.IndexOf (GameDataList.defaultName.randomName, nameInput.value);
			if (0 <= num)
			{
				randomNameIndex = num;
			}
		}
	}
	
	private void InputRandomName()
	{
		// Wraps around: with 5 presets, index 4 becomes 5, which is reset to 0, so entry 0 is
		// shown.
		randomNameIndex++;
		if (GameDataList.defaultName.randomName.Length <= randomNameIndex)
		{
			randomNameIndex = 0;
		}
		nameInput.value = GameDataList.defaultName.randomName[randomNameIndex];
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay ("se_tap1");
	}
	
	public void InputName()
	{
		string sceneName = Application.loadedLevelName;
		// In "SelectQuest", nothing happens while any window other than number 7 is open.
		if (sceneName == "SelectQuest" && (SingletonMonoBehaviour<CommonController>.Instance.windowController.windowActive && SingletonMonoBehaviour<CommonController>.Instance.windowController.ActiveWindowNumber != 7))
		{
			NewUserCoroutine = null;
			return;
		}
		string text = InputNameUtil.validString(nameInput.value);
		// An empty result after filtering puts preset 0 back into the field instead of submitting.
		if (text == string.Empty || text == " " || text == "\u3000" || text == null || text.Length == 0)
		{
			nameLabel.text = null;
			nameInput.value = null;
			nameInput.value = GameDataList.defaultName.randomName[0];
			return;
		}
		if (!string.IsNullOrEmpty(text))
		{
			if (0 < text.Length && 6 >= text.Length)
			{
				// Starts in "Title" always. In "SelectQuest", it starts only for a changed name;
				// re-entering the current name just closes window 7. No other scene starts
				// anything.
				if (null == NewUserCoroutine)
				{
					if (sceneName == "Title")
					{
						NewUserCoroutine = NewUserProcess(text, sceneName);
						StartCoroutine (NewUserCoroutine);
					}
					else if (sceneName == "SelectQuest")
					{
						if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Name != text)
						{
							NewUserCoroutine = NewUserProcess(text, sceneName);
							StartCoroutine (NewUserCoroutine);
						}
						else
						{
							SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay ("se_tap1");
							SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing (7, false, false, false);
						}
					}
				}
				else
				{
					Garvevik.Debug.LogError("Coroutine Used");
				}
			}
			else
			{
				// More than 6 characters after filtering also falls back to preset 0 and logs the
				// length.
				nameLabel.text = null;
				nameInput.value = null;
				nameInput.value = GameDataList.defaultName.randomName[0];
				Garvevik.Debug.LogError("InputName Length abnormal" + text.Length);
			}
		}
		else
		{
			nameLabel.text = null;
			nameInput.value = null;
			nameInput.value = GameDataList.defaultName.randomName[0];
			Garvevik.Debug.LogError("InputName Empty");
		}
	}
	
	/// <summary>
	/// Logs the UTF-8 bytes of the text as dash-separated hex pairs.
	/// </summary>
	private void CheckBit(string inputText)
	{
		byte[] data = System.Text.Encoding.GetEncoding("UTF-8").GetBytes (inputText);
		Debug.LogError(System.BitConverter.ToString(data));
	}

	private void CheckUnicode(string inputText) 
	{
 
		 string url = WWW.EscapeURL(inputText);
		 Debug.LogError("EscapeURL : " + url);
		 
		 var utf16 = new System.Text.UnicodeEncoding(bigEndian: true,  byteOrderMark: false);  
		 
		 string dst = string.Empty;
		 for (int i = 0; i < inputText.Length; i++)
		 {
			var buffer = new char[]{inputText[i]};
			var utf16Bytes = utf16.GetBytes(buffer);
			 
			// Each char gives "U+" followed by its big-endian UTF-16 bytes in hex, so "A" logs
			// "U+0041". A surrogate pair logs two such groups, joined with no separator.
			dst += "U+";
			for (int n = 0; n < utf16Bytes.Length; n++)
			{
				dst += string.Format("{0:x2}", utf16Bytes[n]);
			}
			
		 }
		 Debug.Log(dst);
	}

	/// <summary>
	/// Logs an error when the pattern matches, then logs the text with every matching char removed.
	/// </summary>
	private void CheckEmoji(string inputText) 
	{
		System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[\\uE000-\\uF8FF]|[\\u007F-\\u00AE]|[\\u2000-\\u2FFF]|[\\u30FB-\\u30FF]|[\\uDE01-\\uDEFF]|[\\uDC40-\\uDC9F]|[\\uDF1F-\\uDFC3]");
		if (System.Text.RegularExpressions.Regex.IsMatch (inputText, "[\\uE000-\\uF8FF]|[\\u007F-\\u00AE]|[\\u2000-\\u2FFF]|[\\u30FB-\\u30FF]|[\\uDE01-\\uDEFF]|[\\uDC40-\\uDC9F]|[\\uDF1F-\\uDFC3]"))
		{
			Garvevik.Debug.LogError("Finded EMOJI");
		}
    	string dst = reg.Replace(inputText, string.Empty);
     	Debug.Log(dst);
	}

	/// <summary>
	/// Closes the form window (2 for "Title", 7 for "SelectQuest") before showing the confirmation.
	/// Anything other than "yes" reopens that window.
	/// </summary>
	private IEnumerator NewUserProcess(string newName, string scene)
	{
		if (scene == "Title")
		{
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing (2, false, false, false);
		}
		else if (scene == "SelectQuest")
		{
			SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing (7, false, false, false);
		}
		string title = "ユーザー名確認";
		string labelText = "「" + newName + "」で\nよろしいですか？";
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay ("se_tap1");
		// Waits until the confirmation window finishes, then reads the button choice from
		// windowController.decideBtn.
		yield return StartCoroutine (SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowCont ("MiniDecide", labelText, title, false, false));
		if ("yes" == SingletonMonoBehaviour<CommonController>.Instance.windowController.decideBtn)
		{
			if (scene == "Title")
			{
				SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing (2, false, false, false);
			}
			else if (scene == "SelectQuest")
			{
				SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay ("se_tap1");
				SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowClosing (7, false, false, false);
			}
			
			if (null != SingletonMonoBehaviour<CommonController>.Instance.mydata)
			{
				yield return StartCoroutine(SingletonMonoBehaviour<ServerAPI>.Instance.UserNameSend(newName));
				// After the server send, success is judged only by mydata.Name equalling the new
				// name, or by needName being false.
				if (SingletonMonoBehaviour<CommonController>.Instance.mydata.Name == newName || !needName)
				{
					if (SingletonMonoBehaviour<CommonController>.Instance.RenameUser (newName))
					{
						if (scene == "Title")
						{
							// On the first naming in "Title", the code stamps ApUsed with nowDate,
							// resets the stage and movie selection, flags the temp data for saving
							// and asks the main controller to load the "Movie" level.
							SingletonMonoBehaviour<CommonController>.Instance.mydata.ApUsed = SingletonMonoBehaviour<CommonController>.Instance.nowDate;
							SingletonMonoBehaviour<CommonController>.Instance.commonTempData.SelectStageNo = 0;
							SingletonMonoBehaviour<CommonController>.Instance.commonTempData.MovieKind = 0;
							SingletonMonoBehaviour<CommonController>.Instance.saveCommonTemp = true;
							SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("ChangeLevel", "Movie");
						}
						else if (scene == "SelectQuest")
						{
							SingletonMonoBehaviour<CommonController>.Instance.MainController.SendMessage("UpdateLabel");
						}
					}
					else
					{
						Garvevik.Debug.Log("RenameUser Fail!");
					}
				}
				else
				{
					Garvevik.Debug.Log("SendName Fail! : " + SingletonMonoBehaviour<CommonController>.Instance.mydata.Name);
				}
			}
			else
			{
				Garvevik.Debug.Log("InitializePlayerPrefs Fail!");
			}
		}
		else
		{
			SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay ("se_cancel1");
			if (scene == "Title")
			{
				SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening (2, false, false, false);
			}
			else if (scene == "SelectQuest")
			{
				SingletonMonoBehaviour<CommonController>.Instance.windowController.WindowOpening (7, false, false, false);
			}
		}
		// Every path that passes the yield ends here, so InputName can start a new confirmation.
		NewUserCoroutine = null;
	}
}
