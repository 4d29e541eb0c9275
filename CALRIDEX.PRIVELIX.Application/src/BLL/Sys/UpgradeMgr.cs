/*
 * Checks for and downloads product upgrades. GetNewVersionInfo asks the upgrade server, through
 * GetNewVersionInfos, about product CP02009 at the running AppContext.Version. It returns the
 * first ITEM row as an UpgradeInfo, or no data when there are no rows. Download fetches a file
 * through Utils.DownloadUpgradeFile using a link key.
 */
using System;
using System.Collections.Generic;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    public static class UpgradeMgr
    {
        /// <summary>
        /// 获取产品新版本信息
        /// </summary>
        /// <returns></returns>
        public static ReturnValue<UpgradeInfo> GetNewVersionInfo()
        {
            List<System.Collections.Hashtable> lstParam = new List<System.Collections.Hashtable>();

            // The request is a list of one product entry. The helper accepts several entries and
            // returns one UpgradeInfo for each reply row.
            lstParam.Add(new System.Collections.Hashtable { { "CPBM", "CP02009" }, { "CPBB", AppContext.Version } });

            ReturnValue<List<UpgradeInfo>> rt = GetNewVersionInfos(lstParam);

            ReturnValue<UpgradeInfo> newVersion = new ReturnValue<UpgradeInfo>();

            newVersion.Success = rt.Success;
            // Only Success and Message are carried over; MessageCode is not.
            newVersion.Message = rt.Message;

            // A successful reply with no rows leaves Data null.
            if (rt.Success && rt.Data.Count > 0)
            {
                newVersion.Data = rt.Data[0];
            }

            return newVersion;
        }

        public static ReturnValue Download(string filePath, string downloadKey)
        {
            return Utils.DownloadUpgradeFile("UPDATE_02", filePath, new Dictionary<string, string> 
            { 
                { "LINK", downloadKey }
            });
        }

        /// <summary>
        /// 获取产品新版本信息
        /// </summary>
        /// <param name="param">产品编码</param>
        /// <returns></returns>
        private static ReturnValue<List<UpgradeInfo>> GetNewVersionInfos(IList<System.Collections.Hashtable> param)
        {
            ReturnValue<List<UpgradeInfo>> newVersionInfos = new ReturnValue<List<UpgradeInfo>>();

            newVersionInfos.Success = true;

            // Sent to the UpgradeServer address from the network settings, so upgrade checks
            // follow that setting.
            ReturnValue<DataSet> rt = Utils.SendPacket<DataSet>("UPDATE_01", param, NetParamsMgr.NetParams.UpgradeServer);

            if (rt.Success)
            {
                List<UpgradeInfo> upgrades = new List<UpgradeInfo>();
                newVersionInfos.Data = upgrades;

                // A successful reply with no data set, or with no ITEM rows, yields an empty but
                // non-null list.
                if (rt.Data != null)
                {
                    DataTable dtNewVersion = rt.Data.Tables["ITEM"];

                    if (dtNewVersion != null && dtNewVersion.Rows.Count > 0)
                    {
                        UpgradeInfo upgrade;

                        foreach (DataRow dr in dtNewVersion.Rows)
                        {
                            upgrade = new UpgradeInfo();

                            // These columns must hold strings in every row, because casting DBNull
                            // to string throws InvalidCastException.
                            upgrade.CPBM = (string)dr["CPBM"];//String	产品编码
                            upgrade.CPMC = (string)dr["CPMC"];//String	产品名称
                            upgrade.BBH = (string)dr["BBH"];//String	版本号
                            upgrade.SM = (string)dr["SM"];//String	说明
                            upgrade.IS_UP = (string)dr["IS_UP"];//String	是否更新,1:必须更新 0:可以更新
                            upgrade.LINK = (string)dr["LINK"];//String	更新地址或ftp等指定地址
                            upgrade.MD5 = (string)dr["MD5"];//String	MD5校验码
                            upgrade.SIZE = (string)dr["SIZE"];//String	文件大小单位字节
                            upgrades.Add(upgrade);
                        }
                    }
                }
            }
            else
            {
                // On failure Data stays null and only the message is copied.
                newVersionInfos.Success = false;
                newVersionInfos.Message = rt.Message;
            }

            return newVersionInfos;
        }
    }
}
