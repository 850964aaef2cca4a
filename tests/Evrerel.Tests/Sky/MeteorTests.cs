using System.Linq;
using Evrerel.Sky;
using Evrerel.StarWalk;
using SdkStandIns.Android;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Sky
{
    /// <summary>
    /// The meteor showers of the Sky scene ("Sky/Meteors"), active by the dates of the
    /// shipped database (the IMO calendar) once the store's extended solar system is bought.
    /// </summary>
    public class MeteorTests : SkyFixture
    {
        static string[] Active()
        {
            return SkyCore.objects.meteorShowers.Where(x => x.visible).Select(x => x.tag).OrderBy(x => x).ToArray();
        }

        static void At(double jd)
        {
            StarWalkTimeManager.Instance.JD = jd;
            Player.Program.RunUntil(null, 2);
        }

        [Fact]
        public void ShowersAreActiveBetweenTheirDaysOnceTheStoreItemIsBought()
        {
            OpenSky(2460168.5);   // 2023 August 12
            BillingStandIn.PaidForTests = true;
            var entry = StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS");
            entry.PerformBasicAction();
            // Bought, its content loaded and unpacked.
            Assert.True(Player.Program.RunUntil(() => entry.State == StoreItemState.Installed, 600));
            Player.Program.RunUntil(null, 2);

            Assert.True(GameObject.Find("Sky/Meteors").activeSelf);
            Assert.Equal(new[] { "AlphaCapricornids", "Perseids", "SouthernDeltaAquariids" }, Active());
            // A quiet week of March.
            At(2460023.5);
            Assert.Empty(Active());
            // The Quadrantids, begun in the last days of the year, run on into January.
            At(2460311.5);   // 2024 January 2
            Assert.Equal(new[] { "Quadrantids" }, Active());
        }

        [Fact]
        public void WhileTheStoreItemIsLockedTheShowersAreOff()
        {
            OpenSky(2460168.5);
            Player.Program.RunUntil(null, 2);

            Assert.Equal(StoreItemState.Stored, StoreProvider.Instance.GetStoreEntryByInAppID("SWStore.ExtSS").State);
            var meteors = SkyCore.objects.meteorShowers;
            Assert.Equal(13, meteors.Count);
            Assert.All(meteors, x => Assert.False(x.visible));
            Assert.Null(GameObject.Find("Meteors"));
        }
    }
}
