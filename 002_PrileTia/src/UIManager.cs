/*
 * Keeps one UIManager alive across scene loads. It reacts to Unity lifecycle callbacks and popup
 * or skin-mesh events by raising numbered UI events, and caches the tagged UI camera and root
 * after each level load. It also tracks loading-screen state and opens pages and popups through
 * repository lookups and asset-bundle loads. Pages form a back-history stack. Loaded prefabs come
 * back through _postLoadPopup, which unpacks the object array built in _loadResource by position.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
 
/// <summary>
/// Singleton component whose static members are read through Instance, so those members need the
/// first Awake to have run.
/// </summary>
public class UIManager : MonoBehaviour {


	private static UIManager _instance;
	public static UIManager Instance { get { return _instance; } }
	
	private static Camera _uiCam;

	private static UIRoot _uiRoot;

	/// <summary>
	/// Reference UI size; FindDeviceScreenSize rewrites the width to keep a height of 768 at the
	/// device aspect ratio.
	/// </summary>
	public static float[] ScreenSize = new float[]{ 1024f, 768f };
	private static float _deviceScreenSize = 0;
	private static bool _foundDeviceSize = false;

	public int DefaultLoadingTextID = 148;

	/// <summary>
	/// Event IDs passed to UIRaiseEvent; they are public so they can be changed per instance in the
	/// Inspector.
	/// </summary>
	public int AppPauseEventID = 92;
	public int AppUnpauseEventID = 93;
	public int PopupClosedEventID = 128;
	public int PopupAppearEventID = 129;
	public int PopupAllClosedEventID = 132;

	/// <summary>
	/// Name of the popup repository column read by ShowPopup; an empty value turns off the
	/// duplicate-popup check.
	/// </summary>
	public string AllowMultiplePopupKey = "allowmulti";

	public int LoadingStateChangeEventID = 24;
	public int SkinMeshCombineDoneEventID = 51;

	public delegate void AppEventHandler( bool pause );
	public static event AppEventHandler AppPauseEvent;

	private static bool _isLoading = false;
	private static int currentSceneIndex = 0;
	
	public static bool IsMiniLoadingScreen = false;
	public static string LoadingMessage = string.Empty;
	/// <summary>
	/// Counts open full-screen loading requests, so a mini loading screen is not shown while any
	/// are still open.
	/// </summary>
	private static int _fullscreenLoadingCount = 0;

	/// <summary>
	/// Treats a diagonal of 7 inches or more as a tablet. When dpi is unknown the size stays unset,
	/// so every read retries the measurement and answers true.
	/// </summary>
	public static bool DeviceIsTablet
	{
		get {
			if (!_foundDeviceSize) FindDeviceScreenSize();
			if( _deviceScreenSize <= 0 ) return true; //can't tell
			return ( _deviceScreenSize >= 7 );
		} // get
	} // DeviceIsTablet

	public static bool IsLoading
	{
		get {
			return _isLoading;
		}
	}

	void Awake()
	{
		// destroy if already exists
		if( Instance != null )
		{
			// A second copy, for example from reloading the scene that holds the first one,
			// removes itself so event handlers are not subscribed twice.
			Destroy( gameObject );
			return;
		}

		DontDestroyOnLoad(this);
		_instance = this;
		
		FindDeviceScreenSize();
	} // void Awake()

	// Use this for initialization
	void Start () {

	} // void Start()

	void OnEnable()
	{
		// Duplicates are destroyed after OnEnable may already have run, so only the real instance
		// subscribes; removing a handler that was never added in OnDisable has no effect.
		if( Instance != this )
			return;
		CombineSkinMesh.DoneCombine += _onSkinMeshDoneCombine;
		UIPopup.PopupClosedEvent += _onPopupClosed;
		UIPopup.PopupAppearEvent += _onPopupAppear;
	} // void OnEnable()

	void OnDisable()
	{
		CombineSkinMesh.DoneCombine -= _onSkinMeshDoneCombine;	
		UIPopup.PopupClosedEvent -= _onPopupClosed;
		UIPopup.PopupAppearEvent -= _onPopupAppear;
	} // void OnDisable()

	void OnApplicationPause( bool paused )
	{
		if( AppPauseEvent != null )
		{
			AppPauseEvent( paused );
		} // if

		if( paused )
			UIRaiseEvent.RaiseEventByID( AppPauseEventID );
		else
			UIRaiseEvent.RaiseEventByID( AppUnpauseEventID );
	} // OnApplicationPause

	void OnLevelWasLoaded( int level )
	{
		currentSceneIndex = level;

		// Cleared first so a scene without the tagged objects leaves null rather than references
		// into the unloaded scene.
		_uiCam = null;
		_uiRoot = null;
		GameObject uiCamObj = GameObject.FindGameObjectWithTag( "UICamera" );
		if( uiCamObj != null )
		{
			_uiCam = uiCamObj.camera;
		} // if

		GameObject uiRootObj = GameObject.FindGameObjectWithTag( "UIRoot" );
		if( uiRootObj != null )
		{
			_uiRoot = uiRootObj.GetComponent< UIRoot >();
		} // if
	} // OnLevelWasLoaded
	
	void _onSkinMeshDoneCombine( CombineSkinMesh csm )
	{
		UIRaiseEvent.RaiseEventByID( SkinMeshCombineDoneEventID );
		// Also raised by UID so listeners can pick out which combiner finished.
		UIRaiseEventByUID.RaiseEventByUID( SkinMeshCombineDoneEventID, csm.ID, null );
	} // void _onSkinMeshDoneCombine

	void _onPopupClosed( object[] parm )
	{
		UIRaiseEvent.RaiseEventByID( PopupClosedEventID );

		// raise PopupAllClosedEventID when there's no popup visible
		if( !UIPopup.PopupVisible )
		{
			UIRaiseEvent.RaiseEventByID( PopupAllClosedEventID );
		} // if
	} // _onPopupClosed

	void _onPopupAppear( object[] parm )
	{
		UIRaiseEvent.RaiseEventByID( PopupAppearEventID );
	} // void _onPopupAppear

	/* Camera */
	public static Camera GetCam()
	{
		return _uiCam;	
	} // Camera GetCam

	/* Root */
	public static UIRoot GetUIRoot()
	{
		return _uiRoot;
	} // UIRoot GetUIRoot()

	public static float FindDeviceScreenSize()
	{
		// Example: 1920x1080 gives an aspect of 1.778 and a width of 1365.3.
		float aspectRatio = (float)Screen.width / Screen.height;
		ScreenSize[ 0 ] = 768.0f * aspectRatio;
		if( Screen.dpi <= 0 )
		{
			return 0;
		}

		// Converts pixels to inches; for example 2048x1536 at 264 dpi gives 7.76 by 5.82 inches, a
		// diagonal of about 9.7.
		float w = Screen.width / Screen.dpi;
		float h = Screen.height / Screen.dpi;
		float sq = (w*w) + (h*h);
		_deviceScreenSize = Mathf.Sqrt( sq );
		_foundDeviceSize = true;
		return _deviceScreenSize;
	} // float FindDeviceScreenSize

	public static int GetCurrentSceneIndex()
	{
		return currentSceneIndex;
	}

	public static void ShowLoading( bool show, bool fullScreen = false, string message = "" )
	{
		// The message is reset on hide as well, falling back to the localized default text.
		_isLoading = show;
		LoadingMessage = string.IsNullOrEmpty( message ) ? LanguageManager.GetString( Instance.DefaultLoadingTextID ) : message;
		
		if( show )
		{
			if( fullScreen )
			{
				++_fullscreenLoadingCount;
			} // if
		} // if
		else
		{
			// Any hide decrements, clamped at zero. Example: a full-screen show makes the count 1,
			// a mini show keeps it 1 so the mini flag stays false, then one hide brings the count
			// back to 0.
			_fullscreenLoadingCount = Mathf.Max( 0, _fullscreenLoadingCount - 1 );
		} // else

		IsMiniLoadingScreen = show && !fullScreen && _fullscreenLoadingCount <= 0;
		
		UIRaiseEvent.RaiseEventByID(Instance.LoadingStateChangeEventID);
	}

	public static void LoadSceneAsync( string sceneName, int defaultPageId )
	{
		if( !string.IsNullOrEmpty( sceneName ))
		{
			// The coroutine is started by its string name, so renaming _loadScene breaks this call
			// without a compile error.
			Instance.StartCoroutine( "_loadScene", new object[]{ sceneName, defaultPageId } );
		} // if
	} // void LoadSceneAsync

	private IEnumerator _loadScene( object[] parm )
	{
		string sceneName = ( string )parm[ 0 ];
		int pageId = Convert.ToInt32( parm[ 1 ]);

		// call HOTween.Kill to kill all tween created using HOTween,
		// so we will not going to have errors relating to GameObject got Destroyed
		// when a tween is going
		HOTween.Kill();

		AsyncOperation async = Application.LoadLevelAsync( sceneName );

		yield return async;
		 
		// Runs after the new scene is active, with no history push and no input parameter.
		ShowPage( pageId, 0, null, false, null );
	} // IEnumerator _loadScene

	// UIPage
	private static List< PrevPageInfo > _previousPage = new List< PrevPageInfo >();

	/// <summary>
	/// The history is a stack of earlier pages with their input parameters, pushed by ShowPage and
	/// popped by ShowPreviousPage.
	/// </summary>
	public static void ClearPageHistory()
	{
		_previousPage.Clear();
	} // void ClearPageHistory

	public static void ShowPreviousPage( Action< DATASET > onCloseCallback )
	{
		// Pops the newest entry. With an empty history it falls back to the current page's
		// DefaultBackPageID when that is positive, and otherwise does nothing.
		if( _previousPage.Count > 0 )
		{
			PrevPageInfo prevPageInfo = _previousPage[ _previousPage.Count - 1 ];
			_previousPage.RemoveAt( _previousPage.Count - 1 );

			ShowPage( prevPageInfo.ID, 0, prevPageInfo.Parm, false, onCloseCallback );
		} // if
		else
		{
			// go back to DefaultBackPage instead
			if( UIPage.CurrentPage != null && UIPage.CurrentPage.DefaultBackPageID > 0 )
			{
				ShowPage( UIPage.CurrentPage.DefaultBackPageID, 0, null, false, onCloseCallback );
			} // if
		} // else
	} // void ShowPreviousPage

	public static void ShowPage( int id, int pageIndex, object parm, bool keepPrevInHistory, Action< DATASET > onCloseCallback )
	{
		// keep seque going
		if( keepPrevInHistory && UIPage.CurrentPage != null && UIPage.CurrentPage.KeepInHistory )
		{
			// Only pages marked KeepInHistory are pushed, and a page is not pushed twice in a row
			// under the same ID.
			if( _previousPage.Count > 0 )
			{
				if( _previousPage[ _previousPage.Count - 1 ].ID != UIPage.CurrentPage.ID )
				{
					_previousPage.Add( new PrevPageInfo{ ID = UIPage.CurrentPage.ID, Parm = UIPage.CurrentPage.InputParameter });
				} // if
			} // if
			else
			{
				_previousPage.Add( new PrevPageInfo{ ID = UIPage.CurrentPage.ID, Parm = UIPage.CurrentPage.InputParameter });
			}
		} // if
	
		UIPage cachedPage = UIPage.GetCached( id );
		if( cachedPage != null )
		{
			// A cached page is reused without loading. It is refreshed only when it is not already
			// current, and onCloseCallback is not used on this path.
			if( UIPage.CurrentPage != cachedPage )
			{
				cachedPage.Refresh();
			} // if

			cachedPage.GotoView( pageIndex );
			return;
		} // if

		// pageIndex becomes element 5 of the load parameters, which _postLoadPopup reads as the
		// starting view.
		_loadResource( RepoManager.Instance.PageRepoID, id, pageIndex, _postLoadPopup, parm, onCloseCallback );
	} // void ShowPage

	public static void ShowPopup( int id, object parm, Action< DATASET > onCloseCallback = null, Action< DATASET > onConfirmCallback = null, Action< DATASET > onLoadDoneCallback = null )
	{
		// if allowmulti is set to false, check if it's already visible
		if( !string.IsNullOrEmpty( Instance.AllowMultiplePopupKey ))
		{
			DATATABLE ds1 = RepoManager.GetRepoDataTable( RepoManager.Instance.PopuprepoID, id );
			if( ds1 != null )
			{
				// A missing key allows multiple copies. When copies are not allowed and one is
				// visible, the request is dropped.
				bool allowMulti = ds1.ContainsKey( Instance.AllowMultiplePopupKey )
					? Convert.ToBoolean( ds1[ Instance.AllowMultiplePopupKey ]) : true;

				if( !allowMulti && UIPopup.PopupIsVisible( id )) 				
				{
					return;
				} // if
			} // if
		} // if

		_loadResource( RepoManager.Instance.PopuprepoID, id, 0, _postLoadPopup, parm, onCloseCallback, onConfirmCallback, onLoadDoneCallback );
	} // void ShowPopup

	private static void _postLoadPopup( List< AssetBundleItemInfo > itemInfoList, object parm )
	{
		Action< DATASET > onLoadSuccess = null;
		List< GameObject > instantiatedItem = new List< GameObject >();

		int onLoadStartpageIndex = 0;
		// parm is the array from _loadResource: data row, caller parameter, close, confirm and
		// load-done callbacks, then the view index.
		if( parm is object[] )
		{
			object[] parmAsObject = ( object[] )parm;
			if( parmAsObject.Length > 4 )
			{
				onLoadSuccess = ( Action< DATASET > )parmAsObject[ 4 ];
			} // if

			if( parmAsObject.Length > 5 )
			{
				onLoadStartpageIndex = Convert.ToInt32( parmAsObject[ 5 ]);
			} // if
		} // if


		for( int i = 0; i < itemInfoList.Count; ++i )
		{
			GameObject newObj = UnityEngine.Object.Instantiate( itemInfoList[ i ].Obj ) as GameObject;
			UIPage page = newObj.GetComponent<UIPage>();

			instantiatedItem.Add( newObj );
			if( page != null )
			{
				// popup parented to UIRoot
				if( _uiRoot != null )
				{
					// Scale and position are reset after reparenting so the prefab sits at the
					// root origin at unit scale; without a root the object stays at its
					// instantiated transform.
					newObj.transform.parent = _uiRoot.transform;
					newObj.transform.localScale = Vector3.one;
					newObj.transform.localPosition = Vector3.zero;
				} // if

				// Init receives the whole packed array, not only the caller's parameter.
				page.Init( parm );
				page.GotoView( onLoadStartpageIndex );
			} // if
			else
			{
				Destroy( newObj );
			} // else
		} // for

		if( onLoadSuccess != null )
		{
			DATASET resultDS = new DATASET();
			// The caller receives every instantiated object under the key "result".
			resultDS[ "result" ] = instantiatedItem;
			if( onLoadSuccess.Target == null ) // either a static method or an anonymous delegate
			{
				onLoadSuccess( resultDS );
			} // if
			else // an object or object's method
			{
				onLoadSuccess( resultDS );
			} // else
		} // if
	} // void _postLoadPopup

	// UIPopup
	private static void _loadResource( int repoID, int id, int index, Action< List< AssetBundleItemInfo >, object > callback, object callbackParm, Action< DATASET > onCloseCallback=null, Action< DATASET > onConfirmCallback=null, Action< DATASET > onLoadDoneCallback=null )
	{
		DATATABLE ds1 = RepoManager.GetRepoDataTable( repoID, id );
		if( ds1 != null )
		{
			// Rows without both a path and a bundle are skipped silently, so no callback fires.
			if( ds1.ContainsKey( "path" ) && ds1.ContainsKey( "bundle" ))
			{
				ResourceManager.Load( ds1[ "path" ], ds1[ "bundle" ], false, callback, new object[]{ ds1, callbackParm, onCloseCallback, onConfirmCallback, onLoadDoneCallback, index } );
			} // if
		} // if
	} // void _loadResource

}
