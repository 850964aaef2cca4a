/*
 * Reads ad rules from the remote config key ads_config_json into one block per ad id, then answers
 * for an id whether to delay it and whether to skip it. Rules load in the constructor and again
 * after each remote config fetch, until Destroy removes that handler. The delay check compares
 * time since startup with a fixed number of seconds or a fraction of the session length. The skip
 * check uses either a plain probability or a window of counted tries, whose counters live in the
 * stored blocks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Service
{
	public class AdCenter
	{
		float mediumSessionLength;
		Dictionary<string, AdBlock> ads = new Dictionary<string, AdBlock>();
		int length = 10;
		object rules;

		public event Action OnRulesUpdated;

		public AdCenter(float sessionLength)
		{
			Debug.Log("Create AdCenter");
			mediumSessionLength = sessionLength;
			LoadRules();
			RemoteConfig.Instance.OnFetchComplete += LoadRules;
		}

		public object Rules {
			get { return rules; } 
			// Fires OnRulesUpdated only for non-null values; because LoadRules sets null first, a
			// reload raises it once, at the assignment made before the blocks are rebuilt.
			private set { 
				rules = value;
				if (rules != null && OnRulesUpdated != null)
					OnRulesUpdated();
			}
		}

		void LoadRules()
		{
			Debug.Log("Getting rules");

			Rules = null;

			Rules = RemoteConfig.Instance.GetValue<List<object>>("ads_config_json");

			if (Rules == null)
			{
				Debug.Log("AdCenter.LoadAds: No ad rules found");
				return;
			}

			try
			{
				// A duplicate or missing adID throws in the loop; the catch logs it and keeps the
				// blocks added before it.
				ads.Clear();
				var list = Rules as List<object>;
				if (list == null) {
					PrintError("LoadAds", "Can't find AdBlocks");
					return;
				}
				foreach (var b_ in list)
				{
					var dict = b_ as Dictionary<string, object>;
					var block = new AdBlock();
					block.adId = dict["adID"] as string;
					if (dict.ContainsKey("adProbability"))
						block.adProbability = Mathf.Clamp01(Convert.ToSingle(dict["adProbability"]));
					if (dict.ContainsKey("adDelayInSeconds"))
						block.adDelayInSeconds = Convert.ToSingle(dict["adDelayInSeconds"]);
					if (dict.ContainsKey("adDelayInPercents"))
						block.adDelayInPercents = Convert.ToSingle(dict["adDelayInPercents"]);
					// Giving a coef moves the block from a plain probability roll to the window
					// scheme in ShouldIgnoreAd.
					if (dict.ContainsKey("coef")) {
						block.coef = Convert.ToSingle(dict["coef"]);
						block.simpleIgnore = false;
					}
					ads.Add(block.adId, block);
				}
			}
			catch (Exception e)
			{
				PrintError("LoadAds", e.Message);
				return;
			}

			Debug.Log("AdCenter: Rules loaded. " + ads.Count + " adBlocks found.");
		}

		void PrintError(string name, string message)
		{
			Debug.LogError("AdCenter." + name + ": " + message);
		}

		public bool ShouldDelayAd(string id)
		{
			if (!ads.ContainsKey(id))
				return false;
			var ad = ads[id];
			if (ad.adDelayInSeconds != -1 && Time.realtimeSinceStartup < ad.adDelayInSeconds)
				return true;
			// The percent value is a fraction of the session length: 0.5 with 600 seconds delays
			// the ad for the first 300 seconds. A value of -1 turns either check off.
			if (ad.adDelayInPercents != -1 && Time.realtimeSinceStartup < ad.adDelayInPercents * mediumSessionLength)
				return true;

			return false;
		}

		/// <summary>
		/// Unknown ids are never skipped; plain blocks are skipped with probability 1 -
		/// adProbability.
		/// </summary>
		public bool ShouldIgnoreAd(string id)
		{
			if (!ads.ContainsKey(id))
				return false;

			var block = ads[id];
			if (block.simpleIgnore)
			{
				if (UnityEngine.Random.Range(0f, 1f) > block.adProbability)
					return true;
				else
					return false;
			}

			// Each window of 10 tries aims for a rounded (1 - p) × 10 skips, so p = 0.7 gives 3.
			// The chance is remaining skips over remaining tries: 3/10 at first, 1 once remaining
			// tries equal remaining skips, and 0 after all are made. Below 1 it is multiplied by
			// coef once per remaining skip, so a coef under 1 pushes skips later.
			int blocks2Make = (int)(Mathf.Clamp01(1 - block.adProbability) * length + 0.5f); //Blocks to make
			float dynamicProbity = (blocks2Make - block.blocks) / (float)(length - block.tries);
			if (dynamicProbity < 1)
				dynamicProbity *= Mathf.Pow(block.coef, blocks2Make - block.blocks);
			dynamicProbity = Mathf.Clamp01(dynamicProbity);
			// AdBlock is a class, so these counter changes stay in the dictionary.
			block.tries++;
			bool blocked = false;
			if (UnityEngine.Random.Range(0f, 1f) < dynamicProbity)
			{
				blocked = true;
				block.blocks++;
			}
			//new try sequence
			if (block.tries == length)
			{
				block.tries = 0;
				block.blocks = 0;
			}
			return blocked;
		}

		public void Destroy()
		{
			Debug.Log("ads : Destroy adcenter");
			if (RemoteConfig.HasInstance)
				RemoteConfig.Instance.OnFetchComplete -= LoadRules;
		}

		class AdBlock
		{
			public string adId = string.Empty;

			public float adDelayInSeconds = -1;
			public float adDelayInPercents = -1;
			public float adProbability = 1.0f;
			public int tries, blocks;
			public bool simpleIgnore = true;
			public float coef = 1f;
		}
	}
}
