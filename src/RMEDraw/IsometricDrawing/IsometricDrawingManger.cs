/*
 * Holds the data and picking filters for drawing piping as isometric detail lines in a Revit view.
 * DrawFittData records one end point: a fitting with a point location, or a bare connector. It
 * keeps the model origin and, once drawn, the drawn point. DrawPipeLineData groups a pipe
 * segment's length, its diameter in millimetres and the end records added to it.
 * IsometricDetailLine links the detail curves drawn for a segment back to that segment, and
 * CrossTargetData records a crossing with another drawn segment. The ISelectionFilter classes
 * limit interactive picking to pipes, to members of one piping system, or to detail lines that are
 * not dashed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using WelviVio.Revit;

namespace RMEDraw.IsometricDrawing
{
    //一键绘制专用的管理类
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// 判断管件数据是否代表fittings中指定序号的构件
        /// </summary>
        private class FittingIndexMatcher
        {
            /// <summary>
            /// The manager whose fittings list is indexed. Set both Owner and Index before calling
            /// IsRepresentingSameElement; Index must be a valid position in that list.
            /// </summary>
            private IsometricDrawingManager owner;

            public IsometricDrawingManager Owner
            {
                get
                {
                    return owner;
                }
                set
                {
                    owner = value;
                }
            }

            private int index;

            public int Index
            {
                get
                {
                    return index;
                }
                set
                {
                    index = value;
                }
            }

            /// <summary>
            /// 是否与Owner的fittings[Index]为同一构件
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public bool IsRepresentingSameElement(DrawFittData data)
            {
                // Delegates to the record's own CheckIsSameElement, so a record built from a
                // connector (no element) never matches, even at the same position.
                return data.CheckIsSameElement(this.Owner.fittings[this.Index].RepresentElement);
            }
        }
    }

    #region 一键绘制专门的类

    //一键绘制需要的管子起止块数据
    public class DrawFittData
    {
        // 原始构件
        private Element representelement;

        /// <summary>
        /// Null for records built from a Connector; set from the element constructor or
        /// ResetRepElement.
        /// </summary>
        public Element RepresentElement
        {
            get
            {
                return representelement;
            }
            set
            {
                representelement = value;
            }
        }

        // 原始构件的Origin（来自原始Connector）
        private XYZ elementpt;

        /// <summary>
        /// Taken from the element's LocationPoint or from the connector's Origin, in model
        /// coordinates.
        /// </summary>
        public XYZ ElementPt
        {
            get
            {
                return elementpt;
            }
            set
            {
                elementpt = value;
            }
        }

        // 在ReDraw中，绘制出来的测点。
        private XYZ drawpt;

        /// <summary>
        /// Every constructor and ResetRepElement set this to null, so null means the point has not
        /// been drawn yet.
        /// </summary>
        public XYZ DrawPt
        {
            get
            {
                return drawpt;
            }
            set
            {
                drawpt = value;
            }
        }

        // 记录当前构件是不是阀门一类的附加构件（专用于阀门的放置）
        private Element fakeconnectelement;

        public Element FakeConnectElement
        {
            get
            {
                return fakeconnectelement;
            }
            set
            {
                fakeconnectelement = value;
            }
        }

        // 是否由管道连接件生成
        private bool iscon = false;

        /// <summary>
        /// Only the Connector constructor sets this to true. ResetRepElement leaves it unchanged.
        /// </summary>
        public bool IsCon
        {
            get
            {
                return iscon;
            }
            set
            {
                iscon = value;
            }
        }

        // 对应的管件数据
        private List<DrawFittData> corrfitts = new List<DrawFittData>();

        /// <summary>
        /// Starts as an empty list so callers can Add without a null check. The setter stores the
        /// caller's list by reference, so later changes to that list show up here.
        /// </summary>
        public List<DrawFittData> CorrFitts
        {
            get
            {
                return corrfitts;
            }
            set
            {
                corrfitts = value;
            }
        }

        // 和构件中心对应的是否是标高切割点？
        private bool isbelevelbreak = false;

        public bool isBeLevelBreak
        {
            get
            {
                return isbelevelbreak;
            }

            set
            {
                isbelevelbreak = value;
            }
        }

        /// <summary>
        /// Leaves every reference null and both flags false; the caller must fill in the fields it
        /// needs.
        /// </summary>
        public DrawFittData()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="elem"></param>
        public DrawFittData(Element elem)
        {
            this.RepresentElement = elem;
            // Only elements whose Location is a LocationPoint (fittings, accessories) work here.
            // For a curve-based element such as a pipe, the cast yields null and reading Point
            // throws.
            this.ElementPt = (this.RepresentElement.Location as LocationPoint).Point;
            this.DrawPt = null;
        }

        /// <summary>
        /// Reuses this record for another element. DrawPt is cleared so a point drawn for the old
        /// element is not carried over. IsCon, CorrFitts and the level-break flag stay as they
        /// were.
        /// </summary>
        public void ResetRepElement(Element elem)
        {
            this.RepresentElement = elem;
            this.ElementPt = (this.RepresentElement.Location as LocationPoint).Point;
            this.DrawPt = null;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cc"></param>
        public DrawFittData(Connector cc)
        {
            this.RepresentElement = null;
            // A connector has no element of its own, so the position comes straight from its
            // Origin and RepresentElement stays null.
            this.ElementPt = cc.Origin;
            this.DrawPt = null;
            this.IsCon = true;
        }

        /// <summary>
        /// 测点是不是这个构件的测点
        /// </summary>
        /// <returns></returns>
        public bool CheckIsSameElement(Element elem)
        {
            // Connector-based records have no element to compare, so they never match any element.
            if (this.RepresentElement == null) return false;
            // Compares ElementId values, not object references, so two Element wrappers of the
            // same model element match. elem must not be null.
            return this.RepresentElement.Id == elem.Id;
        }
    }

    //一键绘制需要的管道数据,保存每一段管道需要绘制的线段数据
    public class DrawPipeLineData
    {
        //对应打断后的管道
        private Element representelement;

        public Element RepresentElement
        {
            get
            {
                return representelement;
            }
            set
            {
                representelement = value;
            }
        }
        //开始和结束，对应打断处的接头
        private List<DrawFittData> fitts;

        /// <summary>
        /// Null until the first AddFitData call. The entries are kept in the order they were added,
        /// which the field comment treats as start then end.
        /// </summary>
        public List<DrawFittData> Fitts
        {
            get
            {
                return fitts;
            }
            set
            {
                fitts = value;
            }
        }

        //打断后管长
        private double pipelength;

        public double PipeLength
        {
            get
            {
                return pipelength;
            }
            set
            {
                pipelength = value;
            }
        }

        private double pipediameter;

        public double PipeDiameter
        {
            get
            {
                return pipediameter;
            }
            set
            {
                pipediameter = value;
            }
        }

        public DrawPipeLineData(Element elem)
        {
            this.RepresentElement = elem;
            //管长
            this.PipeLength = IsometricDrawingTools.GetPipeElementLine(elem).Length;
            this.initPipeDiameter();
        }

        public void AddFitData(DrawFittData fit)
        {
            if (this.Fitts == null)
            {
                this.Fitts = new List<DrawFittData>();
            }
            this.Fitts.Add(fit);
        }

        private void initPipeDiameter()
        {
            // Revit stores the pipe diameter parameter in feet as a double.
            double dia = this.RepresentElement.GetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
            // Converts feet to millimetres (304.8 mm per foot) and rounds to two decimals.
            // Example: 0.328084 ft × 304.8 = 99.99999…, stored as 100.00.
            this.PipeDiameter = Math.Round(dia * 304.8, 2);
        }
    }

    //正式绘制的时候使用的模型线数据结构
    public class IsometricDetailLine
    {

        //绘制图层
        List<DetailCurve> drawdetaillinelist;

        /// <summary>
        /// Null until the first AddDetailLine. The constructor always adds one curve, so instances
        /// built through it have a non-null list.
        /// </summary>
        public List<DetailCurve> DrawDetailLineList
        {
            get
            {
                return drawdetaillinelist;
            }
            set
            {
                drawdetaillinelist = value;
            }
        }

        //对应哪个管道
        private DrawPipeLineData pipelinedata;

        public DrawPipeLineData PipeLineData
        {
            get
            {
                return pipelinedata;
            }
            set
            {
                pipelinedata = value;
            }
        }

        /// <summary>
        /// The curve is added before the pipe data is attached. AddDetailLine does not read
        /// PipeLineData, so the order does not matter.
        /// </summary>
        public IsometricDetailLine(DetailCurve dc, DrawPipeLineData ppdata)
        {
            this.AddDetailLine(dc);
            this.PipeLineData = ppdata;
        }

        public void AddDetailLine(DetailCurve dc)
        {
            if (this.DrawDetailLineList == null)
            {
                this.DrawDetailLineList = new List<DetailCurve>();
            }
            // Duplicates are detected by ElementId. Adding the same curve twice keeps a single
            // entry, so later Id lookups see each curve once.
            if (!this.DrawDetailLineList.Any(o => o.Id == dc.Id))
            {
                this.DrawDetailLineList.Add(dc);
            }
        }

        /// <summary>
        /// 详图线是否为本对象绘制
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsMineDrawDetailLine(ElementId id)
        {
            // The null check lets this run on an object whose list was set to null through the
            // property without throwing.
            return this.DrawDetailLineList != null && this.DrawDetailLineList.Any(o => o.Id == id);
        }

        /// <summary>
        /// 获得原始的Detailcurve的list
        /// </summary>
        /// <returns></returns>
        public List<DetailCurve> GetFullLineDetailList()
        {
            // Returns a new list that leaves out curves for which CheckDetailLineIsXuXian returns
            // true. Removing items from the result does not change DrawDetailLineList.
            return this.DrawDetailLineList.Where(o => !IsometricDrawingTools.CheckDetailLineIsXuXian(o)).ToList();
        }
    }

    /// <summary>
    /// 交叉目标数据
    /// </summary>
    public struct CrossTargetData
    {
        /// <summary>
        /// This is a struct, so assigning or reading one from a list copies all four fields.
        /// Setting a property on such a copy does not change the stored item.
        /// </summary>
        private IsometricDetailLine crossOtherIsoDetailData;

        public IsometricDetailLine CrossOtherIsoDetailData
        {
            get
            {
                return crossOtherIsoDetailData;
            }
            set
            {
                crossOtherIsoDetailData = value;
            }
        }

        private Autodesk.Revit.DB.DetailCurve crossDC;

        public Autodesk.Revit.DB.DetailCurve CrossDC
        {
            get
            {
                return crossDC;
            }
            set
            {
                crossDC = value;
            }
        }

        private Autodesk.Revit.DB.XYZ crosspt;

        public Autodesk.Revit.DB.XYZ CrossPt
        {
            get
            {
                return crosspt;
            }
            set
            {
                crosspt = value;
            }
        }

        /// <summary>
        /// 发现交叉时所检查的线
        /// </summary>
        private Autodesk.Revit.DB.Line crossLin;

        /// <summary>
        /// The line that was being tested when the crossing was found; it may differ from CrossDC's
        /// own geometry.
        /// </summary>
        public Autodesk.Revit.DB.Line CrossLin
        {
            get
            {
                return crossLin;
            }
            set
            {
                crossLin = value;
            }
        }


    }

    /// <summary>
    /// 末端实例数据结构
    /// </summary>
    public class TerminalInstanceData
    {
        //末端实例本身
        private FamilyInstance instance;

        public FamilyInstance Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        //全局变换
        private Transform totalTransform;

        public Transform TotalTransform
        {
            get
            {
                return totalTransform;
            }
            set
            {
                totalTransform = value;
            }
        }

        public TerminalInstanceData()
        {

        }
    }
    #endregion

    #region 一键绘制线段过滤器
    /// <summary>
    /// Used when picking lines in a view. Only detail curves whose style name does not contain "虚线"
    /// pass, and the constructor flag can also reject curves close to the Y axis.
    /// </summary>
    public class IsometricDrawLineFilter : ISelectionFilter
    {
        //是否支架可选
        bool _isSuppordStand;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="isSuppordStand">支架可选择?</param>
        public IsometricDrawLineFilter(bool isSuppordStand)
        {
            this._isSuppordStand = true;
            this._isSuppordStand = isSuppordStand;
        }

        //允许选择元素
        public bool AllowElement(Element elem)
        {
            //允许选择模型线
            if (!(elem is DetailCurve)) return false;
            //不允许选择虚线
            if (this.CheckIsXuXian(elem as DetailCurve)) return false;
            //如果不允许选择支架
            if (!this._isSuppordStand)
            {
                // 如果“支架”不允许选择，那么，对于这些线条，只允许正东正北的，其他方向不允许选择（在识别虚线区域的时候）
                double ang = ((elem as DetailCurve).GeometryCurve as Line).Direction.Normalize().AngleTo(XYZ.BasisY);
                if (ang < Math.PI / 180 * 9 || Math.Abs(Math.PI - ang) < Math.PI / 180 * 9) return false;
            }
            return true;
        }

        private bool CheckIsXuXian(DetailCurve o)
        {
            // A substring match on the line style name, so any style whose name includes these
            // characters counts as dashed.
            return o.LineStyle.Name.Contains("虚线");
        }

        //引用对象的选择
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Returning false blocks picking of sub-element references such as faces or edges;
            // only whole elements are picked.
            return false;
        }
    }
    #endregion

    #region 管道过滤器
    public class PipeFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            // Only Pipe passes; fittings, accessories and flex pipes are rejected.
            return elem is Pipe;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
    #endregion

    #region 系统构件过滤
    /// <summary>
    /// Set PipingSystem and ElevationThreshold before calling the checks; the class has no
    /// constructor that takes them.
    /// </summary>
    public class PipingSystemFilter
    {
        //所属系统
        private PipingSystem pipingSystem;

        public PipingSystem PipingSystem
        {
            get
            {
                return pipingSystem;
            }
            set
            {
                pipingSystem = value;
            }
        }

        //标高阈值
        private double elevationThreshold;

        public double ElevationThreshold
        {
            get
            {
                return elevationThreshold;
            }
            set
            {
                elevationThreshold = value;
            }
        }

        /// <summary>
        /// 管道是否属于该系统
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public bool IsAllowedPipingElement(Element elem)
        {
            return IsometricDrawingTools.CheckElementIsAllowSelectSys(this.PipingSystem, elem);
        }

        /// <summary>
        /// 构件是否属于该系统
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public bool IsSelectableElement(Element elem)
        {
            // Applies exactly the same system test as IsAllowedPipingElement.
            return IsAllowedPipingElement(elem);
        }

        /// <summary>
        /// 标高是否高于阈值
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool IsAboveElevation(Level level)
        {
            // Strictly greater, so a level exactly at the threshold is not counted as above.
            // Level.Elevation is in internal units (feet), so the threshold must use the same
            // units.
            return level.Elevation > this.ElevationThreshold;
        }
    }
    #endregion

    #region 构件Id比较
    public class ElementIdMatcher
    {
        //参照构件
        private Element referenceElement;

        public Element ReferenceElement
        {
            get
            {
                return referenceElement;
            }
            set
            {
                referenceElement = value;
            }
        }

        /// <summary>
        /// 是否与参照构件Id相同
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public bool IsSameElementId(Element elem)
        {
            // ReferenceElement must be set first. Matching is by ElementId only.
            return elem.Id == this.ReferenceElement.Id;
        }
    }
    #endregion

    #region 过滤指定系统下的管道的过滤器
    public class MepSysFilter : ISelectionFilter
    {
        public PipingSystem PipeSys;

        /// <summary>
        /// 限定特定系统下的构件
        /// </summary>
        /// <param name="sys"></param>
        public MepSysFilter(PipingSystem sys)
        {
            this.PipeSys = sys;
        }
        public bool AllowElement(Element elem)
        {
            // Pipes and any FamilyInstance (fittings, accessories, equipment) pass, but only when
            // CheckElementIsAllowSelectSys accepts them for PipeSys. Other element types are
            // refused before the system check runs.
            if ((elem is Pipe || elem is FamilyInstance) && IsometricDrawingTools.CheckElementIsAllowSelectSys(this.PipeSys, elem))
            {
                return true;
            }
            return false;
        }

        //暂时不允许连接件的选择
        public bool AllowReference(Reference reference, XYZ position)
        {
            // No connector or other sub-element references can be picked; only whole elements pass
            // through AllowElement.
            return false;
        }
    }

    #endregion
}
