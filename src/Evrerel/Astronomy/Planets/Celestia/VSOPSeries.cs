namespace Evrerel.Astronomy.Planets.Celestia
{
    /// <summary>
    /// One power of t of a VSOP87 series: flat triples A, B, C, each term being A·cos(B + C·t).
    /// </summary>
    public class VSOPSeries
    {
        public double[] terms;

        public VSOPSeries(double[] terms)
        {
            this.terms = terms;
        }
    }
}
