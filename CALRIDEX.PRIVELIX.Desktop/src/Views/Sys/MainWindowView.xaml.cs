/*
 * Main application window: it passes its MainWindowViewModel to the base class, builds its XAML
 * content, registers itself as the application's main window and renders a fixed HTML snippet in
 * wbQQ.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys;

namespace CALRIDEX.PRIVELIX.Desktop.Views.Sys
{
	/// <summary>
	/// 主Windows视图
	/// </summary>
	public partial class MainWindowView
	{
        private String _content = @"
            <html>
            <head>
                <title>qq</title>
            </head>
            <body  scroll=""no"">
                <a style=""position:absolute;width:auto;left:0; margin-left:0px;right:auto;margin-right:auto;height:auto;top:0;margin-top:0px;bottom:auto;margin-bottom:auto;""
                   href=""tencent://message/?Menu=yes&amp;uin=10000001&amp;Service=58&amp;SigT=SIGT_PLACEHOLDER&amp;SigU=SIGU_PLACEHOLDER"">
                    <img border=""0"" alt=""QQ""  src=""http://www.service.example/wz/work/app/images/qq.jpg"" />
                </a>
            </body>
            </html>";
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindowView(MainWindowViewModel vm)
			: base(vm)
		{
			InitializeComponent();

			var app = System.Windows.Application.Current;
			app.MainWindow = this;
			// OnMainWindowClose makes closing this window end the application even while other
			// windows stay open, and it depends on MainWindow having been set just above.
			app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            wbQQ.NavigateToString(_content);
        }
	}
}
