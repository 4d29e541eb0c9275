/*
 * Holds one customer enterprise's registration, tax, address, staffing and capital details as a
 * domain entity meant for data binding. Every property follows one pattern: the setter stores the
 * value in its backing field, calls RaisePropertyChanged with the property's name, and then calls
 * Validator.Validate for that property. Text values are strings; CYRS, WJCYRS and SCJYQX are
 * nullable uint, KYSLRQ is a nullable DateTime and the remaining numeric values are nullable
 * decimals, so null stands for a value not yet given. The constructor calls the base constructor
 * and then ConfigureValidationRules, which adds nothing.
 */
namespace CALRIDEX.PRIVELIX.Application.Entity.Customer
{
    using System;
    using AutoMapper;
    using CALRIDEX.PRIRORIO.Common;
    using CALRIDEX.PRIRORIO.Core.Domain;

    /// <summary>
    /// 客户企业信息
    /// 领域对象
    /// </summary>
    public class CustomerInfo : CALRIDEX.PRIRORIO.Core.Domain.Entity
    {
     
        /// <summary>
        /// 客户编码
        /// </summary>
        private string khbm;
        /// <summary>
        /// 客户名称
        /// </summary>
        private string khmc;
        /// <summary>
        /// 客户英文名称
        /// </summary>
        private string khywmc;
        /// <summary>
        /// 登记注册类型代码(哈希明细REGISTTYPE)
        /// </summary>
        private string djzclx_dm;
        /// <summary>
        /// 会员角色代码(哈希明细HYJSLX)
        /// </summary>
        private string hy_dm;
        /// <summary>
        /// 组织机构代码
        /// </summary>
        private string zzjgdm;
        /// <summary>
        /// 法人姓名
        /// </summary>
        private string frmc;
        /// <summary>
        /// 法人证件类型代码
        /// </summary>
        private string fr_zjlx_dm;
        /// <summary>
        /// 法人证件号码
        /// </summary>
        private string fr_zjhm;
        /// <summary>
        /// 开业开始日期
        /// </summary>
        private Nullable<DateTime> kyslrq;
        /// <summary>
        /// 生产经营起限
        /// </summary>
        private Nullable<uint> scjyqx;
        /// <summary>
        /// 组织类别代码 (企业类型2名称)
        /// </summary>
        private string zzlb_dm;
        /// <summary>
        /// 平台处理证件号码
        /// </summary>
        private string pzclzjhm;
        /// <summary>
        /// 征纳经营行政区划代码
        /// </summary>
        private string zcjy_xzqh_dm;
        /// <summary>
        /// 征纳经营地址
        /// </summary>
        private string zcjy_dz;
        /// <summary>
        /// 征纳经营邮政编码
        /// </summary>
        private string zcjy_yzbm;
        /// <summary>
        /// 征纳经营电话
        /// </summary>
        private string zcjy_dh;
        /// <summary>
        /// 实际经营行政区划代码
        /// </summary>
        private string scjy_xzqh_dm;
        /// <summary>
        /// 实际经营地址
        /// </summary>
        private string scjy_dz;
        /// <summary>
        /// 实际经营邮政编码
        /// </summary>
        private string scjy_yzbm;
        /// <summary>
        /// 实际经营电话
        /// </summary>
        private string scjy_dh;
        /// <summary>
        /// 经营范围
        /// </summary>
        private string jyfw;
        /// <summary>
        /// 财务负责人
        /// </summary>
        private string cwfzr;
        /// <summary>
        /// 核算方式代码(哈希明细FSFS)
        /// </summary>
        private string hsfs_dm;
        /// <summary>
        /// 会计制度代码（哈希明细CONNECTWAY）
        /// </summary>
        private string kjzd_dm;
        /// <summary>
        /// 从业人数
        /// </summary>
        private Nullable<uint> cyrs;
        /// <summary>
        /// 外籍从业人数
        /// </summary>
        private Nullable<uint> wjcyrs;
        /// <summary>
        /// 注册资本
        /// </summary>
        private Nullable<decimal> zczb;
        /// <summary>
        /// 实收资本
        /// </summary>
        private Nullable<decimal> sszb;
        /// <summary>
        /// 年初职工数
        /// </summary>
        private Nullable<decimal> nczgm;
        /// <summary>
        /// 总资产
        /// </summary>
        private Nullable<decimal> zzc;
        /// <summary>
        /// 净资产
        /// </summary>
        private Nullable<decimal> jzc;
        /// <summary>
        /// 自然人投资比例
        /// </summary>
        private Nullable<decimal> zrrtzbl;
        /// <summary>
        /// 外资投资比例  
        /// </summary>
        private Nullable<decimal> wztzbl;
        /// <summary>
        /// 国有投资比例
        /// </summary>
        private Nullable<decimal> gytzbl;
        /// <summary>
        /// 货物存放面积
        /// </summary>
        private Nullable<decimal> hwcfmj;
        /// <summary>
        /// 货物存放地址
        /// </summary>
        private string hwcfdz;
        /// <summary>
        /// 固定资产折旧方式代码(哈希明细GDZCZJFS)
        /// </summary>
        private string gdzczjfs_dm;
        /// <summary>
        /// 银行贫困县代码(哈希明细YHPTXFF)
        /// </summary>
        private string yhptxff_dm;
        /// <summary>
        /// 财务软件及版本型号
        /// </summary>
        private string cwrjbbyxh;
        /// <summary>
        /// 财务软件服务器安装位置
        /// </summary>
        private string cwrjfwqazwz;
        /// <summary>
        /// 单位注册地税务登记证件号码
        /// </summary>
        private string ds_nsrsbh;
        /// <summary>
        /// 单位注册地主管税务机关（哈希明细SWJG）
        /// </summary>
        private string ds_zgswjg;
        /// <summary>
        /// 单位注册地税务管理员ID
        /// </summary>
        private string ds_ssgly;
        /// <summary>
        /// 单位注册地国税登记证件号码
        /// </summary>
        private string gs_nsrsbh;
        /// <summary>
        /// 单位注册地主管国税机关（哈希明细SWJG）
        /// </summary>
        private string gs_zgswjg;
        /// <summary>
        /// 单位注册地国税管理员ID
        /// </summary>
        private string gs_ssgly;
        /// <summary>
        /// 总机构名称
        /// </summary>
        private string zjg_mc;
        /// <summary>
        /// 总机构地址
        /// </summary>
        private string zjg_dz;
        /// <summary>
        /// 总机构注册地税务登记证件号码
        /// </summary>
        private string zjg_ds_nsrsbh;
        /// <summary>
        /// 总机构注册地主管税务机关（哈希明细SWJG）
        /// </summary>
        private string zjg_ds_zgswjg;
        /// <summary>
        /// 总机构注册地税务管理员ID
        /// </summary>
        private string zjg_ds_ssgly;
        /// <summary>
        /// 总机构注册地国税登记证件号码
        /// </summary>
        private string zjg_gs_nsrsbh;
        /// <summary>
        /// 总机构注册地主管国税机关（哈希明细SWJG）
        /// </summary>
        private string zjg_gs_zgswjg;
        /// <summary>
        /// 总机构注册地国税管理员ID
        /// </summary>
        private string zjg_gs_ssgly;

        #region 包涵的字段

        /// <summary>
        /// 客户编码
        /// </summary>
        public string KHBM
        {
            // Getters return the backing field directly, so reading a property never notifies or
            // validates.
            get { return this.khbm; }
            // The field is written before the notification, so listeners that read KHBM see the
            // new value, and Validate runs last, so it sees the stored value. No equality test is
            // made, so assigning the same value again still notifies and validates.
            set
            {
                this.khbm = value; 
                this.RaisePropertyChanged("KHBM");
                // Validate receives the property as an expression, which follows a rename, but the
                // string literal passed to RaisePropertyChanged does not, so the two must be kept
                // in step with the property name.
                Validator.Validate(() => KHBM);
            }
        }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string KHMC
        {
            get { return this.khmc; }
            // Uses the same store, notify and validate order as KHBM; null and empty strings are
            // stored as given, because the setter does no checking of its own.
            set
            {
                this.khmc = value;
                this.RaisePropertyChanged("KHMC");
                Validator.Validate(() => KHMC);
            }
        }

        /// <summary>
        /// 客户英文名称
        /// </summary>
        public string KHYWMC
        {
            get { return this.khywmc; }
            // No trimming or case change is applied, so the value is kept exactly as assigned.
            set
            {
                this.khywmc = value; 
                this.RaisePropertyChanged("KHYWMC");
                Validator.Validate(() => KHYWMC);
            }
        }

        /// <summary>
        /// 登记注册类型代码(哈希明细REGISTTYPE)
        /// </summary>
        public string DJZCLX_DM
        {
            get { return this.djzclx_dm; }
            // The setter stores the code without checking it against any lookup list, so an
            // unknown code is kept unchanged.
            set {
                this.djzclx_dm = value;
                this.RaisePropertyChanged("DJZCLX_DM");
                Validator.Validate(() => DJZCLX_DM);
            }
        }

        /// <summary>
        /// 会员角色代码(哈希明细HYJSLX)
        /// </summary>
        public string HY_DM
        {
            get { return this.hy_dm; }
            // As with DJZCLX_DM, the code is stored without a lookup; any check on it could only
            // come from Validate.
            set {
                this.hy_dm = value;
                this.RaisePropertyChanged("HY_DM");
                Validator.Validate(() => HY_DM);
            }
        }

        /// <summary>
        /// 组织机构代码
        /// </summary>
        public string ZZJGDM
        {
            get { return this.zzjgdm; }
            // The setter does not restrict the string's length or format.
            set {
                this.zzjgdm = value;
                this.RaisePropertyChanged("ZZJGDM");
                Validator.Validate(() => ZZJGDM);
            }
        }

        /// <summary>
        /// 法人姓名
        /// </summary>
        public string FRMC
        {
            get { return this.frmc; }
            set {
                this.frmc = value;
                this.RaisePropertyChanged("FRMC");
                Validator.Validate(() => FRMC);
            }
        }

        /// <summary>
        /// 法人证件类型代码
        /// </summary>
        public string FR_ZJLX_DM
        {
            get { return this.fr_zjlx_dm; }
            set {
                this.fr_zjlx_dm = value;
                this.RaisePropertyChanged("FR_ZJLX_DM");
                Validator.Validate(() => FR_ZJLX_DM);
            }
        }

        /// <summary>
        /// 法人证件号码
        /// </summary>
        public string FR_ZJHM
        {
            get { return this.fr_zjhm; }
            // Kept as a string, so leading zeros and letters in the number survive unchanged.
            set {
                this.fr_zjhm = value;
                this.RaisePropertyChanged("FR_ZJHM");
                Validator.Validate(() => FR_ZJHM);
            }
        }

        /// <summary>
        /// 开业开始日期
        /// </summary>
        public Nullable<DateTime> KYSLRQ
        {
            get { return this.kyslrq; }
            // Nullable DateTime: null leaves the date unset, and a given value is stored with
            // whatever time part and Kind it carries.
            set 
            {
                this.kyslrq = value;
                this.RaisePropertyChanged("KYSLRQ");
                Validator.Validate(() => KYSLRQ);
            }
        }

        /// <summary>
        /// 生产经营起限
        /// </summary>
        public Nullable<uint> SCJYQX
        {
            get { return this.scjyqx; }
            // Nullable uint, so the property accepts 0 to 4,294,967,295 or null; a negative int
            // cannot be assigned without an explicit cast.
            set {
                this.scjyqx = value;
                this.RaisePropertyChanged("SCJYQX");
                Validator.Validate(() => SCJYQX);
            }
        }

        /// <summary>
        /// 组织类别代码 (企业类型2名称)
        /// </summary>
        public string ZZLB_DM
        {
            get { return this.zzlb_dm; }
            set {
                this.zzlb_dm = value;
                this.RaisePropertyChanged("ZZLB_DM");
                Validator.Validate(() => ZZLB_DM);
            }
        }

        /// <summary>
        /// 平台处理证件号码
        /// </summary>
        public string PZCLZJHM
        {
            get { return this.pzclzjhm; }
            // Kept apart from FR_ZJHM and ZZJGDM; no setter copies a value between them.
            set {
                this.pzclzjhm = value;
                this.RaisePropertyChanged("PZCLZJHM");
                Validator.Validate(() => PZCLZJHM);
            }
        }

        /// <summary>
        /// 征纳经营行政区划代码
        /// </summary>
        public string ZCJY_XZQH_DM
        {
            get { return this.zcjy_xzqh_dm; }
            // The ZCJY_ properties and the SCJY_ properties form two separate address groups, and
            // setting one group never changes the other.
            set {
                this.zcjy_xzqh_dm = value;
                this.RaisePropertyChanged("ZCJY_XZQH_DM");
                Validator.Validate(() => ZCJY_XZQH_DM);
            }
        }

        /// <summary>
        /// 征纳经营地址
        /// </summary>
        public string ZCJY_DZ
        {
            get { return this.zcjy_dz; }
            set {
                this.zcjy_dz = value;
                this.RaisePropertyChanged("ZCJY_DZ");
                Validator.Validate(() => ZCJY_DZ);
            }
        }

        /// <summary>
        /// 征纳经营邮政编码
        /// </summary>
        public string ZCJY_YZBM
        {
            get { return this.zcjy_yzbm; }
            // Kept as a string, so postal codes with leading zeros survive.
            set {
                this.zcjy_yzbm = value;
                this.RaisePropertyChanged("ZCJY_YZBM");
                Validator.Validate(() => ZCJY_YZBM);
            }
        }

        /// <summary>
        /// 征纳经营电话
        /// </summary>
        public string ZCJY_DH
        {
            get { return this.zcjy_dh; }
            // The phone text is stored without normalising spaces or separators.
            set {
                this.zcjy_dh = value;
                this.RaisePropertyChanged("ZCJY_DH");
                Validator.Validate(() => ZCJY_DH);
            }
        }

        /// <summary>
        /// 实际经营行政区划代码
        /// </summary>
        public string SCJY_XZQH_DM
        {
            get { return this.scjy_xzqh_dm; }
            // Independent of ZCJY_XZQH_DM; each setter raises only its own property name, so
            // bindings on the other group are not refreshed.
            set {
                this.scjy_xzqh_dm = value;
                this.RaisePropertyChanged("SCJY_XZQH_DM");
                Validator.Validate(() => SCJY_XZQH_DM);
            }
        }

        /// <summary>
        /// 实际经营地址
        /// </summary>
        public string SCJY_DZ
        {
            get { return this.scjy_dz; }
            set {
                this.scjy_dz = value;
                this.RaisePropertyChanged("SCJY_DZ");
                Validator.Validate(() => SCJY_DZ);
            }
        }

        /// <summary>
        /// 实际经营邮政编码
        /// </summary>
        public string SCJY_YZBM
        {
            get { return this.scjy_yzbm; }
            set {
                this.scjy_yzbm = value;
                this.RaisePropertyChanged("SCJY_YZBM");
                Validator.Validate(() => SCJY_YZBM);
            }
        }

        /// <summary>
        /// 实际经营电话
        /// </summary>
        public string SCJY_DH
        {
            get { return this.scjy_dh; }
            set {
                this.scjy_dh = value;
                this.RaisePropertyChanged("SCJY_DH");
                Validator.Validate(() => SCJY_DH);
            }
        }

        /// <summary>
        /// 经营范围
        /// </summary>
        public string JYFW
        {
            get { return this.jyfw; }
            // The setter applies no length limit, so long text passes straight to the field.
            set {
                this.jyfw = value;
                this.RaisePropertyChanged("JYFW");
                Validator.Validate(() => JYFW);
            }
        }

        /// <summary>
        /// 财务负责人
        /// </summary>
        public string CWFZR
        {
            get { return this.cwfzr; }
            // Stored apart from FRMC; no setter copies one into the other.
            set {
                this.cwfzr = value;
                this.RaisePropertyChanged("CWFZR");
                Validator.Validate(() => CWFZR);
            }
        }

        /// <summary>
        /// 核算方式代码(哈希明细FSFS)
        /// </summary>
        public string HSFS_DM
        {
            get { return this.hsfs_dm; }
            set {
                this.hsfs_dm = value;
                this.RaisePropertyChanged("HSFS_DM");
                Validator.Validate(() => HSFS_DM);
            }
        }

        /// <summary>
        /// 会计制度代码（哈希明细CONNECTWAY）
        /// </summary>
        public string KJZD_DM
        {
            get { return this.kjzd_dm; }
            set {
                this.kjzd_dm = value;
                this.RaisePropertyChanged("KJZD_DM");
                Validator.Validate(() => KJZD_DM);
            }
        }

        /// <summary>
        /// 从业人数
        /// </summary>
        public Nullable<uint> CYRS
        {
            get { return this.cyrs; }
            // Nullable uint: null means not given, while 0 is a real value distinct from null.
            set {
                this.cyrs = value;
                this.RaisePropertyChanged("CYRS");
                Validator.Validate(() => CYRS);
            }
        }

        /// <summary>
        /// 外籍从业人数
        /// </summary>
        public Nullable<uint> WJCYRS
        {
            get { return this.wjcyrs; }
            // Kept apart from CYRS, and the setter does not compare the two.
            set {
                this.wjcyrs = value;
                this.RaisePropertyChanged("WJCYRS");
                Validator.Validate(() => WJCYRS);
            }
        }

        /// <summary>
        /// 注册资本
        /// </summary>
        public Nullable<decimal> ZCZB
        {
            get { return this.zczb; }
            // Nullable decimal, so amounts keep their exact decimal digits without binary
            // rounding, and null means no amount was given.
            set 
            {
                this.zczb = value;
                this.RaisePropertyChanged("ZCZB");
                Validator.Validate(() => ZCZB);
            }
        }

        /// <summary>
        /// 实收资本
        /// </summary>
        public Nullable<decimal> SSZB
        {
            get { return this.sszb; }
            // The setter does not compare this value with ZCZB.
            set {
                this.sszb = value;
                this.RaisePropertyChanged("SSZB");
                Validator.Validate(() => SSZB);
            }
        }

        /// <summary>
        /// 年初职工数
        /// </summary>
        public Nullable<decimal> NCZGM
        {
            get { return this.nczgm; }
            // Declared decimal? rather than uint? like CYRS, so fractional and negative values are
            // accepted.
            set {
                this.nczgm = value;
                this.RaisePropertyChanged("NCZGM");
                Validator.Validate(() => NCZGM);
            }
        }

        /// <summary>
        /// 总资产
        /// </summary>
        public Nullable<decimal> ZZC
        {
            get { return this.zzc; }
            set {
                this.zzc = value;
                this.RaisePropertyChanged("ZZC");
                Validator.Validate(() => ZZC);
            }
        }

        /// <summary>
        /// 净资产
        /// </summary>
        public Nullable<decimal> JZC
        {
            get { return this.jzc; }
            // Not checked against ZZC; negative values are accepted, since decimal? allows them.
            set {
                this.jzc = value;
                this.RaisePropertyChanged("JZC");
                Validator.Validate(() => JZC);
            }
        }

        /// <summary>
        /// 自然人投资比例
        /// </summary>
        public Nullable<decimal> ZRRTZBL
        {
            get { return this.zrrtzbl; }
            // This class fixes no scale for the ratio; ZRRTZBL, WZTZBL and GYTZBL are set
            // independently, and nothing requires them to add up to a total.
            set {
                this.zrrtzbl = value;
                this.RaisePropertyChanged("ZRRTZBL");
                Validator.Validate(() => ZRRTZBL);
            }
        }

        /// <summary>
        /// 外资投资比例  
        /// </summary>
        public Nullable<decimal> WZTZBL
        {
            get { return this.wztzbl; }
            set {
                this.wztzbl = value;
                this.RaisePropertyChanged("WZTZBL");
                Validator.Validate(() => WZTZBL);
            }
        }

        /// <summary>
        /// 国有投资比例
        /// </summary>
        public Nullable<decimal> GYTZBL
        {
            get { return this.gytzbl; }
            set {
                this.gytzbl = value;
                this.RaisePropertyChanged("GYTZBL");
                Validator.Validate(() => GYTZBL);
            }
        }

        /// <summary>
        /// 货物存放面积
        /// </summary>
        public Nullable<decimal> HWCFMJ
        {
            get { return this.hwcfmj; }
            set {
                this.hwcfmj = value;
                this.RaisePropertyChanged("HWCFMJ");
                Validator.Validate(() => HWCFMJ);
            }
        }

        /// <summary>
        /// 货物存放地址
        /// </summary>
        public string HWCFDZ
        {
            get { return this.hwcfdz; }
            set {
                this.hwcfdz = value;
                this.RaisePropertyChanged("HWCFDZ");
                Validator.Validate(() => HWCFDZ);
            }
        }

        /// <summary>
        /// 固定资产折旧方式代码(哈希明细GDZCZJFS)
        /// </summary>
        public string GDZCZJFS_DM
        {
            get { return this.gdzczjfs_dm; }
            set {
                this.gdzczjfs_dm = value;
                this.RaisePropertyChanged("GDZCZJFS_DM");
                Validator.Validate(() => GDZCZJFS_DM);
            }
        }

        /// <summary>
        /// 银行贫困县代码(哈希明细YHPTXFF)
        /// </summary>
        public string YHPTXFF_DM
        {
            get { return this.yhptxff_dm; }
            set {
                this.yhptxff_dm = value;
                this.RaisePropertyChanged("YHPTXFF_DM");
                Validator.Validate(() => YHPTXFF_DM);
            }
        }

        /// <summary>
        /// 财务软件及版本型号
        /// </summary>
        public string CWRJBBYXH
        {
            get { return this.cwrjbbyxh; }
            set {
                this.cwrjbbyxh = value;
                this.RaisePropertyChanged("CWRJBBYXH");
                Validator.Validate(() => CWRJBBYXH);
            }
        }

        /// <summary>
        /// 财务软件服务器安装位置
        /// </summary>
        public string CWRJFWQAZWZ
        {
            get { return this.cwrjfwqazwz; }
            set {
                this.cwrjfwqazwz = value;
                this.RaisePropertyChanged("CWRJFWQAZWZ");
                Validator.Validate(() => CWRJFWQAZWZ);
            }
        }

        /// <summary>
        /// 单位注册地税务登记证件号码
        /// </summary>
        public string DS_NSRSBH
        {
            get { return this.ds_nsrsbh; }
            // DS_, GS_, ZJG_DS_ and ZJG_GS_ each have the same three properties (NSRSBH, ZGSWJG,
            // SSGLY), all independent strings with no shared state.
            set {
                this.ds_nsrsbh = value;
                this.RaisePropertyChanged("DS_NSRSBH");
                Validator.Validate(() => DS_NSRSBH);
            }
        }

        /// <summary>
        /// 单位注册地主管税务机关（哈希明细SWJG）
        /// </summary>
        public string DS_ZGSWJG
        {
            get { return this.ds_zgswjg; }
            set {
                this.ds_zgswjg = value;
                this.RaisePropertyChanged("DS_ZGSWJG");
                Validator.Validate(() => DS_ZGSWJG);
            }
        }

        /// <summary>
        /// 单位注册地税务管理员ID
        /// </summary>
        public string DS_SSGLY
        {
            get { return this.ds_ssgly; }
            // Holds an identifier as text; the setter does not resolve it to anything.
            set {
                this.ds_ssgly = value;
                this.RaisePropertyChanged("DS_SSGLY");
                Validator.Validate(() => DS_SSGLY);
            }
        }

        /// <summary>
        /// 单位注册地国税登记证件号码
        /// </summary>
        public string GS_NSRSBH
        {
            get { return this.gs_nsrsbh; }
            set {
                this.gs_nsrsbh = value;
                this.RaisePropertyChanged("GS_NSRSBH");
                Validator.Validate(() => GS_NSRSBH);
            }
        }

        /// <summary>
        /// 单位注册地主管国税机关（哈希明细SWJG）
        /// </summary>
        public string GS_ZGSWJG
        {
            get { return this.gs_zgswjg; }
            set {
                this.gs_zgswjg = value;
                this.RaisePropertyChanged("GS_ZGSWJG");
                Validator.Validate(() => GS_ZGSWJG);
            }
        }

        /// <summary>
        /// 单位注册地国税管理员ID
        /// </summary>
        public string GS_SSGLY
        {
            get { return this.gs_ssgly; }
            set {
                this.gs_ssgly = value;
                this.RaisePropertyChanged("GS_SSGLY");
                Validator.Validate(() => GS_SSGLY);
            }
        }

        /// <summary>
        /// 总机构名称
        /// </summary>
        public string ZJG_MC
        {
            get { return this.zjg_mc; }
            // The ZJG_ properties are plain strings with the same pattern, and nothing requires
            // them to be filled in together.
            set {
                this.zjg_mc = value;
                this.RaisePropertyChanged("ZJG_MC");
                Validator.Validate(() => ZJG_MC);
            }
        }

        /// <summary>
        /// 总机构地址
        /// </summary>
        public string ZJG_DZ
        {
            get { return this.zjg_dz; }
            set {
                this.zjg_dz = value;
                this.RaisePropertyChanged("ZJG_DZ");
                Validator.Validate(() => ZJG_DZ);
            }
        }

        /// <summary>
        /// 总机构注册地税务登记证件号码
        /// </summary>
        public string ZJG_DS_NSRSBH
        {
            get { return this.zjg_ds_nsrsbh; }
            set {
                this.zjg_ds_nsrsbh = value;
                this.RaisePropertyChanged("ZJG_DS_NSRSBH");
                Validator.Validate(() => ZJG_DS_NSRSBH);
            }
        }

        /// <summary>
        /// 总机构注册地主管税务机关（哈希明细SWJG）
        /// </summary>
        public string ZJG_DS_ZGSWJG
        {
            get { return this.zjg_ds_zgswjg; }
            set {
                this.zjg_ds_zgswjg = value;
                this.RaisePropertyChanged("ZJG_DS_ZGSWJG");
                Validator.Validate(() => ZJG_DS_ZGSWJG);
            }
        }

        /// <summary>
        /// 总机构注册地税务管理员ID
        /// </summary>
        public string ZJG_DS_SSGLY
        {
            get { return this.zjg_ds_ssgly; }
            set {
                this.zjg_ds_ssgly = value;
                this.RaisePropertyChanged("ZJG_DS_SSGLY");
                Validator.Validate(() => ZJG_DS_SSGLY);
            }
        }

        /// <summary>
        /// 总机构注册地国税登记证件号码
        /// </summary>
        public string ZJG_GS_NSRSBH
        {
            get { return this.zjg_gs_nsrsbh; }
            set {
                this.zjg_gs_nsrsbh = value;
                this.RaisePropertyChanged("ZJG_GS_NSRSBH");
                Validator.Validate(() => ZJG_GS_NSRSBH);
            }
        }

        /// <summary>
        /// 总机构注册地主管国税机关（哈希明细SWJG）
        /// </summary>
        public string ZJG_GS_ZGSWJG
        {
            get { return this.zjg_gs_zgswjg; }
            set { 
                // Any property added to this region needs its own field, its own name literal and
                // its own Validate call, because nothing generates them.
                this.zjg_gs_zgswjg = value;
                this.RaisePropertyChanged("ZJG_GS_ZGSWJG");
                Validator.Validate(() => ZJG_GS_ZGSWJG);
            }
        }

        /// <summary>
        /// 总机构注册地国税管理员ID
        /// </summary>
        public string ZJG_GS_SSGLY
        {
            get { return this.zjg_gs_ssgly; }
            set { 
                this.zjg_gs_ssgly = value;
                this.RaisePropertyChanged("ZJG_GS_SSGLY");
                Validator.Validate(() => ZJG_GS_SSGLY);
            }
        }

        
        #endregion
        public CustomerInfo()
            : base()
        {
            // Called once per instance during construction; no setter has run by then, so every
            // field is still at its default of null.
            this.ConfigureValidationRules();
        }

        /// <summary>
        /// Empty, so construction sets up no validation rules of its own.
        /// </summary>
        private void ConfigureValidationRules()
        {
        }
    }
}
