/*
 * Loads one record for the code passed in ParamsData and turns it into an HTML page held in
 * FGContent. Init calls FGKCXMgr.GetFGMX on a BackgroundWorker with the current user's ID and that
 * code. The completion handler closes the progress bar, then either builds the page from the first
 * returned row or shows the result's message when the call reports failure.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Text;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.FGK;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.FGK
{
    public class FGMXViewModel : ViewModelBase
    {
        // 公共变量
        private string bm;
        /// <summary>
        /// Last HTML page built; the setter raises a change only when the text differs.
        /// </summary>
        private string fgcontent;

        public string FGContent
        {
            get { return fgcontent; }
            set
            {
                if (fgcontent != value)
                {
                    fgcontent = value;
                    this.RaisePropertyChanged("FGContent");
                }
            }

        }

        public FGMXViewModel()
        {

        }

        #region 初始化菜单

        // 初始化,获取传到view中的参数
        public override void Init()
        {
            base.Init();
            // ParamsData is converted with ToString, so whatever object is passed is used in its
            // string form.
            bm = ParamsData.ToString();
            ShowProgressBarRequest.Raise(null);
            var bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                // The user ID and code are read inside DoWork, and the ReturnValue goes back to
                // the completion handler through e.Result.
                var user = AppContext.CurrentUser;
                var htPara = new Hashtable
                {
                    {"USERBM", user.UserID},
                    { "FGBM", bm}
                };
                e.Result = FGKCXMgr.GetFGMX(htPara);
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                // A worker exception is rethrown on the completion side once the progress bar is
                // closed, rather than shown in a dialog.
                if (e.Error != null)
                {
                    CloseProgressBarRequest.Raise(null);
                    throw e.Error;
                }

                var result = e.Result as ReturnValue<DataTable>;
                if (result.Success)
                {
                    var dt = result.Data;
                    // An empty or missing table closes the progress bar and leaves FGContent
                    // unchanged.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        CloseProgressBarRequest.Raise(null);
                        return;
                    }
                    // Only the first row is rendered: BT as a red centred heading above a red
                    // rule, then WH, FWRQ, FWDW, an optional YXX line and ZW, with column values
                    // appended unchanged.
                    DataRow row = dt.Rows[0];
                    StringBuilder sb = new StringBuilder();
                    // The inline style sheet defines the center, red, bt, line and mr classes used
                    // below, and the body handler blocks the context menu.
                    sb.Append("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" /><style type=\"text/css\">body{font-size:13px;margin:0 auto;padding:5px;overflow:auto;zoom:1}.center{text-align:center;}.red{color:red}.bt{margin:0;}.line{border:0;height:2px;background-color:red;}.mr{margin-top:10px;}</style></head><body oncontextmenu=\"return false;\">");
                    sb.Append("<h1 class=\"bt center red\">");
                    sb.Append(row["BT"]);
                    sb.Append("</h1><hr class=\"line red\"/>");
                    sb.Append("<div class=\"center\">");
                    sb.Append(row["WH"]);
                    sb.Append("</div>");
                    sb.Append("<div><span class=\"red\">【发文日期】</span>");
                    // The date is left blank when FWRQ is DBNull or not a date.
                    DateTime fwrq;
                    // Only the date part is printed, as year-month-day with zero-padded fields.
                    if (DateTime.TryParse(row["FWRQ"].ToString(), out fwrq))
                        sb.Append(fwrq.ToString("yyyy-MM-dd"));
                    sb.Append("</div>");
                    sb.Append("<div><span class=\"red\">【颁布单位】</span>");
                    sb.Append(row["FWDW"]);
                    sb.Append("</div><br/>");
                    // The validity line is left out entirely when YXX is DBNull, empty or
                    // whitespace.
                    if (row["YXX"] != DBNull.Value && !string.IsNullOrWhiteSpace(row["YXX"].ToString()))
                    {
                        sb.Append("<div><span class=\"red\">【有 效 性】</span>");
                        sb.Append(row["YXX"]);
                        sb.Append("</div>");
                    }
                    sb.Append("<div>");
                    sb.Append(row["ZW"]);
                    sb.Append("</div>");
                    sb.Append("</body></html>");
                    FGContent = sb.ToString();
                    CloseProgressBarRequest.Raise(null);
                }
                else
                {
                    // On failure the dialog shows the ReturnValue's Message, and FGContent keeps
                    // its earlier value.
                    CloseProgressBarRequest.Raise(null);
                    ShowDialogRequest.Raise(new MessageBoxNotification
                    {
                        Content = result.Message,
                        ParentWindow = this.Window
                    });
                }
            };
            bw.RunWorkerAsync();
        }

        #endregion
    }
}
