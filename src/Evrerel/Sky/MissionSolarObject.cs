using UnityEngine;

namespace Evrerel.Sky
{
    /// <summary>
    /// A spacecraft of the missions database, orbiting, landed on or passing its planet.
    /// </summary>
    public class MissionSolarObject : SolarObject
    {
        public MissionSolarObject(int id, string name, BaseSolarObject baseObject)
            : base(id, SkyObjectType.Mission, name, baseObject, false)
        {
        }

        public override string TypeIdentifier
        {
            get { return "Missions"; }
        }

        public override string GetFiguresKind()
        {
            return "mission";
        }

        public override Texture Icon
        {
            get { return Resources.Load("Textures/Interface/Search/Missions/Mission") as Texture; }
        }
    }
}
