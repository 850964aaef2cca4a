/*
 * Plain data holder tying two star IDs to a constellation ID, with ToString printing all three
 * values.
 */
namespace Evrerel.Sky
{
    public class StarsPair
    {
		public StarsPair ()
        {
        }
   	
		public int constellationID { set; get; }
		
		public int star1 { set; get; }
		
		public int star2 { set; get; }

		public override string ToString()
		{
			return string.Format (
				 "[StarsPair: constellationID={0}, star1={1}, star2={2}]"
				, constellationID , star1, star2);
		}
	}
}
