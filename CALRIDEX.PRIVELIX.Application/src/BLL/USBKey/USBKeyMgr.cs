/*
 * Wraps a COM crypto-device control, created by its CLSID, to check for the USB key, verify a PIN,
 * read certificate data and run the ClientHello and ClientAuth exchange. Every call makes a fresh
 * control instance, so the class keeps no state between calls. Most methods open the device when
 * it reports closed, call one operation, copy ErrCode, ErrMsg and strResult into a ReturnValue,
 * then close the device. In the exchange, ClientHello produces data for the server, and the
 * server's ServerHello reply is then passed to ClientAuth.
 */
using System;
using System.Runtime.InteropServices;
using CALRIDEX.PRIRORIO.Core;

namespace CALRIDEX.PRIVELIX.Application.BLL.USBKey
{
    public static class USBKeyMgr
    {
        /// <summary>
        /// 检查加密仪控件是否可用
        /// </summary>
        public static bool ValidateKeyDrive()
        {
            try
            {
                // GetTypeFromCLSID does not throw for an unregistered CLSID, so a missing control
                // shows up when CreateInstance throws, and the catch turns that into false. The
                // created instance is discarded; only whether it could be created matters.
                Type type = System.Type.GetTypeFromCLSID(new Guid("3C474273-7F8B-4690-8C34-855C4528658D"));
                dynamic cryptCtl = Activator.CreateInstance(type);
                return true;
            }
            catch
            {

                return false;
            }
        }
        /// <summary>
        /// 检查USBKey
        /// </summary>
        public static ReturnValue CheckKey()
        {
            ReturnValue rt = new ReturnValue();
            // Unlike the methods below, this one neither opens nor closes the device and has no
            // catch, so a missing control throws to the caller.
            Type type = System.Type.GetTypeFromCLSID(new Guid("3C474273-7F8B-4690-8C34-855C4528658D"));
            dynamic cryptCtl = Activator.CreateInstance(type);
            cryptCtl.CheckKey();//连接USBKey设备 
            // An ErrCode of 0 is success. Any other code is returned as a string in MessageCode,
            // with ErrMsg as the text.
            if (cryptCtl.ErrCode == 0)
            {
                rt.Success = true;
            }
            else
            {
                rt.Success = false;
                rt.MessageCode = cryptCtl.ErrCode.ToString();
                rt.Message = cryptCtl.ErrMsg;
            }
            return rt;
        }
        /// <summary>
        /// 校验键密
        /// </summary>
        public static ReturnValue VerifyPin(string password)
        {
            ReturnValue rt = new ReturnValue();
            Type type = System.Type.GetTypeFromCLSID(new Guid("3C474273-7F8B-4690-8C34-855C4528658D"));
            dynamic cryptCtl = Activator.CreateInstance(type);
            // OpenDevice is called only when IsDeviceOpened reads 0; any other value counts as
            // already open.
            if (cryptCtl.IsDeviceOpened == 0)
            {
                cryptCtl.OpenDevice();
            }
            cryptCtl.VerifyPin(password);
            if (cryptCtl.ErrCode == 0)
            {
                rt.Success = true;
            }
            else
            {
                rt.Success = false;
                rt.MessageCode = cryptCtl.ErrCode.ToString();
                rt.Message = cryptCtl.ErrMsg;
            }
            // Runs after the result is copied, on both success and failure, but only if nothing
            // above threw.
            cryptCtl.CloseDevice();
            return rt;

        }
        /// <summary>
        /// 获取证书信息
        /// </summary>
        /// <param name="certIndex">证书编号</param>
        public static ReturnValue<string> GetCertInfo(int certIndex)
        {
            ReturnValue<string> rt = new ReturnValue<string>();
            Type type = System.Type.GetTypeFromCLSID(new Guid("3C474273-7F8B-4690-8C34-855C4528658D"));
            dynamic cryptCtl = Activator.CreateInstance(type);
            if (cryptCtl.IsDeviceOpened == 0)
            {
                cryptCtl.OpenDevice();
            }
            // The first argument is always an empty string; certIndex alone selects which
            // certificate is read.
            cryptCtl.GetCertInfo(string.Empty, certIndex);
            if (cryptCtl.ErrCode == 0)
            {
                rt.Success = true;
                // strResult is read only on success, so on failure Data keeps its default value.
                rt.Data = cryptCtl.strResult;
            }
            else
            {
                rt.Success = false;
                rt.MessageCode = cryptCtl.ErrCode.ToString();
                rt.Message = cryptCtl.ErrMsg;
            }
            cryptCtl.CloseDevice();
            return rt;
        }
        #region Method
        #region ClientHello 强度验证接口
        /// <summary>
        /// ClientHello 强度验证接口
        /// </summary>
        /// <returns>返回ClientHello 返回的16进制字符串</returns>
        public static ReturnValue<string> ClientHello()
        {
            ReturnValue<string> rt = new ReturnValue<string>();
            Type type = System.Type.GetTypeFromCLSID(new Guid("3C474273-7F8B-4690-8C34-855C4528658D"));
            dynamic cryptCtl = Activator.CreateInstance(type);
            if (cryptCtl.IsDeviceOpened == 0)
            {
                cryptCtl.OpenDevice();
            }
            // The constant argument 0 is passed as it stands; the hex string result is read from
            // strResult below.
            cryptCtl.ClientHello(0);
            if (cryptCtl.ErrCode == 0)
            {
                rt.Success = true;
                rt.Data = cryptCtl.strResult;
            }
            else
            {
                rt.Success = false;
                rt.MessageCode = cryptCtl.ErrCode.ToString();
                rt.Message = cryptCtl.ErrMsg;
            }
            cryptCtl.CloseDevice();
            return rt;
        }
        #endregion

        #region ClientAuth
        /// <summary>
        /// ClientAuth 强度验证接口
        /// </summary>
        /// <param name="serverHello">从服务器端返回的 ServerHello</param>
        /// <returns>输出ClientAuth返回的字符串直接发送给服务器端</returns>
        public static ReturnValue<string> ClientAuth(string serverHello)
        {
            ReturnValue<string> rt = new ReturnValue<string>();
            Type type = System.Type.GetTypeFromCLSID(new Guid("3C474273-7F8B-4690-8C34-855C4528658D"));
            dynamic cryptCtl = Activator.CreateInstance(type);
            if (cryptCtl.IsDeviceOpened == 0)
            {
                cryptCtl.OpenDevice();
            }
            // serverHello is forwarded unchanged. The result's Data carries strResult, and Success
            // is true only when ErrCode is 0.
            cryptCtl.ClientAuth(serverHello);
            if (cryptCtl.ErrCode == 0)
            {
                rt.Success = true;
                rt.Data = cryptCtl.strResult;
            }
            else
            {
                rt.Success = false;
                rt.MessageCode = cryptCtl.ErrCode.ToString();
                rt.Message = cryptCtl.ErrMsg;
            }
            cryptCtl.CloseDevice();
            return rt;
        }
        #endregion
        #endregion
    }
}
