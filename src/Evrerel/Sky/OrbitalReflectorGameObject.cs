/*
 * Sets up a satellite object that always counts as bought; writes to IsBought are ignored. Create
 * runs the base setup from the satellite, then renames the object and applies colours for the
 * sprite, tail and orbit, looked up by style key.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class OrbitalReflectorGameObject : SatelliteGameObject
    {
        public override bool IsBought
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Создает объект
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="satellite">Спутник</param>
        public void Create(string name, Satellite satellite)
        {
            Create(satellite);
            this.name = name;

            UpdateColors();
        }

        void UpdateColors()
        {
            // The keys are resolved on every call, so the colours follow whatever Styles holds at
            // that moment.
            Color satellite = Styles.Instance.ColorByKey("objectSatelliteSprite");
            Color tail = Styles.Instance.ColorByKey("objectSatelliteTailSprite");
            Color orbit = Styles.Instance.ColorByKey("object");
            UpdateColors(satellite, tail, orbit);
        }
    }
}
