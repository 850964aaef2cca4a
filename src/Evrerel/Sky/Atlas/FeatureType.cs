namespace ESky.Runtime.Settings
{
    /// <summary>
    /// Atlas feature kinds that the surfaces treat apart; Scene marks the scene points of a
    /// planet's atlas, which get no label.
    /// </summary>
    public enum FeatureType
    {
        Scene,
    }
}
