// Stand-in for NGUI input controls (not the real library): UIProgressBar/UISlider and UIInput keep their value,
// UICamera holds the last hit; no input is read and nothing is drawn.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	protected float mValue = 1f;

	/// <summary>Value of the bar, 0 to 1.</summary>
	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UISlider : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	string mValue = string.Empty;

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? string.Empty; }
	}
}

public class UICamera : MonoBehaviour
{
	/// <summary>Last raycast hit of a touch or click.</summary>
	public static RaycastHit lastHit;
}
