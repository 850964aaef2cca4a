using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public partial class SolarScript
    {
        /// <summary>
        /// The trajectories shown (the selected body's) follow the objects once they have moved
        /// this frame.
        /// </summary>
        void LateUpdate()
        {
            TrajectoryManager.Instance.Update(false);
        }
    }
}
