// The host's part, done by hand: open a model, show a main window, run the isometric drawing command
// and print what it made. Usage: mono RMEDrawExample.exe <model file>
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RMEDraw;

/// <summary>
/// Runs the command once against one model file, then prints the document's drafting views and the
/// contents of the active view. It returns 2 when the argument count is wrong and 0 otherwise,
/// whatever the command's result.
/// </summary>
public static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment for the main window and for any forms the
    /// command opens.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono RMEDrawExample.exe <model file>");
            return 2;
        }
        // The window is shown before the UIApplication is built so that its handle already exists.
        // As MainWindowHandle, that handle lets the jig base find this control through
        // Control.FromHandle and follow mouse moves over it.
        var mainWindow = new Form { Text = "RMEDraw host", Width = 900, Height = 650 };
        mainWindow.Show();
        var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()) { MainWindowHandle = mainWindow.Handle };
        UIDocument uiDoc = uiApp.OpenAndActivateDocument(args[0]);
        Console.WriteLine("Opened {0}; active view: {1}", uiDoc.Document.Title, uiDoc.ActiveView.Name);

        // The string is passed by ref so the command can put a failure reason in it, and it is
        // printed in parentheses only when it is non-empty.
        string message = "";
        Result result = new IsometricDrawingCMD().Execute(new ExternalCommandData { Application = uiApp }, ref message, new ElementSet());
        Console.WriteLine("Result: {0}{1}", result, message.Length > 0 ? " (" + message + ")" : "");
        // Printing runs after Execute, so the listing includes whatever the command drew or
        // placed.
        Print(uiDoc);
        mainWindow.Close();
        return 0;
    }

    /// <summary>
    /// Uses invariant culture with at most three decimals, so 1.23456 gives "1.235" and 90.0 gives
    /// "90".
    /// </summary>
    private static string F(double d) => d.ToString("0.###", CultureInfo.InvariantCulture);

    private static void Print(UIDocument uiDoc)
    {
        Document doc = uiDoc.Document;
        foreach (ViewDrafting v in new FilteredElementCollector(doc).OfClass(typeof(ViewDrafting)))
            Console.WriteLine("Drafting view {0}: {1} (1:{2})", v.Id, v.Name, v.Scale);
        Console.WriteLine("Active view {0}:", uiDoc.ActiveView.Name);
        // Given a view id, the collector yields the elements drawn in that view. For a plan, it
        // also yields the model's pipes and placed instances.
        foreach (Element e in new FilteredElementCollector(doc, uiDoc.ActiveView.Id))
        {
            // Rotation is stored in radians and printed in degrees, so π/2 shows as 90. Each
            // instance also lists every parameter by name and value string.
            if (e is CurveElement c)
                Console.WriteLine("  line {0} {1} -> {2} [{3}]", e.Id, c.GeometryCurve.GetEndPoint(0), c.GeometryCurve.GetEndPoint(1), c.LineStyle.Name);
            else if (e is FamilyInstance fi && fi.Location is LocationPoint lp)
                Console.WriteLine("  instance {0} {1} at {2} rotated {3}°{4}", e.Id, fi.Symbol.FamilyName, lp.Point, F(lp.Rotation * 180 / Math.PI),
                    string.Concat(e.Parameters.Select(p => " " + p.Definition.Name + "=" + p.AsValueString())));
        }
    }
}
