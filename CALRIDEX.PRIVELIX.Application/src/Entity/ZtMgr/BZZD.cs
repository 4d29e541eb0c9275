/*
 * Holds one selectable item: its name, three text fields, a type string, a flag and a list of
 * keywords. Its properties raise PropertyChanged so a bound view can follow edits. Nothing here
 * validates any value, so empty or null text is stored as given.
 */
using System.Collections.Generic;
using CALRIDEX.PRIRORIO.Core.Domain;


namespace CALRIDEX.PRIVELIX.Application.Entity.ZtMgr
{
    /// <summary>
    /// Standard field with its keywords. KeyWordsList is a public field, not a property, so WPF
    /// binding cannot reach it.
    /// </summary>
    public class BZZD : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        private bool isSelected;

        public List<string> KeyWordsList;
        public BZZD()
        {
            // The keyword list is created here, so it starts empty rather than null. Callers fill
            // or replace it directly, and no notification follows either change.
            KeyWordsList = new List<string>();
        }

        /// <summary>
        /// IsSelected starts as false. A view can toggle it repeatedly, and each toggle raises
        /// PropertyChanged.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                // Every setter in this class notifies on each assignment, even when the value is
                // unchanged.
                this.isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }


        private string name;
        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        private string zdqc;
        public string Zdqc
        {
            get { return this.zdqc; }
            set
            {
                this.zdqc = value;
                this.RaisePropertyChanged("Zdqc");
            }
        }

        private string zdmc;
        public string Zdmc
        {
            get { return this.zdmc; }
            set
            {
                this.zdmc = value;
                this.RaisePropertyChanged("Zdmc");
            }
        }

        private string sjyb;
        public string Sjyb
        {
            get { return this.sjyb; }
            set
            {
                this.sjyb = value;
                this.RaisePropertyChanged("Sjyb");
            }
        }

        /// <summary>
        /// 指标类型
        /// </summary>
        private string dbType;
        /// <summary>
        /// DbType is stored as free text. Nothing here limits it to a set of known values.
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

        private bool sfbd;
        /// <summary>
        /// Sfbd is a bool rather than a string, so it defaults to false and can never be null.
        /// </summary>
        public bool Sfbd
        {
            get { return this.sfbd; }
            set
            {
                this.sfbd = value;
                this.RaisePropertyChanged("Sfbd");
            }
        }
    }
}
