/*
 * A SQLite-mapped record with an id, a float concentration and an integer concentration index.
 */
using UnityEngine;
using SQLite;
namespace Evrerel.Sky
{
    public sealed class DSOGlobularInfo
    {
        public int id { get; set; }
        public float concentration { get; set; }
        public int concentrationIndex { get; set; }
    }
}
