/*
 * Subclasses AppIdentifier, overriding ApplicationIdentifier only to return the base value
 * unchanged.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	public class StarWalkAppIdentifier : AppIdentifier
	{
		public override string ApplicationIdentifier
		{
			get
			{
				return base.ApplicationIdentifier;
			}
		}
	}
}
