using System;
using System.Data;
using System.Reflection;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIVELIX.Application.Common;
using CALRIDEX.PRIVELIX.Application.Entity.Customer;

namespace CALRIDEX.PRIVELIX.Application.BLL.Customer
{
    /// <summary>
    /// 客户企业信息 of the current project's customer
    /// </summary>
    public static class CustomerMgr
    {
        /// <summary>
        /// 读取客户信息. On success Data is never null; properties whose column is absent, DBNull or
        /// blank keep their default.
        /// </summary>
        public static ReturnValue<CustomerInfo> GetCustomerInfo()
        {
            // The request packet builds user, firm and customer code from AppContext.
            ReturnValue<DataTable> ret = Utils.SendPacket<DataTable>("PRIVELIX_KH_01", null);
            var returnValue = new ReturnValue<CustomerInfo>();
            returnValue.Success = ret.Success;
            returnValue.MessageCode = ret.MessageCode;
            returnValue.Message = ret.Message;
            if (!returnValue.Success)
                return returnValue;
            CustomerInfo ci = new CustomerInfo();
            returnValue.Data = ci;
            DataTable dt = ret.Data;
            if (dt == null || dt.Rows.Count == 0)
                return returnValue;
            DataRow dr = dt.Rows[0];
            foreach (PropertyInfo p in typeof(CustomerInfo).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                if (!dt.Columns.Contains(p.Name) || dr[p.Name] == DBNull.Value)
                    continue;
                string text = dr[p.Name].ToString();
                Type type = Nullable.GetUnderlyingType(p.PropertyType);
                if (type == null)
                {
                    p.SetValue(ci, text, null);
                }
                else if (!string.IsNullOrWhiteSpace(text))
                {
                    // DateTime, decimal and uint are parsed with the current culture.
                    p.SetValue(ci, Convert.ChangeType(text, type), null);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// 保存客户信息
        /// </summary>
        public static ReturnValue SaveCustomerInfo(CustomerInfo customerInfo)
        {
            // customerInfo is the parameter SaveCustomerInfoPO expects.
            ReturnValue<object> ret = Utils.SendPacket<object>("PRIVELIX_KH_02", customerInfo);
            ReturnValue returnValue = new ReturnValue();
            returnValue.Success = ret.Success;
            returnValue.MessageCode = ret.MessageCode;
            returnValue.Message = ret.Message;
            return returnValue;
        }
    }
}
