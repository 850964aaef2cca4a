/*
 * Checks the layout of Control. The open menu on a 1920x1080 screen fills the height at the left
 * edge, its bar spans the top, and the first row starts right under the bar. Anchors, design sizes
 * and borders place and size children under a full-screen root. Positions are centres measured
 * from the screen's centre, so an edge is the position plus or minus half the size. Comparisons on
 * the menu use three decimal places.
 */
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using UnityEngine;
using Xunit;

namespace Evrerel.Tests.Interface
{
    public class LayoutTests : InterfaceFixture
    {
        [Fact]
        public void OpenScreenIsLaidOutForTheScreenSize()
        {
            EngineSettings.Set("screenWidth", "1920");
            EngineSettings.Set("screenHeight", "1080");
            var ui = StartSky();
            Tap(ui.GetChild<Button>("MenuButton"));

            var menu = ui.GetComponentInChildren<NewMenuView>();
            // The menu's left edge is at -960, half of the 1920-pixel width.
            Assert.Equal(-960, menu.position.x - menu.size.x / 2, 3);
            Assert.Equal(1080, menu.size.y, 3);
            var bar = menu.GetComponentInChildren<NavigationBar>();
            // The bar's top edge is at 540, the top of the 1080-pixel screen.
            Assert.Equal(540, bar.position.y + bar.size.y / 2, 3);
            Assert.Equal(menu.size.x, bar.size.x, 3);
            var first = Row("Settings");
            // The first row's top edge meets the bar's bottom edge.
            Assert.Equal(bar.position.y - bar.size.y / 2, first.position.y + first.size.y / 2, 3);
        }

        [Fact]
        public void AnchorsAndBordersPlaceAndSizeTheChildren()
        {
            var root = new GameObject("Root").AddComponent<Control>();
            root.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
            // Builds a child of the root with one anchor per axis, a design size in points, and
            // BorderMin and BorderMax insets.
            Control Child(Control.anchor x, Control.anchor y, Vector2 design, Vector2 min, Vector2 max)
            {
                var c = new GameObject("Child").AddComponent<Control>();
                c.transform.SetParent(root.transform);
                c.Anchor = new[] { x, y };
                c.DesignSize = design;
                c.BorderMin = min;
                c.BorderMax = max;
                return c;
            }
            var corner = Child(Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE, new Vector2(40, 20), new Vector2(10, 0), new Vector2(0, 5));
            var band = Child(Control.anchor.BOTH_SIDE, Control.anchor.MIN_SIDE, new Vector2(0, 30), new Vector2(10, 0), new Vector2(30, 0));
            var centre = Child(Control.anchor.CENTER, Control.anchor.CENTER, new Vector2(50, 50), new Vector2(20, 0), Vector2.zero);
            // Layout(null) lays out the root and then its children.
            root.Layout(null);

            // PixelScale converts design points to pixels.
            float s = root.PixelScale;
            Vector2 half = new Vector2(Screen.width, Screen.height) / 2;
            Assert.Equal(new Vector2(Screen.width, Screen.height), root.size);
            Assert.Equal(new Vector2(40, 20) * s, corner.size);
            // Corner: MIN_SIDE on x puts its left edge at -half.x+10s, and adding half its
            // 40-point width gives -half.x+30s. MAX_SIDE on y puts its top edge at half.y-5s, and
            // taking off half its 20-point height gives half.y-15s.
            Assert.Equal(new Vector2(-half.x + 30 * s, half.y - 15 * s), corner.position);
            // Band: BOTH_SIDE on x stretches it between the borders, so its width is
            // Screen.width-(10+30)s. Its centre x is midway between -half.x+10s and half.x-30s,
            // which is -10s.
            Assert.Equal(new Vector2(Screen.width - 40 * s, 30 * s), band.size);
            Assert.Equal(new Vector2(-10 * s, -half.y + 15 * s), band.position);
            // Centre: with 20 points of BorderMin and no BorderMax, the centre moves (20-0)/2 = 10
            // points to the right.
            Assert.Equal(new Vector2(10 * s, 0), centre.position);
        }
    }
}
