using System;
using UnityEngine;

namespace Evrerel
{
	public static class AppIdentifier
	{
		/// <summary>
		/// Application identifier for build version, for example "weuhfw-free-google-russian".
		/// </summary>
		public static string ApplicationIdentifier
		{
			get
			{
				if (!string.IsNullOrEmpty(applicationIdentifier))
					return applicationIdentifier;

				// Use Reflection to find 'EvrerelAppIdentifier::appID' field
				Type typeAppId = Type.GetType("EvrerelAppIdentifier");
				if (typeAppId != null)
				{
					System.Reflection.FieldInfo field = typeAppId.GetField("appID");
					if (field != null)
						applicationIdentifier = field.GetValue(null) as string;
				}

				// Use default value
				if (string.IsNullOrEmpty(applicationIdentifier))
					applicationIdentifier = "defaultAppID";
				applicationIdentifier += "-free";
#if UNITY_IOS
				applicationIdentifier += "-apple";
#elif UNITY_ANDROID
				applicationIdentifier += "-google";
#elif UNITY_WEBGL
				applicationIdentifier += "-web";
#endif
				return applicationIdentifier;
			}
		}
		private static string applicationIdentifier = null;
	}
}
