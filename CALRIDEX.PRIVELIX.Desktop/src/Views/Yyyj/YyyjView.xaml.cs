/*
 * Shows a regulation's HTML in webBrowser and lets the user search it, mark cited passages with
 * the yellow INS tags in tagBefore and tagAfter, mark the whole text, or remove marks. After a
 * successful change the handlers store the body's full innerHTML as YYDZ in the Dt_yyfg row whose
 * FGBM equals dr_currentfg's FGBM, and the marking handlers add a row copied from dr_currentfg
 * when none matches. Removal finds marks by searching the HTML for those exact tag strings, with
 * getPpStr, getJzzhzwStr and endWitehh aligning a selection with the body HTML. webBrowser_Loaded
 * and ShowContent load the page from the view model's FGContent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Yyyj;
using CALRIDEX.PRIRORIO.WPF.Controls;
using mshtml;
using System.Windows.Input;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Yyyj
{
    /// <summary>
    /// YyyjView.xaml 的交互逻辑
    /// </summary>
    public partial class YyyjView : MVVMWindow
    {
        /// <summary>
        /// Supplies Dt_yyfg and dr_currentfg, which every marking and removal handler reads when it
        /// records its result.
        /// </summary>
        YyyjViewModel yyyjjvm;
        /// <summary>
        /// Opening mark; the removal handlers look for this exact text in htmlText and innerHTML,
        /// so a mark written with any other spelling or attribute form is not recognised.
        /// </summary>
        String tagBefore = "<INS style=\"BACKGROUND-COLOR: yellow\">";
        String tagAfter = "</INS>";
        /// <summary>
        /// br, p and rn are peeled off the ends of a selection before it is wrapped; their lengths
        /// 4, 3 and 2 are repeated as literals in the Remove calls, so these strings and those
        /// counts must change together.
        /// </summary>
        String br = "<BR>";
        String p = "<P>";
        String rn = "\r\n";
        public YyyjView(YyyjViewModel vm):base(vm)
        {
            InitializeComponent();
            yyyjjvm = vm;
        }

        /// <summary>
        /// 根据关键字搜索文本中的文字，搜索到文本对应内容高亮显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearchZw_Click(object sender, RoutedEventArgs e)
        {

            mshtml.IHTMLTxtRange r;
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)webBrowser.Document;
            // Document is null until a page has been loaded into webBrowser, so the message sends
            // the user to the regulation search first.
            if (doc == null)
            {
                MessageDialog.Show("请至政策法规检索模块，查询得到法规正文", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
                return;
            }
            string sSearchKey = tbox.Text.Trim();
            //判断是否输入查询字符串
            if (sSearchKey == "")
            {
                return;
            }
            // With an existing selection, such as the previous hit, the range is collapsed to its
            // start and moved one character on, so a repeated click finds the next occurrence
            // instead of the same one.
            if (doc.selection.type.ToLower() != "none")
            {
                mshtml.IHTMLTxtRange tr = (mshtml.IHTMLTxtRange)doc.selection.createRange();
                r = tr;
                r.collapse(true);
                r.moveStart("character", 1);
            }
            else
            {
                // Without a selection the search covers the whole body.
                mshtml.IHTMLBodyElement body = (mshtml.IHTMLBodyElement)doc.body;
                r = body.createTextRange();
            }
            // findText with count 1 searches forward from the range start and, on success, narrows
            // the range to the match.
            if (r.findText(sSearchKey, 1, 0))
            {
                r.select();//搜索到对应的范围字段。将整个页面选中
            }
            else
            {
                // No further match: the existing selection is left unchanged.
                MessageDialog.Show("已搜索到文档结尾。", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
            }
        }
        /// <summary>
        /// 引用添加时，对DataTable的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnYyzj_Click(object sender, RoutedEventArgs e)
        {
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)webBrowser.Document;
            // htmlText is null when nothing is selected; a whitespace-only selection passes this
            // check, skips the wrapping below and still updates the table.
            mshtml.IHTMLTxtRange tr = doc.selection.createRange();
            if (tr.htmlText == null)//判断是否选择了待引用的文本
            {
                MessageDialog.Show("请选择待引用的章节", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
                return;
            }
            // A line break after a space becomes a single space; the check on the next line still
            // reads the unmodified htmlText.
            string str = tr.htmlText.Replace(" \r\n", " ");
            // A trailing CRLF, or one after the last CJK character as found by endWitehh, gets a
            // <BR> appended, which the trailing loop then moves outside the mark: 条文 plus CRLF
            // ends as 条文 inside the mark, followed by </INS>, <BR> and CRLF.
            if (tr.htmlText.EndsWith("\r\n") || endWitehh(tr.htmlText.ToString()))
            {
                str += "<BR>";
            }
            if (!string.IsNullOrWhiteSpace(tr.text))
            {
                // before and after start as the bare tags; markup peeled from the ends of str is
                // moved onto them so it stays outside the highlighted span.
                StringBuilder before = new StringBuilder(tagBefore);
                StringBuilder after = new StringBuilder(tagAfter);
                // Leading <BR> and <P> are each inserted in front of the opening tag, while
                // leading CRLFs are dropped; the loop stops at the first other character or when
                // str is empty.
                while (str.StartsWith(br) || str.StartsWith(p) || str.StartsWith(rn))
                {
                    if (str.StartsWith(br))
                    {
                        str = str.Remove(0, 4);
                        before.Insert(0, br);
                    }
                    else if (str.StartsWith(p))
                    {
                        str = str.Remove(0, 3);
                        before.Insert(0, p);
                    }
                    else
                    {
                        str = str.Remove(0, 2);
                    }
                }
                // Trailing <BR>, <P> and CRLF are each appended after the closing tag, so unlike
                // at the start CRLFs are kept.
                while (str.EndsWith(br) || str.EndsWith(p) || str.EndsWith(rn))
                {
                    if (str.EndsWith(br))
                    {
                        str = str.Remove(str.Length - 4, 4);
                        after.Append(br);
                    }
                    else if (str.EndsWith(p))
                    {
                        str = str.Remove(str.Length - 3, 3);
                        after.Append(p);
                    }
                    else
                    {
                        str = str.Remove(str.Length - 2, 2);
                        after.Append(rn);
                    }
                }
                // pasteHTML replaces the selected content with the marked HTML, and the range is
                // then collapsed to its end.
                tr.pasteHTML(before + str + after);
                tr.collapse(false);
            }
            // String.Equals(object) matches only when the current FGBM value is itself a string
            // with the same text; on a match YYDZ is overwritten with the whole body HTML and the
            // method returns.
            DataTable dt = yyyjjvm.Dt_yyfg;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                {
                    dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                    return;
                }
            }
            // No row for this regulation yet: a new one copies the descriptive columns from
            // dr_currentfg along with the marked HTML.
            DataRow dr = dt.NewRow();
            dr["FGBM"] = yyyjjvm.dr_currentfg["FGBM"];
            dr["BT"] = yyyjjvm.dr_currentfg["BT"];
            dr["WH"] = yyyjjvm.dr_currentfg["WH"];
            dr["FWRQ"] = yyyjjvm.dr_currentfg["FWRQ"];
            dr["FWDW"] = yyyjjvm.dr_currentfg["FWDW"];
            dr["YXX"] = yyyjjvm.dr_currentfg["YXX"];
            dr["ZW"] = yyyjjvm.dr_currentfg["ZW"];
            dr["YYDZ"] = doc.body.innerHTML;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Marks the selection like btnYyzj_Click, but places the tags around the span between the
        /// selection's first and last few plain-text characters as found in htmlText, so markup
        /// before and after that span stays outside the mark.
        /// </summary>
        private void btnYyzjN_Click(object sender, RoutedEventArgs e)
        {
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)webBrowser.Document;
            mshtml.IHTMLTxtRange tr = doc.selection.createRange();
            if (tr.htmlText == null)//判断是否选择了待引用的文本
            {
                MessageDialog.Show("请选择待引用的章节", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
                return;
            }
            string str = tr.htmlText;
            if (!string.IsNullOrWhiteSpace(tr.text))
            {
                // Anchors are the first and last up to 10 characters of the plain text, trimmed on
                // their outer side; a 25-character text gives characters 0–9 and 15–24, and a
                // 6-character text gives the whole text for both.
                string firstStr = tr.text.Substring(0, Math.Min(10, tr.text.Length)).TrimStart();
                string lastStr = tr.text.Substring(Math.Max(0, tr.text.Length - 10)).TrimEnd();
                if (firstStr.StartsWith(rn))
                {
                    firstStr = firstStr.Remove(0, 2);
                }
                if (lastStr.EndsWith(rn))
                {
                    lastStr = lastStr.Remove(lastStr.Length - 4, 2);
                }
                // start is the first occurrence of firstStr and end the last occurrence of
                // lastStr, so the wrapped span is as wide as those anchors allow.
                int start = str.IndexOf(firstStr);
                int end = str.LastIndexOf(lastStr);
                // The close offset adds tagBefore.Length (38) because inserting the opening tag
                // shifts later text, e.g. end 40 and lastStr length 6 put the close tag at 84.
                // When either anchor is not found in the HTML, the whole selection is wrapped.
                if (start < 0 || end < start)
                {
                    str = tagBefore + str + tagAfter;
                }
                else
                {
                    str = str.Insert(start, tagBefore).Insert((end + tagBefore.Length + lastStr.Length), tagAfter);
                }
                // str still holds all of htmlText, now with the tags inserted, when it replaces
                // the selection.
                tr.pasteHTML(str);
                tr.collapse(false);
            }
            // Records the result in Dt_yyfg exactly as btnYyzj_Click does.
            DataTable dt = yyyjjvm.Dt_yyfg;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                {
                    dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                    return;
                }
            }
            DataRow dr = dt.NewRow();
            dr["FGBM"] = yyyjjvm.dr_currentfg["FGBM"];
            dr["BT"] = yyyjjvm.dr_currentfg["BT"];
            dr["WH"] = yyyjjvm.dr_currentfg["WH"];
            dr["FWRQ"] = yyyjjvm.dr_currentfg["FWRQ"];
            dr["FWDW"] = yyyjjvm.dr_currentfg["FWDW"];
            dr["YXX"] = yyyjjvm.dr_currentfg["YXX"];
            dr["ZW"] = yyyjjvm.dr_currentfg["ZW"];
            dr["YYDZ"] = doc.body.innerHTML;
            dt.Rows.Add(dr);
        }
        /// <summary>
        /// 引用此全文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnYyqw_Click(object sender, RoutedEventArgs e)
        {
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)webBrowser.Document;
            // The whole body becomes one mark; running this again wraps another pair of tags
            // around the existing ones.
            doc.body.innerHTML = tagBefore + doc.body.innerHTML + tagAfter; //完整全文都会加

            doc.selection.empty();
            DataTable dt = yyyjjvm.Dt_yyfg;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                {
                    dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                    return;
                }
            }
            DataRow dr = dt.NewRow();
            dr["FGBM"] = yyyjjvm.dr_currentfg["FGBM"];
            dr["BT"] = yyyjjvm.dr_currentfg["BT"];
            dr["WH"] = yyyjjvm.dr_currentfg["WH"];
            dr["FWRQ"] = yyyjjvm.dr_currentfg["FWRQ"];
            dr["FWDW"] = yyyjjvm.dr_currentfg["FWDW"];
            dr["YXX"] = yyyjjvm.dr_currentfg["YXX"];
            dr["ZW"] = yyyjjvm.dr_currentfg["ZW"];
            dr["YYDZ"] = doc.body.innerHTML;
            dt.Rows.Add(dr);

        }
        /// <summary>
        /// 去除文本中的引用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteYy_Click(object sender, RoutedEventArgs e)
        {
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)webBrowser.Document;
            mshtml.IHTMLTxtRange tr = doc.selection.createRange();
            // Works on the selection's HTML; null or whitespace-only HTML goes to the message at
            // the end.
            string selectText = tr.htmlText;
            if (!string.IsNullOrWhiteSpace(selectText))
            {
                // A leading CRLF is dropped and line breaks after a space are normalised as in
                // btnYyzj_Click, so the text can match how the mark was written into the body.
                if (selectText.StartsWith(rn))
                {
                    selectText = selectText.Remove(0, 2);
                }
                selectText = selectText.Replace(" \r\n", " ");
                try
                {
                    // First case, the selection holds whole tags: String.Replace changes every
                    // occurrence of the selected HTML in the body, not only the selected one, and
                    // when the exact HTML is absent getPpStr picks the span of the body to
                    // replace.
                    if (selectText.Contains(tagBefore) && selectText.Contains(tagAfter))
                    {
                        //包含<INS></INS>标签
                        if (doc.body.innerHTML.Contains(selectText))
                        {
                            doc.body.innerHTML = doc.body.innerHTML.Replace(selectText, selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                        }
                        else
                        {
                            doc.body.innerHTML = doc.body.innerHTML.Replace(getPpStr(doc.body.innerHTML, selectText), selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                        }
                        doc.selection.empty();
                        // Only an existing row is updated here; with no matching row the change
                        // stays in the page and no row is added.
                        DataTable dt = yyyjjvm.Dt_yyfg;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                            {
                                dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Second case, the selection lies inside a mark without its tags, so a
                        // window of the body around it is examined instead.
                        string docStr = doc.body.innerHTML;
                        // Looks back 80 characters for an opening tag just before the selection;
                        // if the selection is not found, nothing is taken.
                        int found = docStr.IndexOf(selectText);
                        int index = found - 80;
                        if (index < 0)
                        {
                            index = 0;
                        }
                        // selectText runs from that point through the first closing tag after the
                        // selection, so marks after it are left in place.
                        int stop = found < 0 ? -1 : docStr.IndexOf(tagAfter, found);
                        // For example, found 200 and the closing tag at 260 give index 120 and a
                        // 146-character window ending just after that tag; found 30 clamps index
                        // to 0.
                        selectText = stop < 0 ? string.Empty : docStr.Substring(index, stop + tagAfter.Length - index);
                        // The window counts only if it also reaches back to an opening tag;
                        // otherwise the user is asked to select the whole marked passage.
                        if (selectText.Contains(tagBefore) && selectText.Contains(tagAfter))
                        {
                            //包含<INS></INS>标签
                            if (doc.body.innerHTML.Contains(selectText))
                            {
                                doc.body.innerHTML = doc.body.innerHTML.Replace(selectText, selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                            }
                            else
                            {
                                doc.body.innerHTML = doc.body.innerHTML.Replace(getPpStr(doc.body.innerHTML, selectText), selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                            }
                            doc.selection.empty();
                            DataTable dt = yyyjjvm.Dt_yyfg;
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                                {
                                    dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            //不包含<INS></INS>标签
                            MessageDialog.Show("请确保待去除引用的整段标记文本已被选中", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
                        }

                    }
                }
                catch (Exception)
                {
                    // Any exception above offers to strip every mark from the body; this path
                    // leaves Dt_yyfg unchanged.
                    if (MessageBoxResult.Yes == MessageDialog.Show("引用去除失败，是否去除所有引用后重新引用", "消息确认", MessageBoxButton.YesNo, MessageBoxImage.Question, this))
                    {
                        doc.body.innerHTML = doc.body.innerHTML.Replace(tagBefore, "").Replace(tagAfter, "");
                    }
                }
            }
            else
            {
                MessageDialog.Show("请选择需要去除引用的文本", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
            }

        }
        /// <summary>
        /// 去除文本中的引用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteYyN_Click(object sender, RoutedEventArgs e)
        {
            // Same removal as btnDeleteYy_Click, except that the guard tests the plain text
            // instead of the HTML and there is no exception handler, so a failure propagates to
            // the caller.
            mshtml.IHTMLDocument2 doc = (mshtml.IHTMLDocument2)webBrowser.Document;
            mshtml.IHTMLTxtRange tr = doc.selection.createRange();
            string selectText = tr.htmlText;
            if (!string.IsNullOrWhiteSpace(tr.text))
            {
                if (selectText.StartsWith(rn))
                {
                    selectText = selectText.Remove(0, 2);
                }
                selectText = selectText.Replace(" \r\n", " ");
                if (selectText.Contains(tagBefore) && selectText.Contains(tagAfter))
                {
                    //包含<INS></INS>标签
                    if (doc.body.innerHTML.Contains(selectText))
                    {
                        doc.body.innerHTML = doc.body.innerHTML.Replace(selectText, selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                    }
                    else
                    {
                        doc.body.innerHTML = doc.body.innerHTML.Replace(getPpStr(doc.body.innerHTML, selectText), selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                    }
                    doc.selection.empty();
                    DataTable dt = yyyjjvm.Dt_yyfg;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                        {
                            dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                            return;
                        }
                    }
                }
                else
                {
                    // Builds the same 80-character look-back window as btnDeleteYy_Click.
                    string docStr = doc.body.innerHTML;
                    int found = docStr.IndexOf(selectText);
                    int index = found - 80;
                    if (index < 0)
                    {
                        index = 0;
                    }
                    int stop = found < 0 ? -1 : docStr.IndexOf(tagAfter, found);
                    selectText = stop < 0 ? string.Empty : docStr.Substring(index, stop + tagAfter.Length - index);
                    if (selectText.Contains(tagBefore) && selectText.Contains(tagAfter))
                    {
                        //包含<INS></INS>标签
                        if (doc.body.innerHTML.Contains(selectText))
                        {
                            doc.body.innerHTML = doc.body.innerHTML.Replace(selectText, selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                        }
                        else
                        {
                            doc.body.innerHTML = doc.body.innerHTML.Replace(getPpStr(doc.body.innerHTML, selectText), selectText.Replace(tagBefore, "").Replace(tagAfter, ""));
                        }
                        doc.selection.empty();
                        DataTable dt = yyyjjvm.Dt_yyfg;
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i]["FGBM"].ToString().Equals(yyyjjvm.dr_currentfg["FGBM"]))
                            {
                                dt.Rows[i]["YYDZ"] = doc.body.innerHTML;
                                return;
                            }
                        }
                    }
                    else
                    {
                        //不包含<INS></INS>标签
                        MessageDialog.Show("请确保待去除引用的整段标记文本已被选中", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
                    }

                }
            }
            else
            {
                MessageDialog.Show("请选择需要去除引用的文本", string.Empty, MessageBoxButton.OK, MessageBoxImage.None, this);
            }
        }
        /// <summary>
        /// 解析文本，获取到最后一个简繁体汉字和它之前的部分
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string getJzzhzwStr(string str)
        {
            int code = 0;
            int chfrom = Convert.ToInt32("4e00", 16);    // 范围（0x4e00～0x9fff） 转换成int（chfrom～chend） 
            int chend = Convert.ToInt32("9fff", 16);
            // Scans backward from the last character, index 0 included, and returns the prefix
            // ending at the last character in 0x4E00–0x9FFF; for 条文ab that is 条文, and null, empty
            // or CJK-free text gives null.
            if (!string.IsNullOrEmpty(str))
            {
                int length = str.Length;
                do
                {
                    length--;
                    code = char.ConvertToUtf32(str, length);
                    if (code >= chfrom && code <= chend) //通过Unicode编码范围确定是否为简繁体汉字
                    {
                        return str.Substring(0, length + 1);
                    }
                } while (length > 0);
            }
            return null;
        }
        private int getFirstZwLoc(string str)
        {
            int code = 0;
            return code;
        }
        /// <summary>
        /// 获取选中文本的匹配文本，由baseStr解析出符合subStr的最小子集
        /// </summary>
        /// <param name="baseStr"></param>
        /// <param name="subStr"></param>
        /// <returns></returns>
        private string getPpStr(string baseStr, string subStr)
        {
            // str is subStr cut after its last CJK character; if it is null or absent from
            // baseStr, the search falls back to the first <INS in baseStr, whichever mark that is.
            string str = getJzzhzwStr(subStr);
            int start = str == null ? -1 : baseStr.IndexOf(str);
            if (start < 0)
            {
                start = baseStr.IndexOf("<INS");
            }
            // The closing tag is sought after that prefix: start 100 and a 45-character prefix
            // give from 145, and a </INS> at 160 makes end 166 and the result
            // baseStr.Substring(100, 66).
            int from = start < 0 ? -1 : Math.Min(baseStr.Length, start + (str == null ? 0 : str.Length));
            int end = from < 0 ? -1 : baseStr.IndexOf(tagAfter, from);
            if (end < 0)
            {
                // The callers reach getPpStr only when the body lacks subStr, so returning subStr
                // makes their Replace change nothing.
                return subStr;
            }
            end += tagAfter.Length;
            return baseStr.Substring(start, end - start);
        }
        /// <summary>
        /// 判断选中文本格式的准确性
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool endWitehh(string str)
        {
            // True only when the text left after removing the prefix through the last CJK
            // character contains a CRLF, e.g. 条文 followed by CRLF and <BR>; text without a CJK
            // character gives false.
            string rightStr = getJzzhzwStr(str);
            if (string.IsNullOrEmpty(rightStr))
            {
                return false;
            }
            else if (str.Replace(rightStr, "").Contains(rn))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Double-click runs the view model command held in the control's Tag (MouseDoubleClick also fires when an
        /// item has handled the click).
        /// </summary>
        void RunTagCommand(object sender, MouseButtonEventArgs e)
        {
            ViewServices.TagCommand.Run(sender);
        }

        /// <summary>
        /// The view model's tab handler is a plain method, so the main tab control's SelectionChanged is passed to it
        /// here.
        /// </summary>
        void yyyjTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored when DataContext is not a YyyjViewModel.
            var vm = DataContext as YyyjViewModel;
            if (vm != null)
            {
                vm.SelectTabItem(sender, e);
            }
        }

        /// <summary>
        /// The regulation text last loaded into webBrowser (null until the browser is first shown).
        /// </summary>
        string shownContent;

        /// <summary>
        /// WebBrowser has no bindable HTML: the regulation text (FGContent) is loaded into webBrowser here, when it
        /// changes while the browser is shown, or when the browser is shown after it changed.
        /// </summary>
        void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as YyyjViewModel;
            if (vm == null)
            {
                return;
            }
            // shownContent is null only before the first Loaded; setting it here keeps a later
            // Loaded, which WPF raises each time the control re-enters the visual tree, from
            // subscribing a second handler.
            if (shownContent == null)
            {
                shownContent = string.Empty;
                vm.PropertyChanged += (s, a) =>
                {
                    if (a.PropertyName == "FGContent")
                    {
                        // Dispatcher.Invoke runs the reload on the window's thread, which
                        // WebBrowser requires; while the browser is not loaded the change is
                        // skipped and the next Loaded shows it.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (webBrowser.IsLoaded)
                            {
                                ShowContent(vm);
                            }
                        }));
                    }
                };
            }
            ShowContent(vm);
        }

        /// <summary>
        /// Loads FGContent into webBrowser when it is set and differs from the text already shown.
        /// </summary>
        void ShowContent(YyyjViewModel vm)
        {
            // Navigating again to the same text would replace the document and lose marks added in
            // the page, so that is skipped; null or empty FGContent leaves the current page.
            if (!string.IsNullOrEmpty(vm.FGContent) && vm.FGContent != shownContent)
            {
                shownContent = vm.FGContent;
                webBrowser.NavigateToString(vm.FGContent);
            }
        }
    }
}
