// Part of the host stand-in: reads a model from the small plain text format described in README.md
// ("The model file"), so that a user can describe a piping system without the host program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Builds a Document from a plain text model: each line is cut at its first '#', trimmed, split
    /// on spaces and tabs, and handed to Apply, which picks the element kind by the first token and
    /// adds levels, plan and other views, piping system types and systems, pipes, family instances,
    /// connector links or linked models. A second token that parses as an integer becomes the
    /// element id; otherwise the id is 0. A "link" line reads the named file through Read again,
    /// resolving it against the folder of the file being read. Any error other than
    /// InvalidDataException is rethrown as one that names the path, the line number and the trimmed
    /// line. If no "active" line sets a view, the first View in the document becomes the active
    /// one.
    /// </summary>
    internal static class ModelFile
    {
        private static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        private static XYZ Point(string[] t, int i) => new XYZ(Num(t[i]), Num(t[i + 1]), Num(t[i + 2]));

        private static List<XYZ> Points(string list) =>
            list.Split(';').Select(p => p.Split(',')).Select(p => Point(p, 0)).ToList();

        public static Document Read(string path)
        {
            var doc = new Document(Path.GetFullPath(path));
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                lineNo++;
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    Apply(doc, t, Path.GetDirectoryName(Path.GetFullPath(path)));
                }
                catch (Exception ex) when (!(ex is InvalidDataException))
                {
                    throw new InvalidDataException(string.Format("{0}:{1}: can't read \"{2}\": {3}", path, lineNo, line, ex.Message), ex);
                }
            }
            if (doc.ActiveView == null) doc.ActiveView = doc.AllElements.OfType<View>().FirstOrDefault();
            return doc;
        }

        private static Dictionary<string, string> Options(string[] t, int from) =>
            t.Skip(from).Select(o => o.Split(new[] { '=' }, 2)).ToDictionary(o => o[0], o => o.Length > 1 ? o[1] : "");

        private static void Apply(Document doc, string[] t, string folder)
        {
            int id = t.Length > 1 && int.TryParse(t[1], out int n) ? n : 0;
            switch (t[0])
            {
                case "level":
                    doc.AddElement(new Level { Name = t[2], Elevation = Num(t[3]) }, id);
                    break;
                case "plan":
                    var plan = doc.AddElement(new ViewPlan { Name = t[2], ViewType = ViewType.FloorPlan, GenLevel = (Level)doc.GetElement(new ElementId(int.Parse(t[3]))) }, id);
                    for (int i = 0; i < 2 && t.Length > 4 + i; i++)
                    {
                        if (t[4 + i] == "-") continue;
                        PlanViewPlane plane = i == 0 ? PlanViewPlane.BottomClipPlane : PlanViewPlane.TopClipPlane;
                        plan.range.levels[plane] = plan.GenLevel.Id;
                        plan.range.offsets[plane] = Num(t[4 + i]);
                    }
                    break;
                case "view":
                    doc.AddElement(new View { Name = t[2], ViewType = t[3] == "3d" ? ViewType.ThreeD : ViewType.Section }, id);
                    break;
                case "active":
                    doc.ActiveView = (View)doc.GetElement(new ElementId(id));
                    break;
                case "systemtype":
                    doc.AddElement(new PipingSystemType { Name = t[2], Abbreviation = t.Length > 3 ? t[3] : "" }, id);
                    break;
                case "system":
                    var system = doc.AddElement(new PipingSystem { Name = t[3] }, id);
                    system.typeId = new ElementId(int.Parse(t[2]));
                    system.SetParameter(BuiltInParameter.ELEM_TYPE_PARAM, system.typeId);
                    break;
                case "pipe":
                    AddPipe(doc, id, t);
                    break;
                case "instance":
                    AddInstance(doc, id, t);
                    break;
                case "connect":
                    Port(doc, t[1]).ConnectTo(Port(doc, t[2]));
                    break;
                case "link":
                    doc.AddElement(new RevitLinkInstance
                    {
                        Name = t[2],
                        linkDocument = Read(Path.Combine(folder, t[2])),
                        transform = Transform.CreateTranslation(Point(t, 3)),
                    }, id);
                    break;
                default:
                    throw new InvalidDataException("unknown line kind " + t[0]);
            }
        }

        private static Connector Port(Document doc, string reference)
        {
            string[] p = reference.Split('.');
            Element e = doc.GetElement(new ElementId(int.Parse(p[0])));
            ConnectorSet set = (e as MEPCurve)?.ConnectorManager.Connectors ?? ((FamilyInstance)e).MEPModel.ConnectorManager.Connectors;
            return set.items[int.Parse(p[1])];
        }

        private static void JoinSystem(Document doc, Element e, string systemId, Dictionary<string, string> options)
        {
            if (systemId != "-")
            {
                var system = (PipingSystem)doc.GetElement(new ElementId(int.Parse(systemId)));
                e.SetParameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, system.GetTypeId());
                e.SetParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, system.Name);
                if (e is MEPCurve c) c.MEPSystem = system;
                if (e is FamilyInstance fi) fi.MEPSystem = system;
            }
            foreach (var o in options.Where(o => !new[] { "type", "rot", "box", "part", "ports", "function" }.Contains(o.Key)))
            {
                if (o.Key == "comment") e.SetParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, o.Value);
                else e.SetParameter(o.Key, o.Value);
            }
        }

        private static T TypeNamed<T>(Document doc, string name, Func<T> make) where T : Element =>
            doc.AllElements.OfType<T>().FirstOrDefault(e => e.Name == name) ?? doc.AddElement(make());

        // pipe <id> <system-id> <x1> <y1> <z1> <x2> <y2> <z2> <diameter-mm> [type=<name>] [comment=<text>] [<parameter>=<value> ...]
        private static void AddPipe(Document doc, int id, string[] t)
        {
            var options = Options(t, 10);
            XYZ a = Point(t, 3), b = Point(t, 6);
            string typeName = options.TryGetValue("type", out string tn) ? tn : "标准";
            var pipe = new Pipe { Name = typeName, Location = new LocationCurve(Line.CreateBound(a, b)) };
            pipe.Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves);
            pipe.typeId = TypeNamed(doc, typeName, () => new PipeType { Name = typeName }).Id;
            pipe.SetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, Num(t[9]) / 304.8);
            pipe.ConnectorManager.Connectors.items.Add(new Connector(pipe, 0, a));
            pipe.ConnectorManager.Connectors.items.Add(new Connector(pipe, 1, b));
            doc.AddElement(pipe, id);
            JoinSystem(doc, pipe, t[2], options);
        }

        // instance <id> <system-id|-> <category> <family> <symbol> <x> <y> <z> [rot=<degrees>] [box=x,y,z;x,y,z]
        //          [part=<PartType>] [ports=x,y,z;x,y,z;...] [function=<n>] [comment=<text>] [<parameter>=<value> ...]
        private static void AddInstance(Document doc, int id, string[] t)
        {
            var options = Options(t, 9);
            var category = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), t[3]);
            Family family = TypeNamed(doc, t[4], () => new Family { Name = t[4] });
            if (options.TryGetValue("function", out string function)) family.SetParameter(BuiltInParameter.FUNCTION_PARAM, int.Parse(function));
            FamilySymbol symbol = doc.AllElements.OfType<FamilySymbol>().FirstOrDefault(s => s.Family == family && s.Name == t[5]);
            if (symbol == null)
            {
                symbol = doc.AddElement(new FamilySymbol { Name = t[5], Family = family, Category = doc.Settings.Categories.get_Item(category) });
                family.symbolIds.Add(symbol.Id);
            }
            XYZ p = Point(t, 6);
            MEPModel model = options.TryGetValue("part", out string part)
                ? new MechanicalFitting { PartType = (PartType)Enum.Parse(typeof(PartType), part) }
                : new MEPModel();
            var inst = new FamilyInstance
            {
                Name = t[5],
                Symbol = symbol,
                Category = symbol.Category,
                MEPModel = model,
                Location = new LocationPoint(p, options.TryGetValue("rot", out string rot) ? Num(rot) * Math.PI / 180 : 0),
            };
            List<XYZ> box = options.TryGetValue("box", out string b) ? Points(b) : new List<XYZ> { p, p };
            inst.box = new BoundingBoxXYZ { Min = box[0], Max = box[1] };
            if (options.TryGetValue("ports", out string ports))
            {
                foreach (XYZ port in Points(ports))
                    model.ConnectorManager.Connectors.items.Add(new Connector(inst, model.ConnectorManager.Connectors.items.Count, port));
            }
            inst.SetParameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, t[4] + ": " + t[5]);
            doc.AddElement(inst, id);
            JoinSystem(doc, inst, t[2], options);
        }
    }
}
