/*
 * Holds one node of a code tree: its codes, name, level, a counterpart code and a mapping flag,
 * linked up through Parent and down through Items. Only FontColor and Opacity raise
 * PropertyChanged, so a bound view refreshes for those two alone. Every other member is a plain
 * auto-property.
 */
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;
namespace CALRIDEX.PRIVELIX.Application.Entity.Sjzl
{
    /// <summary>
    /// 科目对应，被引用科目(行社科目)
    /// </summary>
    public class Kmdy_Xtkm:CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        public Kmdy_Xtkm()
        {
            // Items starts as an empty list, so a leaf node has no children rather than null.
            // Callers add children and set Parent themselves.
            Items = new List<Kmdy_Xtkm>();
        }
        /// <summary>
        /// No default here, unlike Kmdy_Qykm, so FontColor starts as null.
        /// </summary>
        private string fontColor ;
        public string FontColor
        {
            get { return fontColor; }
            set { fontColor = value; RaisePropertyChanged("FontColor"); }
        }
        /// <summary>
        /// Plain auto-property: changes to it do not notify the UI.
        /// </summary>
        public string BGColor { get; set; }
        private double opacity = 1;
        /// <summary>
        /// Opacity starts at 1. Like FontColor, it notifies on every assignment, even when the
        /// value does not change.
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; RaisePropertyChanged("Opacity"); }
        }

        public string DisplayXtkmDm { get; set; }
        public string XtkmDm { get; set; }
        public string XtkmMc { get; set; }
        public string QykmDm { get; set; }
        public string SjXtkmDm { get; set; }
        public string Kmlb { get; set; }
        public int Kmjc { get; set; }
        public string Kmxz { get; set; }
        public string Sfdy { get; set; }
        public string CZ { get; set; }
        public Kmdy_Xtkm Parent { get; set; }
        public List<Kmdy_Xtkm> Items { get; set; }
    }
}
