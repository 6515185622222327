/*
 * Drives a dialog made with Unity UI that has a title, a message and up to three buttons. Awake
 * makes sure an EventSystem and the root canvas exist, loading them from Resources if they are
 * missing, and then puts the dialog under that canvas. Then one Init method is called. It fills in
 * the text, places the buttons and adds click listeners. Each listener destroys the dialog. Where
 * a target or action is given, the listener reports the choice: "1" or true for the first button,
 * "0" or false for the second.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using StandaloneInputModule = UnityEngine.EventSystems.StandaloneInputModule;

namespace Garvevik{
	public class DialogManager : MonoBehaviour{

        public GameObject GO_Title;
        public GameObject GO_Text;
        public GameObject GO_Button1;
        public GameObject GO_Button2;
        public GameObject GO_Button3;

		private void Awake(){
			
			// Unity UI buttons get no clicks unless an EventSystem exists in the scene.
			if(FindObjectOfType(typeof(EventSystem)) == null) {
				var obj = Instantiate(Resources.Load("Prefab/EventSystem"), Vector3.zero, Quaternion.identity) as GameObject;
				obj.name = "EventSystem";
			}
			
			// 作成済みかチェックする
			if (GameObject.Find("UGUIRootObject/Canvas") == null) {
				// UIルートが存在しないなら生成する
				var root = Instantiate(Resources.Load("Prefab/UGUIRootObject"), new Vector3 (0.0f, -144.0f, 0.0f), Quaternion.identity) as GameObject;
				// Renaming drops the "(Clone)" suffix that Instantiate adds, so later dialogs find
				// this root through the "UGUIRootObject/Canvas" path and do not create a second
				// one.
				root.name = "UGUIRootObject";
				transform.SetParent(root.transform.FindChild("Canvas"));
			}
			else {
				// UIルートが存在するならそれを使う
				transform.SetParent(GameObject.Find("UGUIRootObject/Canvas").transform);
			}

		}

        /// <summary>
        /// OKボタンのみ
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="callbackTargetGameObject"></param>
        public void Init(string title, string text,GameObject callbackTargetGameObject = null, string callbackMethod = "", string buttonLabel1 = "", string buttonLabel2 = "")
        {

            // Only one button is shown, centred at (0, -45). An empty buttonLabel1 falls back to
            // the shared default in Native.
            GO_Title.GetComponent<Text>().text = title;
			GO_Text.GetComponent<Text>().text = text;
            // OKボタン
			GO_Button1.transform.FindChild("Text").GetComponent<Text>().text = (string.IsNullOrEmpty(buttonLabel1))?Native.BUTTON_OK_LABEL:buttonLabel1;
            GO_Button1.transform.localPosition = new Vector3(0, -45, 0);
            // 残りのボタンは非表示
            GO_Button2.SetActive(false);
            GO_Button3.SetActive(false);

			// With no target, the button only closes the dialog.
			if (callbackTargetGameObject == null) 
			{
				GO_Button1.GetComponent<Button>().onClick.AddListener(() => 
				{
					Destroy(gameObject);
				});
			}
			else 
			{
				GO_Button1.GetComponent<Button>().onClick.AddListener(() => 
				{
					Debug.Log("onClick " + (callbackTargetGameObject != null ? callbackTargetGameObject.name : "null") + " " + callbackMethod);
					Destroy(gameObject);
					// This is checked again at click time because Unity's == null is also true for
					// a target that was destroyed after Init. SendMessage still runs after Destroy
					// because Unity destroys the object at the end of the frame.
					if (callbackTargetGameObject != null) {
						callbackTargetGameObject.SendMessage (callbackMethod, "1");
					}
				});

			}
        }

		/// <summary>
        /// OKボタンとCancelボタン
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        public void InitWithOKCancel(string title, string text, GameObject callbackTargetGameObject, string callbackMethod, string buttonLabel1 = "", string buttonLabel2 = "")
        {

            GO_Title.GetComponent<Text>().text = title; 
			GO_Text.GetComponent<Text>().text = text;
            // OKボタン
			GO_Button1.transform.FindChild("Text").GetComponent<Text>().text = (string.IsNullOrEmpty(buttonLabel1))?Native.BUTTON_OK_LABEL:buttonLabel1;
            // The two buttons sit at x = -45 and x = 45, the same distance either side of centre.
            GO_Button1.transform.localPosition = new Vector3(-45, -45, 0);
            // キャンセルボタン
			GO_Button2.transform.FindChild("Text").GetComponent<Text>().text = (string.IsNullOrEmpty(buttonLabel2))?Native.BUTTON_Cancel_LABEL:buttonLabel2;
            GO_Button2.transform.localPosition = new Vector3(45, -45, 0);
            // 3個目のボタンは非表示
            GO_Button3.SetActive(false);

			// AddListener adds to the existing listeners, so calling an Init twice on the same
			// dialog leaves both sets attached.
			GO_Button1.GetComponent<Button>().onClick.AddListener(() => {
				Destroy(gameObject);
				if (callbackTargetGameObject != null) {
					callbackTargetGameObject.SendMessage (callbackMethod, "1");
				}
            });
			GO_Button2.GetComponent<Button>().onClick.AddListener(() => {
				Destroy(gameObject);
                if (callbackTargetGameObject != null) {
                    callbackTargetGameObject.SendMessage(callbackMethod, "0");
                }
            });
        }

		/// <summary>
		/// OKボタンとCancelボタンでCallbackがActionのもの
		/// </summary>
		/// <param name="title"></param>
		/// <param name="text"></param>
		public void InitWithOKCancel(string title, string text, Action<bool> action)
		{

			// Labels always use the Native defaults here. action is invoked with no null check, so
			// it must be non-null or a click throws.
			GO_Title.GetComponent<Text>().text = title; 
			GO_Text.GetComponent<Text>().text = text;
			// OKボタン
			GO_Button1.transform.FindChild("Text").GetComponent<Text>().text = Native.BUTTON_OK_LABEL;
			GO_Button1.transform.localPosition = new Vector3(-45, -45, 0);
			// キャンセルボタン
			GO_Button2.transform.FindChild("Text").GetComponent<Text>().text = Native.BUTTON_Cancel_LABEL;
			GO_Button2.transform.localPosition = new Vector3(45, -45, 0);
			// 3個目のボタンは非表示
			GO_Button3.SetActive(false);

			GO_Button1.GetComponent<Button>().onClick.AddListener(() => {
				Destroy(gameObject);
				action.Invoke(true);
			});
			GO_Button2.GetComponent<Button>().onClick.AddListener(() => {
				Destroy(gameObject);
				action.Invoke(false);
			});
		}

    }
}
