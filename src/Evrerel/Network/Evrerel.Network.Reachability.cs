/*
 * Reports Unity's internet reachability state, read again on every access.
 */
using UnityEngine;

namespace Evrerel.Network
{
    public sealed class Reachability
    {
        public static NetworkReachability NetworkReachability
        {
            get { return Application.internetReachability; }
        }
    }
}
