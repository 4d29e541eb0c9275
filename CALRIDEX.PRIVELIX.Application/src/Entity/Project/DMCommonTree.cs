using System.Collections.Generic;

namespace CALRIDEX.PRIVELIX.Application.Entity.Project
{
    /// <summary>
    /// 增加父节点和孩子节点
    /// </summary>
    public class DMCommonTree : DMCommon
    {
        /// <summary>
        /// 父代码
        /// </summary>
        public string FDM { get; set; }
        /// <summary>
        /// 父节点
        /// </summary>
        public DMCommonTree Parent { get; set; }

        /// <summary>
        /// 孩子节点集合
        /// </summary>
        public List<DMCommonTree> Items { get; set; }
    }
}
