namespace Evrerel.Utils
{
}
