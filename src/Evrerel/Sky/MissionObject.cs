/*
 * A SQLite-mapped base record with name and modelTag. Both id and parent carry PrimaryKey.
 */
using SQLite;
using UnityEngine;

namespace Evrerel.Sky
{
	public class MissionObject
	{
		[PrimaryKey]
		public int id { get; set; }
		[PrimaryKey]
		public int parent { get; set; }
		public string name { get; set; }
		public string modelTag { get; set; }
	}
}
