using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Sky
{
    /// <summary>Класс, являющийся оболочкой для работы с объектами ночного неба</summary>
    public abstract class SkyGameObject : MonoBehaviour
    {
        /// <summary>
        /// The sky data object this scene object shows.
        /// </summary>
        public abstract SkyObject SkyObject { get; }
    }
}
