namespace CALRIDEX.PRIVELIX.Application
{
    /// <summary>
    /// These are const values, so they are compiled into every assembly that uses them. Changing
    /// one means rebuilding those assemblies.
    /// </summary>
    public static class Constant
    {
        /// <summary>
        ///基本信息查询
        /// </summary>
        public const string SERVICEID_PRIVELIX_BBXX_01 = "PRIVELIX_BBXX_01";

        /// <summary>
        /// 系统ID，生产上与平台分配的ID保持一致
        /// </summary>
        public const string SYSTEM_ID = "CP02009";

        /// <summary>
        /// 系统产品ID，生产上与平台分配的ID保持一致
        /// </summary>
        public const string PRODUCT_CODE = "{8A132718-DAC5-4325-98B3-648125B4B67F}";

        /// <summary>
        /// 系统升级ID，生产上与平台分配的ID保持一致
        /// </summary>
        public const string SYSTEM_UPGRADE_ID = SYSTEM_ID;

        /// <summary>
        /// 升级程序文件名
        /// </summary>
        public const string UPGRADE_EXE_NAME = "CALRIDEX.PRIVELIX.Upgrade.exe";

        /// <summary>
        /// 主程序唯一启动句柄名
        /// </summary>
        public const string MUTEX_NAME_SYSTEM = "{36FCF6F5-15B7-42C3-B5D5-CFC73AE07DE5}";

        /// <summary>
        /// 升级程序唯一启动句柄名
        /// </summary>
        public const string MUTEX_NAME_UPGRADE = "{D263B087-99C7-44DA-9D93-A62DDF06C0E6}";


        /// <summary>
        /// Encoding name for packet text, given as a name string rather than an Encoding object.
        /// </summary>
        public const string PACKET_ENCODING_NAME = "UTF-8";

        #region 平台服务通用

        /// <summary>
        /// 网络连接测试
        /// </summary>
        public const string SERVICEID_TESTNETWORK = "PRIVELIX_XT_00";

        /// <summary>
        /// 获取最新升级包列表
        /// </summary>
        public const string SERVICEID_NEWVERSION_LIST = "UPDATE_01";

        /// <summary>
        /// 升级包下载
        /// </summary>
        public const string SERVICEID_NEWVERSION_DOWNLOAD = "UPDATE_02";

        /// <summary>
        /// 发送异常报告
        /// </summary>
        public const string SERVICEID_SENDEXCEPTIONREPORT = "UPDATE_03";

        #endregion


        #region 系统功能服务

        #region 系统功能

        /// <summary>
        /// 登录账户验证
        /// </summary>
        public const string SERVICEID_LOGIN = "PRIVELIX_XT_01";

        /// <summary>
        /// 获取我的应用功能列表
        /// </summary>
        public const string SERVICEID_FUNCTIONLIST = "PRIVELIX_XT_02";

        /// <summary>
        /// 获取我的未办事项列表
        /// </summary>
        public const string SERVICEID_TODOLIST = "PRIVELIX_XT_03";

        /// <summary>
        /// 用户修改密码
        /// </summary>
        public const string SERVICEID_CHANGEPASSWORD = "PRIVELIX_XT_04";

        /// <summary>
        /// 根据项目编码获取项目信息
        /// </summary>
        public const string SERVICEID_GETXMXXBYXMBM = "PRIVELIX_XT_05";

        /// <summary>
        /// 根据客户编码获取客户信息
        /// </summary>
        public const string SERVICEID_GETKHXXBYKHBM = "PRIVELIX_XT_06";




        #endregion

        #region 分类账

        /// <summary>
        ///房贷账查询
        /// </summary>
        public const string SERVICEID_FGKCX = "PRIVELIX_FG_01";

        /// <summary>
        ///房贷账明细
        /// </summary>
        public const string SERVICEID_FGMX = "PRIVELIX_FG_02";


        #endregion

        #region 资料管理

        /// <summary>
        /// 获取项目基本信息
        /// </summary>
        public const string SERVICEID_GETPROJECTINFO = "PRIVELIX_XM_01";

        /// <summary>
        /// 保存项目基本信息
        /// </summary>
        public const string SERVICEID_SAVEPROJECTINFO = "PRIVELIX_XM_02";

        /// <summary>
        /// 获取客户信息
        /// </summary>
        public const string SERVICEID_GETCUSTOMERINFO = "PRIVELIX_KH_01";

        /// <summary>
        /// 保存客户信息
        /// </summary>
        public const string SERVICEID_SAVECUSTOMERINFO = "PRIVELIX_KH_02";

        /// <summary>
        /// 电子格式凭证上传
        /// </summary>
        public const string SERVICEID_JZ_DZZL_01 = "PRIVELIX_DZZL_01";

        /// <summary>
        /// 电子文件查询
        /// </summary>
        public const string SERVICEID_PRIVELIX_DZZL_07 = "PRIVELIX_DZZL_07";

        /// <summary>
        /// 税控发票查询
        /// </summary>
        public const string SERVICEID_JZ_ZLC_04 = "PRIVELIX_ZLC_04";

        /// <summary>
        /// 资料柜资料流程步骤
        /// </summary>
        public const string SERVICEID_JZ_ZLC_05 = "PRIVELIX_ZLC_05";
        /// <summary>
        /// 获取电子凭证
        /// </summary>
        public const string SERVICEID_JZ_DZZL_04 = "PRIVELIX_DZZL_04";

        /// <summary>
        /// 获取银行电子回单
        /// </summary>
        public const string SERVICEID_JZ_ZLC_06 = "PRIVELIX_ZLC_06";

        #endregion

        #region 验印验押

        /// <summary>
        /// 验印验押图片保存
        /// </summary>
        public const string SERVICEID_JZ_YYYJ_01 = "PRIVELIX_YYYJ_01";

        /// <summary>
        /// 验印验押查询
        /// </summary>
        public const string SERVICEID_JZ_YYYJ_02 = "PRIVELIX_YYYJ_02";

        /// <summary>
        /// 验印图片获取
        /// </summary>
        public const string SERVICEID_JZ_YYYJ_03 = "PRIVELIX_YYYJ_03";

        #endregion

        #region 凭证检查表

        /// <summary>
        /// 获取税票信息
        /// </summary>
        public const string SERVICEID_PRIVELIX_PZJCB_01 = "PRIVELIX_PZJCB_01";

        /// <summary>
        /// 保存详细信息
        /// </summary>
        public const string SERVICEID_PRIVELIX_PZJCB_02 = "PRIVELIX_PZJCB_02";

        /// <summary>
        /// 结果确认
        /// </summary>
        public const string SERVICEID_PRIVELIX_PZJCB_03 = "PRIVELIX_PZJCB_03";
        #endregion

        #region 补充凭证

        /// <summary>
        /// 获取补充凭证基本信息
        /// </summary>
        public const string SERVICEID_JZ_BCPZ_01 = "PRIVELIX_BCPZ_01";

        /// <summary>
        /// 获取补充凭证详细信息
        /// </summary>
        public const string SERVICEID_JZ_BCPZ_02 = "PRIVELIX_BCPZ_02";

        /// <summary>
        /// 保存补充凭证信息
        /// </summary>
        public const string SERVICEID_JZ_BCPZ_03 = "PRIVELIX_BCPZ_03";
        #endregion

        #region 审核调账JZGL_SHTZ_01

        /// <summary>
        /// 获取审核调账基本信息
        /// </summary>
        public const string SERVICEID_JZ_SHTZ_01 = "PRIVELIX_SHTZ_01";

        /// <summary>
        /// 获取审核调账详细信息
        /// </summary>
        public const string SERVICEID_JZ_SHTZ_02 = "PRIVELIX_SHTZ_02";

        /// <summary>
        /// 保存审核调账信息
        /// </summary>
        public const string SERVICEID_JZ_SHTZ_03 = "PRIVELIX_SHTZ_03";

        #endregion

        #region 数据同步
        /// <summary>
        /// Same service code as SERVICEID_PRIVELIX_HBDATA_SJTB_01's family, but a different value; keep
        /// the two distinct.
        /// </summary>
        public const string SERVICEID_JZ_SJTB_01 = "PRIVELIX_SJTB_01";
        #endregion

        #region 建账报告JZGL_JZBG_01

        /// <summary>
        /// 获取建账报告
        /// </summary>
        public const string SERVICEID_PRIVELIX_JZBG_01 = "PRIVELIX_JZBG_01";

        #endregion

        #region 申报表数据相关

        /// <summary>
        /// 获取企业所得税申报表
        /// </summary>
        public const string SERVICEID_PRIVELIX_SBB_QYSDS_0000 = "PRIVELIX_SBB_QYSDS_0000";

        /// <summary>
        /// 查询被投资企业盈利数据
        /// </summary>
        public const string SERVICEID_PRIVELIX_GZDG_QYSDS_00000 = "PRIVELIX_GZDG_QYSDS_00000";

        #endregion


        #region 会计科目对应(PRIVELIX_KMDY_01,PRIVELIX_KMDY_02)

        /// <summary>
        /// 科目对应查询
        /// </summary>
        public const string SERVICEID_PRIVELIX_KMDY_01 = "PRIVELIX_KMDY_01";

        /// <summary>
        /// 科目对应新增与删除
        /// </summary>
        public const string SERVICEID_PRIVELIX_KMDY_02 = "PRIVELIX_KMDY_02";
        /// <summary>
        /// 科目对应查询企业类型科目
        /// </summary>
        public const string SERVICEID_PRIVELIX_KMDY_04 = "PRIVELIX_KMDY_04";
        #endregion


        #region 税金底稿

        /// <summary>
        /// 税金底稿保存
        /// </summary>
        public const string SERVICEID_PRIVELIX_SJDC_01 = "PRIVELIX_SJDC_01";
        

        #endregion

        #region 获取菜单标签

        /// <summary>
        /// 获取菜单标签
        /// </summary>
        public const string SERVICEID_PRIVELIX_MENUS_01 = "PRIVELIX_MENUS_01";
        /// <summary>
        /// 剔除按钮
        /// </summary>
        public const string SERVICEID_PRIVELIX_MENUS_02 = "PRIVELIX_MENUS_02";

        #endregion

        #region 数据同步

        /// <summary>
        /// 数据同步
        /// </summary>
        public const string SERVICEID_PRIVELIX_HBDATA_SJTB_01 = "PRIVELIX_HBDATA_SJTB_01";
        /// <summary>
        /// 获取数据同步任务信息
        /// </summary>
        public const string SERVICEID_PRIVELIX_HBDATA_SJTB_02 = "PRIVELIX_HBDATA_SJTB_02";

        #endregion

        #region 获取横展项目期数
        /// <summary>
        /// 获取横展项目期数
        /// </summary>
        public const string SERVICEID_PRIVELIX_HZXMQS_01 = "PRIVELIX_HZXMQS_01";
        #endregion

        #endregion

        #region 数据字典

        /// <summary>
        /// 企业年申报表获取数据类型
        /// </summary>
        public const string DM_SDSJNFS = "SDSJNFS";
        /// <summary>
        /// 企业年申报表获取税负类型
        /// </summary>
        public const string DM_SDSHSFS = "SDSHSFS";
        /// <summary>
        /// 资产类型
        /// </summary>
        public const string DM_ZCLX = "ZCLX";
        /// <summary>
        /// 增减类型
        /// </summary>
        public const string DM_ZJLX = "ZJLX";
        /// <summary>
        /// 折旧政策
        /// </summary>
        public const string DM_ZZMC = "ZZMC";
        /// <summary>
        /// 会计核算方式
        /// </summary>
        public const string DM_HSFS = "HSFS";
        /// <summary>
        /// 会计制度
        /// </summary>
        public const string DM_KJZD = "KJZD";
        /// <summary>
        ///固定资产增减方式
        /// </summary>
        public const string DM_GDZCZJFS = "GDZCZJFS";

        /// <summary>
        ///电子银行回单文件格式
        /// </summary>
        public const string DM_DZYHPTXFS = "DZYHPTXFS";

        #endregion
        #region 签名频率配置
        /// <summary>
        /// 验证签名是否要重新
        /// </summary>
        public const string PRIVELIX_YJQM_01 = "PRIVELIX_YJQM_01";
        /// <summary>
        /// 查询
        /// </summary>
        public const string PRIVELIX_YJQM_02 = "PRIVELIX_YJQM_02";
        /// <summary>
        /// 配置
        /// </summary>
        public const string PRIVELIX_YJQM_03 = "PRIVELIX_YJQM_03";
        #endregion

        /// <summary>
        /// 集中汇总保存
        /// </summary>
        public const string SAVE_SUMMARY_SERVICE_ID = "PRIVELIX_HZDX_01";

        /// <summary>
        /// 集中汇总查询
        /// </summary>
        public const string GET_SUMMARY_SERVICE_ID = "PRIVELIX_HZDX_02";

        /// <summary>
        /// 查询其他企业科目
        /// </summary>
        public const string GET_OTHERE_ENTERPRISE_SERVICE_ID = "PRIVELIX_KMDY_05";
        /// <summary>
        /// 保存操作日志
        /// </summary>
        public const string OPERATION_LOG_SERVICE_ID = "PRIVELIX_CZLC_01";
    }
}
