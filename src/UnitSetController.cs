/*
 * Builds the party window once CommonController's data is ready, then keeps its icons in step with
 * unitSet.set0. The DragDropUnit icons report presses, drags and drops back to this class, and
 * each edit to set0 ends in SetChanged. SetChanged raises the save flag, calls SaveCheck, redraws
 * the icons and plays a sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Party window ("UIRoot/UnitWindow", window 4). The pool under MainGrid holds an icon per owned unit,
/// named "Unit" + Id; the slots are "SetArea/Base0" to "Base4", each holding its icon "SetUnit" + slot.
/// Every change is written to unitSet.set0 and saved at once.
/// </summary>
public class UnitSetController : MonoBehaviour {

	/// <summary>
	/// Set only at the end of initializeWindow; until then setIcons is null, and every edit method
	/// reaches RefreshIcons, which reads it.
	/// </summary>
	public	bool			ready = false;
	//ステータス表示モード（ドラッグ不可、タップでステータス）
	public	bool			statusActive = false;
	//チュートリアル用：タップでステータスを開く
	public	bool			enableStatus = false;
	public	Transform		DragandDropRoot;
	public	UIGrid			MainGrid;
	//ユニットアイコン（スプライトとコライダー）
	public	GameObject		UnitIconPrefab;

	[SerializeField]
	private	UnitStatusController	unitStatusController;
	[SerializeField]
	private	SelectQuestController	selectQuestController;

	/// <summary>
	/// One icon per set0 slot, at the same index.
	/// </summary>
	private	DragDropUnit[]		setIcons;
	private	List<DragDropUnit>	mainIcons = new List<DragDropUnit>();
	//押したままドラッグしていないアイコン
	private	int					pressedId = 0;

	void Start()
	{
		StartCoroutine(initializeWindow());
	}

	IEnumerator initializeWindow()
	{
		// Waits one frame at a time, because unitList and unitSet, read below, come from
		// CommonController.
		while (!SingletonMonoBehaviour<CommonController>.Instance.commonReady) { yield return 0; }

		foreach(GameDataList.UnitData unit in SingletonMonoBehaviour<CommonController>.Instance.unitList.unitData) {
			// Pool icons get 99 as ActiveChildNo, and slot icons get their slot index.
			mainIcons.Add(CreateIcon(MainGrid.gameObject, "Unit" + unit.Id, unit.Id, 99));
		}
		// The slot count follows set0's length, so SetArea needs a child Base0 up to Base(n-1) for
		// each slot.
		setIcons = new DragDropUnit[SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0.Length];
		for(int i = 0; i < setIcons.Length; i++) {
			// Starts with IdNo 0; RefreshIcons then either gives it the set unit or hides it.
			setIcons[i] = CreateIcon(transform.FindChild("SetArea/Base" + i).gameObject, "SetUnit" + i, 0, i);
		}
		RefreshIcons();
		// Runs once, after every pool icon has been added.
		MainGrid.Reposition();
		ready = true;
	}

	private DragDropUnit CreateIcon(GameObject parent, string iconName, int IdNo, int childNo)
	{
		GameObject icon = NGUITools.AddChild(parent, UnitIconPrefab);
		icon.name = iconName;
		DragDropUnit dragUnit = icon.AddComponent<DragDropUnit>();
		dragUnit.IdNo = IdNo;
		dragUnit.ActiveChildNo = childNo;
		dragUnit.unitSetController = this;
		dragUnit.cloneOnDrag = true;
		icon.GetComponent<UISprite>().spriteName = "playerIcon" + IdNo;
		return dragUnit;
	}

	/// <summary>
	/// Slot icons show set0; a pool icon whose unit is set is grayed and cannot be dragged.
	/// </summary>
	private void RefreshIcons()
	{
		int[] set0 = SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0;
		for(int i = 0; i < setIcons.Length; i++) {
			// A value above 0 is a unit Id; 0 marks an empty slot, and its icon is hidden.
			if(set0[i] > 0) {
				setIcons[i].IdNo = set0[i];
				setIcons[i].GetComponent<UISprite>().spriteName = "playerIcon" + set0[i];
				NGUITools.SetActive(setIcons[i].gameObject, true);
			} else {
				NGUITools.SetActive(setIcons[i].gameObject, false);
			}
		}
		foreach(DragDropUnit icon in mainIcons) {
			bool inSet = false;
			for(int i = 0; i < set0.Length; i++) {
				// With set0 {3,0,5,0,0}, the pool icons Unit3 and Unit5 are grayed and made
				// inactive, and every other pool icon gets activeColor.
				if(set0[i] == icon.IdNo) {
					inSet = true;
					break;
				}
			}
			icon.ChangeActive(!inSet);
			if(inSet) {
				icon.GetComponent<UISprite>().color = SingletonMonoBehaviour<CommonController>.Instance.GrayColor;
			} else {
				icon.GetComponent<UISprite>().color = SingletonMonoBehaviour<CommonController>.Instance.activeColor;
			}
		}
	}

	//フッターのパーティーボタンから
	public void WindowOpen(int openNumber)
	{
		if(selectQuestController == null) {
			selectQuestController = GameObject.FindWithTag("MainCont").GetComponent<SelectQuestController>();
		}
		selectQuestController.WindowChange(openNumber.ToString());
	}

	//ステータス表示モードの切り替えボタン
	public void StatusToggle()
	{
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		statusActive = !statusActive;
	}

	public void DeleteALLDragItem()
	{
		foreach(Transform child in DragandDropRoot) {
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// state: 0 drop, 1 press, 2 drag start, 3 release. A press released without a drag opens the
	/// unit's status while statusActive or enableStatus.
	/// </summary>
	public void ChangeState(int state, int IdNo)
	{
		// Pressing 7 and then releasing 7 opens the status for unit 7; pressing 7, starting a drag
		// (2) and then releasing clears pressedId first, so nothing opens.
		if(state == 1) {
			pressedId = IdNo;
		} else if(state == 3) {
			if(pressedId == IdNo && (statusActive || enableStatus)) {
				OpenStatus(IdNo);
			}
			pressedId = 0;
		} else {
			pressedId = 0;
		}
	}

	private void OpenStatus(int IdNo)
	{
		if(unitStatusController == null) {
			unitStatusController = GameObject.Find("UIRoot/UnitStatusWindow").GetComponent<UnitStatusController>();
		}
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_tap1");
		unitStatusController.ListSetUP(IdNo, true);
		unitStatusController.WindowOpen(5);
	}

	//プールからセット枠へ（slotは枠番号の文字列）
	public void SetActiveArea(string slot, int IdNo)
	{
		// Text that does not parse, or a slot outside set0, is ignored without saving.
		int slotNo = SlotNumber(slot);
		if(slotNo < 0) {
			return;
		}
		SetUnit(slotNo, IdNo);
	}

	//セット枠からセット枠へ（入れ替え）
	public void ChangeSetToSet(int fromSlot, string targetName, bool toSetSlot)
	{
		int toSlot;
		if(toSetSlot) {
			// "SetUnit2" or "Base2" both give slot 2. A drop onto the slot it came from does
			// nothing.
			toSlot = SlotNumber(targetName.Replace("SetUnit", string.Empty));
		} else {
			toSlot = SlotNumber(targetName.Replace("Base", string.Empty));
		}
		if(toSlot < 0 || toSlot == fromSlot) {
			return;
		}
		int[] set0 = SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0;
		// With set0 {3,5,0,0,0}, a move from 0 to 2 gives {0,5,3,0,0}, because an empty slot swaps
		// like a unit.
		int temp = set0[toSlot];
		set0[toSlot] = set0[fromSlot];
		set0[fromSlot] = temp;
		SetChanged();
	}

	//セット枠からプールのアイコンへ（そのユニットと入れ替え）
	public void ChangeSetToMain(int fromSlot, string targetName)
	{
		int IdNo;
		// "Unit12" gives 12. A name that does not parse, or that gives 0 or less, is ignored.
		if(!int.TryParse(targetName.Replace("Unit", string.Empty), out IdNo) || IdNo <= 0) {
			return;
		}
		SetUnit(fromSlot, IdNo);
	}

	//セット枠から外す
	public void UnSetArea(int slot)
	{
		// slot is not range-checked here, so it has to be a valid index into set0.
		SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0[slot] = 0;
		SetChanged();
	}

	/// <summary>
	/// A unit already in another slot trades places with the slot's unit, so no unit is in two slots.
	/// </summary>
	private void SetUnit(int slot, int IdNo)
	{
		int[] set0 = SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0;
		// With set0 {3,5,0,0,0}, SetUnit(1,3) first gives slot 0 the 5 that slot 1 held, then puts
		// 3 into slot 1, giving {5,3,0,0,0}. If the unit was in no slot, the unit it replaces goes
		// back to the pool.
		for(int i = 0; i < set0.Length; i++) {
			if(i != slot && set0[i] == IdNo) {
				set0[i] = set0[slot];
			}
		}
		set0[slot] = IdNo;
		SetChanged();
	}

	private void SetChanged()
	{
		SingletonMonoBehaviour<CommonController>.Instance.saveUnitSet = true;
		SingletonMonoBehaviour<CommonController>.Instance.SaveCheck(true);
		// Runs after set0 has changed, so the gray pool icons match the new party.
		RefreshIcons();
		SingletonMonoBehaviour<CommonController>.Instance.soundEffectController.CommonSePlay("se_char_set1");
	}

	//枠番号、範囲外なら-1
	private int SlotNumber(string value)
	{
		int slotNo;
		// With five slots, "5", "-1" and "a" all give -1.
		if(!int.TryParse(value, out slotNo) || slotNo < 0 || slotNo >= SingletonMonoBehaviour<CommonController>.Instance.unitSet.set0.Length) {
			return -1;
		}
		return slotNo;
	}
}
