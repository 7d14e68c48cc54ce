/*
 * Previews moving a set of detail lines as the user drags a point in Revit, and returns the picked
 * end point. The constructor copies each detail curve's end points and dash style, and makes the
 * end of the move curve the jig's start point. While the cursor moves, Draw snaps it with
 * Projector and DrawLines shifts every copy by the start-to-cursor offset. Projector either
 * projects onto a fixed unbound line or snaps to the nearest of 72 directions spaced 5° apart.
 * PickEndPoint snaps the clicked point the same way, or builds the point from a typed length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using HYJig;
using WelviVio.Revit;
using RevitAuxiliaryTools.DrawJig;

namespace BranchRouting
{
    /// <summary>
    /// 与RDS系统下水工具添加排出管相关的线性jig
    /// </summary>
    class BranchRouteJig : RevitAuxiliaryTools.DrawJig.PELineJig
    {
        /// <summary>
        /// 提供画图功能的主UIDocument
        /// </summary>
        UIDocument m_uidoc;
        public UIDocument GetJigDocument() { return m_uidoc; }
        public void SetJigDocument(UIDocument o) { m_uidoc = o; }

        /// <summary>
        /// Copies of the detail curves to move, taken once in the constructor, so later edits to
        /// the curves do not show in the preview.
        /// </summary>
        private List<DetailLineSegment> m_prepareMoveLine = null;
        private XYZ m_moveLineDirection = null;
        /// <summary>
        /// Null when no fixed direction was passed; that case switches Projector to 5° snapping and
        /// DrawLines to a dashed rubber-band line.
        /// </summary>
        private Line m_directionLine;
        /// <summary>
        /// End points of the move curve, shifted with the other segments and drawn as a solid line
        /// in every preview.
        /// </summary>
        private XYZ m_moveCurveEnd;
        private XYZ m_moveCurveStart;
        /// <summary>
        /// Candidate unit directions in the XY plane, filled by InitPipeDirections and searched by
        /// ProjectOntoNearestDirection.
        /// </summary>
        private List<XYZ> m_pipeDirections;


        public BranchRouteJig(UIDocument o, List<DetailCurve> s, XYZ prepareMoveLineEndForStandpipeFlow,
            XYZ originEnd, XYZ originStart)
             : base(o)
        {
            m_pipeDirections = new List<XYZ>();
            m_moveLineDirection = prepareMoveLineEndForStandpipeFlow;
            // The move curve's end is the anchor from which every offset, snap line and typed
            // length is measured.
            base.StartPoint = originEnd;
            m_moveCurveEnd = originEnd;
            m_moveCurveStart = originStart;

            if (prepareMoveLineEndForStandpipeFlow != null)
            {
                // The unbound line runs both ways through the start point, so the projected cursor
                // can also land behind it along the given direction.
                m_directionLine = Line.CreateUnbound(base.StartPoint, m_moveLineDirection);
            }
            else
            {
                m_directionLine = null;
            }

            m_prepareMoveLine = new List<DetailLineSegment>();
            for (int i = 0; i < s.Count; i++)
            {
                // Each curve must have straight Line geometry; see DetailLineSegment.
                m_prepareMoveLine.Add(new DetailLineSegment(s[i]));
            }

            InitPipeDirections();
        }
        /// <summary>
        /// 线性初始化方向列表，按5°为步长初始化
        /// </summary>
        private void InitPipeDirections()
        {
            // Clearing first keeps the list at 72 entries if this runs again.
            m_pipeDirections.Clear();

            // Degrees 0 to 355 give 72 entries, each a unit vector in the XY plane; the four axis
            // cases are added exactly.
            for (double degree = 0; degree < 360; degree += 5)
            {
                if (degree == 0)
                {
                    m_pipeDirections.Add(XYZ.BasisX);
                }
                else if (degree < 90)
                {
                    // Example: degree 30 gives (1, tan 30°, 0), normalized to about (0.866, 0.5,
                    // 0), which is 30° from +X.
                    double radian = degree;
                    double tangent = Math.Tan((Math.PI / 180) * radian);
                    m_pipeDirections.Add(new XYZ(1, tangent, 0).Normalize());
                }
                else if (degree == 90)
                {
                    m_pipeDirections.Add(XYZ.BasisY);
                }
                else if (degree < 180)
                {
                    // Here the vector is (-1, tan(degree - 90)), so degree 120 points at 150° and
                    // degree 150 at 120°; each 5° step in the quadrant still appears once, and
                    // list order does not matter to the nearest-direction search.
                    double radian = degree - 90;
                    double tangent = Math.Tan((Math.PI / 180) * radian);
                    m_pipeDirections.Add(new XYZ(-1, tangent, 0).Normalize());
                }
                else if (degree == 180)
                {
                    m_pipeDirections.Add(-XYZ.BasisX);
                }
                else if (degree < 270)
                {
                    double radian = degree - 180;
                    double tangent = Math.Tan((Math.PI / 180) * radian);
                    m_pipeDirections.Add(new XYZ(-1, -tangent, 0).Normalize());
                }
                else if (degree == 270)
                {
                    m_pipeDirections.Add(-XYZ.BasisY);
                }
                else
                {
                    // Likewise (1, -tan(degree - 270)) sends degree 300 to 330°, so the fourth
                    // quadrant is also covered in reverse order.
                    double radian = degree - 270;
                    double tangent = Math.Tan((Math.PI / 180) * radian);
                    m_pipeDirections.Add(new XYZ(1, -tangent, 0).Normalize());
                }
            }
        }
        /// <summary>
        /// 查找最近的配置方向，并将当前点投影到该方向上。
        /// </summary>
        /// <param name="basePoint">基点</param>
        /// <param name="pCurrent">当前鼠标点</param>
        /// <returns>投影后的点</returns>
        public XYZ ProjectOntoNearestDirection(XYZ basePoint, XYZ pCurrent)
        {
            //解析得到，起点-》当前点的单位向量
            XYZ direction = (pCurrent - basePoint).Normalize();
            // AngleTo ranges from 0 to π, so the smallest angle picks the direction on the
            // cursor's side; on a tie OrderBy keeps the earlier entry. The cursor is then
            // projected onto an unbound line through StartPoint, not basePoint.
            XYZ dirClosest = m_pipeDirections
                .OrderBy(p => p.AngleTo(direction))
                .First();
            // 返回投影后的点
            return Line.CreateUnbound(StartPoint, dirClosest)
                .Project(pCurrent).XYZPoint;
        }


        public override void Draw(System.Windows.Forms.PaintEventArgs o)
        {

            // Nothing is drawn until the base jig has recorded a cursor position.
            if (m_ptCur.IsEmpty) return;
            if (o != null)
            {
                try
                {
                    XYZ pt = Client2Revit(m_ptCur);
                    // Replacing Z with the start point's elevation keeps the offset horizontal, so
                    // the moved lines stay at their own level.
                    XYZ ptRevit = new XYZ(pt.X, pt.Y, StartPoint.Z);

                    ptRevit = Projector(ptRevit);

                    XGraphics gicon = new XGraphics(o.Graphics, base.JigPen);

                    // Segments come back in Revit coordinates and are mapped back to client pixels
                    // one by one.
                    var lines = DrawLines(StartPoint, ptRevit);
                    for (int i = 0; i < lines.Count; i++)
                    {
                        var line = new XLine2D(
                            Revit2Client(lines[i].StartPoint),
                            Revit2Client(lines[i].EndPoint)
                            );
                        line.Draw(gicon);
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 根据原点和当前点，构造当前线 “跟随” 的点
        /// </summary>
        /// <param name="ptCurRevit"></param>
        /// <returns></returns>
        private XYZ Projector(XYZ ptCurRevit)
        {
            // With a fixed direction the cursor is projected onto that line. Otherwise it snaps to
            // the nearest 5° direction from the start point.
            if (m_directionLine == null)
            {
                return ProjectOntoNearestDirection(StartPoint, ptCurRevit);
            }
            else
            {
                return m_directionLine.Project(ptCurRevit).XYZPoint;
            }

        }

        /// <summary>
        /// 绘制线性列表，相同位置的线性拆分
        /// </summary>
        /// <param name="start">起始点</param>
        /// <param name="end">结束点</param>
        /// <returns></returns>
        private List<HYLine> DrawLines(XYZ start, XYZ end)
        {
            List<HYLine> lines = new List<HYLine>();
            // The same offset moves every segment. Example: start (0,0,0) and end (1,0,0) shift
            // each segment 1 foot along X.
            XYZ offset = end - start;
            for (int i = 0; i < m_prepareMoveLine.Count; i++)
            {
                {
                    var startPoint = m_prepareMoveLine[i].GetStartPoint() + offset;
                    var endPoint = m_prepareMoveLine[i].GetEndPoint2() + offset;

                    // Segments whose style was marked dashed are drawn as dash pieces instead of
                    // one line.
                    if (!m_prepareMoveLine[i].IsDashed())
                    {
                        lines.Add(new HYLine(startPoint, endPoint));
                    }
                    else
                    {
                        lines.AddRange(SplitIntoDashes(startPoint, endPoint));
                    }
                }
            }
            // The move curve is drawn from its end to its start and shifted like the rest.
            lines.Add(new HYLine(m_moveCurveEnd + offset, m_moveCurveStart + offset));
            // The rubber-band line from the anchor to the snapped cursor is dashed while snapping
            // freely and solid along a fixed direction.
            if (m_directionLine == null)
            {
                lines.AddRange(SplitIntoDashes(start, end));
            }
            else
            {
                lines.Add(new HYLine(start, end));
            }
            return lines;
        }
        /// <summary>
        /// 线性拆分
        /// </summary>
        /// <param name="StartPoint">起点</param>
        /// <param name="EndPoint">结束点</param>
        /// <returns></returns>
        private List<HYLine> SplitIntoDashes(XYZ StartPoint, XYZ EndPoint)
        {
            List<HYLine> hyLine = new List<HYLine>();
            double distance = StartPoint.DistanceTo(EndPoint);
            XYZ dt = (EndPoint - StartPoint).Normalize();
            // Revit lengths are in feet, so dividing by 304.8 converts millimetres. Each 270 mm
            // step holds a 200 mm dash and a 70 mm gap.
            double interval = 270 / 304.8;
            // A span shorter than one step is drawn as a single solid piece.
            if (distance < interval)
            {
                hyLine.Add(new HYLine(StartPoint, EndPoint));
            }
            else
            {
                //线性的间隔间距
                for (double i = 0; i < distance; i += interval)
                {
                    XYZ p1 = StartPoint.Add(dt * i);
                    XYZ p2 = p1.Add(dt * (200 / 304.8));
                    // The last dash is cut at the end point. Example: a 600 mm span gives dashes
                    // at 0–200, 270–470 and 540–600 mm.
                    if (p2.DistanceTo(StartPoint) > distance)
                    {
                        p2 = StartPoint.Add(dt * distance);
                    }
                    hyLine.Add(new HYLine(p1, p2));
                }
            }
            return hyLine;
        }
        /// <summary>
        /// 获取鼠标拾取后的点 
        /// </summary>
        /// <returns></returns>
        public XYZ PickEndPoint(string msg)
        {
            // Cleared first so that an ended pick without a typed length returns null.
            EndPoint = null;
            try
            {
                JigStage = EStage.PickPoint;
                EndPoint = base.UiDoc.Selection.PickPoint(msg);

                // The clicked point gets the same snapping as the preview.
                EndPoint = Projector(EndPoint);

                JigStage = EStage.None;
                return EndPoint;
            }
            catch
            {
                // PickPoint throws when the pick is ended, for example by Esc. If the prompt
                // dialog asked to continue, its value is taken as a length in millimetres.
                if (m_prompDlg != null && CmdEndType == ECmdEndType.ContinueByPopup)
                {
                    CmdEndType = ECmdEndType.EndCmd;
                    XYZ wsVector = Client2Revit(m_ptCur);
                    // The direction comes from the last cursor position, snapped like the preview,
                    // so the typed length runs along the line the user was shown.
                    wsVector = Projector(wsVector);
                    double dist = Convert.ToDouble(m_prompDlg.GetInputValue()) / 304.8;
                    XYZ ioVector = (wsVector - StartPoint).Normalize();
                    EndPoint = StartPoint + ioVector * dist;
                    JigStage = EStage.None;
                    return EndPoint;
                }
            }
            // Reached only when the pick failed without a dialog value, so EndPoint is still null.
            return EndPoint;
        }




        /// <summary>
        /// Holds one detail curve's end points and whether its line style counts as dashed.
        /// </summary>
        private class DetailLineSegment
        {
            public XYZ GetStartPoint()
            {

                return startPoint;
            }

            public void SetStartPoint(XYZ value)
            {

                startPoint = value;
            }

            public XYZ GetEndPoint2()
            {


                return endPoint;
            }

            public void SetEndPoint(XYZ value)
            {

                endPoint = value;
            }

            public bool IsDashed()
            {

                return isDashed;
            }

            public void SetIsDashed(bool value)
            {

                isDashed = value;
            }

            private XYZ startPoint;

            private XYZ endPoint;

            private bool isDashed;

            public DetailLineSegment(DetailCurve o)
            {
                // For geometry other than a Line, s is null and the next call throws.
                Line s = o.GeometryCurve as Line;
                SetStartPoint(s.GetEndPoint(0));
                SetEndPoint(s.GetEndPoint(1));
                // The segment is dashed when its style name contains the text returned by
                // GetString(3776).
                SetIsDashed(o.LineStyle.Name.Contains(RMEDraw.IsometricDrawing.GuidStringDictionary.GetString(3776)));
            }
        }
    }
}
