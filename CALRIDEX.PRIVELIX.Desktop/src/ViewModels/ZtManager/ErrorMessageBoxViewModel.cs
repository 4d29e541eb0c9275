/*
 * Builds one display text from the error entries passed in as parameter data, ordering them by
 * error type, and exposes it as a bindable property.
 */
using CALRIDEX.PRIRORIO.WPF;
using CALRIDEX.PRIRORIO.WPF.MVVM;
using CALRIDEX.PRIVELIX.Application.Entity.ZtMgr;
using CALRIDEX.PRIVELIX.Seedwork;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace CALRIDEX.PRIVELIX.Desktop.ViewModels.ZtManager
{
    public class ErrorMessageBoxViewModel : ViewModelBase
    {
        private string errorMsg;
        public string ErrorMsg
        {
            get { return errorMsg; }
            // The change notification lets bound views refresh when the text is replaced.
            set { errorMsg = value; RaisePropertyChanged("ErrorMsg"); }
        }
        public ErrorMessageBoxViewModel()
        {
            base.Init();
        }
        public override void Init()
        {
            base.Init();
            List<ErrorMsg> errorList = ParamsData as List<ErrorMsg>;
            InitErrorMsg(errorList);
        }

        public void InitErrorMsg(List<ErrorMsg> errorList)
        {
            StringBuilder sb = new StringBuilder();
            // OrderBy is stable, so entries with the same type keep their incoming order. Messages
            // are appended with no separator, so entries of types 2 then 1 give the type 1 text
            // first.
            foreach (ErrorMsg errorMsg in errorList.OrderBy(p => p.ErrorType))
            {
                sb.Append(errorMsg.Msg);
            }
            ErrorMsg = sb.ToString();
        }
    }
}
