/*
 * Adds notes to an isometric pipe drawing: it places fixture labels and pipe diameter labels as
 * annotation symbols in Revit, and picks a system legend family symbol by name.
 * MarkPlumbingFixture and MarkPipeDiameter each work inside their own transaction. Both walk the
 * shared pipeLines collection, advance the shared progressForm and return false as soon as its
 * stop flag is set. Fixture labels come from matching instance or family-and-type names against a
 * fixed substring table, and each is placed at the fitting's drawing point shifted along the pipe
 * by half the symbol height times the view scale. Diameter labels go only on runs chosen by their
 * length and by what their fittings connect to.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using WelviVio.Controls;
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
    /// 标记管理类
    /// </summary>
    public partial class IsometricDrawingManager
    {
        /// <summary>
        /// 获取对应类型的注释符号族
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="keys"></param>
        /// <param name="keyValue"></param>
        /// <param name="fautlyTyppe"></param>
        /// <param name="bic"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FamilySymbol FindSystemLegendSymbol(Document doc, List<ListItem> keys, string keyValue, string fautlyTyppe, BuiltInCategory bic)
        {
            // Any exception raised while matching or reading the family is swallowed, so on
            // failure the caller gets null.
            try
            {
                if (keys != null && !string.IsNullOrWhiteSpace(keyValue))
                {
                    // The name is normalized for the category first, and every substring test
                    // below uses the normalized value.
                    keyValue = NormalizeLegendName(keyValue, bic);
                    // A key matches when its ItemValue occurs anywhere inside the name, so several
                    // keys can match at once.
                    List<ListItem> truelist = keys.FindAll((ListItem l) => { return keyValue.Contains(l.ItemValue); });
                    if (truelist.Count < 1)
                    {
                        // Fallback that retries with the last character dropped: for "ABC1" the
                        // test runs against "ABC". A one-character name leaves an empty string
                        // here.
                        truelist = keys.FindAll((ListItem l) => { return keyValue.Remove(keyValue.Length - 1).Contains(l.ItemValue); });
                    }
                    if (truelist.Count > 0)
                    {
                        // Preference among the matches: first a bound object whose text contains
                        // "图例Ⅰ", then any whose text contains "图例", and otherwise the first match.
                        ListItem listItem = truelist.Find((ListItem s) => { return s.BindedObj.ToString().Contains("图例Ⅰ"); });
                        if (listItem == null)
                        {
                            listItem = truelist.Find((ListItem s) => { return s.BindedObj.ToString().Contains("图例"); });
                        }

                        if (listItem == null)
                        {
                            listItem = truelist[0];
                        }
                        if (listItem != null)
                        {
                            string error = string.Empty;
                            // The chosen item's Tag must convert to an integer system type. A
                            // non-numeric Tag throws, and the method then ends in the null return.
                            int pipesystemtype = Convert.ToInt32(listItem.Tag);
                            return new SpaceFamilyDataReader().GetSystemLegendFamilySymbol(pipesystemtype, fautlyTyppe, doc, bic, ref error);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// 查找支管对应的管件
        /// </summary>
        /// <param name="pipedrawdata"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DrawFittData FindConnectedFitting(DrawPipeLineData pipedrawdata, DrawFittData branch)
        {
            // Looks for a fitting of this run that already has corresponding fittings and whose
            // element is directly connected to the branch's element. Returns null if there is
            // none.
            if (pipedrawdata != null && branch != null && branch.RepresentElement != null)
            {
                // Only fittings with at least one entry in CorrFitts are candidates.
                List<DrawFittData> cfitts = pipedrawdata.Fitts.FindAll((DrawFittData f) => { return f.CorrFitts.Count > 0; });
                // If the branch already appears in some candidate's CorrFitts, no search is made
                // and the method returns null.
                if (!cfitts.Exists((DrawFittData f) => { return f.CorrFitts.Contains(branch); }))
                {
                    // Only connectors that belong to an MEP system are followed.
                    List<Connector> connectors = HYRevitTools.GetElementAllConnector(branch.RepresentElement).FindAll((Connector c) => { return c.MEPSystem != null; });
                    foreach (Connector c in connectors)
                    {
                        foreach (Connector r in c.AllRefs)
                        {
                            // Elements are compared by integer id. The first connected owner that
                            // is a candidate wins, in connector order and then reference order.
                            DrawFittData thepipefitt = cfitts.Find((DrawFittData f) => { return f.RepresentElement.Id.IntegerValue == r.Owner.Id.IntegerValue; });
                            if (thepipefitt != null)
                            {
                                return thepipefitt;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 标记卫浴设施
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool MarkPlumbingFixture()
        {
            // A host that is not a plumbing system skips all the work and still returns true.
            if (IsPlumbingElement())
            {
                using (Transaction ts = new Transaction(uiDocument.Document, "标记卫浴设施"))
                {
                     ts.Start();
                    // Looking up or loading the note family, and creating every note, all happen
                    // inside this one transaction.
                    AnnotationSymbolType annotationSymbolType = LoadAnnotationSymbolType(uiDocument.Document, "RME_卫浴设施标记");
                    // If the note family can't be found or loaded, the transaction is committed
                    // with no notes in it.
                    if (annotationSymbolType != null)
                    {
                        Dictionary<string, string> prefixDic = BuildTextMappings();
                        // Computed once for the symbol type and then used as the offset for every
                        // note.
                        double halfAnnoSymbolHeight = GetSymbolHalfWidth(annotationSymbolType, uiDocument.ActiveView.Scale);
                        List<DrawFittData> markedFittDatas = new List<DrawFittData>();
                        // The bar gets one step per run plus two extra steps.
                        progressForm.SetMaxValue(pipeLines.Count + 2);
                        progressForm.Text = "标记卫浴设施";
                        for (int i = 0; i < pipeLines.Count; i++)
                        {
                            foreach (DrawFittData fitt in pipeLines[i].Fitts)
                            {
                                // A fixture shared by several runs gets only one note. Fixtures
                                // are matched by element id, connected or fake-connected, across all runs.
                                if (IsOfCategory(fitt, BuiltInCategory.OST_PlumbingFixtures) && !markedFittDatas.Exists((DrawFittData f) => { return IsSameFitting(f, fitt); }))
                                {
                                    // The note point is the fixture's drawing point pushed along
                                    // the pipe direction by the half height.
                                    XYZ point = GetLabelPoint(pipeLines[i], fitt, halfAnnoSymbolHeight);
                                    string noteinfo = GetFittingLabel(fitt, prefixDic);
                                    // The note is placed in the active view. If the cast to
                                    // AnnotationSymbol fails, no text is set, but the fixture
                                    // still counts as marked.
                                    AnnotationSymbol annotationSymbol = uiDocument.Document.Create.NewFamilyInstance(point, annotationSymbolType, uiDocument.ActiveView) as AnnotationSymbol;
                                    if (annotationSymbol != null)
                                    {
                                        // The parameter is looked up by name. If the family lacks
                                        // it, the note keeps its default text.
                                        Parameter annotationSymbolParam = annotationSymbol.GetParameter("详细note信息");
                                        if (annotationSymbolParam != null)
                                        {
                                            annotationSymbolParam.Set(noteinfo);
                                        }
                                    }
                                    markedFittDatas.Add(fitt);
                                }
                            }
                            // Progress advances once per run, not once per fixture.
                            progressForm.RefreshProgressBar();
                            if (progressForm.m_stopTag)
                            {
                                // Returning from inside the using block disposes the started
                                // transaction without a commit, so Revit rolls back the notes
                                // placed so far.
                                return false;
                            }
                        }
                        // Regenerates so the model reflects the new notes before the transaction
                        // is committed.
                        uiDocument.Document.Regenerate();
                    }
                    ts.Commit();
                }
            }
            return true;
        }

        /// <summary>
        /// 判断是否绘制给排水系统
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsPlumbingElement()
        {
            // The decision rests only on the host system element's name. A null host or a blank
            // name gives false.
            if (hostElement != null && !string.IsNullOrWhiteSpace(hostElement.Name))
            {
                // Both this check and the next one return true; they differ only in the text they
                // look for.
                if (hostElement.Name.Contains("WSLG") || hostElement.Name.Contains("渭?"))
                {
                    return true;
                }

                if (hostElement.Name.Contains("PSLG") || hostElement.Name.Contains("瀰"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取卫浴设施名称对应的标记字段
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Dictionary<string, string> BuildTextMappings()
        {
            // FindMappedValue matches these keys as substrings of family names and takes the first
            // hit in dictionary enumeration order. Several keys share a code; for example, all
            // three basin entries map to XMP.
            return new Dictionary<string, string>() {
                {"坐式大便器","ZZDBQ"},
                {"蹲便器","DBQ"},
                {"小便器","XBQ"},
                {"化妆盆","HZMP"},
                {"洗涤盆","XDP"},
                {"洗菜盆/水槽（可选 LDB3600）","XDP"},
                {"洗衣机水嘴","LDB3710"},
                {"洗衣机给水龙头（可选 LDB3710、LDB3740）","LDB3710"},
                {"洗面盆","XMP"},
                {"台式洗脸盆（可选 LDB3050、LDB3051）","XMP"},
                {"台式洗脸盆（可选单孔及三孔龙头）","XMP"}
             };
        }

        /// <summary>
        /// 获取注释符号高度的一半（按比例缩放）
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private double GetSymbolHalfWidth(AnnotationSymbolType o, double s)
        {
            // The span measured is along Y: the distance from Min to (Min.X, Max.Y) is the box
            // height. Example: box Y from 0 to 0.02 at scale 100 gives 0.02 / 2 * 100 = 1.0. A
            // null type gives 0, which GetLabelPoint treats as no shift.
            if (o != null)
            {
                BoundingBoxXYZ boundingBox = o.get_BoundingBox(uiDocument.ActiveView);
                return new XYZ(boundingBox.Min.X, boundingBox.Min.Y, 0.0).DistanceTo(new XYZ(boundingBox.Min.X, boundingBox.Max.Y, 0.0)) / 2.0 * s;
            }
            return 0.0;
        }

        /// <summary>
        /// 是否绘制指定的管件
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsInCategories(DrawFittData o, List<BuiltInCategory> s)
        {
            // True when the fitting's instance category matches any category in the list. A null
            // instance or a null list gives false.
            FamilyInstance familyInstance = GetFittingInstance(o);
            if (familyInstance != null && s != null && s.Exists((BuiltInCategory bic) => { return familyInstance.Category.Id.IntegerValue == (int)bic; }))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 是否管件对应的FamilyInstane为指定的BuiltInCategory
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsOfCategory(DrawFittData o, BuiltInCategory s)
        {
            // For a built-in category, the category id's integer value equals the BuiltInCategory
            // enum value, which is why the cast comparison works.
            FamilyInstance familyInstance = GetFittingInstance(o);
            if (familyInstance != null && familyInstance.Category.Id.IntegerValue == (int)s)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取并计算标记所在的位置
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private XYZ GetLabelPoint(DrawPipeLineData o, DrawFittData s, double t)
        {
            // The shift is t times the direction GetPipeDirection returns at the drawing point; t
            // of zero or less leaves the point as is. Example: DrawPt (10,5,0), direction (1,0,0)
            // and t 1.0 give (11,5,0). A null fitting gives the origin.
            if (s != null)
            {
                XYZ pt = XYZ.Zero;
                XYZ v = GetPipeDirection(o, s.DrawPt);
                if (t > 0.0)
                {
                    pt = v.Multiply(t);
                }

                return s.DrawPt + pt;
            }
            return XYZ.Zero;
        }

        /// <summary>
        /// 获取卫浴设施的标记信息
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetFittingLabel(DrawFittData o, Dictionary<string, string> s)
        {
            // The instance name is tried first, then the family-and-type text. If neither contains
            // a known key, the label falls back to "其他".
            string noteinfo = string.Empty;
            FamilyInstance familyInstance = GetFittingInstance(o);
            if (familyInstance != null)
            {
                noteinfo = FindMappedValue(familyInstance.Name, s);
                if (string.IsNullOrWhiteSpace(noteinfo))
                {
                    Parameter familyParam = familyInstance.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
                    if (familyParam != null)
                    {
                        noteinfo = FindMappedValue(familyParam.AsValueString(), s);
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(noteinfo))
            {
                noteinfo = "其他";
            }
            return noteinfo;
        }

        /// <summary>
        /// 根据字典表中的键返回对应的值
        /// </summary>
        /// <param name="o"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string FindMappedValue(string o, Dictionary<string, string> s)
        {
            // Returns the value of the first key, in enumeration order, that occurs inside o. For
            // example, "坐式大便器-标准" gives "ZZDBQ". The result is empty when nothing matches or when
            // the input is null or blank.
            string st = string.Empty;
            if (s != null && !string.IsNullOrWhiteSpace(o))
            {
                foreach (string key in s.Keys)
                {
                    if (o.Contains(key))
                    {
                        st = s[key];
                        break;
                    }
                }
            }
            return st;
        }

        /// <summary>
        /// 获取符号类型
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="familyName"></param>
        /// <param name="symbolname"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private AnnotationSymbolType LoadAnnotationSymbolType(Document doc, string familyName, string symbolname = "")
        {
            // Searches the document first, by exact family name. Only when the family is absent
            // does it load the .rfa from the product's family folder for this Revit version.
            AnnotationSymbolType annotationSymbolType = null;
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            Family hvacFamily = collector.OfClass(typeof(Family)).Cast<Family>().ToList().Find((Family f) => { return f.Name == familyName; });
            if (hvacFamily == null)
            {
                string exampleFMLYPath = System.IO.Path.Combine(Product.FamilyLocation, RevitVersion.GetVersionNumber(doc), "卫浴设施标记族", familyName + ".rfa");
                // If the file doesn't exist, nothing is loaded and the method returns null.
                if (System.IO.File.Exists(exampleFMLYPath))
                {
                    doc.LoadFamily(exampleFMLYPath, out hvacFamily);
                }
            }

            if (hvacFamily != null)
            {
                // With no symbol name, the family's first symbol is used. A symbol that isn't an
                // AnnotationSymbolType gives null through the as-cast.
                if (string.IsNullOrEmpty(symbolname))
                {
                    annotationSymbolType = hvacFamily.GetSymbols().First() as AnnotationSymbolType;
                }
                else
                {
                    annotationSymbolType = hvacFamily.GetSymbols().Find((FamilySymbol s) => { return s.Name == symbolname; }) as AnnotationSymbolType;
                }
            }
            return annotationSymbolType;
        }

        /// <summary>
        /// 标记管线直径
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool MarkPipeDiameter()
        {
            // Steps set aside for the preparation stage: 4 when there are fewer than 40 runs,
            // otherwise one per ten runs (125 runs give 12). The loops below spend a third, a
            // third and a quarter of them; 12 gives 4 + 4 + 3.
            int ptrecount = pipeLines.Count < 40 ? 4 : (pipeLines.Count / 10);
            progressForm.SetMaxValue(pipeLines.Count + ptrecount + 2);
            progressForm.Text = "准备数据";

            for (int i = 0; i < ptrecount / 3; i++)
            {
                progressForm.RefreshProgressBar();
            }

            userSetting.GetDiameterMarkSetting();

            List<PrefixSetting> prefixSettings = userSetting.GetAllPrefixSetting();

            for (int i = 0; i < ptrecount / 3; i++)
            {
                progressForm.RefreshProgressBar();
            }

            List<DrawPipeLineData> pipelinedatas = pipeLines.Where((DrawPipeLineData pd) =>
            {
                if (pd.RepresentElement is Pipe)
                {
                    return true;
                }
                return false;
            }).ToList();

            for (int i = 0; i < ptrecount / 4; i++)
            {
                progressForm.RefreshProgressBar();
            }

            // Collects the runs that will receive diameter labels.
            List<DrawPipeLineData> drangDrawPipeDatas = new List<DrawPipeLineData>();
            for (int i = 0; i < pipeLines.Count; i++)
            {
                DrawPipeLineData pipeData = pipeLines[i];
                // The threshold equals 300 mm expressed in Revit's internal feet. Runs at or below
                // it are never chosen and don't advance the progress bar.
                if (pipeData.PipeLength > 0.9842519685039369)
                {
                    // This value equals 5000 mm in feet. Runs at least this long are chosen
                    // without looking at their fittings.
                    if (pipeData.PipeLength >= 16.404199475065617)
                    {
                        drangDrawPipeDatas.Add(pipeData);
                        continue;
                    }

                    bool hasdrang = false;
                    for (int j = 0; j < pipeData.Fitts.Count; j++)
                    {
                        // For each fitting, the runs related to it are checked. The run is chosen
                        // if any of them is a family instance whose family FUNCTION_PARAM reads 2,
                        // or a pipe of length 5 or more.
                        List<DrawPipeLineData> cpipelinedata = IsometricDrawingTools.GetFittRelatedPipeData(pipeData.Fitts[j], pipeData, pipeLines);
                        if (cpipelinedata != null && cpipelinedata.Count > 0)
                        {
                            if (cpipelinedata.Any((DrawPipeLineData d) =>
                            {
                                if (d.RepresentElement is FamilyInstance)
                                {
                                    FamilyInstance familyInstance = d.RepresentElement as FamilyInstance;
                                    if (familyInstance != null && familyInstance.Symbol != null && familyInstance.Symbol.Family != null && familyInstance.Symbol.Family.get_Parameter(BuiltInParameter.FUNCTION_PARAM) != null)
                                    {
                                        return familyInstance.Symbol.Family.get_Parameter(BuiltInParameter.FUNCTION_PARAM).AsInteger() == 2;
                                    }
                                }
                                return false;
                            }))
                            {
                                hasdrang = true;
                                break;
                            }

                            if (cpipelinedata.Any((DrawPipeLineData d) =>
                            {
                                if (d.RepresentElement is Pipe)
                                {
                                    if (d.PipeLength >= 5)
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            }))
                            {
                                hasdrang = true;
                                break;
                            }
                        }
                    }
                    if (hasdrang)
                    {
                        drangDrawPipeDatas.Add(pipeData);
                    }
                    progressForm.RefreshProgressBar();
                    if (progressForm.m_stopTag)
                    {
                        return false;
                    }
                }
            }
            // If no run qualified, the longest run overall is used, so at least one run is
            // labelled.
            if (drangDrawPipeDatas.Count == 0)
            {
                drangDrawPipeDatas.Add(pipeLines.OrderBy((DrawPipeLineData d) => { return d.PipeLength; }).Last());
            }
            // The prefix is chosen from the pipe type name of the first selected run. A setting
            // matches when its SystemType occurs in that name; with no match, the first setting's
            // prefix is used.
            string pipesystename = (drangDrawPipeDatas.First().RepresentElement as Pipe).PipeType.Name;
            PrefixSetting prefixSetting = (from f in prefixSettings where pipesystename.Contains(f.SystemType) select f).FirstOrNull();
            string prefix = prefixSetting == null ? prefixSettings.First().PrefixValue : prefixSetting.PrefixValue;
            CommonFont font = userSetting.GetFontSetting();
            // The width of the sample text "o 999" in the label font, scaled by the drafting view
            // scale, is passed to the per-line overload as the label width.
            double textwidth = "o 999".CalFontWidthAndHeight(font.Font, font.FontHeight, font.FontGWRotia, RevitVersion.Version)[0] * draftingView.Scale;
            // Runs in this list get extra width reserved for the pipe word computed below.
            List<DrawPipeLineData> valveDataList = GetLongestPipes();
            double valveWidth = 0;
            string valveName = ResolvePipeWord(uiDocument.Document);
            if (!string.IsNullOrEmpty(valveName))
            {
                // Scaled by the view scale and then divided by 304.8, the millimetres in a foot;
                // textwidth gets no such division.
                valveWidth = valveName.CalFontWidthAndHeight(font.Font, font.FontHeight, font.FontGWRotia, RevitVersion.Version)[0] * draftingView.Scale / 304.8;
            }

            using (Transaction ts = new Transaction(uiDocument.Document, "标记管道管径"))
            {
                ts.Start();
                // The label family must already be in the document, because it is not loaded here.
                // When it is absent, a message is shown and the empty transaction is committed.
                AnnotationSymbolType annotationSymbolType = IsometricDrawingTools.GetFamilySymbolByFamilyAndSymbolName("WSG_管径标记", "", uiDocument.Document);
                if (annotationSymbolType != null)
                {
                    // The progress bar is reset to one step per selected run plus two.
                    progressForm.SetMaxValue(drangDrawPipeDatas.Count + 2);
                    progressForm.Text = "标记管径";

                    for (int i = 0; i < drangDrawPipeDatas.Count; i++)
                    {
                        // The label text is the prefix followed by the run's diameter; for
                        // example, prefix "DN" and diameter 50 give "DN50".
                        string notinfo = prefix + drangDrawPipeDatas[i].PipeDiameter;
                        // The detail lines drawn for this run are found by reference equality with
                        // the run data.
                        IsometricDetailLine isometricDetailLine = detailLines.Find((IsometricDetailLine icl) => { return icl.PipeLineData == drangDrawPipeDatas[i]; });
                        bool needMarkValve = valveDataList.Contains(drangDrawPipeDatas[i]);
                        // Each segment of the run gets its own label, except the segments that
                        // CheckDetailLineIsXuXian flags.
                        for (int j = 0; j < isometricDetailLine.DrawDetailLineList.Count; j++)
                        {
                            DetailCurve detailCurve = isometricDetailLine.DrawDetailLineList[j];
                            if (!IsometricDrawingTools.CheckDetailLineIsXuXian(detailCurve))
                            {
                                Line line = IsometricDrawingTools.GetDetailCurveLine(detailCurve);
                                // The extra width is passed only for runs in the longest-pipe
                                // list; other runs pass 0.
                                MarkPipeDiameter(annotationSymbolType, line, notinfo, textwidth, font.TubeDistance, needMarkValve ? valveWidth : 0);
                            }
                        }
                        progressForm.RefreshProgressBar();
                        if (progressForm.m_stopTag)
                        {
                            // Stopping returns inside the using block, so the transaction is
                            // disposed without a commit and the labels placed so far are rolled
                            // back.
                            return false;
                        }
                    }

                }
                else
                {
                    HYMessageBox.Show("请等待公司提供标记《WSG_管径标记》族!");
                }
                ts.Commit();
            }
            return true;
        }
    }
}
