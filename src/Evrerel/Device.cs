/*
 * Exposes static facts about the running device: a quality level, a platform name, tablet and iPad
 * checks, screen density and aspect, and a multi-line description string. Most values come from
 * Unity's SystemInfo, Screen and Application. Many are read once and kept in nullable or -1
 * sentinel fields, so later reads skip the lookup. Quality prefers a value set through
 * DynamicQuality and otherwise falls back to a cached computed value. Both of these paths call
 * OnQualityChanged. The Android lookups go through the AndroidJavaObject and AndroidJavaClass
 * bridge.
 */
using System;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel
{
	public static class Device
	{
		public static event Action OnQualityChanged;
		/// <summary>
		/// A value of -1 means no override is set; any other value is returned by Quality as it is.
		/// </summary>
		static int dynamicQuality = -1;

		public static int DynamicQuality
		{
			get { return dynamicQuality; }
			set
			{
				// Subscribers are notified only on a real change, so assigning the same value
				// twice fires once. Assigning -1 hands Quality back to the cached computed value.
				if (dynamicQuality != value)
				{
					dynamicQuality = value;
					OnQualityChanged?.Invoke();
				}
			}
		}

		private static int? _quality;

		public static int Quality
		{
			get
			{
				if (dynamicQuality != -1)
					return dynamicQuality;

				// Computed on the first read without an override and then cached, so this event
				// call runs at most once. ComputeQuality returns 100 through
				// ComputeAndroidQuality.
				if (_quality == null)
				{
					_quality = ComputeQuality();
					OnQualityChanged.Raise();
				}

				return _quality.Value;
			}
		}

		public static string Model => SystemInfo.deviceModel;

		private static bool IsAtLeast(string model)
		{
			return Model.CompareTo(model) >= 0;
		}

		public static string Name
		{
			get { return Model; }
		}

		private static string _platformName;

		public static string PlatformName
		{
			get
			{
				// Resolved once from Application.platform. The Windows editor is grouped with the
				// WSA players, and any platform not listed, Linux or Windows standalone included,
				// falls to the default and reports MacOSX.
				if (_platformName == null)
				{
					switch (Application.platform)
					{
						case RuntimePlatform.IPhonePlayer:
							_platformName = "iOS";
							break;
						case RuntimePlatform.Android:
							_platformName = "Android";
							break;
						case RuntimePlatform.WindowsEditor:
						case RuntimePlatform.WSAPlayerX64:
						case RuntimePlatform.WSAPlayerX86:
						case RuntimePlatform.WSAPlayerARM:
							_platformName = "WSA";
							break;						
						case RuntimePlatform.OSXPlayer:
						case RuntimePlatform.OSXEditor:
						default:
							_platformName = "MacOSX";
							break;
					}
				}

				return _platformName;
			}
		}

		private static bool? _isTablet;
		public static bool IsTablet
		{
			get
			{
				// Uses the shorter screen side in inches. For example, 1536 px at 264 dpi is about
				// 5.8, above 4.7, so it is a tablet; 1080 px at 440 dpi is about 2.5, so it is
				// not. A dpi of 0 gives false instead of dividing by zero, and the result is
				// cached after the first read.
				if (_isTablet == null)
					_isTablet = (dpi == 0 ? false : (Mathf.Min(Screen.width, Screen.height)) / dpi > 4.7f); //http://stackoverflow.com/questions/9213050/how-can-i-detect-whether-android-device-is-phone-or-tablet-when-emulator-is-used

				return _isTablet.Value;
			}
		}
		
		public static bool IsPortrait
		{
			get { return Screen.height > Screen.width; }
		}

		public static float Aspect
		{
			// Native height over width of the main display, e.g. 2436 / 1125 ≈ 2.17.
			get { return (float) Display.main.systemHeight / Display.main.systemWidth; }
		}


		public static float dpi
		{
			get
			{
				// -1 marks the value as unread. Screen.dpi is read once, and a 0 result is cached
				// as 0 too, which IsTablet treats as not a tablet.
				if (_dpi == -1)
				{
					_dpi = Screen.dpi;
				}

				return _dpi;
			}
		}

		public static string ToString()
		{
			return $"[Device:\nModel: {Model}\nName: {Name}\nQuality: {Quality}\nIsTablet: {IsTablet}\nAspect: {Aspect}\nDPI: {dpi}]";
		}

		private static int ComputeQuality()
		{
			return ComputeAndroidQuality();
		}


		static float _dpi = -1;

		private static float ComputeIOSDPI()
		{
			// Models starting with iPad8 get a fixed 264; every other model uses Screen.dpi.
			if (Model.StartsWith("iPad8"))
			{
				return 264;
			}
			else
				return Screen.dpi;
		}

		private static bool? isIpad;
		private static bool? isIpad3;

		public static bool IsIpad
		{
			get
			{
				if (isIpad == null)
				{
					isIpad = Model.StartsWith("iPad");
				}

				return isIpad.Value;
			}
		}

		public static bool IsIpad3
		{
			get
			{
				if (isIpad3 == null)
				{
					// Only the iPad3,1 to iPad3,3 identifiers count; other iPad3 suffixes give
					// false.
					isIpad3 = Model.StartsWith("iPad3,1") || Model.StartsWith("iPad3,2") || Model.StartsWith("iPad3,3");
				}

				return isIpad3.Value;
			}
		}

		public static bool IsInSplitMode => false;
		
		private static int ComputeIOSQuality()
		{
			// Prefixes are tested from the highest tier down, and the first match wins. iPhone5,2
			// returns 5 and iPad3,4 returns 4. A model matching none, such as iPhone10,3, returns
			// 100.
			if (Model.StartsWith("iPhone6") || Model.StartsWith("iPad4"))
				return 6;
			if (Model.StartsWith("iPhone5"))
				return 5;
			if (Model.StartsWith("iPhone4") || Model.StartsWith("iPad2") ||
				Model.StartsWith("iPad3") || Model.StartsWith("iPod5"))
				return 4;
			if (Model.StartsWith("iPhone3") || Model.StartsWith("iPad1") ||
				Model.StartsWith("iPod4"))
				return 3;
			if (Model.StartsWith("iPhone2") || Model.StartsWith("iPod3"))
				return 2;
			return 100;
		}

		private static int ComputeAndroidQuality()
		{
			return 100;
		}

		/// <summary>
		/// Reported as false on any iPad, even when Unity's Input says pressure is supported.
		/// </summary>
		public static bool IsTouchPressureSupported => Input.touchPressureSupported && IsIpad == false;
		/// <summary>
		/// Creates a new Java plugin object on each read through the Android Java bridge and
		/// negates its Is24HourFormat answer.
		/// </summary>
		public static bool Is12HourFormat =>
			!new AndroidJavaObject("com.vitotechnology.plugin.AmPlugin").Call<bool>("Is24HourFormat");

		/// <summary>
		/// Optional hook whose string is appended as is at the end of GetDeviceDescription, so it
		/// must supply its own line breaks.
		/// </summary>
		public static Func<string> GetDeviceAdditionalDescription;
		public static string GetDeviceDescription()
		{
			// Writes one "Label: value" line per entry. DPI shows the live Screen.dpi, while
			// DeviceDPI shows the cached dpi.
			string version = GetVersionString();
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}: {1}\n", "OS", SystemInfo.operatingSystem);
			sb.AppendFormat("{0}: {1}\n", "Model", SystemInfo.deviceModel);
			sb.AppendFormat("{0}: {1}x{2}\n", "Resolution", Screen.width, Screen.height);
			sb.AppendFormat("{0}: {1}\n", "DPI", Screen.dpi);
			sb.AppendFormat("{0}: {1}\n", "DeviceDPI", dpi);
			sb.AppendFormat("{0}: {1}\n", "Version ", version);
			sb.AppendFormat("{0}: {1}\n", "System Memory Size", SystemInfo.systemMemorySize);
			sb.AppendFormat("{0}: {1}\n", "Graphics Memory Size", SystemInfo.graphicsMemorySize);
			sb.AppendFormat("{0}: {1}\n", "Graphics Device ID", SystemInfo.graphicsDeviceID);
			sb.AppendFormat("{0}: {1}\n", "Graphics Device Vendor ID", SystemInfo.graphicsDeviceVendorID);
			sb.AppendFormat("{0}: {1}\n", "Graphics API Version", SystemInfo.graphicsDeviceVersion);
			sb.AppendFormat("{0}: {1}\n", "Graphics ShaderLevel", SystemInfo.graphicsShaderLevel);
			sb.AppendFormat("{0}: {1}\n", "Graphics ComputeShaders", SystemInfo.supportsComputeShaders);
			sb.AppendFormat("{0}: {1}\n", "ProcessorType", SystemInfo.processorType);
			sb.AppendFormat("{0}: {1}\n", "ProcessorCount", SystemInfo.processorCount);
			sb.AppendFormat("{0}: {1}\n", "Accelerometer", (SystemInfo.supportsAccelerometer ? "Yes" : "No"));
			sb.AppendFormat("{0}: {1}\n", "Gyroscope", (SystemInfo.supportsGyroscope ? "Yes" : "No"));
			sb.AppendFormat("{0}: {1}\n", "Location Service", (SystemInfo.supportsLocationService ? "Yes" : "No"));

			if (Localization.activeLanguage != null) //at first un init time
				sb.AppendFormat("{0}: {1}\n", "Active Language", Localization.activeLanguage);
			if (Localization.systemLanguage != null) //at first un init time
				sb.AppendFormat("{0}: {1}\n", "System Language", Localization.systemLanguage);

			// The hook is called only when one is assigned, and always after the fixed lines and
			// the language lines.
			if(GetDeviceAdditionalDescription != null)
				sb.Append(GetDeviceAdditionalDescription());

			return sb.ToString();
		}


		public static int? GetAndroidSDKInt()
		{
			int? apiLevel = null;
			try
			{
				// The using block disposes the Java class handle. Any exception, such as one
				// raised off Android, is swallowed and leaves the result null.
				using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
				{
					apiLevel = version.GetStatic<int>("SDK_INT");
				}
			}
			catch
			{
			}

			return apiLevel;
		}

		public static string GetVersionString()
		{
			// Joins the bundle id, version and git hash with single spaces; GetDeviceDescription
			// uses it for its Version line.
			return string.Format("{0} {1} {2}", Versions.BundleId, Versions.Version, Versions.GitHash);
		}
	}
}
