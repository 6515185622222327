/*
 * Toggles value on one chosen NGUI event, tints the sprite with CommonController's gray or active
 * color, and, when useMessenger is set, passes "true" or an empty string to ButtonMessenger.
 */
using UnityEngine;

public class ToggleColor : MonoBehaviour {
	public enum Trigger{
		OnClick,
		OnPress,
		OnRelease,
		OnAwake
	}
	
	public Trigger trigger;
	public bool value;
	public UISprite uiSprite;
	public ButtonMessenger buttonMessenger;
	public bool ready;
	public bool useMessenger = true;

	// Use this for initialization
	private void Awake () {
		ready = false;
		if(uiSprite == null){
			uiSprite = gameObject.GetComponent<UISprite>();
		}
		if(useMessenger && buttonMessenger == null){
			buttonMessenger = gameObject.GetComponent<ButtonMessenger>();
		}
		ready = true;
	}

	private void OnEnable(){
		// The OnAwake choice fires on every enable, not only the first.
		if(this.enabled && trigger == Trigger.OnAwake) ChangeValue();
	}

	private void OnPress(bool isPressed){
		if(this.enabled){
			if(isPressed && trigger == Trigger.OnPress){
				ChangeValue();
			}
			if(!isPressed && trigger == Trigger.OnRelease){
				ChangeValue();
			}
		}
	}

	void OnClick(){
		if(this.enabled && trigger == Trigger.OnClick) ChangeValue();
	}

	private void ChangeValue(){
		// The message carries the value from before the flip: when value was true, the sprite
		// turns gray, "true" is sent, and value becomes false.
		if(value){
			uiSprite.color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
			if(useMessenger) buttonMessenger.SetValue("true");
			value = false;
		} else {
			uiSprite.color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
			if(useMessenger) buttonMessenger.SetValue("");
			value = true;
		}
	}
}
