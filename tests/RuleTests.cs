/*
 * Checks two rules of the isometric drawing code: where pipe ends land when model positions become
 * drawing positions, and how the dialog treats an axis scale outside its range. The first test
 * builds pipe data straight from a small model and calls the position routine twice, the second
 * time with taps added to one pipe. The second test scripts the dialog through steps that run in
 * turn while ShowDialog blocks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using RMEDraw.IsometricDrawing;
using WelviVio.Controls;
using Xunit;
using static RMEDraw.Tests.Host;

namespace RMEDraw.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PipeEndsArePlacedIsometrically()
        {
            UIDocument uidoc = Open(@"
level 1 1F 0
plan 10 P 1 0 -
systemtype 20 S J
system 21 20 S1
pipe 101 21 0 0 0 10 0 0 50
instance 201 21 OST_PipeFitting 弯头 标准 10 0 0 part=Elbow ports=10,0,0;10,0,0
pipe 102 21 10 0 0 10 6 0 50
instance 202 21 OST_PipeFitting 弯头 标准 10 6 0 part=Elbow ports=10,6,0;10,6,0
pipe 103 21 10 6 0 10 6 4 50
pipe 104 21 11 2 0 15 2 0 50
");
            Element At(int id) => uidoc.Document.GetElement(new ElementId(id));
            // Wraps a pipe with one fitting entry per connector, the first taken as its start and
            // the second as its end. A nonzero id ties that end to the fitting element, so two
            // pipes meeting at one elbow share it.
            DrawPipeLineData Data(int pipe, int startFitting, int endFitting)
            {
                var data = new DrawPipeLineData(At(pipe));
                var ends = ((Pipe)At(pipe)).ConnectorManager.Connectors.Select(c => new DrawFittData(c)).ToList();
                if (startFitting > 0) ends[0].RepresentElement = At(startFitting);
                if (endFitting > 0) ends[1].RepresentElement = At(endFitting);
                ends.ForEach(data.AddFitData);
                return data;
            }
            var pipes = new List<DrawPipeLineData> { Data(101, 0, 201), Data(102, 201, 202), Data(103, 202, 0) };
            var fittings = new List<DrawFittData>();

            IsometricDrawingTools.PipeLineDataPosGetDrawPos(ref pipes, ref fittings);

            // Along X the pipe stays along X, centred on the origin; along Y it goes up the 45° diagonal at half its
            // length on each axis; a riser's height is added to the drawn Y.
            Assert.Equal(new[] { "-5,0", "5,0" }, pipes[0].Fitts.Select(f => F(f.DrawPt)));
            // Pipe 102 runs 6 ft along Y, starting at the first pipe's drawn end (5,0) and moving
            // 3 on each axis to (8,3). The 4 ft riser then adds 4 to Y, giving (8,7).
            Assert.Equal(new[] { "5,0", "8,3" }, pipes[1].Fitts.Select(f => F(f.DrawPt)));
            Assert.Equal(new[] { "8,3", "8,7" }, pipes[2].Fitts.Select(f => F(f.DrawPt)));

            // Spreading from the first pipe places one more point of a pipe with taps and its far end: the tap
            // left waiting is no reference for the unconnected pipe next to it, and is placed after it.
            var tapped = Data(102, 201, 0);
            // Taps 2 and 4 ft along pipe 102 are drawn at half that on each axis from (5,0), which
            // gives (6,1) and (7,2).
            tapped.AddFitData(new DrawFittData { ElementPt = new XYZ(10, 2, 0) });
            tapped.AddFitData(new DrawFittData { ElementPt = new XYZ(10, 4, 0) });
            // Pipe 104 sits between the connected pipes in the list with no fitting tied to either
            // of them.
            var withTaps = new List<DrawPipeLineData> { Data(101, 0, 201), Data(104, 0, 0), tapped };

            IsometricDrawingTools.PipeLineDataPosGetDrawPos(ref withTaps, ref fittings);

            Assert.Equal(new[] { "5,0", "8,3", "6,1", "7,2" }, tapped.Fitts.Select(f => F(f.DrawPt)));
        }

        [Fact]
        public void AxisScaleOutsideOneToThreeIsRefusedAndReset()
        {
            ForgetSettings();
            var s = new Session { UiDoc = Open(Models.Water) };
            var boxes = new List<string>();
            DialogResult result = DialogResult.None;
            Drive(s, new[]
            {
                Dialog(f =>
                {
                    // A Y scale of 4 lies outside 1 to 3, so OK is refused with one message and
                    // the dialog returns. The next step reads all three boxes, which have been
                    // reset to 1.
                    Find<HYTextBox>(f, "tbYScale").Text = "4";
                    Find<Button>(f, "btnOk").PerformClick();
                }),
                When(x => x.Messages.Count == 1),
                Dialog(f =>
                {
                    boxes.AddRange(new[] { "tbXScale", "tbYScale", "tbZScale" }.Select(n => Find<HYTextBox>(f, n).Text));
                    Find<Button>(f, "btnOk").PerformClick();
                }),
            }, () =>
            {
                using (var form = new IsometricDrawingForm(s.UiDoc)) result = form.ShowDialog();
            });

            Assert.Equal("轴测图三个方向批注距离必须在0~3的正整数范围内！", Assert.Single(s.Messages));
            Assert.Equal(new[] { "1", "1", "1" }, boxes);
            // Pressing OK on the reset values closes the dialog with OK.
            Assert.Equal(DialogResult.OK, result);
        }
    }
}
