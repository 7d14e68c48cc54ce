/*
 * Places text annotations in the active view of an isometric drawing, carrying the pipe system
 * word. The word comes from ResolvePipeWord, either user-set text or the piping system type's
 * abbreviation. When that word is blank, MarkWordOnPipeLine and MarkInHome open no transaction.
 * Each placing method loads an annotation symbol type inside its own transaction, creates
 * instances at points taken from drawn detail lines or fitting draw points, and fills named
 * parameters. The view-name label is placed below the drawing and sized from the measured width of
 * its text.
 */
#region 引用命名空间
using Assist;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using WelviVio.HVAC;
using WelviVio.LIB;
using WelviVio.Revit;
using RMEDraw.IsometricDrawing;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion
namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// 绘制轴测图管理类
    /// </summary>
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// 标记管路上的字的方法
        /// </summary>
        void MarkWordOnPipeLine()
        {
            //获取需标记的管路数据
            List<DrawPipeLineData> lstFinalCrossDatas = GetLongestPipes();
            //获取管路类型代号文字
            string strPipeTag = ResolvePipeWord(uiDocument.Document);
            //如果不为空或空格
            if (!string.IsNullOrWhiteSpace(strPipeTag))
            {
                // All placements, rotations and parameter writes below share this one transaction.
                // An exception before Commit rolls them all back when the using block disposes it.
                using (Transaction tran = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(3392)))
                {
                    tran.Start();
                    //获取管路上的字的族类型
                    AnnotationSymbolType tSymbolType = LoadAnnotationSymbolType(uiDocument.Document, GuidStringDictionary.GetString(3432), "");
                    // If the symbol type cannot be loaded, the transaction is still committed,
                    // with no labels in it.
                    if (tSymbolType != null)
                    {
                        //遍历放置标记
                        for (int j = 0; j < lstFinalCrossDatas.Count; j++)
                        {
                            // Each marked run needs a drawn-line record whose PipeLineData is that
                            // run. Every line in that record's list is then considered for a label.
                            List<DetailCurve> lstDetail = detailLines.Find(d => d.PipeLineData == lstFinalCrossDatas[j]).DrawDetailLineList;
                            // Each line of the matching record is checked, so a run drawn as
                            // several segments can get one label per segment.
                            for (int a = 0; a < lstDetail.Count; a++)
                            {
                                // Lines that the drawing tools report as XuXian are skipped and
                                // get no label.
                                if (!IsometricDrawingTools.CheckDetailLineIsXuXian(lstDetail[a]))
                                {
                                    Line tDetailLine = (lstDetail[a].GeometryCurve as Line);
                                    // The label sits at the segment midpoint. For example,
                                    // endpoints (0,0,0) and (4,2,0) give (2,1,0).
                                    XYZ tInsPoint = (tDetailLine.GetEndPoint(0) + tDetailLine.GetEndPoint(1)) / 2;
                                    // The direction points from end 1 to end 0, so that example
                                    // gives (-4,-2,0) normalized. OrientToView then adjusts it
                                    // before the label is aligned to it.
                                    XYZ tDetailDirVector = (tDetailLine.GetEndPoint(0) - tDetailLine.GetEndPoint(1)).Normalize();
                                    tDetailDirVector = OrientToView(uiDocument.Document, tDetailDirVector);
                                    AnnotationSymbol tAnno = uiDocument.Document.Create.NewFamilyInstance(tInsPoint, tSymbolType, uiDocument.ActiveView) as AnnotationSymbol;
                                    //旋转角度
                                    double bro = HYRevitTools.GetTwoVectorAngle(tAnno.HandOrientation.Normalize(), tDetailDirVector, XYZ.BasisZ);
                                    // Angles under 0.001 radians count as already aligned. The
                                    // rotation axis is vertical through the insertion point, so
                                    // the label turns in place around its own anchor.
                                    if (Math.Abs(bro) >= 0.001)
                                    {
                                        ElementTransformUtils.RotateElement(uiDocument.Document, tAnno.Id, Line.CreateUnbound(tInsPoint, XYZ.BasisZ), bro);
                                    }
                                    // A symbol without this parameter is still placed, just
                                    // without the word.
                                    Parameter tPara = tAnno.GetParameter(GuidStringDictionary.GetString(3452));
                                    if (tPara != null)
                                    {
                                        tPara.Set(strPipeTag);
                                    }
                                }
                            }
                        }
                    }
                    tran.Commit();
                }
            }
        }
        /// <summary>
        /// 获取管路类型代号文字
        /// </summary>
        /// <returns></returns>
        string ResolvePipeWord(Document doc)
        {
            // Stays empty when no source yields a word. Both marking methods treat an empty word
            // as a reason to place nothing.
            string strSystem = string.Empty;
            //直接使用设置代号
            if (drawingForm.CheckIsUseSetPipeWord())
            {
                // User-set text is returned exactly as entered. The stripping further down applies
                // only to the abbreviation path.
                strSystem = drawingForm.GetPipeSysSetTxt();
            }
            else
            {
                //尝试从系统中识别代号
                if (pipingSystem != null)
                {
                    // Without a piping system, or with a blank type abbreviation, the result stays
                    // empty.
                    ElementId tTypeId = pipingSystem.GetTypeId();
                    PipingSystemType tPipeSysType = doc.GetElement(tTypeId) as PipingSystemType;
                    if (tPipeSysType != null && !string.IsNullOrWhiteSpace(tPipeSysType.Abbreviation))
                    {
                        strSystem = tPipeSysType.Abbreviation;
                    }
                }
                //剔除无效字符
                if (!string.IsNullOrWhiteSpace(strSystem))
                {
                    // Two dictionary strings are removed from the abbreviation. An abbreviation
                    // made only of them ends up empty, so no labels follow.
                    strSystem = strSystem.Replace(GuidStringDictionary.GetString(3464), "").Replace(GuidStringDictionary.GetString(1852), "");
                }
            }
            return strSystem;
        }
        /// <summary>
        /// 标记户内的方法
        /// </summary>
        bool MarkInHome()
        {
            //获取系统名称
            string strSys = ResolvePipeWord(uiDocument.Document);
            //如果不为空或空格
            if (!string.IsNullOrWhiteSpace(strSys))
            {
                using (Transaction tran = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(3476)))
                {
                    tran.Start();
                    //放置标记
                    AnnotationSymbolType tSymbolType = LoadAnnotationSymbolType(uiDocument.Document, GuidStringDictionary.GetString(3500), "");
                    if (tSymbolType != null)
                    {
                        //根据视图比例计算标记的半宽
                        double dlength = GetSymbolHalfWidth(tSymbolType, uiDocument.ActiveView.Scale);
                        // The bar's maximum is one step per run plus two. This loop advances one
                        // step per run.
                        progressForm.SetMaxValue(pipeLines.Count + 2);
                        progressForm.Text = GuidStringDictionary.GetString(3524);
                        //遍历放置
                        for (int i = 0; i < pipeLines.Count; i++)
                        {
                            // The label anchors on the first fitting record that has neither a
                            // represent element nor a fake connect element. Runs without such a
                            // record are skipped, but they still advance the bar.
                            DrawFittData tFittData = pipeLines[i].Fitts.Find(data => data.RepresentElement == null && data.FakeConnectElement == null);
                            if (tFittData != null)
                            {
                                string strStart = string.Empty;
                                // The run's instance comments supply the second text. A run whose
                                // comments are blank gets no label.
                                Parameter tPara = pipeLines[i].RepresentElement.GetParameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
                                if (tPara != null)
                                {
                                    strStart = tPara.AsString();
                                }
                                if (!string.IsNullOrWhiteSpace(strStart))
                                {
                                    // The half width, derived from the view scale, is passed along
                                    // so the label point can leave room for the symbol.
                                    XYZ tInsPoint = GetLabelPoint(pipeLines[i], tFittData, dlength);
                                    AnnotationSymbol tAnno = uiDocument.Document.Create.NewFamilyInstance(tInsPoint, tSymbolType, uiDocument.ActiveView) as AnnotationSymbol;
                                    Parameter tPara1 = tAnno.GetParameter(GuidStringDictionary.GetString(3550));
                                    if (tPara1 != null)
                                    {
                                        tPara1.Set(strSys);
                                    }
                                    // The same variable is reused for the second parameter. The
                                    // system word and the comment text go into two separate fields
                                    // of one symbol.
                                    tPara1 = tAnno.GetParameter(GuidStringDictionary.GetString(3556));
                                    if (tPara1 != null)
                                    {
                                        tPara1.Set(strStart);
                                    }
                                }
                            }
                            progressForm.RefreshProgressBar();
                            // Returning here leaves the using block without Commit. Disposal then
                            // rolls back every label placed so far, and false tells the caller
                            // that the user stopped.
                            if (progressForm.m_stopTag)
                            {
                                return false;
                            }
                        }
                    }
                    tran.Commit();
                }
            }
            // True also covers the blank-word case, in which nothing was placed.
            return true;
        }
        /// <summary>
        /// 绘制轴测图视图名称方法
        /// </summary>
        void MarkThisIsometricViewName()
        {
            // Collects the draw point of every fitting record on every run. Their extent decides
            // where the view name goes.
            List<XYZ> lstPt = new List<XYZ>();
            //遍历追加点
            for (int i = 0; i < pipeLines.Count; i++)
            {
                lstPt.AddRange(pipeLines[i].Fitts.Select(tFIttData => tFIttData.DrawPt));
            }
            //进行排序
            double xmin = lstPt.OrderBy(pt => pt.X).First().X;
            // The label is centred over the X span and set below the lowest point. 1000d / 304.8
            // turns 1000 mm into Revit's internal feet. For example, X from 0 to 10 with lowest Y
            // 2 puts it at (5, 2 − 3.2808, 0).
            double xmax = lstPt.OrderBy(pt => pt.X).Last().X;
            double ymin = lstPt.OrderBy(pt => pt.Y).First().Y;
            //视图名称标注位置
            XYZ txtPt = new XYZ((xmin + xmax) / 2, ymin - 1000d / 304.8, 0);
            //取得视图名称 
            string strViewName = draftingView.Name;
            //放置标签
            using (Transaction tran = new Transaction(uiDocument.Document, GuidStringDictionary.GetString(3562)))
            {
                // The view name is read before the transaction starts. The transaction covers only
                // creating the symbol and writing its parameters.
                tran.Start();
                //获取视图名称标注族类型
                AnnotationSymbolType ViewNameSymbolType = LoadAnnotationSymbolType(uiDocument.Document, GuidStringDictionary.GetString(3616), "");
                if (ViewNameSymbolType != null)
                {
                    AnnotationSymbol tViewNameAnno = uiDocument.Document.Create.NewFamilyInstance(txtPt, ViewNameSymbolType, uiDocument.ActiveView) as AnnotationSymbol;
                    Parameter tPara = tViewNameAnno.GetParameter(GuidStringDictionary.GetString(3632));
                    if (tPara != null)
                    {
                        tPara.Set(strViewName);
                    }
                    tPara = tViewNameAnno.GetParameter(GuidStringDictionary.GetString(3286));
                    if (tPara != null)
                    {
                        CommonFont tCFont = userSetting.GetFontSetting();
                        // The first entry of the measured size is divided by 304.8, like the
                        // offset above. The width parameter then follows the length of the view
                        // name in the user's font.
                        double FontWidth = StringTools.CalFontWidthAndHeight(strViewName, tCFont.Font, 3, 0.7, RevitVersion.Version)[0] / 304.8;
                        tPara.Set(FontWidth);
                    }
                }
                // Commit runs even when the symbol type failed to load, leaving the view
                // unchanged.
                tran.Commit();
            }
        }
        /// <summary>
        /// 根据Id获取Revit构件类
        /// </summary>
        /// <param name="ElementID"></param>
        /// <returns></returns>
        Element FindElementById(ElementId ElementID)
        => uiDocument.GetElementById(ElementID);
        /// <summary>
        /// 捕捉到构件类是否是截图框内的构件类的方法
        /// </summary>
        /// <param name="othree"></param>
        /// <returns></returns>
        bool IsInsideBoxOutline(Element othree)
        => IsometricDrawingTools.CheckBoxOutLineGetElement(pipingSystem as PipingSystem, othree);
        /// <summary>
        /// 外部点选方法获取到的Elementy类
        /// </summary>
        /// <param name="refer"></param>
        /// <returns></returns>
        Element GetElementByReference(Reference refer)
        => uiDocument.Document.GetElement(refer);
        /// <summary>
        /// 判断族实例类别是否有效
        /// </summary>
        /// <param name="tFaimi"></param>
        /// <returns></returns>
        bool IsValidFitting(FamilyInstance tFaimi)
        => IsTerminalCategory(tFaimi);
        /// <summary>
        /// 判断管件数据的代表构件是否为管件
        /// </summary>
        /// <param name="tempheight"></param>
        /// <returns></returns>
        bool IsRepresentElementValid(DrawFittData tempheight)
        => IsPartTypeFitting(tempheight.RepresentElement);
        /// <summary>
        /// 判断视图是否为当前活动视图
        /// </summary>
        /// <returns></returns>
        bool IsActiveView(UIView uiview)
        => uiview.ViewId == uiDocument.ActiveView.Id;
    }
}
