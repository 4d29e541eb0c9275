/*
 * Loads code lists through named DBHelper queries: one general list filtered by a type code, and
 * two tree-shaped lists that take no parameter. OrgnizeTree links flat tree rows into parents and
 * children by recursing on parent codes.
 */
using static CALRIDEX.PRIVELIX.Application.Common.DB;
using CALRIDEX.PRIVELIX.Application.Entity.Project;
using System.Collections.Generic;
using System.Linq;

namespace CALRIDEX.PRIVELIX.Application.BLL.Project
{
    public static class DMMgr
    {
        public static IList<DMCommon> GetCommonList(string lx)
        {
            return DBHelper.QueryForList<DMCommon>("getCommonDM", lx);
        }

        public static IList<DMCommonTree> GetHYDMList()
        {
            return DBHelper.QueryForList<DMCommonTree>("getHYDM", null);
        }

        public static IList<DMCommonTree> GetXZQHDMList()
        {
            return DBHelper.QueryForList<DMCommonTree>("getXZQHDM", null);
        }

        private static List<DMCommonTree> OrgnizeTree(IList<DMCommonTree> tree, DMCommonTree parent)
        {
            // With no parent, the children are the rows whose FDM equals the fixed root code.
            // Otherwise the parent's own DM is matched against each row's FDM.
            string fdm = parent == null ? "000000" : parent.DM;
            var childList = tree.Where(dmTree => dmTree.FDM == fdm);
            if (childList == null)
                return null;
            List<DMCommonTree> finalList = new List<DMCommonTree>();
            finalList.AddRange(childList);
            foreach (var child in finalList)
            {
                child.Parent = parent;
                // Recursion ends at rows that no other row names as FDM; those rows get an empty
                // Items list.
                child.Items = OrgnizeTree(tree, child);
            }
            return finalList;
        }
    }
}
