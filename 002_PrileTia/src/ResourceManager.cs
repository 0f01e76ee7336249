/*
 * Keeps the client's table of asset bundles (version, size, CRC, load-on-start flag) parsed from a
 * semicolon-separated list, and loads named assets either from Resources or from downloaded
 * bundles. ReadBundleInfo must fill the tables before Load is called, since Load only loads
 * bundles that appear in the version table. Load starts the _loadResource coroutine on the scene
 * instance. That coroutine downloads or reuses the bundle, pulls out the assets, hands them to the
 * callback and may unload the bundle afterwards. Static dictionaries hold the loaded bundles and a
 * per-bundle count of running requests, which they share with UnloadBundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

public class ResourceManager : MonoBehaviour {

	/// <summary>
	/// Bundles kept in memory, by bundle name; filled by LoadBundle and emptied by _loadResource
	/// and UnloadBundle.
	/// </summary>
	protected static Dictionary<string, AssetBundleInfo> _loadedBundle = new Dictionary<string, AssetBundleInfo>();
	protected static Dictionary<string, int> _bundleVersionList = new Dictionary<string, int>();
	protected static Dictionary<string, int> _bundleSizeList = new Dictionary<string, int>();
	protected static Dictionary<string, uint> _bundleCRCList = new Dictionary<string, uint>();
	protected static List<string> _bundleLoadOnStart = new List<string>();
	/// <summary>
	/// How many _loadResource coroutines are currently using each bundle; the bundle is only
	/// unloaded when this drops to zero.
	/// </summary>
	protected static Dictionary<string, int> _bundleRequestCount = new Dictionary<string, int>();
	/// <summary>
	/// Names of bundles whose download is in progress, so later requests wait instead of
	/// downloading the same bundle again.
	/// </summary>
	private static List<string> _bundleLoading = new List<string>();
	/// <summary>
	/// Version per vid key, filled by ReadVidInfo.
	/// </summary>
	protected static Dictionary<string, int> _vidVersionList = new Dictionary<string, int>();

	public static bool IsUnreleasedClient = false;
	private static int _bundleVersion = 0;
	private static int _totalBundleSize = 0;

	private static ResourceManager _instance;
	public static ResourceManager Instance
	{
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Version listed for the GameConfig bundle, or 0 before the list is read or if it has no such
	/// entry.
	/// </summary>
	public static int ConfigVersion
	{
		get
		{
			if (_bundleVersionList.ContainsKey( "GameConfig" ))
			{
				return _bundleVersionList[ "GameConfig" ];
			}
			return 0;
		}
	}

	public static Dictionary<string, int> BundleVersionList
	{
		get
		{
			return _bundleVersionList;
		}
	}

	public static int BundleVersion
	{
		get
		{
			return _bundleVersion;
		}
	}

	public static int TotalBundleSize
	{
		get
		{
			return _totalBundleSize;
		}
	}

	/// <summary>
	/// The first instance registers itself and survives scene loads; later instances are left as
	/// they are and not registered.
	/// </summary>
	private void Awake()
	{
		// destroy if already exists
		if( Instance != null )
			return;

		DontDestroyOnLoad(this);
		_instance = this;
	} // void Awake

	/// <summary>
	/// True only when parm is a DATASET whose "bundleversion" value is newer than the version read
	/// by ReadBundleInfo, e.g. local 12 and server 13.
	/// </summary>
	public static bool BundleIsOutdated(object parm)
	{
		if( parm != null && parm is DATASET )
		{
			DATASET ds1 = (DATASET)parm;
			if( ds1.ContainsKey( "bundleversion" ))
			{
				int bundleVersion = Convert.ToInt32( ds1[ "bundleversion" ] );
				return (_bundleVersion < bundleVersion );
			}
		}
		return false;	
	}

	public static Dictionary<string, int> GetVidInfo()
	{
		return _vidVersionList;
	} // Dictionary<string, int> GetVidInfo

	/// <summary>
	/// Returns -1 for an unknown key so callers can tell it apart from a real version.
	/// </summary>
	public static int GetVidVersion( string vid )
	{
		if( _vidVersionList.ContainsKey( vid ))
		{
			return _vidVersionList[ vid ];
		} // if

		return -1;
	} // int GetVidVersion

	/// <summary>
	/// Parses "a,3;b,5" into {a:3, b:5}; entries with fewer than two comma parts are skipped. A
	/// repeated key makes Add throw after the clear, leaving a partial table.
	/// </summary>
	public static bool ReadVidInfo( string infoString )
	{
		_vidVersionList.Clear();

		string[] vidInfo = infoString.Split( ';' );
		if( vidInfo.Length <= 0 )
			return false;

		for( int i = 0; i < vidInfo.Length; ++i )
		{
			string vidInfoData = vidInfo[ i ].Trim();
			
			string[] vidData = vidInfoData.Split( ',' );
			if( vidData.Length >= 2 )
			{
				_vidVersionList.Add( vidData[ 0 ], Convert.ToInt32( vidData[ 1 ] ));
			} // if
		} // for

		return true;
	} // bool ReadVidInfo

	// ReadBundleInfo's answers as AssetCheck switches on them. 0 (list read, go on) has no case; SUCCESS is the
	// unreleased-client answer (list read, loading restarts on the unreleased list), so it is 3, not 0.
	public static class ReadBundleResultData { public const int READ_ERROR = 1, CLIENT_OUTDATED = 2, SUCCESS = 3; }

	/// <summary>
	/// Format: an optional "[x=build]" entry, then "[x=bundle version]", "[x=total size]", then
	/// "name,version[,loadOnStart[,size[,crc]]]" entries. Example
	/// "[b=5];[v=12];[s=300];Hero,4,true,120,99" with BUILD_VERSION 5 gives bundle version 12,
	/// total size 300, and Hero at version 4, size 120, CRC 99, loaded on start.
	/// </summary>
	public static int ReadBundleInfo( string infoString, bool stopAfterBundleVersion = false )
	{
		string bundleInfoString = infoString;
		string[] bundleInfo = bundleInfoString.Split( ';' );

		if( bundleInfo.Length <= 0 )
			return ReadBundleResultData.READ_ERROR;
		
		// Reset so a list without a version header leaves BundleVersion at 0.
		_bundleVersion = 0;

		int index = 0;

		// check build version
		if( bundleInfo[0].Trim().StartsWith( "[" ))
		{
			if( !ConfigManager.READ_LOCAL_BUNDLE )
			{
				string buildInfoData = bundleInfo[ 0 ].Trim();
				// Drops the first and last characters (the brackets), then takes the text after
				// the first '='.
				string buildInfoDataNoBracket = buildInfoData.Substring( 1, buildInfoData.Length - 2 );

				string[] buildData = buildInfoDataNoBracket.Split( '=' );

				int buildVersion = Convert.ToInt32( buildData[ 1 ].Trim());
				if( buildVersion > ConfigManager.BUILD_VERSION )
				{
					return ReadBundleResultData.CLIENT_OUTDATED;
				}
				else if( buildVersion < ConfigManager.BUILD_VERSION )
				{
					Debug.Log( "Unreleased client" );
					IsUnreleasedClient = true;
					// A client newer than the published list switches to the unreleased list, and
					// the caller restarts loading from it.
					ConfigManager.ASSET_BUNDLE_LIST = ConfigManager.S3URL + "endgods_bundle_unreleased.txt";
					if( !stopAfterBundleVersion )
					{
						return ReadBundleResultData.SUCCESS;
					}
				}
			}
			
			// The build entry is skipped even when READ_LOCAL_BUNDLE turns its check off.
			++index;
		}

		// proceed with bundle version
		if( bundleInfo[ index ].Trim().StartsWith( "[" ))
		{
			string bundleVersionInfoData = bundleInfo[ index ].Trim();
			string bundleVersionInfoDataNoBracket = bundleVersionInfoData.Substring( 1, bundleVersionInfoData.Length - 2 );

			string[] bundleVersionData = bundleVersionInfoDataNoBracket.Split( '=' );
			_bundleVersion = Convert.ToInt32( bundleVersionData[ 1 ].Trim());
			// send the current bundle version to analytics manager
			AnalyticsManager.Instance.SetClientVersion ();
			++index;
		}

		// proceed with total bundle size
		if( bundleInfo[ index ].Trim().StartsWith( "[" ))
		{
			string totalBundleSizeInfoData = bundleInfo[ index ].Trim();
			string totalBundleSizeInfoDataNoBracket = totalBundleSizeInfoData.Substring( 1, totalBundleSizeInfoData.Length - 2 );

			string[] totalBundleSizeData = totalBundleSizeInfoDataNoBracket.Split( '=' );
			_totalBundleSize = Convert.ToInt32( totalBundleSizeData[ 1 ].Trim());
			++index;
		}

		// don't do anything after this, if the caller is ConfigManager.CheckConfigVersion
		if( stopAfterBundleVersion )
			return 0;
				
		// The four tables are rebuilt from scratch, so bundles missing from the new list are
		// forgotten.
		_bundleVersionList.Clear();
		_bundleSizeList.Clear();
		_bundleCRCList.Clear();
		_bundleLoadOnStart.Clear();

		for( int i = index; i < bundleInfo.Length; ++i )
		{
			string bundleInfoData = bundleInfo[ i ].Trim();
			
			string[] bundleData = bundleInfoData.Split( ',' );
			if( bundleData.Length >= 2 )
			{
				string bundleName = bundleData[ 0 ].Trim();
				// int.Parse throws on a non-numeric version; Convert.ToBoolean below accepts only
				// "true"/"false" in any case.
				int bundleValue = int.Parse( bundleData[ 1 ].Trim() );
				bool bundleLoadOnStart = false;
				uint crcValue = 0;
				int sizeValue = 0;

				if( bundleData.Length > 2 )
				{
					bundleLoadOnStart = Convert.ToBoolean( bundleData[ 2 ].Trim() );
				} // if

				if( bundleData.Length > 3 )
				{
					sizeValue = Convert.ToInt32( bundleData[ 3 ].Trim() );
				}
				
				if( bundleData.Length > 4 )
				{
					crcValue = Convert.ToUInt32( bundleData[ 4 ].Trim() );
				} // if

				// Names must be unique here, because Add throws on a repeat, while the CRC table's
				// indexer simply overwrites.
				_bundleVersionList.Add( bundleName, bundleValue );
				_bundleSizeList.Add( bundleName, sizeValue );
				_bundleCRCList[ bundleName ] = crcValue;
				if( bundleLoadOnStart )
				{
					_bundleLoadOnStart.Add( bundleName );
				} // if
			} // if
		} // for

		return 0;
	} // int ReadBundleInfo

	public static bool ShouldLoadBundleOnStart( string bundleName )
	{
		return _bundleLoadOnStart.Contains( bundleName );
	} // bool ShouldLoadBundleOnStart

	/// <summary>
	/// 0 is returned when CRC checks are switched off or the bundle is unknown;
	/// LoadFromCacheOrDownload treats a CRC of 0 as no check.
	/// </summary>
	public static uint GetBundleCRC( string bundleName )
	{
		if( ConfigManager.IGNORE_BUNDLE_CRC )
			return 0;

		return _bundleCRCList.ContainsKey( bundleName ) 
			? _bundleCRCList[ bundleName ]
			: 0;
	} // uint GetBundleCRC

	public static void ClearBundleCRC()
	{
		_bundleCRCList.Clear();
	} // void ClearBundleCRC

	public static int GetBundleSize( string bundleName )
	{
		return _bundleSizeList.ContainsKey( bundleName ) 
			? _bundleSizeList[ bundleName ]
			: 0;
	} // int GetBundleSize

	public static void ClearBundleSize()
	{
		_bundleSizeList.Clear();
	} // void ClearBundleSize

	/// <summary>
	/// Replaces any entry already stored under the same name without unloading it.
	/// </summary>
	public static void LoadBundle( AssetBundle bundle, string bundleName, int version )
	{
		AssetBundleInfo assetBundleInfo;
		assetBundleInfo = new AssetBundleInfo();
		assetBundleInfo.Bundle = bundle;
		assetBundleInfo.Version = version;

		_loadedBundle[ bundleName ] = assetBundleInfo;
	} // void LoadBundle

	public static void Load( string name, string bundleName = "", bool isAsync = false, Action<List<AssetBundleItemInfo>, object> callback = null, object callbackParm = null, bool noPopup = false )
	{
		if( string.IsNullOrEmpty( name ))
			return;

		List<string> nameList = new List<string>();
		nameList.Add( name );

		ResourceManager.Load( nameList, bundleName, isAsync, callback, callbackParm, noPopup );
	} // void Load

	/// <summary>
	/// With bundle loading on, an unknown bundle name calls back at once with a null list. An empty
	/// bundle name starts nothing and calls nothing. With bundle loading off, assets come from
	/// Resources and bundleName is only copied into the results.
	/// </summary>
	public static void Load( List<string> name, string bundleName = "", bool isAsync = false, Action<List<AssetBundleItemInfo>, object> callback = null, object callbackParm = null, bool noPopup = false )
	{
		if( name.Count <= 0 )
			return;

		if( ConfigManager.LOAD_FROM_BUNDLE )
		{
			if( !string.IsNullOrEmpty( bundleName ))
			{
				int bundleVersion = 0;
				if( _bundleVersionList.ContainsKey( bundleName ) )
				{
					bundleVersion = _bundleVersionList[ bundleName ];

					// yield need to run in MonoBehavior
					ResourceManager.Instance.StartCoroutine( "_loadResource", new object[] { name, bundleName, bundleVersion, callback, callbackParm, isAsync, noPopup } );
				} // if
				else
				{
					Debug.LogError( "Attempt to load an unknown bundle " + bundleName + ". Ignore" );
					if( callback != null )
					{
						callback( null, callbackParm );
					} // if
				} // else
				return;
			} // if
		} // if
		else
		{
			ResourceManager.Instance.StartCoroutine( "_loadResource", new object[] { name, bundleName, 0, callback, callbackParm, isAsync, noPopup } );
		} // else
	} // void Load

	/// <summary>
	/// Expects parm as [names, bundleName, version, callback, callbackParm, isAsync, noPopup?];
	/// with fewer than six entries nothing runs and no callback fires. Each result's Index is the
	/// position of its name in the request list, so skipped names leave gaps.
	/// </summary>
	private IEnumerator _loadResource( object[] parm )
	{
		if( parm.Length >= 6 )
		{
			List<string> bundleItemName = (List<string>)parm[ 0 ];
			string bundleName = parm[ 1 ] as string;
			int bundleVersion = Convert.ToInt32( parm[ 2 ] );
			Action<List<AssetBundleItemInfo>, object> callback = (Action<List<AssetBundleItemInfo>, object>)parm[ 3 ];
			object callbackParm = parm[ 4 ];
			bool isAsync = Convert.ToBoolean( parm[ 5 ] );
			bool noPopup = false;

			if( parm.Length == 7 )
			{
				noPopup = Convert.ToBoolean( parm[ 6 ] );
			}

			List<AssetBundleItemInfo> result = new List<AssetBundleItemInfo>();
			UnityEngine.Object obj = null;

			if( !ConfigManager.LOAD_FROM_BUNDLE )
			{
				bool loadingShown = false;
				for( int i = 0; i < bundleItemName.Count; ++i )
				{
					if( !string.IsNullOrEmpty( bundleItemName[ i ] ))
					{
						if( isAsync )
						{
							ResourceRequest req = null;
							req = Resources.LoadAsync( bundleItemName[ i ] );

							// After one frame, a request still under half done shows the loading
							// popup, unless noPopup is set. The popup is hidden once all items are
							// in.
							yield return null;
							if( req.progress < 0.5f && !noPopup )
							{
								loadingShown = true;
								UIManager.ShowLoading( true, false, LanguageManager.GetString( 149 ));
								yield return new WaitForEndOfFrame();
							}

							yield return req;
							obj = req.asset;
						} // if
						else
						{
							obj = Resources.Load( bundleItemName[ i ] );
						} // else
						
						result.Add( new AssetBundleItemInfo{ Index = i, Name = bundleItemName[ i ], BundleName = bundleName, Obj = obj } );
					} // if
				} // for

				if( loadingShown )
				{
					UIManager.ShowLoading( false );
				}
			} // if
			else if( !String.IsNullOrEmpty( bundleName ))
			{
				if (!_bundleRequestCount.ContainsKey(bundleName))
				{
					_bundleRequestCount[bundleName] = 0;
				}
				
				// Counted before the wait so that the unload step further down sees every request
				// still in flight.
				_bundleRequestCount[bundleName]++;
				
				if (_bundleRequestCount[bundleName] > 1)
				{
					// A second request waits only while another coroutine is downloading; if
					// nothing is loading and the bundle is absent, it downloads the bundle itself.
					while (!_loadedBundle.ContainsKey(bundleName) && _bundleLoading.Contains(bundleName))
					{
						yield return null;
					}
				}
				
				if (!_loadedBundle.ContainsKey(bundleName))
				{
					string bundleLoadName = bundleName;

					uint crc = ResourceManager.GetBundleCRC( bundleName );
					// URL is the local Output folder or ASSET_BUNDLE_URL + "version_N/", plus the
					// name and ".unity3d"; e.g. version 4 of Hero gives
					// ".../version_4/Hero.unity3d". The version lets Unity reuse a cached copy of
					// the same version.
					string url = ConfigManager.READ_LOCAL_BUNDLE
						? Path.Combine( ConfigManager.CONFIG_URL, "Output" + Path.DirectorySeparatorChar )
							: ConfigManager.ASSET_BUNDLE_URL + "version_" + bundleVersion.ToString() + "/";
					url += bundleLoadName + ".unity3d";
					_bundleLoading.Add( bundleName );

					using ( WWW www = WWW.LoadFromCacheOrDownload( url, bundleVersion, crc ) ) {
						yield return www;
						
						if( www.error == null )
						{
							LoadBundle( www.assetBundle, bundleName, bundleVersion );
						} // if
						else
						{
							Debug.LogError( "Fail to load bundle: " + www.error );
						}
					} // using
					// Removed whether or not the download succeeded, so waiting requests stop
					// waiting; a failed bundle is not stored and they get an empty result.
					_bundleLoading.Remove( bundleName );
				} // if
				
				AssetBundleInfo info;
				if( _loadedBundle.TryGetValue( bundleName, out info ) && info.Bundle != null )
				{
					string finalName = string.Empty;
					for( int i = 0; i < bundleItemName.Count; ++i )
					{
						obj = null;
						// Bundle entries are looked up by the name with its path stripped, and
						// that stripped name is what the result reports.
						finalName = Helper.StripPath( bundleItemName[ i ]);
						AssetBundleInfo assetInfo = _loadedBundle[ bundleName ];
						if( assetInfo.Bundle.Contains( finalName ))
						{
							if( isAsync )
							{
								AssetBundleInfo asyncAssetInfo = _loadedBundle[ bundleName ];
								// Async loads ask for a GameObject, whereas the synchronous Load
								// below takes any type.
								AssetBundleRequest request = asyncAssetInfo.Bundle.LoadAsync( finalName, typeof( GameObject ));
								yield return request;
								obj = request.asset;
							} // if
							else
							{
								AssetBundleInfo loadedAssetInfo = _loadedBundle[ bundleName ];
								obj = loadedAssetInfo.Bundle.Load( finalName );
							} // else
						} // if

						if( obj != null )
						{
							result.Add( new AssetBundleItemInfo{ Index = i, Name = finalName, BundleName = bundleName, Obj = obj } );
						} // if
					} // for
				} // if

				if (_bundleRequestCount.ContainsKey(bundleName))
				{
					_bundleRequestCount[bundleName]--;
					// Clamped so a count reset to 0 by UnloadBundle cannot go negative.
					if (_bundleRequestCount[bundleName] <= 0)
					{
						_bundleRequestCount[bundleName] = 0;
					} // if
				} // if
				
				// for some reason, if we unload our bundle anytime we popup something, and we're loading it async,
				// it would cause UI issues for that popup (some of the children won't appear)
				// so we're just going to do ResourceManager.UnloadBundle() in InGameManager.GoToGarden() instead
				// this means that we'll have quite high memory usage thoughout our game, but that's what we'll use for
				// now so we can use async loading
				if (InGameManager.Instance == null)
				{
					if (!_bundleRequestCount.ContainsKey(bundleName) || (_bundleRequestCount[bundleName] <= 0))
					{
						if (!_bundleLoadOnStart.Contains(bundleName))
						{
							if (_loadedBundle.ContainsKey(bundleName))
							{
								if (_loadedBundle[bundleName].Bundle != null)
								{
									// Unload(false) frees the bundle but keeps assets already
									// taken out of it alive.
									_loadedBundle[bundleName].Bundle.Unload( false );
								} // if
								_loadedBundle.Remove( bundleName );
							} // if
						} // if
					} // if
				} // if
			} // else if

			// Both branches pass the same arguments; the result list may be empty but is not null
			// here.
			if( callback != null )
			{
				if( callback.Target == null ) // either a static method or an anonymous delegate
				{
					callback( result, callbackParm );
				} // if
				else // an object or object's method
				{
					callback( result, callbackParm );
				} // else
			} // if
		} // if

		yield break;
	} // IEnumerator _loadResource

	/// <summary>
	/// Unloads every loaded bundle except load-on-start ones and resets their request counts. Names
	/// are gathered first because removing from a Dictionary while enumerating it throws.
	/// </summary>
	public static void UnloadBundle()
	{
		List<string> toBeRemoved = new List<string>();

		foreach( KeyValuePair<string, AssetBundleInfo> kvp in _loadedBundle )
		{
			string bundleName = kvp.Key;
			AssetBundleInfo info = kvp.Value;
			if( _loadedBundle.ContainsKey( bundleName ) && !_bundleLoadOnStart.Contains( bundleName ))
			{
				if( info.Bundle != null )
				{
					info.Bundle.Unload( false );
				} // if
				toBeRemoved.Add( bundleName );
				
				if (_bundleRequestCount.ContainsKey(bundleName)) {
					_bundleRequestCount[bundleName] = 0;
				} // if
			} // if
		} // foreach
		
		for( int i = 0; i < toBeRemoved.Count; ++i ) {
			_loadedBundle.Remove( toBeRemoved[ i ]);
		} // for
	} // void UnloadBundle

}
