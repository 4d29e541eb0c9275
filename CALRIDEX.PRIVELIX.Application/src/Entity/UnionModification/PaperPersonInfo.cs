/*
 * Stores the preparer and reviewer names and dates for one table, plus a type id, a table name and
 * a column index. The two name setters store and notify only on change. The two date setters
 * normalise any text that DateTime.TryParse accepts and store null for anything else. Nothing in
 * this class is validated.
 */
using CALRIDEX.PRIRORIO.Core.Domain;
using System;

namespace CALRIDEX.PRIVELIX.Application.Entity.UnionModification
{
    /// <summary>
    /// 制表人存储对象
    /// </summary>
    public class PaperPersonInfo : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
        public string TypeID { get; set; }

        public string TableName { get; set; }

        private string writer;

        public string Writer
        {
            get { return this.writer; }
            set
            {
                if (this.writer != value)
                {
                    this.writer = value;
                    this.RaisePropertyChanged("Writer");
                }
            }
        }

        private string writeDate;

        public string WriteDate
        {
            get { return this.writeDate; }
            set
            {
                // The guard compares the raw input with the normalised stored text. So the same
                // date given in another format passes the guard, is re-parsed to the same string,
                // and still raises a notification.
                if (this.writeDate != value)
                {
                    DateTime time;
                    // Parsing uses the current culture, so which texts are accepted and how day
                    // and month order is read depend on the machine's settings.
                    if (DateTime.TryParse(value, out time))
                    {
                        // The date is stored with a four-digit year and two-digit month and day;
                        // any time part in the input is dropped.
                        this.writeDate = time.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        this.writeDate = null;
                    }                    
                    this.RaisePropertyChanged("WriteDate");
                }
            }
        }

        private string checker;

        public string Checker
        {
            get { return this.checker; }
            set
            {
                if (this.checker != value)
                {
                    this.checker = value;
                    this.RaisePropertyChanged("Checker");
                }
            }
        }

        private string checkDate;

        public string CheckDate
        {
            get { return this.checkDate; }
            set
            {
                if (this.checkDate != value)
                {
                    DateTime time;
                    if (DateTime.TryParse(value, out time))
                    {
                        this.checkDate = time.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        this.checkDate = null;
                    }
                    this.RaisePropertyChanged("CheckDate");
                }
            }
        }

        public int ColumnIndex { get; set; }

    }
}
