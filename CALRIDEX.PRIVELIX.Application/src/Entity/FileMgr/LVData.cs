/*
 * Holds a WPF BitmapSource and four display strings; it raises no change notifications, so bound
 * views do not see later edits.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.FileMgr
{
    public class LVData
    {
        public BitmapSource Pic { get; set; }
        public string Name { get; set; }
        public string Size { get; set; }
        public string Dtype { get; set; }
        public string Dtime { get; set; }
    }
}
