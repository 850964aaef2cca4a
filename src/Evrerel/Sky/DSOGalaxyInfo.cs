/*
 * A SQLite-mapped record whose type column holds a galaxy code as text. The Ignore-marked Type
 * property turns that code into the nested GalaxyType enum through typeDictionary, which has one
 * key for each of the 16 members.
 */
using UnityEngine;
using System.Collections.Generic;
using SQLite;
namespace Evrerel.Sky
{
    public sealed class DSOGalaxyInfo
    {
        public int id { get; set; }
        public string type { get; set; } 

        [Ignore]
        public GalaxyType Type
        {
            get
            {
                // The lookup is case-sensitive. An unknown code throws KeyNotFoundException, and a
                // null code throws ArgumentNullException.
                return typeDictionary[type];
            }
        }

        public static Dictionary<string, GalaxyType> typeDictionary
            = new Dictionary<string, GalaxyType>()
        {
        { "S0", GalaxyType.S0 },
        { "Sa", GalaxyType.Sa },
        { "Sb", GalaxyType.Sb },
        { "Sc", GalaxyType.Sc },
        { "SBa", GalaxyType.SBa },
        { "SBb", GalaxyType.SBb },
        { "SBc", GalaxyType.SBc },
        { "E0", GalaxyType.E0 },
        { "E1", GalaxyType.E1 },
        { "E2", GalaxyType.E2 },
        { "E3", GalaxyType.E3 },
        { "E4", GalaxyType.E4 },
        { "E5", GalaxyType.E5 },
        { "E6", GalaxyType.E6 },
        { "E7", GalaxyType.E7 },
        { "Irr", GalaxyType.Irr },
        };

        public enum GalaxyType
        {
            S0,
            Sa,
            Sb,
            Sc,
            SBa,
            SBb,
            SBc,
            E0,
            E1,
            E2,
            E3,
            E4,
            E5,
            E6,
            E7,
            Irr
        }
    }
}
