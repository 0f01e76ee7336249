/*
 * Turns pointer input on a UI node into ordered lists of event handlers. Press and release record
 * timing and scale the transform, and the per-frame update detects a hold past MinLongPressTime. A
 * click then runs either the done-long-press list or the click list plus a sound. Lock and HideUI
 * shut input off by disabling the colliders gathered at Awake, while selection and submit run
 * their own lists. Subclasses veto press, click and submit through the overridable hooks at the
 * end.
 */
using UnityEngine;

public class UIBase : UINode
{
	public bool AppendRayHitPos = false;
	public string OnClickAudioID;
	public bool CanLongPress;
	protected bool _isLocked;
	protected float _pressTime;
	protected bool _isPressing;
	protected bool _firedLongPressEvent;
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnLongPressDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> DoneLongPressDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnClickDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnSubmitDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnSubmitFailDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnSelectedDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnUnselectedDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	public bool ChangeScaleOnSelect = true;
	public float SelectedScale = 1f;
	public float OnPressedScale = 1f;
	public float MinLongPressTime = 1f;
	public System.Collections.Generic.List<GameObject> UIObjects = new System.Collections.Generic.List<GameObject>();
	
	public bool StoreOriginalScale = true;
	public bool PlaySoundOnClick = true;
	/// <summary>
	/// Base for every scale change. It stays Vector3.one unless StoreOriginalScale captures the
	/// scale in Start, so a pressed scale of 1.2 on an original of 2 gives 2.4, and release returns
	/// it to 2.
	/// </summary>
	protected Vector3 _oriScale = Vector3.one;
	protected System.Collections.Generic.List<Collider> _colliders = new System.Collections.Generic.List<Collider>();
	
	
	public bool IsLongPress
	{
		get {
			// Example: with MinLongPressTime 1 and a press at Time.time 3.0, this is true from 4.0
			// until release.
			return _isPressing && ((Time.time - _pressTime) >= MinLongPressTime);
		}
	}		
	
	public bool WasLongPress
	{
		get {
			return _firedLongPressEvent;
		}
	}	
	
	public bool Locked
	{
		get {
			return _isLocked;
		}
	}
	
	protected override void _onAwake ()
	{
		// Collected once, so colliders added later are not toggled by Lock and UnLock.
		Collider[] colliders = GetComponentsInChildren<Collider>();
		_colliders.AddRange(colliders);
	}
	
	protected override void _onStart ()
	{
		if (StoreOriginalScale)
			_oriScale = _transform.localScale;
	}
	
	protected override void _onUpdate ()
	{
		if (IsLongPress && !_firedLongPressEvent)
		{
			// Set even when CanLongPress is false, so this fires at most once per press. OnClick
			// only treats the press as a long press when CanLongPress is also true.
			_firedLongPressEvent = true;
			if (CanLongPress)
				UIEventDelegate.Execute(OnLongPressDelegateList);
		}
	}
	
	/// <summary>
	/// Receives press and release from the UI event system by method name. Locked or loading nodes
	/// ignore it entirely and leave the press state untouched.
	/// </summary>
	private void OnPress(bool isDown)
	{
        if (_isLocked) return;
		if (UIManager.IsLoading) return;
		
		// Press time is recorded once per press; _isPressing is cleared on release, with or
		// without a following click.
		if (isDown)
		{
			_firedLongPressEvent = false;
			_isPressing = true;
			_pressTime = Time.time;
		}
		else
			_isPressing = false;
		
		// A subclass returning false keeps the recorded press state but skips the scale feedback.
		if (!_onPress())
			return;
		
		_transform.localScale = _oriScale*(isDown ? OnPressedScale : 1f);
	}
	
	private void OnClick()
	{
        if (_isLocked) return;
		if (UIManager.IsLoading) return;
		
		_isPressing = false;
		// After a long press, the click list, the sound and the hit position are all skipped in
		// favor of the done-long-press list.
		if (CanLongPress && WasLongPress)
		{
			UIEventDelegate.Execute(DoneLongPressDelegateList);
		}
		else
		{
			if (!_onClick())
				return;
				
			// Writes the world point of the last UI raycast into the payload before handlers run,
			// so they can read it from OutputParameter. Payloads that are not DATASET are left
			// alone.
			if (AppendRayHitPos && OutputParameter is DATASET)
			{
				DATASET outData = (DATASET)OutputParameter;
				outData["onclickworldpos"] = UICamera.lastHit.point;
				OutputParameter = outData;
			}
			
			UIEventDelegate.Execute(OnClickDelegateList);
			
			if (PlaySoundOnClick)
			{
				// A null or empty audio ID falls back to the shared button-click sound.
				if (string.IsNullOrEmpty(OnClickAudioID))
                    UIActionSoundCommand.PlayButtonClick();
				else
					AudioController.Play(OnClickAudioID);
			}
		}
	}
	
    public void Submit()
    {
        // A false hook runs only the failure list and not the submit list.
        if (!_onSubmit())
        {
			UIEventDelegate.Execute(OnSubmitFailDelegateList);
            return;
        }
		
		UIEventDelegate.Execute(OnSubmitDelegateList);
    }
	
	public void DoClick()
	{
		// Runs the same path as a real click, including the lock and loading checks, but needs no
		// collider hit.
		OnClick();
	}
	
	public void Lock()
	{
		// The early return keeps repeated calls from toggling the colliders again.
		if (_isLocked)
			return;
		
		for (int i = 0; i < _colliders.Count; i++)
		{
			_colliders[i].enabled = false;
		}
		_isLocked = true;
	}
	
	public void UnLock()
	{
		if (!_isLocked)
			return;
		
		for (int i = 0; i < _colliders.Count; i++)
		{
			_colliders[i].enabled = true;
		}
		_isLocked = false;
	}
	
	public void HideUI()
	{
		// Hidden objects also stop receiving input. Null entries in UIObjects are skipped.
		Lock();
		for (int i = 0; i < UIObjects.Count; i++)
		{
			if (UIObjects[i] != null)
				UIObjects[i].SetActive(false);
		}
	}
	
	public void UnHideUI()
	{
		UnLock();
		for (int i = 0; i < UIObjects.Count; i++)
		{
			if (UIObjects[i] != null)
				UIObjects[i].SetActive(true);
		}
	}
	
	public void DoSelect()
	{
		Select(true);
	}
	
	public void DoUnselect()
	{
		Select(false);
	}
	
	public void Select(bool selected)
	{
		// Unselecting restores the stored original scale, which overrides any press scale.
		if (ChangeScaleOnSelect)
			_transform.localScale = _oriScale*(selected ? SelectedScale : 1f);
		if (selected)
			UIEventDelegate.Execute(OnSelectedDelegateList);
		else
			UIEventDelegate.Execute(OnUnselectedDelegateList);
	}
	
	protected virtual bool _onPress()
	{
		return true;
	}
	
	protected virtual bool _onClick()
	{
		return true;
	}
	
	protected virtual bool _onSubmit()
	{
		return true;
	}
}
