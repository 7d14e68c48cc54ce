/*
 * Prepares and draws a single-line pipe diagram in the active Revit view, working on the manager's
 * shared pipeLines, fittings, detailLines, progressForm and uiDocument state. Stored fitting
 * points can be scaled per axis. Connection points can be tied to the nearest plumbing-fixture or
 * mechanical-equipment instance, searched in the host document and, recursively, in loaded links.
 * Representative elements at connection points can be swapped for family instances. One detail
 * curve is drawn per pipe line, and a modeless check dialog is polled until the user finishes. The
 * long-running steps refresh progressForm and return false when its stop flag is set.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using WelviVio.Controls;
using WelviVio.Revit;
using RevitAuxiliaryTools.SelectFamilyInstace;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RMEDraw.IsometricDrawing
{
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// 缩放处理程序
        /// </summary>
        private void ApplyAxisScale()
        {
            //获取缩放比例
            Autodesk.Revit.DB.XYZ zoomScale = drawingForm.GetSetXYZAxisScale();
            // The factors are compared exactly, so any axis not exactly 1.0 rescales every point;
            // for example, scale (1,1,2) turns ElementPt (3,4,5) into (3,4,10).
            if (zoomScale.X == 1.0d && zoomScale.Y == 1.0d && zoomScale.Z == 1.0d)
                return; //比例不变，不进行缩放

            //开始缩放
            for (int i = 0; i < pipeLines.Count; i++)
            {
                // Each component of ElementPt is multiplied by the matching axis factor, so the
                // point scales about the origin, not about the drawing's centre.
                foreach (DrawFittData item in pipeLines[i].Fitts)
                {
                    Autodesk.Revit.DB.XYZ OldEP = item.ElementPt;
                    Autodesk.Revit.DB.XYZ NewEP = new Autodesk.Revit.DB.XYZ(OldEP.X * zoomScale.X, OldEP.Y * zoomScale.Y, OldEP.Z * zoomScale.Z);
                    item.ElementPt = NewEP;
                }
            }

            //整体处理
            for (int i = 0; i < fittings.Count; i++)
            {
                // Membership uses CheckIsSameElement against every entry of every pipe line, so
                // the check costs fittings × pipe lines × entries.
                if (!pipeLines.Any(c => c.Fitts.Any(d => d.CheckIsSameElement(fittings[i].RepresentElement)))) //由于在管道中的元件已经处理过点位，因此需要进行跳过
                {
                    Autodesk.Revit.DB.XYZ OldEP = fittings[i].ElementPt;
                    Autodesk.Revit.DB.XYZ NewEP = new Autodesk.Revit.DB.XYZ(OldEP.X * zoomScale.X, OldEP.Y * zoomScale.Y, OldEP.Z * zoomScale.Z);
                    fittings[i].ElementPt = NewEP;
                }
            }


        }

        /// <summary>
        /// 处理伪连接的构件
        /// </summary>
        /// <returns></returns>
        private bool MatchFittingTerminals()
        {
            //获取连接件点位
            List<DrawFittData> CheckedFix = new List<DrawFittData>();
            // Only entries flagged IsCon are gathered, so the fixture search below runs once per
            // connection point across all pipe lines.
            for (int i = 0; i < pipeLines.Count; i++)
            {
                CheckedFix.AddRange(pipeLines[i].Fitts.Where(o => o.IsCon));
            }

            //获取卫浴连接件
            List<TerminalInstanceData> FilterElements = CollectTerminalInstances(uiDocument.Document);


            // The bar's maximum is two more than the number of refreshes this loop makes.
            progressForm.SetMaxValue(CheckedFix.Count + 2);
            progressForm.Text = "正在处理伪连件";

            //将对应点位获取的元件和构件进行关联处理
            foreach (DrawFittData item in CheckedFix)
            {
                // A null result leaves FakeConnectElement as it was, so an earlier assignment is
                // not cleared.
                FamilyInstance FakeElement =  FindNearestTerminal(item, FilterElements);
                if(FakeElement!=null)
                {
                    item.FakeConnectElement = FakeElement;
                }
                progressForm.RefreshProgressBar();
                // The stop flag is checked after each point, so a cancel keeps the assignments
                // already made and reports false.
                if (progressForm.m_stopTag)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 获取时段构件中的卫浴构件
        /// </summary>
        /// <param name="Doc"></param>
        /// <returns></returns>
        private List<TerminalInstanceData> CollectTerminalInstances(Document Doc)
        {
            // The method calls itself for each loaded link, so the result holds host instances
            // plus those of links at any depth.
            List<TerminalInstanceData> Elements = new List<TerminalInstanceData>();

            //获取本体中的卫浴构件
            FilteredElementCollector ThisFilter = new FilteredElementCollector(Doc);
            // Host-document instances get the identity transform because their coordinates are
            // already in the host's model space.
            List<FamilyInstance> csTerminalThis = ThisFilter.OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList().FindAll(IsValidFitting);
            foreach (FamilyInstance item in csTerminalThis)
            {
                Elements.Add(new TerminalInstanceData() { Instance = item, TotalTransform = Transform.Identity });
            }

            //获取链接文件对应的卫浴构件信息
            FilteredElementCollector LinkFilter = new FilteredElementCollector(Doc);
            IEnumerable<RevitLinkInstance> LinkInstances = LinkFilter.OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>();
            foreach (RevitLinkInstance item in LinkInstances)
            {
                // A link whose document is not loaded yields null and contributes nothing.
                Document LinkDoc = item.GetLinkDocument();
                if (LinkDoc != null)
                {
                    Transform instanceTransform = item.GetTotalTransform();
                    // The recursive call returns the linked document's instances with transforms
                    // relative to that document, which the next line lifts into this document.
                    foreach (TerminalInstanceData element in CollectTerminalInstances(LinkDoc))
                    {
                        // The link's transform is composed with whatever the recursive call set, so
                        // an instance reached through a link nested inside another link gets both.
                        element.TotalTransform = instanceTransform.Multiply(element.TotalTransform);
                        Elements.Add(element);
                    }
                }
            }

            //返回
            return Elements;
        }

        /// <summary>
        /// 判断族实例构件是否为卫浴构件
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private bool IsTerminalCategory(FamilyInstance instance)
        {
            // The category id is cast to BuiltInCategory, so only plumbing fixtures and mechanical
            // equipment count.
            BuiltInCategory Category = (BuiltInCategory)(instance.Category.Id.IntegerValue);
            return (Category == BuiltInCategory.OST_PlumbingFixtures || Category == BuiltInCategory.OST_MechanicalEquipment);
        }

        /// <summary>
        /// 匹配伪连接件
        /// </summary>
        /// <param name="InPoint"></param>
        /// <param name="FilterElements"></param>
        /// <returns></returns>
        private  FamilyInstance FindNearestTerminal(DrawFittData InPoint, List< TerminalInstanceData> FilterElements)
        {
            //计算符合条件的构件实例
            List<TerminalInstanceData> FilterResult = FilterElements.FindAll(c => CheckInsideBox(InPoint, c));

            // With no box hit there is no candidate and null is returned.
            if (FilterResult.Count > 0)
            {
                List<double> dls =  FilterResult.Select(c => GetTerminalDistance(InPoint, c)).ToList();
                // IndexOf returns the first minimum, so ties go to the earlier candidate;
                // distances [2.5, 1.0, 1.0] pick index 1. A candidate without a point location
                // scores double.MaxValue, yet it is still returned when every candidate lacks one.
                int index = dls.IndexOf( dls.Min());
                return FilterResult[index].Instance;
            }
            return null;
        }

        /// <summary>
        /// 判断点位是否在构件包围盒内
        /// </summary>
        /// <param name="InPoint"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        private bool CheckInsideBox(DrawFittData InPoint, TerminalInstanceData instance)
        {
            if (InPoint != null && InPoint.ElementPt != null && instance != null && instance.Instance != null)
            {
                XYZ Validation = InPoint.ElementPt;
                // Revit internal lengths are feet, so 0.1 m is 0.1 / 0.3048 ≈ 0.328 ft, giving a
                // cube about 0.656 ft wide around the point.
                double Tolerance = 0.1 / 0.3048; //管道中心线允许公差为0.1米
                Outline BoundingBox = new Outline(new XYZ(Validation.X - Tolerance, Validation.Y - Tolerance, Validation.Z - Tolerance), new XYZ(Validation.X + Tolerance, Validation.Y + Tolerance, Validation.Z + Tolerance));



                // A null view gives the model bounding box, expressed in the coordinates of the
                // instance's own document.
                BoundingBoxXYZ Validation1 = instance.Instance.get_BoundingBox(null);
                if (Validation1 != null)
                {
                    XYZ LPt = Validation1.Min;
                    XYZ UPt = Validation1.Max;

                    // Only the two stored corners are mapped into host coordinates; the box is not
                    // rebuilt from all eight corners.
                    if (instance.TotalTransform != Transform.Identity)
                    {
                        //需要进行坐标系变换
                        LPt = instance.TotalTransform.OfPoint(LPt);
                        UPt = instance.TotalTransform.OfPoint(UPt);
                    }

                    // The result is true when the tolerance cube and the instance's box overlap.
                    return BoundingBox.Intersects(new Outline(LPt, UPt), 0);
                }
            }
            return false;
        }

        /// <summary>
        /// 计算距离
        /// </summary>
        /// <param name="InPoint"></param>
        /// <param name="instance"></param>
        /// <returns></returns>
        private double GetTerminalDistance(DrawFittData InPoint, TerminalInstanceData instance)
        {
            // Any missing piece, or a location that is not a point, yields double.MaxValue so that
            // candidate ranks last.
            if (InPoint != null && InPoint.ElementPt != null && instance != null && instance.Instance != null && instance.Instance.Location is LocationPoint)
            {
                XYZ EP = (instance.Instance.Location as LocationPoint).Point;
                if (instance.TotalTransform != Transform.Identity)
                {
                    //需要进行坐标系变换
                    EP = instance.TotalTransform.OfPoint(EP);
                }
                // The distance is in feet, from the connection point to the instance's insertion
                // point in host coordinates.
                return InPoint.ElementPt.DistanceTo(EP);
            }
            return double.MaxValue;
        }

        /// <summary>
        /// 获取替代用于创建添加Fitting的元件（避免Fitting无法显示）
        /// </summary>
        private void ReplaceRepresentElements()
        {
            // Connection points whose representative element passes IsRepresentElementValid are
            // re-pointed. Among the element's unconnected connectors, the first
            // non-family-instance partner locates the owning pipe line, and the first
            // family-instance partner becomes that line's new representative for this point.
            List<DrawFittData> AllFixData = new List<DrawFittData>();
            for (int i = 0; i < pipeLines.Count; i++)
            {
                AllFixData.AddRange(pipeLines[i].Fitts.Where(o => o.IsCon));
            }

            //筛选代表构件有效的连接位置
            AllFixData = AllFixData.Where(IsRepresentElementValid).ToList();

            //开始遍历处理
            for (int i = 0; i < AllFixData.Count; i++)
            {
                DrawFittData CheckedTag = AllFixData[i];
                List<Connector> Cons = CheckedTag.RepresentElement.GetElementAllConnector().Where(c => !c.IsConnected).ToList();
                // ToList never yields null, so in practice only elements with fewer than two free
                // connectors are skipped.
                if (Cons != null && Cons.Count >= 2)
                {
                    List<Element> ConParners = Cons.Select(c => c.GetConNeedOrCreateElement()).ToList();
                    Element OtherConElement = ConParners.Find(c => !(c is FamilyInstance));
                    Element NewRepreElement = ConParners.Find(c => c is FamilyInstance);
                    if (OtherConElement != null && NewRepreElement != null)
                    {
                        // Pipe lines are matched by element Id, and the first match wins.
                        DrawPipeLineData Data = pipeLines.Find(c => c.RepresentElement.Id == OtherConElement.Id);
                        if (Data != null)
                        {
                            // Only the entry in the matched pipe line is reset, not the CheckedTag
                            // object gathered from the other lines.
                            DrawFittData repreData = Data.Fitts.Find(c => c.CheckIsSameElement(CheckedTag.RepresentElement));
                            if (repreData != null)
                            {
                                repreData.ResetRepElement(NewRepreElement);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 判断构件是否为节点构件
        /// </summary>
        /// <param name="NewElement"></param>
        /// <returns></returns>
        private bool IsPartTypeFitting(Element NewElement)
        {
            // Only a mechanical fitting whose PartType is Tee returns true; elbows, other part
            // types and non-family elements return false.
            if (NewElement is FamilyInstance)
            {
                MEPModel Model = (NewElement as FamilyInstance).MEPModel;
                if (Model is MechanicalFitting)
                    return (Model as MechanicalFitting).PartType == PartType.Tee;
            }

            return false;
        }

        /// <summary>
        /// 绘制操作
        /// </summary>
        /// <returns></returns>
        private bool DrawIsometric()
        {
            progressForm.SetMaxValue(pipeLines.Count + 2);
            progressForm.Text = "正在绘制操作";

            // detailLines is cleared before drawing, so it only describes curves from this run.
            detailLines.Clear();
            DetailCurve FakeDetailLine = null;
            using (Transaction GenerateLine = new Transaction(uiDocument.Document, "Draw Isometric"))
            {
                GenerateLine.Start();

                //绘制单线图
                for (int i = 0; i < pipeLines.Count; i++)
                {
                    // Each pipe line is drawn between the DrawPt of its first two entries.
                    // Line.CreateBound throws if a line has fewer than two entries or the points
                    // nearly coincide.
                    Line CenterLine = Line.CreateBound(pipeLines[i].Fitts[0].DrawPt, pipeLines[i].Fitts[1].DrawPt);
                    DetailCurve NewDeatilCurve = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, CenterLine);

                    //记录绘制单线图的操作
                    detailLines.Add(new IsometricDetailLine(NewDeatilCurve, pipeLines[i]));
                    progressForm.RefreshProgressBar();
                    // Returning inside the using block disposes the transaction uncommitted, which
                    // rolls back the curves already created.
                    if (progressForm.m_stopTag)
                        return false;
                }

                //需要进行重生成，不然显示的构件和绘制的线段不重连
                uiDocument.Document.Regenerate();

                //判断是否为一根管道，是否会头朝上
                if (pipeLines.Count == 1)
                {
                    XYZ TempXYZ = pipeLines[0].Fitts[0].DrawPt - pipeLines[0].Fitts[1].DrawPt;
                    // The XY part is turned 90° and Z is kept; a difference of (2,0,0) gives
                    // (0,2,0).
                    XYZ Angle = new XYZ(-TempXYZ.Y, TempXYZ.X, TempXYZ.Z);

                    //生成假的线用于方向申明
                    XYZ CenterPt = (pipeLines[0].Fitts[0].DrawPt + pipeLines[0].Fitts[1].DrawPt) / 2.0d;
                    // For endpoints (0,0,0) and (3,0,0): the difference is (-3,0,0), Angle is
                    // (0,-3,0), the centre is (1.5,0,0) and the length is 1, so the temporary line
                    // ends at (1.5,-1,0).
                    double TempLen = (pipeLines[0].Fitts[0].DrawPt.DistanceTo(pipeLines[0].Fitts[1].DrawPt)) / 3.0d;
                    Line FakeLine = Line.CreateBound(CenterPt, CenterPt.Add(Angle.Normalize() * TempLen));
                    FakeDetailLine = uiDocument.Document.Create.NewDetailCurve(uiDocument.ActiveView, FakeLine);
                }


                // Zooming happens before the commit while the temporary line still exists. That
                // line is removed by the second transaction below.
                ZoomToFitView();

                GenerateLine.Commit();

            }

            if (FakeDetailLine != null)
            {
                using (Transaction DeleteFakeLine = new Transaction(uiDocument.Document, "Draw Isometric"))
                {
                    DeleteFakeLine.Start();
                    uiDocument.Document.DeleteElement(FakeDetailLine);
                    DeleteFakeLine.Commit();
                }
            }


            return true;
        }

        /// <summary>
        /// 视图Zooming处理
        /// </summary>
        private void ZoomToFitView()
        {
            // The first open UI view accepted by IsActiveView is zoomed; if none matches, the view
            // is left unchanged.
            UIView SpecifyView = uiDocument.GetOpenUIViews().FirstOrDefault(IsActiveView);
            if (SpecifyView != null)
                SpecifyView.ZoomToFit();
        }

        /// <summary>
        /// The form is modeless, and the loop reads its Operate value on every pass. A Revit cancel
        /// during a pick clears IsPick and continues; any other cancel ends the loop. Other
        /// exceptions are shown and the loop goes on. The method returns true only when the loop
        /// ended through operation 4.
        /// </summary>
        private bool RunCheckDrawDialog()
        {
            CheckDrawForm cdf = new CheckDrawForm(revitWindowHandle);
            cdf.Show(revitWindowHandle);
            //根据设置的内容进行更新处理
            bool MaintainForm = false;
            while (true)
            {
                try
                {

                    // Tag is set to false before any pick runs, so a cancel that breaks the loop
                    // always leaves MaintainForm false.
                    bool IsExit = HandleDrawAction(cdf.Operate, out MaintainForm);
                    if (IsExit)
                        break;
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    if (cdf.IsPick) //选取按钮需要激活人工交互
                    {
                        cdf.IsPick = false;
                    }
                    else
                        break;
                }
                catch (Exception ex)
                {
                    HYMessageBox.Show(ex.Message + "异常详细信息如下：" + ex.StackTrace);
                }

            }
            cdf.ForceCloseForm();

            return MaintainForm;
        }

        /// <summary>
        /// Operations 1 and 2 run a pick and keep the loop going; 3 ends it; 4 ends it and sets
        /// Tag. Any other value does nothing and the loop asks again.
        /// </summary>
        private bool HandleDrawAction(int FunType, out bool Tag)
        {
            Tag = false;
            bool IsExit = false;
            switch (FunType)
            {
                case 1://选地平面
                    PickLineAndReroute(false);
                    IsExit = false;
                    break;
                case 2://选立面
                    PickLineAndReroute(true);
                    IsExit = false;
                    break;
                case 3://第一步算完成
                    IsExit = true;
                    break;
                case 4://直接提取管道3D
                    IsExit = true;
                    Tag = true;
                    break;
            }

            // IsExit stays false for unrecognised operations.
            return IsExit;
        }

        private void GetOrientedEndPoints(Line CheckedFitting, XYZ ReferencePt, out XYZ NewPipeStartPt, out XYZ NewPipeEndPt)
        {
            XYZ P1 = CheckedFitting.GetEndPoint(0);
            XYZ P2 = CheckedFitting.GetEndPoint(1);

            // ReferencePt is compared as a unit direction. For a line from (0,0,0) to (5,0,0),
            // P1−P2 normalizes to (-1,0,0): a reference of (-1,0,0) keeps P1 as start, while
            // (1,0,0) or any other direction swaps the ends.
            if (((P1 - P2).Normalize()).IsAlmostEqualTo(ReferencePt, 0.01))
            {
                NewPipeStartPt = P1;
                NewPipeEndPt = P2;
            }
            else
            {
                NewPipeStartPt = P2;
                NewPipeEndPt = P1;
            }

        }


    }

}
