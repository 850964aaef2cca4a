/*
 * A SQLite-mapped record storing fade, scale, an angle, three axis components, ra and dec. The
 * Ignore-marked properties derive a rotation, the axis vector and a world position from those
 * columns without being stored.
 */
using UnityEngine;
using SQLite;
namespace Evrerel.Sky
{
    public class DSONebulaInfo
    {
        public int id { get; set; }

        [Ignore]
        public Quaternion BaseRotation
        {
            get
            {
                // Quaternion.AngleAxis reads angle in degrees, around the stored axis.
                return Quaternion.AngleAxis(angle, BaseAxis) ;
            }
        }

        [Ignore]
        public Vector3 BaseAxis
        {
            get
            {
                return new Vector3(axisX, axisY, axisZ);
            }
            set
            {
                // Setting BaseAxis writes the three stored columns, so the axis persists only
                // through them.
                axisX = value.x;
                axisY = value.y;
                axisZ = value.z;
            }
        }

        [Ignore]
        public Vector3 position
        {
            get
            {
                return (Vector3)SkyUtils.RaDecToWorld(ra, dec);
            }
        }

        public float fade { get; set; }
        public float scale { get; set; }
        public float angle { get; set; }

        public float axisX { get; set; }
        public float axisY { get; set; }
        public float axisZ { get; set; }

        public float ra { get; set; }
        public float dec { get; set; }
    }
}
