using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using CALRIDEX.PRIVELIX.Desktop.AppCode;
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Application.BLL.Sjzl;
using CALRIDEX.PRIVELIX.Application.BLL.Zwtz;

namespace CALRIDEX.PRIVELIX.Desktop.Converter
{
    /// <summary>
    /// Binds a subject code to the matching node of the tree built from ShtzMgr.GetXtkmList, and
    /// converts a node back to its ID.
    /// </summary>
    public class PztzXtkmItemConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // The tree is rebuilt from the data source on every Convert call; nothing is cached.
            List<TreeViewItemModel> treeViewItemModels = Utils.ConvertXTKMFromNoTree(ShtzMgr.GetXtkmList());

            TreeViewItemModel item = GetItemByID(treeViewItemModels, value.ToString());
            return item;
        }
        
        /// <summary>
        /// Searches depth-first in tree order and returns the first node whose ID matches, so with
        /// duplicate IDs the earliest wins. It returns null when there is no match.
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
            // Values that are not TreeViewItemModel convert back to null.
            TreeViewItemModel item = value as TreeViewItemModel;
            if (item == null) return null;
            return item.ID;
        }

        #endregion
    }
}
