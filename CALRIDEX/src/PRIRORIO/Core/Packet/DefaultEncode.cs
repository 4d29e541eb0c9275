/*
 * Supplies the content transforms that OrgPackSrv chains over each sub-package: Base64 text
 * conversion, GZip compression and symmetric encryption. Each transform takes and returns an
 * object that it casts to byte[] or string. DefaultEncode holds the error state that every
 * transform reports through GetProcessState. A transform marks failure by setting errcode, error
 * and rtnstate to false, and nothing resets them, so an instance stays failed once it fails.
 * DefaultSubPackBO is the matching base for business objects that box data into sub-packages and
 * process returned content, and it adds a helper that turns a returned XML fragment into a
 * DataSet.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;


namespace CALRIDEX.PRIRORIO.Core.Packet
{
    public abstract class DefaultEncode : IParsEncode, IGetState
    {
        /// <summary>
        /// Error state read by GetProcessState; it starts as success with an empty code and
        /// message.
        /// </summary>
        protected string errcode =string.Empty;
        protected string error =string.Empty;
        protected bool rtnstate =true;

        /// <summary>
        /// The base behaviour throws NotImplementedException; subclasses override the directions
        /// they support.
        /// </summary>
        public virtual object Encode(object param)
        {
            throw new NotImplementedException();
        }


        public virtual object Decode(object param)
        {
            throw new NotImplementedException();
        }


        #region IGetState 成员

        /// <summary>
        /// Hands back the stored code and message through the out parameters, and returns true
        /// unless this instance has recorded a failure.
        /// </summary>
        public bool GetProcessState(out string errorcode, out string errormes)
        {
            errorcode = errcode;
            errormes = error;
            return rtnstate;
        }

        #endregion
    }

    public class Base64Encode :DefaultEncode
    {
        /// <summary>
        /// Expects a byte[]; any other argument fails the cast with InvalidCastException. An empty
        /// array encodes to an empty string, which is recorded as a failure, yet the empty string
        /// is still returned.
        /// </summary>
        public override object Encode(object param)
        {
            var base64Str= Convert.ToBase64String((Byte[])param);
            if (string.IsNullOrEmpty(base64Str))
            {
                errcode="-2";
                error = "Base64编码失败！";
                rtnstate = false;
            }
            return base64Str;
        }

        /// <summary>
        /// Expects a Base64 string; malformed text makes Convert.FromBase64String throw
        /// FormatException before the state fields are reached.
        /// </summary>
        public override object Decode(object param)
        {
            var bytes = Convert.FromBase64String((string)param);
            if (bytes == null)
            {
                errcode = "-2";
                error = "Base64解码失败！";
                rtnstate = false;
            }
            return bytes;
        }
    }

    public class GZipEncode : DefaultEncode
    {
        public override object Encode(object param)
        {
            byte[] paramValue = (Byte[])param;
            MemoryStream midms = new MemoryStream();

            // leaveOpen is true, so closing the GZip stream writes the final block and trailer and
            // still leaves midms readable for ToArray.
            GZipStream gs = new GZipStream(midms, CompressionMode.Compress, true);
            gs.Write(paramValue, 0, paramValue.Length);
            gs.Close();
            midms.Seek(0, System.IO.SeekOrigin.Begin);
            return midms.ToArray();
        }

        /// <summary>
        /// Copies the compressed bytes into a stream and reads the decompressor in chunks of at
        /// most 512 bytes until Read returns 0, appending only the count actually read; a 1300-byte
        /// payload therefore takes at least three reads.
        /// </summary>
        public override object Decode(object param)
        {
            byte[] paramValue=(Byte[])param;
            MemoryStream midms = new MemoryStream();
            midms.Write(paramValue, 0, paramValue.Length);
            midms.Seek(0, System.IO.SeekOrigin.Begin);
            MemoryStream toms = new MemoryStream();
            byte[] content = new byte[512];
            GZipStream gs = new GZipStream(midms, CompressionMode.Decompress, true);
            while (true)
            {
                int count =gs.Read(content, 0, 512);
                if (count==0)
                {
                    break;
                }
                toms.Write(content, 0, count);
            }
            
            return toms.ToArray();
        }
    }

    public class SymmetricAlgEncode :DefaultEncode, IMadOptionParam
    {
        SymmetricAlgorithm algorithm;
        Config.AlgorithmConfig algoconf;

        #region IMadOptionParam 成员

        /// <summary>
        /// Describes the cipher for the receiving side: the algorithm name and key length come from
        /// algoconf, and the hash name is fixed at SHA1. OrgPackSrv appends these to the
        /// sub-package's parameter list after this encoder has run.
        /// </summary>
        public Hashtable MakeOptionParams()
        {
           return new Hashtable (){
                {"EntryptAlgoName", algoconf.SymmetricAlgoName},
                {"SHAAlgoName","SHA1"},//目前写死
                {"KeyLength",algoconf.SymmetricKeyLength}
           };
        }

        #endregion
        byte[] keydata;


        public SymmetricAlgEncode()
        {
        }

        /// <summary>
        /// Encrypts the byte[] argument with the current key. Without keydata the call records code
        /// -2 and returns null, which OrgPackSrv.BuiTirPack treats as a failed step.
        /// </summary>
        public override object Encode(object param)
        {
            if (keydata == null)
            {
                errcode = "-2";
                error = "产生密钥错误";
                rtnstate = false;
                return null;
            }
            algorithm.Key = keydata;
            MemoryStream mresult = new MemoryStream();
            CryptoStream csEn = new CryptoStream(mresult, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
            csEn.Write((byte[])param, 0, ((byte[])param).Length);
            // Closing the CryptoStream flushes the final padded block into mresult; reading
            // mresult before this point would miss that block.
            csEn.Close();
            return mresult.ToArray();
        }

        /// <summary>
        /// Decrypts with the same key, and reports a missing key exactly as Encode does.
        /// </summary>
        public override object Decode(object param)
        {
            if (keydata == null)
            {
                errcode = "-2";
                error = "产生密钥错误";
                rtnstate = false;
                return null;
            }
            algorithm.Key = keydata;
            MemoryStream resultms = new MemoryStream((byte[])param);

            CryptoStream csEn = new CryptoStream(resultms, algorithm.CreateDecryptor(),
                                                 CryptoStreamMode.Read);
            // The buffer is sized to the ciphertext length. The loop reads until the CryptoStream
            // returns 0 and appends each partial read to msDe.
            byte[] midmsue = new byte[((byte[])param).Length];
            MemoryStream msDe = new MemoryStream();
            int readCount = 0;
            do
            {
                readCount = csEn.Read(midmsue, 0, midmsue.Length);
                if (readCount > 0)
                {
                    msDe.Write(midmsue, 0, readCount);
                }
            } while (readCount != 0);

            return msDe.ToArray();
        }
    }

    public class DefaultSubPackBO : ISubPackgeBo, IGetState
    {
        private string serviceid;

        #region ISubPackgeBo 成员

        public string ServiceID
        {
            get { return serviceid; }
            set { serviceid = value; }
        }

        public virtual subPackageType[] BDBox(object Param)
        {
            throw new NotImplementedException();
        }
        public virtual void BizProc(object bizdata, object param)
        {
            throw new NotImplementedException();
        }
        #endregion
        /// <summary>
        /// Encodes the XML string as UTF-8, moves to the first descendant element named nodename
        /// and loads the DataSet from there. Any exception, or a result with no tables, yields
        /// null, so callers must test for null rather than catch.
        /// </summary>
        public static System.Data.DataSet GetResponseDS(string xml, string nodename)
        {
            System.Data.DataSet resultDs = null;
            byte[] buffer = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(xml);
            System.IO.MemoryStream responseData = new System.IO.MemoryStream(buffer);
            System.Xml.XmlReaderSettings setxml = new System.Xml.XmlReaderSettings();
            setxml.IgnoreComments = true;
            setxml.IgnoreWhitespace = true;
            setxml.CloseInput = true;
            System.Xml.XmlReader reader = System.Xml.XmlReader.Create(responseData, setxml);
            try
            {
                reader.ReadToDescendant(nodename);
                resultDs = new System.Data.DataSet();
                resultDs.ReadXml(reader);
                if (resultDs.Tables.Count == 0)
                { resultDs = null; }
            }
            catch { resultDs = null; }
            return resultDs;
        }

        #region IGetState 成员
        /// <summary>
        /// Error state read by GetProcessState; derived business objects set these to report
        /// failure, and the state starts as success.
        /// </summary>
        protected string errcode = string.Empty;
        protected string errmsg = string.Empty;
        protected bool rtnstate = true;
        public bool GetProcessState(out string errcode, out string errmsg)
        {
            errcode = this.errcode;
            errmsg = this.errmsg;
            return rtnstate;
        }

        #endregion
    }
}

#pragma warning restore 1591
