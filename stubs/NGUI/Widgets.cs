// Stands in for NGUI's widgets and panels: UIWidget, UILabel, UISprite, UITexture, UIPanel, UIDrawCall, UIRoot.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { Left, Center }

	public Color color = new Color(1f, 1f, 1f, 1f);
	public Pivot pivot = Pivot.Center;
	public int depth = 0;
	int mWidth = 100;
	int mHeight = 100;

	public float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	public Vector2 localSize {
		get { return new Vector2(mWidth, mHeight); }
	}

	public void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
	}
}

public class UILabel : UIWidget
{
	string mText = "";

	public string text {
		get { return mText; }
		set { mText = value == null ? "" : value; }
	}
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Shader shader;
}

public class UIDrawCall
{
	public enum Clipping { None, SoftClip }
}

public class UIPanel : MonoBehaviour
{
	public int depth = 0;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Vector4 baseClipRegion;
	float mAlpha = 1f;

	public float alpha {
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	// Redraws the panel's content: nothing is drawn here.
	public void Refresh()
	{
	}
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { FixedSize }

	public Scaling scalingStyle = Scaling.FixedSize;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	// With a fixed size the UI is manualHeight units tall whatever the screen.
	public int activeHeight {
		get { return manualHeight; }
	}
}
