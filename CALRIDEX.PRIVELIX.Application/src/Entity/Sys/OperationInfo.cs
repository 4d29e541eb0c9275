using System;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sys
{
   /// <summary>
   /// One operation log record. Type 1 means a login, as its comment states.
   /// </summary>
   public class OperationInfo
    {
        /// <summary>
        /// 税务机关编码
        /// </summary>
        public string TaxOfficeNumber { get; set; }

        /// <summary>
        /// 项目编码
        /// </summary>
        public string ProjectNumber { get; set; }

        /// <summary>
        /// 操作用户
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 操作类型，1：登录
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        
    }
}
