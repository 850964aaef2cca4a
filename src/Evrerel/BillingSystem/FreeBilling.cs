/*
 * Answers billing requests locally without any store. Item details are passed straight to the
 * handler, and a purchase is reported through a coroutine on the persistent handler object after a
 * 0.3-second wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.BillingSystem
{
	public class FreeBilling : IBillingPlatform
	{
		private GameObject go;
		private BillingHandler bHandler;

		public FreeBilling()
		{
			if (this.go == null)
			{
				this.go = new GameObject();
				this.go.name = "BillingGameObject";
				bHandler = this.go.AddComponent<BillingHandler>();
				GameObject.DontDestroyOnLoad(this.go);
			}
		}

		public void GetItemDetail(string itemID)
		{
			// Each space-separated ID gets its own details callback; for "a b" the handler
			// receives "1 a 1 0 1 0.0" and then "1 b 1 0 1 0.0".
			string[] items = itemID.Split(' ');
			for (int i = 0; i < items.Length; ++i)
			{
				bHandler.DetailsCallback(1+" "+items[i]+" "+1+" 0 "+1+" 0.0");
			}
		}

		public void PurchaseItem(string itemID)
		{
			this.bHandler.StartCoroutine(this.StoreAnswer(itemID));
		}

		private IEnumerator StoreAnswer(string itemID)
		{
			yield return new WaitForSeconds(0.3f);
			bHandler.PurchaseCallback(1+" "+itemID+" "+1+" 0");
			yield return null;
		}

		public void RestoreItems()
		{
		}
	}
}
