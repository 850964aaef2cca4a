/*
 * Bridges Unity code to the Android Flurry analytics SDK through JNI. A lazily created singleton
 * holds a handle to the Java class com.flurry.android.FlurryAgent. Each public method forwards to
 * one of that class's static methods, converting .NET strings, dictionaries and exceptions into
 * Java objects on the way. onStartSession builds the SDK against the current Unity activity before
 * opening a session. Dispose releases the class handle.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent : IDisposable
{
		#region Singleton

		static FlurryAgent _instance;

		/// <summary>
		/// Created on first access, which is also when the Java class handle in cls_FlurryAgent is
		/// looked up.
		/// </summary>
		public static FlurryAgent Instance {
				get {
						if (_instance == null) {
								_instance = new FlurryAgent ();						
						}
						return _instance;
				}
		}

		#endregion

		AndroidJavaClass cls_FlurryAgent = new AndroidJavaClass ("com.flurry.android.FlurryAgent");

		/// <summary>
		/// Builder options are set before build, which initializes the SDK with the activity and
		/// apiKey. The version name is set only when appVersion is non-empty, and the session is
		/// then started for the same activity.
		/// </summary>
		public void onStartSession (string apiKey, string appVersion = null)
		{
				using (AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
						using (AndroidJavaObject obj_Activity =
			UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
								using (AndroidJavaObject FlurryAgentBuilder = new AndroidJavaObject ("com.flurry.android.FlurryAgent$Builder")) {
										FlurryAgentBuilder.Call<AndroidJavaObject> ("withLogEnabled", true);
										FlurryAgentBuilder.Call<AndroidJavaObject> ("withCaptureUncaughtExceptions", true);
										FlurryAgentBuilder.Call ("build", obj_Activity, apiKey);
										if (!string.IsNullOrEmpty (appVersion)) {
												cls_FlurryAgent.CallStatic ("setVersionName", appVersion);
										}
										cls_FlurryAgent.CallStatic ("onStartSession", obj_Activity);
								}
						}
				}
		}

		public void onEndSession ()
		{
				using (AndroidJavaClass UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
						using (AndroidJavaObject obj_Activity =
			UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
								cls_FlurryAgent.CallStatic ("onEndSession", obj_Activity);
						}
				}
		}

		public void logEvent (string eventId)
		{                               
				cls_FlurryAgent.CallStatic<AndroidJavaObject> ("logEvent", eventId);
		}

		/// <summary>
		/// Rebuilds the exception's stack as an array of java.lang.StackTraceElement and attaches
		/// it to a new Throwable that carries exception.Message. It then reports the Throwable with
		/// errorId and message. The thread is attached to the JVM for the call and detached
		/// afterwards.
		/// </summary>
		public void onError (string errorId, string message, Exception exception)
		{
				AndroidJNI.AttachCurrentThread ();
				
				// Automatically build stack trace
				StackTrace stackTrace = new StackTrace (exception);
		
				AndroidJavaObject[] stackTraceElements =
						new AndroidJavaObject [stackTrace.FrameCount];
		
				for (int i=0; i<stackTrace.FrameCount; ++i) {
						StackFrame frame = stackTrace.GetFrame (i);
			
						string fileName = frame.GetFileName ();
						int lineNumber = frame.GetFileLineNumber ();
			
						MethodBase method = frame.GetMethod ();
						string className = method.DeclaringType.Name;
						string methodName = method.Name;
			
						if (fileName == null) {
								lineNumber = -2; // Unknown source
						}
			
						stackTraceElements [i] = new AndroidJavaObject ("java.lang.StackTraceElement",
						                                               className,
						                                               methodName,
						                                               fileName,
						                                               lineNumber);
				}
		
				using (AndroidJavaObject throwable =
			new AndroidJavaObject("java.lang.Throwable", exception.Message)) {
			throwable.Call ("setStackTrace", (object)stackTraceElements);

			cls_FlurryAgent.CallStatic ("onError", errorId, message, throwable);
				}
				AndroidJNI.DetachCurrentThread ();
		}

		public void onPageView ()
		{
				cls_FlurryAgent.CallStatic ("onPageView");
		}

		public void setUserID (string userId)
		{
				cls_FlurryAgent.CallStatic ("setUserID", userId);
		}

		public void setAge (int age)
		{
				cls_FlurryAgent.CallStatic ("setAge", age);
		}

		public void setReportLocation (bool reportLocation)
		{
				cls_FlurryAgent.CallStatic ("setReportLocation", reportLocation);
		}

		/// <summary>
		/// Adds each pair to the Java HashMap by calling put through raw JNI. The method ID is
		/// looked up once and the args array is reused. Each key and value is a fresh Java string,
		/// released after its put. parameters must not be null, since it is enumerated directly.
		/// </summary>
		private void FillHashMap (AndroidJavaObject obj_HashMap, Dictionary<string, string> parameters)
		{
				IntPtr method_Put = AndroidJNIHelper.GetMethodID (obj_HashMap.GetRawClass (), "put",
				                                                 "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
		
				object[] args = new object[2];
		
				foreach (KeyValuePair<string, string> kvp in parameters) {
						using (AndroidJavaObject keyObject = new AndroidJavaObject ("java.lang.String", kvp.Key)) {
								using (AndroidJavaObject valueObject = new AndroidJavaObject ("java.lang.String", kvp.Value)) {
										args [0] = keyObject;
										args [1] = valueObject;
				
										AndroidJNI.CallObjectMethod (obj_HashMap.GetRawObject (), method_Put,
				                        	AndroidJNIHelper.CreateJNIArgArray (args));
								}
						}
				}
		}

		/// <summary>
		/// The Java map exists only for this call and is released when the using block ends.
		/// </summary>
		public void logEvent (string eventId, Dictionary<string, string> parameters)
		{
				using (AndroidJavaObject obj_HashMap = new AndroidJavaObject ("java.util.HashMap")) {
						this.FillHashMap (obj_HashMap, parameters);
			
						cls_FlurryAgent.CallStatic<AndroidJavaObject> ("logEvent", eventId, obj_HashMap);
				}
		}

		public void beginLogEvent (string eventId, Dictionary<string, string> parameters)
		{
				using (AndroidJavaObject obj_HashMap = new AndroidJavaObject ("java.util.HashMap")) {
						this.FillHashMap (obj_HashMap, parameters);
			
						// The trailing true starts a timed event, which endLogEvent ends through
						// endTimedEvent under the same eventId.
						cls_FlurryAgent.CallStatic<AndroidJavaObject> ("logEvent", eventId, obj_HashMap, true);
				}
		}

		public void endLogEvent (string eventId, Dictionary<string, string> parameters)
		{
				using (AndroidJavaObject obj_HashMap = new AndroidJavaObject ("java.util.HashMap")) {
						this.FillHashMap (obj_HashMap, parameters);
			
						cls_FlurryAgent.CallStatic<AndroidJavaObject> ("endTimedEvent", eventId, obj_HashMap);
				}
		}

		/// <summary>
		/// Releases the Java class handle that every forwarding method uses.
		/// </summary>
		public void Dispose ()
		{
				cls_FlurryAgent.Dispose ();
		}
}
