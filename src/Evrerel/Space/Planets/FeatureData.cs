/*
 * Defines the records an atlas is stored as: FeatureData for one named surface feature and
 * Category for a feature class. Each has a binary Save/Load pair whose read order must match its
 * write order. The two comparers give the sort order the converter writes them in.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evrerel.Space.Planets {
	public struct FeatureData
	{
		public Vector3 loc;
		public string name;
		public float drawSize;
		public float lat;
		public float lon;
		/// <summary>
		/// Index into the category array; after conversion it is the category's position in name
		/// order.
		/// </summary>
		public int kind;
		public float realSize;

		internal void Save(BinaryWriter writer)
		{
			writer.Write (lat);
			writer.Write (lon);
			writer.Write (loc.x);
			writer.Write (loc.y);
			writer.Write (loc.z);
			writer.Write (name);
			writer.Write (realSize);
			writer.Write (kind);
		}
		internal void Load(BinaryReader reader)
		{
			lat = reader.ReadSingle ();
			lon = reader.ReadSingle ();
			loc.x = reader.ReadSingle ();
			loc.y = reader.ReadSingle ();
			loc.z = reader.ReadSingle ();
			name = reader.ReadString ();
			realSize = reader.ReadSingle ();
			// drawSize is not stored; -1 marks it as unset until PlanetAtlas.UpdateLabelSize
			// computes it.
			drawSize = - 1f;
			kind = reader.ReadInt32 ();
		}
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) {
				return false;
			}
			
			var other = (FeatureData)obj;
			// Equality and hash use only kind and name, so two features with the same name in the
			// same category are equal whatever their coordinates.
			return kind == other.kind && name == other.name;
		}
		
		public override int GetHashCode()
		{
			return name.GetHashCode() * 31 + kind;
		}
	}
	public class FeatureComparer : IComparer<FeatureData>
	{
		public int Compare (FeatureData x, FeatureData y)
		{
			// Sorts by category first, then by name, so each category's features end up
			// contiguous.
			if (x.kind > y.kind)
				return 1;
			if (x.kind < y.kind)
				return -1;

			return x.name.CompareTo(y.name);
		}
		
	}
	public struct Category
	{
		public string name;
		public int index;
		public string code;
		/// <summary>
		/// Neither this list nor index is saved; Load gives an empty list that PlanetAtlas fills
		/// from the features' kind values.
		/// </summary>
		public List<int> fdIndexes;

		internal void Save(BinaryWriter writer)
		{
			writer.Write (name);
			writer.Write (code);
		}
		internal void Load(BinaryReader reader)
		{
			name = reader.ReadString ();
			code = reader.ReadString ();
			fdIndexes = new List<int> ();
		}
	}
	public class CategoryComparer : IComparer<Category>
	{
		public int Compare (Category x, Category y)
		{
			return x.name.CompareTo(y.name);
		}
	}
}
