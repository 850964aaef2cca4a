using UnityEngine;

namespace Evrerel.MathLib
{
  /*! \brief Segment with a single direction on the trajectory(point on curve)
*/
  public struct SplinePoint
  {
    public Vector3 val; //!< point position
    public Vector3 dir; //!< direction
  }

  /*! \brief Segment double precision with a single direction on the trajectory(point on curve)
*/
  public struct SplinePointD
  {
    /// <summary>
    /// Double-precision counterpart of SplinePoint, for positions too large for float precision.
    /// </summary>
    public Vector3D val; //!< point position
    public Vector3D dir; //!< direction
  }
}
