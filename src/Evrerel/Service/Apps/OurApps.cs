/*
 * Builds a shuffled array once, in the static constructor, of installable apps that have an icon
 * and a base scheme different from the running app's, and hands them out by position.
 */
using System.Linq;
using Evrerel.MathLib;

namespace Evrerel.Service.Apps
{
    public static class OurApps
    {
        static AppInfo[] _appInfos;

        static OurApps()
        {
            PrepareNotInstalledAppList();
        }

        static void PrepareNotInstalledAppList()
        {
            var selfApp = AppIds.Instance.SelfApp;
            var list = AppIds.Instance.CanBeInstalledApps.Where(x => !string.IsNullOrEmpty(x.IconName)).Where(x => x.BaseScheme != selfApp.BaseScheme).ToList();
            list.Shuffle();
            _appInfos = list.ToArray();
        }

        public static AppInfo GetAppInfo(int index)
        {
            // Indexes at or past the end give null.
            return (index < _appInfos.Length) ? _appInfos[index] : null;
        }
    }
}
