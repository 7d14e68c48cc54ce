// Test helpers: one UI thread holding the host's main window for the whole run, model files written by the
// tests, picks answered from a queue, and a driver that acts on the command's windows from a timer on the UI
// thread (the way a user would click), closing message boxes and keeping their texts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RMEDraw;
using RMEDraw.IsometricDrawing;
using Xunit;
using View = Autodesk.Revit.DB.View;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RMEDraw.Tests
{
    /// <summary>One run of the command: its answers to picks, the messages it showed, what it printed, its result.</summary>
    public class Session
    {
        public readonly BlockingCollection<string> Answers = new BlockingCollection<string>();
        public readonly List<string> Messages = new List<string>();
        internal readonly StringWriter Printed = new StringWriter();
        /// <summary>What the run has printed so far.</summary>
        public string Output => Printed.ToString();
        public UIDocument UiDoc;
        public Result Result;
        public Document Doc => UiDoc.Document;

        public List<Element> InView(View view) => new FilteredElementCollector(Doc, view.Id).ToList();
        public List<DetailCurve> Lines(View view) => InView(view).OfType<DetailCurve>().ToList();
        public List<FamilyInstance> Marks(View view, string family) => InView(view).OfType<FamilyInstance>().Where(i => i.Symbol.FamilyName == family).ToList();
        public List<ViewDrafting> Drawings => new FilteredElementCollector(Doc).OfClass(typeof(ViewDrafting)).Cast<ViewDrafting>().ToList();
    }

    /// <summary>A TextReader whose lines are the session's answers, given when the test's driver decides.</summary>
    internal class AnswerReader : TextReader
    {
        private readonly BlockingCollection<string> answers;
        public AnswerReader(BlockingCollection<string> answers) { this.answers = answers; }
        public override string ReadLine() => answers.Take();
    }

    public static class Host
    {
        private static readonly Form main;
        private static readonly string folder = Path.Combine(Path.GetTempPath(), "rmedraw-tests-" + Guid.NewGuid().ToString("N"));

        static Host()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            var ready = new ManualResetEvent(false);
            Form window = null;
            var ui = new Thread(() =>
            {
                window = new Form { Text = "host", Width = 800, Height = 600 };
                window.Shown += (o, e) => ready.Set();
                Application.Run(window);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            main = window;
        }

        /// <summary>Writes a model file (and any linked files) into the tests' folder and returns its path.</summary>
        public static string WriteModel(string text, string name = "model.txt")
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public static UIDocument Open(string modelText) => OnUi(() =>
        {
            var uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()) { MainWindowHandle = main.Handle };
            return uiApp.OpenAndActivateDocument(WriteModel(modelText));
        });

        public static T OnUi<T>(Func<T> body) => (T)main.Invoke(body);

        /// <summary>Forgets the dialog's saved values.</summary>
        public static void ForgetSettings()
        {
            string config = Path.Combine(folder, "config");
            if (Directory.Exists(config)) Directory.Delete(config, true);
        }

        /// <summary>Runs the command on the model while the steps act, one after another, each when it can.</summary>
        public static Session Run(string modelText, params Func<Session, Action>[] steps)
        {
            var session = new Session { UiDoc = Open(modelText) };
            Drive(session, steps, () =>
            {
                string message = "";
                session.Result = new IsometricDrawingCMD().Execute(new ExternalCommandData { Application = session.UiDoc.Application }, ref message, new ElementSet());
            });
            return session;
        }

        /// <summary>Runs the body on the UI thread with a timer that closes message boxes (keeping their texts) and performs the steps.</summary>
        public static void Drive(Session session, Func<Session, Action>[] steps, Action body)
        {
            var pending = new Queue<Func<Session, Action>>(steps);
            bool busy = false;
            TextWriter console = Console.Out;
            OnUi(() =>
            {
                Autodesk.Revit.UI.Selection.Selection.Input = new AnswerReader(session.Answers);
                var timer = new System.Windows.Forms.Timer { Interval = 40 };
                timer.Tick += (o, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                    {
                        session.Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                    // A step acts after this tick returns (the host's timer doesn't tick again inside its own
                    // handler, and a click may open a nested message loop); the next step waits for it.
                    if (busy || pending.Count == 0) return;
                    Action act = pending.Peek()(session);
                    if (act == null) return;
                    pending.Dequeue();
                    busy = true;
                    main.BeginInvoke((Action)(() =>
                    {
                        try { act(); }
                        finally { busy = false; }
                    }));
                };
                Console.SetOut(session.Printed);
                timer.Start();
                try { body(); }
                finally
                {
                    timer.Stop();
                    timer.Dispose();
                    Console.SetOut(console);
                }
                return 0;
            });
            Assert.True(pending.Count == 0, "steps left undone: " + pending.Count + "; result " + session.Result + "; messages: " + string.Join(" | ", session.Messages) + "; output: " + session.Output);
        }

        public static T Visible<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);

        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        /// <summary>Acts on the settings dialog once it shows.</summary>
        public static Func<Session, Action> Dialog(Action<IsometricDrawingForm> act) => s =>
        {
            IsometricDrawingForm form = Visible<IsometricDrawingForm>();
            return form == null ? null : (Action)(() => act(form));
        };

        /// <summary>Confirms the dialog with its "确定" button, after choosing the zone's radio button.</summary>
        public static Func<Session, Action> Confirm(string zone = "rbAllSys") => Dialog(f =>
        {
            Find<RadioButton>(f, zone).Checked = true;
            Find<Button>(f, "btnOk").PerformClick();
        });

        public static Func<Session, Action> Answer(string line) => s => () => s.Answers.Add(line);

        /// <summary>Clicks the floating toolbar's button (1 to 4) once the toolbar shows.</summary>
        public static Func<Session, Action> Toolbar(int button) => s =>
        {
            CheckDrawForm form = Visible<CheckDrawForm>();
            return form == null ? null : (Action)(() => Find<ToolStrip>(form, "toolStrip").Items[button - 1].PerformClick());
        };

        /// <summary>Waits until the prompt has been printed so many times.</summary>
        public static Func<Session, Action> Prompted(string prompt, int times) =>
            When(s => System.Text.RegularExpressions.Regex.Matches(s.Output, prompt).Count >= times);

        /// <summary>Once the toolbar shows, picks the drawn line with these ends at the point "x y z".</summary>
        public static Func<Session, Action> PickLine(string ends, string at) => s =>
        {
            DetailCurve line = Visible<CheckDrawForm>() == null ? null : s.Lines(s.UiDoc.ActiveView).FirstOrDefault(l => Ends(l) == ends);
            return line == null ? null : (Action)(() => s.Answers.Add(line.Id + " " + at));
        };

        private static void Raise(Control control, string handler, EventArgs e) =>
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

        /// <summary>Moves the cursor over the main window to the model point of the active view.</summary>
        public static Func<Session, Action> MoveCursor(double x, double y) => s => () =>
        {
            UIView v = s.UiDoc.GetOpenUIViews().First(u => u.ViewId == s.UiDoc.ActiveView.Id);
            IList<XYZ> c = v.GetZoomCorners();
            Autodesk.Revit.DB.Rectangle r = v.GetWindowRectangle();
            int px = (int)Math.Round(r.Left + (x - c[0].X) / (c[1].X - c[0].X) * (r.Right - r.Left));
            int py = (int)Math.Round(r.Top + (c[1].Y - y) / (c[1].Y - c[0].Y) * (r.Bottom - r.Top));
            Raise(main, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, px, py, 0));
        };

        /// <summary>Types a length into the jig's popup and presses Enter.</summary>
        public static Func<Session, Action> TypeLength(string millimetres) => s =>
        {
            var popup = Visible<RevitAuxiliaryTools.DrawJig.PromptDialog>();
            return popup == null ? null : (Action)(() =>
            {
                TextBox box = popup.Controls.OfType<TextBox>().Single();
                box.Text = millimetres;
                Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            });
        };

        /// <summary>Once the toolbar shows, watches for the next progress window and presses its Stop button as soon as it opens.</summary>
        public static Func<Session, Action> StopNextProgress() => s => Visible<CheckDrawForm>() == null ? null : (Action)(() =>
        {
            var seen = Application.OpenForms.OfType<WelviVio.ProgressBar.ProgressBarForm>().ToList();
            new Thread(() =>
            {
                for (int i = 0; i < 20000; i++, Thread.Sleep(1))
                {
                    Form next;
                    try { next = Application.OpenForms.OfType<WelviVio.ProgressBar.ProgressBarForm>().FirstOrDefault(f => !seen.Contains(f)); }
                    catch (InvalidOperationException) { continue; }
                    if (next == null) continue;
                    next.BeginInvoke((Action)(() => next.Controls.OfType<Button>().Single(b => b.Text == "Stop").PerformClick()));
                    return;
                }
            }) { IsBackground = true }.Start();
        });

        /// <summary>Waits until the condition holds.</summary>
        public static Func<Session, Action> When(Func<Session, bool> condition) => s => condition(s) ? () => { } : (Action)null;

        public static string F(XYZ p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###},{1:0.###}", p.X + 0.0, p.Y + 0.0);

        public static string Ends(DetailCurve c) => F(c.GeometryCurve.GetEndPoint(0)) + ">" + F(c.GeometryCurve.GetEndPoint(1));

        public static string Param(Element e, string name) => e.LookupParameter(name)?.AsValueString();
    }
}
