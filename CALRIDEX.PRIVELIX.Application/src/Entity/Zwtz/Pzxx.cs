/*
 * Holds one voucher line (date, voucher word and number, summary, account code and name, debit and
 * credit amounts) for binding, with every setter raising PropertyChanged under its property name.
 * Alongside the decimal amounts it keeps two 13-slot string arrays that spread an amount into
 * single digits for per-digit columns. ConvertDecToStr fills one of those arrays from a decimal;
 * it changes elements in place, so it raises no notification, and a bound view sees new digits
 * only if the array is reassigned or the view rereads it.
 */
using System;
using System.ComponentModel;

namespace CALRIDEX.PRIVELIX.Application.Entity.Zwtz
{
   public class Pzxx : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;//通知接口

        #region 凭证
        private string pzfsrq ;//发生日期
        /// <summary>
        /// 发生日期
        /// </summary>
        public string Pzfsrq
        {
            get { return pzfsrq; }
            set 
            { 
                pzfsrq = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Pzfsrq"));
                }
            }
        }
        /// <summary>
        /// 凭证字
        /// </summary>
        private string pzz;
        public string Pzz
        {
            get { return pzz; }
            set 
            {
                pzz = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Pzz"));
                }
            }
        }
        /// <summary>
        /// 凭证号
        /// </summary>
        private string pzh;
        public string Pzh 
        {
            get { return pzh; }
            set 
            {
                pzh = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Pzh"));
                }
            }
        }
        /// <summary>
        /// 摘要
        /// </summary>
        private string zy;
        public string Zy 
        {
            get { return zy; }
            set 
            {
                zy = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Zy"));
                }
            }
        }
        /// <summary>
        /// 科目代码
        /// </summary>
        private string kmDm;
        public string KmDm 
        {
            get { return kmDm; }
            set
            {
                kmDm = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("KmDm"));
                }
            }
        }
        /// <summary>
        /// 科目名称
        /// </summary>
        private string kmMc;
        public string KmMc
        {
            get { return kmMc; }
            set
            {
                kmMc = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("KmMc"));
                }
            }
        }
        /// <summary>
        /// 借方金额
        /// </summary>
        private decimal jfje;
        /// <summary>
        /// Jfje and Jfjess are not linked: setting the decimal does not refill the digit array,
        /// which changes only through ConvertDecToStr or reassignment.
        /// </summary>
        public decimal Jfje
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
        /// <summary>
        /// 贷方金额
        /// </summary>
        private decimal dfje;
        public decimal Dfje 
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

        public JE dfjes = new JE();
        public JE Dfjes
        {
            get { return dfjes; }
            set 
            {
                dfjes = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Dfjes"));
                }
            }
        }
        /// <summary>
        /// 贷方数据，比如123.60，数组中的样子为：0,6,3,2,1,后面还有8个空位；
        /// </summary>
        private string[] dfjess = new string[13];
        /// <summary>
        /// Reassigning the array raises Dfjess; writing single slots, as ConvertDecToStr does, does
        /// not.
        /// </summary>
        public string[] Dfjess 
        {
            get { return dfjess; }
            set 
            { 
                dfjess=value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Dfjess"));
                }
            }
        }

        /// <summary>
        /// 借方数据，比如123.60，数组中的样子为：0,6,3,2,1,后面还有8个空位；
        /// </summary>
        private string[] jfjess = new string[13];
        public string[] Jfjess 
        {
            get { return jfjess; }
            set 
            { 
                jfjess=value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Jfjess"));
                }
            }
        }

        /// <summary>
        /// 将金额decimal类型转换为数组格式string,按位倒序存放，去掉小数点；
        /// </summary>
        /// <param name="type">金额类型，0借方，1贷方；</param>
        public void ConvertDecToStr(decimal dc, int type)
        {
            // Zero returns before touching either array, so digits from an earlier call stay in
            // place.
            if (dc == 0) { return; }
            // The format always yields two decimal places, rounding beyond that: 123.6 becomes
            // 123.60 and 5 becomes 5.00.
            string str = dc.ToString("#0.00");
            int i = 0;
            //类型为贷方
            if (type == 1)
            {
                // Walks the text from its last character and skips the point, so slot 0 holds the
                // hundredths digit. Trace for 123.60: slots 0 to 4 get 0, 6, 3, 2, 1.
                for (int j = str.Length - 1; j >= 0; j--)
                {
                    if (str[j].ToString().Equals(".")) { continue; }
                    // Slots past the last digit keep what they held before; a fresh array has null
                    // there. A negative amount puts its minus sign in the slot after the highest
                    // digit, and text longer than 13 characters without the point runs past the
                    // array and throws.
                    dfjess[i] = str[j].ToString();
                    i++;
                }
            }
            //类型为借方
            else if (type == 0){
                // Same walk for the debit array; a type other than 0 or 1 writes nothing.
                for (int j = str.Length - 1; j >= 0; j--)
                {
                    if (str[j].ToString().Equals(".")) { continue; }
                    jfjess[i] = str[j].ToString(); ;
                    i++;
                }
            }
        }

        #endregion
    }
}
