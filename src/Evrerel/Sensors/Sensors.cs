/*
 * Declares plugin contracts for a device gyrocompass and for a watch. The gyrocompass exposes
 * acceleration, rotation, magnetic, gravity and heading readings and lifecycle calls. The watch
 * supplies WatchData snapshots and can be started, resumed and stopped.
 */
using Evrerel.MathLib;

namespace Evrerel.Sensors
{
  public interface IGyrocompassPlugin
  {
    bool IsGyrocompassAvailable { get; }
    Vector3D Acceleration { get; }
    QuaternionD Rotation { get; }
    Vector3D Magnetic { get; }
    Vector3D Gravity { get; }
    float Heading { get; }
    float MagneticDeclination { get; }
    Vector3D RotationRate { get; }
    int MagneticAccuracy { get; }
    double MotionTime { get; }

    void Resume();
    void Stop();
    void StartLocationManager();
    void StopLocationManager();
    void ResetFilter();
    void UpdateState();
  }

  /// <summary>
  /// WatchData is a struct, so each read of Data hands back a copy. Its state field is a plain int.
  /// </summary>
  public struct WatchData
  {
    public int state;
    public double time;
    public QuaternionD rotation;
  }

  public interface IWatchGyrocompassPlugin
  {
    bool IsAvailable { get; }
    WatchData Data { get; }

    void Start();
    void Resume();
    void Stop(bool soft);
  }
}
