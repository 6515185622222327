/*
 * Shows a simple window while this object is pressed and hides it on release, passing its
 * position, sendNumber and, when kind is 1, a sprite name that starts with "typeIcon" (otherwise
 * an empty string).
 */
using UnityEngine;

public class PopUPSimpleWindow : MonoBehaviour {
	
	[SerializeField]private int		sendNumber;
	[SerializeField]private int		kind;

	private UISprite IconSprite;

	void OnPress(bool isPressed){
		
		if(this.enabled){
			
			if(isPressed){
				string setText = string.Empty;
				if(kind == 1){
					if(IconSprite == null){
						IconSprite = this.gameObject.GetComponent<UISprite>();
					}
					if(IconSprite.spriteName.StartsWith("typeIcon")){
						setText = IconSprite.spriteName;
					}
				}
				SingletonMonoBehaviour<CommonController>.Instance.windowController.showSimpleWindow(this.transform.position, sendNumber, setText);
			}else{
				SingletonMonoBehaviour<CommonController>.Instance.windowController.hideSimpleWindow();
			}
		}
	}
}
