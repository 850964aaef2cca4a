/*
 * A value describing one atlas feature, with a binary form that Save writes and Load reads back in
 * the same field order.
 */
using System.IO;
using UnityEngine;

namespace Evrerel.Sky.Atlas {
public struct FeatureData {
  public Vector3 loc;
  public string  name;
  public float   drawSize;
  public float   lat;
  public float   lon;

  public int     kind;
  public float   realSize;

  internal void Save(BinaryWriter writer) {
    // Field order is lat, lon, loc x/y/z, name, realSize, kind; Load must match it, and drawSize
    // is not stored.
    writer.Write(lat);
    writer.Write(lon);

    writer.Write(loc.x);
    writer.Write(loc.y);
    writer.Write(loc.z);

    writer.Write(name);
    writer.Write(realSize);
    writer.Write(kind);
  }

  internal void Load(BinaryReader reader) {
    lat = reader.ReadSingle();
    lon = reader.ReadSingle();

    loc.x = reader.ReadSingle();
    loc.y = reader.ReadSingle();
    loc.z = reader.ReadSingle();
    name = reader.ReadString();
    realSize = reader.ReadSingle();
    // Not serialized, so it is reset to -1 on load.
    drawSize = -1.0f;
    kind = reader.ReadInt32();
  }

  public override bool Equals(object obj) {
    if (obj == null || GetType () != obj.GetType()) {
      return false;
    } else {
      FeatureData data = (FeatureData) obj;
      // Identity is kind plus name only; features at different positions with the same name and
      // kind are equal.
      return kind == data.kind && name == data.name;
    }
  }

  public override int GetHashCode() {
    // Uses the same two fields as Equals, so equal values hash alike; for example, a name hash of
    // 100 and kind 2 give 3102.
    return name.GetHashCode() * 31 + kind;
  }
}
}
