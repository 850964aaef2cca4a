// Stand-in for Zeptomoby OrbitTools (Tle): a NORAD two-line element set, read for its mean elements. Part of a two-body replacement, not SGP4.
using System;
using System.Globalization;

namespace Zeptomoby.OrbitTools
{
    public class Tle
    {
        // Lines are "1 ..." and "2 ..." of at least 64 columns (the checksum column is not checked).
        public Tle(string name, string line1, string line2)
        {
            if (line1 == null || line2 == null)
            {
                throw new ArgumentNullException(line1 == null ? "line1" : "line2");
            }
            line1 = line1.TrimEnd();
            line2 = line2.TrimEnd();
            if (line1.Length < 64 || line2.Length < 63 || line1[0] != '1' || line2[0] != '2')
            {
                throw new FormatException("Not a two-line element set: '" + line1 + "' / '" + line2 + "'");
            }
            Name = name == null ? string.Empty : name.Trim();

            NoradNumber = Field(line1, 2, 5).Trim();
            int yy = int.Parse(Field(line1, 18, 2), NumberStyles.Integer, CultureInfo.InvariantCulture);
            double day = Number(Field(line1, 20, 12));
            Epoch = Julian.FromYearDay(yy < 57 ? 2000 + yy : 1900 + yy, day);

            InclinationDeg = Number(Field(line2, 8, 8));
            RaanDeg = Number(Field(line2, 17, 8));
            Eccentricity = Number("0." + Field(line2, 26, 7).Trim());
            ArgPerigeeDeg = Number(Field(line2, 34, 8));
            MeanAnomalyDeg = Number(Field(line2, 43, 8));
            MeanMotionRevPerDay = Number(Field(line2, 52, Math.Min(11, line2.Length - 52)));
            if (MeanMotionRevPerDay <= 0)
            {
                throw new FormatException("Mean motion must be positive: '" + line2 + "'");
            }
        }

        public string Name { get; private set; }

        internal string NoradNumber { get; private set; }

        internal Julian Epoch { get; private set; }

        internal double InclinationDeg { get; private set; }

        internal double RaanDeg { get; private set; }

        internal double Eccentricity { get; private set; }

        internal double ArgPerigeeDeg { get; private set; }

        internal double MeanAnomalyDeg { get; private set; }

        internal double MeanMotionRevPerDay { get; private set; }

        static string Field(string line, int start, int length)
        {
            return line.Substring(start, length);
        }

        static double Number(string s)
        {
            return double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
