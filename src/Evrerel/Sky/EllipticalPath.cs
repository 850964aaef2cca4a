/*
 * Declares two delegate types: a callback that receives three lists of elliptical objects
 * (inserted, updated and removed), and a correction function that computes a double from a time
 * value and a navigator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
    public delegate void OnUpdateEllipticalsDelegate(List<EllipticalObject> inserted, List<EllipticalObject> updated, List<EllipticalObject> removed);
    public delegate double RefractionCorrectionDelegate(double JD, INavigator navigator);
}
