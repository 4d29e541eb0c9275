using System;
using System.Collections.Generic;

namespace CALRIDEX.PRIRORIO.WPF.Controls
{
    /// <summary>
    /// 树节点 (a node of the code trees shown in tree pickers). Serializable, so a tree can be
    /// deep-copied.
    /// </summary>
    [Serializable]
    public class TreeViewItemModel
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">代码</param>
        /// <param name="name">名称</param>
        /// <param name="data">附带数据</param>
        /// <param name="parent">父节点 (null for a root)</param>
        public TreeViewItemModel(string id, string name, object data, TreeViewItemModel parent)
        {
            ID = id;
            Name = name;
            Data = data;
            Parent = parent;
            Children = new List<TreeViewItemModel>();
        }

        /// <summary>
        /// 代码
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 附带数据
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 父节点
        /// </summary>
        public TreeViewItemModel Parent { get; set; }

        /// <summary>
        /// 子节点 (empty for a leaf)
        /// </summary>
        public IList<TreeViewItemModel> Children { get; set; }

        /// <summary>
        /// The name, as a tree or combo box shows the node.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
