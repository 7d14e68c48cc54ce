// Replacement for the maker's general libraries (WelviVio.LIB, WelviVio.HVAC, RevitAuxiliaryTools), written from
// the add-in's calls: the host window handle, unique names, text widths, user settings and the legend table read
// from the small data files under Data/, and legend symbols loaded from the family folder under Family/.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using WelviVio.Revit;

namespace WelviVio.LIB
{
    /// <summary>The host's main window as an owner for the add-in's forms. The process's main window handle is
    /// zero under Mono, so a zero handle falls back to the first form the host opened, its main window.</summary>
    public class HYWindowHandle : IWin32Window
    {
        public HYWindowHandle(IntPtr handle)
        {
            Handle = handle != IntPtr.Zero || Application.OpenForms.Count == 0 ? handle : Application.OpenForms[0].Handle;
        }

        public IntPtr Handle { get; }
    }

    public static class Product
    {
        public static string InstallLocation => Path.GetDirectoryName(typeof(Product).Assembly.Location);
        /// <summary>The family folder: Family/&lt;host version&gt;/&lt;group&gt;/&lt;family&gt;.rfa.</summary>
        public static string FamilyLocation => Path.Combine(InstallLocation, "Family");
        public static string DataLocation => Path.Combine(InstallLocation, "Data");

        /// <summary>The lines of a data file, without blank lines and # comments, split on tabs.</summary>
        public static List<string[]> ReadTable(string fileName) =>
            File.ReadAllLines(Path.Combine(DataLocation, fileName))
                .Select(l => l.Split('#')[0].TrimEnd()).Where(l => l.Length > 0).Select(l => l.Split('\t')).ToList();
    }

    public class ListItem
    {
        public string ItemValue { get; set; }
        public object BindedObj { get; set; }
        public object Tag { get; set; }
    }

    public static class CollectionTools
    {
        public static T FirstOrNull<T>(this IEnumerable<T> items) where T : class => items.FirstOrDefault();
    }

    public static class CheckGetTools
    {
        /// <summary>The name itself when unused, else the name with the first free "(n)" appended.</summary>
        public static string CircleCheckGetNewName(List<string> usedNames, string name)
        {
            string candidate = name;
            for (int i = 1; usedNames.Contains(candidate); i++) candidate = name + "(" + i + ")";
            return candidate;
        }
    }

    public static class StringTools
    {
        /// <summary>Width and height in paper millimetres of the text in the font, at the text height and width factor.</summary>
        public static double[] CalFontWidthAndHeight(this string text, string fontName, double height, double widthFactor, string hostVersion)
        {
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var font = new Font(fontName, 100, GraphicsUnit.Pixel))
            {
                SizeF size = g.MeasureString(text, font, PointF.Empty, StringFormat.GenericTypographic);
                return new[] { size.Width / 100 * height * widthFactor, height };
            }
        }
    }

    public static class HYDebugView
    {
        public static void WriteDebugInfo(string message, string source) => System.Diagnostics.Debug.WriteLine(source + ": " + message);
    }
}

namespace WelviVio.HVAC
{
    using WelviVio.LIB;

    public class CommonFont
    {
        public string Font { get; set; }
        /// <summary>Text height in paper millimetres.</summary>
        public double FontHeight { get; set; }
        /// <summary>Width factor of the characters.</summary>
        public double FontGWRotia { get; set; }
        /// <summary>Distance of a diameter mark from its pipe, in paper millimetres.</summary>
        public double TubeDistance { get; set; }
    }

    public class PrefixSetting
    {
        /// <summary>Text looked for in a pipe type's name.</summary>
        public string SystemType { get; set; }
        public string PrefixValue { get; set; }
    }

    public class SpecialLegendData
    {
        public XYZ SourceFittingDir { get; set; }
        /// <summary>The text scale the correction applies to, as "1:100".</summary>
        public string CurveFormat { get; set; }
        /// <summary>Extra turn in degrees.</summary>
        public double RotateAngle { get; set; }
    }

    /// <summary>The user's settings, read from Data/UserSetting.txt: one "kind TAB values…" row each.</summary>
    public class UserSetting
    {
        private static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        private static IEnumerable<string[]> Rows(string kind) => Product.ReadTable("UserSetting.txt").Where(r => r[0] == kind);

        /// <summary>font TAB name TAB height TAB width factor TAB distance from the pipe.</summary>
        public CommonFont GetFontSetting()
        {
            string[] r = Rows("font").First();
            return new CommonFont { Font = r[1], FontHeight = Num(r[2]), FontGWRotia = Num(r[3]), TubeDistance = Num(r[4]) };
        }

        /// <summary>prefix TAB text in the pipe type's name TAB prefix of the diameter mark.</summary>
        public List<PrefixSetting> GetAllPrefixSetting() =>
            Rows("prefix").Select(r => new PrefixSetting { SystemType = r[1], PrefixValue = r[2] }).ToList();

        /// <summary>diametermark TAB where the diameter marks go.</summary>
        public string GetDiameterMarkSetting() => Rows("diametermark").Select(r => r[1]).FirstOrDefault();

        /// <summary>speciallegend TAB x,y,z of the symbol's hand TAB text scale TAB degrees.</summary>
        public List<SpecialLegendData> GetSpecialSystemLegends() =>
            Rows("speciallegend").Select(r => new SpecialLegendData
            {
                SourceFittingDir = new XYZ(Num(r[1].Split(',')[0]), Num(r[1].Split(',')[1]), Num(r[1].Split(',')[2])),
                CurveFormat = r[2],
                RotateAngle = Num(r[3]),
            }).ToList();
    }
}

namespace RevitAuxiliaryTools
{
    using WelviVio.LIB;

    /// <summary>The legend table: Data/&lt;table&gt;.txt rows "number TAB text in the fitting's name TAB legend group TAB family".</summary>
    public class SpaceFamilyDataReader
    {
        private const string LegendTable = "系统族配套";

        public List<ListItem> GetAllSystemLegend(string tableName, string hostVersion) =>
            Product.ReadTable(tableName + ".txt").Select(r => new ListItem { Tag = int.Parse(r[0]), ItemValue = r[1], BindedObj = r[2] }).ToList();

        /// <summary>The legend family of the numbered row, drawn along X or Y (the family's name plus "X" or "Y"),
        /// found in the document or loaded from Family/&lt;version&gt;/系统图例.</summary>
        public FamilySymbol GetSystemLegendFamilySymbol(int number, string direction, Document doc, BuiltInCategory category, ref string error)
        {
            string[] row = Product.ReadTable(LegendTable + ".txt").FirstOrDefault(r => int.Parse(r[0]) == number);
            if (row == null)
            {
                error = "no legend numbered " + number;
                return null;
            }
            string name = row[3] + direction;
            Family family = doc.GetElements<Family>().FirstOrDefault(f => f.Name == name);
            if (family == null && !doc.LoadFamily(Path.Combine(Product.FamilyLocation, RevitVersion.GetVersionNumber(doc), "系统图例", name + ".rfa"), out family))
            {
                error = "legend family " + name + " is missing";
                return null;
            }
            return family.GetSymbols().FirstOrDefault();
        }
    }
}
