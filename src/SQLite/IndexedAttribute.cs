/*
 * Marks a property for a database index, where Name and Order place it within a named index and
 * Unique asks for uniqueness.
 */
using System;

namespace SQLite
{
	[AttributeUsage(AttributeTargets.Property)]
	public class IndexedAttribute : Attribute
	{
		public string Name { get; set; }
		public int Order { get; set; }
		public virtual bool Unique { get; set; }

		public IndexedAttribute()
		{
		}

		public IndexedAttribute(string name, int order)
		{
			Name = name;
			Order = order;
		}
	}
}
