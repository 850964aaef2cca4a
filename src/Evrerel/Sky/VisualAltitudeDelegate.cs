/*
 * Declares a delegate that computes a double from a time value and a navigator.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public delegate double VisualAltitudeDelegate(double JD, INavigator navigator);
}
