/*
 * Declares the descriptive data for a sky object: tags, type, title, 3D and atlas flags, fact
 * identifiers, figure and infographic kinds, missions, and values looked up by key for a given JD,
 * sun object and navigator.
 */
using System.Collections.Generic;

using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;

using Evrerel.Sky;
using Evrerel.Interface;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.LocationService;

namespace Evrerel.Sky
{
  public interface IInfoObject
  {
    string tag { get; }
    SkyObjectType type { get; }
    string galleryTag { get; }
    string AnalyticsTag { get; }
    bool Allowed3D { get; }
    string Title { get; }
    string[] GetFactsIdentifiers();
    string GetFiguresKind();
    string GetInfographicsKind();
    string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator);
    bool AtlasAvailability { get; }
    List<string> Missions { get; }
  }
}
