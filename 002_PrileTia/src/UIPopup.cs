using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections.Generic;

public class PopupInfo
{
	public int ID;
	public string PrefabPath;
	public string Bundle;
	public float ResizeFactor = 1f;
}

public class UIPopup : UIPage 
{
	//==============================================================//
	// Custom Class
	//==============================================================//
	public delegate void PopupEventHandler (object[] parm);
	
	//==============================================================//
	// Fields
	//==============================================================//
	private static List<UIPopup> _activePopups = new List<UIPopup>();
	
	public UISprite	_backgroundOverlay		= null;	//to assign below UI class content to variable (ie:  _backgroundOverlay)

	public bool IsBlocking			= true;		// Sets whether the popup is blocking player from clicking elements behind it.
	public float FadeDuration		= 0.1f;		// Sets in and out fade duration in seconds

	public int BaseDepth			= 5;	// Depth of the popup, when another popup appears, it will automatically move back.
	
	private Sequence _fadeSeq;
	private List<Color> _widgetColor 	= new List<Color> ();

	private UIWidget[] _uiWidget;
	private UIPanel[] _uiPanel;
	private BoxCollider _collider;
	private bool _listeningToEvents;

	protected Action<DATASET> _onConfirmDelegate;

	private PopupInfo _popupInfo		= new PopupInfo ();
	
	//==============================================================// 
	// Static Properties
	//==============================================================//
	// Whether one or more popup are visible
	public static bool PopupVisible
	{
		get{
			return _activePopups.Count > 0;
		}
	}

	// Whether the popup with given id is active;
	public static bool PopupIsVisible (int id)
	{
		for(int i=0; i<_activePopups.Count; i++){
			if(_activePopups[i].ID == id){
				return true;
			}
		}
		return false;
	}

	// Current number of active popups
	public static int NumPopupVisible
	{
		get{
			return _activePopups.Count;
		}
	}

	// Top most active popup
	public static UIPopup TopMostPopup
	{
		get{
			if(!PopupVisible){
				return null;
			}
			else{
				return _activePopups[0];
			}
		}
	}
	
	//==============================================================// 
	// Virtual Properties
	//==============================================================//
	// Popup's ID
	public override int ID
	{
		get
		{
			return _popupInfo != null ? _popupInfo.ID : 0;
		}
	}
	// Current popup Index from bottom 0 to.., for use in displaying overlay behind popup.
	public int PopupIndex
	{
		get
		{
			return Mathf.Max (0, (NumPopupVisible - Depth -1));
		}
	}
	// Current depth of this popup
	public int Depth
	{
		get
		{
			if(_activePopups.Contains(this)){
				return ((NumPopupVisible - (_activePopups.IndexOf(this) + 1)) * 50) + BaseDepth;
			}
			else{
				return BaseDepth;
			}
		}
	}

	public int PanelDepth
	{
		get
		{
			return _mainPanel != null ? _mainPanel.depth : 0; 
		}
	}

	//==============================================================// 
	// Static Methods
	//==============================================================//
	public static event PopupEventHandler NewPopupEvent;
	public static event PopupEventHandler PopupClosedEvent;
	public static event PopupEventHandler PopupAppearEvent;
	public static event PopupEventHandler PopupDisappearEvent;
	public static event PopupEventHandler HideBottomPopupsEvent;

	//Close all active popups
	public static void CloseAllPopup ()
	{
		List<UIPopup> popupToClose = new List<UIPopup>();
		popupToClose.AddRange(_activePopups.ToArray());
		for(int i=0; i<popupToClose.Count; i++){
			popupToClose[i].Deactivate();
		}
	}
		
	//Whole stack of active popup will not be visible but only the top most, the panels of the others are disabled
	public static void OnlyShowTopMost ()
	{
		if(HideBottomPopupsEvent != null){
			HideBottomPopupsEvent(null);
		}
	}
	
	//==============================================================// 
	// Main UIPopup's Lifecycle Methods
	//==============================================================//
	// Awake
	protected override void _onAwake()
	{
		base._onAwake ();
		
		// Get Children UIPanel Component
		_uiPanel = GetComponentsInChildren<UIPanel>();
		
		// Get Children UIWidget Component
		_uiWidget = GetComponentsInChildren<UIWidget>();
		for(int i=0; i<_uiWidget.Length; i++){
			_widgetColor.Add(_uiWidget[i].color);
		}
		
		// Add collider if this popup is blocking popup			
		if(IsBlocking){
			_collider = gameObject.AddComponent<BoxCollider>();
			_collider.size = new Vector3(UIManager.ScreenSize[0]*2.5f, UIManager.ScreenSize[1]*2.5f, 0f);
		}
		
		// Scale up the background overlay, if there is any
		if(_backgroundOverlay != null){
			_backgroundOverlay.GetComponent<UIWidget>().width = (int)(Mathf.RoundToInt(UIManager.ScreenSize[0]) * 1.2);
			_backgroundOverlay.GetComponent<UIWidget>().height = (int)(Mathf.RoundToInt(UIManager.ScreenSize[1]) * 1.2);
		}
	}
		
	// On Destroy
	protected override void _onDestroy()
	{
		base._onDestroy ();
		_subscribeToEvents (false);
		
		if(_fadeSeq != null){
			_fadeSeq.Kill();
		}
		
		_activePopups.Remove(this);
	}
	
	// Activate Method override
	protected override void _onActivate ()
	{
		// Fade in
		if(FadeDuration > 0){
			_fadeSeq = new Sequence(new SequenceParms().OnComplete(_onFadeInDone));
			_fadeSeq.autoKillOnComplete = true;
			
			for(int i=0; i<_uiWidget.Length; i++){
				_uiWidget[i].alpha = 0;
				_fadeSeq.Insert(0, HOTween.To(_uiWidget[i], FadeDuration, new TweenParms().Prop("alpha", _widgetColor[i].a)
					.Ease(EaseType.Linear)));
			}
			
			_fadeSeq.Play();
		}
		else{
			_onFadeInDone();
		}
		
		// Add this to active popup list
		_activePopups.Insert(0, this);
		_adjustDepth();
		
		// Raise new popup event
		if(NewPopupEvent != null){
			NewPopupEvent (new object[] { this });
		}
		
		// Subscribe to events
		_subscribeToEvents (true);
	}
	
	// Deactivate Method override
	protected override void _onDeactivate ()
	{
		// Stop current sequence
		if(_fadeSeq != null){
			_fadeSeq.Kill();
		}

		// Remove from active popup list
		_activePopups.Remove(this);
		
		// Unsubscribe to list
		_subscribeToEvents (false);
			
		// Raise closed event
		if(PopupClosedEvent != null){
			PopupClosedEvent (new object[] { this });
		}
		
		// Execute close delegate
		if(_onCloseDelegate != null){
			if(_onCloseDelegate.Target == null){
				_onCloseDelegate(_getResultDataSet());
			}
			else{
				_onCloseDelegate(_getResultDataSet());
			}
		}

		// Fade out
		if(FadeDuration > 0){
			_fadeSeq = new Sequence(new SequenceParms().OnComplete(_onFadeOutDone));
			_fadeSeq.autoKillOnComplete = true;
			
			for(int i=0; i<_uiWidget.Length; i++){
				_fadeSeq.Insert(0, HOTween.To(_uiWidget[i], FadeDuration, new TweenParms().Prop("alpha", 0f)
					.Ease(EaseType.Linear)));
			}
			
			_fadeSeq.Play();
		}
		else{
			_onFadeOutDone();
		}
	}
	
	private void _subscribeToEvents (bool subscribe)
	{
		if(subscribe){
			if(!_listeningToEvents){
				_listeningToEvents = true;
				NewPopupEvent 		+= _onPopupCountChange;
				PopupClosedEvent 	+= _onPopupCountChange;
				HideBottomPopupsEvent += _onHideBottomPopups;
			}
		}
		else{
			if(_listeningToEvents){
				NewPopupEvent 		-= _onPopupCountChange;
				PopupClosedEvent 	-= _onPopupCountChange;
				HideBottomPopupsEvent -= _onHideBottomPopups;
				_listeningToEvents = false;
			}
		}
	}

	protected override void _handleBackKey ()
	{
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_WP8 
		if(CanGoBack && TopMostPopup == this && !UIManager.IsLoading){
			Deactivate();
		}
#endif
	}
	
	//==============================================================//
	// Other UIPopup's Lifecycle Methods
	//==============================================================//
	protected override bool _onSubmit ()
	{
		if(_onConfirmDelegate != null){
			DATASET outputData = OutputParameter is DATASET ? (DATASET)OutputParameter : null;
			if(_onConfirmDelegate.Target == null){
				_onConfirmDelegate(outputData);
			}
			else{
				_onConfirmDelegate(outputData);
			}
		}
		return true;
	}
	
	private void _onFadeInDone ()
	{
		// Raise fade in done event
		if(PopupAppearEvent != null){
			PopupAppearEvent (new object[] { this });
		}
	}

	private void _onFadeOutDone ()
	{
		gameObject.SetActive(false);
		GameObject.Destroy(gameObject);
		
		// Raise fade out done event
		if(PopupDisappearEvent != null){
			PopupDisappearEvent (null);
		}
	}
	
	protected void _adjustDepth ()
	{
		if(_mainPanel != null){
			// Adjust depth
			int depth = Depth - _mainPanel.depth;
			_mainPanel.depth = Depth;
			for(int i=0; i<_uiPanel.Length; i++){
				if(_uiPanel[i] != _mainPanel){
					_uiPanel[i].depth += depth;
				}
			}
			
			for(int i=0; i<_uiWidget.Length; i++){
				_uiWidget[i].depth += depth;
			}
		}
	}
	
	private void _onPopupCountChange (object[] parm)
	{
		_mainPanel.enabled = true;
		_adjustDepth ();
	}
	
	private void _onHideBottomPopups (object[] parm)
	{
		if(_mainPanel != null){
			_mainPanel.enabled = this == TopMostPopup;
		}
	}
	
	//==============================================================//
	// Util Methods
	//==============================================================//
	protected bool _result = true;
	public void SetResultTrue  () { _setResultBool (true); }
	public void SetResultFalse () { _setResultBool (false); }
	protected void _setResultBool (bool res) { _result = res; }

	protected override void _loadAdditionalParameters (int startIndex, object[] parm)
	{
		if(parm != null && parm.Length > startIndex){
			// Confirm delegate
			if(parm[startIndex] is Action<DATASET>){
				_onConfirmDelegate = (Action<DATASET>)parm[startIndex];
			}
		}
	}
	
	protected override void _loadDataTable(DATATABLE table){
		// Load Popup Properties
		if(table != null){
			_popupInfo.PrefabPath	= table.GetValue("path");
			_popupInfo.Bundle		= table.GetValue("bundle");
			
			if(table.ContainsKey("id")){
				_popupInfo.ID		= Convert.ToInt32(table["id"]);
			}
			if(table.ContainsKey("resizeFactor")){
				_popupInfo.ResizeFactor = Convert.ToSingle(table["resizeFactor"]);
			}
			
			if(_mainPanel != null && !UIManager.DeviceIsTablet){
				_mainPanel.transform.localScale = Vector3.one * _popupInfo.ResizeFactor;
			}
		}
	}

	protected override void _fillResultDataSet(ref DATASET data){
		data.Add("comparebool", _result);
		data.Add("inputdata",   InputParameter);
	}
}
