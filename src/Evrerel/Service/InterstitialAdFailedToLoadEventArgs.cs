/*
 * Carries the failure message of an interstitial ad that failed to load, set by constructor or
 * property.
 */
using UnityEngine;
using System;

namespace Evrerel.Service
{
	public class InterstitialAdFailedToLoadEventArgs : EventArgs
	{
		public InterstitialAdFailedToLoadEventArgs(string message)
		{
			Message = message;
		}

		public InterstitialAdFailedToLoadEventArgs()
		{
		}

		public string Message { get; set; }
	}
}
