/*
 * On Start, initializes OneSignal push notifications with the app id and project number below.
 * Each received message is then logged at error level.
 */
using UnityEngine;
using System.Collections.Generic;

public class OneSignalPushRegister : MonoBehaviour
{
    private const string OneSignalAppId = "YOUR_ONESIGNAL_APP_ID";
    private const string GoogleProjectNumber = "YOUR_GCM_PROJECT_NUMBER";

    // Use this for initialization
    void Start ()
    {
        OneSignal.Init(OneSignalAppId, GoogleProjectNumber, HandleNotification);
    }

    // Notification Handler
    private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        Debug.LogError("got notification: " + message);
    }
}
