/*
 * Loading screen node that starts app start-up. StartLoad initialises the config, graphics,
 * repository and analytics managers in that order and then calls the virtual _load. The base _load
 * at once reports that loading is done through the static AppLoadedEvent; an override can show
 * progress with _setProgress and calls _doneLoading when it has finished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AppLoader : UINode
{	
    public UISlider ProgressBar;
    public UILabel MessageLabel;

    [HideInInspector] public List<UIEventDelegate> OnServerStateUnknownDelegateList = new List<UIEventDelegate>(); 
    [HideInInspector] public List<UIEventDelegate> OnErrorDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnVideoUpdateDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnBundleUpdateDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnClientOutdatedDelegateList = new List<UIEventDelegate>();

    #region Action
    public delegate void AppLoadedEventHandler();
    /// <summary>
    /// Static, so its subscribers hear completion from any AppLoader instance.
    /// </summary>
    public static event AppLoadedEventHandler AppLoadedEvent;

    /// <summary>
    /// Static count shared across instances, raised once per DBLoaded call.
    /// </summary>
    protected static int _dbLoadedCount = 0;
    #endregion

    #region Public
    public void StartLoad()
    {
        ConfigManager.Init();
        GraphicManager.Init();
        RepoManager.Init();

        AnalyticsManager.Instance.Init();
        _load();
    }
    #endregion

    #region Protected/Virtual
    protected void _setProgress(float progress, string msg)
    {
        if(ProgressBar != null)
        {
            ProgressBar.value = progress;
            // The bar is hidden for a progress of 0 or less and shown otherwise, for example at
            // 0.5.
            ProgressBar.gameObject.SetActive(progress > 0f);
        }

        if(MessageLabel != null)
        {
            MessageLabel.text = msg;
        }
    }

    protected virtual void _load()
    {
        _doneLoading();
    }
    #endregion

    #region Private
    protected void _doneLoading()
    {
        // With no subscribers, finishing the load has no effect.
        if (AppLoadedEvent != null)
            AppLoadedEvent();
    }
    #endregion

    #region Utilities
    public static void DBLoaded()
    {
        _dbLoadedCount++;
    }
    #endregion
}
