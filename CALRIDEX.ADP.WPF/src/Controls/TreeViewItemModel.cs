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
        /// <param name="data">附带数据（不保存）</param>
        /// <param name="parent">父节点（不保存；树经 Children 遍历）</param>
        public TreeViewItemModel(string id, string name, object data, TreeViewItemModel parent)
        {
            ID = id;
            Name = name;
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
