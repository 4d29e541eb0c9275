// Stand-in for the USB-key (security disk) COM control that USBKeyMgr creates by CLSID
// 3C474273-7F8B-4690-8C34-855C4528658D and calls late bound. It is a device with no key present:
// every call fails with ErrCode NO_KEY and ErrMsg, the device never opens and no result is given.
// It is found by that CLSID only once registered for COM (regasm /codebase USBKeyCtl.dll); while
// it is not registered, creating the CLSID fails, which USBKeyMgr.ValidateKeyDrive reports as no
// driver. Mono has no COM activation (creating a COM class aborts the runtime), so nothing that
// runs under Mono may call USBKeyMgr.
using System;
using System.Runtime.InteropServices;

namespace USBKeyCtl
{
    [ComVisible(true)]
    [Guid("3C474273-7F8B-4690-8C34-855C4528658D")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class CryptCtl
    {
        /// <summary>Error code of every call: no key is present.</summary>
        private const int NO_KEY = 1;

        private const string NO_KEY_MESSAGE = "未检测到安全盘，请插入安全盘";

        /// <summary>0 when the last call succeeded.</summary>
        public int ErrCode { get; private set; }

        /// <summary>Text of the last error.</summary>
        public string ErrMsg { get; private set; }

        /// <summary>Result text of the last call that gives one.</summary>
        public string strResult { get; private set; }

        /// <summary>1 when the device is open; it never opens.</summary>
        public int IsDeviceOpened
        {
            get { return 0; }
        }

        public void CheckKey()
        {
            NoKey();
        }

        public void OpenDevice()
        {
            NoKey();
        }

        public void CloseDevice()
        {
            NoKey();
        }

        public void VerifyPin(string pin)
        {
            NoKey();
        }

        public void GetCertInfo(string container, int index)
        {
            NoKey();
        }

        public void ClientHello(int option)
        {
            NoKey();
        }

        public void ClientAuth(string serverHello)
        {
            NoKey();
        }

        private void NoKey()
        {
            ErrCode = NO_KEY;
            ErrMsg = NO_KEY_MESSAGE;
            strResult = string.Empty;
        }
    }
}
