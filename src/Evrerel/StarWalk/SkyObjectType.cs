/*
 * Sky object kinds numbered explicitly from None = 0 to UFO = 11; LastSkyObjectType = 12 is one
 * past the last kind.
 */
namespace Evrerel.StarWalk
{
	public enum SkyObjectType 
	{
		None = 0,
		Star = 1,
		Planet = 2,
		Constellation = 3,
		DeepSpace = 4,
		MeteorShower = 5,
		Satellite = 6,
		Asteroid = 7,
		Dwarf = 8,
		Comet = 9,
		Mission = 10,
		UFO = 11,

        LastSkyObjectType =12
	}
}
