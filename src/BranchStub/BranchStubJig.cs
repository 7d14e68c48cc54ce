/*
 * Previews a short pipe stub beside a start point in Revit, records which way it faces, and then
 * returns a picked point. The constructor fixes the sign of the given direction vector and derives
 * a perpendicular from it. Draw passes each cursor position to DrawLines, which picks one of four
 * stub layouts from the cursor's angle and updates StubDirection as it goes. Callers therefore
 * read StubDirection after picking.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using HYJig;
using WelviVio.Revit;
using RevitAuxiliaryTools.DrawJig;

namespace BranchStub
{
    class BranchStubJig : RevitAuxiliaryTools.DrawJig.PELineJig
    {
        UIDocument m_uidoc;
        public UIDocument GetJigDocument() { return m_uidoc; }
        public void SetJigDocument(UIDocument o) { m_uidoc = o; }

        /// <summary>
        /// Perpendicular to initialLine in the XY plane, set by DirectionOfExitPipe.
        /// </summary>
        XYZ moveDirection;
        XYZ initialLine;
        /// <summary>
        /// Starts as the vector passed in and is replaced by the stub's unit direction each time a
        /// preview is drawn.
        /// </summary>
        public XYZ StubDirection;

        public BranchStubJig(UIDocument o, XYZ inputStart, XYZ moveLineEnd) :
             base(o)
        {
            SetJigDocument(o);
            StartPoint = inputStart;
            initialLine = moveLineEnd;

            StubDirection = moveLineEnd;

            DirectionOfExitPipe();
        }
        /// <summary>
        /// 针对应用固定定位方向
        /// </summary>
        private void DirectionOfExitPipe()
        {
            // An X within 0.001 of zero counts as a vertical direction, which is flipped to point
            // toward -Y; all other vectors are flipped toward +X. Example: (-1,0,0) becomes
            // (1,0,0), and (0,1,0) becomes (0,-1,0).
            if (Math.Abs(initialLine.X - 0) < 0.001)
            {
                if (initialLine.Y > 0)
                {
                    initialLine = -initialLine;
                }
            }
            else
            {
                if (initialLine.X < 0)
                {
                    initialLine = -initialLine;
                }
            }

            // A 90° counterclockwise turn about Z, so (1,0,0) gives (0,1,0).
            moveDirection = new XYZ(-initialLine.Y, initialLine.X, initialLine.Z).Normalize();
        }
        public override void Draw(System.Windows.Forms.PaintEventArgs o)
        {

            if (m_ptCur.IsEmpty) return;
            if (o != null)
            {
                try
                {
                    XYZ pt = Client2Revit(m_ptCur);
                    // The cursor is not snapped, because only its direction from the start point
                    // matters to DrawLines.
                    XYZ ptRevit = new XYZ(pt.X, pt.Y, StartPoint.Z);
                    XGraphics gicon = new XGraphics(o.Graphics, base.JigPen);

                    var lines = DrawLines(StartPoint, ptRevit);
                    for (int i = 0; i < lines.Count; i++)
                    {
                        var line = new XLine2D(Revit2Client(lines[i].StartPoint), Revit2Client(lines[i].EndPoint));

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
        /// 预绘制
        /// </summary>
        /// <param name="start">移动线的起点</param>
        /// <param name="end">当前点</param>
        /// <returns></returns>
        private List<HYLine> DrawLines(XYZ start, XYZ end)
        {
            List<HYLine> lines = new List<HYLine>();
            var pipeLine = end - start;
            var m = pipeLine.Normalize();
            // AngleOnPlaneTo measures counterclockwise about +Z from initialLine, from 0 to 2π.
            // Below π the cursor is on the moveDirection side; below π/2 or above 3π/2 it is ahead
            // along initialLine.
            double dot = initialLine.AngleOnPlaneTo(m, XYZ.BasisZ);
            XYZ box1 = base.StartPoint;

            XYZ startideal;
            XYZ startconcussion;
            XYZ returnidealx;

            #region 异形预览
            // Each case centres a 1000 mm stub along initialLine, 200 mm to the cursor's side,
            // since 250/152.4 equals 500/304.8. A hook runs from the stub's far end back 280 mm
            // and out 100 mm. These lengths are millimetres only if initialLine is a unit vector.
            // Example: initialLine (1,0,0) with the cursor at 45° gives a stub from (-500,200) to
            // (500,200) mm and a hook to (220,300) mm.
            if (dot < Math.PI / 2)
            {
                box1 = box1.Add(moveDirection * 200 / 304.8);
                startideal = box1.Add(-initialLine * 250 / 152.4);
                startconcussion = box1.Add(initialLine * 250 / 152.4);
                returnidealx = box1.Add(initialLine * 220 / 304.8).Add(moveDirection * 100 / 304.8);
            }
            else if (dot < Math.PI)
            {
                box1 = box1.Add(moveDirection * 200 / 304.8);
                startideal = box1.Add(initialLine * 250 / 152.4);
                startconcussion = box1.Add(-initialLine * 250 / 152.4);
                returnidealx = box1.Add(-initialLine * 220 / 304.8).Add(moveDirection * 100 / 304.8);
            }
            else if (dot < Math.PI * 1.5)
            {
                box1 = box1.Add(-moveDirection * 200 / 304.8);

                startideal = box1.Add(initialLine * 500 / 304.8);
                startconcussion = box1.Add(-initialLine * 500 / 304.8);
                returnidealx = box1.Add(-initialLine * 220 / 304.8).Add(-moveDirection * 100 / 304.8);
            }
            else
            {
                box1 = box1.Add(-moveDirection * 200 / 304.8);
                startideal = box1.Add(-initialLine * 500 / 304.8);
                startconcussion = box1.Add(initialLine * 500 / 304.8);
                returnidealx = box1.Add(initialLine * 220 / 304.8).Add(-moveDirection * 100 / 304.8);
            }

            // The stub points from startideal to startconcussion, so it follows initialLine when
            // the cursor is ahead and its reverse when the cursor is behind.
            StubDirection = (startconcussion - startideal).Normalize();
            lines.Add(new HYLine(startideal, startconcussion));
            lines.Add(new HYLine(startconcussion, returnidealx));
            #endregion
            return lines;
        }
        /// <summary>
        /// 获取鼠标拾取后的点 
        /// </summary>
        /// <returns>鼠标拾取点</returns>
        public XYZ PickEndPoint(string msg = "请确定预移动的末端支管管网的方向：")
        {
            EndPoint = null;
            try
            {
                JigStage = EStage.PickPoint;
                // The clicked point is returned as picked; only StubDirection, from the last
                // preview, carries the layout choice.
                EndPoint = base.UiDoc.Selection.PickPoint(msg);
                JigStage = EStage.None;
                return EndPoint;
            }
            catch
            {
                // After an ended pick with a dialog value, the point is placed that many
                // millimetres from the start, toward the cursor as adjusted by GetResetPoint.
                if (m_prompDlg != null && CmdEndType == ECmdEndType.ContinueByPopup)
                {
                    CmdEndType = ECmdEndType.EndCmd;
                    XYZ wsVector = Client2Revit(m_ptCur);
                    wsVector = GetResetPoint(StartPoint, wsVector);
                    double dist = Convert.ToDouble(m_prompDlg.GetInputValue()) / 304.8;
                    XYZ ioVector = (wsVector - StartPoint).Normalize();
                    EndPoint = StartPoint + ioVector * dist;
                    JigStage = EStage.None;
                    return EndPoint;
                }
            }
            return EndPoint;
        }
    }
}
