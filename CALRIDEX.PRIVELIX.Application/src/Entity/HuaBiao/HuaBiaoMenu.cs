/*
 * A tree node with a list of child Items, an optional Parent, a BBZL_DM code for itself and one
 * for its parent, a Title, an IsChecked flag and a FontColor. Only IsChecked and FontColor raise
 * change notifications, so changes to the other properties are not pushed to bindings. Self
 * returns the node itself.
 */
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.HuaBiao
{
    public class HuaBiaoMenu : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        public HuaBiaoMenu()
        {
            // Items starts as an empty list so children can be added without a null check; adding
            // a child to Items does not set that child's Parent.
            Items = new List<HuaBiaoMenu>();
            Self = this;
        }

        private bool isChecked;

        public Entity.HuaBiao.HuaBiaoMenu Self { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                this.RaisePropertyChanged("IsChecked");
            }
        }

        private HuaBiaoMenu parent;
        public Entity.HuaBiao.HuaBiaoMenu Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        private string bbzl_DM;
        public string BBZL_DM
        {
            get { return bbzl_DM; }
            set { bbzl_DM = value; }
        }

        /// <summary>
        /// A stored code that is not kept in step with Parent.BBZL_DM.
        /// </summary>
        private string parentBbzl_dm;
        public string ParentBbzl_dm
        {
            get { return parentBbzl_dm; }
            set { parentBbzl_dm = value; }
        }

        private string title;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private List<HuaBiaoMenu> items;

        public List<HuaBiaoMenu> Items
        {
            get { return items; }
            set { items = value; }
        }

        /// <summary>
        /// Defaults to the text "Black"; the setter stores any string without checking that it
        /// names a colour.
        /// </summary>
        private string fontColor = "Black";

        public string FontColor
        {
            get { return fontColor; }
            set {
                fontColor = value;
                this.RaisePropertyChanged("FontColor");
            }
        }
    }
}
