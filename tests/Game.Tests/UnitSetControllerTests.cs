/*
 * Builds a CommonController that already holds units 6 and 7 and the slot set {1,2,3,0,0}. It then
 * adds a UnitWindow under UIRoot whose UnitSetController builds pool icons in MainGrid and slot
 * icons under SetArea during two steps. Drops are sent as OnDragDropRelease with a new object
 * named like the target. The tests read the slot set, the stored UnitSet, which icons are active
 * and the saveUnitSet flag.
 */
using UnityEngine;
using Xunit;

// The party window's formation rules, driven through DragDropUnit's drop handling as NGUI calls it.
public class UnitSetControllerTests : EngineTest
{
	CommonController common;
	UnitSetController window;

	public UnitSetControllerTests()
	{
		GameObject commonObj = new GameObject("CommonController");
		common = commonObj.AddComponent<CommonController>();
		// Its own start-up (data loading) is not under test: the loaded data is given here.
		common.enabled = false;
		common.soundEffectController = commonObj.AddComponent<SoundEffectController>();
		// Read from the object rather than added; the save test loads the stored UnitSet through
		// it.
		common.dataManager = commonObj.GetComponent<DataManager>();
		common.unitList = new GameDataList.UnitList();
		for (int id = 6; id <= 7; id++) common.unitList.unitData.Add(new GameDataList.UnitData() { Id = id });
		common.unitSet = new GameDataList.UnitSet();
		// A zero marks an empty slot, whose icon stays hidden.
		common.unitSet.set0 = new int[] { 1, 2, 3, 0, 0 };
		common.commonReady = true;

		GameObject root = new GameObject("UIRoot");
		GameObject unitWindow = new GameObject("UnitWindow");
		unitWindow.transform.parent = root.transform;
		window = unitWindow.AddComponent<UnitSetController>();
		window.MainGrid = Child(unitWindow, "MainGrid").AddComponent<UIGrid>();
		window.DragandDropRoot = Child(unitWindow, "DragandDropRoot").transform;
		window.UnitIconPrefab = new GameObject("UnitIcon");
		// Two steps let the window build its icons before the tests look them up.
		Host.Step();
		Host.Step();
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	DragDropUnit Slot(int slot)
	{
		// Slot icons live at SetArea/BaseN/SetUnitN under the window.
		return window.transform.Find("SetArea/Base" + slot + "/SetUnit" + slot).GetComponent<DragDropUnit>();
	}

	DragDropUnit Pool(int id)
	{
		return window.MainGrid.transform.Find("Unit" + id).GetComponent<DragDropUnit>();
	}

	void Drop(DragDropUnit icon, string targetName)
	{
		// The drop handling is given a new object that carries only the target's name.
		icon.SendMessage("OnDragDropRelease", new GameObject(targetName));
	}

	[Fact]
	public void PoolUnitDroppedOnSlotIsSetAndSaved()
	{
		Assert.True(window.ready);
		Assert.Equal(7, window.MainGrid.transform.childCount);
		Assert.False(Slot(4).gameObject.activeSelf);
		Assert.True(Pool(6).isActive);
		common.saveUnitSet = false;

		Drop(Pool(6), "Base4");

		Assert.Equal(new int[] { 1, 2, 3, 0, 6 }, common.unitSet.set0);
		// Saved at once, as the other windows save theirs: the stored slot holds the change.
		Assert.Equal(new int[] { 1, 2, 3, 0, 6 }, common.dataManager.DataLoad(new GameDataList.UnitSet()).set0);
		Assert.True(Slot(4).gameObject.activeSelf);
		Assert.Equal(6, Slot(4).IdNo);
		Assert.False(Pool(6).isActive);
	}

	[Fact]
	public void SlotUnitsSwapOrMoveBetweenSlots()
	{
		// Dropped on another slot's unit, the two units swap (1 and 3). Dropped on an empty base,
		// the unit moves there, leaving 0 behind and hiding the old slot icon.
		Drop(Slot(0), "SetUnit2");
		Assert.Equal(new int[] { 3, 2, 1, 0, 0 }, common.unitSet.set0);
		Drop(Slot(1), "Base4");
		Assert.Equal(new int[] { 3, 0, 1, 0, 2 }, common.unitSet.set0);
		Assert.False(Slot(1).gameObject.activeSelf);
	}

	[Fact]
	public void SlotUnitDroppedOnPoolIsRemovedOrExchanged()
	{
		// Dropped on the container, the unit leaves its slot and its pool icon becomes active
		// again. Dropped on a pool unit, the slot takes that unit and unit 1 returns to the pool.
		Drop(Slot(2), "MainContainer");
		Assert.Equal(new int[] { 1, 2, 0, 0, 0 }, common.unitSet.set0);
		Assert.True(Pool(3).isActive);
		Drop(Slot(0), "Unit6");
		Assert.Equal(new int[] { 6, 2, 0, 0, 0 }, common.unitSet.set0);
		Assert.True(Pool(1).isActive);
	}

	[Fact]
	public void UnitIsNeverInTwoSlots()
	{
		// Unit 2 already sits in slot 1: setting it into slot 4 moves it there.
		window.SetActiveArea("4", 2);
		Assert.Equal(new int[] { 1, 0, 3, 0, 2 }, common.unitSet.set0);
		// Exchanging slot 0 for a unit set elsewhere trades the two slots.
		window.ChangeSetToMain(0, "Unit3");
		Assert.Equal(new int[] { 3, 0, 1, 0, 2 }, common.unitSet.set0);
	}

	[Fact]
	public void DropOutsideTheSlotsChangesNothing()
	{
		common.saveUnitSet = false;
		// Drops from pool onto pool and from a slot onto a base that does not exist are ignored,
		// and no save is flagged.
		Drop(Pool(6), "Unit7");
		Drop(Slot(0), "Base9");
		Assert.Equal(new int[] { 1, 2, 3, 0, 0 }, common.unitSet.set0);
		Assert.False(common.saveUnitSet);
	}
}
