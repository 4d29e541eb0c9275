/*
 * An account node used to map one account to others. It holds codes, names, a type, a level,
 * parent and child links, a list of mapped accounts, rule text, mapping flags, and a display
 * colour and opacity. The constructor gives every instance empty Items and Mappings lists. Clone
 * copies every property into a new instance but keeps the same Parent, Items and Mappings objects,
 * so the copy and the original share them.
 */
using System;
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    public class SubjectInfo
    {
        public SubjectInfo()
        {
            // Both lists start empty, so tree-building and mapping code can add to them without a
            // null check. Parent stays null, which is the state of a root node.
            Items = new List<SubjectInfo>();
            Mappings = new List<SubjectInfo>();
        }

        /// <summary>
        /// 科目代码
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// 上级科目代码
        /// </summary>
        public string ParentNumber { get; set; }

        /// <summary>
        /// 科目名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 科目类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 科目末级标志
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// 科目助记码
        /// </summary>
        public string KeyWord { get; set; }

        /// <summary>
        /// 科目过滤条件， 检索关键字
        /// </summary>
        public string Year { get; set; }

        /// <summary>
        /// 科目级次
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 父级科目
        /// </summary>
        public SubjectInfo Parent { get; set; }

        /// <summary>
        /// 下级科目
        /// </summary>
        public List<SubjectInfo> Items { get; set; }

        /// <summary>
        /// 对应的企业科目（一个银行科目可以对应多个企业科目）
        /// </summary>
        public List<SubjectInfo> Mappings { get; set; }


        /// <summary>
        /// 对应规则
        /// </summary>
        public string Rule { get; set; }

        /// <summary>
        /// 是否已对应
        /// </summary>
        public bool IsMapping { get; set; }

        /// <summary>
        /// 是否已选择对应（未保存）
        /// </summary>
        public bool IsTempMapping { get; set; }

        /// <summary>
        /// 下级科目是否都已对应
        /// </summary>
        public bool IsMappingParent { get; set; }



        /// <summary>
        /// 企业科目代码
        /// </summary>
        public string NumberEnterprise { get; set; }

        /// <summary>
        /// 企业科目名称
        /// </summary>
        public string NameEnterprise { get; set; }

        /// <summary>
        /// 企业科目类型
        /// </summary>
        public string TypeEnterprise { get; set; }

        /// <summary>
        /// 被引用颜色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 被引用透明度 
        /// </summary>
        public double Opacity { get; set; }


        /// <summary>
        /// 科目类别
        /// </summary>
        public string Category { get; set; }
       
        /// <summary>
        /// This is a shallow copy. For example, adding a child to clone.Items also adds it to the
        /// original's Items, because both hold the same list. Assign new lists to the copy before
        /// changing them independently.
        /// </summary>
        public SubjectInfo Clone() {
            // Every property of this class is listed in this initializer, so a new property must
            // be added here or the copy keeps its default value. The lists the constructor creates
            // for the copy are replaced by the shared ones.
            return new SubjectInfo {
                Number = this.Number,
                ParentNumber = this.ParentNumber,
                Name = this.Name,
                Type = this.Type,
                State = this.State,
                KeyWord = this.KeyWord,
                Year = this.Year,
                Level = this.Level,
                Parent = this.Parent,
                Items = this.Items,
                Mappings = this.Mappings,
                Rule = this.Rule,
                IsMapping = this.IsMapping,
                IsTempMapping = this.IsTempMapping,
                IsMappingParent = this.IsMappingParent,
                NumberEnterprise = this.NumberEnterprise,
                NameEnterprise = this.NameEnterprise,
                TypeEnterprise = this.TypeEnterprise,
                Color = this.Color,
                Opacity = this.Opacity,
                Category = this.Category
            };
        }
    }
}
