/*
 * Declares the sky scene contracts. The viewer holds view position, orientation, field of view and
 * near and far distances, and decides visibility, pixel size and level of detail for objects.
 * Trajectory objects and the navigator compute their values per JD. A selection contract and the
 * objects database complete the set; the database offers enumerations, lookups by id, per-planet
 * mission queries, update calls and Close.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

using Evrerel.Astronomy;
using Evrerel.MathLib;
using Evrerel.SQLite;
using Evrerel.LocationService;

namespace Evrerel.Sky
{
  /// <summary>
  /// Several members come in plain and Universal pairs, such as FieldOfView and
  /// UniversalFieldOfView, or Tan and UniversalTan. Distances are doubles, while field of view,
  /// scale and height are floats.
  /// </summary>
  public interface IViewer
  {
    Vector3D Position { get; }
    Vector3D ZeroPoint { get; }
    QuaternionD Rotation { get; }
    Vector3D Forward { get; }
    Vector3D Up { get; }
    float UniversalFieldOfView { get; }
    float FieldOfView { get; }
    float Scale { get; }
    float MaxFOV { get; }

    double UniversalTan { get; }
    double Tan { get; }
    double UniversalCos { get; }
    double Near { get; }
    double Far { get; }
    double FarMNear { get; }

    float Height { get; }
    float UniversalHeight { get; }
    /// <summary>
    /// The world point is passed by ref, so an implementation can write back into the caller's
    /// variable.
    /// </summary>
    Vector3D WorldToScreenCenteredPoint(ref Vector3D world);

    SkyObject TrackedObject { get; }

    bool IsNeeded(SkyObject obj);
    bool IsVisible(SkyObject obj);
    float PixelSize(SkyObject obj);
    double SurfaceRadius(SkyObject obj);
    double TargetFov(SkyObject obj);
    int LODNumber(SolarObject obj);
    float LODCoef(SolarObject obj, float minLOD, float maxLOD);
    float TrajectoryAlpha(ITrajectoryObject obj);
  }

  /// <summary>
  /// Most members take a JD, and the size and position ones take a scaled flag that is false unless
  /// the caller sets it.
  /// </summary>
  public interface ITrajectoryObject
  {
    SolarOrbit TrajectoryOrbit(double JD);
    /// <summary>
    /// TrajectoryParent has a setter, so code outside the object can attach the trajectory to a
    /// different parent.
    /// </summary>
    BaseSolarObject TrajectoryParent { get; set; }
    Vector3D TrajectoryPosition(double JD, bool scaled = false);
    Vector3D TrajectoryFocus(double JD, IViewer viewer, bool scaled = false);
    double TrajectoryPeriod(double JD);
    double TrajectorySize(double JD, bool scaled = false);
    double TrajectoryObjectSize(bool scaled = false);
    double TrajectoryTimeShift { get; }
    /// <summary>
    /// near and farmnear are ref parameters, so the caller must set both before the call and reads
    /// the implementation's results back from them.
    /// </summary>
    void TrajectoryLocalNearFar(Vector3D objectPos, double JD, IViewer viewer, ref double near, ref double farmnear);
  }

  /// <summary>
  /// Every member takes a JD, so position, center, direction vectors and rotations are all
  /// evaluated for a given time.
  /// </summary>
  public interface INavigator
  {
    Vector3D Position(double JD);
    Vector3D Center(double JD);
    Vector3D Forward(double JD);
    Vector3D Up(double JD);

    QuaternionD LookRotation(double JD);
    QuaternionD PlanetLocalRotation(double JD);
  }

  /// <summary>
  /// SelectedObject can be read and written, while SelectedObjectType can only be read. OnClick
  /// receives a Vector2 position.
  /// </summary>
  public interface ISelection
  {
    SkyObject SelectedObject { get; set; }
    SkyObjectType SelectedObjectType { get; }
    bool UnselectWhenOffscreen { get; }

    void OnClick(Vector2 pos);
  }

  /// <summary>
  /// Lookups use an int id, except that satellites are keyed by noradID.
  /// UpdateEllipticalsFromServer reports back through an OnUpdateEllipticalsDelegate instead of a
  /// return value.
  /// </summary>
  public interface IObjectsDB
  {
    IEnumerable<DeepSpaceObject> DeepSpaceObjects { get; }
    IEnumerable<Constellation> ConstellationObjects { get; }
    IEnumerable<Meteor> MeteorObjects { get; }
    IEnumerable<EllipticalObject> EllipticalObjects { get; }
    IEnumerable<Location> Locations { get; }
    IEnumerable<Star> StarNamedObjects { get; }
    IEnumerable<PlanetObject> PlanetObjects { get; }
    IEnumerable<LandingMissionObject> LandingMissionObjectsByPlanet(SolarObject obj);
    IEnumerable<OrbitMissionObject> OrbitMissionObjectsByPlanet(SolarObject obj);
    IEnumerable<PassingMissionObject> PassingMissionObjectsByPlanet(SolarObject obj);
    IEnumerable<string> MissionsTags(SolarObject obj);
    string MissionModelTag(int id, SolarOrbit obj);
    EllipticalObject GetElliptical(int id);
    PlanetObject GetPlanet(int id);
    Graph<Star> GetStarsPairs(Constellation constellation);
    SatelliteObject GetSatellite(int noradID);
    Location GetLocation(int id);
    string GetSatelliteIcon(int noradID);
    float GetSatelliteMagnitude(int noradID);
    DeepSpaceObject GetDeepSpaceObject(int id);
    IEnumerable<InteriorObject> GetInteriorObjectsBySolarObject(SolarObject solarObject);
    DSONebulaInfo GetDSONebulaInfo(int id);
    DSOGlobularInfo GetDSOGlobularInfo(int id);
    DSOGalaxyInfo GetDSOGalaxyInfo(int id);
    Meteor GetMeteorObject(int id);
    Star GetStarObject(int id);
    void UpdateConstellation(Constellation constellation);
    void UpdateDSO(DeepSpaceObject dso);
    void UpdateDSOClusterInfo(DSOGlobularInfo info);
    void UpdateDSONebulaInfo(DSONebulaInfo info);
    void UpdateEllipticalsFromServer(List<EllipticalObject> ellipticals, OnUpdateEllipticalsDelegate completion);
    void Close();
  }
}
