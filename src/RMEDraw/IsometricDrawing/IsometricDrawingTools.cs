/*
 * Lays out pipe-network key points for an isometric drawing in Revit and supplies helpers for the
 * detail lines drawn from them. PipeLineDataPosGetDrawPos fixes the first pipe around the drawing
 * origin, then spreads drawing positions (DrawPt) from point to point. Each new DrawPt is the
 * reference point's DrawPt plus the model offset projected onto a pipe axis or a connecting line,
 * passed through an oblique mapping that halves plan angles off the X axis and turns height into
 * sheet Y. Positions travel through pipes that share a fitting element, and any pipe still
 * unplaced is anchored to the nearest placed point. A second group chains detail curves end to
 * end, finds where one pipe's lines cross another's, and maps a crossing back to model coordinates
 * by length ratio.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using WelviVio.LIB;
using WelviVio.Revit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;

namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// Static helpers with no fields of their own; DrawFittData entries are changed in place, so
    /// callers see new DrawPt values through their own lists.
    /// </summary>
    public class IsometricDrawingTools
    {
        /// <summary>
        /// 虚线文字样式
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreatLineStyle(Document Doc)
        {
            // The pattern lookup or creation and the style change both modify the document, so
            // both run inside this one transaction; Revit refuses to start it while another
            // transaction on Doc is already open.
            using (Transaction trans = new Transaction(Doc, "创建文字内容隐藏线样式"))
            {
                trans.Start();
                // Reuses an existing pattern named DashPa01 when the document has one, so repeated
                // calls do not create duplicates.
                LinePatternElement DashPat = CreateLinePatternElement("DashPa01", Doc);
                // Passes the pattern id, the value 1 and black to HYRevitTools.ModifyLineCategory
                // for the style named <文字内容隐藏线>; CheckDetailLineIsXuXian and IsProSystemStyle
                // later recognise dashed detail lines by this same name.
                HYRevitTools.ModifyLineCategory(Doc, "<文字内容隐藏线>", DashPat.Id, 1, new Color(0, 0, 0));
                trans.Commit();
            }
        }

        /// <summary>
        /// 虚线样式
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LinePatternElement CreateLinePatternElement(string linePatternName, Document Doc)
        {
            // Linear scan by exact name; the first match is returned.
            var lpes = new FilteredElementCollector(Doc);      //获取样式存储集合
            foreach (var lpe in lpes.OfClass(typeof(LinePatternElement)).ToElements())
            {
                LinePatternElement lineFattEle = lpe as LinePatternElement;
                if (lineFattEle.Name == linePatternName)
                {
                    return lineFattEle;
                }
            }

            // Alternating dash and gap lengths in Revit internal units (feet); the dash is a
            // little over twice the gap.
            var seg = new List<LinePatternSegment>
            {
                new LinePatternSegment(LinePatternSegmentType.Dash, 0.004921259842519685),
                new LinePatternSegment(LinePatternSegmentType.Space, 0.0022965879265091863)
            };

            var pattern = new LinePattern(linePatternName);
            pattern.SetSegments(seg);
            // Creating the element changes the document and needs an open transaction, which
            // CreatLineStyle supplies.
            return LinePatternElement.Create(Doc, pattern);
        }

        /// <summary>
        /// 将没有标记点的点添加进入排队
        /// </summary>
        /// <param name="pipeDatalist"></param>
        /// <param name="fitterdatalist"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PipeLineDataPosGetDrawPos(ref List<DrawPipeLineData> pipeDatalist, ref List<DrawFittData> fitterdatalist)
        {
            // Requires a non-empty pipeDatalist whose first pipe has at least two Fitts with
            // distinct points; that pipe is the reference for the whole layout.
            DrawPipeLineData standardpipe = pipeDatalist.First();

            List<DrawFittData> sdfdflist = standardpipe.Fitts;
            //标准管道中间点的位置
            XYZ standarmidpt =  (sdfdflist[0].ElementPt + sdfdflist[1].ElementPt) / 2;
            // Virtual anchor at the midpoint of the first two entries with DrawPt at the origin,
            // so the drawing is centred on the reference pipe's midpoint rather than on one of its
            // ends.
            DrawFittData standarmidController = new DrawFittData()
            {
                ElementPt = standarmidpt,
                DrawPt = XYZ.Zero,
            };

            //首先通过标准管道实际直线与绘制图的夹角和差作为基准坐标
            Line productline = Line.CreateBound(sdfdflist[0].ElementPt, standarmidpt);
            // The line runs from entry 0 to the midpoint, so after the direction flip the cosine
            // is 1 and the full half-length is kept: entries 4 apart put entry 0 a model step of 2
            // from the anchor before the oblique mapping.
            sdfdflist[0] = GetDrawPosOnReferencePt(productline, sdfdflist[0], standarmidController);


            // The other entries of the reference pipe are projected from entry 0 onto the pipe's
            // own axis; starting at 1 keeps entry 0 from being placed again.
            for (int i = 1; i < sdfdflist.Count; i++)
            {
                //利用三角形函数求其他坐标
                sdfdflist[i] = GetDrawPosOnReferencePt(standardpipe, sdfdflist[i], sdfdflist[0]);
            }

            //匹配每一段管道匹配
            for (int i = 0; i < sdfdflist.Count; i++)
            {
                // Spreads positions outward from each reference entry into every pipe that shares
                // its fitting element.
                MarginallyGetDrawPos(sdfdflist[i], standardpipe, pipeDatalist);
            }

            //检查每一个管段的起点与终点，如果只有其中的一个值的话，就将没有值的那个终点放入排队
            for (int i = 0; i < pipeDatalist.Count; i++)
            {
                DrawFittData FittBegindata = pipeDatalist[i].Fitts.First();
                DrawFittData FittEnddata = pipeDatalist[i].Fitts.Last();

                // A pipe with exactly one placed end gets the other end projected along its own
                // axis; pipes with neither end placed wait for the loop below. Only the local
                // variable is reassigned, but the entry itself was already updated in place.
                if (FittBegindata.DrawPt == null && FittEnddata.DrawPt != null)
                {
                    //起点没有匹配上，终点匹配上的时候
                    FittBegindata = GetDrawPosOnReferencePt(pipeDatalist[i], FittBegindata, FittEnddata);
                }
                else if (FittBegindata.DrawPt != null && FittEnddata.DrawPt == null)
                {
                    FittEnddata = GetDrawPosOnReferencePt(pipeDatalist[i], FittEnddata, FittBegindata);
                }
            }

            // Repeats until every entry of every pipe has a DrawPt; each pass anchors the first
            // still-unplaced pipe to the nearest point of a fully placed pipe and then spreads
            // from it.
            while (true)
            {
                List<DrawPipeLineData> NullDrawPipeLineDatalist = pipeDatalist.Where(o => o.Fitts.Any(u => u.DrawPt == null)).ToList();
                if (NullDrawPipeLineDatalist == null || NullDrawPipeLineDatalist.Count == 0)
                {
                    break;
                }

                DrawPipeLineData nullpipedata = NullDrawPipeLineDatalist.First();
                List<DrawFittData> nullfittsdata = nullpipedata.Fitts;
                // Anchors come only from pipes whose entries are all placed; if there is none,
                // First() below throws InvalidOperationException.
                List<DrawFittData> PointInVPipedatalist = PointInVPipeLineData(pipeDatalist);
                // Prefers an entry tied to a fitting element, so the propagation through shared
                // elements afterwards has something to follow; otherwise the first entry is used.
                DrawFittData TargetDatad = nullfittsdata.Where(o => o.RepresentElement != null).FirstOrNull();
                if (TargetDatad == null)
                {
                    TargetDatad = nullfittsdata.First();
                }
                XYZ nowelempt = TargetDatad.ElementPt;
                //排序 获取绘制点集合中离该元素最近的点
                DrawFittData NowTargetfittdata = PointInVPipedatalist.OrderBy(o => o.ElementPt.DistanceTo(nowelempt)).First();

                //如果点非常接近的话，就认为中间会有一段没有
                if (nowelempt.IsAlmostEqualTo(NowTargetfittdata.ElementPt, 0.001))
                {
                    // Within 0.001 the two points are taken as the same spot and share one drawing
                    // position.
                    TargetDatad.DrawPt = NowTargetfittdata.DrawPt;
                }
                else
                {
                    // Otherwise the step is projected onto the direct line between the two model
                    // points, which keeps the full distance, and then mapped obliquely.
                    Line line = Line.CreateBound(nowelempt, NowTargetfittdata.ElementPt);
                    TargetDatad = GetDrawPosOnReferencePt(line, TargetDatad, NowTargetfittdata);
                }

                // Places the pipe's other entries along its axis from the anchor entry, skipping
                // entries that name the anchor's own element.
                for (int j = 0; j < nullfittsdata.Count; j++)
                {
                    if (!nullfittsdata[j].CheckIsSameElement(TargetDatad.RepresentElement))    //不判断本身这个
                    {
                        nullfittsdata[j] = GetDrawPosOnReferencePt(nullpipedata, nullfittsdata[j], TargetDatad);
                    }

                }

                //匹配每一段管道匹配
                for (int i = 0; i < nullfittsdata.Count; i++)
                {
                    // Propagation here searches only the pipes that were unplaced at the start of
                    // this pass.
                    MarginallyGetDrawPos(nullfittsdata[i], nullpipedata, NullDrawPipeLineDatalist);

                }
            }

            // Loose fittings are placed last against the final set of fully placed pipe entries;
            // the list is built once, so fittings placed here never serve as anchors for each
            // other.
            List<DrawFittData> HaveDrawPtfittlist = PointInVPipeLineData(pipeDatalist);

            for (int i = 0; i < fitterdatalist.Count; i++)
            {
                // Fittings that already have a position keep it.
                if (fitterdatalist[i].DrawPt == null)
                {
                    var epos = fitterdatalist[i].ElementPt;
                    //排序 获取绘制点集合中离该元素最近的点
                    DrawFittData NowTargetf = HaveDrawPtfittlist.OrderBy(o => o.ElementPt.DistanceTo(epos)).First();
                    // Same 0.001 coincidence rule as for pipes; the anchor list must be non-empty
                    // whenever any fitting still needs a position.
                    if (epos.IsAlmostEqualTo(NowTargetf.ElementPt, 0.001))
                    {
                        fitterdatalist[i].DrawPt = NowTargetf.DrawPt;
                    }
                    else
                    {
                        Line line = Line.CreateBound(epos, NowTargetf.ElementPt);
                        fitterdatalist[i] = GetDrawPosOnReferencePt(line, fitterdatalist[i], NowTargetf);
                    }

                }
            }
        }

        /// <summary>
        /// 将所有的管件以及管件合集
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DrawFittData> PointInVPipeLineData(List<DrawPipeLineData> o)
        {
            // The same fitting element can appear several times, once for each pipe entry that
            // names it.
            List<DrawFittData> drawFittDatalist = new List<DrawFittData>();

            for (int i = 0; i < o.Count; i++)
            {
                // A pipe counts as placed once every one of its Fitts is set.
                if (o[i].Fitts.All(f => f.DrawPt != null))
                {
                    drawFittDatalist.AddRange(o[i].Fitts);
                }
            }
            return drawFittDatalist;
        }

        /// <summary>
        /// 轮询查找是否有共点的管线匹配
        /// 匹配上了后要利用相似原理匹配绘制点
        /// </summary>
        /// <param name="BaseFittData">当前数据对应的本管段</param>
        /// <param name="standardpipe">用来匹配的标准管段数据</param>
        /// <param name="pipeDatalist">原始数据集合</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MarginallyGetDrawPos(DrawFittData BaseFittData, DrawPipeLineData standardpipe, List<DrawPipeLineData> pipeDatalist)
        {
            // Entries without an element cannot be matched to other pipes, which also ends this
            // branch of the recursion.
            if (BaseFittData.RepresentElement == null) return;

            // Selects other pipes that still hold an unplaced entry for this element; since that
            // entry is filled before recursing, deeper calls do not come back into a pipe through
            // the same element.
            List<DrawPipeLineData> OtherRelatedPipeLineData = pipeDatalist.Where(o => CheckPipeLineDatarelative(BaseFittData, standardpipe, o)).ToList();
            if (OtherRelatedPipeLineData != null && OtherRelatedPipeLineData.Count > 0)
            {
                for (int i = 0; i < OtherRelatedPipeLineData.Count; i++)
                {
                    DrawPipeLineData NowRelatedPipeLineData = OtherRelatedPipeLineData[i];
                    // Copies the shared element's position into the related pipe's matching entry.
                    NowRelatedPipeLineData.Fitts.Find(o => o.CheckIsSameElement(BaseFittData.RepresentElement)).DrawPt = BaseFittData.DrawPt;
                    // Only the first entry naming a different element is placed; for a two-entry
                    // pipe that is its opposite end.
                    DrawFittData targetdata = NowRelatedPipeLineData.Fitts.Find(o => !o.CheckIsSameElement(BaseFittData.RepresentElement));
                    //避免上一步已经生成绘制点在来这里生成绘制点
                    if (targetdata != null)
                    {
                        // The far end is projected along the related pipe's axis and then seeds
                        // the next level of the walk.
                        targetdata = GetDrawPosOnReferencePt(NowRelatedPipeLineData, targetdata, BaseFittData);
                        MarginallyGetDrawPos(targetdata, NowRelatedPipeLineData, pipeDatalist);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckPipeDataIfNotSameDiameterNeedMark(DrawPipeLineData standardpipe, List<DrawPipeLineData> pipeDatalist)
        {
            // True when a pipe touching either end element differs in PipeDiameter by 0.01 or
            // more; the pipe itself is among the matches but differs by zero.
            List<DrawPipeLineData> PipeLinedatalist = GetFittRelatedPipeData(standardpipe.Fitts.First(), standardpipe, pipeDatalist);
            if (PipeLinedatalist != null && PipeLinedatalist.Count > 0 && PipeLinedatalist.Any(o => !(Math.Abs(o.PipeDiameter - standardpipe.PipeDiameter) < 0.01)))
            {
                return true;
            }
            PipeLinedatalist = GetFittRelatedPipeData(standardpipe.Fitts.Last(), standardpipe, pipeDatalist);
            if (PipeLinedatalist != null && PipeLinedatalist.Count > 0 && PipeLinedatalist.Any(o => !(Math.Abs(o.PipeDiameter - standardpipe.PipeDiameter) < 0.01)))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 获取相连的管段信息
        /// </summary>
        /// <param name="standardDrawData"></param>
        /// <param name="pipeDatalist"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DrawPipeLineData> GetFittRelatedPipeData(DrawFittData standardDrawData, DrawPipeLineData standardpipe, List<DrawPipeLineData> pipeDatalist)
        {
            // Returns null rather than an empty list when the entry has no element; callers test
            // for both.
            if (standardDrawData.RepresentElement == null) return null;
            // Matches every pipe with any entry for the element, the caller's own pipe included.
            return pipeDatalist.Where(o => o.Fitts.Any(u => u.CheckIsSameElement(standardDrawData.RepresentElement))).ToList();
        }

        /// <summary>
        /// 检查涉及的管段数据与涉及的管件的ElementId是否一致
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckPipeLineDatarelative(DrawFittData o, DrawPipeLineData s, DrawPipeLineData t)
        {
            // Excludes the pipe the search started from, compared by element id; both pipes need a
            // RepresentElement.
            if (s.RepresentElement.Id == t.RepresentElement.Id)
            {
                return false;
            }
            // Only unplaced entries count, so positioned pipes are not altered again.
            return t.Fitts.Any(u => u.CheckIsSameElement(o.RepresentElement) && u.DrawPt == null);
        }

        #region 获取绘制点部分
        /// <summary>
        /// 通过当前距离计算出绘制点
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DrawFittData GetDrawPosOnReferencePt(DrawPipeLineData o, DrawFittData s, DrawFittData t)
        {
            // Worked example: pipe along X, s at (3,4,0), t at (0,0,0) with DrawPt (10,0,0):
            // offset length 5, cosine 0.6, step 3, raw point (13,0,0), which the X-axis rule
            // leaves unchanged.
            XYZ interfab = s.ElementPt - t.ElementPt;
            double distanceintfab = s.ElementPt.DistanceTo(t.ElementPt);
            // The element must have a straight-line location, see GetPipeElementLine.
            XYZ pipedir = GetPipeElementLine(o.RepresentElement).Direction.Normalize();
            // Turns the axis toward s, so the cosine below is never negative and the step moves
            // away from t in the same sense as the model offset.
            pipedir = pipedir.AngleTo(interfab) < Math.PI / 2 ? pipedir : -pipedir;
            // Distance times cosine is the scalar projection of the offset onto the axis, so only
            // the component along the pipe is kept.
            s.DrawPt = t.DrawPt.Add(pipedir * distanceintfab * Math.Cos(pipedir.AngleTo(interfab)));
            // Mapped around t.DrawPt, which acts as the local origin of the oblique transform.
            s.DrawPt = 转化关键点坐标到轴测图里(s.DrawPt, t.DrawPt);
            return s;
        }

        /// <summary>
        /// Same projection, but along a given line instead of a pipe axis; when the line joins s
        /// and t the cosine is 1 and the full distance is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DrawFittData GetDrawPosOnReferencePt(Line o, DrawFittData s, DrawFittData t)
        {
            XYZ interfab = s.ElementPt - t.ElementPt;
            double distanceintfab = s.ElementPt.DistanceTo(t.ElementPt);
            XYZ pipedir = o.Direction.Normalize();
            pipedir = pipedir.AngleTo(interfab) < Math.PI / 2 ? pipedir : -pipedir;
            s.DrawPt = t.DrawPt.Add(pipedir * distanceintfab * Math.Cos(pipedir.AngleTo(interfab)));
            s.DrawPt = 转化关键点坐标到轴测图里(s.DrawPt, t.DrawPt);
            return s;
        }

        /// <summary>
        /// 真实坐标转管道图坐标
        /// </summary>
        /// <param name="o">要转化坐标的真实坐标</param>
        /// <param name="s">作为参考的真实坐标(s为管道图坐标中心坐标点)</param>
        /// <returns>转换完成的轴测图中的坐标</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XYZ 转化关键点坐标到轴测图里(XYZ o, XYZ s)
        {
            // Plan XY goes through the oblique mapping, then the input Z is added to sheet Y so
            // rises are drawn straight up: a vertical step of 2 from centre (10,0) gives (10,2).
            s = new XYZ(s.X, s.Y, 0);
            XYZ newo = new XYZ(o.X, o.Y, 0);
            newo = 每个关键点的排图坐标位置(newo, s);
            // Z is always 0 in the result, so DrawPt values later used as centres are flat.
            newo = new XYZ(newo.X, newo.Y + o.Z, 0);
            return newo;
        }

        /// <summary>
        /// 矩阵变换
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XYZ 每个关键点的排图坐标位置(XYZ o, XYZ s)
        {
            XYZ newo = o;
            // A point on the centre needs no mapping, and skipping it avoids normalising a zero
            // vector.
            if (newo.IsAlmostEqualTo(s, 0.0001)) return newo;

            XYZ linedirection = (newo - s).Normalize();

            // Plan X offsets keep their length and direction.
            if (linedirection.IsAlmostEqualTo(XYZ.BasisX, 0.01) || linedirection.IsAlmostEqualTo(-XYZ.BasisX, 0.01))
            {
                return newo;
            }

            XYZ dir;
            double distance = newo.DistanceTo(s);
            double angle;

            if (linedirection.IsAlmostEqualTo(XYZ.BasisY, 0.01))
            {
                // Plan +Y is drawn at 45° and scaled by cos 45°, about 0.707, the same result the
                // general half-angle rule below gives at 90°.
                dir = new XYZ(1, 1, 0).Normalize();
                angle = Math.PI / 4;
            }
            else if (linedirection.IsAlmostEqualTo(-XYZ.BasisY, 0.01))
            {
                dir = new XYZ(-1, -1, 0).Normalize();
                angle = Math.PI / 4;
            }
            else
            {
                // Angle from +X counter-clockwise in [0, 2π). In each quadrant the angle from the
                // nearest X half-axis is halved: 60° maps to 30°, 120° to 150°, 210° to 195°, 300°
                // to 330°.
                angle = XYZ.BasisX.AngleOnPlaneTo(linedirection, XYZ.BasisZ);
                if (angle < Math.PI / 2)
                {
                    dir = new XYZ(1, Math.Tan(angle / 2), 0).Normalize();
                }
                else if (angle < Math.PI)
                {
                    angle = Math.PI - angle;
                    dir = new XYZ(-1, Math.Tan(angle / 2), 0).Normalize();
                }
                else if (angle < Math.PI + Math.PI / 2)
                {
                    angle = angle - Math.PI;
                    dir = new XYZ(-1, -Math.Tan(angle / 2), 0).Normalize();
                }
                else
                {
                    angle = 2 * Math.PI - angle;
                    dir = new XYZ(1, -Math.Tan(angle / 2), 0).Normalize();
                }
            }

            // Length is scaled by the cosine between the old and new directions: an offset of 10
            // at 60° becomes 10·cos 30°, about 8.66, at 30°.
            distance = distance * Math.Cos(dir.AngleTo(linedirection));

            newo = s.Add(dir * distance);
            return newo;
        }
        #endregion

        #region 杂化项目需求的先后顺序排序
        /// <summary>
        /// 获取专项需求的先后顺序管段明细线队列
        /// </summary>
        /// <param name="dclist"></param>
        /// <param name="FontPt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DetailCurve> GetSequenceDCLIst(List<DetailCurve> dclist, XYZ FontPt)
        {
            // Keys are the Line objects; a curve that is not a Line becomes a null key, which
            // ToDictionary rejects with an exception.
            Dictionary<Line, DetailCurve> pairs = dclist.ToDictionary(o => o.GeometryCurve as Line, o => o);
            List<Line> AllLine = pairs.Keys.ToList();
            List<Line> SortLineList = new List<Line>();
            // Walks from FontPt: each step takes the first unused line with an end within 0.001 of
            // the current point and moves to its other end. Lines not reachable from the start are
            // left out, and at a branch the earlier line in dclist wins. Example: A (0,0)-(1,0), B
            // (1,0)-(1,1), start (1,1) gives B then A.
            while (true)
            {
                Line linknext = AllLine.Where(o => !SortLineList.Contains(o) && (o.GetEndPoint(0).IsAlmostEqualTo(FontPt, 0.001) || o.GetEndPoint(1).IsAlmostEqualTo(FontPt, 0.001))).FirstOrNull();
                if (linknext == null)
                {
                    break;
                }
                SortLineList.Add(linknext);
                FontPt = linknext.GetEndPoint(0).IsAlmostEqualTo(FontPt, 0.001) ? linknext.GetEndPoint(1) : linknext.GetEndPoint(0);
            }

            List<DetailCurve> resultlist = new List<DetailCurve>();
            for (int i = 0; i < SortLineList.Count; i++)
            {
                resultlist.Add(pairs[SortLineList[i]]);
            }
            return resultlist;
        }

        /// <summary>
        /// 获取与之交叉的线的图层
        /// </summary>
        /// <param name="AllIsoDataList"></param>
        /// <param name="checkData"></param>
        /// <param name="checkline"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<CrossTargetData> GetHaveCrossPipeDataList(List<IsometricDetailLine> AllIsoDataList, IsometricDetailLine checkData, Line checkline)
        {
            XYZ CrossPt = null;

            List<CrossTargetData> CrossPipelineDatalist = new List<CrossTargetData>();
            for (int i = 0; i < AllIsoDataList.Count; i++)
            {
                // Curves belonging to the same pipe element are never counted as crossings.
                if (AllIsoDataList[i].PipeLineData.RepresentElement.Id != checkData.PipeLineData.RepresentElement.Id)
                {
                    List<DetailCurve> targetDClist = AllIsoDataList[i].GetFullLineDetailList();
                    for (int j = 0; j < targetDClist.Count; j++)
                    {
                        // checkline goes in as the second line, so only its own ends, not the
                        // other curve's, are excluded as crossing points.
                        if (JudgeTwoLineIsCross(GetDetailCurveLine(targetDClist[j]), checkline, out CrossPt))
                        {
                            // One record per crossed curve, so a pipe crossed on several of its
                            // curves yields several records.
                            CrossPipelineDatalist.Add(new CrossTargetData() { CrossDC = targetDClist[j], CrossOtherIsoDetailData = AllIsoDataList[i], CrossPt = CrossPt, CrossLin = checkline });
                        }
                    }
                }

            }
            return CrossPipelineDatalist;
        }

        /// <summary>
        /// 判断两条线是否交叉
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool JudgeTwoLineIsCross(Line o, Line s, out XYZ t)
        {
            t = null;
            IntersectionResultArray intersectionResults;
            // Only the Overlap result is accepted; any other comparison result returns false.
            SetComparisonResult setresult = o.Intersect(s, out intersectionResults);
            if (setresult != SetComparisonResult.Overlap)
            {
                return false;
            }
            // Only the first intersection point is used.
            XYZ targetpt = intersectionResults[0].XYZPoint;

            //当交叉点在管线端点不算交叉
            if (s.GetEndPoint(0).DistanceTo(targetpt) < 0.003)
            {
                // Hits within 0.003 of either end of s are treated as connections, not crossings.
                return false;
            }
            //这里是我们是short短的那根线与长的线作为判断来取交叉点，所以长的线的终点不能是交叉点
            if (s.GetEndPoint(1).DistanceTo(targetpt) < 0.003)
            {
                return false;
            }

            t = targetpt;
            return t != null;
        }

        /// <summary>
        /// 获取交叉点在四线的等比坐标（排图坐标）
        /// </summary>
        /// <param name="crossPt"></param>
        /// <param name="crossPtOnDc"></param>
        /// <param name="IsoData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XYZ GetCrossDrawPtInThreeXYZ(XYZ crossPt, DetailCurve crossPtOnDc, IsometricDetailLine IsoData)
        {
            XYZ DrawCrossPt = null;

            DrawFittData FirstDrawData = IsoData.PipeLineData.Fitts.First();
            DrawFittData LastDrawData = IsoData.PipeLineData.Fitts.Last();
            List<DetailCurve> AllDCLIst = IsoData.DrawDetailLineList;

            // With at least one solid curve, the ratio is taken along the straight span between
            // the first and last entries' DrawPt.
            if (AllDCLIst.Any(o => !IsometricDrawingTools.CheckDetailLineIsXuXian(o)))
            {
                //如果有实线，那么拿实线对比
                double crossPtCoefficient = crossPt.DistanceTo(FirstDrawData.DrawPt) / LastDrawData.DrawPt.DistanceTo(FirstDrawData.DrawPt);
                // Example: DrawPts 10 apart and crossPt 4 from the first give 0.4, so 40% of the
                // way from the first ElementPt to the last; coinciding first and last DrawPts make
                // the divisor zero.
                DrawCrossPt = FirstDrawData.ElementPt + (LastDrawData.ElementPt - FirstDrawData.ElementPt) * crossPtCoefficient;
            }
            else
            {
                //如果没有实线，那么拿整体长度比
                double WholeLength = IsoData.GetFullLineDetailList().Sum(o => GetDetailCurveLine(o).Length);
                // WholeLength above spans every curve of the pipe's full line list and serves as
                // the denominator in both branches.
                Line TargetLine = GetDetailCurveLine(crossPtOnDc);
                XYZ linebegin = TargetLine.GetEndPoint(0);
                XYZ lineEnd = TargetLine.GetEndPoint(1);
                // Chain walked from the crossed curve's start point; if it reaches the first
                // entry's DrawPt, length is counted from the first end, otherwise a chain from the
                // curve's end point is measured from the last end.
                List<DetailCurve> beginlinck = GetSequenceDCLIst(AllDCLIst, linebegin);
                if (beginlinck.Any(o => CheckPointIsInDetailCurveEndPoint(o, FirstDrawData.DrawPt)))
                {
                    //当交叉点离管放下端近，以起点开始有顺序的计算长度
                    double DistanceFromBegin = linebegin.DistanceTo(crossPt);
                    // The chain's other curves plus the distance along the crossed curve give the
                    // travelled length, and dividing by WholeLength gives the fraction along the
                    // model segment.
                    double ChaugeLength = beginlinck.Where(o => o.Id != crossPtOnDc.Id).Sum(o => GetDetailCurveLine(o).Length);
                    double crossPtCoefficient = (DistanceFromBegin + ChaugeLength) / WholeLength;
                    DrawCrossPt = FirstDrawData.ElementPt + (LastDrawData.ElementPt - FirstDrawData.ElementPt) * crossPtCoefficient;
                }
                else
                {
                    List<DetailCurve> endlinck = GetSequenceDCLIst(AllDCLIst, lineEnd);
                    double DistanceFromEnd = lineEnd.DistanceTo(crossPt);
                    double ChaugeLength = endlinck.Where(o => o.Id != crossPtOnDc.Id).Sum(o => GetDetailCurveLine(o).Length);
                    double crossPtCoefficient = (DistanceFromEnd + ChaugeLength) / WholeLength;
                    // Interpolates backward from the last ElementPt, mirroring the branch above.
                    DrawCrossPt = LastDrawData.ElementPt + (FirstDrawData.ElementPt - LastDrawData.ElementPt) * crossPtCoefficient;
                }
            }
            // Every branch assigns it, so the result is a model-space point on the line through
            // the first and last ElementPt, past the end if the fraction exceeds 1.
            return DrawCrossPt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AlmostEqualDouble(double o, double s)
        {
            // Absolute tolerance of 0.0001.
            return Math.Abs(o - s) < 0.0001;
        }

        /// <summary>
        /// 检查点是否为明细线端点
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="checkpt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckPointIsInDetailCurveEndPoint(DetailCurve dc, XYZ checkpt)
        {
            Line line = GetDetailCurveLine(dc);
            // Either end within 0.001 counts.
            return line.GetEndPoint(0).IsAlmostEqualTo(checkpt, 0.001) || line.GetEndPoint(1).IsAlmostEqualTo(checkpt, 0.001);
        }
        #endregion

        #region 补充常用方法
        /// <summary>
        /// 获取明细线的线转line
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Line GetDetailCurveLine(DetailCurve dc)
        {
            // Null when the detail curve's geometry is not a straight line.
            return dc.GeometryCurve as Line;
        }

        /// <summary>
        /// 获取明细线的线的中点
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XYZ GetDetailCurveLineMidPoint(DetailCurve dc)
        {
            Line linearc = GetDetailCurveLine(dc);
            XYZ result = (linearc.GetEndPoint(0) + linearc.GetEndPoint(1)) / 2;
            return result;
        }

        /// <summary>
        /// 获取管线的中点
        /// </summary>
        /// <param name="pp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XYZ GetPipeLineMidPoint(Pipe pp)
        {
            Line pipeline = GetPipeElementLine(pp);
            XYZ result = (pipeline.GetEndPoint(0) + pipeline.GetEndPoint(1)) / 2;
            return result;
        }

        /// <summary>
        /// 获取元素的从location转曲线
        /// </summary>
        /// <param name="pp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Line GetPipeElementLine(Element pp)
        {
            // Needs a LocationCurve holding a Line; for an element with a point location the cast
            // gives null and reading Curve throws NullReferenceException.
            return (pp.Location as LocationCurve).Curve as Line;
        }

        /// <summary>
        /// 获取系统（与相关）的图周标号 规定获取的是 管段标号-管径编号 的格式 例如 2-DN100
        /// </summary>
        /// <param name="pipeElem"></param>
        /// <param name="sysStyle"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetStandardPipeMarkString(Element pipeElem, string sysStyle)
        {
            Parameter parameter = null;

            // A present, non-empty value gets a trailing dash unless it already ends with one.
            parameter = pipeElem.GetParameter("图周标号");
            string result = parameter == null ? "" : parameter.AsString();
            if (!string.IsNullOrEmpty(result) && result.ToCharArray().Last() != '-')
            {
                result += "-";
            }

            parameter = pipeElem.GetParameter("图周可视编号");
            string result2 = parameter == null ? "" : parameter.AsString();
            // Null only when both values are empty or missing; otherwise sysStyle always sits in
            // the middle. Example: 2, J and DN100 give 2-J-DN100, and an empty first value gives
            // J-DN100.
            if (string.IsNullOrEmpty(result) && string.IsNullOrEmpty(result2))
            {
                return null;
            }
            return result + sysStyle + "-" + result2;
        }

        /// <summary>
        /// 检查元素的线是否是虚线
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckDetailLineIsXuXian(DetailCurve dc)
        {
            // Substring match on the style name set up by CreatLineStyle, so any style whose name
            // contains it also counts as dashed.
            return dc.LineStyle.Name.Contains("<文字内容隐藏线>");
        }

        /// <summary>
        /// 检查两条线是否为同一条线（端点相同，方向不限）
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSameLine(Line o, Line s)
        {
            XYZ o1 = o.GetEndPoint(0), o2 = o.GetEndPoint(1), s1 = s.GetEndPoint(0), s2 = s.GetEndPoint(1);
            // Uses IsAlmostEqualTo's default tolerance and accepts either endpoint order.
            return (o1.IsAlmostEqualTo(s1) && o2.IsAlmostEqualTo(s2)) || (o1.IsAlmostEqualTo(s2) && o2.IsAlmostEqualTo(s1));
        }

        /// <summary>
        /// 检查线样式是否为本程序创建的文字内容隐藏线样式
        /// </summary>
        /// <param name="style"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsProSystemStyle(Element style)
        {
            // Exact name match, stricter than the substring test in CheckDetailLineIsXuXian.
            return style != null && style.Name == "<文字内容隐藏线>";
        }

        /// <summary>
        /// 获取文档里的所有标高数据
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Level> GetDocAllLevelList(Document doc)
        {
            // Sorted by ascending elevation.
            return new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().OrderBy(o => o.Elevation).ToList();
        }

        /// <summary>
        /// 获取文档里的所有标高标高
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<double> GetDocAllLevelElevationList(Document doc)
        {
            return GetDocAllLevelList(doc).Select(o => o.Elevation).ToList();
        }

        /// <summary>
        /// 检查外框选内的点击元素是否是符合要求
        /// </summary>
        /// <param name="syselemm"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckBoxOutLineGetElement(PipingSystem syselemm, Element elem)
        {
            // Only pipes and family instances pass, and they must also belong to the given piping
            // system by type and by name.
            return (elem is Pipe || elem is FamilyInstance) && CheckElementIsAllowSelectSys(syselemm, elem);
        }

        /// <summary>
        /// 通过族名称获取当前文档内的族类型/符号
        /// </summary>
        /// <param name="familyName"></param>
        /// <param name="typeName"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AnnotationSymbolType GetFamilySymbolByFamilyAndSymbolName(string familyName, string typeName, Document doc)
        {
            AnnotationSymbolType resultelement = null;

            FilteredElementCollector documentFamiliesCollector = new FilteredElementCollector(doc);
            // 找到文档中所有族
            Family targetFamily = documentFamiliesCollector.OfClass(typeof(Family)).Cast<Family>().ToList().Find(o => o.Name == familyName);
            if (targetFamily == null)
            {
                // 在文档中找不到该族，尝试加载该族
                try
                {
                    // Looks for familyName.rfa in an Annotations folder for the document's Revit
                    // version under Product.FamilyLocation; any exception from building the path
                    // or loading is swallowed, leaving targetFamily null.
                    string familypath = Path.Combine(Product.FamilyLocation, RevitVersion.GetVersionNumber(doc), "Annotations", familyName + ".rfa");
                    doc.LoadFamily(familypath, out targetFamily);
                }
                catch (Exception)
                {
                }
            }
            if (targetFamily != null)
            {
                if (string.IsNullOrEmpty(typeName))
                {
                    // An empty typeName takes the first symbol, and First throws if the family has
                    // none; a symbol that is not an AnnotationSymbolType becomes null through the
                    // as cast.
                    resultelement = targetFamily.GetSymbols().First() as AnnotationSymbolType;
                }
                else
                {
                    // No symbol with that name also yields null.
                    resultelement = targetFamily.GetSymbols().Find(o => o.Name == typeName) as AnnotationSymbolType;
                }
            }

            return resultelement;
        }

        /// <summary>
        /// 检查管段是不是立管(是的话往往没有参照物，因为他就是参考物)
        /// </summary>
        /// <param name="pp"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckPipeIsRisePipe(Pipe pp)
        {
            Line pipeline = GetPipeElementLine(pp);
            XYZ pipedir = pipeline.Direction.Normalize();
            // Exact vertical test first, then a tolerance: within π/20 (9°) of +Z or -Z also
            // counts as a riser.
            if (pipedir.IsAlmostEqualTo(XYZ.BasisZ) || pipedir.IsAlmostEqualTo(-XYZ.BasisZ))
            {
                return true;
            }

            double pipedirangle = pipedir.AngleTo(XYZ.BasisZ);
            if (pipedirangle < Math.PI / 20 || Math.Abs(Math.PI - pipedirangle) < Math.PI / 20)
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckElementIsAllowSelectSys(PipingSystem pipeSys, Element elem)
        {
            if (elem is Pipe || elem is FamilyInstance)
            {
                //检查系统类型
                Parameter TypePara = elem.GetParameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);
                // Both the system type id and the system name must match; a missing parameter
                // fails the check.
                if (TypePara == null)
                {
                    return false;
                }
                if (pipeSys.GetTypeId() != TypePara.AsElementId())
                {
                    return false;
                }
                //检查系统名称
                Parameter NamePara = elem.GetParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM);
                if (NamePara == null)
                {
                    return false;
                }
                if (pipeSys.Name != NamePara.AsString())
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
