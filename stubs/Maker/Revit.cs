// Replacement for the maker's Revit helper libraries (WelviVio.Revit, Assist, RevitAuxiliaryTools.SelectFamilyInstace,
// HYView), written from the add-in's calls: connector, parameter and element helpers, angles, view switching.
// The plain stand-ins for work that belongs to other programs (AuxiliaryTools.MarkOperation,
// QuickModel.LegendTrans.LegendTransCmd, CenterDocTools) say so below and in the README.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace WelviVio.Revit
{
    /// <summary>Connector, parameter and geometry helpers.</summary>
    public static class HYRevitTools
    {
        public static List<Connector> GetPipeALLConnector(this Pipe pipe) => pipe.ConnectorManager.Connectors.ToList();

        /// <summary>All connectors of a pipe or of a family instance's MEP model; none for other elements.</summary>
        public static List<Connector> GetElementAllConnector(this Element element)
        {
            if (element is MEPCurve curve) return curve.ConnectorManager.Connectors.ToList();
            return (element as FamilyInstance)?.MEPModel?.ConnectorManager.Connectors.ToList() ?? new List<Connector>();
        }

        /// <summary>The connector of another element that this one is joined to, or null.</summary>
        public static Connector GetConnectConnector(this Connector connector) =>
            connector.AllRefs.FirstOrDefault(c => c.Owner.Id != connector.Owner.Id);

        public static MEPConnectorInfo GetMEPConnectorInfo(this Connector connector) => new MEPConnectorInfo(connector);

        public static Parameter GetParameter(this Element element, BuiltInParameter parameter) => element.get_Parameter(parameter);

        public static Parameter GetParameter(this Element element, string name) => element.LookupParameter(name);

        public static List<FamilySymbol> GetSymbols(this Family family) =>
            family.GetFamilySymbolIds().Select(id => family.Document.GetElement(id)).OfType<FamilySymbol>().OrderBy(s => s.Id.IntegerValue).ToList();

        public static void DeleteElement(this Document doc, Element element) => doc.Delete(element.Id);

        public static List<T> GetElements<T>(this Document doc) where T : Element =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        public static double GetTwoPointDistance(XYZ a, XYZ b) => a.DistanceTo(b);

        /// <summary>The location point, the middle of the location curve, or the middle of the box.</summary>
        public static XYZ GetElementCenterPoint(Element element)
        {
            if (element.Location is LocationPoint lp) return lp.Point;
            if (element.Location is LocationCurve lc) return (lc.Curve.GetEndPoint(0) + lc.Curve.GetEndPoint(1)) / 2;
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            return (box.Min + box.Max) / 2;
        }

        /// <summary>Signed angle from <paramref name="from"/> to <paramref name="to"/> about <paramref name="normal"/>, in (-π, π].</summary>
        public static double GetTwoVectorAngle(XYZ from, XYZ to, XYZ normal)
        {
            double angle = from.AngleOnPlaneTo(to, normal);
            return angle > Math.PI ? angle - 2 * Math.PI : angle;
        }

        /// <summary>Whether two vectors point the same way about the normal, within the tolerance in radians.</summary>
        public static bool ComparerTwoXYZ(XYZ a, XYZ b, XYZ normal, double tolerance) =>
            Math.Abs(GetTwoVectorAngle(a, b, normal)) <= tolerance;

        /// <summary>Makes or updates a line style (a subcategory of Lines) with the pattern, weight and colour.</summary>
        public static void ModifyLineCategory(Document doc, string name, ElementId linePatternId, int weight, Color color)
        {
            Category lines = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
            Category style = lines.SubCategories.Contains(name) ? lines.SubCategories.get_Item(name) : doc.Settings.Categories.NewSubcategory(lines, name);
            style.SetLinePatternId(linePatternId, GraphicsStyleType.Projection);
            style.SetLineWeight(weight, GraphicsStyleType.Projection);
            style.LineColor = color;
        }
    }

    public class MEPConnectorInfo
    {
        private readonly Connector connector;
        internal MEPConnectorInfo(Connector connector) { this.connector = connector; }

        /// <summary>0 at a pipe's start, 1 at its end; other connectors keep their own number.</summary>
        public int GetFittingHeadOrTailNumber()
        {
            if (connector.Owner.Location is LocationCurve lc)
                return connector.Origin.IsAlmostEqualTo(lc.Curve.GetEndPoint(0), 1e-6) ? 0 : 1;
            return connector.Id;
        }
    }

    public static class RevitVersion
    {
        /// <summary>The host version these libraries are built for.</summary>
        public const string Version = "2018";

        public static string GetVersionNumber(Document doc) => doc.Application.VersionNumber;
    }

    public static class RevitVersionFuncs
    {
        public static ViewDrafting CreateViewDrafting(this Document doc)
        {
            ViewFamilyType type = doc.GetElements<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.Drafting);
            return ViewDrafting.Create(doc, type.Id);
        }

        public static void SetViewName(ref View view, string name) => view.Name = name;
    }

    public static class RevitAPIUIOperate
    {
        /// <summary>Bottom and top elevations of a plan's view range; an unbounded plane is ∓int.MaxValue.</summary>
        public static double[] GetRealViewRange(View view)
        {
            PlanViewRange range = ((ViewPlan)view).GetViewRange();
            double Elevation(PlanViewPlane plane, int unbounded)
            {
                ElementId levelId = range.GetLevelId(plane);
                if (levelId == PlanViewRange.Unlimited) return unbounded;
                return ((Level)view.Document.GetElement(levelId)).Elevation + range.GetOffset(plane);
            }
            return new[] { Elevation(PlanViewPlane.BottomClipPlane, -int.MaxValue), Elevation(PlanViewPlane.TopClipPlane, int.MaxValue) };
        }
    }

    /// <summary>Names of the parameters the annotation families carry.</summary>
    public static class RevitParameterLibrary
    {
        public const string En_MarkText = "标注文字";
        public const string En_FloorHeight_CN = "楼层标高";
        public const string En_StandardText_Char_CN = "文字宽度";
        public const string En_StandardText_Num = "标高名称";
    }

    /// <summary>Plain stand-in: relinquishing to a central model is the worksharing server's work, and the
    /// stand-in host's documents are never workshared, so there is nothing to relinquish.</summary>
    public static class CenterDocTools
    {
        public static void SynchronizeWithCentralRelinquish(Document doc) { }
    }

    /// <summary>A segment between two model points, for jig previews.</summary>
    public class HYLine
    {
        public HYLine(XYZ startPoint, XYZ endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public XYZ StartPoint { get; }
        public XYZ EndPoint { get; }
    }
}

namespace Assist
{
    public static class ElementAssist
    {
        public static Element GetElementById(this Document doc, ElementId id) => doc.GetElement(id);

        public static Element GetElementById(this UIDocument uidoc, ElementId id) => uidoc.Document.GetElement(id);
    }
}

namespace RevitAuxiliaryTools.SelectFamilyInstace
{
    public static class ConnectorAssist
    {
        /// <summary>The element met at an unjoined connector: another element with a connector at the same point.</summary>
        public static Element GetConNeedOrCreateElement(this Connector connector) =>
            new FilteredElementCollector(connector.Owner.Document)
                .Where(e => e.Id != connector.Owner.Id)
                .FirstOrDefault(e => WelviVio.Revit.HYRevitTools.GetElementAllConnector(e).Any(c => c.Origin.IsAlmostEqualTo(connector.Origin, 0.001)));
    }
}

namespace HYView
{
    public enum CmdViewType { PlanView = 0 }

    public static class SwitchView
    {
        /// <summary>Makes the model's first floor plan active; Failed when the model has none.</summary>
        public static Result SetUsableView(CmdViewType viewType, ExternalCommandData commandData)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            ViewPlan plan = new FilteredElementCollector(uidoc.Document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .FirstOrDefault(v => v.ViewType == ViewType.FloorPlan);
            if (plan == null) return Result.Failed;
            uidoc.ActiveView = plan;
            return Result.Succeeded;
        }
    }
}

namespace AuxiliaryTools
{
    /// <summary>Plain stand-in: refreshing the tags that the maker's tagging tools loaded into a document is that
    /// program's work; the stand-in host's documents hold no such tags, so there is nothing to refresh.</summary>
    public class MarkOperation
    {
        public void SetActiveDocAllLoadedTags(Document doc, bool refreshAll) { }
    }
}

namespace QuickModel.LegendTrans
{
    /// <summary>Plain stand-in for the maker's legend-transfer command, another program: it only reports that it ran.</summary>
    public class LegendTransCmd
    {
        public void Run(UIApplication uiApp, bool showDialog) =>
            Console.WriteLine("图例转换 (legend transfer stand-in) ran on " + uiApp.ActiveUIDocument.Document.Title);
    }
}
