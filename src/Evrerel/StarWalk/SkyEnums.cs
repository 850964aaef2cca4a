/*
 * Declares two enums: spectral bands, and the states of a slider.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public enum GalaModes
    {
        /// <summary>
        /// Ordered from shortest wavelength, gamma rays, to longest, radio.
        /// </summary>
        GammaRay,
        XRay,
        Visible,
        HAlpha,
        Infrared,
        Microwave,
        Radio
    }

    public enum SliderState
    {
        OPENED,
        CLOSED,
        HIDDEN,
        /// <summary>
        /// Each transition state is named source2target, for example OPEN2HIDE going from OPENED to
        /// HIDDEN.
        /// </summary>
        OPEN2HIDE,
        OPEN2CLOSE,
        CLOSE2HIDE,
        HIDE2OPEN,
        CLOSE2OPEN,
        HIDE2CLOSE,
    }
}
