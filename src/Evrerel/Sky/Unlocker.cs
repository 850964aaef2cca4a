/*
 * Holds static access checks as Func<bool> hooks for outside code to assign.
 */
using UnityEngine;
using System;

namespace Evrerel.Sky
{
    public static class Unlocker
    {
        /// <summary>
        /// An unassigned hook is null, so invoking it throws NullReferenceException.
        /// </summary>
        public static Func<bool> SatellitesUnlocked;
        public static Func<bool> ConstellationsUnlocked;
        public static Func<bool> PremiumAccessEnabled;
        public static Func<bool> BaseAccessEnabled;
        public static Func<bool> LoadDefaultAssets;
    }
}
