/*
 * Reads a tracking ID and IDFA flag by reflection from public static fields of a type named
 * GoogleAnalyticsID. Each value is cached after its first read, with defaults used when the type
 * or field is missing.
 */
using UnityEngine;

namespace Evrerel
{
	public static class GoogleAnalyticsIdentifier
	{
		private static string id = null;
		private static bool? enableIDFA;

		public static string ID
		{
			get
			{
				if (!string.IsNullOrEmpty(id))
					return id;
				
				var type = System.Type.GetType("GoogleAnalyticsID");
				if (type != null)
				{
					var field = type.GetField("id");
					if (field != null)
						id = field.GetValue(null) as string;
				}

				if (string.IsNullOrEmpty(id))
					id = "defaultID";

				return id;
			}
		}

		public static bool EnableIDFA
		{
			get
			{
				if (enableIDFA.HasValue)
					return enableIDFA.Value;
				
				var type = System.Type.GetType("GoogleAnalyticsID");
				if (type != null)
				{
					var field = type.GetField("enableIDFA");
					// If the field is not a bool, the as-cast gives null, so the false default
					// below applies.
					if (field != null)
						enableIDFA = field.GetValue(null) as bool?;
				}

				if (!enableIDFA.HasValue)
					enableIDFA = false;

				return enableIDFA.Value;
			}
		}
	}
}
