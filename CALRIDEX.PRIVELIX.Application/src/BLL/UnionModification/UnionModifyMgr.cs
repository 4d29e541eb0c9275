/*
 * Saves and loads signature records for the current project and lists its participants. Every
 * request is keyed by XMBM from AppContext.CurrentTODO, so a to-do must be selected before any
 * call. SavePaperPersons sends all records in one PRIVELIX_YJQM_03 request. GetPaperPersions and
 * GetPersions read rows from PRIVELIX_YJQM_01 and PRIVELIX_YJQM_02. Both getters return an empty
 * list on failure and also when there are no rows, so callers cannot tell these apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.BLL.Sys;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.UnionModification;

namespace CALRIDEX.PRIVELIX.Application.BLL.UnionModification
{
    public class UnionModifyMgr
    {
        /// <summary>
        /// 保存隔页重要资料签名信息
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static ReturnValue SavePaperPersons(List<PaperPersonInfo> list)
        {
            ReturnValue rt = new ReturnValue();

            rt.Success = true;

            // A null or empty list counts as success, and no request is sent.
            if (list == null || list.Count == 0)
            {
                return rt;
            }

            //构建通信参数
            Hashtable paramSend = new Hashtable();

            List<Hashtable> ljbb = new List<Hashtable>();

            Hashtable ht;

            foreach (var person in list)
            {
                ht = new Hashtable();
                ht.Add("BBZL_DM", person.TypeID);
                // Every entry repeats the same project code from the current to-do.
                ht.Add("XMBM", AppContext.CurrentTODO["XMBM"]);
                ht.Add("BZR", person.Writer);
                ht.Add("BZRQ", person.WriteDate);
                ht.Add("FHR", person.Checker);
                ht.Add("FHRQ", person.CheckDate);
                ljbb.Add(ht);
            }

            // The whole list goes under the single key YJQM, so the save is one request however
            // many records there are.
            paramSend.Add("YJQM", ljbb);

            //调用通信
            var packetRt = Utils.SendPacket<DataTable>("PRIVELIX_YJQM_03", paramSend);

            //通信失败处理
            if (!packetRt.Success)
            {
                rt.Success = false;
                rt.MessageCode = packetRt.MessageCode;
                rt.Message = packetRt.Message;
            }

            return rt;
        }

        /// <summary>
        /// 获取隔页重要资料签名信息
        /// </summary>
        /// <returns></returns>
        public static List<PaperPersonInfo> GetPaperPersions()
        {
            List<PaperPersonInfo> list = new List<PaperPersonInfo>();

            //构建通信参数
            Hashtable paramSend = new Hashtable()
            {
                { "XMBM", AppContext.CurrentTODO["XMBM"] }
            };

            //调用通信
            var packetRt = Utils.SendPacket<DataTable>("PRIVELIX_YJQM_01", paramSend);

            //通信失败处理
            if (!packetRt.Success)
            {
                // The failure is swallowed here and shows up only as an empty list.
                return list;
            }

            var dtResult = packetRt.Data;

            if (dtResult == null)
            {
                return list;
            }

            PaperPersonInfo person;

            // Values are read with ToString, so a DBNull column becomes an empty string rather
            // than an error.
            foreach (DataRow row in dtResult.Rows)
            {
                person = new PaperPersonInfo();
                person.TypeID = row["BBZL_DM"].ToString();
                person.Writer = row["BZR"].ToString();
                person.WriteDate = row["BZRQ"].ToString();
                person.Checker = row["FHR"].ToString();
                person.CheckDate = row["FHRQ"].ToString();
                list.Add(person);
            }

            return list;
        }

        /// <summary>
        /// 获取参与人列表
        /// </summary>
        /// <returns></returns>
        public static List<PersonInfo> GetPersions()
        {
            List<PersonInfo> list = new List<PersonInfo>();

            //构建通信参数
            Hashtable paramSend = new Hashtable()
            {
                { "XMBM", AppContext.CurrentTODO["XMBM"] }
            };

            //调用通信
            var packetRt = Utils.SendPacket<DataTable>("PRIVELIX_YJQM_02", paramSend);

            //通信失败处理
            if (!packetRt.Success)
            {
                return list;
            }

            var dtResult = packetRt.Data;

            if (dtResult == null)
            {
                return list;
            }

            PersonInfo person;

            foreach (DataRow row in dtResult.Rows)
            {
                person = new PersonInfo();
                // XMGWLX_DM fills Type and CYXM fills Name; any other columns are ignored.
                person.Type = row["XMGWLX_DM"].ToString();
                person.Name = row["CYXM"].ToString();
                list.Add(person);
            }

            return list;
        }
    }
}
