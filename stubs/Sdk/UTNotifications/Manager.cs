// Stand-in for UTNotifications (UTNotifications.Manager, ReceivedNotification): local notifications are kept in a list, never shown; tests raise clicks.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData)
        {
            this.title = title;
            this.text = text;
            this.id = id;
            this.userData = userData ?? new Dictionary<string, string>();
        }

        public readonly string title;
        public readonly string text;
        public readonly int id;
        public readonly IDictionary<string, string> userData;
    }

    public class ScheduledNotification
    {
        public DateTime TriggerDateTime;
        public string Title;
        public string Text;
        public int Id;
        public Dictionary<string, string> UserData;
    }

    public class Manager
    {
        public delegate void OnNotificationClickHandler(ReceivedNotification notification);

        static Manager s_Instance;

        readonly List<ScheduledNotification> m_Scheduled = new List<ScheduledNotification>();

        public event OnNotificationClickHandler OnNotificationClicked;

        public static Manager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new Manager();
                }
                return s_Instance;
            }
        }

        public bool Initialized { get; private set; }

        // For tests: the notifications waiting to fire, in the order scheduled.
        public IList<ScheduledNotification> Scheduled
        {
            get { return m_Scheduled.AsReadOnly(); }
        }

        /// <summary>
        /// Every argument is ignored and the answer is always true, whereas the library's
        /// Initialize can report that it failed.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications = false, int startId = 0, bool incrementalId = false)
        {
            Initialized = true;
            return true;
        }

        // A notification with the same id replaces the earlier one.
        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            // notificationProfile and badgeNumber are ignored, and nothing fires at the trigger
            // time: the entry waits in the list until it is cancelled, replaced or clicked by a
            // test.
            CancelNotification(id);
            m_Scheduled.Add(new ScheduledNotification
            {
                TriggerDateTime = triggerDateTime,
                Title = title,
                Text = text,
                Id = id,
                UserData = userData != null ? new Dictionary<string, string>(userData) : new Dictionary<string, string>()
            });
        }

        public void CancelNotification(int id)
        {
            m_Scheduled.RemoveAll(n => n.Id == id);
        }

        // For tests: the user opens the scheduled notification with that id (it leaves the list);
        // false when there is none.
        public bool SimulateClick(int id)
        {
            ScheduledNotification n = m_Scheduled.Find(x => x.Id == id);
            if (n == null)
            {
                return false;
            }
            m_Scheduled.Remove(n);
            SimulateClick(new ReceivedNotification(n.Title, n.Text, n.Id, n.UserData));
            return true;
        }

        // For tests: the user opens this notification.
        public void SimulateClick(ReceivedNotification notification)
        {
            if (OnNotificationClicked != null)
            {
                OnNotificationClicked(notification);
            }
        }

        internal static void ResetStandIn()
        {
            s_Instance = null;
        }
    }
}
