// Stand-in for Zeptomoby OrbitTools (Vector): a three-component vector. Part of a two-body replacement, not SGP4.
namespace Zeptomoby.OrbitTools
{
    public class Vector
    {
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public void Mul(double factor)
        {
            X *= factor;
            Y *= factor;
            Z *= factor;
        }
    }
}
