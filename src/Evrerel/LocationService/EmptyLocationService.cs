/*
 * Location provider that does nothing: it is never allowed or enabled, and it skips the base Init,
 * so neither the compass nor the stored flag is touched. RequestLocation and Update both return
 * true, yet no location is ever produced.
 */
namespace Evrerel.LocationService
{
    public class EmptyLocationService : BaseLocationService
    {
        public override bool IsLocationServiceAllowed
        {
            get { return false; }
        }

        public override bool IsLocationServiceEnabledByUser
        {
            get { return false; }
        }

        public override void Init()
        {
        }

        public override bool RequestLocation(bool userRequest)
        {
            return true;
        }

        public override bool Update()
        {
            return true;
        }
    }
}
