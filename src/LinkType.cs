/// <summary>
/// What a news feed link opens, as LinkVisibilityInfo tells it from the URL and rel values.
/// </summary>
public enum LinkType
{
    StarWalk2,
    SolarWalk2,
    Store,
    Copyright,
    External
}
