// Stand-in for NGUI layout (not the real library): UIGrid places its active children in cells of
// cellWidth x cellHeight and calls onReposition; UIScrollView moves its content and measures its widgets.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	/// <summary>Cells per line before wrapping; 0 keeps all on one line.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>When set, the grid lays itself out on its next Update.</summary>
	public bool repositionNow = false;
	public OnReposition onReposition;

	// Children handed to RemoveChild that are still parented here (their Destroy is pending).
	readonly List<Transform> mRemoved = new List<Transform>();

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
			Reposition();
	}

	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		mRemoved.Remove(trans);
		trans.parent = transform;
	}

	public bool RemoveChild(Transform t)
	{
		if (t == null || t.parent != transform || mRemoved.Contains(t)) return false;
		mRemoved.Add(t);
		return true;
	}

	/// <summary>Lays out the active children in order, row by row (or column by column).</summary>
	public void Reposition()
	{
		repositionNow = false;
		Transform myTrans = transform;
		mRemoved.RemoveAll(delegate(Transform t) { return t == null || t.parent != myTrans; });

		Transform[] all = GetComponentsInChildren<Transform>();
		int index = 0;
		for (int i = 0; i < all.Length; ++i)
		{
			Transform t = all[i];
			if (t.parent != myTrans || mRemoved.Contains(t)) continue;

			int line = maxPerLine > 0 ? index / maxPerLine : 0;
			int cell = maxPerLine > 0 ? index % maxPerLine : index;
			Vector3 pos = t.localPosition;
			if (arrangement == Arrangement.Horizontal)
			{
				pos.x = cellWidth * cell;
				pos.y = 0f - cellHeight * line;
			}
			else
			{
				pos.x = cellWidth * line;
				pos.y = 0f - cellHeight * cell;
			}
			t.localPosition = pos;
			++index;
		}

		if (onReposition != null)
			onReposition();
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public Movement movement = Movement.Horizontal;

	UIPanel mPanel;
	bool mHasStart;
	Vector3 mStartPos;

	void Awake()
	{
		_recordStart();
	}

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
	}

	/// <summary>Box around the widgets under the scroll view, in its local space (position and size only).</summary>
	public Bounds bounds
	{
		get
		{
			Transform myTrans = transform;
			UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
			bool any = false;
			Vector3 min = Vector3.zero;
			Vector3 max = Vector3.zero;
			for (int i = 0; i < widgets.Length; ++i)
			{
				Vector3 pos = Vector3.zero;
				Transform t = widgets[i].transform;
				while (t != null && t != myTrans)
				{
					pos += t.localPosition;
					t = t.parent;
				}
				Vector3 half = new Vector3(widgets[i].width * 0.5f, widgets[i].height * 0.5f, 0f);
				Vector3 lo = pos - half;
				Vector3 hi = pos + half;
				if (!any)
				{
					min = lo;
					max = hi;
					any = true;
				}
				else
				{
					min = new Vector3(Mathf.Min(min.x, lo.x), Mathf.Min(min.y, lo.y), Mathf.Min(min.z, lo.z));
					max = new Vector3(Mathf.Max(max.x, hi.x), Mathf.Max(max.y, hi.y), Mathf.Max(max.z, hi.z));
				}
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	/// <summary>Moves the content by the given local offset.</summary>
	public void MoveRelative(Vector3 relative)
	{
		_recordStart();
		transform.localPosition += relative;
	}

	/// <summary>Puts the content back where it started.</summary>
	public void ResetPosition()
	{
		_recordStart();
		transform.localPosition = mStartPos;
	}

	void _recordStart()
	{
		if (mHasStart) return;
		mStartPos = transform.localPosition;
		mHasStart = true;
	}
}
