// Stand-in for the host's UI API (Autodesk.Revit.UI, .UI.Selection, .Attributes, .ApplicationServices):
// opening a model file, the active document and view, and picking by console. There is no viewport:
// a view's zoom is kept as numbers and mapped onto the host's main window. The host program itself is
// not part of this project.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using View = Autodesk.Revit.DB.View;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public string VersionNumber => "2018";

        /// <summary>Reads a model in the stand-in's plain text format (see README).</summary>
        public Document OpenDocumentFile(string filePath)
        {
            Document doc = ModelFile.Read(filePath);
            doc.Application = this;
            return doc;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }
    public enum JournalingMode { UsingCommandData = 0 }
    public enum RegenerationOption { Manual = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { Mode = mode; } public TransactionMode Mode { get; } }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode mode) { Mode = mode; } public JournalingMode Mode { get; } }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { Option = option; } public RegenerationOption Option { get; } }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0 }

    public class ElementSet { }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }
        /// <summary>The host's main window; the host sets it when it shows the window.</summary>
        public IntPtr MainWindowHandle { get; set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName)) { Application = this };
            return ActiveUIDocument;
        }
    }

    public class UIDocument
    {
        private readonly List<UIView> openViews = new List<UIView>();

        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
            if (document.ActiveView != null) ActiveView = document.ActiveView;
        }

        public Document Document { get; }
        public UIApplication Application { get; internal set; }
        public Selection.Selection Selection { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                Document.ActiveView = value;
                if (!openViews.Any(v => v.ViewId == value.Id)) openViews.Add(new UIView(this, value.Id));
            }
        }

        public IList<UIView> GetOpenUIViews() => openViews.Where(v => Document.GetElement(v.ViewId) != null).ToList();

        /// <summary>Nothing to repaint: the stand-in has no viewport.</summary>
        public void RefreshActiveView() { }

        internal UIView ActiveUIView => openViews.First(v => v.ViewId == ActiveView.Id);
        internal Control MainWindow => Application == null ? null : Control.FromHandle(Application.MainWindowHandle);
    }

    /// <summary>An open view: the model rectangle it shows (its zoom corners) over the main window's client area.</summary>
    public class UIView
    {
        private readonly UIDocument uidoc;
        private XYZ lowerLeft = new XYZ(-50, -50, 0), upperRight = new XYZ(50, 50, 0);
        internal UIView(UIDocument uidoc, ElementId viewId) { this.uidoc = uidoc; ViewId = viewId; }
        public ElementId ViewId { get; }

        public IList<XYZ> GetZoomCorners() => new List<XYZ> { lowerLeft, upperRight };

        public Rectangle GetWindowRectangle()
        {
            System.Drawing.Size size = uidoc.MainWindow?.ClientSize ?? new System.Drawing.Size(800, 600);
            return new Rectangle(0, 0, size.Width, size.Height);
        }

        /// <summary>Zooms to the points of what is drawn in the view, with a tenth's margin.</summary>
        public void ZoomToFit()
        {
            var pts = new List<XYZ>();
            foreach (Element e in new FilteredElementCollector(uidoc.Document, ViewId))
            {
                if (e is CurveElement c) { pts.Add(c.GeometryCurve.GetEndPoint(0)); pts.Add(c.GeometryCurve.GetEndPoint(1)); }
                else if (e.Location is LocationPoint lp) pts.Add(lp.Point);
            }
            if (pts.Count == 0) return;
            double minX = pts.Min(p => p.X), maxX = pts.Max(p => p.X), minY = pts.Min(p => p.Y), maxY = pts.Max(p => p.Y);
            double margin = Math.Max(Math.Max(maxX - minX, maxY - minY), 1) / 10;
            lowerLeft = new XYZ(minX - margin, minY - margin, 0);
            upperRight = new XYZ(maxX + margin, maxY + margin, 0);
        }

        /// <summary>Where a model point falls in the main window's client area.</summary>
        internal System.Drawing.Point ToClient(XYZ p)
        {
            Rectangle r = GetWindowRectangle();
            double fx = (p.X - lowerLeft.X) / (upperRight.X - lowerLeft.X), fy = (upperRight.Y - p.Y) / (upperRight.Y - lowerLeft.Y);
            return new System.Drawing.Point(r.Left + (int)Math.Round(fx * (r.Right - r.Left)), r.Top + (int)Math.Round(fy * (r.Bottom - r.Top)));
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element = 1 }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// Picking by console: the prompt is printed and a line is read from <see cref="Input"/>. An element is
    /// picked by its id, optionally followed by the picked point "x y z" in feet; a point is "x y z"; "esc"
    /// cancels, as does the end of the input. While it waits, WinForms messages keep flowing, and an Escape key
    /// from the keyboard stand-in (libuser32stub) cancels the pick.
    /// </summary>
    public class Selection
    {
        private static BlockingCollection<string> lines;
        private readonly UIDocument uidoc;
        internal Selection(UIDocument uidoc) { this.uidoc = uidoc; }

        [DllImport("user32stub", EntryPoint = "TakeEscape")]
        private static extern int TakeEscape();

        /// <summary>Where the answers are read from; the console unless a caller hands in another reader.</summary>
        public static TextReader Input
        {
            set
            {
                var queue = new BlockingCollection<string>();
                lines = queue;
                var reader = new Thread(() =>
                {
                    string line;
                    while ((line = value.ReadLine()) != null) queue.Add(line);
                    queue.CompleteAdding();
                }) { IsBackground = true };
                reader.Start();
            }
        }

        private static string ReadAnswer(string prompt)
        {
            if (lines == null) Input = Console.In;
            Console.WriteLine(prompt);
            TakeEscape();
            while (true)
            {
                if (lines.TryTake(out string line, 15))
                {
                    if (line.Trim().Equals("esc", StringComparison.OrdinalIgnoreCase)) throw new Exceptions.OperationCanceledException("The pick was cancelled.");
                    return line.Trim();
                }
                if (lines.IsCompleted) throw new Exceptions.OperationCanceledException("The input has ended.");
                System.Windows.Forms.Application.DoEvents();
                if (TakeEscape() != 0) throw new Exceptions.OperationCanceledException("The pick was cancelled by Escape.");
            }
        }

        private static double[] Numbers(string text) =>
            text.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();

        private Reference ToReference(string token, double[] point, ISelectionFilter filter)
        {
            Element e = int.TryParse(token, out int id) ? uidoc.Document.GetElement(new ElementId(id)) : null;
            if (e == null || (filter != null && !filter.AllowElement(e))) return null;
            XYZ p = point != null && point.Length == 3 ? new XYZ(point[0], point[1], point[2]) : MidPoint(e);
            return new Reference(e.Id, p);
        }

        private static XYZ MidPoint(Element e)
        {
            if (e.Location is LocationPoint lp) return lp.Point;
            if (e is CurveElement ce) return (ce.GeometryCurve.GetEndPoint(0) + ce.GeometryCurve.GetEndPoint(1)) / 2;
            Curve c = ((LocationCurve)e.Location).Curve;
            return (c.GetEndPoint(0) + c.GetEndPoint(1)) / 2;
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            // Lines drawn in the active view have no id the user could know: they are listed, as the screen would show them.
            foreach (CurveElement c in new FilteredElementCollector(uidoc.Document, uidoc.ActiveView.Id).OfType<CurveElement>().Where(selectionFilter.AllowElement))
                Console.WriteLine("  {0}: {1} -> {2}", c.Id, c.GeometryCurve.GetEndPoint(0), c.GeometryCurve.GetEndPoint(1));
            while (true)
            {
                string[] parts = ReadAnswer(statusPrompt + " [element id, optionally x y z; esc cancels]").Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Reference r = parts.Length == 0 ? null : ToReference(parts[0], parts.Length > 1 ? Numbers(parts[1]) : null, selectionFilter);
                    if (r != null) return r;
                }
                catch (FormatException) { }
                Console.WriteLine("That element can't be picked here; pick again.");
            }
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = new List<Reference>();
            foreach (string token in ReadAnswer(statusPrompt + " [element ids separated by spaces, empty line finishes; esc cancels]").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Reference r = ToReference(token, null, selectionFilter);
                if (r == null) Console.WriteLine("Element " + token + " can't be picked here; left out.");
                else if (!picked.Any(p => p.ElementId == r.ElementId)) picked.Add(r);
            }
            return picked;
        }

        /// <summary>Before returning, the cursor is reported at the picked point, as the host's last mouse move would.</summary>
        public XYZ PickPoint(string statusPrompt)
        {
            while (true)
            {
                double[] n;
                try { n = Numbers(ReadAnswer(statusPrompt + " [x y z in feet; esc cancels]")); }
                catch (FormatException) { n = null; }
                if (n == null || n.Length != 3)
                {
                    Console.WriteLine("A point is three numbers; pick again.");
                    continue;
                }
                var point = new XYZ(n[0], n[1], n[2]);
                Control main = uidoc.MainWindow;
                if (main != null)
                {
                    System.Drawing.Point c = uidoc.ActiveUIView.ToClient(point);
                    typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(main, new object[] { new MouseEventArgs(MouseButtons.None, 0, c.X, c.Y, 0) });
                }
                return point;
            }
        }
    }
}
