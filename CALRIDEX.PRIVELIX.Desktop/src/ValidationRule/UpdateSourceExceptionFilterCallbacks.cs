using System;
using System.Windows.Controls;

namespace CALRIDEX.PRIVELIX.Desktop.ValidationRule
{
    /// <summary>
    /// Supplies fixed prompt messages as binding update-source exception filters. They ignore the
    /// expression and exception, and the returned string becomes the validation error content.
    /// </summary>
    public static class UpdateSourceExceptionFilterCallbacks
    {
        public static object IntExceptionHandler(object bindingExpression, Exception exception)
        {
            return "请输入一个整数，例如：1";
        }

        public static object DecimalExceptionHandler(object bindingExpression, Exception exception)
        {
            return "请输入一个数字，例如：1或1.00";
        }
    }
}
