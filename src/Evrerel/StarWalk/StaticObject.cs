/*
 * Abstract SQLite-mapped sky object; magnitude is the primary key, plus constellation and
 * distance.
 */
using SQLite;

namespace Evrerel.Sky
{
    public abstract class StaticObject : SkyObject
    {
		protected StaticObject ()
        {
        }
		
 		[PrimaryKey]
		public override float magnitude { set; get; }
		
		public string constellation { set; get; }
		
		public float distance { set; get; }
	}
}
