/*
 * Declares model kinds. None is set to -1, so Default is 0 and is also the value of an unassigned
 * ModelType.
 */
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Evrerel.Sky;
using Evrerel.Interface;
using Evrerel.LocationService;
using Evrerel.Sensors;

using UnityEngine;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
  public enum ModelType
  {
    None =-1,
    Default,
    Custom,
  }
}
