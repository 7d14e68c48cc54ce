/*
 * Runs the whole isometric drawing command, or only its dialog, along its less common paths. It
 * checks the result, the drafting views left behind, the messages and the active view. Models are
 * variants of the shared water model made by text replacement. Each test starts with
 * ForgetSettings because dialog choices are saved and would otherwise carry into the next run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RMEDraw.IsometricDrawing;
using WelviVio.Controls;
using Xunit;
using static RMEDraw.Tests.Host;

namespace RMEDraw.Tests
{
    /// <summary>The other ways through the command: view switch, dialog rules, legend transfer, scopes, fake connections, stopping.</summary>
    public class WaysTests
    {
        /// <summary>
        /// The plain run: confirm the dialog's defaults, answer the first prompt with 101, and
        /// finish with the fourth toolbar button.
        /// </summary>
        private static Session DrawAll(string model) => Run(model, Confirm(), Answer("101"), Toolbar(4));

        [Fact]
        public void StartsFromAnyViewThroughAPlan()
        {
            ForgetSettings();
            // With the section active the command still finds a plan and draws; once the only plan
            // is removed it fails and draws nothing.
            Session fromSection = DrawAll(Models.Water.Replace("active 10", "active 11"));
            Assert.Equal(Result.Succeeded, fromSection.Result);
            Assert.Single(fromSection.Drawings);

            Session noPlan = Run(Models.Water.Replace("plan 10 1F-给排水 1 0 -", "").Replace("active 10", "active 11"));
            Assert.Equal(Result.Failed, noPlan.Result);
            Assert.Empty(noPlan.Drawings);
        }

        [Fact]
        public void DialogChecksTheWordAndRemembersItsValues()
        {
            ForgetSettings();
            var plan = new Session { UiDoc = Open(Models.Water) };
            Drive(plan, new[]
            {
                Dialog(f =>
                {
                    // Choosing the filter word without typing one is refused with one message, and
                    // the dialog stays open until RJ is entered.
                    Find<RadioButton>(f, "rbUseSetWord").Checked = true;
                    Find<RadioButton>(f, "radioButton2").Checked = true;
                    Find<HYTextBox>(f, "tbYScale").Text = "2";
                    Find<Button>(f, "btnOk").PerformClick();
                }),
                When(s => s.Messages.Count == 1),
                Dialog(f =>
                {
                    Find<HYTextBox>(f, "tbInputSetWord").Text = "RJ";
                    Find<Button>(f, "btnOk").PerformClick();
                }),
            }, () => new IsometricDrawingForm(plan.UiDoc).ShowDialog());
            Assert.Equal("请输入管道系统过滤字符.", Assert.Single(plan.Messages));

            // Outside a floor plan "by level" is disabled and the saved "by level" becomes "range".
            var section = new Session { UiDoc = Open(Models.Water.Replace("active 10", "active 11")) };
            var seen = new List<object>();
            Drive(section, new[]
            {
                Dialog(f =>
                {
                    // The word option and the Y scale of 2 from the plan run come back in the
                    // section's dialog, read from the saved settings with nothing cleared in
                    // between.
                    seen.AddRange(new object[] { Find<RadioButton>(f, "radioButton2").Enabled, Find<RadioButton>(f, "radioButton3").Checked,
                        Find<RadioButton>(f, "rbUseSetWord").Checked, Find<HYTextBox>(f, "tbYScale").Text });
                    Find<Button>(f, "btnCancel").PerformClick();
                }),
            }, () => new IsometricDrawingForm(section.UiDoc).ShowDialog());
            Assert.Equal(new object[] { false, true, true, "2" }, seen);
        }

        [Fact]
        public void AbortRunsTheLegendTransferThenTheDialogAgain()
        {
            ForgetSettings();
            // The walk button starts the legend transfer. Once its output appears the dialog shows
            // again, and cancelling it ends the command as succeeded with no drawing.
            Session s = Run(Models.Water,
                Dialog(f => Find<Button>(f, "btnWalk").PerformClick()),
                When(x => x.Output.Contains("legend transfer")),
                Dialog(f => Find<Button>(f, "btnCancel").PerformClick()));
            Assert.Equal(Result.Succeeded, s.Result);
            Assert.Empty(s.Drawings);
        }

        [Fact]
        public void ByLevelDrawsThePipesInTheViewRange()
        {
            ForgetSettings();
            // The plan's top is unbounded, so the range ends at 2F (10 ft): the pipe at 13 ft and its in-home mark stay out.
            Session s = Run(Models.Water, Confirm("radioButton2"), Answer("101"), Toolbar(4));
            ViewDrafting view = Assert.Single(s.Drawings);
            var lines = s.Lines(view).Select(Ends).ToList();
            // Pipe 101's 20 ft is centred on the origin, hence (-10,0) to (10,0).
            Assert.Contains("-10,0>10,0", lines);
            Assert.Contains("20,4.197>20,10", lines);
            Assert.DoesNotContain("20,10>24,14", lines);
            Assert.Empty(s.Marks(view, "str3500"));

            // A third level and plan at 30 ft are added and made active; no pipe lies in that
            // range, so one message stops the command before anything is drawn.
            Session empty = Run(Models.Water.Replace("active 10", "level 3 3F 30\nplan 12 3F 3 0 -\nactive 12"),
                Confirm("radioButton2"), Answer("101"));
            Assert.Equal("当前楼层未找到管道，轴测图绘制终止", Assert.Single(empty.Messages));
            Assert.Empty(empty.Drawings);
        }

        [Fact]
        public void RangeDrawsThePickedParts()
        {
            ForgetSettings();
            // Only pipes 101, 102, 106 and tee 201 are picked. They give the main, the next main
            // piece 6 ft along X, and the 5 ft branch drawn 2.5 on each axis. Pipe 108, which
            // would run (16,0)>(22,6), is left out.
            Session s = Run(Models.Water, Confirm("radioButton3"), Answer("101"), Answer("101 201 102 106"), Toolbar(4));
            var lines = s.Lines(Assert.Single(s.Drawings)).Select(Ends).ToList();
            Assert.Contains("-10,0>10,0", lines);
            Assert.Contains("10,0>16,0", lines);
            Assert.Contains("10,0>12.5,2.5", lines);
            Assert.DoesNotContain("16,0>22,6", lines);

            // An empty pick ends the command with one message and no drawing.
            Session none = Run(Models.Water, Confirm("radioButton3"), Answer("101"), Answer(""));
            Assert.Equal("未选择到管道，轴测图绘制终止", Assert.Single(none.Messages));
            Assert.Empty(none.Drawings);
        }

        [Fact]
        public void OpenEndsInAFixtureBoxAreTiedToItAlsoThroughALink()
        {
            ForgetSettings();
            string basin = "instance 301 - OST_PlumbingFixtures 洗面盆 台式 10 10.5 -0.5 box=9,9.6,-1;11,11.5,0.2\n";
            // The basin alone goes into a linked file placed at (10,0,3), which puts its box back
            // around pipe 107's open end at (20,10,3).
            WriteModel(basin, "basin.txt");
            string linked = Models.Water.Replace("instance 301 - OST_PlumbingFixtures 洗脸盆 台式 20 10.5 2.5 box=19,9.6,2;21,11.5,3.2", "link 400 basin.txt 10 0 3");
            Session legend = DrawAll(linked);
            ViewDrafting view = Assert.Single(legend.Drawings);
            // Pipes 106 and 107 run 10 ft along Y from the tee drawn at (10,0), so their open end
            // and the fixture mark land at (15,5).
            Assert.Equal("15,5", F(((LocationPoint)Assert.Single(legend.Marks(view, "卫浴图例X")).Location).Point));

            // A WSLG system gets fixture notes instead: the code from the name table, else 其他.
            WriteModel(basin + "instance 302 - OST_PlumbingFixtures 拖布池 标准 16 12.5 -0.5 box=15,11.6,-1;17,13.5,0.2\n", "basin.txt");
            Session notes = DrawAll(linked.Replace("systemtype 20 给水系统 J", "systemtype 20 WSLG给水 J"));
            view = Assert.Single(notes.Drawings);
            Assert.Equal(new[] { "XMP", "其他" }, notes.Marks(view, "RME_卫浴设施标记").Select(m => Param(m, "详细note信息")).OrderBy(n => n));
            Assert.Empty(notes.Marks(view, "卫浴图例X"));
        }

        [Fact]
        public void CancellingLeavesNoDrawing()
        {
            ForgetSettings();
            // Escaping the first prompt ends the command as succeeded without making a view.
            Session escaped = Run(Models.Water, Confirm(), Answer("esc"));
            Assert.Equal(Result.Succeeded, escaped.Result);
            Assert.Empty(escaped.Drawings);

            // The toolbar's third button, or Stop on the progress window while the marks are placed, deletes the
            // half-made drawing and makes the plan active again.
            Session stopped = Run(Models.Water, Confirm(), Answer("101"), Toolbar(3));
            Assert.Empty(stopped.Drawings);
            Assert.Equal(10, stopped.UiDoc.ActiveView.Id.IntegerValue);
            // Stopping while marks are placed still ends as succeeded, with the half-made view
            // deleted and plan 10 active again.
            Session stoppedMarking = Run(Models.Water, Confirm(), Answer("101"), StopNextProgress(), Toolbar(4));
            Assert.Equal(Result.Succeeded, stoppedMarking.Result);
            Assert.Empty(stoppedMarking.Drawings);
            Assert.Equal(10, stoppedMarking.UiDoc.ActiveView.Id.IntegerValue);
        }
    }
}
