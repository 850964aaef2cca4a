/*
 * Twelve panel kinds with default numbering, from Search = 0 through NagScreen = 11.
 */
namespace Evrerel.StarWalk
{
	public enum PanelType
	{
		Search,
        Settings,
        SkyLive,
        Help,
        Share,
        Info,
        Menu,
        Store,
        AlertOk,
        AlertOkCancel,
        Tutorial,
        NagScreen
	}
}
