/*
 * Extends NGUI's drag-and-drop item for unit slots and reports each phase to a UnitSetController
 * found by path on first use. Press, release, drag start and drop call ChangeState with 1, 3, 2
 * and 0. On drop, ActiveChildNo and the prefix of the target object's name decide which controller
 * method moves or removes the unit. With cloneOnDrag set, drag start spawns a copy under the same
 * parent and hands the touch to it, and leftover drag items are cleared on press and on drop.
 */
using UnityEngine;

public class DragDropUnit : UIDragDropItem {
	
	public		int				IdNo;
	public		UnitSetController	unitSetController;
	/// <summary>
	/// The default 99 takes the 5-or-above branch of OnDragDropRelease; values below 5 are passed
	/// as the first argument of ChangeSetToSet, ChangeSetToMain or UnSetArea.
	/// </summary>
	public		int				ActiveChildNo = 99;
	public		bool			isActive = true;
	/// <summary>
	/// Sprite depth given to the drag copy in OnDragStart.
	/// </summary>
	public		int				cloneDepth = 599;
	
	void OnPress(bool isPressed)
	{
		if(unitSetController == null)
		{
			unitSetController = GameObject.Find("UIRoot/UnitWindow").GetComponent<UnitSetController>();
		}
		
		// Nothing happens on press until the controller reports ready and cloneOnDrag is set.
		if(unitSetController.ready && cloneOnDrag)
		{
			if(unitSetController.DragandDropRoot.childCount > 0)
			{
				unitSetController.DeleteALLDragItem();
			}
			
			if (isPressed)
			{
				unitSetController.ChangeState(1,IdNo);
				// Recorded for the PressAndHold check in OnDragStart.
				mPressTime = RealTime.time;
			}
			else
			{
				unitSetController.ChangeState(3,IdNo);
			}
			
			Garvevik.Debug.Log("ispressed : " + isPressed);
		}
	}
	
	protected override void OnDragDropRelease (GameObject target)
	{
		Garvevik.Debug.Log ("OnDragDropRelease" + target);
		
		if(unitSetController == null){
			unitSetController = GameObject.Find("UIRoot/UnitWindow").GetComponent<UnitSetController>();
		}
		unitSetController.ChangeState(0,IdNo);
		
		if (target != null){
			
			// Returns before the drag-item cleanup at the end of this method.
			if(unitSetController.statusActive){
				return;}
			
			Transform targetTrans = target.transform;
			string targetName = target.name;
			bool effectPlay = true;
			
			Garvevik.Debug.Log(targetName);
			
			if(ActiveChildNo >= 5){
				// Baseからセットへ
				if(targetName.StartsWith("Base")){
					// Passes the part of the name after the prefix, so a target named Base3 gives
					// "3".
					unitSetController.SetActiveArea(targetName.Replace("Base",string.Empty),IdNo);
				}
				// Setからセットへ
				else if(targetName.StartsWith("SetUnit")){
					unitSetController.SetActiveArea(targetName.Replace("SetUnit",string.Empty),IdNo);
				}
				// Mainからセットへ
				else
				{
					// An unrecognized target only plays a sound and skips the tap effect.
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_char_set1");
					effectPlay = false;
				}
				
			}else if(ActiveChildNo < 5){
				// アクティブからセット枠へ
				if(targetName.StartsWith("SetUnit")){
					unitSetController.ChangeSetToSet(ActiveChildNo,targetName,true);
				}
				// アクティブからベースへ
				else if(targetName.StartsWith("Base")){
					unitSetController.ChangeSetToSet(ActiveChildNo,targetName,false);
				}
				// アクティブからメインへ
				else if(targetName.StartsWith("Unit")){
					unitSetController.ChangeSetToMain(ActiveChildNo,targetName);
				}
				// アクティブから外部
				else if(targetName.StartsWith("MainContainer")){
					unitSetController.UnSetArea(ActiveChildNo);
				}
				else
				{
					SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_char_set1");
					effectPlay = false;
				}			
				
			}
			else{
				unitSetController.MainGrid.Reposition();
				effectPlay = false;
			}
			
			if(effectPlay && SingletonMonoBehaviour<CommonController>.Instance.tapEffect != null)
			{
				SingletonMonoBehaviour<CommonController>.Instance.tapEffect.pushButton();
			}
		}
		if (cloneOnDrag){
			unitSetController.DeleteALLDragItem();
		}
	}
	
	void OnDragStart()
	{
		// Same start guards as a stock drag item, with an added stop while
		// unitSetController.statusActive is true.
		if (!enabled || mTouchID != int.MinValue || unitSetController.statusActive) return;
		
		
		if (restriction != UIDragDropItem.Restriction.None)
		{
			if (restriction == UIDragDropItem.Restriction.Horizontal)
			{
				Vector2 totalDelta = UICamera.currentTouch.totalDelta;
				if (Mathf.Abs(totalDelta.x) < Mathf.Abs(totalDelta.y)) return;
			}
			else if (restriction == UIDragDropItem.Restriction.Vertical)
			{
				Vector2 totalDelta = UICamera.currentTouch.totalDelta;
				if (Mathf.Abs(totalDelta.x) > Mathf.Abs(totalDelta.y)) return;
			}
			else if (restriction == Restriction.PressAndHold)
			{
				// With PressAndHold, dragging starts only after pressAndHoldDelay seconds have
				// passed since mPressTime was set in OnPress.
				if (mPressTime + pressAndHoldDelay > RealTime.time) return;
			}
		}
		
		
		if (cloneOnDrag)
		{
			unitSetController.DeleteALLDragItem();
			
			// Create the assets for the dragged object
			GameObject clone = NGUITools.AddChild(transform.parent.gameObject,gameObject);
			clone.transform.localPosition = transform.localPosition;
			clone.transform.localRotation = transform.localRotation;
			clone.transform.localScale    = transform.localScale;
			if(clone.transform.childCount > 0){
				// Children of the copy are hidden, so only its sprite follows the touch.
				NGUITools.SetActiveChildren(clone, false);
			}
			clone.GetComponent<UISprite>().depth = cloneDepth;
			
			// Resume the drag event
			UICamera.currentTouch.dragged = clone;
			
			DragDropUnit temp = clone.GetComponent<DragDropUnit>();
			// Start and OnDragDropStart are called on the copy at once, so it is set up in this
			// frame instead of waiting for Unity to call Start.
			temp.Start();
			temp.OnDragDropStart();
			
		}
		else
		{
			OnDragDropStart();
		}
		
		unitSetController.ChangeState(2,IdNo);
	}
	
	public void ChangeActive(bool enable){
		if(enable){
			isActive = true;
			// With the collider off, this item receives no touches.
			collider.enabled = true;
		} else {
			isActive = false;
			collider.enabled = false;
		}		
	}
}
