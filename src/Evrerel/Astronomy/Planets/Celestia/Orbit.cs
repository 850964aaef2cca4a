/*
 * Base for orbit models, with static helpers from classic planetary theory: element polynomials,
 * Kepler's equation, obliquity, nutation, precession and ecliptic-to-equatorial conversion.
 * computePlanetElements fills rows of the static gPlanetElements table, and computePlanetCoords
 * reads them back, so a row must be computed before it is read. Because the table is static, every
 * instance shares it. The helpers return angles in radians.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia {
  public abstract class Orbit {
    /// <summary>
    /// Evaluated elements, one row per gElements row. Column 0 is the mean longitude in degrees and
    /// column 1 a rate. Columns 2 to 5 come from cubic polynomials, and columns 6 to 8 are copied
    /// constants.
    /// </summary>
    protected static double[,] gPlanetElements = new double[8, 9];
    /// <summary>
    /// Each row has 23 coefficients. Columns 0 to 3 give the mean longitude, where column 1 times t
    /// counts whole turns. Columns 4, 8, 12 and 16 start four cubic groups, and columns 20 to 22
    /// are constants. computePlanetCoords reads the results as perihelion longitude, eccentricity,
    /// inclination, node and semi-major axis in AU.
    /// </summary>
    protected static double[,] gElements =
       {
            {178.179078, 415.2057519, 0.0003011,  0,    75.899697, 1.5554889, 0.0002947, 0,      0.20561421,	 0.00002046,  0.00000003,  0,   7.002881, 0.0018608,   -0.0000183, 0,   47.145944, 1.1852083,  0.0001739, 0,    0.3870986, 6.74,  -0.42},
            {342.767053, 162.5533664, 0.0003097, 0, 130.163833, 1.4080361,-0.0009764, 0,      0.00682069, -0.00004774, 0.000000091, 0,  3.393631, 0.0010058,   -0.000001,  0,   75.779647,  0.89985,   0.00041,  0,    0.7233316, 16.92, -4.4},
            {293.737334, 53.17137642, 0.0003107,  0,	334.218203, 1.8407584, 0.0001299,   -0.00000119,     0.0933129,  0.000092064, 0.000000077, 0,  1.850333,-0.000675, 0.0000126, 0,   48.786442, 0.7709917,  -0.0000014,  -0.00000533,  1.5236883, 9.36,  -1.52},
            {238.049257, 8.434172183, 0.0003347, -0.00000165, 12.720972, 1.6099617, 0.00105627, -0.00000343, 0.04833475, 0.00016418, -0.0000004676,-0.0000000017, 1.308736, -0.0056961, 0.0000039, 0, 99.443414, 1.01053, 0.00035222, -0.00000851, 5.202561, 196.74, -9.4},
            {266.564377, 3.398638567, 0.0003245, -0.0000058, 91.098214, 1.9584158, 0.00082636, 0.00000461, 0.05589232, -0.0003455, -0.000000728, 0.00000000074, 2.492519, -0.0039189, -0.000015490, 0.00000004, 112.790414, 0.8731951, -0.00015218, -0.00000531, 9.554747, 165.6, -8.88},
            {244.19747, 1.194065406, 0.000316, -0.0000006, 171.548692, 1.4844328, 0.0002372, -0.00000061, 0.0463444, -0.00002658, 0.000000077,  0,  0.772464, 0.0006253, 0.0000395, 0, 73.477111, 0.4986678, 0.0013117, 0, 19.21814, 65.8, -7.19},
            { 84.457994,  0.6107942056,  0.0003205, -0.0000006, 46.727364, 1.4245744, 0.00039082, -0.000000605, 0.00899704, 0.00000633, -0.000000002,  0,  1.779242, -0.0095436, -0.0000091,  0, 130.681389, 1.098935, 0.00024987, -0.000004718, 30.10957, 62.2, -6.87},
            { 95.3113544, 0.3980332167, 0.0,  0, 224.017, 0.0, 0.0,  0,   0.25515, 0.0, 0.0,  0, 17.1329, 0.0, 0.0,  0, 110.191, 0.0, 0.0,  0,  39.8151,  8.2,  -1}
        };

    public abstract Vector3D positionAtTime(double jd);

    public abstract Vector3D velocityAtTime(double jd);

    public abstract double getPeriod();

    public abstract double getBoundingRadius();

    /// <summary>
    /// Orbits count as periodic unless a subclass overrides this.
    /// </summary>
    public virtual bool isPeriodic() {
      return true;
    }

    /// <summary>
    /// Sets both bounds to 0 by default.
    /// </summary>
    public virtual void getValidRange(ref double begin, ref double end) {
      begin = 0.0;
      end = 0.0;
    }

    // This returning angle in RADIANS
    protected static double Obliquity(double t) {
      // The polynomial gives arcseconds subtracted from 23.45229444 degrees; the result is divided
      // by 3600 and scaled to radians. A t of 0 returns exactly 23.45229444 degrees in radians.
      return 0.017453292519943295 * (23.45229444 - ((-0.00181 * t + 0.0059) * t + 46.845) * t / 3600.0);		// From Newcomb's perturbation theory
    }

    // This returning angle in RADIANS
    protected static void Nutation(double t, out double deps, out double dpsi) {
      double t2 = t * t;
      double k, l;

      k = 100.0021358 * t;								// CorrKoeff for Eclip.-Longitude of Sun
      // Only the fractional part of k is kept, times 360, so each fast-growing angle stays within
      // one turn before its constant is added. This keeps precision for large t.
      l = 360.0 * (k - Math.Truncate(k));
      double lSun = 279.697 + 0.000303 * t2 + l;

      k = 1336.855231 * t;								// CorrKoeff for Eclip.-Longitude of Moon
      l = 360.0 * (k - Math.Truncate(k));
      double lMoon = 270.434 - 0.001133 * t2 + l;

      k = 99.99736056000026 * t;							// CorrKoeff for Mean Anomaly of Sun
      l = 360.0 * (k - Math.Truncate(k));
      double mSun = 358.476 - 0.00015 * t2 + l;

      k = 1.325552359e7 * t;								// CorrKoeff for Mean Anomaly of Moon
      l = 360.0 * (k - Math.Truncate(k));
      double mMoon = 296.105 + 0.009192 * t2 + l;

      k = 5.372616667 * t;								// CorrKoeff for Eclip.-Longitude of Ascending Node of Lunar Orbit
      l = 360.0 * (k - Math.Truncate(k));
      double om = 259.183 + 0.002078 * t2 - l;

      // Converts the angles from degrees to radians; twoLSun and twoLMoon hold twice the
      // longitudes.
      double twoLSun = 0.03490658503988659 * lSun;
      om = 0.017453292519943295 * om;
      double om2 = 0.03490658503988659 * om;
      mSun = 0.017453292519943295 * mSun;
      double twoLMoon = 0.03490658503988659 * lMoon;
      mMoon = 0.017453292519943295 * mMoon;

      // Nutation in longitude as a sum of periodic terms with coefficients in arcseconds,
      // converted below.
      dpsi = (-17.2327 - 0.01737 * t) * Math.Sin(om) + (-1.2729 - 0.00013 * t) * Math.Sin(twoLSun)
                          + 0.2088 * Math.Sin(om2) - 0.2037 * Math.Sin(twoLMoon) + (0.1261 - 0.00031 * t) * Math.Sin(mSun)
                          + 0.0675 * Math.Sin(mMoon) - (0.0497 - 0.00012 * t) * Math.Sin(twoLSun + mSun)
                          - 0.0342 * Math.Sin(twoLMoon - om) - 0.0261 * Math.Sin(twoLMoon + mMoon)
                          + 0.0214 * Math.Sin(twoLSun - mSun) - 0.0149 * Math.Sin(twoLSun - twoLMoon + mMoon)
                          + 0.0124 * Math.Sin(twoLSun - om) + 0.0114 * Math.Sin(twoLMoon - mMoon);
      // Nutation in obliquity, likewise in arcseconds.
      deps = (9.21 + 0.00091 * t) * Math.Cos(om) + (0.5522 - 0.00029 * t) * Math.Cos(twoLSun) - 0.0904 * Math.Cos(om2)
                          + 0.0884 * Math.Cos(twoLMoon) + 0.0216 * Math.Cos(twoLSun + mSun)
                          + 0.0183 * Math.Cos(twoLMoon - om) + 0.0113 * Math.Cos(twoLMoon + mMoon)
                          - 0.0093 * Math.Cos(twoLSun - mSun) - 0.0066 * Math.Cos(twoLSun - om);

      dpsi = 0.017453292519943295 * (dpsi / 3600.0);							// Angle in RAD

      deps = 0.017453292519943295 * (deps / 3600.0);							// Angle in RAD
    }

    public static void EclipticToEquatorial(double t, double fEclLat, double fEclLon,
                                            out double RA, out double dec) {
      // This function converts the given Ecliptical coords to Equatorial using the Obliquity of the Ecliptic
      // and Delta-Psi Correction
      // RESULT RA IS IN RADIANS!!

      t = 0.0;// I simply assume epoch was 2000 
      double sinEps, cosEps, cosEclLong, sinEclLong, sinEclLat, cosEclLat, tanEclLat;

      // Mean obliquity plus nutation in obliquity gives the obliquity used for the rotation.
      double Epsilon = Obliquity(t);
      double deps, dpsi;
      Nutation(t, out deps, out dpsi);
      Epsilon += deps;  // This is needed for true coordinate-data

      sinEps = Math.Sin(Epsilon);
      cosEps = Math.Cos(Epsilon);														// Obliquity and  Delta-Psi Correction for Right ascension

      sinEclLat = Math.Sin(fEclLat);
      cosEclLat = Math.Cos(fEclLat);
      // Clamping keeps tanEclLat finite at the poles.
      if (Math.Abs(cosEclLat) < 1e-20) cosEclLat = 1e-20;

      tanEclLat = sinEclLat / cosEclLat;

      cosEclLong = Math.Cos(fEclLon);
      sinEclLong = Math.Sin(fEclLon);

      dec = Math.Asin(sinEclLat * cosEps + cosEclLat * sinEps * sinEclLong);				// dec in Radians

      // Atan returns only -π/2 to π/2, so π is added when cosEclLong is negative to reach the
      // right half-circle. Pfmod then reduces RA by whole turns.
      RA = Math.Atan((sinEclLong * cosEps - tanEclLat * sinEps) / cosEclLong);				// RA in Radians
      if (cosEclLong < 0)
        RA += Math.PI;

      RA = Pfmod(RA, 2.0 * Math.PI);
    }

    protected static double Pfmod(double x, double y) {
      // Reduces x by whole multiples of y: 725 with y 360 gives 5, and -30 gives 330.
      double i = Math.Floor(Math.Abs(x / y));

      if (x < 0.0)
        return (x + ((i + 1.0) * y));
      else
        return (x - (i * y));
    }

    // This takes a given Set of RA,Dec - Coo. in Rad
    // and Epoches and takes them to another Epoch 
    public static void EpochConvert(
          double jdFrom, double jdTo,
          double a0, double d0,
          out double a, out double d) {
      // T counts centuries of 36525 days from Julian date 2451545 to jdFrom, and t counts
      // centuries between the two dates. The precession angles below depend on both.
      double T = (jdFrom - 2451545) / 36525.0;
      double t = (jdTo - jdFrom) / 36525;

      // These are the angles in ARC-Sec per Century. Originally in DEG, but ARC-Sec is more accurate.
      double zeta = (2306.2181 + 1.39656 * T - 0.000139 * T * T) * t + (0.30188 - .000344 * T) * t * t + 0.017998 * t * t * t;
      double z = (2306.2181 + 1.39656 * T - 0.000139 * T * T) * t + (1.09468 + .000066 * T) * t * t + 0.018203 * t * t * t;
      double psi = (2004.3109 - 0.8533 * T - 0.000217 * T * T) * t - (0.42665 + .000217 * T) * t * t - 0.041833 * t * t * t;

      // Convert to RADIANS
      zeta = 0.017453292519943295 * (zeta / 3600.0);
      z = 0.017453292519943295 * (z / 3600.0);
      psi = 0.017453292519943295 * (psi / 3600.0);

      // Rotates the starting direction by zeta, psi and z in turn; A, B and C are components of
      // the precessed unit vector.
      double A = Math.Cos(d0) * Math.Sin(a0 + zeta);
      double B = Math.Cos(psi) * Math.Cos(d0) * Math.Cos(a0 + zeta) - Math.Sin(psi) * Math.Sin(d0);
      double C = Math.Sin(psi) * Math.Cos(d0) * Math.Cos(a0 + zeta) + Math.Cos(psi) * Math.Sin(d0);

      // Atan2 picks the correct quadrant, but z is added afterwards without reduction, so a can
      // fall outside 0 to 2π.
      a = Math.Atan2(A, B) + z;
      d = Math.Asin(C);
    }

    public static double meanAnomalySun(double t) {
      double t2 = t * t;
      double c = 99.99736042 * t;
      // As in Nutation, only fractional turns are kept, and the result is in radians.
      double M = 360.0 * (c - Math.Truncate(c));	//Mittlere Anomalie
      return 0.017453292519943295 * (358.47583 - (0.00015 + 0.0000033 * t) * t2 + M);
    }

    /// <summary>
    /// Solves M = E - e sin E for E by Newton's method, then derives the true anomaly; e must be
    /// below 1 for the square root. Example with e 0 and M 1: the first pass gives Del 0, so E and
    /// the true anomaly are both 1.
    /// </summary>
    public static void anomaly(double meanAnomaly, double eccentricity, out double trueAnomaly, out double eccentricAnomaly) {
      // Solve Kepler's Equation for the Elliptic Orbit using Newton's method
      //   e - Eccentricity of orbit
      double E, E1, Del, delta;
      double PrecEcc = 1.745E-08;
      int MaxIter = 20;			// Maximum Iterations for Accuracy


      // Starting guess is M with whole turns removed, truncating toward zero, so a negative M
      // stays negative.
      E = meanAnomaly - 2.0 * Math.PI * (int)(meanAnomaly / (2.0 * Math.PI));
      // Del of 1 forces at least one Newton step. The loop ends when the residual is within
      // PrecEcc or after 20 steps.
      Del = 1.0;
      while ((Math.Abs(Del) > PrecEcc) && (MaxIter > 0)) {
        Del = E - eccentricity * Math.Sin(E) - meanAnomaly;
        delta = Del / (1.0 - eccentricity * Math.Cos(E));
        E -= delta;
        MaxIter--;
      }

      // Uses tan(v/2) = sqrt((1+e)/(1-e)) tan(E/2); the Atan keeps the true anomaly between -π and
      // π.
      E1 = Math.Sqrt((1.0 + eccentricity) / (1.0 - eccentricity)) * Math.Tan(E / 2.0);
      trueAnomaly = 2.0 * Math.Atan(E1);
      eccentricAnomaly = E;
    }

    /// <summary>
    /// Evaluates only the rows named in pList at t; other rows of the shared table keep their
    /// earlier values.
    /// </summary>
    protected void computePlanetElements(double t, int[] pList) {
      // Calculate Planet Elements for the current Cent
      foreach (int i in pList) {
        double k = gElements[i, 1] * t;
        // Mean longitude: fractional turns of column 1 times t in degrees, plus the constant and
        // the quadratic and cubic terms, reduced into 0 to 360.
        gPlanetElements[i, 0] = gElements[i, 0] + 360.0 * (k - Math.Truncate(k)) +
                                (gElements[i, 3] * t + gElements[i, 2]) * t * t;
        gPlanetElements[i, 0] = Pfmod(gPlanetElements[i, 0], 360.0);
        gPlanetElements[i, 1] = gElements[i, 1] * 0.009856263 + (gElements[i, 2] + gElements[i, 3]) / 36525.0;
        // j values 4, 8, 12 and 16 fill output columns 2, 3, 4 and 5, each a cubic c0 + c1 t + c2
        // t² + c3 t³ in Horner form.
        for (int j = 4; j < 20; j += 4)
          gPlanetElements[i, j / 4 + 1] = ((gElements[i, j + 3] * t + gElements[i, j + 2]) * t + gElements[i, j + 1]) * t + gElements[i, j];
        gPlanetElements[i, 6] = gElements[i, 20];
        gPlanetElements[i, 7] = gElements[i, 21];
        gPlanetElements[i, 8] = gElements[i, 22];
      }
    }

    /// <summary>
    /// Converts a row's elements plus offsets into ecliptic longitude and latitude in radians and
    /// distance in km. map is the mean anomaly in radians, da and dr are in AU, dl and dml - dm are
    /// added in degrees, and dhl is added in radians.
    /// </summary>
    protected void computePlanetCoords(int p, double map, double da, double dhl,
                                       double dl, double dm, double dml, double dr, double ds,
                                       out double eclLong, out double eclLat, out double distance) {
      double ue, v;
      // Calc the Planets Ecl-Coordinate  assuming Planet M ecliptical at t - wallace.119-123	

      double e = gPlanetElements[p, 3] + ds;
      double m = map + dm;
      anomaly(m, e, out v, out ue);
      // Conic radius a(1 - e²)/(1 + e cos v), with a in AU including da.
      distance = (gPlanetElements[p, 6] + da) *
                         (1.0 - e * e) / (1.0 + e * Math.Cos(v));		// ces.81
      // True anomaly is turned into degrees, then the perihelion longitude and the dml - dm offset
      // are added. The sum goes back to radians, and subtracting the node gives ceslong, the angle
      // from the node.
      v = 57.29577951308232 * v + gPlanetElements[p, 2] + 57.29577951308232 * (dml - dm);				// ces.83
      v *= 0.017453292519943295;
      double w = 0.017453292519943295 * (gPlanetElements[p, 5]);
      double ceslong = v - w;
      double dtmp = Math.Sin(ceslong);
      double dtmp2 = Math.Cos(ceslong);
      double i = 0.017453292519943295 * (gPlanetElements[p, 4]);
      distance = distance + dr;
      double dzpl = dtmp * Math.Sin(i);
      double e11 = dtmp * Math.Cos(i);
      // Latitude follows from sin(ceslong) sin(i). Longitude follows from the projected angle plus
      // node and dl, with π added when cos(ceslong) is negative.
      eclLat = Math.Asin(dzpl) + dhl;
      eclLong = Math.Atan(e11 / dtmp2) + w + 0.017453292519943295 * (dl);
      if (dtmp2 < 0.0)  eclLong += Math.PI;
      eclLong = Pfmod(eclLong, (2.0 * Math.PI));
      distance = distance * 1.495978707e+8;			// AU to km
      return;
    }

    /// <summary>
    /// Derives auxiliary quantities. x1 is linear in t, x2 to x4 are linear angles reduced by whole
    /// turns, and x5 and x6 are unreduced integer combinations of x2, x3 and x4.
    /// </summary>
    protected void AuxJSun(
        double t, out double x1, out double x2, out double x3, out double x4, out double x5, out double x6) {
      x1 = t / 5.0 + 0.1;
      x2 = Pfmod(4.14473 + 52.9691 * t, 2.0 * Math.PI);
      x3 = Pfmod(4.641118 + 21.32991 * t, 2.0 * Math.PI);
      x4 = Pfmod(4.250177 + 7.478172 * t, 2.0 * Math.PI);

      x5 = 5.0 * x3 - 2.0 * x2;
      x6 = 2.0 * x2 - 6.0 * x3 + 3.0 * x4;
    }
  }
}
