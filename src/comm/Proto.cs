using System;
using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi.comm {
    public class Proto {
        /// <summary>
        /// Steps of reading one reply frame in processResponse: header, then data, then LRC.
        /// </summary>
        private enum RecvRespState {
            STATE_INITIAL,
            STATE_LEN_RECVED,
            STATE_DATA_RECVED,
            STATE_LRC_RECVED
        };
        /// <summary>
        /// Attempts allowed per frame, both for sending in sendCmdWaitAck and for reading in
        /// processResponse.
        /// </summary>
        private const int TRIES = 3;
        private const byte STX = 0x02;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CMD = 0x90;
        private const byte CMD_PASSIVE = 0xB0;
	    /// <summary>
	    /// Milliseconds added to receiveTimeout while holder password entry runs; onVerifyPinOk
	    /// takes them back.
	    /// </summary>
	    private const int ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD = 60000;
        private Comm comm;

        private static Proto proto;
        /// <summary>
        /// Receives passive callbacks. When it is null, each case uses a fixed default result such
        /// as EMV_USER_CANCEL or -1 instead.
        /// </summary>
        public  EmvCallbackHandler emvCallbackHandler;
        private ConfigManager cfg;

        private Proto()
        {
            comm = Comm.getInstance();
            emvCallbackHandler = null;
            cfg = ConfigManager.getInstance();
        }

        /// <summary>
        /// Creates the shared instance on first use and returns the same one afterward.
        /// </summary>
        public static Proto getInstance() {
            if (proto == null) {
                proto = new Proto();
            }
            return proto;
        }

        /// <summary>
        /// XOR of len bytes starting at offset. Example: 0x90, 0x01, 0x00, 0x00 give 0x91.
        /// </summary>
        private byte lrc(byte[] data, int offset, int len) {
            byte lrc = 0;

            for (int i = 0; i < len; i++) {
                lrc ^= data[offset + i];
            }

            return lrc;
        }

        /// <summary>
        /// Builds a frame of data.Length + 6 bytes. The LRC covers indexes 1 through data.Length +
        /// 4, which are the type, code, length and data. Example: 300 data bytes give length bytes
        /// 1 and 44.
        /// </summary>
        private void sendCmd(Cmd.CmdType cmd, byte[] data) {
            byte c = Cmd.getCmdCode(cmd);
            byte[] b = new byte[data.Length + 6];

            b[0] = STX;
            // Codes that Cmd marks as passive, such as the replies sent from processPassiveCmd,
            // are typed CMD_PASSIVE.
            if (Cmd.isCmdPassive(c)) {
                b[1] = CMD_PASSIVE;
            } else {
                b[1] = CMD;
            }
            b[2] = Cmd.getCmdCode(cmd);
            b[3] = (byte)(data.Length / 256);
            b[4] = (byte)(data.Length % 256);
            Array.Copy(data, 0, b, 5, data.Length);
            b[data.Length + 5] = lrc(b, 1, data.Length + 4);

			try {
				comm.send(b);
			} catch {
				throw;
			}
        }

        /// <summary>
        /// Decodes a passive request from resp, calls the matching handler and sends back a payload
        /// whose first four bytes hold the result. data starts as four bytes and is replaced when a
        /// case appends fields.
        /// </summary>
        private void processPassiveCmd(Cmd.CmdType cmd, byte[] resp) {
	        int iRet = 0;
	        byte[] data = new byte[4];

	        switch (cmd) {
		        case Cmd.CmdType.EMV_CALLBACK_WAIT_APP_SEL:
		        {
			        int tryCnt = resp[0];
			        int appNum = resp[1];
			        // Record size is the length of an empty record's serialized form. Records
			        // follow the two count bytes back to back.
			        int datalen = (new EMV_APPLIST()).serialToBuffer().Length;
			        EMV_APPLIST[] apps = new EMV_APPLIST[appNum];
			        for(int i = 0; i < appNum; i++)
			        {
				        apps[i] = new EMV_APPLIST();
				        apps[i].serialFromBuffer(resp, 2 + i * datalen);
			        }
			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onWaitAppSel(tryCnt, appNum, apps);
			        } else {
				        iRet = EmvManager.EMV_USER_CANCEL;
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_CAND_APP_SEL:
		        {
			        int tryCnt = resp[0];
			        int appNum = resp[1];
			        int datalen = (new EMV_CANDLIST()).serialToBuffer().Length;
			        EMV_CANDLIST[] apps = new EMV_CANDLIST[appNum];
			        for(int i = 0; i < appNum; i++)
			        {
				        apps[i] = new EMV_CANDLIST();
				        apps[i].serialFromBuffer(resp, 2 + i * datalen);
			        }
			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onCandAppSel(tryCnt, appNum, apps);
			        } else {
				        iRet = EmvManager.EMV_USER_CANCEL;
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_INPUT_AMOUNT:
		        {
			        // Byte 0 equal to 1 asks for a second amount; only then is amts[1] preset to
			        // an empty string.
			        bool hasChipOffAmt = resp[0] == 1;
			        string[] amts = new string[2];
			        if(hasChipOffAmt)
			        {
				        amts[1] = "";
			        }
			        if(emvCallbackHandler != null)
			        {
				        iRet = emvCallbackHandler.onInputAmount(amts);
			        } else {
				        iRet = EmvManager.EMV_USER_CANCEL;
			        }
			        // On success the reply is 8 bytes (result and amount), or 12 bytes with the
			        // second amount. Amounts are parsed as decimal strings and sent big-endian;
			        // for example, "1500" gives 00 00 05 DC.
			        if(iRet == 0)
			        {
				        int amt; int chipOffAmt;

				        if (hasChipOffAmt) {
					        chipOffAmt = 0;
					        data = new byte[12];
					        if(amts[1] != null)
						        chipOffAmt = Convert.ToInt32(amts[1]);
					        data[8] = (byte)(chipOffAmt >> 24);
					        data[9] = (byte)(chipOffAmt >> 16);
					        data[10] = (byte)(chipOffAmt >> 8);
					        data[11] = (byte)(chipOffAmt);
				        } else {
					        data = new byte[8];
				        }
				        amt = 0;
				        // A null first amount is sent as 0.
				        if(amts[0] != null)
					        amt = Convert.ToInt32(amts[0]);
				        data[4] = (byte)(amt >> 24);
				        data[5] = (byte)(amt >> 16);
				        data[6] = (byte)(amt >> 8);
				        data[7] = (byte)(amt);
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_GET_HOLDER_PWD:
		        {
			        int flag  = resp[0];
			        int lefttime = 0;
			        int entrytimes = 0;
			        int status = 0;
			        // Only flag 2 carries the three extra bytes, which are passed to the handler
			        // as tryFlag, remainCnt and pinStatus.
			        if(flag == 2){
				        lefttime = resp[1];
				        entrytimes = resp[2];
				        status = resp[3];
				        if(lefttime == 0 && status == 0){
					        // The extension lasts at most until sendRecv's finally restores the
					        // timeout it saved.
					        cfg.receiveTimeout += ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD;
				        }
			        }

			        if(emvCallbackHandler != null){
				        iRet = emvCallbackHandler.onGetHolderPwd(flag, lefttime, entrytimes, status);
			        }else{
				        iRet = EmvManager.EMV_USER_CANCEL;
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_REFER_PROC:
		        {
			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onReferProc();
			        } else {
				        iRet = EmvManager.EMV_REFER_DENIAL;
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_ONLINE_PROC:
		        {
			        // Fixed buffers for the handler to fill: a 2-byte response code, a block led
			        // by a one-byte length, and two blocks each led by a four-byte big-endian
			        // length.
			        byte[] respCode = new byte[2];
			        byte[] IAD = new byte[10];
			        byte[] script1 = new byte[20];
			        byte[] script2 = new byte[304];

			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onOnlineProc(respCode, IAD, script1, script2);
			        } else {
				        iRet = EmvManager.EMV_ONLINE_DENIAL;
			        }
			        if (iRet == 0) {
				        int datalen1 = IAD[0];
				        int datalen2 = (script1[0] << 24) + (script1[1] << 16) + (script1[2] << 8) + script1[3];
				        int datalen3 = (script2[0] << 24) + (script2[1] << 16) + (script2[2] << 8) + script2[3];


				        // Reply layout: result (4), response code (2), the first block with its
				        // length byte, then each script with its length. Example: lengths 8, 0 and
				        // 10 give 7 + 8 + 4 + 0 + 4 + 10 = 33 bytes.
				        data = new byte[7 + datalen1 + 4 + datalen2 + 4 + datalen3];
				        Array.Copy(respCode, 0, data, 4, 2);
				        Array.Copy(IAD, 0, data, 6, 1 + datalen1);
				        Array.Copy(script1, 0, data, 7 + datalen1, 4 + datalen2);
				        Array.Copy(script2, 0, data, 7 + datalen1 + 4 + datalen2, 4 + datalen3);
			        } else {
				        // On failure the reply is 15 bytes, zero apart from the result.
				        data = new byte[15];
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_ADVICE_PROC:
		        {
			        if (emvCallbackHandler != null) {
				        emvCallbackHandler.onAdviceProc();
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_VERIFY_PIN_OK:
		        {
			        if (emvCallbackHandler != null) {
				        emvCallbackHandler.onVerifyPinOk();
				        // Subtracts the extension only when a handler exists and the timeout is
				        // larger than it, so the result stays above zero.
				        if(cfg.receiveTimeout > ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD){
					        cfg.receiveTimeout -= ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD;
				        }
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_UNKNOWN_TLV_DATA:
		        {
			        // The tag is two big-endian bytes and the length four. The handler fills a
			        // zeroed buffer of that length, which follows the result on success.
			        short tag = (short)((resp[0] << 8) | (resp[1] & 0xff));
			        int len = (resp[2] << 24) | (resp[3] << 16) | (resp[4] << 8) | (resp[5] & 0xff);
			        byte[] value = new byte[len];
			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onUnknownTLVData(tag, len, value);
			        } else {
				        iRet = EmvManager.EMV_UNKNOWN_TAG_VALUE_IGNORED;
			        }
			        if(iRet == 0){
				        data = new byte[4+len];
				        Array.Copy(value, 0, data, 4, len);
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_CERT_VERIFY:
		        {
			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onCertVerify();
			        } else {
				        // Without a handler, this and onSetParam answer -1.
				        iRet = (-1);
			        }
			        break;
		        }
		        case Cmd.CmdType.EMV_CALLBACK_SET_PARAM:
		        {
			        if (emvCallbackHandler != null) {
				        iRet = emvCallbackHandler.onSetParam();
			        } else {
				        iRet = (-1);
			        }
			        break;
		        }
		        default:
			        // The exception leaves sendRecv, which closes the link.
			        throw new System.ApplicationException("Invalid passive cmd: " + cmd + "!");
	        }
	        // The result goes out big-endian under the same command code; for example, -1 becomes
	        // FF FF FF FF.
	        data[0] = (byte)(iRet >> 24);
	        data[1] = (byte)(iRet >> 16);
	        data[2] = (byte)(iRet >> 8);
	        data[3] = (byte)(iRet);
	        sendCmdWaitAck(cmd, data);
        }

        //format: STX(1) CMD(1) CMD_CODE(1) DATA_LEN(2) DATA(DATA_LEN) LRC(1)
        private int processResponse(Cmd.CmdType cmd, RespCode respCode, byte[] resp) {
            // Reads one frame into resp, with up to TRIES attempts. It sends NAK after a failed
            // attempt and ACK after success, and returns the payload length, which for CMD frames
            // excludes the 4-byte result code.
            byte[] rBuf = new byte[resp.Length+10];//data(resp.length) + respCode(4) + cmdCode(1) + cmd(1) + STX(1) + respDataLen(2) + lrc(1)
            int i;
            int dataLen = 0;
            int tries = TRIES;
            byte[] nak = null;
            byte rLrc;

            // Each attempt restarts from the header, so a bad frame is read again in full.
            while (tries-- > 0) {
                dataLen = 0;

                try {
                    RecvRespState state = RecvRespState.STATE_INITIAL;

                    do {
                        switch (state) {
                            case RecvRespState.STATE_INITIAL:
                                i = comm.recv(rBuf, 0, 5);
                                if (i != 5) // STX + CMD + CMD_CODE + dataLen(2)
                                {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA));
                                }

                                if (rBuf[0] != STX)
                                {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT));
                                }

                                // CMD replies must echo the requested code; CMD_PASSIVE frames may
                                // carry any callback code.
                                if (rBuf[1] == CMD) {
                                    if (rBuf[2] != Cmd.getCmdCode(cmd)) {
                                        throw (new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT));
                                    }
                                } else if (rBuf[1] == CMD_PASSIVE) {
                                } else {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT));
                                }

                                // Big-endian length. Example: bytes 0x01 0x04 give 260.
                                dataLen = (rBuf[3] << 8) + (rBuf[4] & 0xff);
                                state = RecvRespState.STATE_LEN_RECVED;
                                break;
                            case RecvRespState.STATE_LEN_RECVED:
                                // A CMD reply needs at least the 4-byte result code.
                                if (rBuf[1] == CMD && dataLen < 4) //at least respCode
                                {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA));
                                }

                                i = comm.recv(rBuf, 5, dataLen);
                                if (i != dataLen)
                                {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA));
                                }

                                state = RecvRespState.STATE_DATA_RECVED;
                                break;
                            case RecvRespState.STATE_DATA_RECVED:
                                i = comm.recv(rBuf, 5 + dataLen, 1);
                                if (i != 1)
                                {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA));
                                }

                                // Recomputed over the same span that sendCmd covers: type, code,
                                // length and data.
                                rLrc = lrc(rBuf, 1, 4 + dataLen);
                                if (rBuf[5+dataLen] != rLrc)
                                {
                                    throw (new ProtoException(ProtoException.PROTO_ERR_CHKSUM));
                                }

                                if (rBuf[1] == CMD) {
                                    // The first four data bytes form the big-endian result; the
                                    // remaining bytes go to resp.
                                    respCode.setCode((rBuf[5] << 24) | (rBuf[6] << 16) | (rBuf[7] << 8) | (rBuf[8] & 0xff));
                                    Array.Copy(rBuf, 9, resp, 0, dataLen - 4);
                                } else {
                                    Array.Copy(rBuf, 5, resp, 0, dataLen);
                                }

                                // sendRecv reads these to tell callback requests from the final
                                // reply.
                                respCode.cmd = rBuf[1];
                                respCode.subCmd = rBuf[2];

                                state = RecvRespState.STATE_LRC_RECVED;
                                break;
                            default:
                                throw (new System.ApplicationException("Invalid state, check you code!"));
                        }
                    } while (state != RecvRespState.STATE_LRC_RECVED);
                    break;
                } catch {
                    // Any error, whether short read, bad format or checksum, resets the link and
                    // sends NAK. After the third failure the link is closed and the error
                    // rethrown.
                    if (tries != 0) {
                        nak = new byte[1];
                        nak[0] = NAK;
                        comm.reset();
                        comm.send(nak);
                    } else {
                        comm.close();
                        throw;
                    }
                }
            }
            byte[] ack = new byte[1];
            ack[0] = ACK;
            comm.send(ack);

            // The length is trimmed the same way as the copy into resp.
            if (rBuf[1] == CMD) {
                return (dataLen - 4);
            } else {
                return (dataLen);
            }
        }

        /// <summary>
        /// Sends the frame and expects one byte back. A NAK causes a resend, up to TRIES sends in
        /// all; any other byte, a missing byte or a final NAK closes the link and throws.
        /// </summary>
        private void sendCmdWaitAck(Cmd.CmdType cmd, byte[] req) {
            comm.reset(); //some garbage may exist before recv()
            int i;
            int tries = TRIES;
            byte[] ack = new byte[1];

            while (tries-- > 0) {
                try {
                    sendCmd(cmd, req);
                    i = comm.recv(ack, 0, 1);
                    if (i == 1) {
                        if (ack[0] != NAK) {
                            if (ack[0] != ACK) {
                                throw (new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT));
                            }
                            return;
                        } else {
                            if (tries > 0) {
                                continue;
                            } else {
                                throw (new ProtoException(ProtoException.PROTO_ERR_NAKED));
                            }
                        }
                    } else {
                        throw (new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA));
                    }
                } catch {
                    comm.close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Connects and sends the request with a 2000 ms receive timeout for the ACK, then restores
        /// the caller's timeout. It then reads frames, answering callbacks, until the reply with
        /// the requested code arrives, and returns its payload length. On any error it closes the
        /// link and rethrows.
        /// </summary>
        public int sendRecv(Cmd.CmdType cmd, byte[] req, RespCode respCode, byte[] resp) {
	        int receiveTimeout = cfg.receiveTimeout;
			try {
				comm.connect();
			} catch {
				throw;
			}

			try {
				cfg.receiveTimeout = 2000;

				sendCmdWaitAck(cmd, req);

				cfg.receiveTimeout = receiveTimeout;

				int dataLen = 0;
				// 0xFF forces at least one read unless the requested code is itself 0xFF.
				respCode.subCmd = (0xFF);
				while(respCode.subCmd != Cmd.getCmdCode(cmd)) {
					dataLen = processResponse(cmd, respCode, resp);
					// Callback payloads arrive in the caller's resp buffer and are answered before
					// the next frame is read; the final reply overwrites them.
					if(respCode.cmd == CMD_PASSIVE)
						processPassiveCmd(Cmd.getCmdType(respCode.subCmd), resp);
				}
				return dataLen;

			} catch {
				comm.close();
				throw;
			} finally {
				// Also undoes any timeout change made by the password-entry callbacks.
				cfg.receiveTimeout = receiveTimeout;
			}
        }
    }
}
