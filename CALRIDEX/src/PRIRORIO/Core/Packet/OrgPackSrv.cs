/*
 * Builds outgoing tirip packages and unpacks returned ones, using business objects and content
 * transforms that configuration names and reflection creates. BuiTirPack asks the service's box
 * object for sub-packages and runs each plaintext through the configured encoders in
 * contentControl order. It then serializes the package and rewrites the root attributes.
 * ProceByReturnTirPack deserializes a reply, checks its return state, undoes the encoders in
 * reverse order and hands each decoded content to the service's unbox object. Configuration
 * sections are read once into static fields, and every business object and encoder is a new
 * instance per use, so error state does not carry over between calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CALRIDEX.PRIRORIO.Core.Packet
{
    public class OrgPackSrv
    {
        /// <summary>
        /// Configuration is resolved once, when the type is first used; the service and
        /// content-control sections drive every lookup below.
        /// </summary>
        private static PacketConfig packetCfg = CALRIDEX.PRIRORIO.Core.Utility.Singleton<PacketConfig>.Instance;
        private static ServicesConf serviceconfSec = packetCfg.GetCustomSection<ServicesConf>();
        private static contentControlType contentControlTypeSec = packetCfg.GetCustomSection<contentControlType>();
        private static object _sesstionState = null;

        public static object SessionState
        {
            get { return _sesstionState; }
        }

        /// <summary>
        /// Fills the fixed identity and router-session values and the content-control chain.
        /// Controls follow the service's sort-id order and are matched to plugs by id. An id with
        /// no plug is skipped, while the array keeps its full length, so ids a, b, c with no plug
        /// for b give [A, C, null].
        /// </summary>
        private static void InitTiripPackage(tiripPackageType tiripPackage, string serviceid)
        {
            tiripPackage.version = "1.0";
            tiripPackage.identity = new identityType();
            tiripPackage.identity.serviceId = serviceid;
            tiripPackage.identity.password = "public";
            tiripPackage.identity.channelId = "public";
            tiripPackage.routerSession = new paramListType[1];
            tiripPackage.routerSession[0] = new paramListType();
            tiripPackage.routerSession[0].name = "SENDER";
            tiripPackage.routerSession[0].value = "nsrsbh";
            string[] controlsSortIds = serviceconfSec.GetControlSortIdsByService(serviceid);
            controlType[] controlPlugs = contentControlTypeSec.GetControlPlugs();
            tiripPackage.contentControl = new controlType[controlsSortIds.Length];
            int index = 0;
            foreach (string controlsSortId in controlsSortIds)
            {
                controlType control = Array.Find(controlPlugs, c => c.id == controlsSortId);
                if (control != null)
                {
                    tiripPackage.contentControl[index++] = control;
                }
            }
        }

        /// <summary>
        /// Returns an already loaded assembly whose FullName equals asemfile, otherwise loads it by
        /// name, which throws when it cannot be found. Only a full display name can match a loaded
        /// assembly; a short name always falls through to Load.
        /// </summary>
        private static Assembly LoadAsem(string asemfile)
        {
            foreach (Assembly asem in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asem.FullName == asemfile)
                {
                    return asem;
                }
            }
            AssemblyName asemName = new AssemblyName(asemfile);
            return AppDomain.CurrentDomain.Load(asemName);
        }

        /// <summary>
        /// Returns the package bytes with Success true, or Success false with the code and message
        /// reported by the box object or an encoder. Types that cannot be found throw
        /// FileLoadException instead of producing a result.
        /// </summary>
        public static ReturnValue<byte[]> BuiTirPack(string serviceid, object param)
        {
            ReturnValue<byte[]> result = new ReturnValue<byte[]>();
            result.Success = true;
            string errcode = string.Empty;
            string errmsg = string.Empty;
            tiripPackageType tiripPackage = new tiripPackageType();
            InitTiripPackage(tiripPackage, serviceid);
            string boxClass = serviceconfSec.GetBoxClassByService(serviceid);
            // Config strings take the form assembly:type; for example, Lib.Asm:Lib.Ns.Box gives
            // assembly Lib.Asm and type Lib.Ns.Box. A string with no ':' throws
            // IndexOutOfRangeException.
            string asemName = boxClass.Split(':')[0];
            boxClass = boxClass.Split(':')[1];
            Assembly asem = LoadAsem(asemName);
            Type boType = asem.GetType(boxClass);
            if (boType == null)
            {
                throw new FileLoadException(string.Format("类型加载失败：{0},{1}", asemName, boxClass));
            }
            object bo = Activator.CreateInstance(boType);
            ((ISubPackgeBo)bo).ServiceID = serviceid;
            subPackageType[] subPackages = ((ISubPackgeBo)bo).BDBox(param);
            // Box failure is seen only through IGetState, so an object without that interface
            // always counts as successful.
            if (bo is IGetState && !((IGetState)bo).GetProcessState(out errcode, out errmsg))
            {
                result.Success = false;
                result.MessageCode = errcode;
                result.Message = errmsg;
                return result;
            }
            tiripPackage.businessContent = subPackages;
            // The box object's option parameters are rebuilt for every sub-package by a separate
            // MakeOptionParams call.
            if (bo is IMadOptionParam)
            {
                foreach (subPackageType subPackage in subPackages)
                {
                    Hashtable optionParams = ((IMadOptionParam)bo).MakeOptionParams();
                    subPackage.MakeParamsList(optionParams);
                }
            }

            // Each encoder's output is the next encoder's input. For example, with GZip, symmetric
            // and Base64 in that order, plaintext bytes become compressed bytes, then ciphertext,
            // then a Base64 string.
            foreach (subPackageType subPackage in subPackages)
            {
                object content = subPackage.plaintext;
                foreach (controlType control in tiripPackage.contentControl)
                {
                    string encodeAsemName = control.implclass.Split(':')[0];
                    string encodeClass = control.implclass.Split(':')[1];
                    asem = LoadAsem(encodeAsemName);
                    Type encodeType = asem.GetType(encodeClass);
                    if (encodeType == null)
                    {
                        throw new FileLoadException(string.Format("类型加载失败：{0},{1}", encodeAsemName, encodeClass));
                    }
                    object encoder = Activator.CreateInstance(encodeType);
                    content = ((IParsEncode)encoder).Encode(content);
                    // A step counts as failed only when it returns null; errcode and errmsg then
                    // hold the codes that encoder last reported.
                    if (encoder is IGetState)
                    {
                        ((IGetState)encoder).GetProcessState(out errcode, out errmsg);
                    }
                    if (content == null)
                    {
                        result.Success = false;
                        result.MessageCode = errcode;
                        result.Message = errmsg;
                        return result;
                    }
                    // Encoder parameters, such as the cipher description, are appended after that
                    // encoder runs so the receiver can undo it.
                    if (encoder is IMadOptionParam)
                    {
                        Hashtable optionParams = ((IMadOptionParam)encoder).MakeOptionParams();
                        subPackage.MakeParamsList(optionParams);
                    }
                }
                // ToString returns a string unchanged, which is how Base64 text produced by the
                // last step ends up in content.
                subPackage.content = content.ToString();
            }

            MemoryStream ms = new MemoryStream();
            XmlSerializer serializer = new XmlSerializer(typeof(tiripPackageType));
            serializer.Serialize(ms, tiripPackage);
            ms.Seek(0, SeekOrigin.Begin);
            XmlReader reader = XmlReader.Create(ms);
            XmlDocument doc = new XmlDocument();
            doc.Load(reader);
            XmlElement root = doc.DocumentElement;
            // XmlSerializer writes its own namespace declarations on the root. All are removed and
            // replaced with exactly version and the default namespace, and the XML is then encoded
            // as GB2312.
            root.Attributes.RemoveAll();
            XmlAttribute versionAttribute = doc.CreateAttribute("version");
            versionAttribute.Value = "1.0";
            XmlAttribute xmlnsAttribute = doc.CreateAttribute("xmlns");
            xmlnsAttribute.Value = "http://www.chinatax.gov.cn/dataspec";
            root.Attributes.Append(versionAttribute);
            root.Attributes.Append(xmlnsAttribute);
            result.Data = Encoding.GetEncoding("gb2312").GetBytes(root.OuterXml);
            return result;
        }

        /// <summary>
        /// Returns Success true only after every sub-package has been decoded and processed. A
        /// return code other than 00000000, a decoder failure or a business failure stops at once
        /// with that code and message. Data holds the extra state of the last unbox object that
        /// implements IGetStateEntend.
        /// </summary>
        public static ReturnValue ProceByReturnTirPack(byte[] dpmeta)
        {
            ReturnValue result = new ReturnValue();
            result.Success = false;
            XmlSerializer serializer = new XmlSerializer(typeof(tiripPackageType));
            MemoryStream ms = new MemoryStream(dpmeta);
            tiripPackageType tiripPackage = (tiripPackageType)serializer.Deserialize(ms);
            string returnCode = tiripPackage.returnState.returnCode;
            string returnMessage = tiripPackage.returnState.returnMessage;
            if (returnCode != "00000000")
            {
                result.MessageCode = returnCode;
                result.Message = returnMessage;
                return result;
            }
            controlType[] controlPlugs = contentControlTypeSec.GetControlPlugs();
            foreach (subPackageType subPackage in tiripPackage.businessContent)
            {
                object content = subPackage.content;
                if (tiripPackage.contentControl != null)
                {
                    // Walks contentControl backwards so the last encoding applied on send is
                    // undone first: Base64 text is decoded, then decrypted, then inflated. Plugs
                    // are matched here by type rather than by id, and a control with no configured
                    // plug is skipped.
                    for (int i = tiripPackage.contentControl.Length - 1; i >= 0; i--)
                    {
                        controlType control = Array.Find(controlPlugs, c => c.type == tiripPackage.contentControl[i].type);
                        if (control != null)
                        {
                            // The type is resolved from the configured assembly.
                            Type encodeType = LoadAsem(control.implclass.Split(':')[0]).GetType(control.implclass.Split(':')[1]);
                            IParsEncode encoder = (IParsEncode)Activator.CreateInstance(encodeType);
                            content = encoder.Decode(content);
                            // On this side a decoder's false state stops processing even when the
                            // decoder returned content.
                            if (encoder is IGetState)
                            {
                                bool state = ((IGetState)encoder).GetProcessState(out returnCode, out returnMessage);
                                if (!state)
                                {
                                    result.MessageCode = returnCode;
                                    result.Message = returnMessage;
                                    return result;
                                }
                            }
                        }
                    }
                }
                string unboxClass = serviceconfSec.GetUnBoxClassByService(tiripPackage.identity.serviceId);
                string asemName = unboxClass.Split(':')[0];
                unboxClass = unboxClass.Split(':')[1];
                Assembly asem = LoadAsem(asemName);
                Type boType = asem.GetType(unboxClass);
                object bo = Activator.CreateInstance(boType);
                // Option parameters from the sub-package go only to unbox objects that implement
                // IMadOptionParam; other objects receive null.
                object optionParams = null;
                if (bo is IMadOptionParam)
                {
                    optionParams = subPackage.GetOptionParams();
                }
                ((ISubPackgeBo)bo).BizProc(content, optionParams);
                if (bo is IGetState && !((IGetState)bo).GetProcessState(out returnCode, out returnMessage))
                {
                    result.MessageCode = returnCode;
                    result.Message = returnMessage;
                    return result;
                }
                if (bo is IGetStateEntend)
                {
                    result.Data = ((IGetStateEntend)bo).GetAddtionState();
                }
            }
            result.Success = true;
            return result;
        }

        public static object GetAddtionState()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Runs a service locally without building a package. It searches every type in every
        /// loaded assembly for a BoServiceAttribute whose first instance carries serviceid, creates
        /// that type with its parameterless constructor and invokes its public BizProc with bizdata
        /// and null. Only the first matching type runs; with no match the method returns true and
        /// empty codes.
        /// </summary>
        public static bool DoBizServiceWithoutTrip(string serviceid, object bizdata, out string errorcode, out string errormessage)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            errorcode = "";
            errormessage = "";
            foreach (Assembly asem in assemblies)
            {
                foreach (Type type in asem.GetTypes())
                {
                    BoServiceAttribute[] attrs = (BoServiceAttribute[])type.GetCustomAttributes(typeof(BoServiceAttribute), false);
                    if (attrs != null && attrs.Length > 0 && attrs[0].BOServiceId == serviceid)
                    {
                        object bo = Activator.CreateInstance(type, null, null);
                        MethodInfo bizProc = type.GetMethod("BizProc", BindingFlags.Instance | BindingFlags.Public);
                        if (bizProc != null)
                        {
                            bizProc.Invoke(bo, new object[] { bizdata, null });
                        }
                        if (bo is IGetState && !((IGetState)bo).GetProcessState(out errorcode, out errormessage))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Boxes the parameter as BuiTirPack does but skips encoding and the envelope, returning
        /// the first sub-package's plaintext decoded as GB2312. A type that cannot be found or a
        /// box failure returns an empty string, with errmsg set only in the second case; an empty
        /// sub-package array makes the indexing throw.
        /// </summary>
        public static string DoBuiTirPack(string serviceid, out string errmsg, object Param)
        {
            string errcode = string.Empty;
            errmsg = string.Empty;
            string boxClass = serviceconfSec.GetBoxClassByService(serviceid);
            string asemName = boxClass.Split(':')[0];
            boxClass = boxClass.Split(':')[1];
            Assembly asem = LoadAsem(asemName);
            Type boType = asem.GetType(boxClass);
            if (boType == null)
            {
                return string.Empty;
            }
            object bo = Activator.CreateInstance(boType);
            ((ISubPackgeBo)bo).ServiceID = serviceid;
            subPackageType[] subPackages = ((ISubPackgeBo)bo).BDBox(Param);
            if (bo is IGetState && !((IGetState)bo).GetProcessState(out errcode, out errmsg))
            {
                return string.Empty;
            }
            subPackageType subPackage = subPackages[0];
            byte[] plaintext = (byte[])subPackage.plaintext;
            return Encoding.GetEncoding("gb2312").GetString(plaintext);
        }
    }
}
