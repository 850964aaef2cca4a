/*
 * Database row describing a satellite's model tag and base orientation. The SQLite.Ignore
 * attribute keeps the computed rotation out of the table.
 */
using System;
using Evrerel.Lib;
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SatelliteObject
    {
        public int noradID {set;get;}
        public String modelTag {set;get;}
        public float baseRotationX {set;get;}
        public float baseRotationY {set;get;}
        public float baseRotationZ {set;get;}
        public float baseRotationAngle {set;get;}
        [SQLite.Ignore]
        public Quaternion baseRotation
        {
            get
            {
                // Rebuilt on each read from the stored angle in degrees about the stored axis.
                return Quaternion.AngleAxis(
                    baseRotationAngle,
                    new Vector3(baseRotationX, baseRotationY, baseRotationZ));
            }
        }
    }
}
