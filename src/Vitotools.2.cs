using Evrerel.MathLib;

using UnityEngine;
using Evrerel.LocationService;
