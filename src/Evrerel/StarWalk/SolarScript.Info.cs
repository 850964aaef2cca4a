using Evrerel.Sky;

namespace Evrerel.StarWalk
{
    public partial class SolarScript
    {
        void OnEnable()
        {
            InfoProvider.OnInfoModeChanged += OnInfoModeChanged;
        }

        void OnDisable()
        {
            InfoProvider.OnInfoModeChanged -= OnInfoModeChanged;
        }

        /// <summary>
        /// The info screen's section sets the surfaces of the body it shows: "Atlas" its AtlasMode,
        /// "Interior" its InteriorMode, "Missions" its MissionsMode, any other its base surfaces; no
        /// section (the screen closing) takes it back to its base mode.
        /// </summary>
        void OnInfoModeChanged(string infoMode)
        {
            var body = gameObjects.Find(x => x.solarObject == InfoState.skyObject);
            if (body != null)
                body.SurfaceMode = infoMode == null ? string.Empty : infoMode + "Mode";
        }
    }
}
