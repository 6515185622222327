// Stands in for NGUI's layout and input controls: UIGrid, UIScrollView, UICenterOnChild, UISlider, UIInput, UIPopupList, UIDragDropItem.
using UnityEngine;

// Lays its active children out in one row of 200-unit cells, in child order.
public class UIGrid : MonoBehaviour
{
	public bool animateSmoothly = false;

	public void Reposition()
	{
		int x = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(200f * x, 0f, child.localPosition.z);
			++x;
		}
	}
}

// The view's position is its transform's; there is no drag physics, so no momentum and no spring.
public class UIScrollView : MonoBehaviour
{
	Vector3 mStart;

	public Vector3 currentMomentum {
		get { return Vector3.zero; }
	}

	void Awake()
	{
		mStart = transform.localPosition;
	}

	public void ResetPosition()
	{
		transform.localPosition = mStart;
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition = transform.localPosition + relative;
	}

	// A wheel or arrow scroll only adds momentum, which is not simulated.
	public void Scroll(float delta)
	{
	}

	// Scroll bars follow the view: there are none.
	public void UpdatePosition()
	{
	}

	public void DisableSpring()
	{
	}
}

// Moves the scroll view above it so that the target sits where the view's content starts.
public class UICenterOnChild : MonoBehaviour
{
	public void CenterOn(Transform target)
	{
		UIScrollView sv = GetComponentInParent<UIScrollView>();
		if (target == null || sv == null) return;
		Vector3 offset = Vector3.zero;
		for (Transform t = target; t != null && t != sv.transform; t = t.parent) offset = offset + t.localPosition;
		sv.ResetPosition();
		sv.MoveRelative(new Vector3(-offset.x, -offset.y, 0f));
	}
}

// A change of value is sent to the scene's receiver as OnSliderChange with the new value.
public class UISlider : MonoBehaviour
{
	public Transform thumb;
	[HideInInspector] public GameObject eventReceiver;
	float mValue = 0f;

	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			if (eventReceiver != null) eventReceiver.SendMessage("OnSliderChange", mValue, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIInput : MonoBehaviour
{
	string mValue = "";

	// The label that shows what is typed: the one on this object or under it.
	public string value {
		get { return mValue; }
		set {
			mValue = (value == null) ? "" : value;
			UILabel label = GetComponentInChildren<UILabel>();
			if (label == null) label = GetComponent<UILabel>();
			label.text = mValue;
		}
	}
}

public class UIPopupList : MonoBehaviour
{
	public string value = "";
}

// A drag begins with OnDragDropStart, follows OnDrag and ends on OnDragEnd, which releases it over nothing (no pointer hovers here).
public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction { None, Horizontal, Vertical, PressAndHold }

	public Restriction restriction = Restriction.None;
	public bool cloneOnDrag = false;
	public float pressAndHoldDelay = 1f;
	protected int mTouchID = int.MinValue;
	protected float mPressTime = 0f;

	// Nothing to cache: the stand-in has no collider or button to look up.
	protected virtual void Start()
	{
	}

	protected virtual void OnDragDropStart()
	{
		mTouchID = 0;
	}

	void OnDrag(Vector2 delta)
	{
		if (mTouchID == int.MinValue) return;
		transform.localPosition = transform.localPosition + new Vector3(delta.x, delta.y, 0f);
	}

	void OnDragEnd()
	{
		if (mTouchID == int.MinValue) return;
		OnDragDropRelease(null);
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mTouchID = int.MinValue;
		if (cloneOnDrag) Destroy(gameObject);
	}
}
