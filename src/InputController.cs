/*
 * Turns mouse-button input into one gesture code per release and converts screen points to world
 * positions under the main camera. Start records the scene and, outside "SelectQuest", moves the
 * camera once to suit the screen's aspect ratio. Update calls InputSelect while the
 * CommonController allows input. InputSelect keeps the press state in shared fields across frames,
 * and the FlickOff and LongOn coroutines set or clear the flick and long-press flags after fixed
 * delays. The classified result is read through the getters. GetTouchKind is non-zero only on the
 * single frame where a release is processed.
 */
using UnityEngine;
using System.Collections;

public class InputController : MonoBehaviour
{
	private CommonController commonController;
	private string sceneName;
	private bool iniFlag = true;
	
	/// <summary>
	/// Thresholds for InputSelect, in screen pixels and seconds: a move needs 10 px, a flick needs
	/// 20 px before flickThreTime runs out, and a long press needs longThreTime of holding.
	/// </summary>
	private float moveThreDis = 10f;
	private float flickThreDis = 20f;
	private float flickThreTime = 0.15f;
	private float screenHeight;
	private Vector2 startScreenPosition;
	private Vector2 nowScreenPosition;
	private Vector3 startWoldPosition = new Vector3(0f, 0f, 0f);
	private float longThreTime = 0.5f;
	private float aspectBaseHight = 16f;
	private float aspectBaseWidth = 9f;
	private float aspectBase = 9f/16f;
	/// <summary>
	/// Percentage used by ScreenSizeInitialize to shift the camera. 100 means the screen matches
	/// the 9:16 base. It is clamped below at callRateMin and has no upper clamp.
	/// </summary>
	private int callRate = 100;
	private int callRateMin = 75;
	/// <summary>
	/// Result codes set on release: 1 tap, 2 move, 3 long press, 11 to 14 flick by direction, and 0
	/// on every other processed frame.
	/// </summary>
	private int TouchKind;
	private bool TouchStart;
	private bool TouchMove;
	private bool TouchEnd;
	private bool TouchFlick;
	private bool TouchLong;
	private Vector2 TouchDelta = Vector2.zero;
	/// <summary>
	/// Keeps this default in "SelectQuest", where ScreenSizeInitialize is not run.
	/// </summary>
	private float windowAspect = 0.56f;
	
	private void Start ()
	{
		sceneName = Application.loadedLevelName;
		commonController = GameObject.FindWithTag ("CommonCont").GetComponent<CommonController>();
		if (sceneName != "SelectQuest")
		{
			ScreenSizeInitialize();
		}
	}
	
	private void Update()
	{
		if (sceneName != "SelectQuest")
		{
			// Outside "SelectQuest", input also needs inputEnable. While either flag is false, the
			// press fields stay frozen as they were.
			if (commonController.mainReady && commonController.inputEnable)
			{
				InputSelect();
				if (iniFlag)
				{
					iniFlag = false;
				}
			}
		}
		else if (commonController.mainReady)
		{
			InputSelect();
		}
	}
	
	private void ScreenSizeInitialize()
	{
		float BaseScreenAspect = aspectBaseWidth / aspectBaseHight;
		windowAspect = Screen.width / (float)Screen.height;
		// For example, 1125x2436 gives windowAspect 0.4618 and callRate (int)(0.5625*100/0.4618) =
		// 121. A 1:1 screen gives 56, which the check below raises to 75.
		callRate = (int)(BaseScreenAspect * 100 / windowAspect);

		float cameraHeight = aspectBaseHight * Camera.main.orthographicSize;
		if (callRate < callRateMin)
		{
			callRate = callRateMin;
		}

		Vector3 cameraAngle = Camera.main.transform.eulerAngles;

		// The extra height as a fraction of orthographicSize. With callRate 121 it is 0.21*size,
		// with 75 it is -0.25*size, and with 100 it is 0, so the camera does not move.
		float heightOfst = (Camera.main.orthographicSize * callRate / 100f) - Camera.main.orthographicSize;
		// Splits the shift along the camera's up axis using only the x Euler angle. y gets the cos
		// part and z gets the sin part. orthographicSize itself is never changed.
		float zOfst = Mathf.Sin(cameraAngle.x * Mathf.PI/180f) * heightOfst;
		float yOfst = Mathf.Cos(cameraAngle.x * Mathf.PI/180f) * heightOfst;

		Garvevik.Debug.Log("Aspect_Base :" + BaseScreenAspect + "  / Window_Aspect :" + windowAspect +  "  / Rate :" + callRate + "  /  Camera_Height :" + cameraHeight + "  /  Screen_Height :" + Screen.height);
		
		Vector3 cameraPos = Camera.main.transform.position;
		cameraPos.y += yOfst;
		cameraPos.z += zOfst;
		Camera.main.transform.position = cameraPos;
	}
	
	private void InputSelect()
	{
		// Cleared on every processed frame, so a gesture code is visible for exactly one frame.
		TouchKind = 0;
		
		if (Input.GetKeyDown(KeyCode.Mouse0))
		{
			startScreenPosition = GetNowScreenPos();
			TouchEnd = false;
			TouchStart = true;
			TouchFlick = true;
			// Both timers are started by name on press. FlickOff disarms the flick after 0.15 s,
			// and LongOn arms the long press after 0.5 s unless the release stops it first.
			StartCoroutine("FlickOff");
			StartCoroutine("LongOn");
		}
		
		if (Input.GetKey(KeyCode.Mouse0))
		{
			nowScreenPosition = GetNowScreenPos();
			TouchDelta = nowScreenPosition - startScreenPosition;
			float deltaX = Mathf.Abs(TouchDelta[0]);
			float deltaY = Mathf.Abs(TouchDelta[1]);
			// Move detection is skipped during the flick window and after a long press is armed. A
			// finger that stays within 10 px for 0.5 s is therefore reported as a long press even
			// if it moves later.
			if (!TouchFlick && !TouchLong)
			{
				// A held frame at or past moveThreDis (10 px) on either axis counts as a move unless a
				// flick or long press is already flagged.
				if (deltaX >= moveThreDis || deltaY >= moveThreDis)
				{
					TouchMove = true;
				}
				else
				{
					// Zeroing keeps small jitter from reaching GetTouchDelta. The raw delta is
					// kept during the flick window for the flick test at release.
					TouchDelta = Vector2.zero;
				}
			}
		}
		
		// On the frame GetKeyUp is true this is false, so a release is classified one processed
		// frame later. TouchStart makes it fire only once per press.
		if (!Input.GetKeyUp(KeyCode.Mouse0) && !Input.GetKey(KeyCode.Mouse0) && TouchStart)
		{
			//long check
			StopCoroutine("LongOn");
			
			// LongOn is stopped first so it cannot set TouchLong after release. A move takes
			// priority over flick and long press; otherwise a flick beats a long press, which
			// beats a tap.
			if (!TouchMove)
			{
				float deltaX = Mathf.Abs(TouchDelta[0]);
				float deltaY = Mathf.Abs(TouchDelta[1]);

				// A flick needs either axis at or past flickThreDis (20 px); short on both cancels
				// it.
				if (deltaX < flickThreDis && deltaY < flickThreDis)
				{
					TouchFlick = false;
				}

				if (TouchFlick)
				{
					// The larger axis decides the direction. Mouse positions grow rightward and
					// upward, so delta (-30, 5) gives 11 and (4, 25) gives 13. A tie on the two
					// axes falls to the vertical branch.
					if (deltaX > deltaY)
					{
						if (TouchDelta[0] < 0f)
						{
							TouchKind = 11;
						}
						else
						{
							TouchKind = 12;
						}
					}
					else
					{
						if (TouchDelta[1] > 0f)
						{
							TouchKind = 13;
						}
						else
						{
							TouchKind = 14;
						}
					}
				}
				else if (TouchLong)
				{
					TouchKind = 3;
				}
				else
				{						
					TouchKind = 1;
				}
			}
			else
			{
				string dispDelta = "Move :" + TouchDelta;
				TouchKind = 2;
				TouchMove = false;
			}
			// Resets the press so the next mouse-down starts a fresh gesture. TouchEnd stays true
			// until then.
			TouchStart = false;
			TouchEnd = true;
			TouchLong = false;
		}
	}
	
	IEnumerator FlickOff()
	{
		yield return new WaitForSeconds (flickThreTime);
		TouchFlick = false;
	}	
	
	IEnumerator LongOn()
	{
		yield return new WaitForSeconds (longThreTime);
		TouchLong = true;
	}
	
	public float GetWindowAspect()
	{
		return windowAspect;
	}
	
	public int GetTouchKind()
	{
		return TouchKind;
	}
	
	public Vector2 GetTouchDelta()
	{
		return TouchDelta;
	}
	
	public bool GetTouchStart()
	{
		return TouchStart;
	}
	
	public bool GetTouchMove()
	{
		return TouchMove;
	}
	
	public bool GetTouchEnd()
	{
		return TouchEnd;
	}
	
	public bool GetTouchLong()
	{
		return TouchLong;
	}
	
	public Vector2 GetNowScreenPos()
	{
		Vector2 inputPosition = Input.mousePosition;
		return inputPosition;
	}
	
	public Vector2 GetStartScreenPos()
	{
		return startScreenPosition;
	}
	
	/// <summary>
	/// Returns x and y of the screen point on the camera's plane. z is where the view ray through
	/// that point reaches world y = 0. Example: a 45° angle, size 5 and camera (0,10,-10) give topY
	/// 6.464 and topZ -13.536. A point with y 8 gets z 3.072 + 6.464 - 13.536 = -4.
	/// </summary>
	public Vector3 GetNowWorldPos()
	{
		Vector3 cameraPos = Camera.main.transform.position;
		Vector3 cameraAngle = Camera.main.transform.eulerAngles;
		float cameraHeight = Camera.main.orthographicSize;
		Vector3 cameraOfst = new Vector3(0f, 0f, 0f);
		cameraOfst.y = cameraHeight * Mathf.Cos(cameraAngle.x * Mathf.PI/180f);
		cameraOfst.z = cameraHeight * Mathf.Sin(cameraAngle.x * Mathf.PI/180f);
		float cameraTopY = cameraPos.y - cameraOfst.y;
		float cameraTopZ = cameraPos.z - cameraOfst.z;
		
		// nowScreenPosition is refreshed only while the button is held, so after release this
		// returns the last held point.
		Vector3 input = nowScreenPosition;
		Vector3 inputPosition = Camera.main.ScreenToWorldPoint(input);
		Vector3 returnPosition = new Vector3(0f, 0f, 0f);
		returnPosition.x = inputPosition.x;
		returnPosition.y = inputPosition.y;
		float heightOfst = (inputPosition.y - cameraTopY) / (Mathf.Cos(cameraAngle.x * Mathf.PI/180f)); 
		float zOfstB = heightOfst / (Mathf.Sin(cameraAngle.x * Mathf.PI/180f)); 
		float zOfstA = cameraTopY / (Mathf.Tan(cameraAngle.x * Mathf.PI/180f));
		returnPosition.z = zOfstB + zOfstA;
		returnPosition.z += cameraTopZ;		
		
		return returnPosition;
	}
	
	/// <summary>
	/// Same math as GetNowWorldPos, applied to the point recorded on mouse-down.
	/// </summary>
	public Vector3 GetStartWorldPos()
	{
		Vector3 cameraPos = Camera.main.transform.position;
		Vector3 cameraAngle = Camera.main.transform.eulerAngles;
		float cameraHeight = Camera.main.orthographicSize;
		Vector3 cameraOfst = new Vector3(0f, 0f, 0f);
		cameraOfst.y = cameraHeight * Mathf.Cos(cameraAngle.x * Mathf.PI/180f);
		cameraOfst.z = cameraHeight * Mathf.Sin(cameraAngle.x * Mathf.PI/180f);
		float cameraTopY = cameraPos.y - cameraOfst.y;
		float cameraTopZ = cameraPos.z - cameraOfst.z;
		
		Vector3 input = startScreenPosition;
		Vector3 inputPosition = Camera.main.ScreenToWorldPoint(input);
		Vector3 returnPosition = new Vector3(0f, 0f, 0f);
		returnPosition.x = inputPosition.x;
		returnPosition.y = inputPosition.y;
		float heightOfst = (inputPosition.y - cameraTopY) / (Mathf.Cos(cameraAngle.x * Mathf.PI/180f)); 
		float zOfstB = heightOfst / (Mathf.Sin(cameraAngle.x * Mathf.PI/180f)); 
		float zOfstA = cameraTopY / (Mathf.Tan(cameraAngle.x * Mathf.PI/180f));
		returnPosition.z = zOfstB + zOfstA;
		returnPosition.z += cameraTopZ;	
		
		return returnPosition;
	}
}
