/*
 * Holds one sky object's orbital elements and display attributes as plain read-write properties
 * with no logic, which sqlite-net maps to table rows through the primary key on id.
 */
namespace Evrerel.Sky
{
	public class EllipticalObject
	{
		/// <summary>
		/// sqlite-net needs a public parameterless constructor to build instances when reading
		/// rows; it sets nothing, so every property starts at its type's default.
		/// </summary>
		public EllipticalObject ()
		{
		}

		/// <summary>
		/// sqlite-net treats id as the primary key, so each stored row needs a distinct id, and a
		/// plain insert with a duplicate id fails.
		/// </summary>
		[global::SQLite.PrimaryKey]
		public int id {
			get;
			set;
		}

		public SkyObjectType type {
			get;
			set;
		}

		public string name {
			get;
			set;
		}

		public double epoch {
			get;
			set;
		}

		public double period {
			get;
			set;
		}

		public double semiMajorAxis {
			get;
			set;
		}

		public double eccentricity {
			get;
			set;
		}

		public double inclination {
			get;
			set;
		}

		public double ascendingNode {
			get;
			set;
		}

		public double argOfPericenter {
			get;
			set;
		}

		public double meanAnomaly {
			get;
			set;
		}

		public double pericenterDistance {
			get;
			set;
		}

		public double timeOfPericenter {
			get;
			set;
		}

		public double meanMotion {
			get;
			set;
		}

		public double trueAnomaly {
			get;
			set;
		}

		public double apocenterDistance {
			get;
			set;
		}

		public int hasModel {
			get;
			set;
		}

		public bool hasTexture {
			get;
			set;
		}

		public bool hasBump {
			get;
			set;
		}

		public float radius {
			get;
			set;
		}

		public float albedo {
			get;
			set;
		}

		public float fakeRadiusScale {
			get;
			set;
		}

		public string descriptionURL {
			get;
			set;
		}

		public string info {
			get;
			set;
		}

		public bool fromServer {
			get;
			set;
		}
	}
}
