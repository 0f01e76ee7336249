/*
 * Forwards game analytics hooks to the MAT SDK through a single instance that persists across
 * scenes. Start subscribes only to AnalyticsManager's OnSetGameSetup. When that fires, the SDK is
 * initialized from ConfigManager's IDs, a session is measured, and the remaining handlers are
 * attached. Only the custom and Facebook user IDs, generic events and in-app purchases reach the
 * SDK; the other handlers do nothing. Each resume from pause measures another session.
 */
using UnityEngine;
using System;

using MATSDK;

using DalvaDor;

public class MATManager : MonoBehaviour
{
	static MATManager _instance;
	
	public static MATManager Instance { get { return _instance; } }


	void Awake()
	{
		// A later instance returns here without taking the slot, so its Start sees _instance !=
		// this and never subscribes.
		if (MATManager.Instance != null) {
			return;
		}
		
		// DontDestroyOnLoad keeps the first instance, with its subscriptions, alive across scene
		// loads.
		DontDestroyOnLoad(this);
		_instance = this;
	}
	
	// Use this for initialization
	void Start ()
	{
		if (_instance != this) {
			return;
		}
		AnalyticsManager.Instance.OnSetGameSetup += OnSetGameSetup;
	}

	void OnApplicationPause (bool pauseStatus)
	{
		// pauseStatus is false when the app returns to the foreground, so each resume is reported
		// as a session.
		if (!pauseStatus) {
			MATBinding.MeasureSession();
		}
	}
	
	public void OnSetGameSetup()
	{
		// Init runs before the MeasureSession call and the subscriptions below, so no handler
		// reaches the SDK before it is initialized.
		MATBinding.Init(ConfigManager.MAT_ADVERTISERID, ConfigManager.MAT_CONVERSIONKEY);
		Debug.Log("MAT" + ConfigManager.MAT_ADVERTISERID);
		
		MATBinding.MeasureSession();

		// Handlers are attached here rather than in Start, so events raised before game setup
		// never reach this class.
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
	/// Handlers whose body is only "// none" are still subscribed but send nothing.
	/// </summary>
	public void OnSetClientVersion()
	{
		// none
	}
	
	public void OnErrorEvent(string message)
	{
		// none
	}

	public void OnSetCustomUserID(string UID)
	{
		MATBinding.SetUserId(UID);
	}
	
	public void OnSetAccountType( string accounttype )
	{
		// none
	}
	
	public void OnSetFacebookUserID(string UID)
	{
		MATBinding.SetFacebookUserId(UID);
	}

	public void OnSetGTokenUserID(string UID)
	{
		// none
	}

	
	public void OnSendEvent(string eventname, string eventvalue)
	{
		MATEvent matEvent = new MATEvent(eventname);
		// The value travels as attribute1; OnSendEvent("level", "3") measures an event named
		// "level" with attribute1 "3".
		matEvent.attribute1 = eventvalue;
		MATBinding.MeasureEvent(matEvent);
	}
	
	public void OnSendEventWithValue(string eventname, Single eventvalue)
	{
		MATEvent matEvent = new MATEvent(eventname);
		// float.ToString uses the current culture, so 1.5 can become "1,5" in some locales.
		matEvent.attribute1 = eventvalue.ToString();
		MATBinding.MeasureEvent(matEvent);
	}

	public void OnRegisterAcc(AnalyticsManager.AM_ACCMETHOD method)
	{
		// none
	}
	
	public void OnUpgradeAcc()
	{
		// none
	}
	
	public void OnGainRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
	{
		// none
	}

	public void OnGainRes_IAP(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, PrileTia.Endgods.Domain.Enum.IAPType iaptype)
	{
		// none
	}

	public void OnSpendRes(AnalyticsManager.AM_CURRENCY currencytype, int amount, AnalyticsManager.AM_ITEMTYPE itemtype, string itemid)
	{
		// none
	}
	
	public void OnBattleStart(GAMETYPE gametype, GAMEFACTION faction, PrileTia.Endgods.Domain.Deck deck, int id)
	{
		// none
	}
	
	public void OnBattleEnd(bool isCompleted, GAMETYPE gametype, GAMEFACTION faction, float matchduration, int id)
	{
		// none
	}

	public void OnInAppPurchase(float amount, PrileTia.Endgods.Domain.Enum.IAPType iaptype)
	{
		// Purchases use the fixed name "PURCHASE", the currency code "USD" taken from the enum
		// name, the IAP type's enum name as content type, and the amount widened to double as
		// revenue.
		MATEvent matEvent = new MATEvent("PURCHASE");
		matEvent.currencyCode = AnalyticsManager.AM_CURRENCY.USD.ToString();
		matEvent.contentType = iaptype.ToString();
		matEvent.revenue = (Double)amount;
		MATBinding.MeasureEvent(matEvent);
	}
}
