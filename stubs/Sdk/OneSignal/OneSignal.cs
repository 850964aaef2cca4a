// Stand-in for OneSignal's Unity SDK (OneSignal, OSNotificationOpenedResult): initialisation is recorded; tests raise opened notifications.
using System.Collections.Generic;

public class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public class UnityBuilder
    {
        internal string m_AppId;
        internal NotificationOpened m_Opened;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            m_Opened = inNotificationOpenedDelegate;
            return this;
        }

        /// <summary>
        /// Only stores this builder for tests, unlike the SDK's EndInit, which starts the native
        /// SDK; nothing registers with OneSignal's service.
        /// </summary>
        public void EndInit()
        {
            s_Initialized = this;
        }
    }

    static UnityBuilder s_Initialized;

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; } = OSInFocusDisplayOption.InAppAlert;

    // For tests: the app id given to the last finished StartInit, or null.
    public static string InitializedAppId
    {
        get { return s_Initialized != null ? s_Initialized.m_AppId : null; }
    }

    /// <summary>
    /// googleProjectNumber is ignored here; the builder keeps only the app id.
    /// </summary>
    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder { m_AppId = appID };
    }

    // For tests: the user opens a push notification; false when the SDK was not initialised
    // with an opened handler.
    public static bool SimulateNotificationOpened(string title, string body, Dictionary<string, object> additionalData)
    {
        if (s_Initialized == null || s_Initialized.m_Opened == null)
        {
            return false;
        }
        OSNotificationOpenedResult result = new OSNotificationOpenedResult
        {
            notification = new OSNotification
            {
                payload = new OSNotificationPayload
                {
                    title = title,
                    body = body,
                    additionalData = additionalData ?? new Dictionary<string, object>()
                }
            }
        };
        s_Initialized.m_Opened(result);
        return true;
    }

    internal static void ResetStandIn()
    {
        s_Initialized = null;
        inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
    }
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public string title;
    public string body;
    public Dictionary<string, object> additionalData;
}
