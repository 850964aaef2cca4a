using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Clock;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.LocationService;
using Evrerel.Utils;
using Evrerel.Astronomy.Planets.Celestia.CSPactory;

namespace Evrerel.Sky
{
}
