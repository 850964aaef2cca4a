namespace Evrerel.LocationService
{
}
