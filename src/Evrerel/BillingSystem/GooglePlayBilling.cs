/*
 * Forwards billing requests to an Android Java plugin singleton through JNI calls. The constructor
 * creates a persistent handler object and registers that object's name and callback method names
 * with the plugin, so results arrive later on that object rather than as return values. Every
 * public method does nothing, or returns null, when the plugin instance could not be obtained.
 */
using UnityEngine;

namespace Evrerel.BillingSystem
{
	public class GooglePlayBilling : IBillingPlatform
	{
		private GameObject go;
		private AndroidJavaObject BillingPlugin;
		/// <summary>
		/// Used both as the created object's name and as the callback target given to the plugin,
		/// which keeps the two in step.
		/// </summary>
		private string gameObjectName = "BillingGameObject";

		public GooglePlayBilling()
		{
			if (this.go == null)
			{
				this.go = new GameObject();
				this.go.name = this.gameObjectName;
				this.go.AddComponent<BillingHandler>();
				GameObject.DontDestroyOnLoad(this.go);
			}

			// The Java class handle is disposed after getInstance, but the returned instance is
			// kept for later calls.
			using(AndroidJavaClass plugin = new AndroidJavaClass("com.vitotechnology.common.GooglePlayBilling"))
			{
				this.BillingPlugin = plugin.CallStatic<AndroidJavaObject>("getInstance");
			}

			if(this.BillingPlugin!=null)
			{
				this.BillingPlugin.Call("SetDetailsCallback", this.gameObjectName, "DetailsCallback");
				this.BillingPlugin.Call("SetPurchaseCallback", this.gameObjectName, "PurchaseCallback");
				this.BillingPlugin.Call("SetRestoreCallback", this.gameObjectName, "RestoreCallback");
			}
		}

		public void Init(string base64PublicKey)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			// The current Android activity is read from UnityPlayer and passed to the plugin
			// together with the key; both handles are released after the call.
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					this.BillingPlugin.Call("Init", activity, base64PublicKey);
				}
			}
		}

		public void GetItemDetail(string itemID)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("queryDetailsForItem", itemID);
		}

		public void GetSubscriptionDetail(string itemID)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("queryDetailsForSubscription", itemID);
		}

		public void PurchaseItem(string itemID)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("purchaseItem", itemID);
		}

		public void PurchaseSubscription(string itemID)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("purchaseSubscription", itemID);
		}

		public void ReplaceSubscription(string itemID)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("purchaseSubscription", itemID);
		}

		public void RestoreItems()
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("restoreItems");
		}

		public void SetItemsConsumable(string itemIDs)
		{
			if (this.BillingPlugin == null)
			{
				return;
			}

			this.BillingPlugin.Call("setItemsConsumable", itemIDs);
		}

		public string[] GetRenewableItems()
		{
			if (this.BillingPlugin == null)
			{
				return null;
			}

			// The Java array is copied element by element into a new managed array of the same
			// length.
			string[] list = this.BillingPlugin.Call<string[]>("getRenewableItems");
			int n = list.Length;
			string[] res = new string[n];
			for (int i = 0; i < n; ++i)
			{
				res[i] = list[i];
			}
			return res;
		}
	}
}
