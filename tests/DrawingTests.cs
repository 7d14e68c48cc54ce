using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using static RMEDraw.Tests.Host;

namespace RMEDraw.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void WholeSystemIsDrawnAndAnnotated()
        {
            ForgetSettings();
            // Levels above and below the system's span (3 ft to 13 ft) get no level mark.
            Session s = Run(Models.Water.Replace("level 2 2F 10", "level 2 2F 10\nlevel 3 3F 20\nlevel 5 B1 -10"), Confirm(), Answer("101"), Toolbar(4));

            Assert.Equal(Result.Succeeded, s.Result);
            ViewDrafting view = Assert.Single(s.Drawings);
            Assert.Equal("给水系统系统", view.Name);
            Assert.Equal(view.Id, s.UiDoc.ActiveView.Id);
            var lines = s.Lines(view).Select(Ends).ToList();
            // The first pipe is centred on the origin and stays along X; a branch along Y goes to the 45° diagonal
            // at half its length on each axis; the riser's 10 ft is added to the drawn Y.
            Assert.Contains("-10,0>10,0", lines);
            Assert.Contains("10,0>12.5,2.5", lines);
            // The branch drawn from (16,0) to (22,6) crosses the riser at (20,4): the riser is cut 60 mm each side.
            Assert.Contains("16,0>22,6", lines);
            Assert.Contains("20,0>20,3.803", lines);
            Assert.Contains("20,4.197>20,10", lines);
            Assert.DoesNotContain("20,0>20,10", lines);

            Assert.Contains("DN50", s.Marks(view, "WSG_管径标记").Select(m => Param(m, "标注文字")));
            Assert.Equal(new[] { "1F", "2F" }, s.Marks(view, "HY-层高标记").Select(m => Param(m, "标高名称")).OrderBy(n => n));
            Assert.Equal("J", Param(Assert.Single(s.Marks(view, "str3432")), "str3452"));
            Assert.Equal("12.5,2.5", F(((LocationPoint)Assert.Single(s.Marks(view, "阀门图例X")).Location).Point));
            Assert.Single(s.Marks(view, "卫浴图例X"));
            Assert.Equal("户内1", Param(Assert.Single(s.Marks(view, "str3500")), "str3556"));
            Assert.Equal("1-J-JL-1", Param(Assert.Single(s.Marks(view, "HY-轴测图立管处管径标注")), "标注文字"));
            Assert.Equal(view.Name, Param(Assert.Single(s.Marks(view, "str3616")), "str3632"));
            Assert.Empty(s.Messages);
        }
    }
}
