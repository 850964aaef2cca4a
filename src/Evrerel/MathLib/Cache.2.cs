using Evrerel.Astronomy;
using Evrerel.Astronomy.Clock;
using Evrerel.MathLib;

namespace Evrerel.MathLib
{
}
