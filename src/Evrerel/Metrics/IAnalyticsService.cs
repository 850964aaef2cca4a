using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using SimpleJSON;

namespace Evrerel.Metrics
{
}
