/*
 * A request to open or close a named surface, carrying a queue priority and a Playing flag.
 * Equals, ==, and GetHashCode use only the surface name and the open flag, so two requests for the
 * same change are equal regardless of priority or Playing.
 */
using System;
using UnityEngine;

namespace Evrerel.Sky {
public class SurfaceAction : IEquatable<SurfaceAction> {
    public int priority;
    public bool Playing = false;
    
    public SurfaceAction(string name, bool open) {
        SurfaceName = name;
        Open = open;
        Playing = false;
    }
    
    public string SurfaceName { get; private set; }
    
    public bool Open { get; private set; }

    public bool Equals(SurfaceAction other) {
        if (ReferenceEquals(null, other))
            return false;
        if (ReferenceEquals(this, other))
            return true;
        return string.Equals(SurfaceName, other.SurfaceName) && Open.Equals(other.Open);
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj))
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // An exact type match is required, so a subclass instance never equals a base instance
        // through this overload.
        if (obj.GetType() != GetType())
            return false;
        return Equals((SurfaceAction) obj);
    }

    public static bool operator ==(SurfaceAction obj1, SurfaceAction obj2) {
        if (ReferenceEquals(obj1, obj2)) return true;
        if (ReferenceEquals(obj1, null)) return false;
        if (ReferenceEquals(obj2, null)) return false;
        return obj1.SurfaceName == obj2.SurfaceName && obj1.Open == obj2.Open;
    }

    public static bool operator !=(SurfaceAction obj1, SurfaceAction obj2) {
        return !(obj1 == obj2);
    }

    public override int GetHashCode() {
        // Adds 1 when Open is true and 0 otherwise. A null SurfaceName throws here.
        return (SurfaceName.GetHashCode() + Convert.ToInt16(Open));
    }

    public string Description {
        get { return "/ " + SurfaceName + " " + Open + " /"; }
    }
}
}
