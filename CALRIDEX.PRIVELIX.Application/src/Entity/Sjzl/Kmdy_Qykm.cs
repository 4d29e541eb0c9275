/*
 * An enterprise account node for account mapping views. It holds account fields, mapping flags, a
 * parent link and child list, display colours and opacity, and four balance amounts. IsSelected,
 * FontColor, Opacity and BGColor raise change notifications on every assignment without comparing
 * values. All other members are plain auto-properties that never notify.
 */
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;
namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 科目对应，引用科目(企业科目)
    /// </summary>
    public class Kmdy_Qykm:CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        public Kmdy_Qykm()
        {
            // Items starts empty while Parent stays null. Whoever builds the tree sets both links,
            // and nothing here keeps them consistent with each other.
            Items = new List<Kmdy_Qykm>();
        }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; RaisePropertyChanged("IsSelected"); }
        }


        public string Kmdm { get; set; }
        public string Kmmc { get; set; }
        public string Kmlb { get; set; }
        /// <summary>
        /// Kmjc is an int here, so level comparisons on this type are numeric.
        /// </summary>
        public int Kmjc { get; set; }
        public string Sjkmdm { get; set; }
        public string DisplayXtkmDm { get; set; }
        public string XtkmDm { get; set; }
        public string Sfdy { get; set; }
       
        /// <summary>
        /// 查看上级科目是否已对应
        /// </summary>
        public bool SjSfdy { get; set; }
        /// <summary>
        /// 查看子级科目对应是否都同一个行社科目
        /// </summary>
        public bool ZjSfqbdy { get; set; }
        public string CZ { get; set; }

        /// <summary>
        /// Display defaults: both colours start as the string Transparent and opacity starts at 1,
        /// so an untouched node is fully opaque with transparent colours.
        /// </summary>
        private string fontColor = "Transparent";
        public string FontColor
        {
            get { return fontColor; }
            set { fontColor = value; RaisePropertyChanged("FontColor"); }
        }
        private double opacity = 1;
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; RaisePropertyChanged("Opacity"); }
        }
        private string bgColor = "Transparent";
        public string BGColor
        {
            get { return bgColor; }
            set { bgColor = value; RaisePropertyChanged("BGColor"); }
        }
        public Kmdy_Qykm Parent { get; set; }
        /// <summary>
        /// 是否最子类标识
        /// </summary>
        public bool SFLZ { get; set; }
        public List<Kmdy_Qykm> Items { get; set; }
        /// <summary>
        /// 期初余额
        /// </summary>
        public decimal Qcje { get; set; }
        /// <summary>
        /// 本期借方
        /// </summary>
        public decimal Bqjf { get; set; }
        /// <summary>
        /// 本期贷方
        /// </summary>
        public decimal Bqdf { get; set; }
        /// <summary>
        /// 期末余额
        /// </summary>
        public decimal Qmje { get; set; }
    }
}
