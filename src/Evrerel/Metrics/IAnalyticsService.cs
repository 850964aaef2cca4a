using UnityEngine;
using Evrerel.MathLib;
using Evrerel.LocationService;
using SimpleJSON;
using Evrerel.MapsService.GoogleMaps;

namespace Evrerel.Metrics
{
}
