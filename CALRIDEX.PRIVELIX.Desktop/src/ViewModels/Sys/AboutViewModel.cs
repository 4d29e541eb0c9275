/*
 * Supplies the version string and window title for an about view, both built once in the
 * constructor from the application context.
 */
using CALRIDEX.PRIVELIX.Application;
using CALRIDEX.PRIRORIO.WPF.MVVM;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.Sys
{
    public class AboutViewModel : ViewModelBase
    {
        private string version;

        public string Version
        {
            get { return version; }
        }

        public AboutViewModel()
        {
            Title = "关于" + CALRIDEX.PRIVELIX.Application.AppContext.SystemName;
            // The version is exposed read-only, with a leading "V".
            version = "V" + CALRIDEX.PRIVELIX.Application.AppContext.Version;
        }
         
    }
}
