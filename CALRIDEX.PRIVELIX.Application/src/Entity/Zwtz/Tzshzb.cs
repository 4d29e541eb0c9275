/*
 * A tree node holding string, int and nullable decimal values. Each of its seven value property
 * setters stores the field and then raises PropertyChanged, so data-bound views see the new value.
 * Nodes link upward through parent and downward through Items, but nothing here sets parent when a
 * node is added to Items, so callers keep the two links consistent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
    public class Tzshzb : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until something subscribes, which is why each setter checks it before
        /// invoking.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string displayKmDm;
        private string kmDm;
        private string kmMc;
        private string kmxz;
        private int kmjc;
        private Nullable<Decimal> jfje;
        private Nullable<Decimal> dfje;

        public string DisplayKmDm
        {
            get { return displayKmDm; }
            set
            {
                displayKmDm = value;
                // There is no equality check, so assigning the same value still raises the event.
                if (PropertyChanged != null)
                {
                    // The string passed must match the property name exactly, or listeners bound
                    // to that property will not react.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayKmDm"));
                }
            }
        }
        public string KmDm
        {
            get { return kmDm; }
            set { kmDm = value;
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("KmDm"));
            }
            }
        }
        public string KmMc
        {
            get { return kmMc; }
            set { kmMc = value;
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("KmMc"));
            }
            }
        }
        public string Kmxz
        {
            get { return kmxz; }
            set { kmxz = value;
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Kmxz"));
            }
            }
        }
        public int Kmjc
        {
            get { return kmjc; }
            set { kmjc = value;
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Kmjc"));
            }
            }
        }

        /// <summary>
        /// Null here means no value at all, which listeners and callers can tell apart from zero.
        /// </summary>
        public Nullable<decimal> Jfje
        {
            get { return jfje; }
            set
            {
                jfje = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Jfje"));
                }
            }
        }
        public Nullable<decimal> Dfje
        {
            get { return dfje; }
            set
            {
                dfje = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Dfje"));
                }
            }
        }

        /// <summary>
        /// 父节点
        /// </summary>
        public Tzshzb parent { get; set; }

        /// <summary>
        /// 子节点项列表
        /// </summary>
        public List<Tzshzb> Items { get; set; }

        /// <summary>
        /// Items starts as an empty list rather than null, so children can be added at once, while
        /// parent stays null and so marks a root until set.
        /// </summary>
        public Tzshzb()
        {
            this.Items = new List<Tzshzb>();
        }
    }
}
