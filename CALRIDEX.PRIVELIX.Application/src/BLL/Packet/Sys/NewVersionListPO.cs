/*
 * Asks for the list of newer versions. BDBox takes a list of Hashtables, puts it under BBXX, and
 * adds a CLIENT value identifying this machine before packing an UPDATE_01 request. BizProc
 * decodes the reply under the same code and either records the server's error or stores the reply
 * DataSet for GetAddtionState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CALRIDEX.PRIRORIO.Common.Sys;
using CALRIDEX.PRIRORIO.Core;
using CALRIDEX.PRIRORIO.Core.Packet;
using CALRIDEX.PRIVELIX.Seedwork.Packet;

namespace CALRIDEX.PRIVELIX.Application.BLL.Packet.Sys
{
    public class NewVersionListPO : DefaultSubPackBO, IGetStateEntend
    {
        DataSet dsNewVersionList;
        public override subPackageType[] BDBox(object param)
        {
            List<Hashtable> lsbbxx = param as List<Hashtable>;
            if (lsbbxx == null)
            {
                throw new ArgumentNullException("param");
            }
            Hashtable htbbxx = new Hashtable();
            SysInfo info = CALRIDEX.PRIRORIO.Common.Sys.SysInfo.GetSysInfo();
            // The system disk serial is preferred. When it is null, empty or only whitespace, the
            // first matching network card's MAC address is used instead.
            if (string.IsNullOrWhiteSpace(info.SystemDisk.SerialNumber))
            {
                // Keeps Ethernet and Wi-Fi interfaces whose description lacks "Virtual" in any
                // letter case, so an adapter described as, say, Hyper-V Virtual Ethernet is
                // skipped.
                var tnis = info.NetworkInterfaces.Where(tni => (tni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    tni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) && tni.Description.IndexOf("Virtual", StringComparison.OrdinalIgnoreCase) == -1).ToArray();
                // With no match, CLIENT is left unset.
                if (tnis.Length > 0)
                {
                    NetworkInterface tni = tnis[0];
                    htbbxx["CLIENT"] = tni.GetPhysicalAddress().ToString();
                }
            }
            else
            {
                htbbxx["CLIENT"] = info.SystemDisk.SerialNumber;
            }
            htbbxx["BBXX"] = lsbbxx;
            return PacketHelper.GenPacket("UPDATE_01", htbbxx).ToArray();
        }
        public override void BizProc(object bizdata, object param)
        {
            var ret = PacketHelper.ProcessReturnPacket("UPDATE_01", (byte[])bizdata);
            if (!ret.Success)
            {
                this.errcode = ret.MessageCode;
                this.errmsg = ret.Message;
                this.rtnstate = false;
                return;
            }
            dsNewVersionList = ret.Data;
        }
        public object GetAddtionState()
        {
            return dsNewVersionList;
        }
    }
}
