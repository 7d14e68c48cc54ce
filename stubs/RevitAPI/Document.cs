// Stand-in for the host's document model (Autodesk.Revit.DB): an in-memory document with elements,
// ids, categories, parameters, transactions that roll back, and element collectors. Written from what
// the add-in calls; the host program itself is not part of this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>An element id with value equality, as the host's.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString();
    }

    /// <summary>The add-in compares some of these as raw numbers, so the host's values are kept.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Lines = -2000051,
        OST_GenericAnnotation = -2000150,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049,
        OST_PipeAccessory = -2008055,
        OST_Sprinklers = -2008099,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ELEM_TYPE_PARAM,
        ALL_MODEL_INSTANCE_COMMENTS,
        ELEM_FAMILY_AND_TYPE_PARAM,
        FUNCTION_PARAM,
        RBS_PIPE_DIAMETER_PARAM,
        RBS_PIPING_SYSTEM_TYPE_PARAM,
        RBS_SYSTEM_NAME_PARAM,
    }

    public class Category
    {
        internal GraphicsStyle style;
        internal Category(ElementId id, string name) { Id = id; Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
        public Color LineColor { get; set; }
        public ElementId LinePatternId { get; private set; } = ElementId.InvalidElementId;
        public int LineWeight { get; private set; } = 1;
        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType type) => style;
        /// <summary>
        /// Both setters ignore the graphics style type, so one pattern and one weight serve every
        /// type. Revit keeps projection and cut settings apart.
        /// </summary>
        public void SetLinePatternId(ElementId id, GraphicsStyleType type) => LinePatternId = id;
        public void SetLineWeight(int weight, GraphicsStyleType type) => LineWeight = weight;
    }

    public enum GraphicsStyleType { Projection = 0 }

    public class CategoryNameMap : IEnumerable<Category>
    {
        internal readonly Dictionary<string, Category> map = new Dictionary<string, Category>();
        public bool Contains(string name) => map.ContainsKey(name);
        public Category get_Item(string name) => map[name];
        public IEnumerator<Category> GetEnumerator() => map.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Categories
    {
        private readonly Document doc;
        private readonly Dictionary<BuiltInCategory, Category> builtIn = new Dictionary<BuiltInCategory, Category>();
        internal Categories(Document doc) { this.doc = doc; }

        public Category get_Item(BuiltInCategory bic)
        {
            if (!builtIn.TryGetValue(bic, out Category c))
                builtIn[bic] = c = new Category(new ElementId((int)bic), bic.ToString());
            return c;
        }

        /// <summary>Adds a subcategory and its projection graphics style element.</summary>
        public Category NewSubcategory(Category parent, string name)
        {
            var style = doc.AddElement(new GraphicsStyle { Name = name });
            var sub = new Category(style.Id, name) { style = style };
            style.GraphicsStyleCategory = sub;
            parent.SubCategories.map[name] = sub;
            return sub;
        }
    }

    public class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(doc); }
        public Categories Categories { get; }
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    public class Parameter
    {
        internal object value;
        internal Parameter(string name, object value) { Definition = new Definition(name); this.value = value; }
        /// <summary>Its name is the built-in parameter's name for a built-in parameter.</summary>
        public Definition Definition { get; }
        public double AsDouble() => value is double || value is int ? Convert.ToDouble(value) : 0;
        public int AsInteger() => value is int i ? i : 0;
        public string AsString() => value as string;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        public string AsValueString() => value is double d ? d.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : value?.ToString();
        public bool Set(string v) { value = v; return true; }
        public bool Set(double v) { value = v; return true; }
        public bool Set(int v) { value = v; return true; }
        public bool Set(ElementId v) { value = v; return true; }
    }

    public class Element
    {
        internal readonly Dictionary<object, Parameter> parameters = new Dictionary<object, Parameter>();
        internal ElementId typeId = ElementId.InvalidElementId;
        internal BoundingBoxXYZ box;
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public virtual string Name { get; set; } = "";
        public Category Category { get; internal set; }
        public Location Location { get; internal set; }
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => typeId;
        public Parameter get_Parameter(BuiltInParameter p) => parameters.TryGetValue(p, out Parameter v) ? v : null;
        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out Parameter v) ? v : null;
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => box;

        /// <summary>Adds or replaces a parameter; key is a BuiltInParameter or a name.</summary>
        internal void SetParameter(object key, object value) => parameters[key] = new Parameter(key.ToString(), value);
        public IEnumerable<Parameter> Parameters => parameters.Values.ToList();
    }

    public class ElementType : Element { }

    public enum TransactionStatus { Started = 1, Committed = 3, RolledBack = 4 }

    /// <summary>What is created and deleted between Start and Commit is kept; disposing without Commit undoes it.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document doc;
        private TransactionStatus status;
        public Transaction(Document doc) { this.doc = doc; }
        /// <summary>
        /// The name is ignored, and Start(name) ignores its argument as well, whereas Revit shows a
        /// transaction's name in the undo list.
        /// </summary>
        public Transaction(Document doc, string name) { this.doc = doc; }

        public TransactionStatus Start(string name) => Start();
        public TransactionStatus Start()
        {
            doc.created.Clear();
            doc.deleted.Clear();
            doc.inTransaction = true;
            return status = TransactionStatus.Started;
        }

        /// <summary>
        /// Commit always reports Committed here. In Revit, Commit can report a rolled-back or
        /// failed status when the changes do not pass the document's checks.
        /// </summary>
        public TransactionStatus Commit()
        {
            doc.inTransaction = false;
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            foreach (Element e in doc.created) doc.elements.Remove(e.Id.IntegerValue);
            foreach (Element e in doc.deleted) doc.elements[e.Id.IntegerValue] = e;
            doc.inTransaction = false;
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public class Document
    {
        internal readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        internal readonly List<Element> created = new List<Element>();
        internal readonly List<Element> deleted = new List<Element>();
        internal bool inTransaction;
        private int nextId = 1000;

        internal Document(string pathName)
        {
            PathName = pathName;
            Settings = new Settings(this);
            Create = new Creation.Document(this);
            Category lines = Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
            DefaultLineStyle = Settings.Categories.NewSubcategory(lines, "细线").GetGraphicsStyle(GraphicsStyleType.Projection);
            AddElement(new ViewFamilyType { ViewFamily = ViewFamily.Drafting, Name = "绘图视图" });
        }

        internal GraphicsStyle DefaultLineStyle { get; }
        public string PathName { get; }
        public string Title => System.IO.Path.GetFileNameWithoutExtension(PathName);
        public Settings Settings { get; }
        public ApplicationServices.Application Application { get; internal set; }
        public Creation.Document Create { get; }
        public View ActiveView { get; internal set; }
        internal IEnumerable<Element> AllElements => elements.Values.ToList();

        internal T AddElement<T>(T e, int id = 0) where T : Element
        {
            e.Id = new ElementId(id > 0 ? id : nextId++);
            nextId = Math.Max(nextId, e.Id.IntegerValue + 1);
            e.Document = this;
            elements[e.Id.IntegerValue] = e;
            if (inTransaction) created.Add(e);
            return e;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        /// <summary>Deletes the element and, for a view, the elements drawn in it.</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            var gone = new List<ElementId>();
            Element e = GetElement(id);
            if (e == null) return gone;
            var doomed = new List<Element> { e };
            if (e is View) doomed.AddRange(elements.Values.Where(o => o.OwnerViewId == id));
            foreach (Element d in doomed)
            {
                elements.Remove(d.Id.IntegerValue);
                if (inTransaction) deleted.Add(d);
                gone.Add(d.Id);
            }
            return gone;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Revit recomputes the model's geometry and dependent
        /// values here.
        /// </summary>
        public void Regenerate() { }

        /// <summary>Loads a stand-in family file: the file name is the family's name and each line names a parameter.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            if (!System.IO.File.Exists(filename)) return false;
            string name = System.IO.Path.GetFileNameWithoutExtension(filename);
            family = AddElement(new Family { Name = name });
            var symbol = AddElement(new AnnotationSymbolType { Name = name, Family = family });
            symbol.Category = Settings.Categories.get_Item(BuiltInCategory.OST_GenericAnnotation);
            symbol.ParameterNames.AddRange(System.IO.File.ReadAllLines(filename).Select(l => l.Trim()).Where(l => l.Length > 0));
            family.symbolIds.Add(symbol.Id);
            return true;
        }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesElement(Element element);
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline outline;
        private readonly double tolerance;
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) { this.outline = outline; this.tolerance = tolerance; }

        public override bool PassesElement(Element element)
        {
            BoundingBoxXYZ b = element.get_BoundingBox(null);
            return b != null && outline.Intersects(new Outline(b.Min, b.Max), tolerance);
        }
    }

    /// <summary>Collects the document's elements, or those seen in one view: in a plan the model's pipes
    /// and instances, in any view the elements drawn in it.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> items;
        public FilteredElementCollector(Document doc) { items = doc.AllElements; }

        public FilteredElementCollector(Document doc, ElementId viewId)
        {
            // Revit collects only the elements actually visible in the view. Here, for a plan,
            // every model pipe and every point-located instance counts, whatever its level, the
            // view range or hidden categories.
            bool plan = doc.GetElement(viewId) is ViewPlan;
            items = doc.AllElements.Where(e => e.OwnerViewId == viewId ||
                (plan && e.OwnerViewId == ElementId.InvalidElementId && (e is MEPCurve || (e is FamilyInstance && e.Location != null))));
        }

        public FilteredElementCollector OfClass(Type type) { items = items.Where(type.IsInstanceOfType).ToList(); return this; }
        public FilteredElementCollector WherePasses(ElementFilter filter) { items = items.Where(filter.PassesElement).ToList(); return this; }
        public IList<Element> ToElements() => items.ToList();
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ElementTransformUtils
    {
        /// <summary>Turns a point-located element about a vertical axis; its rotation follows.</summary>
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            // Only point-located elements turn in this stub, and only their LocationPoint changes.
            // Revit also rotates curve-located and other elements about the given axis.
            if (document.GetElement(elementToRotate)?.Location is LocationPoint lp)
                lp.Rotate(axis, angle);
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        private readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve) =>
            doc.AddElement(new DetailLine
            {
                GeometryCurve = geometryCurve,
                LineStyle = doc.DefaultLineStyle,
                OwnerViewId = view.Id,
                Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines),
            });

        /// <summary>Places a view-specific instance of the symbol, carrying its family's parameters.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View specView)
        {
            FamilyInstance inst = symbol is AnnotationSymbolType ? new AnnotationSymbol() : new FamilyInstance();
            inst.Symbol = symbol;
            inst.Name = symbol.Name;
            inst.Category = symbol.Category;
            inst.OwnerViewId = specView.Id;
            inst.Location = new LocationPoint(location, 0);
            foreach (string name in symbol.ParameterNames) inst.SetParameter(name, null);
            return doc.AddElement(inst);
        }
    }
}
