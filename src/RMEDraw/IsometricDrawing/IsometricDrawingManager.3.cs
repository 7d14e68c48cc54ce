/*
 * Edits an isometric drawing made of detail curves in the active view. One routine splits a drawn
 * pipe line at a picked point, draws a branch, and shifts everything beyond the split by an offset
 * the user picks. Another breaks drawn lines with a gap around each crossing. The reroute command
 * goes from picking, through two jigs, to walking model connectors from the fitting on the moved
 * side, so that every pipe and fitting drawn there moves together; the affected detail curves are
 * then rebuilt in one transaction. Fitting draw points change in memory, while detail curves are
 * created and deleted only inside transactions, keeping each line's DrawDetailLineList in step
 * with the document. Gap lengths are 60/304.8, that is 60 mm in Revit's internal feet.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using BranchRouting;
using BranchStub;
using WelviVio.Controls;
using WelviVio.Revit;
using ProgressBarForm = WelviVio.ProgressBar.ProgressBarForm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// 表示等轴图管理器类。
    /// </summary>
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// 绘制等轴图支管。
        /// </summary>
        /// <param name="bHead">是否为起始端绘制。</param>
        private void PickLineAndReroute(bool bHead)
        {
            string str2 = bHead ? GuidStringDictionary.GetString(707) : GuidStringDictionary.GetString(695);
            // A cancelled pick here is outside the try blocks below, so its
            // OperationCanceledException propagates to the caller.
            var referenceline = uiDocument.Selection.PickObject(ObjectType.Element, new IsometricDrawLineFilter(bHead), str2);
            // Finds the drawing line that owns the picked curve, then that curve within the line's
            // list.
            var basedetailline = detailLines.Find(i => i.IsMineDrawDetailLine(referenceline.ElementId));
            var basedetailpt = basedetailline.DrawDetailLineList.Find(i => i.Id == referenceline.ElementId);
            var baseline = basedetailpt.GeometryCurve as Line;
            var realdtpt = referenceline.GlobalPoint;
            // Moves the cursor point onto the picked curve, so the new segments start exactly on
            // it.
            realdtpt = baseline.Project(realdtpt).XYZPoint;
            // A split on an end of the curve would give a zero-length piece, so the command stops
            // with a message instead.
            if (IsometricDrawingTools.CheckPointIsInDetailCurveEndPoint(basedetailpt, realdtpt))
            {
                HYMessageBox.Show(GuidStringDictionary.GetString(735));
                return;
            }
            XYZ endpt = new XYZ();
            try
            {
                // The jig starts at the split point with the curve's unit direction; what is kept
                // is the chosen StubDirection, not a point, and a null pick leaves everything
                // unchanged.
                using (var dialog = new BranchStubJig(uiDocument, realdtpt, baseline.Direction.Normalize()))
                {
                    if (dialog.PickEndPoint(GuidStringDictionary.GetString(765)) == null) return;
                    endpt = dialog.StubDirection;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return;
            }
            catch (Exception exc)
            {
                HYMessageBox.Show(exc.Message + GuidStringDictionary.GetString(681) + exc.StackTrace);
                return;
            }
            // From later use, otherpt1 is the end of the picked curve that gets offset and
            // otherpt2 the end that stays in place.
            GetOrientedEndPoints(baseline, endpt, out XYZ otherpt1, out XYZ otherpt2);
            // The line's remaining curves, ordered by GetSequenceDCLIst starting from otherpt1;
            // all of them are moved with the branch later.
            var dtlt = IsometricDrawingTools.GetSequenceDCLIst(basedetailline.DrawDetailLineList.Where(i => i.Id != basedetailpt.Id).ToList(), otherpt1);
            var pipedata = basedetailline.PipeLineData;
            DrawFittData headfittdata = null, tailfittdata = null;
            // The head fitting is the end fitting on the otherpt1 side. With curves beyond the
            // picked one, the first fitting is head if its draw point lies on an end of any of
            // them; with none, it is head if it lies within 0.01 of otherpt1. For example, a
            // single-curve line whose first fitting sits at otherpt1 makes that fitting head and
            // the last one tail.
            var repairpt = pipedata.Fitts.First().DrawPt;
            if (dtlt.Count > 0)
            {
                if (dtlt.Any(i => IsometricDrawingTools.CheckPointIsInDetailCurveEndPoint(i, repairpt)))
                {
                    headfittdata = pipedata.Fitts.First();
                    tailfittdata = pipedata.Fitts.Last();
                }
                else
                {
                    headfittdata = pipedata.Fitts.Last();
                    tailfittdata = pipedata.Fitts.First();
                }
            }
            else
            {
                if (repairpt.IsAlmostEqualTo(otherpt1, 0.01))
                {
                    headfittdata = pipedata.Fitts.First();
                    tailfittdata = pipedata.Fitts.Last();
                }
                else
                {
                    headfittdata = pipedata.Fitts.Last();
                    tailfittdata = pipedata.Fitts.First();
                }
            }

            // The walk starts at the head fitting's element and never passes through this line's
            // own pipe; if the head fitting has no element, the list stays empty and only this
            // line's curves move.
            var telines = new List<Element>();
            if (headfittdata.RepresentElement != null)
                CollectConnectedElements(pipedata.RepresentElement as Pipe, headfittdata.RepresentElement, tailfittdata.RepresentElement, ref telines);
            // A null list means the walk reached the tail fitting by another path, so the elements
            // beyond the head cannot be separated from the tail side; the command stops with a
            // message.
            if (telines == null)
            {
                HYMessageBox.Show(GuidStringDictionary.GetString(769));
                return;
            }


            var isolines = new List<IsometricDetailLine>();
            var iso_elines = new List<DetailCurve>();
            // Only pipes that have their own drawing line contribute curves; those curves plus
            // dtlt form the set handed to the route jig.
            for (var i = 0; i < telines.Count; i++)
            {
                if (telines[i] is Pipe)
                {
                    var isoline = detailLines.Find(l => l.PipeLineData.RepresentElement?.Id == telines[i].Id);
                    if (isoline != null)
                    {
                        isolines.Add(isoline);
                        iso_elines.AddRange(isoline.DrawDetailLineList);
                    }
                }
            }
            iso_elines.AddRange(dtlt);
            var Moveoffset = new XYZ();
            XYZ checkpt = null;
            try
            {
                // A head reroute passes no stub direction to the jig; a tail reroute passes the
                // direction chosen above.
                using (var dialog2 = new BranchRouteJig(uiDocument, iso_elines, bHead ? null : endpt, realdtpt, otherpt1))
                {
                    checkpt = dialog2.PickEndPoint(GuidStringDictionary.GetString(777));
                    if (checkpt == null) return;
                    // The offset is measured from the branch origin to the checked point; a
                    // cancelled or failed pick leaves the drawing as it was.
                    Moveoffset = checkpt - realdtpt;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return;
            }
            catch (Exception)
            {
                // Any other jig failure also ends the command quietly, before any draw point or
                // curve has changed.
                return;
            }

            // Fitting draw points are plain data, so they are shifted here, before the transaction
            // that rebuilds the curves.
            var allfiitt = new List<DrawFittData>();
            for (var i = 0; i < isolines.Count; i++)
            {
                allfiitt.AddRange(isolines[i].PipeLineData.Fitts);
            }
            for (var i = 0; i < allfiitt.Count; i++)
            {
                allfiitt[i].DrawPt += Moveoffset;
            }
            headfittdata.DrawPt += Moveoffset;
            // Elements reached by the walk that are not pipes and not fittings of a moved line or
            // of this line are looked up in the shared fittings list; every entry for the same
            // element is moved.
            for (var i = 0; i < telines.Count; i++)
            {
                if (!(telines[i] is Pipe) && !allfiitt.Any(j => j.RepresentElement.Id == telines[i].Id) && !pipedata.Fitts.Any(j => j.RepresentElement.Id == telines[i].Id))
                {
                    List<DrawFittData> fitts = fittings.Where(j => j.RepresentElement.Id == telines[i].Id)?.ToList();
                    if (fitts != null && fitts.Count != 0)
                    {
                        for (var j = 0; j < fitts.Count; j++)
                        {
                            fitts[j].DrawPt += Moveoffset;
                        }
                    }
                }
            }


            // One transaction commits the split, the new branch and all shifted curves together.
            using (Transaction transaction = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(673)))
            {
                transaction.Start();
                // The picked curve becomes three pieces. Example: the curve runs from otherpt2
                // (0,0,0) to otherpt1 (10,0,0), the split is at (4,0,0) and checkpt is (4,3,0), so
                // the offset is (0,3,0). This gives (4,0,0)-(0,0,0), (4,3,0)-(10,3,0), and a
                // default-styled branch (4,0,0)-(4,3,0).
                if (bHead)
                {
                    var line1 = Line.CreateBound(realdtpt, otherpt2);
                    basedetailline.AddDetailLine(uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, line1));
                    var detl = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, Line.CreateBound(checkpt, otherpt1 + Moveoffset));
                    basedetailline.AddDetailLine(detl);
                    var line2 = Line.CreateBound(realdtpt, checkpt);
                    var MDCL2 = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, line2);
                    MDCL2.LineStyle = GetDefaultLineStyle(MDCL2);
                    basedetailline.AddDetailLine(MDCL2);
                    basedetailline.DrawDetailLineList.Remove(basedetailpt);
                    uiDocument.Document.DeleteElement(basedetailpt);
                }
                else
                {
                    // For a tail reroute the picked curve is replaced by one curve from the fixed
                    // end to the shifted otherpt1, so the line bends to meet the moved side
                    // instead of gaining a branch.
                    var line1 = Line.CreateBound(otherpt2, otherpt1 + Moveoffset);
                    basedetailline.DrawDetailLineList.Remove(basedetailpt);
                    uiDocument.Document.DeleteElement(basedetailpt);
                    basedetailline.DrawDetailLineList.Add(uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, line1));
                }

                // nll is reused across lines; this works because AddRange copies its items into
                // the line's list before the next Clear.
                var nll = new List<DetailCurve>();
                //后续直段处理
                for (var i = 0; i < isolines.Count; i++)
                {
                    // Each moved pipe line's curves are recreated at the offset and the old
                    // elements deleted, rebuilding the list in place so the line object itself is
                    // kept.
                    var dtsatg = isolines[i];
                    nll.Clear();
                    for (var j = 0; j < dtsatg.DrawDetailLineList.Count; j++)
                    {
                        nll.Add(CopyDetailCurveWithOffset(dtsatg.DrawDetailLineList[j], Moveoffset));
                        uiDocument.Document.DeleteElement(dtsatg.DrawDetailLineList[j]);
                    }
                    dtsatg.DrawDetailLineList.Clear();
                    dtsatg.DrawDetailLineList.AddRange(nll);
                }
                //支管大段处理
                if (dtlt.Count > 0)
                {
                    // The line's own curves beyond the picked one move by the same offset as the
                    // branch.
                    nll.Clear();
                    for (var i = 0; i < dtlt.Count; i++)
                    {
                        nll.Add(CopyDetailCurveWithOffset(dtlt[i], Moveoffset));
                        basedetailline.DrawDetailLineList.Remove(dtlt[i]);
                        uiDocument.Document.DeleteElement(dtlt[i]);
                    }
                    basedetailline.DrawDetailLineList.AddRange(nll);
                }
                uiDocument.Document.Regenerate();
                transaction.Commit();
            }

        }

        /// <summary>
        /// Creates a translated copy in the active view with the same line style and leaves the
        /// original for the caller to delete. It must run inside an open transaction, and it reads
        /// the geometry as a Line, so only straight curves are handled.
        /// </summary>
        private DetailCurve CopyDetailCurveWithOffset(DetailCurve dtsd, XYZ Moveoffset)
        {
            var linestyle = dtsd.LineStyle;
            var geoline = (dtsd.GeometryCurve as Line);
            var line2 = Line.CreateBound(geoline.GetEndPoint(0) + Moveoffset, geoline.GetEndPoint(1) + Moveoffset);
            var dtnew = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, line2);
            dtnew.LineStyle = linestyle;
            return dtnew;
        }

        /// <summary>
        /// Depth-first walk over model connectors, visiting connectors in Id order and never
        /// entering spipe. It adds each newly reached element and recurses from it. Reaching E2
        /// instead sets the shared list to null, which the caller reads as the two ends being
        /// joined around the pipe. E1 is not seeded into the list, so it is added when a neighbour
        /// connects back to it.
        /// </summary>
        private void CollectConnectedElements(Pipe spipe, Element E1, Element E2, ref List<Element> elements)
        {
            if (elements == null)
            {
                return;
            }
            var allconnectors = new List<Connector>() ;
            if (E1 is Pipe)
            {
                allconnectors = HYRevitTools.GetPipeALLConnector(E1 as Pipe).OrderBy(i => i.Id).ToList();
            }
            if (E1 is FamilyInstance)
            {
                allconnectors = HYRevitTools.GetElementAllConnector(E1).OrderBy(i => i.Id).ToList();
            }

            // A null E1 matches neither type test, so the connector list is already empty when
            // this return is reached.
            if (E1 == null)
            {
                return;
            }
            for (var i = 0; i < allconnectors.Count; i++)
            {
                var tp1 = allconnectors[i];
                if (tp1.IsConnected)
                {
                    var tpnew = HYRevitTools.GetConnectConnector(tp1);
                    if (tpnew != null)
                    {
                        var enew = tpnew.Owner;

                        if (enew.Id != spipe.Id && (E2 == null || E2.Id != enew.Id))
                        {
                            // A deeper call may already have nulled the list; this ends the walk
                            // at the next connected neighbour.
                            if (elements == null)
                            {
                                return;
                            }
                            if (!elements.Any(j => j.Id == enew.Id))
                            {
                                elements.Add(enew);
                                CollectConnectedElements(spipe, enew, E2, ref elements);
                            }
                        }
                        else if (enew.Id != spipe.Id)
                        {
                            // The neighbour is E2 itself, reached without going through spipe.
                            elements = null;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新等轴图绘制。
        /// </summary>
        private void DeleteDraftingView()
        {
            // Switches back to the original view first, so the drafting view is not the active one
            // when it is deleted.
            ActivateView(activeView);
            if (draftingView != null)
            {
                using (Transaction transaction = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(775)))
                {
                    transaction.Start();
                    uiDocument.Document.DeleteElement(draftingView);
                    transaction.Commit();
                }
            }
            // The field is cleared even when there was nothing to delete.
            draftingView = null;
        }

        /// <summary>
        /// 批量更新等轴图绘制。
        /// </summary>
        /// <returns>返回是否成功更新。</returns>
        private bool ProcessAllLines()
        {
            progressForm.SetMaxValue(detailLines.Count + 2);
            progressForm.Text = GuidStringDictionary.GetString(807);
            for (var i = 0; i < detailLines.Count; i++)
            {
                var detailLine = detailLines[i];
                BreakCrossingLines(detailLine);
                progressForm.RefreshProgressBar();
                // Lines processed before a stop keep their gaps, since each BreakCrossingLines
                // call commits its own transaction.
                if (progressForm.m_stopTag)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 管道碰撞避让。
        /// </summary>
        /// <param name="detailLine">等轴图对象。</param>
        private void BreakCrossingLines(IsometricDetailLine detailLine)
        {
            var detailLinelist = detailLine.GetFullLineDetailList();

            // Crossings for every curve are gathered before the transaction, so the list being
            // iterated is not changed while it is read.
            var collisionlist = new Dictionary<DetailCurve, List<CrossTargetData>>();
            for (var i = 0; i < detailLinelist.Count; i++)
            {
                var detail = detailLinelist[i];
                var line = IsometricDrawingTools.GetDetailCurveLine(detail);
                var items = IsometricDrawingTools.GetHaveCrossPipeDataList(detailLines, detailLine, line);
                items = items.Where(c => IsometricDrawingTools.IsSameLine(line, c.CrossLin)).ToList();
                if (items.Count > 0)
                {
                    collisionlist.Add(detail, items);
                }
            }
            if (collisionlist.Count > 0)
            {
                var linelist = new List<Line>();
                foreach (var kvp in collisionlist)
                {
                    linelist.AddRange(BuildGapSegments(kvp.Key, kvp.Value));
                }
                // Replacement segments are created before the originals are deleted. A curve whose
                // segment list is empty is deleted with no replacement.
                using (Transaction transaction = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(775)))
                {
                    transaction.Start();
                    for (var i = 0; i < linelist.Count; i++)
                    {
                        var detaile = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, linelist[i]);
                        detailLine.AddDetailLine(detaile);
                    }
                    foreach (KeyValuePair<DetailCurve, List<CrossTargetData>> kvp in collisionlist)
                    {
                        uiDocument.Document.DeleteElement(kvp.Key);
                        detailLine.DrawDetailLineList.Remove(kvp.Key);
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Splits a curve into pieces that leave a gap of 60/304.8 on each side of every crossing.
        /// Example: a curve from 0 to 1 ft with one crossing at 0.5 gives a piece from 0 to about
        /// 0.303 and one from about 0.697 to 1.
        /// </summary>
        private List<Line> BuildGapSegments(DetailCurve detail, List<CrossTargetData> targetDatas)
        {
            var lines = new List<Line>();
            var lintrel = IsometricDrawingTools.GetDetailCurveLine(detail);
            // 0.19685039370078738 equals 60/304.8, the half-gap; a curve no longer than it yields
            // no pieces.
            if (lintrel.Length > 0.19685039370078738)
            {
                var firstpt = lintrel.GetEndPoint(0);
                var endpt = lintrel.GetEndPoint(1);
                var norpt = (endpt - firstpt).Normalize();
                // Crossings are visited from the start point outward, so each gap begins where the
                // previous one ended.
                var ptlist = targetDatas.OrderBy(i => firstpt.DistanceTo(i.CrossPt)).Select(j => j.CrossPt).ToList();
                var linpt = firstpt;
                for (var i = 0; i < ptlist.Count; i++)
                {
                    var pt1 = ptlist[i];
                    if (linpt.DistanceTo(firstpt) >= endpt.DistanceTo(firstpt))
                    {
                        break;
                    }
                    var distinc = linpt.DistanceTo(pt1) - 0.19685039370078738;
                    // A leading piece is drawn only when more than 0.003 of it would remain before
                    // the gap.
                    if (distinc > 0.003)
                    {
                        var pt2 = pt1.Add(-norpt * (60 / 304.8));
                        lines.Add(Line.CreateBound(linpt, pt2));
                    }
                    // A crossing within the half-gap of the end leaves no trailing piece.
                    if (pt1.DistanceTo(endpt) - 0.19685039370078738 <= 0.003)
                    {
                        break;
                    }
                    linpt = pt1.Add(norpt * (60 / 304.8));
                    // The trailing piece to the end point is added only after the last crossing.
                    if (i == ptlist.Count - 1)
                    {
                        lines.Add(Line.CreateBound(linpt, endpt));
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// 判别管件交叉。便于连续多个管件自动交叉处理
        /// </summary>
        /// <param name="targetData">目标交叉数据。</param>
        /// <param name="detailCurve">绘制详图线。</param>
        /// <param name="detailLine">当前绘制图构件。</param>
        /// <returns>返回当前交叉点是否位于下方。</returns>
        private bool IsCrossPointLower(CrossTargetData targetData, DetailCurve detailCurve, IsometricDetailLine detailLine)
        {
            // Maps the crossing to a three-D point on this curve and on the other line's curve.
            var curMainPoint = IsometricDrawingTools.GetCrossDrawPtInThreeXYZ(targetData.CrossPt, detailCurve, detailLine);
            var othMainPoint = IsometricDrawingTools.GetCrossDrawPtInThreeXYZ(targetData.CrossPt, targetData.CrossDC, targetData.CrossOtherIsoDetailData);

            // The current line counts as lower when its point is lower in Z or greater in Y, so a
            // greater Y alone is enough.
            if (curMainPoint.Z < othMainPoint.Z || curMainPoint.Y > othMainPoint.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 切断绘图构件。
        /// </summary>
        /// <param name="detailLine">等轴图对象。</param>
        /// <param name="detailCurve">绘制详图线。</param>
        /// <param name="targetPoint">目标交叉点。</param>
        private void TrimDetailCurveAt(IsometricDetailLine detailLine, DetailCurve detailCurve, XYZ targetPoint)
        {
            //计算切线点，进行绘制处理
            using (Transaction transaction = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(775)))
            {
                transaction.Start();
                var line = IsometricDrawingTools.GetDetailCurveLine(detailCurve);
                // 0.39370078740157477 is twice the half-gap; a curve this short or shorter is
                // deleted without pieces.
                if (line.Length > 0.39370078740157477)
                {
                    var ept1 = line.GetEndPoint(0);
                    var ept2 = line.GetEndPoint(1);
                    try
                    {
                        // Each side keeps a piece only if its end point is more than the half-gap
                        // plus 0.003 from the target; the piece runs from that end point to
                        // 60/304.8 short of the target.
                        if (ept1.DistanceTo(targetPoint) - 0.19685039370078738 > 0.003)
                        {
                            var nor = (ept1 - targetPoint).Normalize();
                            var pep = targetPoint.Add(nor * (60 / 304.8));
                            var detnew = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, Line.CreateBound(ept1, pep));
                            detailLine.AddDetailLine(detnew);
                        }
                        if (ept2.DistanceTo(targetPoint) - 0.19685039370078738 > 0.003)
                        {
                            var nor = (ept2 - targetPoint).Normalize();
                            var pep = targetPoint.Add(nor * (60 / 304.8));
                            var detnew = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, Line.CreateBound(ept2, pep));
                            detailLine.AddDetailLine(detnew);
                        }
                    }
                    catch (Exception)
                    {
                        //容错处理
                    }
                }
                // Errors while creating pieces are swallowed, so the original is still removed and
                // the transaction commits with whatever pieces were made.
                detailLine.DrawDetailLineList.Remove(detailCurve);
                uiDocument.Document.DeleteElement(detailCurve);
                transaction.Commit();
            }
        }
    }
}
