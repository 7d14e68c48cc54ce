// Replacement for the maker's WinForms libraries (WelviVio.Controls, WelviVio.LIB.HYControls, WelviVio.ProgressBar),
// written from the add-in's calls: the message box, the base form that saves and restores its controls' values as
// XML, thin control subclasses, and a progress window with a Stop button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace WelviVio.Controls
{
    public static class HYMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text, "提示");
    }

    public enum NumberType { No = 0, Int = 1 }
    public enum InputSelection { No = 0, Decimal = 1 }
    public enum SymbolSelect { No = 0, Negative = 2 }

    public class MostValue
    {
        public MostValue(double min, double max) { Min = min; Max = max; }
        public double Min { get; }
        public double Max { get; }
    }

    /// <summary>A text box carrying the maker's input settings; IsRecord marks it for saving with its form.</summary>
    public class HYTextBox : TextBox
    {
        public int DecimalPlaces { get; set; }
        public int Efficacious { get; set; }
        public bool IsEmpty { get; set; }
        public bool IsInputMinus { get; set; }
        public bool IsInputPlus { get; set; }
        public NumberType IsInt { get; set; }
        public InputSelection IsNumber { get; set; }
        public SymbolSelect IsPositive { get; set; }
        public bool IsRecord { get; set; }
        public bool IsRemoveZero { get; set; }
        public MostValue MostValue { get; set; }
        public string Prefix { get; set; }
    }

    /// <summary>
    /// A form that remembers its controls' values between runs in an XML file named after the form, under the
    /// user's application data folder: radio buttons, check boxes, combo boxes and recorded HYTextBoxes.
    /// </summary>
    public class HYBaseForm : Form
    {
        private string SettingsFile =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WelviVio", GetType().Name + ".xml");

        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        private IEnumerable<Control> Saved() =>
            AllControls(this).Where(c => c is RadioButton || c is CheckBox || c is ComboBox || (c is HYTextBox t && t.IsRecord));

        /// <summary>Restores the saved values, or calls <paramref name="setDefaults"/> when nothing is saved.</summary>
        public void GetXMLSaveDataSetIntoCtrl(Action setDefaults)
        {
            if (!File.Exists(SettingsFile))
            {
                setDefaults();
                return;
            }
            Dictionary<string, string> values = XDocument.Load(SettingsFile).Root.Elements("Control")
                .ToDictionary(e => (string)e.Attribute("Name"), e => (string)e.Attribute("Value"));
            foreach (Control c in Saved())
            {
                if (!values.TryGetValue(c.Name, out string v)) continue;
                if (c is RadioButton rb) rb.Checked = bool.Parse(v);
                else if (c is CheckBox cb) cb.Checked = bool.Parse(v);
                else if (c is ComboBox combo) combo.SelectedIndex = int.Parse(v);
                else c.Text = v;
            }
        }

        public void SaveUserDataIntoXML()
        {
            var root = new XElement("Form", Saved().Select(c => new XElement("Control",
                new XAttribute("Name", c.Name),
                new XAttribute("Value", c is RadioButton rb ? rb.Checked.ToString() : c is CheckBox cb ? cb.Checked.ToString() : c is ComboBox combo ? combo.SelectedIndex.ToString() : c.Text))));
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            root.Save(SettingsFile);
        }
    }
}

namespace WelviVio.LIB.HYControls
{
    public class HYGroupBoxBlackSide : GroupBox { }
}

namespace WelviVio.ProgressBar
{
    /// <summary>A progress window with a Stop button; m_stopTag is set once Stop is pressed.</summary>
    public class ProgressBarForm : Form
    {
        private readonly System.Windows.Forms.ProgressBar bar;
        public bool m_stopTag;

        public ProgressBarForm(int margin, ProgressBarStyle style, bool canStop)
        {
            Width = 360;
            Height = 100;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Padding = new Padding(margin);
            bar = new System.Windows.Forms.ProgressBar { Style = style, Dock = DockStyle.Top, Height = 24 };
            var stop = new Button { Text = "Stop", Dock = DockStyle.Bottom, Enabled = canStop };
            stop.Click += (o, e) => m_stopTag = true;
            Controls.Add(bar);
            Controls.Add(stop);
        }

        public void SetMaxValue(int max)
        {
            bar.Maximum = Math.Max(1, max);
            bar.Value = 0;
        }

        /// <summary>Moves the bar one step and lets the window handle its messages (so Stop can be pressed).</summary>
        public void RefreshProgressBar()
        {
            bar.Value = Math.Min(bar.Maximum, bar.Value + 1);
            Application.DoEvents();
        }
    }
}
