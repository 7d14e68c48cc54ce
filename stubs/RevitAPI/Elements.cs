// Stand-in for the host's element classes (Autodesk.Revit.DB and its Plumbing and Mechanical parts):
// pipes with connectors and systems, family instances and symbols, levels, views, detail lines, line
// styles and links. Written from what the add-in calls; the host program itself is not part of this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point, double rotation) { Point = point; Rotation = rotation; }
        public XYZ Point { get; private set; }
        /// <summary>Counter-clockwise turn about Z, in radians.</summary>
        public double Rotation { get; private set; }

        internal void Rotate(Line axis, double angle)
        {
            double a = axis.Direction.Z < 0 ? -angle : angle;
            XYZ o = axis.Origin, d = Point - o;
            Point = new XYZ(o.X + d.X * Math.Cos(a) - d.Y * Math.Sin(a), o.Y + d.X * Math.Sin(a) + d.Y * Math.Cos(a), Point.Z);
            Rotation += a;
        }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; }
    }

    public enum ConnectorType { End = 1 }

    public class ConnectorSet : IEnumerable<Connector>
    {
        internal readonly List<Connector> items = new List<Connector>();
        public int Size => items.Count;
        public IEnumerator<Connector> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A pipe end or a fitting port; AllRefs holds the connectors joined to it.</summary>
    public class Connector
    {
        internal Connector(Element owner, int id, XYZ origin) { Owner = owner; Id = id; Origin = origin; }
        public Element Owner { get; }
        public int Id { get; }
        public XYZ Origin { get; }
        /// <summary>
        /// Every connector reports End here. In Revit, a connector can also report other kinds,
        /// such as Curve, Physical or Logical.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        public ConnectorSet AllRefs { get; } = new ConnectorSet();
        public bool IsConnected => AllRefs.Size > 0;
        public MEPSystem MEPSystem => (Owner as MEPCurve)?.MEPSystem ?? (Owner as FamilyInstance)?.MEPSystem;

        public void ConnectTo(Connector other)
        {
            AllRefs.items.Add(other);
            other.AllRefs.items.Add(this);
        }
    }

    public class ConnectorManager
    {
        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    public class MEPCurve : Element
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
        public MEPSystem MEPSystem { get; internal set; }
        public double Diameter => get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)?.AsDouble() ?? 0;

        /// <summary>
        /// This stub ignores the view argument and gives the axis-aligned box of the two end
        /// points, grown by the radius on every axis, so a sloped pipe gets a looser box than its
        /// outline. Revit can give a view-specific box when a view is passed.
        /// </summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            Curve c = ((LocationCurve)Location).Curve;
            XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
            double r = Diameter / 2;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(Math.Min(a.X, b.X) - r, Math.Min(a.Y, b.Y) - r, Math.Min(a.Z, b.Z) - r),
                Max = new XYZ(Math.Max(a.X, b.X) + r, Math.Max(a.Y, b.Y) + r, Math.Max(a.Z, b.Z) + r),
            };
        }
    }

    public class MEPSystem : Element { }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public enum PartType { Undefined = 0, Elbow = 5, Tee = 6 }

    public class MechanicalFitting : MEPModel
    {
        public PartType PartType { get; internal set; }
    }

    public class Family : Element
    {
        internal readonly List<ElementId> symbolIds = new List<ElementId>();
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(symbolIds);
    }

    public class FamilySymbol : ElementType
    {
        internal readonly List<string> ParameterNames = new List<string>();
        public Family Family { get; internal set; }
        public string FamilyName => Family?.Name ?? "";
    }

    public class AnnotationSymbolType : FamilySymbol
    {
        /// <summary>The stand-in's symbols are all one size: 10 by 5 paper millimetres about the insertion point.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) =>
            new BoundingBoxXYZ { Min = new XYZ(-5 / 304.8, -2.5 / 304.8, 0), Max = new XYZ(5 / 304.8, 2.5 / 304.8, 0) };
    }

    public class Instance : Element { }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol { get; internal set; }
        public MEPModel MEPModel { get; internal set; }
        internal MEPSystem MEPSystem { get; set; }

        public XYZ HandOrientation
        {
            get
            {
                // Built from the point rotation alone, so mirroring or a hand flip does not
                // reverse it as it does in Revit. An instance without a LocationPoint gets BasisX.
                double r = (Location as LocationPoint)?.Rotation ?? 0;
                return new XYZ(Math.Cos(r), Math.Sin(r), 0);
            }
        }
    }

    public class Leader
    {
        public XYZ End { get; set; }
        public XYZ Elbow { get; set; }
    }

    public class AnnotationSymbol : FamilyInstance
    {
        private readonly List<Leader> leaders = new List<Leader>();

        public void addLeader()
        {
            XYZ p = ((LocationPoint)Location).Point;
            leaders.Add(new Leader { End = p, Elbow = p });
        }

        public IList<Leader> GetLeaders() => leaders.ToList();
    }

    public class Level : Element
    {
        public double Elevation { get; internal set; }
    }

    public enum ViewType { FloorPlan = 1, ThreeD = 4, DraftingView = 10, Section = 117 }

    public enum ViewFamily { Invalid = 0, Drafting = 108 }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; internal set; }
    }

    public class View : Element
    {
        public ViewType ViewType { get; internal set; }
        public int Scale { get; set; } = 100;
        public BoundingBoxXYZ CropBox { get; set; }
        public Level GenLevel { get; internal set; }
        /// <summary>
        /// Fixed to the plan axes for every view. In Revit these follow the view's orientation, so
        /// a section or 3D view has other directions.
        /// </summary>
        public XYZ RightDirection => XYZ.BasisX;
        public XYZ UpDirection => XYZ.BasisY;
    }

    public enum PlanViewPlane { TopClipPlane = 0, BottomClipPlane = 2 }

    public class PlanViewRange
    {
        internal readonly Dictionary<PlanViewPlane, ElementId> levels = new Dictionary<PlanViewPlane, ElementId>();
        internal readonly Dictionary<PlanViewPlane, double> offsets = new Dictionary<PlanViewPlane, double>();
        /// <summary>The level id of an unbounded plane.</summary>
        public static ElementId Unlimited { get; } = new ElementId(-4);
        public ElementId GetLevelId(PlanViewPlane plane) => levels.TryGetValue(plane, out ElementId id) ? id : Unlimited;
        public double GetOffset(PlanViewPlane plane) => offsets.TryGetValue(plane, out double d) ? d : 0;
    }

    public class ViewPlan : View
    {
        internal PlanViewRange range = new PlanViewRange();
        public PlanViewRange GetViewRange() => range;
    }

    public class ViewDrafting : View
    {
        /// <summary>
        /// The view family type id is ignored here, while Revit creates the view of that type.
        /// </summary>
        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId) =>
            document.AddElement(new ViewDrafting { ViewType = ViewType.DraftingView, Name = "绘图视图 " + document.AllElements.OfType<ViewDrafting>().Count() });
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; internal set; }
    }

    public class CurveElement : Element
    {
        public Curve GeometryCurve { get; internal set; }
        public Element LineStyle { get; set; }

        /// <summary>The ids of the line styles the curve can take: every subcategory of Lines.</summary>
        public ICollection<ElementId> GetLineStyleIds() =>
            Document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).SubCategories.Select(c => c.GetGraphicsStyle(GraphicsStyleType.Projection).Id).ToList();
    }

    public class DetailCurve : CurveElement { }

    public class DetailLine : DetailCurve { }

    public enum LinePatternSegmentType { Dash = 0, Space = 1 }

    public class LinePatternSegment
    {
        public LinePatternSegment(LinePatternSegmentType type, double length) { Type = type; Length = length; }
        public LinePatternSegmentType Type { get; }
        public double Length { get; }
    }

    public class LinePattern
    {
        private List<LinePatternSegment> segments = new List<LinePatternSegment>();
        public LinePattern(string name) { Name = name; }
        public string Name { get; }
        public void SetSegments(IList<LinePatternSegment> segments) => this.segments = segments.ToList();
    }

    public class LinePatternElement : Element
    {
        /// <summary>
        /// Only the name is kept here. The segments set on the pattern are not carried into the
        /// element as they are in Revit.
        /// </summary>
        public static LinePatternElement Create(Document document, LinePattern linePattern) =>
            document.AddElement(new LinePatternElement { Name = linePattern.Name });
    }

    public class RevitLinkInstance : Instance
    {
        internal Document linkDocument;
        internal Transform transform;
        public Document GetLinkDocument() => linkDocument;
        public Transform GetTotalTransform() => transform;
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeType : ElementType { }

    public class Pipe : MEPCurve
    {
        public PipeType PipeType => Document.GetElement(typeId) as PipeType;
    }

    public class PipingSystemType : ElementType
    {
        public string Abbreviation { get; internal set; }
    }

    public class PipingSystem : MEPSystem { }
}
