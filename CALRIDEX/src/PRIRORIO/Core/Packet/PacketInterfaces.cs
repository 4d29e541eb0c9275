using System;
using System.Collections;

namespace CALRIDEX.PRIRORIO.Core.Packet
{
    /// <summary>
    /// 业务对象: boxes request data into sub-packages and handles decoded reply content.
    /// </summary>
    public interface ISubPackgeBo
    {
        /// <summary>
        /// 服务编号
        /// </summary>
        string ServiceID { get; set; }

        /// <summary>
        /// 装包: request data to sub-packages (plaintext set).
        /// </summary>
        subPackageType[] BDBox(object Param);

        /// <summary>
        /// 拆包后的业务处理: bizdata is the decoded content of one sub-package.
        /// </summary>
        void BizProc(object bizdata, object param);
    }

    /// <summary>
    /// 处理状态: false with a code and message once processing has failed.
    /// </summary>
    public interface IGetState
    {
        bool GetProcessState(out string errorcode, out string errormes);
    }

    /// <summary>
    /// 附加状态: the result an unbox object hands back to the caller.
    /// </summary>
    public interface IGetStateEntend
    {
        object GetAddtionState();
    }

    /// <summary>
    /// 选项参数: name/value pairs carried in the sub-package's parameter list.
    /// </summary>
    public interface IMadOptionParam
    {
        Hashtable MakeOptionParams();
    }

    /// <summary>
    /// 内容编码步骤 (压缩、编码等).
    /// </summary>
    public interface IParsEncode
    {
        object Encode(object param);

        object Decode(object param);
    }

    /// <summary>
    /// Marks a business object class with the service id it serves without an envelope.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BoServiceAttribute : Attribute
    {
        public BoServiceAttribute(string boServiceId)
        {
            BOServiceId = boServiceId;
        }

        /// <summary>
        /// 服务编号
        /// </summary>
        public string BOServiceId { get; set; }
    }
}

namespace CALRIDEX.PRIRORIO.Core.Packet.Config
{
    /// <summary>
    /// 对称加密算法配置
    /// </summary>
    public class AlgorithmConfig
    {
        /// <summary>
        /// 算法名称
        /// </summary>
        public string SymmetricAlgoName { get; set; }

        /// <summary>
        /// 密钥长度
        /// </summary>
        public int SymmetricKeyLength { get; set; }
    }
}
