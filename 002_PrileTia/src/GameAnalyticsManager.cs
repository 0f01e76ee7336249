/*
 * Forwards AnalyticsManager events to the GameAnalytics SDK. Start attaches OnSetGameSetup; when
 * AnalyticsManager.Init fires it, every entry of the SDK's Build list is set to the client version
 * and the other handlers are subscribed. Account calls become design events or custom dimensions,
 * currency gains and spends become resource events, battles become progression events, and
 * purchases become business events. Duplicate components are destroyed in Awake, leaving one
 * subscriber.
 */
using UnityEngine;
using PrileTia.Endgods.Common.Networking;

public class GameAnalyticsManager : MonoBehaviour {

    private static GameAnalyticsManager _instance;

    public static GameAnalyticsManager Instance { get { return _instance; } }

	// Use this for initialization
	void Awake () {
        // Unlike the other listeners, a duplicate destroys its whole GameObject, so only the first
        // instance survives.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        GameObject.DontDestroyOnLoad(this);
        _instance = this;
	}

	// Use this for initialization
	void Start () {
        // Guards against running on an instance other than the registered one;
        // AnalyticsManager.Instance must already exist.
        if (_instance != this)
        {
            return;
        }
        AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
	}

    #region AnalyticsManager
    public void OnSetGameSetup() {
        // Writes the same client version string into each Build entry; with an empty list nothing
        // is written.
        for (int i=0;i< GameAnalyticsSDK.GameAnalytics.SettingsGA.Build.Length;i++) {
            GameAnalyticsSDK.GameAnalytics.SettingsGA.Build[i] = ConfigManager.GetClientVersion();
        }

        // Subscriptions happen only after the Build entries are set, and a second Init subscribes
        // each handler again.
        AnalyticsManager.Instance.OnSetClientVersion += OnSetClientVersion;
        AnalyticsManager.Instance.OnErrorEvent += OnErrorEvent;
        AnalyticsManager.Instance.OnSetAccountType += OnSetAccountType;
        AnalyticsManager.Instance.OnSetCustomUserID += OnSetCustomUserID;
        AnalyticsManager.Instance.OnSetFacebookUserID += OnSetFacebookUserID;
        AnalyticsManager.Instance.OnSetGTokenUserID += OnSetGTokenUserID;
        AnalyticsManager.Instance.OnSendEvent += OnSendEvent;
        AnalyticsManager.Instance.OnSendEventWithValue += OnSendEventWithValue;
        AnalyticsManager.Instance.OnRegisterAcc += OnRegisterAcc;
        AnalyticsManager.Instance.OnUpgradeAcc += OnUpgradeAcc;
        AnalyticsManager.Instance.OnSpendRes += OnSpendRes;
        AnalyticsManager.Instance.OnGainRes += OnGainRes;
        AnalyticsManager.Instance.OnGainRes_IAP += OnGainRes_IAP;
        AnalyticsManager.Instance.OnBattleStart += OnBattleStart;
        AnalyticsManager.Instance.OnBattleEnd += OnBattleEnd;
        AnalyticsManager.Instance.OnInAppPurchase += OnInAppPurchase;
    }

    /// <summary>
    /// Rewrites every Build entry with the value ConfigManager.GetClientVersion returns at the
    /// moment of the call.
    /// </summary>
    public void OnSetClientVersion()
    {
        for (int i = 0; i < GameAnalyticsSDK.GameAnalytics.SettingsGA.Build.Length; i++)
        {
            GameAnalyticsSDK.GameAnalytics.SettingsGA.Build[i] = ConfigManager.GetClientVersion();
        }
    }

    public void OnErrorEvent(string message)
    {
        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GA_Error.GAErrorSeverity.GAErrorSeverityError, message);
    }

    public void OnSetCustomUserID(string UID)
    {
        GameAnalyticsSDK.GameAnalytics.SettingsGA.SetCustomUserID(UID);
    }

    public void OnSetAccountType(string accounttype)
    {
        // Dimension 01 is first set to null, then to the new account type.
        GameAnalyticsSDK.GameAnalytics.SetCustomDimension01(null);
        GameAnalyticsSDK.GameAnalytics.SetCustomDimension01(accounttype);
    }

    public void OnSetFacebookUserID(string UID)
    {
        // Dimension 02 records which account source was linked; the GToken handler below sets it
        // to GTOKEN but sends no id.
        GameAnalyticsSDK.GameAnalytics.SetFacebookId(UID);
        GameAnalyticsSDK.GameAnalytics.SetCustomDimension02("FACEBOOK");
    }

    public void OnSetGTokenUserID(string UID)
    {
        GameAnalyticsSDK.GameAnalytics.SetCustomDimension02("GTOKEN");
    }

    public void OnSendEvent(string eventname, string eventvalue)
    {
        // Only the event name is forwarded; eventvalue is not sent to this SDK.
        GameAnalyticsSDK.GA_Design.NewEvent(eventname);
    }

    public void OnSendEventWithValue(string eventname, float eventvalue)
    {
        GameAnalyticsSDK.GA_Design.NewEvent(eventname, eventvalue);
    }

    public void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
    {
        // Produces design event ids such as "ACCOUNT:GUEST" or "ACCOUNT:FACEBOOK" from the enum
        // name.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ACCOUNT:" + method.ToString());
    }

    public void OnUpgradeAcc()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ACCOUNT:UPGRADE");
    }

    public void OnGainRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
        // Gains use the Source flow type and spends below use Sink; currency and item type are
        // sent as their enum names.
        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, currencytype.ToString(), amount, itemtype.ToString(), itemid);
    }

    public void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, PrileTia.Endgods.Domain.Enum.IAPType iaptype)
    {
        // Same as OnGainRes, except the IAP type name takes the place of the item id.
        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, currencytype.ToString(), amount, itemtype.ToString(), iaptype.ToString());
    }

    public void OnSpendRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
    {
        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencytype.ToString(), amount, itemtype.ToString(), itemid);
    }

    public void OnBattleStart(GAMETYPE gametype, GAMEFACTION faction, PrileTia.Endgods.Domain.Deck deck, int id)
    {
        // The game type, faction and id become the three progression levels of a start event.
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, gametype.ToString(), faction.ToString(), id.ToString());
        for (int i = 0; i < deck.SelectedHeroes.Count; i++)
        {
            // For faction X, game type Y and hero H the design event id is "X_HERO:Y:H", one per
            // selected hero; deck must be non-null.
            GameAnalyticsSDK.GA_Design.NewEvent(faction.ToString()+"_HERO:"+gametype.ToString() + ":" + deck.SelectedHeroes[i].ToString());
        }
    }

    public void OnBattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, int id)
    {
        // isCompleted picks Complete or Fail; the float duration is cast to int, which truncates,
        // so 93.7 becomes 93.
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(isCompleted ? GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete : GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, gametype.ToString(), faction.ToString(), id.ToString(), (int)matchduration);
    }

    public void OnInAppPurchase(float amount, PrileTia.Endgods.Domain.Enum.IAPType iaptype)
    {
        // The float amount is multiplied by 100 and truncated to int, so 2.5 becomes 250; the cart
        // type is the fixed string "iapwindow".
        GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(AnalyticsManager.AM_CURRENCY.USD.ToString(), (int)(amount*100), AnalyticsManager.AM_ITEMTYPE.IAP.ToString() , iaptype.ToString(), "iapwindow");
    }

    #endregion
}
