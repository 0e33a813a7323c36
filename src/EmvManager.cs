/*
 * Wraps the device's EMV command set in blocking C# methods. Each method packs its arguments into
 * a byte array, with multi-byte integers mostly big-endian, and passes it to Proto.sendRecv under
 * one Cmd.CmdType value. It then reads the status from a RespCode and any payload from the shared
 * respBuffer. Setters and most reads throw EmvException when the status is not EMV_OK. Several
 * lookups return null or false instead, and transaction steps such as appSelect, cardAuth and
 * procTrans return the raw status for the caller to test. The constants list the status codes,
 * flags and attribute values these commands use, and retCode2String turns a status into text.
 */
using System;
using System.Text;

using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// Holds no card or transaction state of its own; apart from the buffer below, every request
    /// and reply passes straight through to the device.
    /// </summary>
    public class EmvManager
    {
        /// <summary>
        /// Transport used for every command; the constructor fills it from Proto.getInstance, and
        /// setCallbackHandler writes a handler into it.
        /// </summary>
        private Proto proto;
		/// <summary>
		/// Read and written only by procTrans and startTrans, which save and put back its
		/// receiveTimeout around their exchange.
		/// </summary>
		private ConfigManager cfg;

        /// <summary>
        /// Every method has sendRecv write the device reply into this one 10240-byte array and
        /// parses it from offset 0. A reply must therefore be used before the next call on the same
        /// instance overwrites it. Byte arrays handed back to callers are built with Array.Copy
        /// into new arrays, so they do not change when the buffer is reused.
        /// </summary>
        private byte[] respBuffer = new byte[10240];

        /// <summary>
        /// Takes no arguments; both collaborators come from their getInstance methods, so nothing
        /// has to be wired up before the first command is sent.
        /// </summary>
        public EmvManager()
        {
            proto = Proto.getInstance();
			cfg = ConfigManager.getInstance();
        }

        /// <summary>
        /// Status codes returned in RespCode.code or carried by EmvException. EMV_OK is 0, and
        /// every failure is negative, from -1 to -40.
        /// </summary>
        public const int EMV_OK = 0;
        public const int ICC_RESET_ERR = -1;
        public const int ICC_CMD_ERR = -2;
        public const int ICC_BLOCK = -3;
        public const int EMV_RSP_ERR = -4;
        public const int EMV_APP_BLOCK = -5;
        public const int EMV_NO_APP = -6;
        public const int EMV_USER_CANCEL = -7;
        public const int EMV_TIME_OUT = -8;
        public const int EMV_DATA_ERR = -9;
        public const int EMV_NOT_ACCEPT = -10;
        public const int EMV_DENIAL = -11;
        public const int EMV_KEY_EXP = -12;
        public const int EMV_NO_PINPAD = -13;
        public const int EMV_NO_PASSWORD = -14;
        public const int EMV_SUM_ERR = -15;
        public const int EMV_NOT_FOUND = -16;
        public const int EMV_NO_DATA = -17;
        public const int EMV_OVERFLOW = -18;
        public const int NO_TRANS_LOG = -19;
        public const int RECORD_NOTEXIST = -20;
        public const int LOGITEM_NOTEXIST = -21;
        public const int ICC_RSP_6985 = -22;
        public const int CLSS_USE_CONTACT = -23;
        public const int EMV_FILE_ERR = -24;
        public const int CLSS_TERMINATE = -25;
        public const int CLSS_FAILED = -26; 
        public const int CLSS_DECLINE = -27;
        /// <summary>
        /// EMV_PARAM_ERR and CLSS_PARAM_ERR below share -30, so a caller cannot tell them apart,
        /// and retCode2String reports both as "param error". The value -28 and -29 have no name
        /// here.
        /// </summary>
        public const int EMV_PARAM_ERR = -30;
        public const int CLSS_PARAM_ERR = -30;
        public const int CLSS_WAVE2_OVERSEA = -31;
        public const int CLSS_WAVE2_TERMINATED = -32;
        public const int CLSS_WAVE2_US_CARD = -33;
        public const int CLSS_WAVE3_INS_CARD = -34;
        public const int CLSS_RESELECT_APP = -35;
        public const int CLSS_CARD_EXPIRED = -36;
        public const int EMV_NO_APP_PPSE_ERR = -37;
        public const int CLSS_USE_VSDC = -38;
        public const int CLSS_CVMDECLINE = -39;
        public const int CLSS_REFER_CONSUMER_DEVICE = -40;

        /// <summary>
        /// Values passed to setScriptProcMethod, which sends them as a single byte.
        /// </summary>
        public const int EMV_SCRIPT_PROC_NORMAL = 0;
        public const int EMV_SCRIPT_PROC_UNIONPAY = 1;

        /// <summary>
        /// Application selection match modes, given as plain integers with no command in this class
        /// that sends them directly.
        /// </summary>
        public const int EMV_APP_SEL_PARTIAL_MATCH = 0;
        public const int EMV_APP_SEL_FULL_MATCH = 1;

        /// <summary>
        /// The two failure results equal EMV_NOT_ACCEPT (-10) and EMV_DENIAL (-11), so a
        /// transaction result can be compared against either set of names.
        /// </summary>
        public const int EMV_TRANS_RESULT_OK = 0;
        public const int EMV_TRANS_RESULT_NOT_ACCEPT = -10;
        public const int EMV_TRANS_RESULT_DENIAL = -11;

        /// <summary>
        /// Application cryptogram kinds numbered 0 to 3.
        /// </summary>
        public const int EMV_AC_AAC = 0;
        public const int EMV_AC_TC = 1;
        public const int EMV_AC_ARQC = 2;
        public const int EMV_AC_AAC_HOST = 3;

        /// <summary>
        /// Each type is a single bit (1, 2, 4 … 128), so types can be tested with a bitwise AND.
        /// </summary>
        public const int EMV_TRANS_TYPE_CASH = 1;
        public const int EMV_TRANS_TYPE_GOODS = 2;
        public const int EMV_TRANS_TYPE_SERVICE = 4;
        public const int EMV_TRANS_TYPE_CASHBACK = 8;
        public const int EMV_TRANS_TYPE_INQUIRY = 16;
        public const int EMV_TRANS_TYPE_TRANSFER = 32;
        public const int EMV_TRANS_TYPE_PAYMENT = 64;
        public const int EMV_TRANS_TYPE_ADMIN = 128;
        /// <summary>
        /// 144 is 0x90, the sum of the ADMIN (128) and INQUIRY (16) bit values.
        /// </summary>
        public const int EMV_TRANS_TYPE_CASHDEPOSIT = 144; // d7,d4

        /* the following macro is used to set bit in 'configFlag' field of structure AP_CONFIG. */
        public const int EMV_CONFIG_FLAG_BIT_SUPPORT_ADVICE = 0x01;
        /// <summary>
        /// These flags combine with OR before being passed to setConfigFlag. For example, advice
        /// plus transaction log gives 0x01 | 0x04 = 0x05, which fits in the single byte that method
        /// sends.
        /// </summary>
        public const int EMV_CONFIG_FLAG_BIT_CONFIRM_AMT_WHEN_NO_PIN = 0x02;
        public const int EMV_CONFIG_FLAG_BIT_SUPPORT_TRANSLOG = 0x04;

        /// <summary>
        /// PIN flags run 0 to 2 and offline PIN status values run 1 to 3. The two groups overlap in
        /// value, so the context decides which meaning applies.
        /// </summary>
        public const int EMV_PIN_FLAG_NO_PIN_REQUIRED = 0;
        public const int EMV_PIN_FLAG_ONLINE = 1;
        public const int EMV_PIN_FLAG_OFFLINE = 2;
        public const int EMV_OFFLINE_PIN_STATUS_PED_TIMEOUT = 1;
        public const int EMV_OFFLINE_PIN_STATUS_PED_WAIT = 2;
        public const int EMV_OFFLINE_PIN_STATUS_PED_FAIL = 3;

        /// <summary>
        /// Referral results start at 1, while the online results below start at 0.
        /// EMV_ONLINE_FAILED and EMV_REFER_APPROVE are both 1.
        /// </summary>
        public const int EMV_REFER_APPROVE = 1;
        public const int EMV_REFER_DENIAL = 2;
        public const int EMV_ONLINE_APPROVE = 0;
        public const int EMV_ONLINE_FAILED = 1;
        public const int EMV_ONLINE_REFER = 2;
        public const int EMV_ONLINE_DENIAL = 3;
        public const int EMV_ONLINE_ABORT = 4;

        /// <summary>
        /// Two outcomes for an unknown tag: 0 means a value was provided, -1 means it was ignored.
        /// </summary>
        public const int EMV_UNKNOWN_TAG_VALUE_PROVIDED = 0;
        public const int EMV_UNKNOWN_TAG_VALUE_IGNORED  = (-1);

        /// <summary>
        /// Certificate check results: 0 for success, 1 for error.
        /// </summary>
        public const int EMV_CERT_VERIFY_OK = 0;
        public const int EMV_CERT_VERIFY_ERR = 1;

        /// <summary>
        /// Single-bit attribute values, so a data element's format can be tested with a bitwise
        /// AND.
        /// </summary>
        public const int EMV_ELEMENT_ATTR_N =  (0x04); /* numeric          */
        public const int EMV_ELEMENT_ATTR_B =  (0x08); /* binary           */
        public const int EMV_ELEMENT_ATTR_CN = (0x10); /* compressed nume  */
        public const int EMV_ELEMENT_ATTR_AN = (0x20); /* alpha            */
        public const int EMV_ELEMENT_ATTR_ANS =(0x40); /* alpha and symbols*/

        /// <summary>
        /// Data source markers. ICC is 0, terminal is 1 and issuer is 2.
        /// </summary>
        public const int EMV_SRC_TM = 0x01;
        public const int EMV_SRC_ICC = 0x00;
        public const int EMV_SRC_ISS = 0x02;

        /// <summary>
        /// Stores the handler directly on the Proto object. Set it before starting a transaction if
        /// the device is expected to call back during the exchange.
        /// </summary>
        public void setCallbackHandler(EmvCallbackHandler handler)
        {
            proto.emvCallbackHandler = handler;
        }

        /// <summary>
        /// Maps a status code to a short English description by exact match. Any code without a
        /// case, such as -28 or a positive value, falls to default and returns the initial empty
        /// string. Because EMV_PARAM_ERR and CLSS_PARAM_ERR share -30, only one case can exist for
        /// that value. Static, so it can be used with an exception's code without an instance.
        /// </summary>
        public static string retCode2String(int retCode)
        {
            String retString = "";
            switch (retCode)
            {
                case EMV_OK:
                    retString = "ok";
                    break;
                case ICC_RESET_ERR:
                    retString = "icc reset error";
                    break;
                case ICC_CMD_ERR:
                    retString = "icc cmd error";
                    break;
                case ICC_BLOCK:
                    retString = "icc blocked";
                    break;
                case EMV_RSP_ERR:
                    retString = "icc response code error";
                    break;
                case EMV_APP_BLOCK:
                    retString = "app blocked";
                    break;
                case EMV_NO_APP:
                    retString = "no app";
                    break;
                case EMV_USER_CANCEL:
                    retString = "user cancel";
                    break;
                case EMV_TIME_OUT:
                    retString = "time out";
                    break;
                case EMV_DATA_ERR:
                    retString = "card data error";
                    break;
                case EMV_NOT_ACCEPT:
                    retString = "transaction not accepted";
                    break;
                case EMV_DENIAL:
                    retString = "transaction denied";
                    break;
                case EMV_KEY_EXP:
                    retString = "key expired";
                    break;
                case EMV_NO_PINPAD:
                    retString = "no pinpad";
                    break;
                case EMV_NO_PASSWORD:
                    retString = "no pin";
                    break;
                case EMV_SUM_ERR:
                    retString = "capk checksum error";
                    break;
                case EMV_NOT_FOUND:
                    retString = "data not found";
                    break;
                case EMV_NO_DATA:
                    retString = "no specified data";
                    break;
                case EMV_OVERFLOW:
                    retString = "data overflow";
                    break;
                case NO_TRANS_LOG:
                    retString = "no trans log entry";
                    break;
                case RECORD_NOTEXIST:
                    retString = "no record";
                    break;
                case LOGITEM_NOTEXIST:
                    retString = "no log item";
                    break;
                case ICC_RSP_6985:
                    retString = "icc response code 6985";
                    break;
                case CLSS_USE_CONTACT:
                    retString = "use contact interface";
                    break;
                case EMV_FILE_ERR:
                    retString = "emv file error";
                    break;
                case CLSS_TERMINATE:
                    retString = "clss transaction terminated";
                    break;
                case CLSS_FAILED:
                    retString = "clss transaction failed";
                    break;
                case CLSS_DECLINE:
                    retString = "clss transaction declined";
                    break;
                case EMV_PARAM_ERR:
                    retString = "param error";
                    break;
                case CLSS_WAVE2_OVERSEA:
	                retString = "CLSS_ERR_WAVE2_OVERSEA";                                
                    break;
                case CLSS_WAVE2_TERMINATED:
	                retString = "wave2 DDA response TLV format error";
                    break;
                case CLSS_WAVE2_US_CARD:
	                retString = "CLSS_ERR_WAVE2_US_CARD";                                
                    break;
                case CLSS_WAVE3_INS_CARD:
                    retString = "CLSS_ERR_WAVE3_INS_CARD";                                
                    break;
                case CLSS_RESELECT_APP:
	                retString = "need reselect app";
                    break;
                case CLSS_CARD_EXPIRED:
	                retString = "card expired";
                    break;
                case EMV_NO_APP_PPSE_ERR:
                    retString = "no app and PPSE sel error";
                    break;
                case CLSS_USE_VSDC:
	                retString = "use VSDC";
                    break;
                case CLSS_CVMDECLINE:
	                retString = "CVM result in decline for AE";
                    break;
                case CLSS_REFER_CONSUMER_DEVICE:
	                retString = "GPO response 6986";
                    break;
                default:
                    break;
            }
            return retString;
        }

        /// <summary>
        /// Sends EMV_GET_PARAM with an empty payload. On EMV_OK it fills a new EMV_PARAM from
        /// respBuffer starting at offset 0. Any other status becomes an EmvException carrying that
        /// code, so this method never returns null.
        /// </summary>
        public EMV_PARAM getParameter()
        {
            RespCode resp = new RespCode();
            EMV_PARAM param = new EMV_PARAM();

            try
            {
                // Exceptions raised by the transport itself are rethrown unchanged by the catch
                // below. Only a non-OK status from a completed exchange turns into EmvException.
                proto.sendRecv(Cmd.CmdType.EMV_GET_PARAM, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                param.serialFromBuffer(respBuffer);
                return param;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The payload is exactly what EMV_PARAM.serialToBuffer produces, so the field layout must
        /// match what getParameter parses.
        /// </summary>
        public void setParameter(EMV_PARAM param)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = param.serialToBuffer();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_PARAM, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Builds a 4-byte request: the tag high byte, the tag low byte, a mode byte and the key
        /// index. For example, tag 0x9F26 is sent as 0x9F, 0x26. A tag above 0xFFFF keeps only its
        /// low 16 bits after the byte casts.
        /// </summary>
        public DataModel.DataWithEncryptionMode getTLVData(int tag, DataModel.EncryptionMode mode, byte keyIndex)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[4];
            txBuffer[0] = (byte)(tag / 256);
            txBuffer[1] = (byte)(tag % 256);
            // Mode codes are CLEAR 0, DUKPT 1, MSKEY 2, MSKEY_T2_BCD 3 and MSKEY_T1_COMPLETE 4. A
            // mode matching none of these branches leaves the byte at its array default of 0, the
            // same as CLEAR.
            if (mode == DataModel.EncryptionMode.CLEAR)
            {
                txBuffer[2] = 0x00;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_DUKPTDES)
            {
                txBuffer[2] = 0x01;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY)
            {
                txBuffer[2] = 0x02;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY_T2_BCD)
            {
                txBuffer[2] = 0x03;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY_T1_COMPLETE)
            {
                txBuffer[2] = 0x04;
            }
            txBuffer[3] = keyIndex;

            // The return value of sendRecv is kept here, unlike in most methods, because the clear
            // branch needs it to know how many reply bytes to copy.
            int respLen = proto.sendRecv(Cmd.CmdType.EMV_GET_TLV_DATA, txBuffer, resp, respBuffer);

            // The branch is chosen by status: EMV_OK means plain data, and the two DataModel codes
            // mean encrypted data in different layouts. Every other status throws EmvException.
            if (resp.code == EMV_OK)
            {
                // Copies only the first respLen bytes, so the result holds exactly the TLV data of
                // this reply and not leftover bytes from earlier replies.
                byte[] tlvBuffer = new byte[respLen];
                Array.Copy(respBuffer, 0, tlvBuffer, 0, respLen);
                DataModel.DataWithEncryptionMode encryptData = new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.CLEAR, tlvBuffer, null, null);
                return encryptData;
            }
            else if (resp.code == DataModel.MPOS_RET_SENSITIVE_CIPHER_DUKPTDES)
            {
                if (respBuffer.Length < 13)
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                byte[] ksn = new byte[10];
                Array.Copy(respBuffer, 0, ksn, 0, 10);
                // Combines two bytes big-endian. For example, 0x01 0x20 gives 288. The & 0xFF on
                // the low byte keeps it in the range 0 to 255.
                int len1 = (respBuffer[10] << 8) | (respBuffer[11] & 0xFF);
                // Length fields that would run past the end of respBuffer raise ProtoException
                // with PROTO_ERR_DATA_FORMAT instead of letting Array.Copy fail.
                if (len1 > (respBuffer.Length - 12))
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                byte[] cipherDataBuffer = new byte[len1];
                Array.Copy(respBuffer, 12, cipherDataBuffer, 0, len1);
                // The second length byte sits right after the cipher. With len1 = 16, the cipher
                // fills offsets 12 to 27, len2 is read at 28, and dataKsn starts at 29.
                int len2 = respBuffer[12 + len1];
                if (len2 > (respBuffer.Length - (12 + len1 + 1)))
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                byte[] dataKsn = new byte[len2];
                Array.Copy(respBuffer, 12 + len1 + 1, dataKsn, 0, len2);
                DataModel.DataWithEncryptionMode encryptData = new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, cipherDataBuffer, ksn, dataKsn);
                return encryptData;
            }
            else if (resp.code == DataModel.MPOS_RET_SENSITIVE_CIPHER_MSKEY)
            {
                if (respBuffer.Length < 3)
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                int len1 = (respBuffer[0] << 8) | (respBuffer[1] & 0xFF);
                if (len1 > (respBuffer.Length - 2))
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                byte[] cipherDataBuffer = new byte[len1];
                Array.Copy(respBuffer, 2, cipherDataBuffer, 0, len1);
                // With len1 = 8, the cipher is at offsets 2 to 9, the length byte is at 10, and
                // the trailing bytes start at 11.
                int len2 = respBuffer[2 + len1];
                if (len2 > (respBuffer.Length - (2 + len1 + 1)))
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                byte[] dataKsn = new byte[len2];
                Array.Copy(respBuffer, 2 + len1 + 1, dataKsn, 0, len2);
                DataModel.DataWithEncryptionMode encryptData = new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY, cipherDataBuffer, null, dataKsn);
                return encryptData;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Request layout is a 2-byte tag, a 4-byte big-endian value length, then the value. For
        /// example, a 5-byte value gets the length bytes 00 00 00 05. A null value throws
        /// NullReferenceException at value.Length before anything is sent.
        /// </summary>
        public void setTLVData(int tag, byte[] value)
        {
            RespCode resp = new RespCode();

            int len = value.Length;
            byte[] txBuffer = new byte[6 + len];
            txBuffer[0] = (byte)(tag / 256);
            txBuffer[1] = (byte)(tag % 256);
            txBuffer[2] = (byte)(len >> 24);
            txBuffer[3] = (byte)(len >> 16);
            txBuffer[4] = (byte)(len >> 8);
            txBuffer[5] = (byte)(len & 0xFF);
            Array.Copy(value, 0, txBuffer, 6, len);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_TLV_DATA, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The reply is a 4-byte big-endian length followed by that many script-result bytes. For
        /// example, 00 00 00 0A yields the 10 bytes at offsets 4 to 13. Unlike the setters, a
        /// non-OK status returns null rather than throwing.
        /// </summary>
        public byte[] getScriptResult()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_SCRIPT_RESULT, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                int len = (respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3];
                byte[] data = new byte[len];
                Array.Copy(respBuffer, 4, data, 0, len);

                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Request layout is a 4-byte big-endian timeout, a 1-byte length, then the ASCII bytes of
        /// expPinLen. For example, a 7-character string gets length byte 7. The length occupies one
        /// byte, so only strings up to 255 bytes have their length represented exactly.
        /// </summary>
        public void setPCIModeParam(int timeout, String expPinLen)
        {
            RespCode resp = new RespCode();
            byte[] expPinLenBuffer = System.Text.Encoding.ASCII.GetBytes(expPinLen);
            byte[] txBuffer = new byte[5 + expPinLenBuffer.Length];
            txBuffer[0] = (byte)(timeout >> 24);
            txBuffer[1] = (byte)(timeout >> 16);
            txBuffer[2] = (byte)(timeout >> 8);
            txBuffer[3] = (byte)(timeout & 0xFF);
            txBuffer[4] = (byte)(expPinLenBuffer.Length);
            Array.Copy(expPinLenBuffer, 0, txBuffer, 5, expPinLenBuffer.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_PCI_MODE_PARAM, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The reply is a 1-byte length followed by that many ASCII characters. A length byte of 0
        /// yields an empty string.
        /// </summary>
        public String readVerInfo()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_READ_VER_INFO, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return System.Text.Encoding.ASCII.GetString(respBuffer, 1, respBuffer[0]);
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Sends an empty payload and throws EmvException unless the device answers EMV_OK.
        /// </summary>
        public void clearTransLog()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_CLEAR_TRANS_LOG, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// A null array returns at once without contacting the device. The request is a 1-byte
        /// count followed by the serialized elements. For example, 3 elements of 20 bytes give a
        /// 61-byte payload.
        /// </summary>
        public void addIccTag(EMV_ELEMENT_ATTR[] attr)
        {
            RespCode resp = new RespCode();
            if (attr == null) return;

            int num = attr.Length;
            // The record size is taken from the first element and every element is copied at that
            // size, so all elements must serialize to the same length. An empty array throws
            // IndexOutOfRangeException here before anything is sent.
            int itemLen = attr[0].serialToBuffer().Length;
            byte[] txBuffer = new byte[1 + num * itemLen];
            txBuffer[0] = (byte)num;

            for (int i = 0; i < num; i++)
            {
                byte[] serialBuffer = attr[i].serialToBuffer();
                Array.Copy(serialBuffer, 0, txBuffer, 1 + i * itemLen, itemLen);
            }

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_ADD_ICC_TAG, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The method value is cast to one byte. EMV_SCRIPT_PROC_NORMAL and
        /// EMV_SCRIPT_PROC_UNIONPAY are the defined choices.
        /// </summary>
        public void setScriptProcMethod(int method)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[1];
            txBuffer[0] = (byte)method;

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_SCRIPT_PROC_METHOD, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Sends the whole serialized key record and throws EmvException if the device rejects it.
        /// </summary>
        public void addCAPK(EMV_CAPK capk)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = capk.serialToBuffer();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_ADD_CAPK, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Request is the key index byte followed by exactly 5 RID bytes. A rid shorter than 5
        /// bytes makes Array.Copy throw ArgumentException before anything is sent; extra bytes are
        /// ignored.
        /// </summary>
        public void delCAPK(int keyId, byte[] rid)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[6];
            txBuffer[0] = (byte)keyId;
            Array.Copy(rid, 0, txBuffer, 1, 5);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_DEL_CAPK, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The key is looked up by index alone, sent as one byte. A non-OK status returns null
        /// instead of throwing, so callers must test the result.
        /// </summary>
        public EMV_CAPK getCAPK(int keyId)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[1];
            txBuffer[0] = (byte)keyId;
            EMV_CAPK capk = new EMV_CAPK();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_CAPK, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                capk.serialFromBuffer(respBuffer);
                return capk;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// keyId and rid act as output arrays and are written only when the status is not EMV_OK.
        /// keyId receives reply byte 0, and rid receives reply bytes 1 to 5, so a non-null rid
        /// needs room for 5 bytes. Either may be null to skip it. There is no try block, so
        /// transport exceptions propagate directly.
        /// </summary>
        public bool checkCAPK(byte[] keyId, byte[] rid)
        {
            RespCode resp = new RespCode();
            proto.sendRecv(Cmd.CmdType.EMV_CHECK_CAPK, new byte[0], resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                return true;
            }
            else
            {
                if (keyId != null) keyId[0] = respBuffer[0];
                if (rid != null) Array.Copy(respBuffer, 1, rid, 0, 5);
                return false;
            }
       }

        /// <summary>
        /// Sends EMV_APPLIST.serialToBuffer output unchanged and throws EmvException on rejection.
        /// </summary>
        public void addApp(EMV_APPLIST app)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = app.serialToBuffer();


            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_ADD_APP, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The index is sent as one byte, so values above 255 wrap. A non-OK status, such as an
        /// empty slot, returns null.
        /// </summary>
        public EMV_APPLIST getApp(int index)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[1];
            txBuffer[0] = (byte)index;
            EMV_APPLIST app = new EMV_APPLIST();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_APP, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                app.serialFromBuffer(respBuffer, 0);
                return app;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Request is a 1-byte AID length followed by the AID bytes. For example, a 7-byte AID
        /// gives an 8-byte payload starting with 07.
        /// </summary>
        public void delApp(byte[] aid)
        {
            RespCode resp = new RespCode();
          
            byte[] txBuffer = new byte[1 + aid.Length];
            txBuffer[0] = (byte)aid.Length;
            Array.Copy(aid, 0, txBuffer, 1, aid.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_DEL_APP, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Reads the application parameters with the same parser as getApp, and returns null rather
        /// than throwing on a non-OK status.
        /// </summary>
        public EMV_APPLIST getFinalAppPara()
        {
            RespCode resp = new RespCode();
            EMV_APPLIST app = new EMV_APPLIST();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_FINAL_APP_PARA, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                app.serialFromBuffer(respBuffer, 0);
                return app;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The counterpart of getFinalAppPara: it sends a full serialized EMV_APPLIST record back
        /// and throws EmvException on rejection.
        /// </summary>
        public void modFinalAppPara(EMV_APPLIST app)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = app.serialToBuffer();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_MOD_FINAL_APP_PARA, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The reply is a 1-byte count followed by fixed-size records. With count 2 and record size
        /// L, records start at offsets 1 and 1 + L. A count of 0 gives an empty array, and a non-OK
        /// status gives null.
        /// </summary>
        public EMV_APPLABEL_LIST[] getLabelList()
        {
            RespCode resp = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_LABEL_LIST, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                int num = respBuffer[0];
                EMV_APPLABEL_LIST[] data = new EMV_APPLABEL_LIST[num];
                // The record size is found by serializing a blank instance, so it must equal the
                // size the device uses for each record.
                int itemLen = new EMV_APPLABEL_LIST().serialToBuffer().Length;

                for (int i = 0; i < num; i++)
                {
                    data[i] = new EMV_APPLABEL_LIST();
                    data[i].serialFromBuffer(respBuffer, 1 + i * itemLen);
                }
                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the serialized revocation entry and throws EmvException if the device refuses it.
        /// </summary>
        public void addRevocList(EMV_REVOC_LIST revocList)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = revocList.serialToBuffer();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_ADD_REVOC_LIST, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Request is the index byte followed by the rid bytes in a fixed 6-byte buffer. A 5-byte
        /// rid fills it exactly, a shorter one leaves trailing zeros, and a longer one makes
        /// Array.Copy throw ArgumentException.
        /// </summary>
        public void delRevocList(int index, byte[] rid)
        {
            RespCode resp = new RespCode();

            byte[] txBuffer = new byte[6];
            txBuffer[0] = (byte)index;
            Array.Copy(rid, 0, txBuffer, 1, rid.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_DEL_REVOC_LIST, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Sends an empty payload and throws EmvException unless the device reports EMV_OK.
        /// </summary>
        public void delAllRevocList()
        {
            RespCode resp = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_DEL_ALL_REVOC_LIST, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Sends an empty payload and throws EmvException unless the device reports EMV_OK.
        /// </summary>
        public void initTLVData()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_INIT_TLV_DATA, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Request layout is the slot byte, a 4-byte big-endian transaction number, then the
        /// display byte. For example, transNo 258 gives 00 00 01 02. The status is returned rather
        /// than thrown so the caller can branch on codes such as EMV_NO_APP or EMV_USER_CANCEL.
        /// </summary>
        public int appSelect(int slot, int transNo, int showDestination)
        {
            RespCode resp = new RespCode();

            byte[] txBuffer = new byte[6];
            txBuffer[0] = (byte)slot;
            txBuffer[1] = (byte)(transNo >> 24);
            txBuffer[2] = (byte)(transNo >> 16);
            txBuffer[3] = (byte)(transNo >> 8);
            txBuffer[4] = (byte)(transNo & 0xFF);
            txBuffer[5] = (byte)showDestination;

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_APP_SELECT, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            return resp.code;
        }

        /// <summary>
        /// Unlike appSelect and cardAuth, this step throws EmvException on a non-OK status instead
        /// of returning it.
        /// </summary>
        public void readAppData()
        {
            RespCode resp = new RespCode();
            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_READ_APP_DATA, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Returns the device status as-is. A non-zero value is not turned into an exception.
        /// </summary>
        public int cardAuth()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_CARD_AUTH, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            return resp.code;
        }

        /// <summary>
        /// Returns the device status as-is rather than throwing on a non-zero value.
        /// </summary>
        public int procTrans()
        {
            RespCode resp = new RespCode();
			
			// receiveTimeout is read before the exchange, and the finally block writes that value
			// back whether sendRecv returns or throws.
			int timeout = cfg.receiveTimeout;

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_PROC_TRANS, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                cfg.receiveTimeout = timeout;
            }

            return resp.code;
        }

        /// <summary>
        /// Request is two single bytes, slot then flag. The status is returned to the caller, not
        /// thrown.
        /// </summary>
        public int appSelectForLog(int slot, int flag)
        {
            RespCode resp = new RespCode();

            byte[] txBuffer = new byte[2];
            txBuffer[0] = (byte)slot;
            txBuffer[1] = (byte)flag;

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_APP_SELECT_FOR_LOG, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            return resp.code;
        }

        /// <summary>
        /// Fills a new EMV_MCK_PARAM from respBuffer at offset 0 on EMV_OK. Any other status throws
        /// EmvException, so null is never returned.
        /// </summary>
        public EMV_MCK_PARAM getMCKParam()
        {
            RespCode resp = new RespCode();
            EMV_MCK_PARAM mckParam = new EMV_MCK_PARAM();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_MCK_PARAM, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                mckParam.serialFromBuffer(respBuffer);
                return mckParam;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The payload is EMV_MCK_PARAM.serialToBuffer output, so its layout must match what
        /// getMCKParam parses.
        /// </summary>
        public void setMCKParam(EMV_MCK_PARAM mckParam)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = mckParam.serialToBuffer();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_MCK_PARAM, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Sends the serialized parameter block and throws EmvException unless the device reports
        /// EMV_OK.
        /// </summary>
        public void setTmECPParam(EMV_TM_ECP_PARAM tmEcpParam)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = tmEcpParam.serialToBuffer();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_TM_ECP_PARAM, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The balance is a 4-byte big-endian integer at the start of the reply. For example, 00 00
        /// 27 10 is 10000. A non-OK status throws EmvException.
        /// </summary>
        public int getCardEcbBalance()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_CARD_ECB_BALANCE, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                int amt = (respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3];
                return amt;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Both amounts are sent as 4-byte big-endian integers, auth first. The request and a hex
        /// dump of it are written to the console before sending.
        /// </summary>
        public int[] startTrans(int authAmt, int cashBackAmt)
        {
            System.Console.WriteLine("authAmt: " + authAmt + ", cashBackAmt: " + cashBackAmt);
            RespCode resp = new RespCode();

            byte[] txBuffer = new byte[8];
            txBuffer[0] = (byte)(authAmt >> 24);
            txBuffer[1] = (byte)(authAmt >> 16);
            txBuffer[2] = (byte)(authAmt >> 8);
            txBuffer[3] = (byte)(authAmt & 0xFF);
            txBuffer[4] = (byte)(cashBackAmt >> 24);
            txBuffer[5] = (byte)(cashBackAmt >> 16);
            txBuffer[6] = (byte)(cashBackAmt >> 8);
            txBuffer[7] = (byte)(cashBackAmt & 0xFF);

            // Builds the dump two lowercase hex digits per byte. For example, authAmt 1000 and
            // cashBackAmt 0 print "00 00 03 e8 00 00 00 00 ".
            string str = "";
            for(int i=0;i<txBuffer.Length;i++)
               str	+=String.Format("{0:x2} ",txBuffer[i]);
            System.Console.WriteLine("Amount:" + str);


			// Saved and put back in finally, as in procTrans, so the configured timeout after this
			// call equals the value before it.
			int timeout = cfg.receiveTimeout;

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_START_TRANS, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                cfg.receiveTimeout = timeout;
            }
            // Returns the status in element 0 and reply byte 0 in element 1. Byte 1 is read
            // whatever the status, so callers should read it only after checking element 0.
            int[] ret = new int[2];
            ret[0] = resp.code;
            ret[1] = respBuffer[0];
            return ret;
        }

        /// <summary>
        /// Request layout is the status byte, a 4-byte big-endian script length, then the script.
        /// An empty script is allowed and gives a 5-byte payload, but a null one throws
        /// NullReferenceException at script.Length. It returns the same two-element result shape as
        /// startTrans.
        /// </summary>
        public int[] completeTrans(int commuStatus, byte[] script)
        {
            RespCode resp = new RespCode();

            int scriptLen = script.Length;
            byte[] txBuffer = new byte[5 + scriptLen];

            txBuffer[0] = (byte)commuStatus;
            txBuffer[1] = (byte)(scriptLen >> 24);
            txBuffer[2] = (byte)(scriptLen >> 16);
            txBuffer[3] = (byte)(scriptLen >> 8);
            txBuffer[4] = (byte)(scriptLen & 0xFF);
            Array.Copy(script, 0, txBuffer, 5, scriptLen);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_COMPLETE_TRANS, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }
            int[] ret = new int[2];
            ret[0] = resp.code;
            ret[1] = respBuffer[0];
            return ret;
        }

        /// <summary>
        /// The flag is sent as one byte, so only the low 8 bits of a combined EMV_CONFIG_FLAG_BIT_*
        /// value reach the device.
        /// </summary>
        public void setConfigFlag(int flag)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[1];
            txBuffer[0] = (byte)flag;

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_CONFIG_FLAG, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Request layout is the serialized parameters, a 2-byte big-endian select-data length, the
        /// select data, a 2-byte big-endian GPO length, then the GPO data. With P parameter bytes,
        /// 10 select bytes and 20 GPO bytes, the GPO length sits at P + 12 and the GPO data at P +
        /// 14.
        /// </summary>
        public void switchClss(CLSS_TRANS_PARAM transParam, byte[] selData, byte[] GPOData)
        {
            RespCode resp = new RespCode();
            byte[] paramBuffer = transParam.serialToBuffer();

            byte[] txBuffer = new byte[paramBuffer.Length + 2 + selData.Length + 2 + GPOData.Length];
            Array.Copy(paramBuffer, 0, txBuffer, 0, paramBuffer.Length);
            txBuffer[paramBuffer.Length] = (byte)(selData.Length / 256);
            txBuffer[paramBuffer.Length + 1] = (byte)(selData.Length % 256);
            Array.Copy(selData, 0, txBuffer, paramBuffer.Length + 2, selData.Length);
            txBuffer[paramBuffer.Length + 2 + selData.Length] = (byte)(GPOData.Length / 256);
            txBuffer[paramBuffer.Length + 2 + selData.Length + 1 ] = (byte)(GPOData.Length % 256);
            Array.Copy(GPOData, 0, txBuffer, paramBuffer.Length + 2 + selData.Length + 2, GPOData.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SWITCH_CLSS, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Packs a string of hex or decimal digits two characters per byte, high nibble first. For
        /// example, "1234" becomes 0x12 0x34, and an odd-length "123" is first padded to "0123"
        /// giving 0x01 0x23. An empty string gives an empty array.
        /// </summary>
        private static byte[] str2Bcd(String asc)
        {
            int len = asc.Length;
            int mod = len % 2;

            if (mod != 0)
            {
                asc = "0" + asc;
                len = asc.Length;
            }

            // After padding the length is even, so halving gives the byte count. A length of 0 is
            // left at 0.
            if (len >= 2)
            {
                len = len / 2;
            }

            byte[] bbt = new byte[len];
            byte[] abt = System.Text.Encoding.ASCII.GetBytes(asc);
            int j, k;

            for (int p = 0; p < asc.Length / 2; p++)
            {
                // Digits map to 0 to 9 and letters, upper or lower case, map from 10 upward. Any
                // other character falls through to the 'A' branch and yields an out-of-range value
                // rather than an error.
                if (abt[2 * p] >= '0' && abt[2 * p] <= '9')
                {
                	j = abt[2 * p] - '0';
                }
                else if (abt[2 * p] >= 'a' && abt[2 * p] <= 'z')
                {
                	j = abt[2 * p] - 'a' + 0x0a;
                }
                else
                {
                	j = abt[2 * p] - 'A' + 0x0a;
                }

                if (abt[2 * p + 1] >= '0' && abt[2 * p + 1] <= '9')
                {
                	k = abt[2 * p + 1] - '0';
                }
                else if (abt[2 * p + 1] >= 'a' && abt[2 * p + 1] <= 'z')
                {
                	k = abt[2 * p + 1] - 'a' + 0x0a;
                }
                else
                {
                	k = abt[2 * p + 1] - 'A' + 0x0a;
                }

                // Shifts the first character's value into the high nibble. For example, '4' and
                // 'b' give (4 << 4) + 11 = 0x4B.
                bbt[p] = (byte)((j << 4) + k);
            }
            return bbt;
        }

        /// <summary>
        /// Sends a 12-byte request holding two 6-byte BCD fields, auth then cash-back, each
        /// right-aligned with leading zero bytes. For example, "1000" becomes 00 00 00 00 10 00.
        /// More than 12 digits gives a negative destination index and Array.Copy throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void setAmount(String authAmt, String cashBackAmt)
        {
            RespCode resp = new RespCode();

            byte[] authAmtBcd = str2Bcd(authAmt);
            byte[] cashBackAmtBcd = str2Bcd(cashBackAmt);
            byte[] txBuffer = new byte[12];
            Array.Copy(authAmtBcd, 0, txBuffer, 6 - authAmtBcd.Length, authAmtBcd.Length);
            Array.Copy(cashBackAmtBcd, 0, txBuffer, 12 - cashBackAmtBcd.Length, cashBackAmtBcd.Length);


            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_SET_AMOUNT, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// The record number is sent as 4 big-endian bytes. Only EMV_OK versus any other status is
        /// reported, as true or false, so the specific code is not returned.
        /// </summary>
        public Boolean readSingleLoadLog(int recordNo)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[4];
            txBuffer[0] = (byte)(recordNo >> 24);
            txBuffer[1] = (byte)(recordNo >> 16);
            txBuffer[2] = (byte)(recordNo >> 8);
            txBuffer[3] = (byte)(recordNo & 0xFF);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_READ_SINGLE_LOAD_LOG, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Request is the tag as two bytes, high then low. The reply is a 4-byte big-endian length
        /// followed by that many bytes, and any non-OK status returns null.
        /// </summary>
        public byte[] getSingleLoadLogItem(int tag)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[2];
            txBuffer[0] = (byte)(tag / 256);
            txBuffer[1] = (byte)(tag % 256);

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_GET_SINGLE_LOAD_LOG_ITEM, txBuffer, resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                int len = (respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3];
                byte[] data = new byte[len];
                Array.Copy(respBuffer, 4, data, 0, len);

                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same length-prefixed reply format as getScriptResult. A non-OK status returns
        /// null.
        /// </summary>
        public byte[] readAllLoadLogs()
        {
            RespCode resp = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.EMV_READ_ALL_LOAD_LOGS, new byte[0], resp, respBuffer);
            }
            catch (Exception)
            {
                throw;
            }

            if (resp.code == EMV_OK)
            {
                int len = (respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3];
                byte[] data = new byte[len];
                Array.Copy(respBuffer, 4, data, 0, len);
                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike most methods there is no try block, but transport exceptions still propagate the
        /// same way. A non-OK status throws EmvException.
        /// </summary>
        public void delAllCAPK()
        {
            RespCode resp = new RespCode();

            proto.sendRecv(Cmd.CmdType.EMV_DEL_ALL_CAPK, new byte[0], resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Sends an empty payload with no try block. Transport exceptions propagate directly, and a
        /// non-OK status throws EmvException.
        /// </summary>
        public void delAllApp()
        {
            RespCode resp = new RespCode();
            proto.sendRecv(Cmd.CmdType.EMV_DEL_ALL_APP, new byte[0], resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                return;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// Same request and reply format as getSingleLoadLogItem: a 2-byte tag out, and a 4-byte
        /// length-prefixed value back. Returns null on any non-OK status.
        /// </summary>
        public byte[] getLogItem(int tag)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[2];
            txBuffer[0] = (byte)(tag / 256);
            txBuffer[1] = (byte)(tag % 256);

            proto.sendRecv(Cmd.CmdType.EMV_GET_LOG_ITEM, txBuffer, resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                int len = (respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3];
                byte[] data = new byte[len];
                Array.Copy(respBuffer, 4, data, 0, len);

                return data;
            }
            return null;
        }

        /// <summary>
        /// The reply is a 4-byte big-endian length followed by the log bytes. Any non-OK status
        /// returns null.
        /// </summary>
        public byte[] getLogData()
        {
            RespCode resp = new RespCode();

            proto.sendRecv(Cmd.CmdType.EMV_GET_LOG_DATA, new byte[0], resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                int len = (respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3];
                byte[] data = new byte[len];
                Array.Copy(respBuffer, 4, data, 0, len);

                return data;
            }
            return null;
        }

        /// <summary>
        /// Sends the record number as 4 big-endian bytes and reports only whether the status was
        /// EMV_OK.
        /// </summary>
        public Boolean readLogRecord(int recordNo)
        {
            RespCode resp = new RespCode();
            byte[] txBuffer = new byte[4];
            txBuffer[0] = (byte)(recordNo >> 24);
            txBuffer[1] = (byte)(recordNo >> 16);
            txBuffer[2] = (byte)(recordNo >> 8);
            txBuffer[3] = (byte)(recordNo & 0xFF);

            proto.sendRecv(Cmd.CmdType.EMV_READ_LOG_RECORD, txBuffer, resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The reply is a 2-byte big-endian length, that many assist bytes, then a 2-byte
        /// big-endian error code. For example, with length 3 the assist bytes are at offsets 2 to 4
        /// and the error code is read from offsets 5 and 6.
        /// </summary>
        public EMV_DEBUG_INFO EMVGetDebugInfo()
        {
            RespCode resp = new RespCode();
            proto.sendRecv(Cmd.CmdType.EMV_GET_DEBUG_INFO, new byte[0], resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                EMV_DEBUG_INFO debugInfo = new EMV_DEBUG_INFO();
                int fillByteLen = (respBuffer[0] << 8) | (respBuffer[1] & 0xFF);
                debugInfo.paucAssistInfo = new byte[fillByteLen];
                Array.Copy(respBuffer, 2, debugInfo.paucAssistInfo, 0, fillByteLen);
                debugInfo.pnErrorCode = (respBuffer[2 + fillByteLen] << 8) | (respBuffer[2 + fillByteLen + 1] & 0xFF);
                return debugInfo;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }

        /// <summary>
        /// On EMV_OK, SW1 and SW2 are the first two reply bytes, taken in that order. Any other
        /// status throws EmvException.
        /// </summary>
        public ICC_STATUS EMVGetVerifyICCStatus()
        {
            ICC_STATUS iccStatus = new ICC_STATUS();
            RespCode resp = new RespCode();

            proto.sendRecv(Cmd.CmdType.EMV_GET_ICC_STATUS, new byte[0], resp, respBuffer);
            if (resp.code == EMV_OK)
            {
                iccStatus.SW1 = respBuffer[0];
                iccStatus.SW2 = respBuffer[1];
                return iccStatus;
            }
            else
            {
                throw new EmvException(resp.code);
            }
        }
    }
}
