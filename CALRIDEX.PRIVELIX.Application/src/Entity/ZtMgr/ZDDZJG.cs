/*
 * Holds six string fields for binding. Every setter stores the value and raises a change
 * notification on each assignment, even when the value is unchanged, and none of them validates.
 */
using CALRIDEX.PRIRORIO.Core.Domain;

namespace CALRIDEX.PRIVELIX.Application.Entity.ZtMgr
{
    public class ZDDZJG : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        private string qyzdName;
        public string QyzdName
        {
            get { return this.qyzdName; }
            set
            {
                this.qyzdName = value;
                this.RaisePropertyChanged("QyzdName");
            }
        }

        private string qyzdSjyb;
        public string QyzdSjyb
        {
            get { return this.qyzdSjyb; }
            set
            {
                this.qyzdSjyb = value;
                this.RaisePropertyChanged("QyzdSjyb");
            }
        }

        private string bzzdName;
        public string BzzdName
        {
            get { return this.bzzdName; }
            set
            {
                this.bzzdName = value;
                this.RaisePropertyChanged("BzzdName");
            }
        }

        private string bzzdZdmc;
        public string Bzzdzdmc
        {
            get { return this.bzzdZdmc; }
            set
            {
                this.bzzdZdmc = value;
                // The notification name matches the property name Bzzdzdmc rather than the backing
                // field bzzdZdmc, and the property name is what bindings on this property listen
                // for.
                this.RaisePropertyChanged("Bzzdzdmc");
            }
        }

        private string bzzdSjyb;
        public string BzzdSjyb
        {
            get { return this.bzzdSjyb; }
            set
            {
                this.bzzdSjyb = value;
                this.RaisePropertyChanged("BzzdSjyb");
            }
        }

        private string dbType;
        /// <summary>
        /// 指标类型
        /// </summary>
        public string DbType
        {
            get { return this.dbType; }
            set
            {
                this.dbType = value;
                this.RaisePropertyChanged("DbType");
            }
        }

        /// <summary>
        /// The empty constructor leaves every field null.
        /// </summary>
        public ZDDZJG()
        {

        }
    }
}
