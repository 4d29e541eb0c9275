/*
 * Converts between ProjectInfo and packet calls. GetProjectInfo sends a request, reads the first
 * row of the returned table and parses each column into a typed property. SaveProjectInfo sends a
 * ProjectInfo and keeps only the reply status.
 */
using System.Data;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Project;

namespace CALRIDEX.PRIVELIX.Application.BLL.Project
{
    public static class ProjectInfoMgr
    {
        public static ReturnValue<ProjectInfo> GetProjectInfo()
        {
            // Null is sent as the parameter, so the request carries no caller data.
            ReturnValue<DataTable> ret = Utils.SendPacket<DataTable>("PRIVELIX_XM_01", null);
            var returnValue = new ReturnValue<ProjectInfo>();
            returnValue.Success = ret.Success;
            returnValue.MessageCode = ret.MessageCode;
            returnValue.Message = ret.Message;
            if (!returnValue.Success)
                return returnValue;
            ProjectInfo pi = new ProjectInfo();
            // Data is set before the row check, so a successful reply with no rows returns an
            // empty ProjectInfo rather than null.
            returnValue.Data = pi;
            DataTable dt = ret.Data;
            if (dt.Rows.Count == 0)
                return returnValue;
            DataRow dr = dt.Rows[0];

            pi.XMBM = dr["XMBM"].ToString();
            // Each of these four reads treats DBNull and blank or whitespace text alike as null,
            // and otherwise parses with the current culture. For example, LRZE text "12.50"
            // becomes 12.50m and "  " becomes null, while text that does not parse throws
            // FormatException.
            pi.QSRQ_Q = dr["QSRQ_Q"] != System.DBNull.Value && !string.IsNullOrWhiteSpace(dr["QSRQ_Q"].ToString()) ? System.DateTime.Parse(dr["QSRQ_Q"].ToString()) : (System.DateTime?)null;
            pi.QSRQ_Z = dr["QSRQ_Z"] != System.DBNull.Value && !string.IsNullOrWhiteSpace(dr["QSRQ_Z"].ToString()) ? System.DateTime.Parse(dr["QSRQ_Z"].ToString()) : (System.DateTime?)null;
            pi.YJQYSDS = dr["YJQYSDS"] != System.DBNull.Value && !string.IsNullOrWhiteSpace(dr["YJQYSDS"].ToString()) ? decimal.Parse(dr["YJQYSDS"].ToString()) : (decimal?)null;
            pi.LRZE = dr["LRZE"] != System.DBNull.Value && !string.IsNullOrWhiteSpace(dr["LRZE"].ToString()) ? decimal.Parse(dr["LRZE"].ToString()) : (decimal?)null;
            // Here only DBNull maps to null; an empty string is kept as an empty string.
            pi.QYSDSJNFS_DM = dr["QYSDSJNFS_DM"] == System.DBNull.Value ? null : dr["QYSDSJNFS_DM"].ToString();
            pi.QYSDSHSFS_DM = dr["QYSDSHSFS_DM"] == System.DBNull.Value ? null : dr["QYSDSHSFS_DM"].ToString();

            return returnValue;
        }

        public static ReturnValue SaveProjectInfo(ProjectInfo pi)
        {

            ReturnValue<object> ret = Utils.SendPacket<object>("PRIVELIX_XM_02", pi);
            ReturnValue returnValue = new ReturnValue();
            returnValue.Success = ret.Success;
            returnValue.MessageCode = ret.MessageCode;
            returnValue.Message = ret.Message;
            return returnValue;
        }

    }
}
