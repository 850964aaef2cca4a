/*
 * Unlocks tomography from device quality 2, and full grid and texture from 3.
 */
using UnityEngine;

namespace Evrerel.Sky {
	public class TomographyAvailability
    {
		public static bool SupportFullTomographyGrid { get { return Device.Quality >= 3; } }
		public static bool SupportFullTomographyTexture { get { return Device.Quality >= 3; } }
		public static bool SupportTomography { get { return Device.Quality >= 2; } }
    }
}
