/*
 * Receives billing messages as strings, splits them into fields and hands them to Billing.Instance
 * as product details, purchase results or restored items.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Evrerel.BillingSystem
{
public class BillingHandler : MonoBehaviour 
{
	public void DetailsCallback(string msg)
	{
		String[] result = processMessageString(msg);
		string sku = result[0];
		string thisDescription = result[1];
		double price = Convert.ToDouble(result[2]);

		Billing.Instance.OnDetailsUpdated(sku, thisDescription, price);

	}


	public void PurchaseCallback(string msg)
	{
		String[] result = processMessageString(msg);
		string sku = result[0];
		// The second field is a numeric status, cast to Billing.PurchaseResult.
		int status = Convert.ToInt16(result[1]);

		Billing.Instance.OnPurchaseItem(sku, (Billing.PurchaseResult)status);

	}

	public void RestoreCallback(string msg)
	{
		String[] result = processMessageString(msg);

		Billing.Instance.OnRestoreItems(result);
	}
	
	/// <summary>
	/// Messages are length-prefixed word groups: "3 Gold coin pack 1 4.99" gives "Gold coin pack"
	/// (three words), then "4.99" (one word). Runs of spaces collapse to a single space.
	/// </summary>
	String[] processMessageString(String msg)
	{
		if (String.IsNullOrEmpty(msg))
			return new string[0];

		String[] results = msg.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
		List<string> procResults = new List<string>();
		int index = 0;
		do
		{
		int length = Convert.ToInt16(results[index]);

		var oneString = String.Join(" ", results, index+1, length);
		procResults.Add(oneString);

		index += length + 1;
		} while(index < results.Length);

		return procResults.ToArray();
	}
}
}
