/*
 * Turns flat DMCommonTree lists into TreeViewItemModel hierarchies by linking each node's FDM to
 * its parent's DM. The three public entry points differ only in the FDM code that marks top-level
 * nodes: "000000", "0" or "A0". Below the top level all three recurse through OrgnizeTree.
 * ReadFileLines is a separate helper that reads a text file into a list of lines.
 */
using CALRIDEX.PRIRORIO.WPF.Controls;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CALRIDEX.PRIVELIX.Desktop.AppCode
{
    public static class Utils
    {
        #region 凭证设置
        //凭证设置右侧科目列表
        /// <summary>
        /// 将当个列表转换为ztreeNode列表
        /// </summary>
        /// <param name="dmCommonTreeList"></param>
        /// <returns></returns>
        public static List<TreeViewItemModel> ConvertFromNoTree(IList<DMCommonTree> dmCommonTreeList)
        {
            return OrgnizeTree(dmCommonTreeList, null);
        }
        /// <summary>
        /// Each call rescans the whole list for nodes whose FDM equals the parent's ID (or the root
        /// code), so building is quadratic in list size. Leaves get an empty Children list. A node
        /// whose FDM chain loops back on itself recurses without end.
        /// </summary>
        private static List<TreeViewItemModel> OrgnizeTree(IList<DMCommonTree> dmCommonTreeList, TreeViewItemModel parent)
        {
            string fdm = parent == null ? "000000" : parent.ID;
            var list = dmCommonTreeList.Where<DMCommonTree>(dmTree => dmTree.FDM == fdm);
            if (list == null) return null;

            List<TreeViewItemModel> treeViewItemModels = new List<TreeViewItemModel>();
            TreeViewItemModel item;
            foreach (var dmTree in list)
            {
                item = new TreeViewItemModel(dmTree.DM, dmTree.MC, null, parent);
                item.Children = OrgnizeTree(dmCommonTreeList, item);
                treeViewItemModels.Add(item);
            }
            return treeViewItemModels;
        }

        public static List<TreeViewItemModel> ConvertXTKMFromNoTree(IList<DMCommonTree> dmCommonTreeList)
        {
            return OrgnizeXTKMTree(dmCommonTreeList, null);
        }
        private static List<TreeViewItemModel> OrgnizeXTKMTree(IList<DMCommonTree> dmCommonTreeList, TreeViewItemModel parent)
        {
            string fdm = parent == null ? "0" : parent.ID;
            var list = dmCommonTreeList.Where<DMCommonTree>(dmTree => dmTree.FDM == fdm);
            if (list == null) return null;

            var treeViewItemModels = new List<TreeViewItemModel>();
            TreeViewItemModel item;
            foreach (var dmTree in list)
            {
                item = new TreeViewItemModel(dmTree.DM, dmTree.MC, null, parent);
                // Children are matched by parent ID alone, so the shared OrgnizeTree builds the
                // lower levels; only the root code is specific to this tree.
                item.Children = OrgnizeTree(dmCommonTreeList, item);
                treeViewItemModels.Add(item);
            }
            return treeViewItemModels;
        }

        public static List<TreeViewItemModel> ConvertQYKMFromNoTree(IList<DMCommonTree> dmCommonTreeList)
        {
            return OrgnizeQYKMTree(dmCommonTreeList, null);
        }
        private static List<TreeViewItemModel> OrgnizeQYKMTree(IList<DMCommonTree> dmCommonTreeList, TreeViewItemModel parent)
        {
            string fdm = parent == null ? "A0" : parent.ID;
            var list = dmCommonTreeList.Where<DMCommonTree>(dmTree => dmTree.FDM == fdm);
            if (list == null) return null;

            var treeViewItemModels = new List<TreeViewItemModel>();
            TreeViewItemModel item;
            foreach (var dmTree in list)
            {
                item = new TreeViewItemModel(dmTree.DM, dmTree.MC, null, parent);
                // As with the other trees, only the top level uses "A0"; deeper levels match on
                // the parent's DM.
                item.Children = OrgnizeTree(dmCommonTreeList, item);
                treeViewItemModels.Add(item);
            }
            return treeViewItemModels;
        }

        public static List<string> ReadFileLines(string filepath)
        {
            // FileMode.Open throws if the file does not exist. The StreamReader uses its default
            // encoding detection.
            FileStream fs = File.Open(filepath, FileMode.Open);
            List<string> list = new List<string>();
            using (StreamReader sr = new StreamReader(fs))
            {
                while (!sr.EndOfStream)
                {
                    list.Add(sr.ReadLine());
                }
            }
            fs.Close();
            return list;
        }
        #endregion
    }
}
