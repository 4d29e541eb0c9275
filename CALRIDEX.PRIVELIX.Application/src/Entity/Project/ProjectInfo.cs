/*
 * Holds one project's header data for binding: a code, a name, a start and end date pair, two
 * amounts, two method codes, an industry code, a read flag, a closing date, the database's current
 * time and one more string. Most setters store the value only when it differs, raise a change
 * notification named after the property, and then ask the inherited Validator to re-check that
 * property. XMMC, FQRQ, CURRENTDATE and SydKjzz skip both the comparison and the validation. The
 * constructor registers required rules for the two dates, so a full validation of a fresh instance
 * reports both as missing until they are set.
 */
using System;

namespace CALRIDEX.PRIVELIX.Application.Entity.Project
{
    using CALRIDEX.PRIRORIO.Core.Domain;
    using MvvmValidation;
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// 项目信息
    /// </summary>
    public class ProjectInfo : Entity
    {
        private string xmbm;
        /// <summary>
        /// 项目编码
        /// </summary>
        public string XMBM
        {
            get { return this.xmbm; }
            set
            {
                // Because of this inequality guard, assigning the current value raises no
                // notification and runs no validation. String comparison is ordinal value
                // equality, so null and an empty string count as different.
                if (this.xmbm != value)
                {
                    this.xmbm = value;
                    this.RaisePropertyChanged("XMBM");
                    // Validation runs after the field is updated, so any rule on XMBM reads the
                    // new value through the getter.
                    this.Validator.Validate(() => this.XMBM);
                }
            }
        }

        private string xmmc;
        /// <summary>
        /// 项目名称
        /// </summary>
        public string XMMC
        {
            get { return this.xmmc; }
            set
            {
                // There is no equality check here. Every assignment raises a change notification,
                // even when it repeats the same name, and nothing is validated.
                this.xmmc = value;
                this.RaisePropertyChanged("XMMC");
            }
        }

        private DateTime? qsrq_q;
        /// <summary>
        /// 清算日期起
        /// </summary>
        public DateTime? QSRQ_Q
        {
            get { return this.qsrq_q; }
            set
            {
                // Comparison on DateTime? is lifted. Null compared with null counts as equal and
                // skips the update, while null to a date or a date to null counts as a change.
                if (this.qsrq_q != value)
                {
                    this.qsrq_q = value;
                    this.RaisePropertyChanged("QSRQ_Q");
                    // This re-runs the required rule from ConfigureValidationRules, so clearing
                    // QSRQ_Q to null reports it as missing. No rule shown compares it with QSRQ_Z.
                    this.Validator.Validate(() => this.QSRQ_Q);
                }
            }
        }

        private DateTime? qsrq_z;
        /// <summary>
        /// 清算日期止
        /// </summary>
        public DateTime? QSRQ_Z
        {
            get { return this.qsrq_z; }
            set
            {
                if (this.qsrq_z != value)
                {
                    this.qsrq_z = value;
                    this.RaisePropertyChanged("QSRQ_Z");
                    this.Validator.Validate(() => this.QSRQ_Z);
                }
            }
        }

        private decimal? yjqysds;
        /// <summary>
        /// 应缴企业所得税
        /// </summary>
        public decimal? YJQYSDS
        {
            get { return this.yjqysds; }
            set
            {
                // Nullable decimal comparison is by value, so 10.0m and 10.00m are equal and
                // assigning one over the other changes nothing.
                if (this.yjqysds != value)
                {
                    this.yjqysds = value;
                    this.RaisePropertyChanged("YJQYSDS");
                    this.Validator.Validate(() => this.YJQYSDS);
                }
            }
        }

        private decimal? lrze;
        /// <summary>
        /// 利润总额
        /// </summary>
        public decimal? LRZE
        {
            get { return this.lrze; }
            set
            {
                if (this.lrze != value)
                {
                    this.lrze = value;
                    this.RaisePropertyChanged("LRZE");
                    this.Validator.Validate(() => this.LRZE);
                }
            }
        }

        private string qysdsjnfs;
        /// <summary>
        /// 企业所得税计算方式
        /// </summary>
        public string QYSDSJNFS_DM
        {
            get { return this.qysdsjnfs; }
            set
            {
                if (this.qysdsjnfs != value)
                {
                    this.qysdsjnfs = value;
                    this.RaisePropertyChanged("QYSDSJNFS_DM");
                    this.Validator.Validate(() => this.QYSDSJNFS_DM);
                }
            }
        }

        private string qysdshsfs;
        /// <summary>
        /// 企业所得税核算方式
        /// </summary>
        public string QYSDSHSFS_DM
        {
            get { return this.qysdshsfs; }
            set
            {
                if (this.qysdshsfs != value)
                {
                    this.qysdshsfs = value;
                    this.RaisePropertyChanged("QYSDSHSFS_DM");
                    this.Validator.Validate(() => this.QYSDSHSFS_DM);
                }
            }
        }

        private bool isread;
        /// <summary>
        /// 强制项目封账需要判断下级项目是否已完成清算报告的读取
        /// </summary>
        public bool ISREAD
        {
            get { return this.isread; }
            set
            {
                // ISREAD is a plain bool, so a new instance starts as false.
                if (this.isread != value)
                {
                    this.isread = value;
                    this.RaisePropertyChanged("ISREAD");
                    this.Validator.Validate(() => this.ISREAD);
                }
            }
        }

        private string bjzr_hy_dm;
        /// <summary>
        /// 被清算主体行业代码
        /// </summary>
        public string BJZR_HY_DM
        {
            get { return this.bjzr_hy_dm; }
            set
            {
                if (this.bjzr_hy_dm != value)
                {
                    this.bjzr_hy_dm = value;
                    this.RaisePropertyChanged("BJZR_HY_DM");
                    this.Validator.Validate(() => this.BJZR_HY_DM);
                }
            }
        }

        private DateTime fqrq;
        /// <summary>
        /// 封账日期
        /// </summary>
        public DateTime FQRQ
        {
            get { return this.fqrq; }
            set
            {
                // FQRQ is a non-nullable DateTime, so an unset instance holds DateTime.MinValue.
                // The setter raises a notification on every assignment.
                this.fqrq = value;
                this.RaisePropertyChanged("FQRQ");
            }
        }

        private DateTime currentdate;
        /// <summary>
        /// 数据库当前系统时间
        /// </summary>
        public DateTime CURRENTDATE
        {
            get { return this.currentdate; }
            set
            {
                // The value is stored as given, with a notification on every assignment. Nothing
                // in this class fills it in.
                this.currentdate = value;
                this.RaisePropertyChanged("CURRENTDATE");
            }
        }

        public ProjectInfo()
        {
            // Rules are registered once per instance here, so any Validate call made later on this
            // object sees them.
            this.ConfigureValidationRules();
        }
        private void ConfigureValidationRules()
        {
            // These two required rules are the only rules this class registers. Each one fails
            // while its date is null.
            this.Validator.AddRequiredRule(() => this.QSRQ_Q, "清算日期起不能为空");
            this.Validator.AddRequiredRule(() => this.QSRQ_Z, "清算日期止不能为空");
        }
        private string sydKjzz;

        public string SydKjzz
        {
            get { return sydKjzz; }
            set
            {
                // SydKjzz raises its notification on every assignment, with no comparison and no
                // validation.
                this.sydKjzz = value;
                this.RaisePropertyChanged("SydKjzz");
            }
        }
    }
}
