using Evrerel.MathLib;
using SimpleJSON;

namespace Evrerel.Astronomy
{
}
