/*
 * Simulates a store inside the editor. Details are returned at once with a "TestPrice" field,
 * while purchases, subscriptions and restores are answered by coroutines on the persistent handler
 * after 0.3 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.BillingSystem
{
	public class UnityEditorTestBilling : IBillingPlatform
	{
		private GameObject go;
		private BillingHandler bHandler;

		public UnityEditorTestBilling()
		{
			if (this.go == null)
			{
				this.go = new GameObject();
				this.go.name = "BillingGameObject";
				bHandler = this.go.AddComponent<BillingHandler>();
				GameObject.DontDestroyOnLoad(this.go);
			}
		}

		public void Init(string base64PublicKey)
		{
		}

		public void GetItemDetail(string itemID)
		{
			string[] items = itemID.Split(' ');
			for (int i = 0; i < items.Length; ++i)
			{
				// For itemID "x" the handler gets "1 x 1 TestPrice 1 0.0", once per
				// space-separated ID.
				bHandler.DetailsCallback(1+" "+items[i]+" "+1+" TestPrice "+1+" 0.0");
			}
		}

		public void PurchaseItem(string itemID)
		{
			this.bHandler.StartCoroutine(this.StoreAnswer(itemID));
		}

		public void PurchaseSubscription(string itemID)
		{
			this.bHandler.StartCoroutine(this.StoreAnswer(itemID));
		}

		private IEnumerator StoreAnswer(string itemID)
		{
			yield return new WaitForSeconds(0.3f);
			// Subscriptions share this path, so both report "1 <id> 1 0".
			bHandler.PurchaseCallback(1+" "+itemID+" "+1+" 0");
			yield return null;
		}

		public void RestoreItems()
		{
			this.bHandler.StartCoroutine(this.RestoreAnswer());
		}

		private IEnumerator RestoreAnswer()
		{
			yield return new WaitForSeconds(0.3f);
			// Always restores the same fixed item ID, whatever was bought.
			this.bHandler.RestoreCallback(1+" sw2.RED_planet");
			yield return null;
		}
	}
}
