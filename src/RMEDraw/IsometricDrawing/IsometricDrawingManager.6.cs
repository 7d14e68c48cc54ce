/*
 * Places annotations on an isometric drawing of pipe runs in the active Revit view: diameter marks
 * along drawn pipes, floor level marks beside the drawing, and leadered diameter marks on riser
 * offset lines. It reads the class's shared pipeLines and detailLines collections, the uiDocument,
 * the progress form and the user's font settings. MarkLevel and the parameterless MarkStandardPipe
 * open and commit their own transactions. MarkPipeDiameter and the point-based MarkStandardPipe
 * create elements without one, so they must run inside an open transaction. GetLongestPipes
 * re-sorts pipeLines in place, which changes the order the other methods iterate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using WelviVio.LIB;
using WelviVio.Revit;
using System.Runtime.CompilerServices;

namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// 生成水系统轴测图
    /// </summary>
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// Places one diameter symbol on a drawn segment and turns it to follow the segment. By
        /// default it sits LayOffset short of the midpoint, or past the midpoint when
        /// layOffSetFromTxtOnlie is positive. A nonzero LeadDistance moves it sideways.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkPipeDiameter(AnnotationSymbolType symbolType, Line layOnLine, string MarkTxt, double LayOffset, double LeadDistance,double layOffSetFromTxtOnlie)
        {
            // Converts millimetres to feet and halves the value. For example, 600 mm gives 1.9685
            // ft, then 0.984 ft back from the midpoint toward pt1.
            LayOffset = LayOffset / 304.8 / 2;//管段标记沿管线偏移值，单位: 毫米
            XYZ pt1 = layOnLine.GetEndPoint(0);
            XYZ pt2 = layOnLine.GetEndPoint(1);

            // Orders the ends so the direction points up for near-vertical lines (X equal within
            // 0.001 ft), and otherwise toward larger X.
            if (Math.Abs(pt1.X - pt2.X) < 0.001)
            {
                if (pt1.Y - pt2.Y > 0.001)
                {
                    XYZ temp = pt1;
                    pt1 = pt2;
                    pt2 = temp;
                }
            }
            else
            {
                if (pt1.X - pt2.X > 0.001)
                {
                    XYZ temp = pt1;
                    pt1 = pt2;
                    pt2 = temp;
                }
            }
            XYZ normal = (pt2 - pt1).Normalize();

            XYZ basePt = pt1.Add(normal * (layOnLine.Length / 2 - LayOffset));
            if (layOffSetFromTxtOnlie > 0)
            {
                // The distance is measured from the midpoint toward pt2, with an extra 200 mm
                // added.
                basePt = ((pt2 + pt1) / 2).Add(normal * (layOffSetFromTxtOnlie + 200 / 304.8));
            }

            if (LeadDistance!=0)
            {
                // Turns the direction 90° counterclockwise in plan, so for a rightward line a
                // positive LeadDistance (in mm) moves the symbol up.
                XYZ orthogonalNormal = new XYZ(-normal.Y, normal.X, normal.Z).Normalize();
                basePt = basePt.Add(orthogonalNormal*LeadDistance/304.8);
            }
            AnnotationSymbol BTGHSBZJ = uiDocument.Document.Create.NewFamilyInstance(basePt, symbolType, uiDocument.Document.ActiveView)
                as AnnotationSymbol;
            BTGHSBZJ.GetParameter(RevitParameterLibrary.En_MarkText).Set(MarkTxt);

            double rotateAngle = 0;
            // A positive angle about -Z turns the symbol clockwise as seen in the view; the
            // branches below switch to +Z for counterclockwise turns.
            Line rotLine = Line.CreateUnbound(basePt, -XYZ.BasisZ);

            // Vertical segments turn a quarter turn counterclockwise so the text runs upward.
            if (normal.IsAlmostEqualTo(XYZ.BasisY, 0.01) || normal.IsAlmostEqualTo(-XYZ.BasisY, 0.01))
            {
                rotateAngle = Math.PI / 2;
                rotLine = Line.CreateUnbound(basePt, XYZ.BasisZ);
            }
            else
            {
                // Gives the counterclockwise angle from the direction to +X in [0, 2π). A
                // direction 30° below +X gives 30°, turned clockwise about -Z. A direction 30°
                // above gives 330°, so the last branch turns 30° about +Z.
                double tempA = normal.AngleOnPlaneTo(XYZ.BasisX, XYZ.BasisZ);
                if (tempA < Math.PI / 2)
                {
                    rotateAngle = tempA;
                }
                else if (tempA < Math.PI)
                {
                    rotateAngle = Math.PI - tempA;
                    rotLine = Line.CreateUnbound(basePt, XYZ.BasisZ);
                }
                else if (tempA < Math.PI * 1.5)
                {
                    rotateAngle = tempA - Math.PI;
                }
                else
                {
                    rotateAngle = Math.PI * 2 - tempA;
                    rotLine = Line.CreateUnbound(basePt, XYZ.BasisZ);
                }
            }
            // Horizontal segments keep the symbol as placed; the angle computed above is not
            // applied.
            if (normal.IsAlmostEqualTo(XYZ.BasisX, 0.01) || normal.IsAlmostEqualTo(-XYZ.BasisX, 0.01))
            {
                return;
            }
            ElementTransformUtils.RotateElement(uiDocument.Document, BTGHSBZJ.Id, rotLine, rotateAngle);
        }

        /// <summary>
        /// 标记层高
        /// </summary>
        /// <param name="BeginPt_y"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool MarkLevel(double BeginPt_y)
        {
            // Collects every drawn fitting point so the marks can be placed right of the drawing's
            // rightmost point.
            List<XYZ> pts = new List<XYZ>();
            for (int i = 0; i < pipeLines.Count; i++)
            {
                pts.AddRange(pipeLines[i].Fitts.Select(x=>x.DrawPt));
            }

            // 1640.41994750656 / 1000 is 500 mm in feet (1.6404 ft). The reference point therefore
            // sits 500 mm right of the rightmost drawn point, at the given Y.
            XYZ referencePt = new XYZ(pts.OrderBy(x => x.X).Last().X + 1640.41994750656 / 1000, BeginPt_y, 0);

            //获取项目中所有层高
            List<Level> lvList = IsometricDrawingTools.GetDocAllLevelList(uiDocument.Document);
            // With no levels in the project nothing is drawn, and the method still returns true.
            if (lvList.Count>0)
            {
                List<XYZ> Markpts = new List<XYZ>();
                for (int i = 0; i < pipeLines.Count; i++)
                {
                    // The pipes' model ends: drawn points lie in the view plane, where Z is 0.
                    Line pipeLine = IsometricDrawingTools.GetPipeElementLine(pipeLines[i].RepresentElement);
                    Markpts.Add(pipeLine.GetEndPoint(0));
                    Markpts.Add(pipeLine.GetEndPoint(1));
                }
                // Highest and lowest model Z among all pipe ends.
                double referencePt_z_max = Markpts.OrderBy(x => x.Z).Last().Z;
                double referencePt_z_min = Markpts.OrderBy(x => x.Z).First().Z;

                // These picks assume lvList is ordered by ascending elevation. level_max is the
                // highest level below the top point and level_min the highest level at or below
                // the low point, so the levels the pipes span are marked.
                Level level_max = lvList.Where(x => x.Elevation < referencePt_z_max).LastOrDefault();
                // When no level lies below the top point, the first level in the list is used
                // instead.
                if (level_max == null)
                {
                    level_max = lvList.First();
                }

                Level level_min = lvList.Where(x => x.Elevation <= referencePt_z_min).LastOrDefault();
                if (level_min == null)
                {
                    level_min = lvList.First();
                }

                // Keeps the levels between the two picks, inclusive. For levels at 0, 10 and 20 ft
                // with pipe ends at 3 and 25 ft, level_max is 20 and level_min is 0, so all three
                // are marked.
                List<Level> lvList_LevelMark = new List<Level>();
                foreach (var item in lvList)
                {
                    if (item.Elevation >= level_min.Elevation && item.Elevation <= level_max.Elevation)
                    {
                        lvList_LevelMark.Add(item);
                    }
                }

                using (Transaction t = new Transaction(uiDocument.Document, "层高标记"))
                {
                    t.Start();
                    // If the symbol family cannot be obtained, no marks are made but the
                    // transaction still commits.
                    AnnotationSymbolType familySymbol = LoadAnnotationSymbolType(uiDocument.Document, "HY-层高标记", "");
                    if (familySymbol != null)
                    {
                        if (lvList_LevelMark.Count > 0)
                        {
                            // The first kept level is the zero for vertical placement; every other
                            // mark is offset from it.
                            double temp_level_ele = lvList_LevelMark[0].Elevation;
                            WelviVio.HVAC.CommonFont font = userSetting.GetFontSetting();
                            // The Z component scales an elevation difference in feet into a
                            // drawing Y offset.
                            XYZ AreaView = drawingForm.GetSetXYZAxisScale();
                            // Two extra steps are reserved beyond one per level.
                            progressForm.SetMaxValue(lvList_LevelMark.Count + 2);
                            progressForm.Text = "标注层高";
                            for (int j = 0; j < lvList_LevelMark.Count; j++)
                            {
                                double level_ele = lvList_LevelMark[j].Elevation;
                                // Elevation in feet shown in metres to three decimals; for example
                                // 9.84252 ft gives "3.000".
                                string levelstr = (level_ele * 0.3048).ToString("0.000");
                                //Create DetailCurve
                                XYZ pt1 = new XYZ(referencePt.X, referencePt.Y + (level_ele - temp_level_ele) * AreaView.Z, referencePt.Z);
                                XYZ pt2 = new XYZ(referencePt.X + 1640.41994750656 / 1000, referencePt.Y + (level_ele - temp_level_ele) * AreaView.Z, referencePt.Z);
                                Line line = Line.CreateBound(pt1, pt2);
                                uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, line);

                                // The symbol is placed at the line's right end.
                                AnnotationSymbol item = uiDocument.Document.Create.NewFamilyInstance(
                                    pt2, familySymbol, uiDocument.ActiveView) as AnnotationSymbol;
                                Parameter parameter = item.GetParameter(RevitParameterLibrary.En_FloorHeight_CN);
                                if (parameter != null)
                                {
                                    parameter.Set(levelstr);
                                }
                                parameter = item.GetParameter(RevitParameterLibrary.En_StandardText_Char_CN);
                                if (parameter != null)
                                {
                                    // The text width is measured with fixed height 3 and width
                                    // ratio 0.7 rather than the user's font size. Then 8.4 is
                                    // added and the sum is divided by 304.8 to give the value
                                    // stored on the symbol.
                                    double length_Inch = StringTools.CalFontWidthAndHeight(levelstr, font.Font, 3,
                                        0.7, RevitVersion.Version)[0];
                                    double length_Ft = (length_Inch + 8.4) / 304.8;
                                    parameter.Set(length_Ft);
                                }

                                parameter = item.GetParameter(RevitParameterLibrary.En_StandardText_Num);

                                if (parameter != null)
                                {
                                    parameter.Set(lvList_LevelMark[j].Name);
                                }

                                progressForm.RefreshProgressBar();
                                // Returning here leaves the transaction uncommitted, so Revit
                                // rolls back every mark made so far when it is disposed.
                                if (progressForm.m_stopTag)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    // Regenerates before commit so the new instances and parameter values are
                    // resolved in the model.
                    uiDocument.Document.Regenerate();
                    t.Commit();
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool MarkStandardPipe()
        {
            // The resolved wording is passed to every mark-string lookup below.
            string standardParms = ResolvePipeWord(uiDocument.Document);
            using (Transaction t = new Transaction(uiDocument.Document, "标注管道注释"))
            {
                t.Start();
                //获取族文字类型
                AnnotationSymbolType familySymbol = IsometricDrawingTools.GetFamilySymbolByFamilyAndSymbolName(
                    "HY-轴测图立管处管径标注", "", uiDocument.Document);
                List<Level> lvList = IsometricDrawingTools.GetDocAllLevelList(uiDocument.Document);
                Dictionary<string, List<DrawPipeLineData>> MarkDics = new Dictionary<string, List<DrawPipeLineData>>();
                for (int i = 0; i < pipeLines.Count; i++)
                {
                    Pipe p = pipeLines[i].RepresentElement as Pipe;
                    // Only riser pipes are annotated here.
                    if (!IsometricDrawingTools.CheckPipeIsRisePipe(p))
                        continue;
                    string MarkString = IsometricDrawingTools.GetStandardPipeMarkString(
                        pipeLines[i].RepresentElement, standardParms);
                    // Pipes whose mark text resolves to empty are skipped.
                    if (string.IsNullOrEmpty(MarkString))
                        continue;

                    //静态立管的移位线为详图线,获取详图线信息
                    List<DetailCurve> detailCurves =
                        detailLines.Find(x => x.PipeLineData.RepresentElement.Id == p.Id).
                        DrawDetailLineList.Where(x => x.GetType() == typeof(DetailCurve)).ToList();
                    // Pipes with offset detail curves get a leadered mark at both ends of each
                    // curve. Others are grouped by identical mark text, so each group gets one
                    // mark.
                    if (detailCurves != null && detailCurves.Count > 0)//标立管
                    {
                        for (int k = 0; k < detailCurves.Count; k++)
                        {
                            Line line = IsometricDrawingTools.GetDetailCurveLine(detailCurves[k]);
                            MarkStandardPipe(familySymbol, line.GetEndPoint(0), MarkString);
                            MarkStandardPipe(familySymbol, line.GetEndPoint(1), MarkString);
                        }
                    }
                    else//标横管
                    {
                        if (MarkDics.ContainsKey(MarkString))
                        {
                            MarkDics[MarkString].Add(pipeLines[i]);
                        }
                        else
                        {
                            MarkDics.Add(MarkString, new List<DrawPipeLineData>() { pipeLines[i] });
                        }
                    }
                }
                // The progress bar counts groups, plus two extra steps.
                progressForm.SetMaxValue(MarkDics.Count + 2);
                progressForm.Text = "标注管径";
                foreach (var item in MarkDics)
                {
                    string MarkText = item.Key;
                    // Within a group, the mark goes on the shortest pipe.
                    DrawPipeLineData LayOnLine = item.Value.OrderBy(x => x.PipeLength).First();
                    IsometricDetailLine layOnIDL = detailLines.Find(x => x.PipeLineData.RepresentElement.Id == LayOnLine.RepresentElement.Id);
                    XYZ MarkPoint_temp = null;
                    Line LayOnLine_temp = IsometricDrawingTools.GetPipeElementLine(LayOnLine.RepresentElement);
                    XYZ pipeConPt_1 = LayOnLine_temp.GetEndPoint(0);
                    XYZ pipeConPt_2 = LayOnLine_temp.GetEndPoint(1);
                    // Orders the model ends so pipeConPt_1 is the lower one.
                    if (pipeConPt_1.Z > pipeConPt_2.Z)
                    {
                        XYZ temp = pipeConPt_1;
                        pipeConPt_1 = pipeConPt_2;
                        pipeConPt_2 = temp;
                    }

                    XYZ firsPt = LayOnLine.Fitts.First().DrawPt;
                    XYZ lastPt = LayOnLine.Fitts.Last().DrawPt;
                    // Orders the drawn ends so firsPt has the larger Y and lastPt the smaller.
                    if (lastPt.Y > firsPt.Y)
                    {
                        XYZ temp = lastPt;
                        lastPt = firsPt;
                        firsPt = temp;
                    }
                    // Finds the highest level strictly below the pipe's low end. If none exists,
                    // the first level is used.
                    Level markLevel = lvList.Where(x => x.Elevation < pipeConPt_1.Z).OrderBy(x => x.Elevation).LastOrDefault();
                    if (markLevel == null)
                    {
                        markLevel = lvList.First();
                    }
                    // The target is 1200 mm above that level, on the pipe.
                    double markPt_Z = markLevel.Elevation + 1200 / 304.8;
                    // When the target height lies on the pipe, its drawn position is interpolated.
                    // For example, with ends at 0 and 10 ft, a target of 3.937 ft gives f3 ≈
                    // 0.394, which is about 39% of the way from lastPt toward firsPt.
                    if (markPt_Z >= pipeConPt_1.Z && pipeConPt_2.Z > markPt_Z)
                    {
                        double f3 = (markPt_Z - pipeConPt_1.Z) / (pipeConPt_2.Z - pipeConPt_1.Z);
                        XYZ vector1 = lastPt + (firsPt - lastPt) * f3;
                        MarkPoint_temp = vector1;
                    }
                    else
                    {
                        // The fallback point is one third of the way up from the lower drawn end.
                        XYZ vector1 = lastPt + (firsPt - lastPt) / 3;
                        // Tries the first level in list order below the low end and repeats the
                        // interpolation with it.
                        Level lv = lvList.Where(x => x.Elevation < pipeConPt_1.Z).FirstOrNull();
                        if (lv != null)
                        {
                            markPt_Z = lv.Elevation + 1200 / 304.8;
                            if (markPt_Z >= pipeConPt_1.Z && pipeConPt_2.Z > markPt_Z)
                            {
                                double f4 = (markPt_Z - pipeConPt_1.Z) / (pipeConPt_2.Z - pipeConPt_1.Z);
                                XYZ vector2 = lastPt + (firsPt - lastPt) * f4;
                                MarkPoint_temp = vector2;
                            }
                        }
                        // Of the interpolated and fallback points, the one with smaller Y is kept.
                        MarkPoint_temp = MarkPoint_temp == null ? vector1 :
                            (MarkPoint_temp.Y < vector1.Y ? MarkPoint_temp : vector1);
                    }

                    // Snaps the point onto this pipe's drawn detail lines before marking.
                    MarkPoint_temp = FindClosestPointOnDetail(layOnIDL.DrawDetailLineList, MarkPoint_temp);
                    MarkStandardPipe(familySymbol, MarkPoint_temp, MarkText);

                    progressForm.RefreshProgressBar();
                    if (progressForm.m_stopTag)
                    {
                        return false;
                    }
                }

                // All group marks are committed together once the loop finishes without being
                // stopped.
                t.Commit();
            }

            return true;
        }

        /// <summary>
        /// 套入标注坐标在标注移位线上
        /// </summary>
        /// <param name="DrawDetailLineList"></param>
        /// <param name="markPt"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private XYZ FindClosestPointOnDetail(List<DetailCurve> DrawDetailLineList, XYZ markPt)
        {
            // Returns the point unchanged if it lies on any detail line within 0.00001 ft.
            // Otherwise it returns the nearest endpoint of those lines, not the nearest point
            // along them. An empty list makes First throw.
            List<Line> lines = DrawDetailLineList.Select(x => IsometricDrawingTools.GetDetailCurveLine(x)).ToList();
            if (lines.Any(x => x.Distance(markPt) < 0.00001))
            {
                return markPt;
            }
            List<XYZ> endPt = new List<XYZ>();
            for (int k = 0; k < lines.Count; k++)
            {
                endPt.Add(lines[k].GetEndPoint(0));
                endPt.Add(lines[k].GetEndPoint(1));
            }
            return endPt.OrderBy(d => d.DistanceTo(markPt)).First();
        }


        /// <summary>
        /// Places the symbol 700 mm diagonally up-right of the point on the pipe. It then adds a
        /// leader that runs back to that point, with its elbow 2 mm left of the symbol.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkStandardPipe(AnnotationSymbolType symbolType, XYZ OnlinePt, string MarkTxt)
        {
            //创建带引线标记 "HY-轴测图立管处管径标注"
            XYZ layoffNoraml = new XYZ(1, 1, 0).Normalize();
            // 700 mm along the unit (1,1,0) diagonal is 2.2966 ft, which is about 1.624 ft in each
            // of X and Y.
            XYZ basePt = OnlinePt.Add(layoffNoraml * 700 / 304.8);
            XYZ elbowPt = basePt.Add(-XYZ.BasisX * 2 / 304.8);
            AnnotationSymbol item = uiDocument.Document.Create.NewFamilyInstance(basePt, symbolType, uiDocument.Document.ActiveView) as AnnotationSymbol;
            item.GetParameter(RevitParameterLibrary.En_MarkText).Set(MarkTxt);

            //计算文字长度
            WelviVio.HVAC.CommonFont font = userSetting.GetFontSetting();
            // Measures the text with the user's font height and width ratio and stores the width
            // in feet on the symbol.
            double MarkLength = StringTools.CalFontWidthAndHeight(MarkTxt
                , font.Font, font.FontHeight, font.FontGWRotia, RevitVersion.Version)[0] / 304.8;
            item.GetParameter(RevitParameterLibrary.En_StandardText_Char_CN).Set(MarkLength);

            // Only the newly added leader, the last one, is positioned.
            item.addLeader();
            Leader leader = item.GetLeaders().Last();
            leader.End = OnlinePt;
            leader.Elbow = elbowPt;
        }

        /// <summary>
        /// 获取符合标注形式管径的标识
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DrawPipeLineData> GetLongestPipes()
        {
            // Returns every pipe whose length equals the longest.
            List<DrawPipeLineData> result = new List<DrawPipeLineData>();
            //将所有线排序
            pipeLines = pipeLines.OrderByDescending(x => x.PipeLength).ToList();
            double FirstLength = pipeLines.First().PipeLength;
            result.Add(pipeLines.First());
            //随后的,只要长度等于最长线段，都需要进行标记
            for (int i = 1; i < pipeLines.Count; i++)
            {
                // Because the list is sorted descending, ">=" here matches only equal lengths. The
                // loop stops at the first shorter pipe; for example, lengths 10, 10 and 8 return
                // two pipes.
                if (pipeLines[i].PipeLength >= FirstLength)
                {
                    result.Add(pipeLines[i]);
                }
                else
                {
                    break;
                }
            }
            return result;
        }
    }
}
