// Stand-in for the app's Google Play billing plugin (com.vitotechnology.common.GooglePlayBilling): unpaid unless a test says otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace SdkStandIns.Android
{
    // Replies go through UnityPlayer.UnitySendMessage to the object and methods given to the
    // Set*Callback calls, as messages of length-prefixed fields ("1 sku 1 $0.99 1 0.99").
    // Unpaid (the default): details are answered, every purchase fails with UnpaidPurchaseResult,
    // restore answers nothing owned, no renewable items. With PaidForTests set, purchases succeed
    // and are owned, and restore and getRenewableItems answer OwnedItems.
    [JavaClass("com.vitotechnology.common.GooglePlayBilling")]
    public class BillingStandIn
    {
        public const int Purchased = 0;
        public const int UserCancelled = 1;
        public const int Error = 2;
        public const int BillingUnavailable = 3;

        static BillingStandIn s_Instance;

        // For tests.
        public static bool PaidForTests;
        public static int UnpaidPurchaseResult = UserCancelled;
        public static readonly List<string> OwnedItems = new List<string>();
        public static string PriceText = "$0.99";
        public static double PriceValue = 0.99;
        public static readonly List<string> Calls = new List<string>();

        string m_CallbackObject;
        string m_DetailsMethod;
        string m_PurchaseMethod;
        string m_RestoreMethod;
        readonly HashSet<string> m_Consumable = new HashSet<string>(StringComparer.Ordinal);

        public bool Initialized;
        public string PublicKey;

        public static BillingStandIn getInstance()
        {
            if (s_Instance == null)
            {
                s_Instance = new BillingStandIn();
            }
            return s_Instance;
        }

        public void SetDetailsCallback(string gameObjectName, string methodName)
        {
            m_CallbackObject = gameObjectName;
            m_DetailsMethod = methodName;
        }

        public void SetPurchaseCallback(string gameObjectName, string methodName)
        {
            m_CallbackObject = gameObjectName;
            m_PurchaseMethod = methodName;
        }

        public void SetRestoreCallback(string gameObjectName, string methodName)
        {
            m_CallbackObject = gameObjectName;
            m_RestoreMethod = methodName;
        }

        public void Init(ActivityStandIn activity, string base64PublicKey)
        {
            Initialized = true;
            PublicKey = base64PublicKey;
            Log("Init");
        }

        // One answer per item id (ids separated by spaces).
        public void queryDetailsForItem(string itemIds)
        {
            Log("queryDetailsForItem " + itemIds);
            AnswerDetails(itemIds);
        }

        public void queryDetailsForSubscription(string itemIds)
        {
            Log("queryDetailsForSubscription " + itemIds);
            AnswerDetails(itemIds);
        }

        public void purchaseItem(string itemId)
        {
            Log("purchaseItem " + itemId);
            Purchase(itemId);
        }

        public void purchaseSubscription(string itemId)
        {
            Log("purchaseSubscription " + itemId);
            Purchase(itemId);
        }

        public void restoreItems()
        {
            Log("restoreItems");
            List<string> fields = new List<string>();
            if (PaidForTests)
            {
                lock (OwnedItems)
                {
                    fields.AddRange(OwnedItems);
                }
            }
            Send(m_RestoreMethod, fields.ToArray());
        }

        public void setItemsConsumable(string itemIds)
        {
            Log("setItemsConsumable " + itemIds);
            foreach (string id in Split(itemIds))
            {
                m_Consumable.Add(id);
            }
        }

        public string[] getRenewableItems()
        {
            if (!PaidForTests)
            {
                return new string[0];
            }
            lock (OwnedItems)
            {
                return OwnedItems.ToArray();
            }
        }

        void AnswerDetails(string itemIds)
        {
            foreach (string id in Split(itemIds))
            {
                Send(m_DetailsMethod, id, PriceText, PriceValue.ToString("R", CultureInfo.InvariantCulture));
            }
        }

        void Purchase(string itemId)
        {
            int result = PaidForTests ? Purchased : UnpaidPurchaseResult;
            if (result == Purchased && !m_Consumable.Contains(itemId ?? string.Empty))
            {
                lock (OwnedItems)
                {
                    if (!OwnedItems.Contains(itemId))
                    {
                        OwnedItems.Add(itemId);
                    }
                }
            }
            Send(m_PurchaseMethod, itemId, result.ToString(CultureInfo.InvariantCulture));
        }

        void Send(string method, params string[] fields)
        {
            if (string.IsNullOrEmpty(m_CallbackObject) || string.IsNullOrEmpty(method))
            {
                return;
            }
            UnityPlayerStandIn.UnitySendMessage(m_CallbackObject, method, Encode(fields));
        }

        // Each field as its word count followed by its words.
        static string Encode(string[] fields)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string f in fields)
            {
                string[] words = (f ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (sb.Length > 0)
                {
                    sb.Append(' ');
                }
                sb.Append(words.Length.ToString(CultureInfo.InvariantCulture));
                foreach (string w in words)
                {
                    sb.Append(' ').Append(w);
                }
            }
            return sb.ToString();
        }

        static string[] Split(string ids)
        {
            return (ids ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static void Log(string call)
        {
            lock (Calls)
            {
                Calls.Add(call);
            }
        }

        static void ResetStandIn()
        {
            s_Instance = null;
            PaidForTests = false;
            UnpaidPurchaseResult = UserCancelled;
            lock (OwnedItems)
            {
                OwnedItems.Clear();
            }
            PriceText = "$0.99";
            PriceValue = 0.99;
            lock (Calls)
            {
                Calls.Clear();
            }
        }
    }
}
