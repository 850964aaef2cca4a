using Evrerel;
using Evrerel.Astronomy;
using Evrerel.Metrics;
using Evrerel.Sky;
using Evrerel.LocationService;
