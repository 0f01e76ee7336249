using UnityEngine;
using System;
using System.Collections.Generic;

public class UIPage : UIBase
{
	public int DefaultBackPageID = 0; // The screen to be called when pressing the back button.
	
	private PageInfo				_pageInfo 				= new PageInfo (); // Page screen's information.
	
	protected UIPanel				_mainPanel;
	protected Action<DATASET>		_onCloseDelegate;

	[HideInInspector] public List<UIEventDelegate>	OnActivateDelegateList		= new List<UIEventDelegate>(); // Delegates to be executed during activation. 
	[HideInInspector] public List<UIEventDelegate>	OnDeactivateDelegateList	= new List<UIEventDelegate>(); // Delegates to be executed on deactivation. 

	public bool KeepInHistory = true;			// Whether to keep this screen in history for back navigation.
	public bool CanGoBack = true;				// Set and prevent this UIPage to respond to back button or not.

	private static UIPage 						_curPage = null;
	private static Dictionary<int, UIPage> 		_pageCache = new Dictionary<int, UIPage>();

	public static UIPage CurrentPage
	{
		get
		{
			return _curPage;
		}
	}

	public virtual int ID
	{
		get
		{
			return _pageInfo != null ? _pageInfo.ID : 0;
		}
	}

	public bool CanDestroy
	{
		get
		{
			return _pageInfo != null ? _pageInfo.CanDestroy : true;
		}
	}

	//==============================================================//
	// Public Methods
	//==============================================================//
	public static UIPage GetCached(int id)
	{
		if(_pageCache.ContainsKey(id)){
			return _pageCache[id];
		}
		else{
			return null;
		}
	}
	
	public static int GetCurrentPageId ()
	{
		if(_curPage != null){
			return _curPage.ID;
		}
		else{
			return 0;
		}
	}

	//==============================================================//
	// Main UIPage's Lifecycle m_Methods
	//==============================================================//
	// Awake
	protected override void _onAwake()
	{
		_mainPanel = GetComponent<UIPanel>();

		// Set Collider Size
		BoxCollider collider = _mainPanel.GetComponent<BoxCollider>();
		if(collider != null){
			collider.size = new Vector3(UIManager.ScreenSize[0], UIManager.ScreenSize[1], 0);
		}
	}

	// Update
	protected override void _onUpdate()
	{
		base._onUpdate();

		// Check back key press
		if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
		{
			_handleBackKey();
		}
	}

	protected virtual void _handleBackKey ()
	{
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_WP8
		if(!CanGoBack){
			return;
		}
		if(!UIPopup.PopupVisible && !UIManager.IsLoading){
			GoBack(null);
		}
#endif
	}

	// Init
	protected override bool _onInit(object parm)
	{
		_loadParameter(parm);
		Activate();
		return true;
	}
	
	// Refresh
	public override void Refresh ()
	{
		Activate ();

		// Execute Delegate
		UIEventDelegate.Execute(InitDelegateList);
	}

	// Activate route
	public void Activate ()
	{
		gameObject.SetActive(true);
		
		_onActivate ();
		
		// Execute Delegate
		UIEventDelegate.Execute(OnActivateDelegateList);
	}

	// Deactivate route
	public void Deactivate ()
	{
		// Execute Delegate
		UIEventDelegate.Execute(OnDeactivateDelegateList);
		
		_onDeactivate ();
	}

	// Goto
	public virtual void GotoView (int index)
	{
		// Optional override
	}

	// Back
	public virtual void GoBack (Action<DATASET> onCloseCallback)
	{
		UIManager.ShowPreviousPage (onCloseCallback);
	}

	// On Destroy
	protected override void _onDestroy()
	{
		// Remove from cache
		_pageCache.Remove(ID);
		if(_curPage == this){
			_curPage = null;
		}
	}

	//==============================================================//
	// Other Page's Lifecycle Methods
	//==============================================================//
	// Activation
	protected virtual void _onActivate ()
	{
		// Add to cache
		if(ID > 0 && !_pageCache.ContainsKey(ID)){
			_pageCache.Add(ID, this);
		}

		// Deactivate current page
		if(CurrentPage != null && CurrentPage != this){
			CurrentPage.Deactivate();
		}

		_curPage = this;

		if (FX_CameraFade.instance.IsFading)
		{
			if (!FX_CameraFade.instance.m_isFadeIn)
			{
				FX_CameraFade.RemoveOverlay();		// If fading out, hide overlay. When fading in, the overlay will be removed by FX_CameraFade after fade in completes. 
			}
		}
		// If last call of fade is not fade in, destroy overlay
		else if (FX_CameraFade.instance.m_CurrentScreenOverlayColor.a > 0)
		{
			FX_CameraFade.RemoveOverlay();
		}
	}

	// Deactivation
	protected virtual void _onDeactivate ()
	{
		if(_onCloseDelegate != null){
			if(_onCloseDelegate.Target == null){
				_onCloseDelegate(_getResultDataSet());
			}
			else{
				_onCloseDelegate(_getResultDataSet());
			}
		}

		if(_curPage == this){
			_curPage = null;
		}

		if(CanDestroy){
			GameObject.Destroy(this.gameObject);
		}
		else{
			gameObject.SetActive(false);
		}
	}

	//==============================================================//
	// Util Methods
	//==============================================================//
	protected DATASET _getResultDataSet ()
	{
		DATASET resultDataSet = new DATASET ();
		_fillResultDataSet(ref resultDataSet);
		return resultDataSet;			
	}

	protected void _loadParameter (object parm)
	{
		if(parm != null && parm is object[]){
			object[] arrayData = (object[])parm;

			// Load Data Table
			if(arrayData[0] is DATATABLE){
				DATATABLE table = (DATATABLE)arrayData[0];
				_loadDataTable(table);
			}
			
			// Load Input Parameter
			// The Output Parameter is referring to the same input parameter. Any changes to output parameter will be reflected to the input.
			// The init paramers can be modified in the _onClose method if the paramters need resetting when this page is revisited.
			if(arrayData.Length > 1){
				InputParameter = OutputParameter = arrayData[1];
				_loadInitParameter(InputParameter);

				// Load other parameters
				if(arrayData.Length > 2){

					// OnClose delegate (optional)
					if(arrayData[2] is Action<DATASET>){
						_onCloseDelegate = (Action<DATASET>)arrayData[2];
					}

					// Additional parameters
					if(arrayData.Length > 3){
						_loadAdditionalParameters(3, arrayData);
					}
				}
			}
		}
	}

	// Load data from data table, override to add custom loading
	protected virtual void _loadDataTable(DATATABLE table){
		if(table != null){
			_pageInfo.PrefabPath	= table.GetValue("path");
			_pageInfo.Bundle		= table.GetValue("bundle");

			if(table.ContainsKey("id")){
				_pageInfo.ID		= Convert.ToInt32(table["id"]);
			}
			if(table.ContainsKey("candestroy")){
				_pageInfo.CanDestroy = Convert.ToBoolean(table["candestroy"]);
			}
		}
	}
	
	// Load additional init parameter if different from parent class.
	protected virtual void _loadInitParameter (object parm)
	{
		// Optional Override
	}
	// Load additional parameter from UIManager's Push/Pop to this method.
	protected virtual void _loadAdditionalParameters (int startIndex, object[] parm)
	{
		// Optional Override
	}
	
	//==============================================================//
	// Data Retrieval Methods
	//==============================================================//
	// Fill result data if different from parent class.
	protected virtual void _fillResultDataSet(ref DATASET data)
	{
		// Optional Override
	}
}
