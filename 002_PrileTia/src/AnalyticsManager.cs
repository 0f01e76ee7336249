/*
 * Acts as a central analytics dispatcher: gameplay, account and store code call its public
 * methods, and each method passes its arguments unchanged to a matching delegate property if one
 * is set. Listener components attach themselves to OnSetGameSetup in their Start, and Init fires
 * that delegate so each listener can then subscribe its handlers to the other properties. The
 * order therefore matters: Awake registers the singleton, listeners attach in Start, and Init runs
 * after that. Any call made before a handler is attached finds the delegate null and is dropped
 * without error.
 */
using UnityEngine;
using System;
using PrileTia.Endgods.Common.Networking;
using PrileTia.Endgods.Common.UI;

public class AnalyticsManager : MonoBehaviour {

    /// <summary>
    /// Set only by the first Awake that finds no instance; a later copy leaves this reference
    /// unchanged.
    /// </summary>
    private static AnalyticsManager _instance;

    public static AnalyticsManager Instance { get { return _instance; } }

    public enum AM_ACCMETHOD
    {
        GUEST,
        ENDGODS,
        FACEBOOK,
        GTOKEN
    }

    public enum AM_CURRENCY
    {
        GOLD,
        GEM,
        USD
    }

    public enum AM_ITEMTYPE
    {
        IAP,
        PORTRAIT,
        SKIN,
        HERO,
        DONATION,
        PVE,
        PVP
    }


    // Use this for initialization
    void Awake()
    {
        // A second AnalyticsManager returns here without registering, so it stays alive but is not
        // reachable through Instance and receives no subscribers.
        if (Instance != null)
        {
            return;
        }

        // Keeps the singleton alive across scene loads, so delegates subscribed by listeners
        // persist from scene to scene.
        GameObject.DontDestroyOnLoad(this);
        _instance = this;
    }

    /// <summary>
    /// Invokes every handler attached to OnSetGameSetup in subscription order. If Init runs twice,
    /// listeners re-run their setup and subscribe their handlers a second time, so every later
    /// event reaches them twice.
    /// </summary>
    public void Init()
    {
        if (OnSetGameSetup != null)
        {
            OnSetGameSetup();
        }
    }

    #region Delegates

    public delegate void AM_Callback();

    public delegate void AM_Callback_UID(string UID);

    public delegate void AM_Callback_Method(AM_ACCMETHOD method);

    public delegate void AM_Callback_Event(string eventname, string eventvalue);

    public delegate void AM_Callback_Event_Value(string eventname, float eventvalue);

    public delegate void AM_Callback_SpendRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid);

    public delegate void AM_Callback_GainRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid);

    public delegate void AM_Callback_GainRes_Match(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, GAMETYPE gametype);

    public delegate void AM_Callback_GainRes_IAP(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, PrileTia.Endgods.Domain.Enum.IAPType iaptype);

    public delegate void AM_Callback_BattleStart(GAMETYPE gametype, GAMEFACTION faction, PrileTia.Endgods.Domain.Deck deck, int id);

    public delegate void AM_Callback_BattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, int id);

    public delegate void AM_Callback_InAppPurchase(float amount, PrileTia.Endgods.Domain.Enum.IAPType iaptype);

    #endregion

    #region Props

    /// <summary>
    /// Plain settable delegate properties: listeners combine into them with +=, which builds a
    /// multicast delegate, while assigning with = would replace every handler already attached.
    /// </summary>
    public AM_Callback OnSetGameSetup { get; set; }
    public AM_Callback OnSetClientVersion { get; set; }
    public AM_Callback_UID OnErrorEvent { get; set; }
    public AM_Callback_UID OnSetAccountType { get; set; }
    public AM_Callback_UID OnSetCustomUserID { get; set; }
    public AM_Callback_UID OnSetFacebookUserID { get; set; }
    public AM_Callback_UID OnSetGTokenUserID { get; set; }
    public AM_Callback_Event OnSendEvent { get; set; }
    public AM_Callback_Event_Value OnSendEventWithValue { get; set; }
    public AM_Callback_Method OnRegisterAcc { get; set; }
    public AM_Callback OnUpgradeAcc { get; set; }
    public AM_Callback_SpendRes OnSpendRes { get; set; }
    public AM_Callback_GainRes OnGainRes { get; set; }
    public AM_Callback_GainRes_Match OnGainRes_Match { get; set; }
    public AM_Callback_GainRes_IAP OnGainRes_IAP { get; set; }
    public AM_Callback_BattleStart OnBattleStart { get; set; }
    public AM_Callback_BattleEnd OnBattleEnd { get; set; }

    public AM_Callback_InAppPurchase OnInAppPurchase { get; set; }

    #endregion

    #region Common

    public void SetGameSetup()
    {

    }

    public void SetClientVersion()
    {
        // A null delegate means no listener has subscribed yet; with several listeners each is
        // called in turn, and an exception in one stops the ones after it.
        if (OnSetClientVersion != null)
        {
            OnSetClientVersion();
        }
    }

    public void ErrorEvent(string message)
    {
        if (OnErrorEvent != null)
        {
            OnErrorEvent(message);
        }
    }

    public void SendEvent(string eventname, string eventvalue)
    {
        if (OnSendEvent != null)
        {
            OnSendEvent(eventname, eventvalue);
        }
    }

    /// <summary>
    /// Overload chosen by the compile-time type of the second argument: SendEvent("x", 3f) goes to
    /// OnSendEventWithValue, while SendEvent("x", "3") goes to OnSendEvent.
    /// </summary>
    public void SendEvent(string eventname, float eventvalue)
    {
        if (OnSendEventWithValue != null)
        {
            OnSendEventWithValue(eventname, eventvalue);
        }
    }

    public void SetCustomUserID(string UID)
    {
        if (OnSetCustomUserID != null)
        {
            OnSetCustomUserID(UID);
        }
    }

    public void SetFacebookUserID(string UID)
    {
        if (OnSetFacebookUserID != null)
        {
            OnSetFacebookUserID(UID);
        }
    }

    public void SetGTokenUserID(string UID)
    {
        if (OnSetGTokenUserID != null)
        {
            OnSetGTokenUserID(UID);
        }
    }

    public void SetAccountType(string accounttype)
    {
        if (OnSetAccountType != null)
        {
            OnSetAccountType(accounttype);
        }
    }

    public void RegisterAcc(AM_ACCMETHOD method)
    {
        if (OnRegisterAcc != null)
        {
            OnRegisterAcc(method);
        }
    }

    public void UpgradeAcc()
    {
        if (OnUpgradeAcc != null)
        {
            OnUpgradeAcc();
        }
    }

    #endregion

    #region Monetary

    /// <summary>
    /// Amount and item id are passed on as given; nothing here checks sign, range or null.
    /// </summary>
    public void SpendRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, string itemid)
    {
        if (OnSpendRes != null)
        {
            OnSpendRes(currencytype, amount, itemtype, itemid);
        }
    }

    public void GainRes(AM_CURRENCY currencytype, int amount,AM_ITEMTYPE itemtype, string itemid)
    {
        if (OnGainRes != null)
        {
            OnGainRes(currencytype, amount, itemtype, itemid);
        }
    }

    /// <summary>
    /// Selected over the string overload when the last argument is an IAPType, routing to
    /// OnGainRes_IAP instead of OnGainRes.
    /// </summary>
    public void GainRes(AM_CURRENCY currencytype, int amount, AM_ITEMTYPE itemtype, PrileTia.Endgods.Domain.Enum.IAPType iaptype)
    {
        if (OnGainRes_IAP != null)
        {
            OnGainRes_IAP(currencytype, amount, itemtype, iaptype);
        }
    }

    #endregion

    #region Battle

    /// <summary>
    /// When the caller omits id, 999 is passed through to the handlers as is.
    /// </summary>
    public void BattleStart(GAMETYPE gametype, GAMEFACTION faction, PrileTia.Endgods.Domain.Deck deck, int id=999)
    {
        if (OnBattleStart != null)
        {
            OnBattleStart(gametype, faction, deck, id);
        }
    }

    /// <summary>
    /// matchduration stays a float here; each listener decides how to convert it.
    /// </summary>
    public void BattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, int id = 999)
    {
        if (OnBattleEnd != null)
        {
            OnBattleEnd(isCompleted, gametype, faction, matchduration, id);
        }
    }
    #endregion

    #region API

    /// <summary>
    /// Amount is forwarded as a float; listeners label it as USD themselves.
    /// </summary>
    public void InAppPurchase(float amount, PrileTia.Endgods.Domain.Enum.IAPType iaptype)
    {
        if (OnInAppPurchase != null)
        {
            OnInAppPurchase(amount, iaptype);
        }
    }

    #endregion
}
