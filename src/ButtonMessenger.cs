/*
 * Relays a configured message to a target object, or to it and everything under it, when a press,
 * release, click or enable event matches the chosen trigger. OnEnable, OnPress and OnClick each
 * check the trigger and either call Send at once or schedule it by name through Invoke after
 * sendDelay seconds. Send turns the stored text value into the chosen type and delivers it with
 * SendMessage without requiring a receiver. OnPress also plays a shared tap effect on press,
 * separately from the trigger check.
 */
using UnityEngine;

/// <summary>
/// Simple button messenger. Sends the specified message when the button is pressed.
/// </summary>
public class ButtonMessenger : MonoBehaviour
{
	public GameObject target;
	public string functionName;
	/// <summary>
	/// Only the value 1 enables the tap effect in OnPress; any other value suppresses it.
	/// </summary>
	public int buttonTapEffect = 1;
	
	public enum Trigger
	{
		OnClick,
		OnPress,
		OnRelease,
		OnAwake,
	}
	
	public enum ValueType
	{
		String,
		Int,
		Float,
		Bool,
	}
	
	public string sendValue;
	public ValueType valueType;
	public Trigger trigger;
	public bool includeChildren;
	public float sendDelay;
	
	void OnEnable ()
	{
		if (enabled && trigger == Trigger.OnAwake)
		{
			// Invoke looks the method up by the string "Send", so renaming Send silently breaks
			// every delayed path; a delay of zero or less sends in the same frame.
			if (sendDelay > 0f)
				Invoke("Send", sendDelay);
			else
				Send();
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			// && binds tighter than ||, so this reads as (pressed and trigger is OnPress) or
			// (released and trigger is OnRelease).
			if (isPressed && trigger == Trigger.OnPress ||
				!isPressed && trigger == Trigger.OnRelease)
			{
				if (sendDelay > 0f)
					Invoke("Send", sendDelay);
				else
					Send();
			}
			//ボタンを押した時のタップエフェクト
			if(isPressed && CommonController.Instance.tapEffect != null && buttonTapEffect == 1){
				CommonController.Instance.tapEffect.pushButton();
			}
		}
	}

	void OnClick ()
	{
		if (enabled && trigger == Trigger.OnClick)
		{
			if (sendDelay > 0f)
				Invoke("Send", sendDelay);
			else
				Send();
		}
	}

	public void Send ()
	{
		// With no function name the whole send is a no-op, and the target is not defaulted.
		if ( string.IsNullOrEmpty(functionName) ) return;
		
		// The fallback is written back to the field, so later sends keep targeting this object.
		if (target == null) target = gameObject;
		
		
		if (valueType == ValueType.String)
		{
			if ( includeChildren )
			{
				// GetComponentsInChildren includes the target's own Transform, so the target
				// receives the message as well as its active descendants.
				Transform[] cildren = target.GetComponentsInChildren<Transform>();
				
				for ( int i=0, cnt = cildren.Length; i<cnt; ++i )
				{
					Transform t = cildren[i];
					
					t.gameObject.SendMessage(functionName, sendValue, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
				target.SendMessage(functionName, sendValue, SendMessageOptions.DontRequireReceiver);
				
		}
		else if (valueType == ValueType.Int)
		{
			// Convert.ToInt32 returns 0 for a null string and throws on non-numeric text, which
			// aborts this send.
			int num = System.Convert.ToInt32(sendValue);
			
			if ( includeChildren )
			{
				Transform[] cildren = target.GetComponentsInChildren<Transform>();
				
				for ( int i=0, cnt = cildren.Length; i<cnt; ++i )
				{
					Transform t = cildren[i];
					
					t.gameObject.SendMessage(functionName, num, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
				target.SendMessage(functionName, num, SendMessageOptions.DontRequireReceiver);
		}
		else if (valueType == ValueType.Float)
		{
			// Parsed with the invariant number format, as the value is authored with a dot.
			float num = System.Convert.ToSingle(sendValue, System.Globalization.CultureInfo.InvariantCulture);
			
			if ( includeChildren )
			{
				Transform[] cildren = target.GetComponentsInChildren<Transform>();
				
				for ( int i=0, cnt = cildren.Length; i<cnt; ++i )
				{
					Transform t = cildren[i];
					
					t.gameObject.SendMessage(functionName, num, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
				target.SendMessage(functionName, num, SendMessageOptions.DontRequireReceiver);

		}
		else if (valueType == ValueType.Bool)
		{
			bool bValue = true;
			// Only null, empty or exactly lowercase "false" gives false; "False" or "0" both give
			// true.
			if(string.IsNullOrEmpty(sendValue) || sendValue == "false"){
				bValue = false;
			}
			
			if ( includeChildren )
			{
				Transform[] cildren = target.GetComponentsInChildren<Transform>();
				
				for ( int i=0, cnt = cildren.Length; i<cnt; ++i )
				{
					Transform t = cildren[i];
					
					t.gameObject.SendMessage(functionName, bValue, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
				target.SendMessage(functionName, bValue, SendMessageOptions.DontRequireReceiver);

		}
	}
	
	
	/// <summary>
	/// Send reads sendValue when it runs, so a value set here also reaches sends already scheduled
	/// by Invoke.
	/// </summary>
	public void SetValue ( string value )
	{
		sendValue = value;
	}
	
	
	
}
