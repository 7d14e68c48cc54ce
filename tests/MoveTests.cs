/*
 * Drives the branch-move command end to end through the host's scripted session, checks the
 * drafting view it leaves, and then tests the route and stub jigs directly. Each scripted run
 * confirms the dialog and answers the first prompt with 101. It then feeds picks, prompts, cursor
 * moves, typed lengths and toolbar presses in the order the command asks for them. Lines are
 * compared as rounded end pairs in drawing feet. ForgetSettings clears saved dialog values at the
 * start because those values carry from one run to the next.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using BranchRouting;
using BranchStub;
using WelviVio.Revit;
using Xunit;
using static RMEDraw.Tests.Host;

namespace RMEDraw.Tests
{
    /// <summary>Moving a branch on the drawing with the toolbar's pick buttons and the two jigs.</summary>
    public class MoveTests
    {
        /// <summary>
        /// Reads where a point-based mark sits, so a test can check that legend marks travel with
        /// their lines; any other kind of location fails the cast.
        /// </summary>
        private static XYZ At(FamilyInstance i) => ((LocationPoint)i.Location).Point;

        [Fact]
        public void PlanPickMovesTheDownstreamBranchByTheTypedLength()
        {
            ForgetSettings();
            // The branch drawn from (10,0) to (12.5,2.5) is picked at its middle; the cursor on its left keeps the stub
            // along the branch, the route is held to that direction, and 1000 mm typed in the popup is the move.
            Session s = Run(Models.Water, Confirm(), Answer("101"), Prompted("str695", 1),
                PickLine("10,0>12.5,2.5", "11.25 1.25 0"), Answer("11.25 3.25 0"), Prompted("str777", 1),
                MoveCursor(14, 4), TypeLength("1000"), Prompted("str695", 2), Toolbar(4));

            ViewDrafting view = Assert.Single(s.Drawings);
            var lines = s.Lines(view).Select(Ends).ToList();
            // 1000 mm is 3.281 ft, or 2.32 ft on each axis along the 45° branch. So the picked
            // line keeps its start and its far end goes from (12.5,2.5) to (14.82,4.82), and the
            // next line, (12.5,2.5)>(15,5), moves by the same amount.
            Assert.Contains("10,0>14.82,4.82", lines);
            Assert.Contains("14.82,4.82>17.32,7.32", lines);
            Assert.DoesNotContain("10,0>12.5,2.5", lines);
            // The valve and fixture marks shift by the same (2.32,2.32) as the lines they sit on.
            Assert.Equal("14.82,4.82", F(At(Assert.Single(s.Marks(view, "阀门图例X")))));
            Assert.Equal("17.32,7.32", F(At(Assert.Single(s.Marks(view, "卫浴图例X")))));
        }

        [Fact]
        public void ElevationPickSplitsTheLineAndHidesTheJoin()
        {
            ForgetSettings();
            Session plain = Run(Models.Water, Confirm(), Answer("101"), Toolbar(4));
            // Counts the DN25 size marks in a run without a move, the baseline for the split run
            // below.
            int plainMarks = plain.Marks(plain.Drawings[0], "WSG_管径标记").Count(m => Param(m, "标注文字") == "DN25");

            // The route point (11.35,4.25) is 88° from the picked point: it snaps to 90°.
            Session s = Run(Models.Water, Confirm(), Answer("101"), Prompted("str695", 1), Toolbar(2), Prompted("str707", 1),
                PickLine("10,0>12.5,2.5", "11.25 1.25 0"), Answer("11.25 3.25 0"), Answer("11.35 4.25 0"),
                Prompted("str707", 2), Toolbar(4));

            ViewDrafting view = Assert.Single(s.Drawings);
            var lines = s.Lines(view).ToDictionary(Ends, l => l.LineStyle.Name);
            // The picked point (11.25,1.25) and the snapped route point (11.25,4.25) bound the
            // hidden vertical join. The rest of the branch beyond the pick, and the line after it,
            // are lifted by those 3 ft.
            Assert.Equal("<文字内容隐藏线>", lines["11.25,1.25>11.25,4.25"]);
            Assert.Equal("细线", lines["11.25,1.25>10,0"]);
            Assert.Equal("细线", lines["11.25,4.25>12.5,5.5"]);
            Assert.Equal("细线", lines["12.5,5.5>15,8"]);
            // The branch's two solid pieces are marked, the hidden join is not.
            Assert.Equal(plainMarks + 1, s.Marks(view, "WSG_管径标记").Count(m => Param(m, "标注文字") == "DN25"));
        }

        [Fact]
        public void PlanPickRefusesVerticalLinesAndLineEnds()
        {
            ForgetSettings();
            Session s = Run(Models.Water, Confirm(), Answer("101"), Prompted("str695", 1),
                PickLine("20,0>20,10", "20 5 0"), PickLine("10,0>12.5,2.5", "10 0 0"), Prompted("str695", 2), Toolbar(4));
            // Both picks are refused, the vertical line and the pick on the line's end at (10,0),
            // and the line stays where it was.
            Assert.Contains("can't be picked here; pick again", s.Output);
            Assert.Equal("str735", Assert.Single(s.Messages));
            Assert.Contains("10,0>12.5,2.5", s.Lines(Assert.Single(s.Drawings)).Select(Ends));
        }

        [Fact]
        public void AFailedPickLeavesTheBranchInPlace()
        {
            ForgetSettings();
            // A length that is no number, typed for the stub's side, is shown and ends the move: no route is asked for.
            Session stub = Run(Models.Water, Confirm(), Answer("101"), Prompted("str695", 1),
                PickLine("10,0>12.5,2.5", "11.25 1.25 0"), Prompted("str765", 1), TypeLength("abc"),
                When(x => x.Messages.Count == 1 && (x.Output.Contains("str777") || Regex.Matches(x.Output, "str695").Count >= 2)), Toolbar(4));
            Assert.Contains("str681", Assert.Single(stub.Messages));
            Assert.DoesNotContain("str777", stub.Output);
            Assert.Contains("10,0>12.5,2.5", stub.Lines(Assert.Single(stub.Drawings)).Select(Ends));

            // Typed for the new place in elevation, it ends the move as quietly as a cancel.
            Session route = Run(Models.Water, Confirm(), Answer("101"), Prompted("str695", 1), Toolbar(2), Prompted("str707", 1),
                PickLine("10,0>12.5,2.5", "11.25 1.25 0"), Answer("11.25 3.25 0"), Prompted("str777", 1), TypeLength("abc"),
                Prompted("str707", 2), Toolbar(4));
            Assert.Empty(route.Messages);
            Assert.Contains("10,0>12.5,2.5", route.Lines(Assert.Single(route.Drawings)).Select(Ends));
        }

        [Fact]
        public void RouteJigSnapsToFiveDegreesAndDashesItsGuide()
        {
            var uidoc = Open(Models.Water);
            var result = OnUi(() =>
            {
                using (var jig = new BranchRouteJig(uidoc, new List<DetailCurve>(), null, XYZ.Zero, new XYZ(-1, 0, 0)))
                {
                    // Reaches the private dash splitter by reflection; points are in feet, so
                    // millimetres are divided by 304.8 going in and multiplied coming out.
                    MethodInfo split = typeof(BranchRouteJig).GetMethod("SplitIntoDashes", BindingFlags.NonPublic | BindingFlags.Instance);
                    List<HYLine> Dashes(double mm) => (List<HYLine>)split.Invoke(jig, new object[] { XYZ.Zero, new XYZ(mm / 304.8, 0, 0) });
                    return new
                    {
                        Near90 = F(jig.ProjectOntoNearestDirection(XYZ.Zero, new XYZ(0.1, 3, 0))),
                        Near45 = F(jig.ProjectOntoNearestDirection(XYZ.Zero, new XYZ(3, 3.2, 0))),
                        Long = Dashes(600).Select(l => F(l.StartPoint * 304.8) + ">" + F(l.EndPoint * 304.8)).ToList(),
                        Short = Dashes(200).Count,
                    };
                }
            });
            // (0.1,3) is under 2° off vertical and snaps to (0,3). (3,3.2) projects onto the 45°
            // diagonal as (3+3.2)/2 = 3.1 on each axis.
            Assert.Equal("0,3", result.Near90);
            Assert.Equal("3.1,3.1", result.Near45);
            // 600 mm becomes 200 mm dashes with 70 mm gaps, and the 60 mm left over forms a short
            // last dash; 200 mm is a single dash.
            Assert.Equal(new[] { "0,0>200,0", "270,0>470,0", "540,0>600,0" }, result.Long);
            Assert.Equal(1, result.Short);
        }

        [Fact]
        public void StubSideFollowsTheCursorQuadrant()
        {
            var s = new Session { UiDoc = Open(Models.Water) };
            var sides = new List<string>();
            Drive(s, new[] { Answer("1 1 0"), Answer("-1 1 0"), Answer("-1 -1 0"), Answer("1 -1 0") }, () =>
            {
                for (int i = 0; i < 4; i++)
                {
                    // Each jig uses up one scripted cursor answer, giving the four quadrants
                    // around the origin with the branch along X.
                    using (var jig = new BranchStubJig(s.UiDoc, XYZ.Zero, XYZ.BasisX))
                    {
                        jig.PickEndPoint();
                        sides.Add(F(jig.StubDirection));
                    }
                }
            });
            // Only the sign of the cursor's X decides the side: both right-hand quadrants give +X
            // and both left-hand ones give -X.
            Assert.Equal(new[] { "1,0", "-1,0", "-1,0", "1,0" }, sides);
        }
    }
}
