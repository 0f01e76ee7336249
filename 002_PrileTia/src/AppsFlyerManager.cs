/*
 * Forwards AnalyticsManager events to the AppsFlyer SDK. Start attaches OnSetGameSetup to the
 * shared AnalyticsManager; when that fires, the SDK is configured, an app launch is tracked and
 * the remaining handlers are subscribed. Most handlers build a Dictionary of string keys and
 * values from their arguments and pass it to AppsFlyer.trackRichEvent under a fixed event name or
 * the game type name. Some handlers only log or have empty bodies, so those analytics calls reach
 * this SDK without sending anything.
 */
using PrileTia.Endgods.Common.Networking;
using PrileTia.Endgods.Domain.Enum;
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyerManager : MonoBehaviour
{
    /// <summary>
    /// Inspector-set strings read in OnSetGameSetup, so they must hold their values before
    /// AnalyticsManager.Init runs.
    /// </summary>
    public string DevKey = string.Empty;
    public string IOSAppID = string.Empty;
    public string AndroidAppID = string.Empty;

    private static AppsFlyerManager _instance;


    public static AppsFlyerManager instance { get { return _instance; } }

    // Use this for initialization
    void Awake()
    {
        // A duplicate returns without registering and stays in the scene, but its Start exits
        // early so it never subscribes.
        if (instance != null)
        {
            return;
        }

        GameObject.DontDestroyOnLoad(this);
        _instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Only the registered instance subscribes. AnalyticsManager.Instance must already exist
        // here, which holds when its Awake has run before this Start.
        if (_instance != this)
        {
            return;
        }
        AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
    }

    #region AnalyticsManager

    /// <summary>
    /// The key and app id are set before trackAppLaunch, and the other handlers are attached only
    /// after launch tracking, so analytics calls made before Init never reach AppsFlyer.
    /// </summary>
    public void OnSetGameSetup()
    {
        AppsFlyer.setAppsFlyerKey(DevKey);

        AppsFlyer.setAppID(AndroidAppID);
        AppsFlyer.trackAppLaunch();

        // Each run of this method adds another copy of every handler below, so a repeated Init
        // doubles the events sent.
        AnalyticsManager.Instance.OnSetClientVersion += OnSetClientVersion;
        AnalyticsManager.Instance.OnErrorEvent += OnErrorEvent;
        AnalyticsManager.Instance.OnSetAccountType += OnSetAccountType;
        AnalyticsManager.Instance.OnSetCustomUserID += OnSetCustomUserID;
        AnalyticsManager.Instance.OnSetFacebookUserID += OnSetFacebookUserID;
        AnalyticsManager.Instance.OnSetGTokenUserID += OnSetGTokenUserID;
        AnalyticsManager.Instance.OnSendEvent += OnSendEvent;
        AnalyticsManager.Instance.OnRegisterAcc += OnRegisterAcc;
        AnalyticsManager.Instance.OnUpgradeAcc += OnUpgradeAcc;
        AnalyticsManager.Instance.OnSpendRes += OnSpendRes;
        AnalyticsManager.Instance.OnGainRes += OnGainRes;
        AnalyticsManager.Instance.OnGainRes_IAP += OnGainRes_IAP;
        AnalyticsManager.Instance.OnBattleStart += OnBattleStart;
        AnalyticsManager.Instance.OnBattleEnd += OnBattleEnd;
        AnalyticsManager.Instance.OnInAppPurchase += OnInAppPurchase;
    }

    public void OnSetClientVersion()
    {
    }

    public void OnErrorEvent(string message)
    {
    }

    /// <summary>
    /// The UID is passed to the SDK unchanged; the log line only records that the call happened.
    /// </summary>
    public void OnSetCustomUserID(string UID)
    {
        Debug.Log("appsflyer SetCustomUserID");
        AppsFlyer.setCustomerUserID(UID);
    }

    public void OnSetAccountType(string accounttype)
    {
    }

    public void OnSetFacebookUserID(string UID)
    {
    }

    public void OnSetGTokenUserID(string UID)
    {
    }

    public void OnSendEvent(string eventname, string eventvalue)
    {
        Debug.Log("appsflyer OnSendEvent " + eventname);
        // Both name and value strings go to the SDK exactly as given.
        AppsFlyer.trackEvent(eventname, eventvalue);
    }
    public void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
    {
        Debug.Log("appsflyer OnRegisterAcc");
        // The registration method is sent as its enum name, for example GUEST or FACEBOOK.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "REGISTRATION_METHOD", method.ToString() } };
        AppsFlyer.trackRichEvent("COMPLETE_REGISTRATION", eventValues);
    }

    public void OnLoginAcc(AnalyticsManager.AM_ACCMETHOD method)
    {
        Debug.Log("appsflyer OnRegisterAcc");
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "LOGIN", method.ToString() } };
        AppsFlyer.trackRichEvent("LOGIN", eventValues);
    }

    public void OnUpgradeAcc()
    {
        Debug.Log("appsflyer OnUpgradeAcc");
    }

    public void OnGainRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
        Debug.Log("appsflyer OnGainRes");
        // Maps itemid to CONTENT_ID and the enums to their names; keys are sent exactly as
        // written, including any spaces inside the quotes.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "CONTENT_ID", itemid }, { "CONTENT_TYPE", itemtype.ToString() }, { "PRICE  ", amount.ToString() }, { "QUANTITY ", currencytype.ToString() } };
        AppsFlyer.trackRichEvent("GAIN_CREDITS", eventValues);
    }

    public void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, IAPType iaptype)
    {
        Debug.Log("appsflyer OnGainRes_IAP");
        // Uses the same GAIN_CREDITS event name as OnGainRes but a different set of keys, and
        // iaptype is not placed in the dictionary.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "CONTENT_TYPE", itemtype.ToString() }, { "QUANTITY  ", amount.ToString() }, { "CURRENCY ", currencytype.ToString() } };
        AppsFlyer.trackRichEvent("GAIN_CREDITS", eventValues);
    }

    public void OnSpendRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
        Debug.Log("appsflyer OnSpendRes");
        // Sent under SPENT_CREDITS, with the amount as PRICE and the currency enum name as
        // CURRENCY.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "CONTENT_ID", itemid }, { "CONTENT_TYPE", itemtype.ToString() }, { "PRICE", amount.ToString() }, { "CURRENCY", currencytype.ToString() } };
        AppsFlyer.trackRichEvent("SPENT_CREDITS", eventValues);
    }

    public void OnBattleStart(GAMETYPE gametype, GAMEFACTION faction, PrileTia.Endgods.Domain.Deck deck, int id)
    {
        Debug.Log("appsflyer OnBattleStart");
        // The server time is converted to UTC and formatted with DateTime.ToString(), so the text
        // follows the current culture's date format.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "CONTENT_TYPE", "BATTLE" }, { "CONTENT_ID", faction.ToString() }, { "LEVEL", id.ToString() }, {"EVENT_START",GameClientMgr.GetServerTime().ToUniversalTime().ToString()} };
        AppsFlyer.trackRichEvent(gametype.ToString(), eventValues);

        // deck must be non-null; with zero selected heroes only the battle event above is sent,
        // otherwise one extra event per hero follows under the same game type name.
        for (int i = 0; i < deck.SelectedHeroes.Count; i++)
        {
            Dictionary<string, string> eventValues2 = new Dictionary<string, string> { { "CONTENT_TYPE ", "HERO" }, { "CONTENT_ID", deck.SelectedHeroes[i].ToString() }, { "LEVEL", id.ToString() } };
            AppsFlyer.trackRichEvent(gametype.ToString(), eventValues2);
        }
    }

    public void OnBattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, int id)
    {
        Debug.Log("appsflyer OnBattleEnd");
        // isCompleted becomes "True" or "False" via bool.ToString(); matchduration is not included
        // in this event.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "CONTENT_TYPE", "BATTLE" }, { "CONTENT_ID", faction.ToString() }, { "LEVEL", id.ToString() },{ "EVENT_END", GameClientMgr.GetServerTime().ToUniversalTime().ToString() },{ "SUCCESS", isCompleted.ToString()} };
        AppsFlyer.trackRichEvent(gametype.ToString(), eventValues);
    }

    public void OnInAppPurchase(float amount, IAPType iaptype)
    {
        Debug.Log("appsflyer OnInAppPurchase");
        // The currency value is the enum name USD, and the float amount is formatted with the
        // current culture, so the decimal separator can differ by device.
        Dictionary<string, string> eventValues = new Dictionary<string, string> { { "CURRENCY", AnalyticsManager.AM_CURRENCY.USD.ToString() }, { "REVENUE", amount.ToString() }, { "CONTENT_TYPE", iaptype.ToString() } };
        AppsFlyer.trackRichEvent("PURCHASE", eventValues);
    }

    #endregion
}
