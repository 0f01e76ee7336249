/*
 * Loads each repo's text data with no bundle name and, once all have reported, sets progress to
 * full and calls _doneLoading. PreTransition polls _dbLoadedCount each frame. A repo that loads
 * nothing gets a null callback and stops that poll, so _doneLoading is not reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// used for loading text resources
/// </summary>
public class AppLoader_Static : AppLoader {
    protected override void _load()
    {
        
        _startPreTransition();
    }

    private void _startPreTransition()
    {
        _setProgress(0f, "loading...");
        _dbLoadedCount = 0;
        // Started before the loads so it is already polling when results arrive.
        StartCoroutine("PreTransition");
        List<RepoInfo> repoList = RepoManager.GetRepoInfo();
        int count = 0;
        int totalCount = repoList.Count;
        for (int i = 0; i < repoList.Count; ++i)
        {
            _setProgress((float)count / (float)totalCount, "loading db " + count + "/" + totalCount);
            ResourceManager.Load(repoList[i].Path, string.Empty, false, _doneLoadDB, repoList[i], false);
        }
    }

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
            // StopCoroutine by name only stops coroutines started by name, as PreTransition is
            // above.
            StopCoroutine("PreTransition");
        }
    }

    IEnumerator PreTransition()
    {
        bool transitToGame = false;
        List<RepoInfo> repoList = RepoManager.GetRepoInfo();
        do
        {
            // The do-while yields at least one frame even when every repo is already loaded.
            transitToGame = _dbLoadedCount >= repoList.Count;
            yield return null;
        } while (!transitToGame);

        _setProgress(1, "starting...");
        _doneLoading();
    }
}
