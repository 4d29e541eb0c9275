/*
 * Holds seven string values, each kept in a private field and returned unchanged by its property,
 * plus the Items list of child nodes. No property checks, trims or copies its value, so null and
 * empty strings pass straight through.
 */
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Common.Extensions;
using CALRIDEX.PRIVELIX.Application.Entity;

namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
    /// <summary>
    /// Ledger account node; sub-accounts hang under Items, so one instance can carry a whole
    /// account tree.
    /// </summary>
    public class Xtkm
    {
        /// <summary>
        /// These fields are read and written only through the matching properties below.
        /// </summary>
        private string xtkmDm;
        private string xtkmMc;
        private string xtkmJc;
        private string sjXtkmDm;
        private string kmlbDm;
        private string kmjc;
        private string kmxz;

        /// <summary>
        /// Items starts as an empty list, so a leaf account has zero children rather than null,
        /// unless a caller assigns null.
        /// </summary>
        public Xtkm()
        {
            this.Items = new List<Xtkm>();
        }

        public string XtkmDm
        {
            get
            {
                return this.xtkmDm;
            }
            set
            {
                this.xtkmDm = value;
            }
        }

        public string XtkmMc
        {
            get
            {
                return this.xtkmMc;
            }
            set
            {
                this.xtkmMc = value;
            }
        }

        public string XtkmJc
        {
            get
            {
                return this.xtkmJc;
            }
            set
            {
                this.xtkmJc = value;
            }
        }


        /// <summary>
        /// SjXtkmDm is a plain string with no link to Items, so setting either one leaves the other
        /// unchanged.
        /// </summary>
        public string SjXtkmDm
        {
            get
            {
                return this.sjXtkmDm;
            }
            set
            {
                this.sjXtkmDm = value;
            }
        }

        public string KmlbDm
        {
            get
            {
                return this.kmlbDm;
            }
            set
            {
                this.kmlbDm = value;
            }
        }
        /// <summary>
        /// Kmjc and Kmxz follow the same pattern without the this qualifier, which does not change
        /// behavior.
        /// </summary>
        public string Kmjc
        {
            get
            {
                return kmjc;
            }
            set
            {
                kmjc = value;
            }
        }

        public string Kmxz
        {
            get
            {
                return kmxz;
            }
            set
            {
                kmxz = value;
            }
        }

        //下级科目列表
        public List<Xtkm> Items
        {
            // The public setter stores whatever list it is given by reference, so later changes
            // through the caller's reference show up in this node's children.
            get;
            set;
        }

    }
}
