/*
 * Describes an object for an info view: tags, title, fact identifiers with a value for each key,
 * figures kind, 3D and atlas flags, and missions.
 */
using System.Collections.Generic;

namespace Evrerel.StarWalk
{
public interface IInfoObject 
{  
  string tag { get; }
	string galleryTag { get; }
	bool Allowed3D { get; }
  string Title { get; }

  string[] GetFactsIdentifiers();
  string GetFiguresKind();
  string GetValueForKey(string key);

  bool AtlasAvailability { get; }

  List<string> Missions { get; }
}
}
