/*
 * Handles login and password change against the server. Login sends the user name, password and
 * auth code as PRIVELIX_XT_01. It builds a User from the first reply row and stores it in
 * AppContext.CurrentUser. ChangePassword and FunctionMgr then read CurrentUser.UserID, so Login
 * must succeed first.
 */
using System;
using System.Collections;
using System.Data;

using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.CELL;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Sys;

namespace CALRIDEX.PRIVELIX.Application.BLL.Sys
{
    public static class UserMgr
    {
        /// <summary>
        /// 登陆验证
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ReturnValue<User> Login(User user)
        {
            ReturnValue<User> rt = new ReturnValue<User>();

            rt.Success = true;

            //构建参数
            Hashtable paramSend = new Hashtable()
            {
                {"YHM",user.UserName},
                {"MM",user.Password},
                {"AUTHCODE",user.AuthCode}
            };

            //调用通信
            var packetRt = Utils.SendPacket<DataTable>("PRIVELIX_XT_01", paramSend);

            //通信失败处理
            if (!packetRt.Success)
            {
                rt.Success = false;
                rt.MessageCode = packetRt.MessageCode;
                rt.Message = packetRt.Message;
                return rt;
            }

            //结果处理
            DataTable dtResult = packetRt.Data;

            // No rows, or a null USERBM, is treated as a failed login. Success is false with no
            // message code or text, and CurrentUser is left unchanged.
            if (dtResult.Rows.Count == 0 || dtResult.Rows[0]["USERBM"] == DBNull.Value)
            {
                rt.Success = false;
                return rt;
            }

            var loginUser = new User();

            loginUser.UserID = dtResult.Rows[0]["USERBM"].ToString();
            loginUser.UserName = user.UserName;
            // The user name and password come from the input, not from the reply.
            loginUser.Password = user.Password;
            // MC is read without a DBNull check. DBNull.ToString gives an empty string, so a
            // missing name becomes empty.
            loginUser.RealName = dtResult.Rows[0]["MC"].ToString();
            loginUser.EnterpriseID = dtResult.Rows[0]["SWSBM"] == DBNull.Value ? string.Empty : dtResult.Rows[0]["SWSBM"].ToString();
            loginUser.EnterpriseName = dtResult.Rows[0]["SWSMC"] == DBNull.Value ? string.Empty : dtResult.Rows[0]["SWSMC"].ToString();

            rt.Data = loginUser;

            // Set only on a successful login; FunctionMgr and ChangePassword read it later.
            AppContext.CurrentUser = loginUser;

            return rt;
        }

        /// <summary>
        /// 修改登陆人密码
        /// </summary>
        /// <returns></returns>
        public static ReturnValue ChangePassword(string oldPassword, string newPassword)
        {
            ReturnValue rt = new ReturnValue();

            rt.Success = true;

            //构建参数
            Hashtable paramSend = new Hashtable()
            {
                { "USERBM", AppContext.CurrentUser.UserID },
                { "YMM", oldPassword },
                { "NEW_PASSWORD", newPassword }
            };

            //调用通信
            var packetRt = Utils.SendPacket<object>("PRIVELIX_XT_04", paramSend);

            //通信失败处理
            if (!packetRt.Success)
            {
                // Only a failed reply is reported. A successful reply's data is ignored.
                rt.Success = false;
                rt.MessageCode = packetRt.MessageCode;
                rt.Message = packetRt.Message;
                return rt;
            }

            return rt;
        }
    }
}
