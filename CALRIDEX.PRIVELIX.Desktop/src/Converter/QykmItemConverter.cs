using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Application;
using AppContext = CALRIDEX.PRIVELIX.Application.AppContext;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Documents;

namespace CALRIDEX.PRIVELIX.Desktop.Converter
{
    /// <summary>
    /// Binds a subject code to its node in the tree built from PzbcMgr.GetQykmList, filtered by a
    /// year derived from the current project, and converts a node back to its ID. Both the year and
    /// the tree are computed again on each Convert call.
    /// </summary>
    public class QykmItemConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            List<TreeViewItemModel> treeViewItemModels = Utils.ConvertQYKMFromNoTree(PzbcMgr.GetQykmList(GetJznd()));

            TreeViewItemModel item = GetItemByID(treeViewItemModels, value.ToString());
            return item;
        }

        /// <summary>
        /// Returns the first four characters of QSRQ_Q's string form. It is empty when no project
        /// is loaded or QSRQ_Q is null, and the empty string is then passed to GetQykmList.
        /// </summary>
        private string GetJznd()
        {
            string jznd = "";
            if (AppContext.CurrentProjectInfo != null && AppContext.CurrentProjectInfo.QSRQ_Q != null)
            {
                jznd = "" + AppContext.CurrentProjectInfo.QSRQ_Q.ToString().Substring(0, 4);
            }
            return jznd;
        }

        /// <summary>
        /// Depth-first search in tree order; the first matching ID wins, and null means no match.
        /// </summary>
        private TreeViewItemModel GetItemByID(IList<TreeViewItemModel> treeViewItemModels, string id)
        {
            foreach (TreeViewItemModel item in treeViewItemModels)
            {
                if (item.ID == id) return item;
                if (item.Children != null && item.Children.Count > 0)
                {
                    TreeViewItemModel childItem = GetItemByID(item.Children, id);
                    if (childItem != null) return childItem;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // Anything other than a TreeViewItemModel converts back to null.
            TreeViewItemModel item = value as TreeViewItemModel;
            if (item == null) return null;
            return item.ID;
        }

        #endregion
    }
}
