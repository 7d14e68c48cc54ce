/*
 * Builds an isometric drafting view of a piping system in Revit from one pipe the user picks.
 * Begin shows the settings dialog, and RunDrawingWorkflow then runs the steps in a fixed order:
 * collect elements for the chosen zone, pair fittings with pipe ends, create the drafting view,
 * compute draw positions, draw, annotate and zoom. The steps share state through instance fields.
 * pipeLines and fittings hold the drawing data, pipingSystem and hostElement hold the picked
 * system, and progressForm is recreated at several points and used by later steps. If any step
 * returns false, the drafting view is deleted and a message is sent to the Revit window.
 */
using Assist;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using AuxiliaryTools;
using WelviVio.Controls;
using WelviVio.HVAC;
using WelviVio.LIB;
using WelviVio.ProgressBar;
using WelviVio.Revit;
using QuickModel.LegendTrans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Level = Autodesk.Revit.DB.Level;
using View = Autodesk.Revit.DB.View;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;


namespace RMEDraw.IsometricDrawing
{
    public partial class IsometricDrawingManager
    {
        private UIApplication uiApplication;
        private UIDocument uiDocument;
        private IsometricDrawingForm drawingForm;
        /// <summary>
        /// One entry per pipe, each holding a DrawFittData for every connector of that pipe;
        /// rebuilt by BuildDrawingData.
        /// </summary>
        private List<DrawPipeLineData> pipeLines;
        /// <summary>
        /// Non-pipe elements to draw; after PrepareDrawPositions, matching entries are replaced by
        /// the same objects held in pipeLines.
        /// </summary>
        private List<DrawFittData> fittings;
        private List<IsometricDetailLine> detailLines;
        /// <summary>
        /// Elements already visited by CollectConnectedElements, so the recursive walk does not
        /// revisit them.
        /// </summary>
        private List<Element> processedElements;
        private MEPSystem pipingSystem;
        private Element hostElement;
        private View activeView;
        private ViewDrafting draftingView;
        private HYWindowHandle revitWindowHandle;
        private UserSetting userSetting;
        /// <summary>
        /// Cached line style found by GetDefaultLineStyle; stays null, and is searched again on the
        /// next call, if no style matched.
        /// </summary>
        private Element defaultLineStyle;
        /// <summary>
        /// Created in BuildDrawingData and again after the check dialog; steps in between rely on
        /// an instance already existing.
        /// </summary>
        private ProgressBarForm progressForm;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="hWndrevit"></param>
        public IsometricDrawingManager(UIApplication uiApp, HYWindowHandle hWndrevit)
        {
            pipeLines = new List<DrawPipeLineData>();
            fittings = new List<DrawFittData>();
            detailLines = new List<IsometricDetailLine>();
            processedElements = new List<Element>();
            userSetting = new UserSetting();
            this.uiApplication = uiApp;
            uiDocument = uiApp.ActiveUIDocument;
            revitWindowHandle = hWndrevit;

        }
        /// <summary>
        /// 开始
        /// </summary>
        public void Begin()
        {
            // The line styles are created before the dialog opens, so they exist for the dialog
            // and for the drawing that follows.
            IsometricDrawingTools.CreatLineStyle(uiDocument.Document);
            IsometricDrawingForm form = drawingForm = new IsometricDrawingForm(uiDocument);
            switch (drawingForm.ShowDialog())
            {
                case DialogResult.OK:
                    if (!RunDrawingWorkflow())
                    {
                        // A failed or cancelled workflow deletes the drafting view, so a partial
                        // drawing is not left in the document.
                        DeleteDraftingView();
                        IsometricDrawingCMD.SendMessage(revitWindowHandle.Handle,
                            7, new IntPtr(0), new IntPtr(0));
                    }
                    break;
                case DialogResult.Abort:
                    // After the legend transfer, Begin runs again and reopens a new dialog; this
                    // outer form is closed only after that nested run returns.
                    RunLegendTransferAndRestart();
                    break;
            }

            form.Close();
        }
        /// <summary>
        /// 图例转换后重新开始
        /// </summary>
        private void RunLegendTransferAndRestart()
        {
            // The legend transfer command runs with false as its second argument, and Begin is
            // then called recursively to show the dialog again.
            new LegendTransCmd().Run(uiApplication, false);
            Begin();
        }
        /// <summary>
        /// 获取详图线对应的线型图元
        /// </summary>
        /// <param name="detailCurve"></param>
        /// <returns></returns>
        private Element GetDefaultLineStyle(DetailCurve detailCurve)
        {
            if (defaultLineStyle == null)
            {
                var linestyles = detailCurve.GetLineStyleIds().ToList();
                // Each id returned for the curve is resolved to an element, and the first one that
                // IsProSystemStyle accepts is kept.
                defaultLineStyle = linestyles.Select(FindElementById).Where(p => IsometricDrawingTools.IsProSystemStyle(p)).FirstOrNull();
            }
            return defaultLineStyle;
        }
        /// <summary>
        /// 生成轴测图
        /// </summary>
        /// <returns></returns>
        private bool RunDrawingWorkflow()
        {
            Element firstele = null;
            XYZ location;
            string systemName;
            try
            {
                // PipeFilter limits the pick to pipes. The picked point is kept and later passed
                // to PrepareDrawPositions as the reference location.
                var obj = uiDocument.Selection.PickObject(ObjectType.Element, new PipeFilter(), "点击选择需要生成轴测图的系统中的任一一个管");
                firstele = uiDocument.Document.GetElement(obj);
                location = obj.GlobalPoint;
            }
            catch (OperationCanceledException)
            {
                // Pressing Esc during the pick ends the workflow quietly; Begin then runs its
                // cleanup.
                return false;
            }
            // pipingSystem must be set here before CollectElementsForZone runs, because the AllSys
            // and SelectPart zones filter by it.
            pipingSystem = (firstele as Pipe).MEPSystem;
            if (pipingSystem != null)
            {
                var eleId = pipingSystem.GetParameter(BuiltInParameter.ELEM_TYPE_PARAM).AsElementId();
                hostElement = uiDocument.Document.GetElementById(eleId);
                // The view name is the system type's name with a suffix. For example, a type named
                // "J1" gives the name "J1系统".
                systemName = hostElement.Name + "系统";
            }
            else
            {
                // When the pipe has no system, this message text becomes the drafting view's name.
                systemName = "未获取到您选择的管道，已生成的轴测图系统名为未知系统";

            }

            if (!CollectElementsForZone(firstele, drawingForm.GetFormSelectDrawingZone()))
            {
                return false;
            }
            if (!MatchFittingTerminals())
            {
                return false;
            }
            activeView = uiDocument.ActiveView;
            // The drafting view is created and activated before positions are prepared and drawing
            // begins. The scale comes from the dialog.
            draftingView = CreateIsometricView(systemName, drawingForm.GetSetCreatViewScale());
            // This depends on progressForm, which BuildDrawingData created during element
            // collection.
            PrepareDrawPositions(location);
            if (!DrawIsometric())
            {
                return false;
            }
            progressForm.Text = "正在处理，请稍后......";
            progressForm.SetMaxValue(1);
            // Drawing has already happened, so switching to the new view here shows the result
            // before the check dialog.
            ActivateView(draftingView);
            progressForm.RefreshProgressBar();
            var allpoints = new List<XYZ>();
            for (int a = 0; a < pipeLines.Count; a++)
            {
                allpoints.AddRange(pipeLines[a].Fitts.Select(o => o.DrawPt));
            }
            // The lowest Y among all drawn connector points becomes the base line that MarkLevel
            // uses for level marks.
            var minY = allpoints.OrderBy(o => o.Y).First().Y;
            if (!RunCheckDrawDialog())
            {
                return false;
            }
            // A new progress form is opened for the annotation steps that follow the check dialog.
            progressForm = new ProgressBarForm(5, ProgressBarStyle.Blocks, true);
            progressForm.Show(revitWindowHandle);
            progressForm.ShowInTaskbar = false;
            if (!MarkPipeDiameter())
            {
                return false;
            }
            if (!MarkLevel(minY))
            {
                return false;
            }

            MarkWordOnPipeLine();

            var specialLegends = userSetting.GetSpecialSystemLegends();
            // The same legend families and special legends are passed to both fitting-drawing
            // steps, so the two steps use one lookup.
            var families = GetSystemLegends(uiDocument.Document);
            if (!DrawPipeFittings(families, specialLegends))
            {
                return false;
            }
            if (!MarkPlumbingFixture())
            {
                return false;
            }
            if (!DrawFittingsByCategory(families, specialLegends))
            {
                return false;
            }
            if (!MarkInHome())
            {
                return false;
            }
            if (!ProcessAllLines())
            {
                return false;
            }
            if (!MarkStandardPipe())
            {
                return false;
            }
            // Runs after all marks and lines are done; only the final zoom and tag pass come after
            // it.
            MarkThisIsometricViewName();

            progressForm.Text = "正在处理，请稍后......";
            progressForm.SetMaxValue(1);
            IsoViewZoomToFit();
            // Tags are applied across the active document after the zoom, so they are the last
            // step of the workflow.
            MarkAllLoadedTags();
            progressForm.RefreshProgressBar();


            return true;
        }
        /// <summary>
        /// 标记
        /// </summary>
        private void MarkAllLoadedTags()
        {
            var markoper= new MarkOperation();
            // Passes false as the second argument for every loaded tag in the active document.
            markoper.SetActiveDocAllLoadedTags(uiDocument.Document, false);
        }
        /// <summary>
        /// 匹配视图大小
        /// </summary>
        private void IsoViewZoomToFit()
        {
            using (Transaction trans = new Transaction(uiDocument.Document, "视图匹配"))
            {
                trans.Start();
                // The document is regenerated inside the transaction so that newly drawn geometry
                // is current before ZoomToFitView measures the view.
                uiDocument.Document.Regenerate();
                ZoomToFitView();
                trans.Commit();
            }
        }
        /// <summary>
        /// 按绘制范围收集图元
        /// </summary>
        /// <returns></returns>
        private bool CollectElementsForZone(Element firstele, E_IsometricDrawingZone zone)
        {
            // Each zone branch sets re. Only the Level branch also checks for an empty result.
            bool re = true;
            pipeLines.Clear();
            List<Element> els = new List<Element>();
            PipingSystemFilter filter = new PipingSystemFilter();
            switch (zone)
            {
                case E_IsometricDrawingZone.AllSys:
                    filter.PipingSystem = pipingSystem as PipingSystem;
                    // All pipes in the document that the filter allows for the picked system,
                    // followed by the family instances it accepts.
                    List<Element> pipes = new FilteredElementCollector(uiDocument.Document).OfClass(typeof(Pipe)).Where(filter.IsAllowedPipingElement).ToList();
                    List<Element> instances = new FilteredElementCollector(uiDocument.Document).OfClass(typeof(FamilyInstance)).Where(filter.IsSelectableElement).ToList();
                    els.AddRange(pipes);
                    els.AddRange(instances);
                    re = BuildDrawingData(els);
                    break;
                case E_IsometricDrawingZone.Level:
                    List<Level> levels = IsometricDrawingTools.GetDocAllLevelList(uiDocument.Document);
                    // The threshold starts at the active view's level elevation; the first level
                    // above it can replace an unbounded top.
                    filter.ElevationThreshold = uiDocument.Document.ActiveView.GenLevel.Elevation;
                    Level upperLevel = levels.Where(filter.IsAboveElevation).FirstOrNull();
                    double[] range = RevitAPIUIOperate.GetRealViewRange(uiDocument.Document.ActiveView);
                    // A lower range equal to -int.MaxValue is replaced by the level elevation.
                    // Likewise, a top equal to int.MaxValue is replaced by the next level up, if
                    // there is one.
                    double bottom = range[0] == -int.MaxValue ? filter.ElevationThreshold : range[0];
                    double top = range[1];
                    if (range[1] == int.MaxValue && upperLevel != null)
                    {
                        top = upperLevel.Elevation;
                    }
                    // The X and Y extents are set to the int extremes, so only the Z band from
                    // bottom to top limits the box.
                    XYZ min = new XYZ(int.MinValue, int.MinValue, bottom);
                    XYZ max = new XYZ(int.MaxValue, int.MaxValue, top);
                    FilteredElementCollector collector = new FilteredElementCollector(uiDocument.Document, uiDocument.Document.ActiveView.Id);
                    BoundingBoxIntersectsFilter boxFilter = new BoundingBoxIntersectsFilter(new Outline(min, max), 0.001);
                    // The collector covers only the active view. Bounding-box intersection with a
                    // 0.001 tolerance is a first pass, and IsInsideBoxOutline narrows the result
                    // further.
                    els = collector.WherePasses(boxFilter).ToElements().Where(IsInsideBoxOutline).ToList();
                    re = BuildDrawingData(els);
                    if (!re)
                    {
                        return re;
                    }
                    // A level containing fittings but no pipes also stops here, because only pipes
                    // produce pipeLines entries.
                    if (pipeLines.Count <= 0)
                    {
                        re = false;
                        HYMessageBox.Show("当前楼层未找到管道，轴测图绘制终止");
                    }
                    break;
                case E_IsometricDrawingZone.SelectPart:
                    List<Reference> pickedRefList;
                    try
                    {
                        // MepSysFilter restricts picking to elements of the picked system; Esc
                        // returns false, as the first pick does.
                        pickedRefList = uiDocument.Selection.PickObjects(ObjectType.Element, new MepSysFilter(pipingSystem as PipingSystem), "选择管道部分").ToList(); 
                    }
                    catch (OperationCanceledException)
                    {
                        return false;
                    }

                    if (pickedRefList == null || pickedRefList.Count == 0)
                    {
                        re = false;
                        HYMessageBox.Show("未选择到管道，轴测图绘制终止");
                        return re;
                    }
                    els =pickedRefList.Select(GetElementByReference).ToList();
                    re = BuildDrawingData(els);
                    break;
            }

            return re;
        }

        private bool BuildDrawingData(List<Element> els)
        {
            fittings.Clear();
            pipeLines.Clear();
            for (int i = 0; i < els.Count; i++)
            {
                // First pass: every non-pipe element becomes a standalone fitting entry; pipes are
                // handled in the second pass.
                if (!(els[i] is Pipe))
                {
                    var x = new DrawFittData(els[i]);
                    fittings.Add(x);
                }
            }
            progressForm = new ProgressBarForm(5, ProgressBarStyle.Blocks, true);
            progressForm.Show(revitWindowHandle);
            progressForm.ShowInTaskbar = false;
            // The progress bar advances once per element in the loop below; the maximum adds 2 to
            // the element count.
            progressForm.SetMaxValue(els.Count + 2);
            progressForm.Text = "正在处理，请稍后......";
            for (int i = 0; i < els.Count; i++)
            {
                if (els[i] is Pipe)
                {
                    var pipe = els[i] as Pipe;
                    var pipeData = new DrawPipeLineData(pipe);
                    // Connectors are ordered by their head or tail number, so each pipe's fitting
                    // entries follow a consistent end order.
                    var connectors = pipe.GetPipeALLConnector().OrderBy(o => o.GetMEPConnectorInfo().GetFittingHeadOrTailNumber()).ToList();
                    for (int j = 0; j < connectors.Count; j++)
                    {
                        var connector = connectors[j];
                        var fittingData = new DrawFittData(connector);
                        pipeData.AddFitData(fittingData);
                        if (connector.IsConnected)
                        {
                            var otherside = connector.GetConnectConnector();
                            if (otherside != null)
                            {
                                var othersideOwner = otherside.Owner;
                                // Owners in these three category ids go through ResetRepElement;
                                // any other owner is stored directly as the representing element.
                                if (othersideOwner.Category.Id.IntegerValue == -2008055 || othersideOwner.Category.Id.IntegerValue == -2008049 || othersideOwner.Category.Id.IntegerValue == -2008099)
                                {
                                    fittingData.ResetRepElement(othersideOwner);

                                }
                                else
                                {
                                    fittingData.RepresentElement = othersideOwner;
                                }

                            }
                        }
                    }
                    pipeLines.Add(pipeData);
                }
                progressForm.RefreshProgressBar();
                // The progress form's stop flag lets the user cancel partway; returning false
                // makes the workflow delete the view.
                if (progressForm.m_stopTag)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 创建视图
        /// </summary>
        /// <param name="SystemName"></param>
        /// <returns></returns>
        private ViewDrafting CreateIsometricView(string SystemName, int scale)
        {
            // Existing drafting view names are passed along with the desired name, and the
            // returned name is used for the new view.
            SystemName = CheckGetTools.CircleCheckGetNewName(
                uiDocument.Document.GetElements<ViewDrafting>().Select(o => o.Name).ToList(), SystemName);
            ViewDrafting re;
            using (Transaction trans = new Transaction(uiDocument.Document, "创建轴测图"))
            {
                trans.Start();
                // View creation, naming, scale and crop all happen in one transaction, because
                // Revit requires an open transaction to modify the document.
                re = uiDocument.Document.CreateViewDrafting();
                View view = re;
                RevitVersionFuncs.SetViewName(ref view, SystemName);
                re = view as ViewDrafting;
                re.Scale = scale;
                // The crop box spans -50 to 50 in X and Y, in Revit internal units (feet), centred
                // on the origin.
                re.CropBox = new BoundingBoxXYZ
                {
                    Min = new XYZ(-50, -50, 0),
                    Max = new XYZ(50, 50, 0)
                };
                trans.Commit();
            }
            ActivateView(re);
            return re;
        }
        /// <summary>
        /// 设置激活
        /// </summary>
        /// <param name="v4dst">要激活的视图</param>
        private void ActivateView(View v4dst)
        {
            if (v4dst == null)
                return;
            // The view is switched only when it differs from the current one; the refresh always
            // runs.
            if (uiDocument.ActiveView.Id != v4dst.Id)
                uiDocument.ActiveView = v4dst;

            uiDocument.RefreshActiveView();
        }
        /// <summary>
        /// 递归收集相连的管道与管件
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="firstele"></param>
        private void CollectConnectedElements(Element ele, Element firstele)
        {
            List<Connector> conns = null;
            if (ele is Pipe)
            {
                // Each pipe reached becomes the firstele passed down to its neighbours, replacing
                // the caller's value.
                firstele = ele;
                conns = (ele as Pipe).GetPipeALLConnector().OrderBy(o => o.GetMEPConnectorInfo().GetFittingHeadOrTailNumber()).ToList();
                DrawPipeLineData pipelineData = new DrawPipeLineData(ele);
                // The pipe is marked as processed before its neighbours are visited. Without this,
                // a connected loop would recurse without end.
                processedElements.Add(ele);
                pipeLines.Add(pipelineData);
                for (int i = 0; i < conns.Count; i++)
                {
                    var left = conns[i];
                    DrawFittData fittingData = new DrawFittData(left);
                    pipelineData.AddFitData(fittingData);
                    if (left.IsConnected)
                    {
                        var right = left.GetConnectConnector();
                        if (right != null)
                        {
                            var connectEle = right.Owner;
                            if (connectEle.Category.Id.IntegerValue == -2008055 || connectEle.Category.Id.IntegerValue == -2008049 || connectEle.Category.Id.IntegerValue == -2008099)
                            {
                                fittingData.ResetRepElement(connectEle);
                            }
                            else
                            {
                                fittingData.RepresentElement = connectEle;
                            }
                            // Depth-first recursion into each unvisited neighbour, so the
                            // recursion depth grows with the length of the connected run.
                            if (!IsAlreadyCollected(right.Owner))
                            {
                                CollectConnectedElements(right.Owner, firstele);
                            }
                        }
                    }
                }
            }
            else if (ele is FamilyInstance)
            {
                conns = ele.GetElementAllConnector().OrderBy(o => o.GetMEPConnectorInfo().GetFittingHeadOrTailNumber()).ToList();
                if (conns == null)
                {
                    return;
                }
                processedElements.Add(ele);
                for (int i = 0; i < conns.Count; i++)
                {
                    var left = conns[i];

                    if (left.IsConnected)
                    {
                        var right = left.GetConnectConnector();
                        if (right != null && !IsAlreadyCollected(right.Owner))
                        {
                            CollectConnectedElements(right.Owner, firstele);
                        }
                    }
                }
                // Only these two category ids are recorded as fittings, and they are added only
                // after all their neighbours have been walked.
                if (ele.Category.Id.IntegerValue == -2008055 || ele.Category.Id.IntegerValue == -2008099)
                {
                    fittings.Add(new DrawFittData(ele));
                }
            }
        }
        /// <summary>
        /// 是否已收集过该图元
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private bool IsAlreadyCollected(Element element)
        {
            ElementIdMatcher matcher = new ElementIdMatcher();
            matcher.ReferenceElement = element;
            // Elements are compared by element id through ElementIdMatcher, with a linear scan of
            // processedElements.
            return processedElements.Any(matcher.IsSameElementId);
        }
        /// <summary>
        /// 整理管件数据并计算绘制位置
        /// </summary>
        private void PrepareDrawPositions(XYZ pickPoint)
        {
            progressForm.SetMaxValue(7);
            progressForm.Text = "绘制轴测图中......";
            progressForm.RefreshProgressBar();
            progressForm.RefreshProgressBar();
            // Representing elements are replaced before the pipe-end fittings are gathered, so the
            // matching below sees the replaced values.
            ReplaceRepresentElements();
            progressForm.RefreshProgressBar();
            var re = new List<DrawFittData>();
            for (int i = 0; i < pipeLines.Count; i++)
            {
                // Only pipe-end entries that have a representing element can match a standalone
                // fitting.
                re.AddRange(pipeLines[i].Fitts.Where(o => o.RepresentElement != null));
            }
            progressForm.RefreshProgressBar();
            FittingIndexMatcher matcher = new FittingIndexMatcher();
            matcher.Owner = this;
            for (matcher.Index = 0; matcher.Index < fittings.Count; matcher.Index++)
            {
                // For each standalone fitting, the first pipe-end entry representing the same
                // element replaces it. Both lists then share that object, so positions computed
                // later apply to both.
                DrawFittData ele = re.Find(matcher.IsRepresentingSameElement);
                if (ele != null)
                {
                    fittings[matcher.Index] = ele;
                }
            }
            progressForm.RefreshProgressBar();
            // Axis scaling is applied before draw positions are computed from the pipe lines and
            // fittings.
            ApplyAxisScale();
            progressForm.RefreshProgressBar();
            // Both lists are passed by ref, so the position routine can replace them as well as
            // update their entries.
            IsometricDrawingTools.PipeLineDataPosGetDrawPos(ref pipeLines, ref fittings);
        }
    }
}
