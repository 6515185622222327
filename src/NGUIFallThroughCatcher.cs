using UnityEngine;

/// <summary>
/// While enabled, registers itself as NGUI's fallThrough object so it receives input events that no
/// other collider handled, and records the last kind of event in state.
/// </summary>
public class NGUIFallThroughCatcher : MonoBehaviour {
	public Vector2 position;					//!< Inputされた座標
	public State state = State.Wait;			//!< Inputされた状態

	/// <summary>
	/// UIが触れられた際の状態
	/// </summary>
	public enum State {
		Wait         = 0,	//!< 待機中
    	TouchStart   = 1,	//!< 押下開始
    	TouchEnd     = 2,	//!< 押下終了
    	DoubleClick  = 3,	//!< ダブルクリック
    	Drag         = 4,	//!< ドラッグ
    	Drop         = 5,	//!< ドロップ
    	Scroll       = 6,	//!< スクロール
    	TextInput    = 7	//!< テキスト入力
	}	// State

	void OnEnable() {
		// There is only one fallThrough slot, so enabling this replaces any earlier catcher and
		// disabling it clears the slot even if another object had claimed it.
		UICamera.fallThrough = gameObject;
	}	// OnEnable

	void OnDisable() {
		UICamera.fallThrough = null;
	}	// OnDisable

	void OnHover(bool isOver) {
	}	// OnHover

	void OnPress(bool pressed) {
		if(pressed) {
			state = State.TouchStart;
		}	// if 
		else {
			// Once set, state stays unchanged until stateWait() resets it to Wait, so callers need
			// to reset it after reading.
			state = State.TouchEnd;
		}	// else 
	}	// OnPress

	void OnClick() {
	}	// OnClick

	void OnDoubleClick() {
		state = State.DoubleClick;
	}	// OnDoubleClick

	void OnSelect(bool selected) {
	}	// OnSelect

	void OnDragStart() {
	}	// OnDragStart

	void OnDragEnd() {
	}	// OnDragEnd

	void OnDrag(Vector2 delta) {
		state = State.Drag;
	}	// OnDrag

	void OnDrop(GameObject go) {
		state = State.Drop;
	}	// OnDrop

	void OnInput(string text) {
		state = State.TextInput;
	}	// OnInput

	void OnSubmit() {
	}	// OnSubmit

	void OnScroll(float delta) {
		state = State.Scroll;
	}	// OnScroll

	public void stateWait() {
		state = State.Wait;
	}	// stateWait

	public string get_state() {
		return state.ToString();
	}	// get_state

	public Vector2 get_position() {
		// currentTouch is only set while NGUI is dispatching an event, so outside that this
		// returns zero.
		if(UICamera.currentTouch != null)
			return UICamera.currentTouch.pos;
		else
			return Vector2.zero;
	}	// get_position
}	// NGUIFallThroughCatcher
