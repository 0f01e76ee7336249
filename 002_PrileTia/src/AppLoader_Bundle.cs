/*
 * Runs the startup loader as a chain of coroutines. ServerCheck reads a semicolon-separated server
 * status, and CheckVideo then either loads local DB data directly or runs VideoCheck, which
 * compares remote video versions with files in persistent storage before AssetCheck reads the
 * bundle list. DownloadAndCacheBundles fetches the config bundle and then each asset bundle
 * through Unity's cache, throttled by a shared slot count, and each _downloadBundle retries on its
 * own. When the static completed count reaches the list size, _doneBundleDownload loads the DB
 * repos and _getVideo fetches videos the same way, ending in _doneLoading. Failures put a message
 * in OutputParameter and fire one of the inherited delegate lists.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;

public class AppLoader_Bundle : AppLoader
{
	/// <summary>
	/// Upper limit on concurrent bundle or video downloads. A value of 0 or less disables the wait
	/// loops, and repeated errors lower it toward 1.
	/// </summary>
	private static int maxThreadCount;
	/// <summary>
	/// Number of download slots in use. It goes up before each download coroutine starts and down
	/// only when that download succeeds, so a retrying download keeps its slot.
	/// </summary>
	private static int downloadThread;
	/// <summary>
	/// Bundles finished or already cached, compared with the size of
	/// ResourceManager.BundleVersionList to detect completion.
	/// </summary>
	private static int bundleDownloadedCount;
	private static float downloadProgress = 1.0f;
	private static float downloadPercent;

	/// <summary>
	/// Videos present or finished, compared with the count from ResourceManager.GetVidInfo to
	/// detect completion.
	/// </summary>
	private static int videoDownloadedCount;
	private static float videoPercent;

	/// <summary>
	/// Estimated bytes received so far across all bundle downloads, summed from each download's
	/// progress times its listed size.
	/// </summary>
	private static int downloadedSize;

	/// <summary>
	/// Local video versions keyed by name. VideoCheck fills it from the persistent-data file names,
	/// and _getVideo reads it to delete superseded files.
	/// </summary>
	private Dictionary<string, int> localVidVer = new Dictionary<string, int>();

	public int MaxDownloadThread;
	/// <summary>
	/// Retries after the first failed attempt, so 3 allows up to four attempts per bundle or video.
	/// </summary>
	public int MaxRetryCount = 3;
	public float RetryInterval = 3.0f;
	public string CheckServerText;
	public string ContactServerText;
	/// <summary>
	/// Each time the shared error count reaches a multiple of this value, maxThreadCount drops by
	/// one. With 3, the 3rd, 6th and 9th failures each reduce it.
	/// </summary>
	public int ReduceThreadByError = 3;
	/// <summary>
	/// Counts failures from bundle and video downloads together.
	/// </summary>
	private static int numBundleError;

	public List<string> LoadingDBText = new List<string>();
	public List<string> LoadingAssetText = new List<string>();
	public List<string> VideoLoadingText = new List<string>();
    /// <summary>
    /// Message IDs resolved through LanguageManager.GetString for the error messages raised below.
    /// </summary>
    public int MSGID_UpdateGameWithLauncher = 465;
    public int MSGID_ServerInactive = 466;
    public int MSGID_ServerStatusUnknown = 467;
    public int MSGID_ErrorReadingBundleInfo = 468;
    public int MSGID_ClientOutdated = 469;
	/// <summary>
	/// Copies the inspector thread limit into the static field before starting the check chain at
	/// ServerCheck.
	/// </summary>
	protected override void _load()
	{
		maxThreadCount = this.MaxDownloadThread;
        StartCoroutine("ServerCheck");
	}

    public void CheckVideo()
    {
        // Without bundle loading, the video and asset checks are skipped and DB data is loaded
        // directly.
        if (!ConfigManager.LOAD_FROM_BUNDLE)
        {
            _startPreTransition();
        }        
        else
        {
            StartCoroutine("VideoCheck");
        }
    }

    /// <summary>
    /// Reads the second line of the remote version file and of the local current_ver.txt and
    /// compares them as System.Version values. An older local version raises the launcher-update
    /// message; otherwise DB loading starts. A failed request does nothing further.
    /// </summary>
    IEnumerator PcVersionCheck()
    {
        WWW www = new WWW(ConfigManager.S3VersionFileUrl);
        yield return www;

        if (www.error == null)
        {
            List<string> result = new List<string>(www.text.Split('\n'));
            Version latestGameVer = new Version(result[1]);
            string current_ver = File.ReadAllLines("current_ver.txt")[1];
            Version currentGamever = new Version(current_ver);

            if (currentGamever < latestGameVer)
            {
                DATASET data = new DATASET();
                data.Add("message", LanguageManager.GetString(MSGID_UpdateGameWithLauncher));
                OutputParameter = data;
                UIEventDelegate.Execute(this.OnErrorDelegateList);
            }
            else
                _startPreTransition();
        }
    }

	public void CheckAssetBundle()
	{
		StartCoroutine("AssetCheck", true);
	}
	public void CheckBundleVersion()
	{
		StartCoroutine("AssetCheck", false);
	}
	public void StartDownload()
	{
		StartCoroutine("DownloadAndCacheBundles");
	}
	IEnumerator ServerCheck()
	{
		_setProgress(0f, CheckServerText);
		// The timestamp query parameter makes each request URL differ between runs.
		string url = ConfigManager.SERVER_STATE_URL + "?p=" + Helper.TimeStamp;
                WWW www = new WWW(url);
		while (!www.isDone)
		{
			_setProgress(www.progress, CheckServerText);
			yield return null;
		}

		if (www.error == null)
		{
            Dictionary<string, string> serverStatusDict = new Dictionary<string, string>();
            string serverState = www.text;
            // Parses text such as "server_active:false;message:Down" into key/value pairs. Pieces
            // without a colon are skipped, and only the text between the first and second colon is
            // kept as the value.
            string[] temp = serverState.Split(';');
            for (int i = 0; i < temp.Length; i++)
            {
                string[] keyValue = temp[i].Trim().Split(':');
                if (keyValue.Length >= 2)
                    serverStatusDict[keyValue[0]] = keyValue[1];
            }

            if (serverStatusDict.ContainsKey("server_active"))
            {
                // Convert.ToBoolean accepts "true" or "false" in any case. An active server falls
                // through to CheckVideo.
                bool isActive = Convert.ToBoolean(serverStatusDict["server_active"]);
                if (!isActive)
                {
                    string message = LanguageManager.GetString(MSGID_ServerInactive);
                    // A message sent by the server replaces the localized default.
                    if (serverStatusDict.ContainsKey("message"))
                    {
                        message = serverStatusDict["message"];
                    }
                    DATASET data = new DATASET();
                    data.Add("message", message);
                    OutputParameter = data;
                    UIEventDelegate.Execute(this.OnErrorDelegateList);
                    yield break;
                }
            }
            else
            {
                // A response without server_active fires the separate server-state-unknown
                // delegate list rather than the general error list.
                Debug.Log("Fail to get server status");
                DATASET data = new DATASET();
                data.Add("message", LanguageManager.GetString(MSGID_ServerStatusUnknown));
                OutputParameter = data;
                UIEventDelegate.Execute(this.OnServerStateUnknownDelegateList);
                yield break;
            }
		}
		else
		{
			Debug.Log("Fail to get server status: " + www.error);
			DATASET data = new DATASET();
			data.Add("message", www.error);
			OutputParameter = data;
			UIEventDelegate.Execute(this.OnErrorDelegateList);
			yield break;
		}

        CheckVideo();
    }
    /// <summary>
    /// Fetches the video version list and, if any video needs updating, reports it and stops;
    /// otherwise the chain continues to the asset check.
    /// </summary>
    IEnumerator VideoCheck()
    {
        _setProgress(0f, ContactServerText);
        string url = ConfigManager.VID_VERSION_LIST;
        // Local bundle reads keep the URL unchanged, while remote requests get a timestamp query.
        if (!ConfigManager.READ_LOCAL_BUNDLE)
            url += "?p=" + Helper.TimeStamp;
        WWW vidWWW = new WWW(url);
        while (!vidWWW.isDone)
        {
            _setProgress(vidWWW.progress, ContactServerText);
            yield return null;
        }

        if (vidWWW.error == null)
        {
            // If the video list can't be parsed, the checks below are skipped and the chain moves
            // on to the asset check.
            if (ResourceManager.ReadVidInfo(vidWWW.text))
            {
                string fullFileName = string.Empty;

                string filename = string.Empty;
                int version = 0;

                string localFullFileName = string.Empty;
                string localFileName = string.Empty;
                int localVersion = 0;
                int index = 0;
                DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath);
                FileInfo[] files = dirInfo.GetFiles("*" + ConfigManager.VID_FILE_EXTENSION);
                for (int i = 0; i < files.Length; i++)
                {
                    localFullFileName = Path.GetFileName(files[i].FullName);
                    // Local files are named name@version plus the extension, so a file named
                    // clip@3 followed by the extension yields key clip and version 3. Files
                    // without '@' are ignored.
                    index = localFullFileName.LastIndexOf('@');
                    if (index < 0)
                        continue;
                    localFileName = localFullFileName.Substring(0, index);
                    index++;
                    localVersion = Convert.ToInt32(localFullFileName.Substring(index, localFullFileName.LastIndexOf('.') - index));
                    localVidVer[localFileName] = localVersion;
                }

                Dictionary<string, int> vidVersionList = ResourceManager.GetVidInfo();
                foreach (var pair in vidVersionList)
                {
                    filename = pair.Key;
                    version = Convert.ToInt32(pair.Value);

                    fullFileName = filename + "@" + version + ConfigManager.VID_FILE_EXTENSION;

                    // An update is reported when the remote version is newer than the local one or
                    // the exact versioned file is absent. The first such video fires the
                    // video-update delegate list and ends the check.
                    if ((localVidVer.ContainsKey(filename) && localVidVer[filename] < version) || !File.Exists(Application.persistentDataPath + "/" + fullFileName))
                    {
                        DATASET data = new DATASET();
                        data.Add("message", string.Empty);
                        OutputParameter = data;
                        UIEventDelegate.Execute(this.OnVideoUpdateDelegateList);
                        yield break;
                    }
                }
            }
        }
        else
        {
            Debug.Log("Fail to load vid info: " + vidWWW.error);
            DATASET data = new DATASET();
            data.Add("message", vidWWW.error);
            OutputParameter = data;
            UIEventDelegate.Execute(this.OnErrorDelegateList);
            yield break;
        }
        CheckAssetBundle();
    }
	/// <summary>
	/// Fetches and parses the asset bundle list. doDownload is true when called from
	/// CheckAssetBundle and false from CheckBundleVersion.
	/// </summary>
	IEnumerator AssetCheck(bool doDownload)
	{
		string url = ConfigManager.ASSET_BUNDLE_LIST;
		if (!ConfigManager.READ_LOCAL_BUNDLE)
			url += "?p=" + Helper.TimeStamp;
		WWW bundleWWW = new WWW(url);
		while (!bundleWWW.isDone)
		{
			_setProgress(bundleWWW.progress, ContactServerText);
			yield return null;
		}

		if (bundleWWW.error == null)
		{
			// READ_ERROR and CLIENT_OUTDATED each raise a localized message on their own delegate
			// list.
			int result = ResourceManager.ReadBundleInfo(bundleWWW.text, false);
			switch (result)
			{
				case ResourceManager.ReadBundleResultData.READ_ERROR:
                    Debug.Log("error reading bundle info");
					{
						DATASET data = new DATASET();
                        data.Add("message", LanguageManager.GetString(MSGID_ErrorReadingBundleInfo));
						OutputParameter = data;
					}
					UIEventDelegate.Execute(this.OnErrorDelegateList);
					yield break;
				case ResourceManager.ReadBundleResultData.CLIENT_OUTDATED:
					{
						DATASET data = new DATASET();
                        data.Add("message", LanguageManager.GetString(MSGID_ClientOutdated));
						OutputParameter = data;
					}
					UIEventDelegate.Execute(this.OnClientOutdatedDelegateList);
					yield break;
				case ResourceManager.ReadBundleResultData.SUCCESS:
					if (doDownload)
					{
						_load();
						yield break;
					}
					break;
			}
		}
		else
		{
            Debug.Log("Error reading bundle info: " + bundleWWW.error);
			DATASET data = new DATASET();
			data.Add("message", bundleWWW.error);
			OutputParameter = data;
			UIEventDelegate.Execute(this.OnErrorDelegateList);
			yield break;
		}

		// With no stored version, for example on a first run, the comparison is skipped. A stored
		// version below ResourceManager.BundleVersion fires the bundle-update delegate list
		// instead of continuing; _doneBundleDownload writes the stored value.
		if (PlayerPrefs.HasKey(ConfigManager.GAME_BUNDLE_VERSION))
		{
			int localBundleVersion = PlayerPrefs.GetInt(ConfigManager.GAME_BUNDLE_VERSION);
			if (localBundleVersion < ResourceManager.BundleVersion)
			{
				DATASET data = new DATASET();
				data.Add("message", string.Empty);
                OutputParameter = data;
                UIEventDelegate.Execute(this.OnBundleUpdateDelegateList);
				yield break;
			}
		}
		if (doDownload)
			StartDownload();
	}

	IEnumerator DownloadAndCacheBundles()
	{

		// Sets the cache limit and waits for Unity's cache to be ready before any
		// LoadFromCacheOrDownload call.
		Caching.maximumAvailableDiskSpace = ConfigManager.MAX_CACHE_SPACE;
		Debug.Log("CACHE: " + Caching.spaceOccupied);
		while (!Caching.ready)
			yield return null;

		int configVersion = ResourceManager.ConfigVersion;
		// A CRC of 0 makes LoadFromCacheOrDownload skip the CRC check for the config bundle.
		uint configCrc = 0;
		//download config from server
		string configURL = ConfigManager.READ_LOCAL_BUNDLE ? Path.Combine(ConfigManager.CONFIG_URL, "Output" + Path.DirectorySeparatorChar) : ConfigManager.CONFIG_URL + "version_" + configVersion + "/";
		Debug.Log("config url: " + configURL);
		// The config version doubles as the cache version, so a new version number forces a fresh
		// download while the same number is served from cache.
		using (WWW www = WWW.LoadFromCacheOrDownload(configURL + "GameConfig.unity3d", configVersion, configCrc))
		{
			while (!www.isDone)
			{
				_setProgress(www.progress, ContactServerText);
				yield return null;
			}

			if (www.error == null)
			{
				TextAsset txt = www.assetBundle.Load("game.config", typeof(TextAsset)) as TextAsset;
				// The game.config text is applied before the bundle list is walked, and the bundle
				// is then unloaded along with its loaded objects.
				ConfigManager.InitConfig(txt.text, false);
				www.assetBundle.Unload(true);
			}
			else
			{
				Debug.Log("Fail to load bundle: " + www.error);
				DATASET data = new DATASET();
				data.Add("message", "Fail to load bundle: " + www.error);
				OutputParameter = data;
				UIEventDelegate.Execute(this.OnErrorDelegateList);
				yield break;
			}
		}

		if (ConfigManager.IGNORE_BUNDLE_CRC)
			ResourceManager.ClearBundleCRC();

		downloadThread = 0;
		string bundleName = string.Empty;
		string bundleLoadName = string.Empty;
		int size = 0;
		int version = 0;
		uint crc = 0;
		foreach (var pair in ResourceManager.BundleVersionList)
		{
			bundleName = pair.Key;
			version = Convert.ToInt32(pair.Value);
			size = ResourceManager.GetBundleSize(bundleName);
			bundleLoadName = bundleName;


			crc = ResourceManager.GetBundleCRC(bundleName);
			// Remote bundles live under version_N/, so version 12 gives version_12/name.unity3d.
			// Local reads use the Output directory under CONFIG_URL.
			string bundleurl = ConfigManager.READ_LOCAL_BUNDLE ? Path.Combine(ConfigManager.CONFIG_URL, "Output" + Path.DirectorySeparatorChar) : ConfigManager.ASSET_BUNDLE_URL + "version_" + version + "/";
			bundleurl += bundleLoadName + ".unity3d";

			// Bundles marked to load on start are always fetched through the cache so they can be
			// handed to ResourceManager. Other bundles are fetched only when this version isn't
			// cached.
			if (ResourceManager.ShouldLoadBundleOnStart(bundleName) || !Caching.IsVersionCached(bundleurl, version))
			{
				Debug.Log("threads: " + downloadThread);
				// Polls once a second until a slot frees up. With maxThreadCount at 0 or less
				// there is no limit.
				while (maxThreadCount > 0 && downloadThread >= maxThreadCount)
					yield return new WaitForSeconds(1);
				downloadThread++;
				// StartCoroutine by name takes a single argument, so the parameters go in an
				// object array whose last element is the retry count.
				StartCoroutine("_downloadBundle", new object[] { bundleName, bundleurl, version, crc, size, 0 });
			}
			else
			{
				// A cached bundle counts as done at once. If it is the last one counted,
				// completion starts here and the loop ends.
				bundleDownloadedCount++;
				if (bundleDownloadedCount >= ResourceManager.BundleVersionList.Count)
				{
					_setProgress(1, _getLoadingText(1, LOADING_TEXT_TYPE.asset, true));
					StartCoroutine("_doneBundleDownload");
					break;
				}
			}
		}
	}

	/// <summary>
	/// Downloads one bundle and updates the shared progress. On failure it either starts a fresh
	/// copy of itself with retryCount + 1 or reports the error and stops everything.
	/// </summary>
	IEnumerator _downloadBundle(object[] parm)
	{
		if (parm == null)
			yield break;
		string bundleName = (string)parm[0];
		string bundleurl = (string)parm[1];
		int version = Convert.ToInt32(parm[2]);
		uint crc = Convert.ToUInt32(parm[3]);
		int size = Convert.ToInt32(parm[4]);
		int retryCount = Convert.ToInt32(parm[5]);

		int last_doneSize = 0;
		int cur_doneSize = 0;

		// Sets the shared percent from completed bundles before this download reports any bytes.
		downloadPercent = (float)bundleDownloadedCount / (float)ResourceManager.BundleVersionList.Count;
		using (WWW www = WWW.LoadFromCacheOrDownload(bundleurl, version, crc))
		{
			while (!www.isDone)
			{
				// Progress is converted to estimated bytes, and only the change since the last
				// frame is added to the shared total. For size 1000, progress 0.25 and then 0.6
				// adds 250 and then 350.
				cur_doneSize = Mathf.RoundToInt(www.progress * size);
				downloadedSize += (cur_doneSize - last_doneSize);
				last_doneSize = cur_doneSize;

				downloadPercent = (float)downloadedSize / (float)ResourceManager.TotalBundleSize;
				_setProgress(downloadPercent, _getLoadingText(downloadPercent, LOADING_TEXT_TYPE.asset, true));
				yield return null;
			}

			if (www.error != null)
			{
				numBundleError++;

				if (www.assetBundle != null)
					www.assetBundle.Unload(true);

				// Takes this attempt's share back out of the total so a retry starts from zero.
				downloadedSize -= last_doneSize;
				if (retryCount < this.MaxRetryCount)
				{
					// The clamp keeps the limit at 1 or more, so 4 becomes 3 and 1 stays 1.
					if (maxThreadCount > 0 && numBundleError % ReduceThreadByError <= 0)
					{
						maxThreadCount = Mathf.Clamp(maxThreadCount - 1, 1, maxThreadCount);
						Debug.Log("Reduce Thread count: " + maxThreadCount);
					}

					retryCount++;
					yield return new WaitForSeconds(this.RetryInterval);
					Debug.Log("Retry: " + retryCount + " : " + bundleName + " : " + (www.error != null ? www.error : string.Empty));
					// The slot is not released here; the new coroutine inherits it.
					StartCoroutine("_downloadBundle", new object[] { bundleName, bundleurl, version, crc, size, retryCount }); 
					yield break;
				}
				else
				{					
					Debug.Log("Error downloading bundle: " + bundleurl + " : " + www.error);
					DATASET data = new DATASET();
					data.Add("message", "Fail to download bundle: " + www.error);
					OutputParameter = data;
					UIEventDelegate.Execute(this.OnErrorDelegateList);
					// Stops every coroutine on this component, including other downloads and the
					// dispatch loop.
					StopAllCoroutines();
					yield break;
				}
			}
			else
			{
				// Tops up the total to the full listed size in case the last progress reading was
				// below 1.
				cur_doneSize = size;
				downloadedSize += (cur_doneSize - last_doneSize);
				last_doneSize = cur_doneSize;

				// Bundles needed at start are handed to ResourceManager. The rest are unloaded
				// after LoadFromCacheOrDownload has stored them.
				if (ResourceManager.ShouldLoadBundleOnStart(bundleName))
					ResourceManager.LoadBundle(www.assetBundle, bundleName, version);
				else
					www.assetBundle.Unload(true);

				downloadThread--;
				bundleDownloadedCount++;
				// Whichever download finishes last starts _doneBundleDownload.
				if (bundleDownloadedCount >= ResourceManager.BundleVersionList.Count)
				{
					_setProgress(1, _getLoadingText(1, LOADING_TEXT_TYPE.asset, true));
					StartCoroutine("_doneBundleDownload");
				}
			}
		}
	}

	IEnumerator _doneBundleDownload()
	{
		Debug.Log("done load bundle");

		// Stores the bundle version so a later AssetCheck compares against it.
		PlayerPrefs.SetInt(ConfigManager.GAME_BUNDLE_VERSION, ResourceManager.BundleVersion);

		List<RepoInfo> repoList = RepoManager.GetRepoInfo();
		// Resets the counter, requests each repo's DB, then waits each frame until the counter
		// reaches the repo count.
		_dbLoadedCount = 0;
		int totalCount = repoList.Count;
		for (int i = 0; i < repoList.Count; ++i)
		{
			ResourceManager.Load(repoList[i].Path, "DB", false, _doneLoadDB, repoList[i], false);
		}

		while (_dbLoadedCount < totalCount)
		{
			yield return null;
		}

		Debug.Log("done load DB");
		
		string url = ConfigManager.VID_VERSION_LIST;
		if (!ConfigManager.READ_LOCAL_BUNDLE)
			url += "?p=" + Helper.TimeStamp;
		StartCoroutine("_getVideo", url);
	}

	/// <summary>
	/// Walks the parsed video list with the same test as VideoCheck and throttles downloads with
	/// the shared slot count, which is reset first.
	/// </summary>
	IEnumerator _getVideo(string url)
	{
		downloadThread = 0;
				string fullFileName = string.Empty;

				string filename = string.Empty;
				int version = 0;

                Dictionary<string, int> vidVersionList = ResourceManager.GetVidInfo();

				foreach (var pair in vidVersionList)
				{
					filename = pair.Key;
					version = Convert.ToInt32(pair.Value);

					fullFileName = filename + "@" + version + ConfigManager.VID_FILE_EXTENSION;

					if ((localVidVer.ContainsKey(filename) && localVidVer[filename] < version) || !File.Exists(Application.persistentDataPath + "/" + fullFileName))
					{
						// An older local file is deleted before the new version is fetched. This
						// relies on localVidVer, which only VideoCheck fills.
						if (localVidVer.ContainsKey(filename) && localVidVer[filename] < version)
						{
							File.Delete(Application.persistentDataPath + "/" + filename + "@" + localVidVer[filename] + ConfigManager.VID_FILE_EXTENSION);
						}

						while (maxThreadCount > 0 && downloadThread >= maxThreadCount)
							yield return new WaitForSeconds(1);
						downloadThread++;
						StartCoroutine("_downloadVideo", new object[] { filename, fullFileName, 0 });

					}
					else
					{
						// Videos already present count as done, and the last one counted starts
						// _doneDownloadVideo.
						videoDownloadedCount++;
						if (videoDownloadedCount >= ResourceManager.GetVidInfo().Count)
						{
							StartCoroutine("_doneDownloadVideo");
						}
					}
				}
	}

	IEnumerator _downloadVideo(object[] parm)
	{
		if (parm == null)
			yield break;
		string filename = (string)parm[0];
		string fullFileName = (string)parm[1];
		int retryCount = Convert.ToInt32(parm[2]);

		Debug.Log(fullFileName + " not available, need to download");
		// The remote file name carries no version; the version appears only in the local name the
		// file is saved under.
		WWW vidAssetWWW = new WWW(ConfigManager.VID_URL + filename + ConfigManager.VID_FILE_EXTENSION);
		float totalCount = (float)ResourceManager.GetVidInfo().Count;
		while (!vidAssetWWW.isDone)
		{
			// Progress here reflects only finished videos, so it holds steady while a single file
			// downloads.
			videoPercent = (float)videoDownloadedCount / totalCount;
			_setProgress(videoPercent, _getLoadingText(videoPercent, LOADING_TEXT_TYPE.video, true));
			yield return null;
		}

		if (vidAssetWWW.error == null)
		{
			// Saves under the versioned name, such as clip@4 plus the extension, which VideoCheck
			// later parses.
			File.WriteAllBytes(Application.persistentDataPath + "/" + fullFileName, vidAssetWWW.bytes);
		}
		else
		{
			// Errors feed the same counter and thread reduction as bundle errors, and the slot
			// stays held across retries.
			numBundleError++;
			if (retryCount < this.MaxRetryCount)
			{
                if (maxThreadCount > 0 && numBundleError % ReduceThreadByError <= 0)
                {
                    maxThreadCount = Mathf.Clamp(maxThreadCount - 1, 1, maxThreadCount);
                }

				retryCount++;
				yield return new WaitForSeconds(this.RetryInterval);
				Debug.Log("Retry: " + retryCount + " : " + filename);
				StartCoroutine("_downloadVideo", new object[] { filename, fullFileName, retryCount });
				yield break;
			}
			
			Debug.Log(vidAssetWWW.error);
			DATASET data = new DATASET();
			data.Add("message", "Fail to download video: " + vidAssetWWW.error);
			OutputParameter = data;
			UIEventDelegate.Execute(this.OnErrorDelegateList);
			StopAllCoroutines();
			yield break;
		}

		// Reached only on success; frees the slot and counts the video.
		downloadThread--;
		videoDownloadedCount++;
		if (videoDownloadedCount >= ResourceManager.GetVidInfo().Count)
		{
			StartCoroutine("_doneDownloadVideo");
		}
	}

	IEnumerator _doneDownloadVideo()
	{
		// Resets the slot count, shows full progress and hands off to _doneLoading.
		downloadThread = 0;
		_setProgress(1, "starting...");
		_doneLoading();
		yield break;
	}

	
	#region tools

	/// <summary>
	/// Picks a message by how far loading has got. With four texts, 0.5 selects index 2 and 1.0 is
	/// clamped to the last index, 3. With includePercent set, 0.5 appends " (50.000%)".
	/// </summary>
	private string _getLoadingText(float percent, LOADING_TEXT_TYPE type, bool includePercent = false)
	{
		List<string> textList = new List<string>();
		switch (type)
		{
			// Unknown types fall back to the DB texts.
			default:
			case LOADING_TEXT_TYPE.db:
				textList = LoadingDBText;
				break;
			case LOADING_TEXT_TYPE.asset:
				textList = LoadingAssetText;
				break;
			case LOADING_TEXT_TYPE.video:
				textList = VideoLoadingText;
				break;
		}
		int index = Mathf.Clamp(Mathf.FloorToInt(percent * textList.Count), 0, textList.Count - 1);
		return textList[index] + (includePercent ? " (" + (percent * 100).ToString("0.000") + "%)" : string.Empty);
	}
	#endregion
	#region temp

	/// <summary>
	/// Passes the first loaded item's text to the repo's LoadCallback under its ID, or null when
	/// nothing loaded.
	/// </summary>
	void _doneLoadDB(List<AssetBundleItemInfo> obj, object parm)
	{
		RepoInfo info = (RepoInfo)parm;
		if (obj != null && obj.Count > 0)
		{
			TextAsset txt = obj[0].Obj as TextAsset;
			info.LoadCallback(info.ID, txt.text);
		}
		else
		{
			info.LoadCallback(info.ID, null);
		}
	}

	/// <summary>
	/// PreTransition starts before the loads are issued, so it is already polling when results
	/// arrive.
	/// </summary>
	void _startPreTransition()
	{
		_setProgress(0f, "loading...");
		_dbLoadedCount = 0;
		StartCoroutine("PreTransition");
		List<RepoInfo> repoList = RepoManager.GetRepoInfo();

		int count = 0;
		int totalCount = repoList.Count;
		float percent = 0;
		for (int i = 0; i < repoList.Count; ++i)
		{
			percent = (float)count / (float)totalCount;
			_setProgress(percent, _getLoadingText(percent, LOADING_TEXT_TYPE.db, true));
			ResourceManager.Load(repoList[i].Path, "DB", false, _doneLoadDB, repoList[i], false);
		}
	}

	/// <summary>
	/// Polls every frame, at least once, until all repos report loaded, then fetches the video list
	/// and waits for _getVideo. When VideoCheck has not run, localVidVer is empty and only missing
	/// video files are fetched.
	/// </summary>
	IEnumerator PreTransition()
	{
		bool transitToGame = false;
		List<RepoInfo> repoList = RepoManager.GetRepoInfo();
		do
		{
			transitToGame = _dbLoadedCount >= repoList.Count;
			yield return null;
		} while (!transitToGame);

		string url = ConfigManager.VID_VERSION_LIST;
		if (!ConfigManager.READ_LOCAL_BUNDLE)
			url += "?p=" + Helper.TimeStamp;

		_setProgress(1, "checking additional data...");
		WWW vidWWW = new WWW(url);
		yield return vidWWW;

		// On a failed request or an unparsed list, the coroutine ends here.
		if (vidWWW.error == null)
		{
			if (ResourceManager.ReadVidInfo(vidWWW.text))
			{
				yield return StartCoroutine("_getVideo", url);
			}
		}
	}

	#endregion

    /// <summary>
    /// Selects which inspector text list _getLoadingText reads.
    /// </summary>
    private enum LOADING_TEXT_TYPE { db, asset, video };

}
