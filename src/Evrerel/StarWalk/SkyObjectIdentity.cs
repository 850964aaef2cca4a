/*
 * Identifies a sky object by its id together with its type, so equal ids of different types stay
 * distinct as keys or in comparisons.
 */
using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public struct SkyObjectIdentity : System.IEquatable<SkyObjectIdentity>
    {
        readonly public int Id;
        readonly public SkyObjectType Type;

        public SkyObjectIdentity(SkyObject skyObject)
        {
            this.Id = skyObject.id;
            this.Type = skyObject.type;
        }

        public bool Equals(SkyObjectIdentity other)
        {
            return Id == other.Id && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return obj is SkyObjectIdentity && Equals((SkyObjectIdentity)obj);
        }

        public override int GetHashCode()
        {
            // XOR of the two hashes keeps equal identities equal; different pairs may still
            // collide.
            return Id.GetHashCode() ^ Type.GetHashCode();
        }
    }
}
