// Stand-in for the app's Android permission plugin (com.vitotechnology.common.PermissionPlugin): permissions granted or denied per the player settings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SdkStandIns.Android
{
    // Settings: deniedPermissions lists permissions the user refuses (never granted);
    // promptPermissions lists permissions not granted until requested (the request grants them).
    // Every other permission is granted. Names are the full Android names
    // ("android.permission.CAMERA"); a short name ("CAMERA") matches too.
    [JavaClass("com.vitotechnology.common.PermissionPlugin")]
    public class PermissionPluginStandIn
    {
        public const int Granted = 0;
        public const int UserCancelled = 1;
        public const int Denied = 2;

        public sealed class Request
        {
            public string[] Permissions;
            public int RequestCode;
            public int Result;
        }

        static readonly HashSet<string> s_GrantedByRequest = new HashSet<string>(StringComparer.Ordinal);

        // For tests: every requestPermissions call, in order.
        public static readonly List<Request> Requests = new List<Request>();

        public PermissionPluginStandIn()
        {
        }

        public static bool IsGranted(string permission)
        {
            if (Matches(StandInSettings.GetList("deniedPermissions"), permission))
            {
                return false;
            }
            if (Matches(StandInSettings.GetList("promptPermissions"), permission))
            {
                lock (s_GrantedByRequest)
                {
                    return s_GrantedByRequest.Contains(permission);
                }
            }
            return true;
        }

        public bool hasPermissions(string[] permissions)
        {
            if (permissions == null)
            {
                return false;
            }
            foreach (string p in permissions)
            {
                if (!IsGranted(p))
                {
                    return false;
                }
            }
            return true;
        }

        // The answer comes later (the user answers a system dialog): OnPermissionsResult(requestCode, result)
        // on the proxy at the next frame, 0 when all are granted, 2 when one is denied.
        public void requestPermissions(string[] permissions, int requestCode, AndroidJavaProxy callback)
        {
            permissions = permissions ?? new string[0];
            bool denied = false;
            foreach (string p in permissions)
            {
                if (Matches(StandInSettings.GetList("deniedPermissions"), p))
                {
                    denied = true;
                }
                else
                {
                    lock (s_GrantedByRequest)
                    {
                        s_GrantedByRequest.Add(p);
                    }
                }
            }
            int result = denied ? Denied : Granted;
            lock (Requests)
            {
                Requests.Add(new Request { Permissions = (string[])permissions.Clone(), RequestCode = requestCode, Result = result });
            }
            if (callback != null)
            {
                MainThreadQueue.Post(() => callback.InvokeMethod("OnPermissionsResult", new object[] { requestCode, result }));
            }
        }

        static bool Matches(List<string> list, string permission)
        {
            if (permission == null)
            {
                return false;
            }
            foreach (string item in list)
            {
                if (item == permission || "android.permission." + item == permission)
                {
                    return true;
                }
            }
            return false;
        }

        static void ResetStandIn()
        {
            lock (s_GrantedByRequest)
            {
                s_GrantedByRequest.Clear();
            }
            lock (Requests)
            {
                Requests.Clear();
            }
        }
    }

    [JavaClass("com.vitotechnology.common.PermissionPlugin$IPermissionsRequestResult")]
    public interface IPermissionsRequestResultStandIn
    {
    }
}
