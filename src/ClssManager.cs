/*
 * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明 8.2.2.ClssManager.Entry (非接触读卡机入口对象 )
 * 1.以下类方法主要用于非接触读卡器入口的一些参数初始化
 * 2. 不使用非接触读卡器入口作为进程，忽略这部分操作即可
 * 3. 当前版本POS仅支持EMV（非接PBOC）读卡器内核
 */
using System;
using System.Text;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi
{
    public class ClssManager
    {
        /// <summary>
        /// Kernel type codes kept as plain ints. Where this class sends a kernel type, as in
        /// Entry.addAidList, the int is cast to one byte with no range check.
        /// </summary>
        public const int CLSS_KERNTYPE_DEF = 0;          
        public const int CLSS_KERNTYPE_JCB = 1;          
        public const int CLSS_KERNTYPE_MC = 2;           
        public const int CLSS_KERNTYPE_VIS = 3;          
        public const int CLSS_KERNTYPE_PBOC = 4;         
        public const int CLSS_KERNTYPE_AE = 5;           
        public const int CLSS_KERNTYPE_ZIP = 6;           
        public const int CLSS_KERNTYPE_FLASH = 7;         
        public const int CLSS_KERNTYPE_RFU = 8;           
        public const int CLSS_VISA_MSD = 1;              // non-contact MSD only (GEMV)
        public const int CLSS_VISA_QVSDC = 2;            // support QVSDC (VCPS2.1)
        public const int CLSS_VISA_VSDC = 3;             // support full EMV
        public const int CLSS_VISA_CONTACT = 4;          // contact (VIVO)
        /// <summary>
        /// Result codes for the cardholder check. Pboc.getCvmType returns a single reply byte in
        /// the 0 to 255 range, the range these values lie in.
        /// </summary>
        public const int RD_CVM_NO = 0;
        public const int RD_CVM_SIG =  (0x10);
        public const int RD_CVM_ONLINE_PIN = (0x11);
        public const int RD_CVM_OFFLINE_PIN = (0x12);
        public const int RD_CVM_CONSUMER_DEVICE = (0x1F);

        /// <summary>
        /// Public fields, each set once by the constructor. Callers reach the three command groups
        /// through them, for example manager.pboc.procTrans(result).
        /// </summary>
        public Entry entry;
        public Pboc pboc;
        public Integrate integrate;
        /// <summary>
        /// Each ClssManager builds its own Entry, Pboc and Integrate. Each helper gets its Proto
        /// through Proto.getInstance() and owns a separate 10240-byte reply buffer, so replies to
        /// one helper's commands do not overwrite another helper's buffer.
        /// </summary>
        public ClssManager()
        {
            entry = new Entry();
            pboc = new Pboc();
            integrate = new Integrate();
        }

        /// <summary>
        /// Turns a non-zero response code from a TLV read into an encrypted result. Only the two
        /// cipher codes are parsed; any other code returns null, which both getTLVData methods hand
        /// straight to their caller. A failed read therefore yields null rather than an
        /// EmvException. Bounds are checked against respBuffer.Length, which for the callers here
        /// is the fixed 10240-byte capacity, not the count of bytes received.
        /// </summary>
        private static DataModel.DataWithEncryptionMode parseCipherTLV(int respCode, byte[] respBuffer)
        {
            byte[] data;
            int dataLen, trailerLen;
            byte[] trailer;
            // For the SENSITIVE_CIPHER_DUKPTDES code the reply layout is: 10 bytes copied into
            // ksn, a 2-byte big-endian data length, the data, a 1-byte trailer length, then the
            // trailer. 13 is the smallest size that holds the 10 ksn bytes, the two length bytes
            // and the trailer length byte, with empty data and an empty trailer.
            if (respCode == DataModel.MPOS_RET_SENSITIVE_CIPHER_DUKPTDES)
            {
                if (respBuffer.Length < 13)
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                byte[] ksn = new byte[10];
                Array.Copy(respBuffer, 0, ksn, 0, 10);
                // & binds tighter than |, so this reads as (byte10 << 8) | byte11. Bytes 0x01 and
                // 0x04 give 260.
                dataLen = respBuffer[10] << 8 | respBuffer[11] & 0xFF;
                // The data must fit in the bytes after the 12-byte header, or ProtoException is
                // raised before any copy.
                if (dataLen > respBuffer.Length - 12)
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                data = new byte[dataLen];
                Array.Copy(respBuffer, 12, data, 0, dataLen);
                // The trailer length byte follows the data directly. With dataLen 16, data
                // occupies offsets 12 to 27, the trailer length is read at 28 and the trailer
                // starts at 29.
                trailerLen = respBuffer[12 + dataLen];
                if (trailerLen > respBuffer.Length - (12 + dataLen + 1))
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                trailer = new byte[trailerLen];
                Array.Copy(respBuffer, 12 + dataLen + 1, trailer, 0, trailerLen);
                // ksn travels with this result, while the MSKEY branch below passes null in the
                // same position.
                return new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, data, ksn, trailer);
            }
            else if (respCode == DataModel.MPOS_RET_SENSITIVE_CIPHER_MSKEY)
            {
                // This is the same layout without the 10-byte prefix: a 2-byte length at offset 0,
                // data from offset 2, and the trailer length at 2 + dataLen. Three bytes is the
                // minimum, for empty data and an empty trailer.
                if (respBuffer.Length < 3)
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                dataLen = respBuffer[0] << 8 | respBuffer[1] & 0xFF;
                if (dataLen > respBuffer.Length - 2)
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                data = new byte[dataLen];
                Array.Copy(respBuffer, 2, data, 0, dataLen);
                // With dataLen 5, data fills offsets 2 to 6, the trailer length is at 7 and the
                // trailer begins at 8.
                trailerLen = respBuffer[2 + dataLen];
                if (trailerLen > respBuffer.Length - (2 + dataLen + 1))
                {
                    throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                }
                trailer = new byte[trailerLen];
                Array.Copy(respBuffer, 2 + dataLen + 1, trailer, 0, trailerLen);
                return new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY, data, null, trailer);
            }
            else
            {
                // Any other non-zero code, including ordinary errors, ends here as null rather
                // than an exception.
                return null;
            }
        }

        /// <summary>
        /// Maps the encryption mode to the single byte placed in TLV read requests. CLEAR gives 0
        /// and the four cipher modes give 1 to 4 in the order tested.
        /// </summary>
        private static byte encryptionModeToByte(DataModel.EncryptionMode mode)
        {
            if (mode == DataModel.EncryptionMode.CLEAR)
            {
                return 0;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_DUKPTDES)
            {
                return 1;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY)
            {
                return 2;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY_T2_BCD)
            {
                return 3;
            }
            else if (mode == DataModel.EncryptionMode.SENSITIVE_CIPHER_MSKEY_T1_COMPLETE)
            {
                return 4;
            }
            // A mode matching none of the tests falls through to 0, the same byte as CLEAR.
            return 0;
        }

        /// <summary>
        /// Reads the first four bytes as a big-endian int: 00 00 01 02 gives 258. A first byte of
        /// 0x80 or more lands in the sign bit and gives a negative value. The length readers below
        /// reject that case with their len &lt; 0 test.
        /// </summary>
        private static int readInt32(byte[] buffer)
        {
            return (buffer[0] << 24) + (buffer[1] << 16) + (buffer[2] << 8) + buffer[3];
        }


        /*
         * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明 8.2.2.ClssManager.Entry (非接触读卡机入口对象 )
         * 1.此类定义了非接触读卡器入口的一些参数初始化方法
         * 2.用于自定义支付流程
         */
        public class Entry
        {
            /// <summary>
            /// Every Entry command sends one request and reads the reply from respBuffer. The
            /// buffer is reused by each call on this instance, so its contents hold only until the
            /// next command. Methods that return bytes copy them into new arrays first.
            /// </summary>
            private Proto proto;
            private byte[] respBuffer = new byte[10240];
            
            public Entry()
            {
                proto = Proto.getInstance();
            }

            /// <summary>
            /// The reply is one length byte followed by that many ASCII bytes. The bytes 05 '1' '.'
            /// '0' '.' '2' yield "1.0.2". A non-zero response code becomes an EmvException carrying
            /// that code.
            /// </summary>
            public string readVerInfo()
            {
                RespCode code = new RespCode();
                try
                {
                    // The catch only rethrows with throw;, so exceptions from sendRecv keep their
                    // type and stack trace and reach the caller unchanged. The same pattern wraps
                    // every command in this file.
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_READ_VER_INFO, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return Encoding.ASCII.GetString(respBuffer, 1, respBuffer[0]);
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The payload is the AID length byte, the AID bytes, then selFlg and kernType as one
            /// byte each. Both ints keep only their low 8 bits. A 7-byte AID gives a 10-byte
            /// payload. Because the length prefix is a single byte, only AID lengths up to 255 are
            /// represented correctly.
            /// </summary>
            public void addAidList(byte[] aid, int selFlg, int kernType)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[1 + aid.Length + 1 + 1];
                dataBuffer[0] = (byte)aid.Length;
                Array.Copy(aid, 0, dataBuffer, 1, aid.Length);
                dataBuffer[1 + aid.Length] = (byte)selFlg;
                dataBuffer[1 + aid.Length + 1] = (byte)kernType;
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_ADD_AID_LIST, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Names the entry to remove with the same length-prefixed AID encoding that addAidList
            /// uses, without the two trailing flag bytes.
            /// </summary>
            public void delAidList(byte[] aid)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[1 + aid.Length];
                dataBuffer[0] = (byte)aid.Length;
                Array.Copy(aid, 0, dataBuffer, 1, aid.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_AID_LIST, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /*
             * 清除所有AID参数，所有AID参数执行初始化操作
             * @see #addAidList(byte[], int, int)
             */
            public void delAllAidList()
            {
                RespCode code = new RespCode();
                try
                {
                    // An empty payload is sent, and the reply carries nothing beyond the response
                    // code.
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_ALL_AID_LIST, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }


                // Success needs no further work; only a non-zero code has an effect, and it is
                // raised as EmvException.
                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The whole payload is whatever preProcInfo.serialToBuffer() returns. This method adds
            /// no length or tag framing, so the byte layout is set entirely by that model class.
            /// </summary>
            public void setPreProcInfo(CLSS_PRE_PROC_INFO preProcInfo)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = preProcInfo.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_SET_PRE_PROC_INFO, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Selects the pre-processing entry by a length-prefixed AID, the same encoding as
            /// delAidList.
            /// </summary>
            public void delPreProcInfo(byte[] aid)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[1 + aid.Length];
                dataBuffer[0] = (byte)aid.Length;
                Array.Copy(aid, 0, dataBuffer, 1, aid.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_PRE_PROC_INFO, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            public void delAllPreProcInfo()
            {
                RespCode code = new RespCode();
                try
                {
                    // An empty request; only the response code is examined.
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_ALL_PRE_PROC_INFO, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Sends the serialized transaction parameters unchanged. The same CLSS_TRANS_PARAM
            /// type also forms the first part of the payloads of appSelectUnlockApp and
            /// Pboc.setTransData.
            /// </summary>
            public void preTransProc(CLSS_TRANS_PARAM transParam)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = transParam.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_PRE_TRANS_PROC, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The two-byte payload is slot followed by readLogFlag, each cut to its low 8 bits, so
            /// a slot of 257 is sent as 1.
            /// </summary>
            public void appSlt(int slot, int readLogFlag)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[2];
                dataBuffer[0] = (byte)slot;
                dataBuffer[1] = (byte)readLogFlag;
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_APPSLT, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Unlike most methods here, finalSelect returns a non-zero response code instead of
            /// throwing, and it fills data only when the code is 0. Reply byte 0 goes to data[0].
            /// Byte 1 is a length n, and bytes 1 through n + 1 are copied to the same offsets, so
            /// data must hold at least n + 2 bytes. With n = 7, eight bytes land in data[1] to
            /// data[8].
            /// </summary>
            public int finalSelect(byte[] data)
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_FINAL_SELECT, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    data[0] = respBuffer[0];
                    Array.Copy(respBuffer, 1, data, 1, 1 + respBuffer[1]);
                }
                return code.code;
            }

            public void delCurCandApp()
            {
                RespCode code = new RespCode();
                try
                {
                    // An empty request that removes the current candidate on the reader side; only
                    // the response code is checked.
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_CUR_CAND_APP, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// On success a new CLSS_PRE_PROC_INTER_INFO is filled from the start of respBuffer.
            /// That type is also the second argument of Pboc.setTransData.
            /// </summary>
            public CLSS_PRE_PROC_INTER_INFO getPreProcInterFlg()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_GET_PRE_PROC_INTER_FLG, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    CLSS_PRE_PROC_INTER_INFO interInfo = new CLSS_PRE_PROC_INTER_INFO();
                    interInfo.serialFromBuffer(respBuffer);
                    return interInfo;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The reply is a 4-byte big-endian length followed by the data. A negative length, or
            /// one larger than the space left after the prefix, raises ProtoException before any
            /// copy. The prefix 00 00 00 20 copies 32 bytes from offset 4. The result is a new
            /// array, so later commands do not alter it.
            /// </summary>
            public byte[] getFinalSelectData()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_GET_FINAL_SELECT_DATA, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    int len = readInt32(respBuffer);
                    if (len < 0 || len > respBuffer.Length - 4)
                    {
                        throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                    }
                    byte[] data = new byte[len];
                    Array.Copy(respBuffer, 4, data, 0, len);
                    return data;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The payload is the serialized transaction parameters immediately followed by the
            /// serialized AID list, with no separator or length between them. Where one part ends
            /// depends only on the size that transParam.serialToBuffer() produces.
            /// </summary>
            public void appSelectUnlockApp(CLSS_TRANS_PARAM transParam, CLSS_TM_AID_LIST termAid)
            {
                RespCode code = new RespCode();
                byte[] transBuffer = transParam.serialToBuffer();
                byte[] aidBuffer = termAid.serialToBuffer();
                byte[] dataBuffer = new byte[transBuffer.Length + aidBuffer.Length];
                Array.Copy(transBuffer, 0, dataBuffer, 0, transBuffer.Length);
                Array.Copy(aidBuffer, 0, dataBuffer, transBuffer.Length, aidBuffer.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_APP_SELECT_UNLOCK_APP, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Returns the first four reply bytes as a big-endian int through readInt32. Unlike the
            /// length readers, this method passes a negative result through rather than rejecting
            /// it.
            /// </summary>
            public int getErrorCode()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_GET_ERROR_CODE, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return readInt32(respBuffer);
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The payload is one byte, so ver keeps only its low 8 bits.
            /// </summary>
            public void setMCVersion(int ver)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[1];
                dataBuffer[0] = (byte)ver;
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_SET_MC_VERSION, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }
        }

        /*
         * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.4.     ClssManager.Pboc  ( PBOC内核处理对象 ))
         * 1.本类定义了PBOC内核的一些方法，通过这些方法和非接触读卡器进行交互
         * 2.用于自定义支付流程
         */
        public class Pboc
        {
            /// <summary>
            /// Pboc uses the same arrangement as Entry: one Proto from Proto.getInstance(), and a
            /// 10240-byte reply buffer that each command on this instance overwrites.
            /// </summary>
            private Proto proto;
            private byte[] respBuffer = new byte[10240];

            public Pboc()
            {
                proto = Proto.getInstance();
            }

            /// <summary>
            /// The reply is decoded like Entry.readVerInfo: one length byte, then that many ASCII
            /// characters.
            /// </summary>
            public string readVerInfo()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_READ_VER_INFO, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return Encoding.ASCII.GetString(respBuffer, 1, respBuffer[0]);
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The request is four bytes: the tag's high and low byte, the mode byte from
            /// encryptionModeToByte, and keyIndex. Tag 0x1234 becomes 0x12, 0x34. Only tags up to
            /// 0xFFFF are encoded intact, since the byte casts keep low bits. On code 0 the first
            /// recvLen reply bytes come back as CLEAR data. Any other code goes to parseCipherTLV,
            /// so this method returns null or a cipher result and never throws EmvException.
            /// </summary>
            public DataModel.DataWithEncryptionMode getTLVData(int tag, DataModel.EncryptionMode mode, byte keyIndex)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[4];
                int recvLen = 0;
                dataBuffer[0] = (byte)(tag / 256);
                dataBuffer[1] = (byte)(tag % 256);
                dataBuffer[2] = encryptionModeToByte(mode);
                dataBuffer[3] = keyIndex;
                try
                {
                    recvLen = proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_TLV_DATA, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    byte[] data = new byte[recvLen];
                    // recvLen is the value sendRecv returned. It is used as the number of reply
                    // bytes that form the clear data.
                    Array.Copy(respBuffer, 0, data, 0, recvLen);
                    return new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.CLEAR, data, null, null);
                }
                return parseCipherTLV(code.code, respBuffer);
            }

            /// <summary>
            /// Both TLV setters share sendTLV and differ only in the command type they pass.
            /// </summary>
            public void setTLVData(int tag, byte[] value)
            {
                sendTLV(Cmd.CmdType.CLSS_PBOC_SET_TLV_DATA, tag, value);
            }

            public void setEMVUnknownTLVData(int tag, byte[] value)
            {
                sendTLV(Cmd.CmdType.CLSS_PBOC_SET_EMV_UNKNOWN_TLV_DATA, tag, value);
            }

            /// <summary>
            /// The frame is a 2-byte tag, a 4-byte big-endian value length, then the value. A
            /// 300-byte value gives the length bytes 00 00 01 2C and a 306-byte payload. An empty
            /// value sends only the six header bytes. A null value fails at value.Length before
            /// anything is sent.
            /// </summary>
            private void sendTLV(Cmd.CmdType cmdType, int tag, byte[] value)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[6 + value.Length];
                dataBuffer[0] = (byte)(tag / 256);
                dataBuffer[1] = (byte)(tag % 256);
                dataBuffer[2] = (byte)(value.Length >> 24);
                dataBuffer[3] = (byte)(value.Length >> 16);
                dataBuffer[4] = (byte)(value.Length >> 8);
                dataBuffer[5] = (byte)(value.Length & 0xFF);
                Array.Copy(value, 0, dataBuffer, 6, value.Length);
                try
                {
                    proto.sendRecv(cmdType, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Fills a new CLSS_READER_PARAM from the reply. setReaderParam sends the same type
            /// back through serialToBuffer, so reading, changing and writing the settings passes
            /// through these two methods.
            /// </summary>
            public CLSS_READER_PARAM getReaderParam()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_READER_PARAM, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    CLSS_READER_PARAM readerParam = new CLSS_READER_PARAM();
                    readerParam.serialFromBuffer(respBuffer);
                    return readerParam;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            public void setReaderParam(CLSS_READER_PARAM readerParam)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = readerParam.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_READER_PARAM, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Sends the serialized AID parameter object as the entire payload. Only a non-zero
            /// code is acted on.
            /// </summary>
            public void setAidParam(CLSS_PBOC_AID_PARAM aidParam)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = aidParam.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_AID_PARAM, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The payload is the serialized EMV_CAPK. getCAPK parses the same type back from a
            /// reply.
            /// </summary>
            public void addCAPK(EMV_CAPK capk)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = capk.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_ADD_CAPK, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The six-byte payload is keyId as one byte, then exactly 5 bytes of rid. rid must
            /// have at least 5 bytes or Array.Copy throws, and bytes past the fifth are not sent.
            /// </summary>
            public void delCAPK(int keyId, byte[] rid)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[6];
                dataBuffer[0] = (byte)keyId;
                Array.Copy(rid, 0, dataBuffer, 1, 5);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_CAPK, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// A non-zero response code yields null instead of an EmvException, so a null result is
            /// how callers detect a missing key. The EMV_CAPK is built before the command but
            /// returned only after it has been filled.
            /// </summary>
            public EMV_CAPK getCAPK(int keyId)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[1];
                dataBuffer[0] = (byte)keyId;
                EMV_CAPK capk = new EMV_CAPK();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_CAPK, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    capk.serialFromBuffer(respBuffer);
                    return capk;
                }
                else
                {
                    return null;
                }
            }

            public void delAllCAPK()
            {
                RespCode code = new RespCode();
                try
                {
                    // An empty request; a non-zero code throws.
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_ALL_CAPK, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The payload is the serialized EMV_REVOC_LIST with no added framing.
            /// </summary>
            public void addRevocList(EMV_REVOC_LIST revocList)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = revocList.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_ADD_REVOC_LIST, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// This uses the same six-byte shape as delCAPK but copies rid.Length bytes. A 5-byte
            /// rid fills the frame, a shorter one leaves trailing zero bytes, and a longer one
            /// makes Array.Copy throw before sending.
            /// </summary>
            public void delRevocList(int index, byte[] rid)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[6];
                dataBuffer[0] = (byte)index;
                Array.Copy(rid, 0, dataBuffer, 1, rid.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_REVOC_LIST, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            public void delAllRevocList()
            {
                RespCode code = new RespCode();
                try
                {
                    // An empty request; only the response code matters.
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_ALL_REVOC_LIST, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Frames data with a 4-byte big-endian length, the same layout that
            /// Entry.getFinalSelectData strips off. A 32-byte array is sent as 00 00 00 20 followed
            /// by the 32 bytes.
            /// </summary>
            public void setFinalSelectData(byte[] data)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[4 + data.Length];
                dataBuffer[0] = (byte)(data.Length >> 24);
                dataBuffer[1] = (byte)(data.Length >> 16);
                dataBuffer[2] = (byte)(data.Length >> 8);
                dataBuffer[3] = (byte)(data.Length & 0xFF);
                Array.Copy(data, 0, dataBuffer, 4, data.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_FINAL_SELECT_DATA, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Concatenates the serialized transaction parameters and the pre-processing info with
            /// no length or separator between them, in that order.
            /// </summary>
            public void setTransData(CLSS_TRANS_PARAM transParam, CLSS_PRE_PROC_INTER_INFO preProcInterInfo)
            {
                RespCode code = new RespCode();
                byte[] transBuffer = transParam.serialToBuffer();
                byte[] interBuffer = preProcInterInfo.serialToBuffer();
                byte[] dataBuffer = new byte[transBuffer.Length + interBuffer.Length];
                Array.Copy(transBuffer, 0, dataBuffer, 0, transBuffer.Length);
                Array.Copy(interBuffer, 0, dataBuffer, transBuffer.Length, interBuffer.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_TRANS_DATA, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Returns the raw response code instead of throwing. The first two reply bytes are
            /// copied into result whatever the code, so result must hold at least 2 bytes. On a
            /// non-zero code those bytes are whatever respBuffer then holds.
            /// </summary>
            public int procTrans(byte[] result)
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_PROC_TRANS, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                Array.Copy(respBuffer, 0, result, 0, 2);
                return code.code;
            }

            /// <summary>
            /// This has the same contract as procTrans: two reply bytes are copied out regardless
            /// of the code, and the code itself is returned.
            /// </summary>
            public int cardAuth(byte[] result)
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_CARD_AUTH, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                Array.Copy(respBuffer, 0, result, 0, 2);
                return code.code;
            }

            /// <summary>
            /// Returns reply byte 0 widened to int, so the value lies between 0 and 255. A non-zero
            /// response code throws instead.
            /// </summary>
            public int getCvmType()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_CVM_TYPE, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return respBuffer[0];
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The reply is length-prefixed ASCII like readVerInfo. A one-byte length limits the
            /// string to 255 characters.
            /// </summary>
            public string getTrack1MapData()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_TRACK1_MAP_DATA, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return Encoding.ASCII.GetString(respBuffer, 1, respBuffer[0]);
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Decoded the same way as getTrack1MapData, but for its own command type.
            /// </summary>
            public string getTrack2MapData()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_TRACK2_MAP_DATA, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return Encoding.ASCII.GetString(respBuffer, 1, respBuffer[0]);
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Uses the same length-checked 4-byte prefix as Entry.getFinalSelectData. Here,
            /// though, a non-zero code returns null instead of throwing.
            /// </summary>
            public byte[] getGPOData()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_GPO_DATA, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    int len = readInt32(respBuffer);
                    if (len < 0 || len > respBuffer.Length - 4)
                    {
                        throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                    }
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
            /// On success returns a new two-byte array taken from the start of the reply.
            /// </summary>
            public byte[] reSendLastCmd()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_RESEND_LAST_CMD, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    byte[] data = new byte[2];
                    Array.Copy(respBuffer, 0, data, 0, 2);
                    return data;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Combines the two-byte tag encoding of getTLVData with the 4-byte length-prefixed
            /// reply that getGPOData reads. Unlike getGPOData, a non-zero code throws here.
            /// </summary>
            public byte[] getDataCmd(int tag)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[2];
                dataBuffer[0] = (byte)(tag / 256);
                dataBuffer[1] = (byte)(tag % 256);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_DATA_CMD, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    int len = readInt32(respBuffer);
                    if (len < 0 || len > respBuffer.Length - 4)
                    {
                        throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                    }
                    byte[] data = new byte[len];
                    Array.Copy(respBuffer, 4, data, 0, len);
                    return data;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Returns reply byte 0 on success, so the value is between 0 and 255. A non-zero code
            /// is raised as EmvException.
            /// </summary>
            public int procTransUnlockApp()
            {
                RespCode code = new RespCode();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_PBOC_PROC_TRANS_UNLOCK_APP, new byte[0], code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    return respBuffer[0];
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }
        }

        /*
         * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象)
         * 1.本类定义了一些方法来完成非接触应用的初始化。
         * 2.用于应用下载下载非接参数，和不执行应用流程.
         * 3. 应用程序初始化的时候一次性下载非接触参数，包括AID、CAPK、终端及参数设置
         */
        public class Integrate
        {
            /// <summary>
            /// Only waitCardStatus reads and changes cfg. cardPollingTimeout stays 0 until
            /// transInit succeeds; after that it holds the extra receive time that waitCardStatus
            /// adds.
            /// </summary>
            private Proto proto;
            private ConfigManager cfg;
            private int cardPollingTimeout;
            private byte[] respBuffer = new byte[10240];

            /* 
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.本类定义了一些方法来完成非接触应用的初始化。
             * 2.用于应用下载下载非接参数，和不执行应用流程
             * 3. 应用程序初始化的时候一次性下载非接触参数，包括AID、CAPK、终端及参数设置
             */
            public Integrate()
            {
                proto = Proto.getInstance();
                // cfg comes from ConfigManager.getInstance(), and its receiveTimeout is the field
                // waitCardStatus raises and restores.
                cfg = ConfigManager.getInstance();
            }

            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.下载CAPK(EMV_CAPK)列表到读卡器
             * 2.除没有返回数据，其他同方法： ClssManager.Pboc.addCAPK(EMV_CAPK) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadCAPK(EMV_CAPK capk)
            {
                RespCode code = new RespCode();
                // Sends the same EMV_CAPK serialization as Pboc.addCAPK, but under the Integrate
                // command type.
                byte[] dataBuffer = capk.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_CAPK, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }


            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.下载EMV_APPLIST 列表到读卡器
             * 2.除没有返回数据，其他同方法： ClssManager.Entry.addAIDList(byte[], int, int) 
             * 2.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadApp(CLSS_APPLIST clssAppList)
            {
                RespCode code = new RespCode();
                // The CLSS_APPLIST serialization forms the whole payload; no length framing is
                // added here.
                byte[] buffer = clssAppList.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_APP, buffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }


            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.下载电子现金EMV 参数到读卡器
             * 2.除没有返回数据，其他同方法：ClssManager.Pboc.setReaderParam(CLSS_READER_PARAM) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadVisaReaderParam(CLSS_READER_PARAM readerParam)
            {
                RespCode code = new RespCode();
                // Sends the same payload type as Pboc.setReaderParam, with the Integrate command.
                byte[] dataBuffer = readerParam.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_VISA_READER_PARAM, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }

            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.下载万事达MC 参数到读卡器
             * 2.除没有返回数据，其他同方法：ClssManager.Pboc.setReaderParamMC(CLSS_READER_PARAM_MC) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadMCReaderParam(CLSS_READER_PARAM_MC readerParamMC)
            {
                RespCode code = new RespCode();
                // Sends the serialized CLSS_READER_PARAM_MC unchanged as the payload.
                byte[] dataBuffer = readerParamMC.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_MC_READER_PARAM, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }

            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (   (8.2.5.非接触交易处理对象)ClssManager.Integrate 
             * 1.下载万事达 AIP 参数到读卡器
             * 2.除没有返回数据，其他同方法：ClssManager.Pboc.setAidParamMC(CLSS_MC_AID_PARAM_MC) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadMCAidParam(CLSS_MC_AID_PARAM_MC mcAidParam)
            {
                RespCode code = new RespCode();
                // Sends the serialized CLSS_MC_AID_PARAM_MC unchanged as the payload.
                byte[] dataBuffer = mcAidParam.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_MC_AID_PARAM, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }

            /*
             *《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象)
             * 1.下载VISA  AIP 参数到读卡器
             * 2.除没有返回数据，其他同方法：ClssManager.Pboc.setAidParamVisa(CLSS_VISA_AID_PARAM) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadVisaAidParam(CLSS_VISA_AID_PARAM visaAidParam)
            {
                RespCode code = new RespCode();
                // Sends the serialized CLSS_VISA_AID_PARAM unchanged as the payload.
                byte[] dataBuffer = visaAidParam.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_VISA_AID_PARAM, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }

            /*
             *《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象)
             * 1.下载VISA  MC 终端参数到读卡器
             * 2.除没有返回数据，其他同方法：ClssManager.Pboc.setTermConfigMC(CLSS_TERM_CONFIG_MC) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void downloadMCTermConfig(CLSS_TERM_CONFIG_MC termConfigMC)
            {
                RespCode code = new RespCode();
                // Sends the serialized CLSS_TERM_CONFIG_MC unchanged as the payload.
                byte[] dataBuffer = termConfigMC.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_MC_TERM_CONFIG, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }

            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.删除所有CAPK数据
             * 2.除没有返回数据，其他同方法：ClssManager.Pboc.delAllCAPK() 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void deleteAllCAPK()
            {
                RespCode code = new RespCode();
                // An empty payload clears every key in a single command.
                byte[] dataBuffer = new byte[0];
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ALL_CAPK, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }


            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.删除指定的一个CAPK数据
             * 2.需要 ID 和 RID  两个参数
             * 3.除没有返回数据，其他同方法：ClssManager.Pboc.delCAPK(int, byte[]) 
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void deleteOneCAPK(int keyId, byte[] rid)
            {
                RespCode code = new RespCode();
                // Uses the delCAPK frame: the key id byte, then exactly 5 rid bytes. A rid shorter
                // than 5 bytes throws in Array.Copy.
                byte[] dataBuffer = new byte[6];
                dataBuffer[0] = (byte)keyId;
                Array.Copy(rid, 0, dataBuffer, 1, 5);

                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ONE_CAPK, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }

            }



            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.删除所有 EMV_APPLIST 列表
             * 2.除没有返回数据，其他同方法：ClssManager.Entry.delAllAidList()
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void deleteAllAID()
            {
                RespCode code = new RespCode();
                // An empty payload removes every AID entry at once.
                byte[] dataBuffer = new byte[0];
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ALL_AID, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /*
             * 《JALRERA MPOS2.0 API使用手册》 非接口部分：自定义POS成员对象/函数说明  (8.2.5. ClssManager.Integrate (非接触交易处理对象) 
             * 1.删除指定的一个 EMV_APPLIST 列表
             * 2.除没有返回数据，其他同方法：ClssManager.Entry. delAidList(byte[])
             * 3.可以先调用方法：ClssManager.Integrate.transInit(com.jalrera.mposapi.model.POSLOG) 初始化交易
             */
            public void deleteOneAID(byte[] aid)
            {
                RespCode code = new RespCode();
                // A length-prefixed AID, encoded as in Entry.delAidList.
                byte[] dataBuffer = new byte[1 + aid.Length];
                dataBuffer[0] = (byte)aid.Length;
                Array.Copy(aid, 0, dataBuffer, 1, aid.Length);
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ONE_AID, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Starts an integrated transaction using the caller's POSLOG. A zero uiTimeOut is
            /// replaced on that object before serializing, so the caller sees the change
            /// afterwards.
            /// </summary>
            public void transInit(POSLOG poslog)
            {
                RespCode code = new RespCode();
                if (poslog.uiTimeOut == 0)
                {
                    // Only a zero value is replaced. Any other value, however small, is sent as
                    // given.
                    poslog.uiTimeOut = 500;
                }
                byte[] dataBuffer = poslog.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRANS_INIT, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    // This is set only after the reader accepts the command. A zero timeout thus
                    // becomes 500 * 100 = 50000, and a timeout of 3 gives 300. A failed call
                    // throws and keeps the previous value.
                    cardPollingTimeout = poslog.uiTimeOut * 100;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            public void transCancel()
            {
                RespCode code = new RespCode();
                // An empty request; a non-zero code throws.
                byte[] dataBuffer = new byte[0];
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRANS_CANCEL, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Adds cardPollingTimeout to cfg.receiveTimeout for this one command only. The finally
            /// block restores the saved value on success, on EmvException and on transport
            /// exceptions alike. If transInit has never succeeded, cardPollingTimeout is 0 and the
            /// timeout is unchanged. On success the method returns reply byte 0, a value from 0 to
            /// 255.
            /// </summary>
            public int waitCardStatus()
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[0];
                int savedTimeout = cfg.receiveTimeout;
                try
                {
                    cfg.receiveTimeout += cardPollingTimeout;
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_WAIT_CARD_STATUS, dataBuffer, code, respBuffer);
                    if (code.code == 0)
                    {
                        return respBuffer[0];
                    }
                    throw new EmvException(code.code);
                }
                finally
                {
                    // Restoring here rather than after the call keeps an exception from leaving
                    // the raised timeout in place for later commands.
                    cfg.receiveTimeout = savedTimeout;
                }
            }

            /// <summary>
            /// A fresh SYS_PROC_INFO is serialized only to learn its byte size. On success exactly
            /// that many reply bytes are copied into the same array and parsed back, and any reply
            /// bytes beyond that size are ignored.
            /// </summary>
            public SYS_PROC_INFO transStart()
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[0];
                SYS_PROC_INFO procInfo = new SYS_PROC_INFO();
                byte[] infoBuffer = procInfo.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRANS_START, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    Array.Copy(respBuffer, 0, infoBuffer, 0, infoBuffer.Length);
                    procInfo.serialFromBuffer(infoBuffer);
                    return procInfo;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The script is framed by a 2-byte big-endian length: a 300-byte script gives 0x01,
            /// 0x2C. Only lengths up to 65535 fit in two bytes, and an empty script sends just two
            /// zero bytes. The reply is parsed into SYS_PROC_INFO the same way as in transStart.
            /// </summary>
            public SYS_PROC_INFO transWaveFinish(byte[] script)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[2 + script.Length];
                dataBuffer[0] = (byte)(script.Length / 256);
                dataBuffer[1] = (byte)(script.Length % 256);
                Array.Copy(script, 0, dataBuffer, 2, script.Length);
                SYS_PROC_INFO procInfo = new SYS_PROC_INFO();
                byte[] infoBuffer = procInfo.serialToBuffer();
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRASN_WAVE_FINISH, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    Array.Copy(respBuffer, 0, infoBuffer, 0, infoBuffer.Length);
                    procInfo.serialFromBuffer(infoBuffer);
                    return procInfo;
                }
                else
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// Packs each CLSS_TLV into a fixed 32-byte slot. Entry i starts at offset i * 32, so
            /// three entries give a 96-byte payload with the third at offset 64. Each
            /// serialToBuffer() result must be at least 32 bytes or Array.Copy throws, and bytes
            /// past 32 are dropped. An empty array sends an empty payload.
            /// </summary>
            public void setTLVData(CLSS_TLV[] clss_TLV)
            {
                int count = clss_TLV.Length;
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[count * 32];
                for (int i = 0; i < count; i++)
                {
                    Array.Copy(clss_TLV[i].serialToBuffer(), 0, dataBuffer, i * 32, 32);
                }
                try
                {
                    proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_SET_TLV, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code != 0)
                {
                    throw new EmvException(code.code);
                }
            }

            /// <summary>
            /// The request is seven bytes: the whole tag as 4 big-endian bytes, then type, the mode
            /// byte and keyIndex. Unlike Pboc.getTLVData, tags wider than two bytes are sent
            /// intact. Tag 0x1234 becomes 00 00 12 34. Reply handling matches Pboc.getTLVData:
            /// clear bytes on code 0, and parseCipherTLV otherwise, which gives null for codes it
            /// does not recognise.
            /// </summary>
            public DataModel.DataWithEncryptionMode getTLVData(int tag, byte type, DataModel.EncryptionMode mode, byte keyIndex)
            {
                RespCode code = new RespCode();
                byte[] dataBuffer = new byte[7];
                int recvLen = 0;
                dataBuffer[0] = (byte)(tag >> 24);
                dataBuffer[1] = (byte)(tag >> 16);
                dataBuffer[2] = (byte)(tag >> 8);
                dataBuffer[3] = (byte)(tag & 0xFF);
                dataBuffer[4] = type;
                dataBuffer[5] = encryptionModeToByte(mode);
                dataBuffer[6] = keyIndex;
                try
                {
                    recvLen = proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_GET_TLV, dataBuffer, code, respBuffer);
                }
                catch (Exception)
                {
                    throw;
                }

                if (code.code == 0)
                {
                    byte[] data = new byte[recvLen];
                    Array.Copy(respBuffer, 0, data, 0, recvLen);
                    return new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.CLEAR, data, null, null);
                }
                return parseCipherTLV(code.code, respBuffer);
            }
        } //end of class Integrate
    }
}
