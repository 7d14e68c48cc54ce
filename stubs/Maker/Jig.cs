// Replacement for the maker's jig libraries (RevitAuxiliaryTools.DrawJig, HYJig), written from the add-in's calls:
// a jig base that maps the active view's model coordinates onto the host's main window, repaints its preview when
// the cursor moves there, and offers a popup to type a length (Enter ends the pick with the Escape key).
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Point = System.Drawing.Point;

namespace RevitAuxiliaryTools.DrawJig
{
    public enum EStage { None = 0, PickPoint = 1 }

    public enum ECmdEndType { EndCmd = 0, ContinueByPopup = 1 }

    /// <summary>The popup where a length is typed while a point is being picked.</summary>
    public class PromptDialog : Form
    {
        private readonly TextBox input = new TextBox { Dock = DockStyle.Fill };

        internal PromptDialog(Action onEnter)
        {
            Text = "长度(mm)";
            Width = 160;
            Height = 60;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            input.KeyDown += (o, e) =>
            {
                if (e.KeyCode == Keys.Enter) onEnter();
            };
            Controls.Add(input);
        }

        public string GetInputValue() => input.Text;
    }

    /// <summary>Base of a point-picking jig: start and end points, its stage, how the pick ended, and the preview.</summary>
    public class PELineJig : IDisposable
    {
        private const byte VK_ESCAPE = 0x1B;
        private readonly Control window;
        private EStage stage;
        protected Point m_ptCur;
        protected PromptDialog m_prompDlg;

        [DllImport("user32stub", EntryPoint = "keybd_event")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        public PELineJig(UIDocument uiDoc)
        {
            UiDoc = uiDoc;
            window = Control.FromHandle(uiDoc.Application.MainWindowHandle);
            if (window != null) window.MouseMove += OnMouseMove;
        }

        public UIDocument UiDoc { get; }
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
        public ECmdEndType CmdEndType { get; set; }
        public Pen JigPen { get; } = new Pen(System.Drawing.Color.Red);

        /// <summary>While a point is picked the length popup is shown.</summary>
        public EStage JigStage
        {
            get => stage;
            set
            {
                stage = value;
                if (value == EStage.PickPoint && m_prompDlg == null)
                {
                    m_prompDlg = new PromptDialog(() =>
                    {
                        CmdEndType = ECmdEndType.ContinueByPopup;
                        keybd_event(VK_ESCAPE, 0, 0, 0);
                        keybd_event(VK_ESCAPE, 0, 2, 0);
                    });
                    if (window != null) m_prompDlg.Show(window);
                    else m_prompDlg.Show();
                }
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_ptCur = e.Location;
            if (stage != EStage.PickPoint) return;
            using (Graphics g = window.CreateGraphics())
                Draw(new PaintEventArgs(g, window.ClientRectangle));
        }

        /// <summary>Paints the preview for the cursor at m_ptCur.</summary>
        public virtual void Draw(PaintEventArgs e) { }

        private UIView ActiveUIView => UiDoc.GetOpenUIViews().First(v => v.ViewId == UiDoc.ActiveView.Id);

        /// <summary>The model point under a client point of the main window, at the start point's elevation.</summary>
        public XYZ Client2Revit(Point p)
        {
            UIView view = ActiveUIView;
            var c = view.GetZoomCorners();
            Autodesk.Revit.DB.Rectangle r = view.GetWindowRectangle();
            double fx = (double)(p.X - r.Left) / (r.Right - r.Left), fy = (double)(p.Y - r.Top) / (r.Bottom - r.Top);
            return new XYZ(c[0].X + fx * (c[1].X - c[0].X), c[1].Y - fy * (c[1].Y - c[0].Y), StartPoint?.Z ?? 0);
        }

        public Point Revit2Client(XYZ p)
        {
            UIView view = ActiveUIView;
            var c = view.GetZoomCorners();
            Autodesk.Revit.DB.Rectangle r = view.GetWindowRectangle();
            double fx = (p.X - c[0].X) / (c[1].X - c[0].X), fy = (c[1].Y - p.Y) / (c[1].Y - c[0].Y);
            return new Point(r.Left + (int)Math.Round(fx * (r.Right - r.Left)), r.Top + (int)Math.Round(fy * (r.Bottom - r.Top)));
        }

        /// <summary>The point brought into the plane of the start point.</summary>
        public XYZ GetResetPoint(XYZ start, XYZ point) => new XYZ(point.X, point.Y, start.Z);

        public void Dispose()
        {
            if (window != null) window.MouseMove -= OnMouseMove;
            m_prompDlg?.Close();
            m_prompDlg = null;
            JigPen.Dispose();
        }
    }
}

namespace HYJig
{
    public class XGraphics
    {
        public XGraphics(Graphics graphics, Pen pen) { Graphics = graphics; Pen = pen; }
        public Graphics Graphics { get; }
        public Pen Pen { get; }
    }

    public class XLine2D
    {
        private readonly Point start, end;
        public XLine2D(Point start, Point end) { this.start = start; this.end = end; }
        public void Draw(XGraphics g) => g.Graphics.DrawLine(g.Pen, start, end);
    }
}
