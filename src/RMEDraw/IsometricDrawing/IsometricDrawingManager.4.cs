/*
 * Places legend symbol instances in the active view for the fittings, accessories, sprinklers and
 * equipment found along the drawn pipe lines of an isometric drawing. DrawPipeFittings and
 * DrawFittingsByCategory pick the fittings to draw, skip ones already drawn, and get a direction
 * from the detail line ending at each fitting's draw point (GetPipeDirection). DrawFittLegend then
 * orients that direction to the view and chooses an X or Y symbol from the legend list. It places
 * the instance and rotates it about Z inside its own transaction. The pipeLines, fittings,
 * detailLines, progressForm, drawingForm and uiDocument fields are shared with the rest of the
 * partial class and must be filled before these methods run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using WelviVio.HVAC;
using WelviVio.LIB;
using WelviVio.Revit;
using RevitAuxiliaryTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// 正等测图管理器
    /// </summary>
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// 绘制附件图例
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DrawPipeFittings(List<ListItem> legends, List<SpecialLegendData> specialLegends)
        {
            // Holds every fitting drawn in the first pass, so that a fitting listed on several
            // pipe lines is drawn once; IsSameFitting does the matching.
            List<DrawFittData> m_DrawPipleFittList = new List<DrawFittData>();
            List<BuiltInCategory> lstDrawCate = new List<BuiltInCategory>() { BuiltInCategory.OST_PipeAccessory, BuiltInCategory.OST_Sprinklers };
            // The maximum is the pipe count plus 2, so the bar never reaches its end within this
            // loop alone.
            progressForm.SetMaxValue(pipeLines.Count + 2);
            progressForm.Text = "绘制管道系统附件图例，进度";
            for (int index = 0; index < pipeLines.Count; index++)
            {
                foreach (DrawFittData item in pipeLines[index].Fitts)
                {
                    // Only pipe accessories and sprinklers are drawn in this pass; equipment is
                    // handled by DrawFittingsByCategory.
                    if (IsInCategories(item, lstDrawCate) && !m_DrawPipleFittList.Exists(a => IsSameFitting(a, item)))
                    {
                        // The direction runs along the detail line that ends at the fitting's draw
                        // point, pointing toward that point; it is XYZ.Zero when no such line is
                        // found.
                        var normal = GetPipeDirection(pipeLines[index], item.DrawPt);
                        DrawFittLegend(pipeLines[index], item, normal, legends, specialLegends);
                        m_DrawPipleFittList.Add(item);
                    }
                }
                progressForm.RefreshProgressBar();
                // A stop request from the progress form ends drawing at once, and the false result
                // tells the caller the run was cancelled.
                if (progressForm.m_stopTag) { return false; }
            }
            //--接入模式的附件图例绘制
            progressForm.SetMaxValue(fittings.Count + 2);
            progressForm.Text = "绘制接入模式附件的图例，进度";
            for (int index = 0; index < fittings.Count; index++)
            {
                // Second pass over the standalone fittings list. These are checked against the
                // first-pass list but not added to it, so a duplicate inside this list is drawn
                // each time.
                if (IsInCategories(fittings[index], lstDrawCate) && !m_DrawPipleFittList.Exists(a => IsSameFitting(a, fittings[index])))
                {
                    // Fittings with no pipe reachable through their connectors, or whose pipe
                    // carries no fitting points, are silently skipped.
                    var pipeData = FindConnectedPipe(fittings[index]);
                    if (pipeData != null && pipeData.Fitts != null && pipeData.Fitts.Count > 0)
                    {
                        //--取距离最近的附件点作为方向参考
                        var endPt = pipeData.Fitts.Select(a => new { fittPt = a.DrawPt, dis = HYRevitTools.GetTwoPointDistance(a.DrawPt, HYRevitTools.GetElementCenterPoint(pipeData.RepresentElement)) }).OrderBy(a => a.dis).First().fittPt;
                        // The direction comes from the fitting point on that pipe nearest the
                        // centre of its representative element, used as the reference end.
                        var normal = GetPipeDirection(pipeData, endPt);
                        DrawFittLegend(pipeData, fittings[index], normal, legends, specialLegends);
                    }
                }
                progressForm.RefreshProgressBar();
                if (progressForm.m_stopTag) { return false; }
            }
            return true;
        }
        /// <summary>
        /// 按类别绘制设备图例（机械设备、卫浴装置）
        /// </summary>
        /// <param name="legends"></param>
        /// <param name="specialLegends"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DrawFittingsByCategory(List<ListItem> legends, List<SpecialLegendData> specialLegends)
        {
            // Separate dedupe list for this method, so equipment already drawn by DrawPipeFittings
            // is not checked against here.
            List<DrawFittData> m_DrawPipleFittList = new List<DrawFittData>();
            progressForm.SetMaxValue(pipeLines.Count + 2);
            progressForm.Text = "绘制管道系统风管附件图例，进度";
            for (int index = 0; index < pipeLines.Count; index++)
            {
                foreach (DrawFittData item in pipeLines[index].Fitts)
                {
                    //--机械设备
                    if (IsOfCategory(item, BuiltInCategory.OST_MechanicalEquipment) && !m_DrawPipleFittList.Exists(a => IsSameFitting(a, item)))
                    {
                        var normal = GetPipeDirection(pipeLines[index], item.DrawPt);
                        DrawFittLegend(pipeLines[index], item, normal, legends, specialLegends);
                        m_DrawPipleFittList.Add(item);
                    }
                }
                progressForm.RefreshProgressBar();
                if (progressForm.m_stopTag) { return false; }
            }
            progressForm.SetMaxValue(pipeLines.Count + 2);
            progressForm.Text = "绘制管道系统软管附件图例，进度";
            // Plumbing fixtures are drawn only when IsPlumbingElement returns false. In this
            // branch the progress refresh and stop check run once after all pipes, not per pipe.
            if (!IsPlumbingElement())
            {
                for (int index = 0; index < pipeLines.Count; index++)
                {
                    foreach (DrawFittData item in pipeLines[index].Fitts)
                    {
                        //--卫浴装置
                        if (IsOfCategory(item, BuiltInCategory.OST_PlumbingFixtures) && !m_DrawPipleFittList.Exists(a => IsSameFitting(a, item)))
                        {
                            var normal = GetPipeDirection(pipeLines[index], item.DrawPt);
                            DrawFittLegend(pipeLines[index], item, normal, legends, specialLegends);
                            m_DrawPipleFittList.Add(item);
                        }
                    }
                }
                progressForm.RefreshProgressBar();
                if (progressForm.m_stopTag) { return false; }
            }
            return true;
        }
        /// <summary>
        /// 获取系统图例族配套数据
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<ListItem> GetSystemLegends(Document doc)
        {
            // The version number picks which legend data set is read, so legend families match the
            // running Revit version.
            string strVersion = RevitVersion.GetVersionNumber(uiDocument.Document);
            return new SpaceFamilyDataReader().GetAllSystemLegend("系统族配套", strVersion);
        }
       
        /// <summary>
        /// 修正当前方向
        /// </summary>
        /// <param name="symbolFamilyName"></param>
        /// <param name="normal"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private XYZ GetLegendDirection(string symbolFamilyName, XYZ normal, BuiltInCategory type)
        {
            XYZ lastNormal = normal;
            string familySymbolName = NormalizeLegendName(symbolFamilyName, type);
            // Names containing 风阀 have the direction reversed unless it already equals +X within
            // 0.0001. For example, (0,1,0) becomes (0,-1,0), while (1,0,0) is kept.
            if (!normal.IsAlmostEqualTo(XYZ.BasisX, 0.0001) && familySymbolName.Contains("风阀"))
            {
                //--风阀方向取反
                lastNormal = -1 * normal;
            }
            return lastNormal;
        }

        /// <summary>
        /// 判断是否为斜接触点
        /// </summary>
        /// <param name="familyName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsSpecialFitting(string familyName)
        {
            // Since && binds tighter than ||, this is true for names containing 斜接弯头 or 斜接三通, or
            // names containing both 静音消音弯头 and 静音消音弯头件.
            return familyName.Contains("斜接弯头") || familyName.Contains("斜接三通") || familyName.Contains("静音消音弯头") && familyName.Contains("静音消音弯头件");
        }

        #region "正等测图绘制附件符号去除"
        /// <summary>
        /// 绘制图例
        /// </summary>
        /// <param name="legends"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DrawFittLegend(DrawPipeLineData pipeData, DrawFittData fittData, XYZ normal, List<ListItem> legends, List<SpecialLegendData> specialLegends)
        {
            //--符号族名称
            string familySymbolName = GetFamilyName(fittData);
            // Any family whose name contains 软连 is drawn with the 风管软管 legend, regardless of the
            // rest of its name.
            if (familySymbolName.Contains("软连"))
            {
                familySymbolName = "风管软管";
            }
            // Falls back to BuiltInCategory.INVALID when the fitting has no family instance, and
            // in that case the sprinkler checks below do not apply.
            BuiltInCategory builtInCategory = GetFittingCategory(fittData);
            // Flips the direction so it points right (or, when vertical, up) in the view; this
            // makes angleToX fall in a predictable range before the tag is chosen.
            normal = OrientToView(uiDocument.Document, normal);
            //--获取方向
            var angleToX = normal.AngleTo(XYZ.BasisX);
            //--方向标记
            string strDirTag = "X";
            // 2 degrees in radians (π/90), used as the tolerance for "along X" and "along Y".
            var offsetFactor = 0.03490658503988659265586027018678;
            // The Y variant is used when the direction lies within 2° of the X axis or within 2°
            // of 90° from it, and for the listed names and sprinklers. For example, a direction at
            // 30° to X gets the X variant.
            if (Math.Abs(angleToX) < offsetFactor || Math.Abs(Math.PI / 2 - angleToX) < offsetFactor || familySymbolName.Equals("静压箱") || familySymbolName.Equals("软管") || familySymbolName.Contains("接管") || familySymbolName.Contains("斜接弯头") || familySymbolName.Contains("静音消音弯头") || IsSpecialFitting(familySymbolName) || familySymbolName.Contains("静音消音弯头件") || (builtInCategory == BuiltInCategory.OST_Sprinklers && !familySymbolName.Contains("风管直管段")))
            {
                strDirTag = "Y";
            }
            // A null result means no legend symbol matched the name, tag and category, and the
            // fitting is left undrawn without an error.
            var symbolFamily = FindSystemLegendSymbol(uiDocument.Document, legends, familySymbolName, strDirTag, builtInCategory);
            if (symbolFamily != null)
            {
                using (Transaction ts = new Transaction(uiDocument.Document))
                {
                    //--创建绘制的事务组
                    ts.Start("标记当前正等测图的附件");
                    var locationPt = fittData.DrawPt;
                    //--修正特殊附件的插入位置
                    if (IsSpecialFitting(familySymbolName))
                    {
                        // The offset direction runs from the first other fitting point on the same
                        // pipe toward this fitting's point.
                        var fittAttachPipe = pipeData.Fitts.First(a => !a.DrawPt.IsAlmostEqualTo(locationPt));
                        var offsetVector = locationPt - fittAttachPipe.DrawPt;
                        var offsetLenth = 250 / 304.8;
                        offsetLenth = offsetLenth * ((drawingForm.GetSetCreatViewScale() / 100D));
                        locationPt = locationPt + (offsetLenth) * offsetVector.Normalize();
                    }
                    var fitInst = uiDocument.Document.Create.NewFamilyInstance(locationPt, symbolFamily, uiDocument.ActiveView);
                    double rotateAngle = 0;
                    var FittHandDir = fitInst.HandOrientation.Normalize();
                    double diseperAngle = 0;
                    // An extra rotation entry applies only when its source hand direction matches
                    // this instance's hand orientation (compared about Z, tolerance 0.0001) and
                    // its CurveFormat equals the current pipe text size setting.
                    var findResult = specialLegends.Find(a => HYRevitTools.ComparerTwoXYZ(FittHandDir, a.SourceFittingDir, XYZ.BasisZ, 0.0001) && a.CurveFormat == drawingForm.GetDrawPipeTextSize());
                    if (findResult != null)
                    {
                        // The stored correction is in degrees and is converted to radians; for
                        // example, 90 becomes π/2.
                        diseperAngle = findResult.RotateAngle / 180 * Math.PI;
                    }
                    // The base rotation is the angle HYRevitTools.GetTwoVectorAngle reports from
                    // the placed symbol's hand direction to the pipe direction about Z, plus the
                    // correction.
                    rotateAngle = HYRevitTools.GetTwoVectorAngle(FittHandDir, normal, XYZ.BasisZ) + diseperAngle;
                    // Again && binds first: soft joints, mitred elbows and special fittings are
                    // never rotated. Names containing 静音消音弯头件 are left unrotated only when the
                    // angle is more than 2° away from 90°.
                    if (familySymbolName.Contains("风管软连") || familySymbolName.Contains("斜接弯头") || IsSpecialFitting(familySymbolName) || familySymbolName.Contains("静音消音弯头件") && Math.Abs(Math.PI / 2 - rotateAngle) > offsetFactor)
                    {
                        rotateAngle = 0;
                    }
                    if (builtInCategory == BuiltInCategory.OST_Sprinklers && !familySymbolName.Contains("风管直管段"))
                    {
                        // For sprinklers, the rotation copies the source element's own
                        // LocationPoint rotation, replacing any value computed above.
                        rotateAngle = ((LocationPoint)fittData.RepresentElement.Location).Rotation;
                    }
                    // Angles under 0.001 rad are treated as zero, so no rotate call is made for
                    // them.
                    if (Math.Abs(rotateAngle) >= 0.001)
                    {
                        ElementTransformUtils.RotateElement(uiDocument.Document, fitInst.Id, Line.CreateUnbound(locationPt, XYZ.BasisZ), rotateAngle);
                    }
                    // Regenerate refreshes the document so the placed and rotated instance is up
                    // to date when the transaction commits.
                    uiDocument.Document.Regenerate();
                    ts.Commit();
                }
            }
        }
        #endregion

        #region "方法修改"
        /// <summary>
        /// 获取附件族实例
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FamilyInstance GetFittingInstance(DrawFittData o)
        {
            // Uses the representative element when it is a family instance, and otherwise the fake
            // connect element; the result is null if neither is one.
            var result= o.RepresentElement as FamilyInstance;
            if (result == null)
            {
                result = o.FakeConnectElement as FamilyInstance;
            }
            return result;
        }
        /// <summary>
        /// 获取符号族名称
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetFamilyName(DrawFittData o)
        {
            // Returns an empty string when no instance or symbol exists, so callers' Contains and
            // Equals checks on the name then all fail.
            string familySymbolName = string.Empty;
            var fittRPE = GetFittingInstance(o);
            if (fittRPE != null && fittRPE.Symbol != null)
            {
                familySymbolName = fittRPE.Symbol.FamilyName;
            }
            return familySymbolName;
        }
        /// <summary>
        /// 获取符号族类别
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private BuiltInCategory GetFittingCategory(DrawFittData o)
        {
            BuiltInCategory builtInCategory = BuiltInCategory.INVALID;
            var fittRPE = GetFittingInstance(o);
            if (fittRPE != null && fittRPE.Symbol != null)
            {
                builtInCategory = (BuiltInCategory)fittRPE.Category.Id.IntegerValue;
            }
            return builtInCategory;
        }
        /// <summary>
        /// 判断两个附件是否相同
        /// </summary>
        /// <param name="flA"></param>
        /// <param name="flB"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsSameFitting(DrawFittData flA, DrawFittData flB)
        {
            if (flA != null && flB != null)
            {
                // Two fittings count as the same when their representative elements share an Id,
                // or when their fake connect elements do; any null on either side skips that test.
                if (flA.RepresentElement != null && flB.RepresentElement != null && flA.RepresentElement.Id == flB.RepresentElement.Id)
                {
                    return true;
                }
                if (flA.FakeConnectElement != null && flB.FakeConnectElement != null && flA.FakeConnectElement.Id == flB.FakeConnectElement.Id)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region "获取当前附件所在的方向"
        /// <summary>
        /// 获取图例标注方向
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private XYZ GetPipeDirection(DrawPipeLineData o, XYZ s)
        {
            XYZ normal = XYZ.Zero;
            if (o != null && o.RepresentElement != null && s != null)
            {
                // Finds the detail curve group drawn for this pipe, matched by the representative
                // element Id.
                var detailCurveGroup = detailLines.Find(a => a.PipeLineData.RepresentElement.Id == o.RepresentElement.Id);
                // Only solid lines with an endpoint at s qualify; dashed lines are excluded by
                // IsDetailLineEndpoint.
                var detailLine = detailCurveGroup.DrawDetailLineList.Find(a => IsDetailLineEndpoint(a, s));
                if (detailLine != null)
                {
                    var lineIndeed = IsometricDrawingTools.GetDetailCurveLine(detailLine);
                    var pt1 = lineIndeed.GetEndPoint(0);
                    var pt2 = lineIndeed.GetEndPoint(1);
                    // The normal always points from the far end toward s. For a line
                    // (0,0,0)–(10,0,0) with s=(10,0,0), pt1 is 10 away and pt2 is 0 away, so the
                    // normal is (1,0,0).
                    if (pt1.DistanceTo(s) > pt2.DistanceTo(s))
                    {
                        normal = (pt2 - pt1).Normalize();
                    }
                    else
                    {
                        normal = (pt1 - pt2).Normalize();
                    }
                }
            }
            return normal;
        }
        #endregion

        #region "方法重构"
        /// <summary>
        /// 获取视图中的可以绘制的方向，而不是反向
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="normal"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private XYZ OrientToView(Document doc, XYZ normal)
        {
            XYZ requireNormal = normal;
            // First test against the view's right direction. A vector whose angle to it is larger
            // than the angle of its negation points leftward and is reversed.
            XYZ upOrRight = doc.ActiveView.RightDirection;
            //--X水平方向
            if (Math.Abs(upOrRight.AngleTo(requireNormal) - upOrRight.AngleTo(-1 * requireNormal)) > 0.0001 && upOrRight.AngleTo(requireNormal) > upOrRight.AngleTo(-1 * requireNormal))
            {
                requireNormal = -1 * requireNormal;
            }
            //--Y向下
            else
            {
                upOrRight = doc.ActiveView.UpDirection;
                // Perpendicular vectors are reversed only when they point exactly opposite the
                // view's up direction, within 0.0001 rad; otherwise they are kept.
                if (Math.Abs(upOrRight.AngleTo(requireNormal) - Math.PI) <= 0.0001)
                {
                    requireNormal = -1 * requireNormal;
                }
            }
            return requireNormal;
        }
        /// <summary>
        /// 判断detailLine是否是绘制附件图例的线
        /// </summary>
        /// <param name="detailLine"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsDetailLineEndpoint(DetailCurve detailLine, XYZ pt)
        {
            // Dashed detail lines are ignored, so only the solid line of the pipe can supply a
            // direction.
            if (detailLine != null && pt != null && !IsometricDrawingTools.CheckDetailLineIsXuXian(detailLine))
            {
                var lineIndeed = IsometricDrawingTools.GetDetailCurveLine(detailLine);
                if (lineIndeed.GetEndPoint(0).IsAlmostEqualTo(pt) || lineIndeed.GetEndPoint(1).IsAlmostEqualTo(pt))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 返回当前管道附件关联的放置的符号族管线
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DrawPipeLineData FindConnectedPipe(DrawFittData o)
        {
            if (o != null && o.RepresentElement != null)
            {
                // Starts from the first connector of type End on the fitting; connectors of other
                // types are not used as a starting point.
                var conn = HYRevitTools.GetElementAllConnector(o.RepresentElement).Find(a => a.ConnectorType == ConnectorType.End);
                var belongElemId = FindPipeId(conn);
                if (belongElemId != ElementId.InvalidElementId)
                {
                    // Maps the pipe found through connectors back to its drawn pipe line entry;
                    // this is null if that pipe was not drawn.
                    return pipeLines.Find(a => a.RepresentElement.Id == belongElemId);
                }
            }
            return null;
        }
        /// <summary>
        /// 返回当前管道附件关联的放置的符号族管线表示的元素
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ElementId FindPipeId(Connector o)
        {
            if (o != null)
            {
                do
                {
                    // Each connected reference is checked. A pipe owner returns its Id at once;
                    // otherwise o moves to another connector on that owner, ready for the next do
                    // iteration.
                    foreach (Connector item in o.AllRefs)
                    {
                        if (item.Owner is Pipe)
                        {
                            return (item.Owner as Pipe).Id;
                        }
                        // The foreach keeps enumerating the refs of the connector it started with;
                        // only the last reassignment decides where the next round starts.
                        o = HYRevitTools.GetElementAllConnector(item.Owner).Find(a => a.Id != item.Id);
                    }
                } while (o != null && o.IsConnected);
            }
            return ElementId.InvalidElementId;
        }
        /// <summary>
        /// 修正符号族的名称
        /// </summary>
        /// <param name="familyName"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string NormalizeLegendName(string familyName, BuiltInCategory category)
        {
            string nallFamilyName = familyName;
            // Each raw family name is written to the debug log before mapping.
            HYDebugView.WriteDebugInfo("图例名称：" + familyName, "IsometricDrawingManager");
            // Checks run in order and the first match wins. For example, a name containing 静音消音弯头
            // maps to 静音消音弯头 before the more general 弯头 test is reached.
            if (familyName.Contains("静音箱"))
            {
                nallFamilyName = "静音箱";
            }
            else if (familyName == "过滤器" || familyName == "帆布接头")
            {
                nallFamilyName = "软接";
            }
            else if (familyName.Contains("静音消音弯头"))
            {
                nallFamilyName = "静音消音弯头";
            }
            else if (familyName.Contains("弯头"))
            {
                nallFamilyName = "弯头";
            }
            else if (familyName != "替代" && familyName.Contains("三通"))
            {
                nallFamilyName = "三通";
            }
            else if (familyName.Contains("斜接弯头"))
            {
                nallFamilyName = "单向阀";
            }
            else if (familyName.Contains("风管软连") && familyName != "三通")
            {
                nallFamilyName = "风管软连";
            }
            else if (familyName.Contains("软管"))
            {
                nallFamilyName = "软管";
            }
            else if (category == BuiltInCategory.OST_Sprinklers)
            {
                if (familyName.Contains("风管直管段"))
                {
                    nallFamilyName = "风阀圆形";
                }
                else if (familyName.Contains("风阀") && familyName.Contains("软管"))
                {
                    nallFamilyName = "风管软接头平短版";
                }
                else if (familyName.Contains("风阀") && familyName.Contains("弯头"))
                {
                    nallFamilyName = "弯头";
                }
                else if (!familyName.Contains("风阀") && familyName.Contains("软管"))
                {
                    nallFamilyName = "三通";
                }
                else
                {
                    nallFamilyName = "风管直管段";
                }
            }
            else if (IsSpecialFitting(familyName))
            {
                nallFamilyName = "卧式二次分集水器";
            }
            // Unmatched names are returned unchanged.
            return nallFamilyName;
        }
        #endregion
    }
}
