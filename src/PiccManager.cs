/*
 * Drives the contactless card reader through the shared Proto instance. Each public method packs
 * its arguments into a byte array and makes one proto.sendRecv call with a single command type. A
 * status of 0 in r.code is success, and most other statuses are raised as a PiccException.
 * piccSetup moves a PICC_PARA through its 128-byte serial form in either direction. piccDetect
 * unpacks the reply into a PiccCardInfo. The constants supply the byte values callers pass as
 * detect, remove and LED arguments.
 */
using System;
using com.jalrera.mposapi.model;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
    public class PiccManager{
        public PiccManager(){
            // Every command goes through the instance returned by Proto.getInstance; the manager
            // opens nothing of its own.
            proto = Proto.getInstance();
        }
        
        public void piccOpen(){
            RespCode r = new RespCode();
            try{
                proto.sendRecv(Cmd.CmdType.PICC_OPEN, new byte[0], r, new byte[0]);
            }catch(Exception){
                throw;
            }
			if (r.code == 0){
				return; //if success
			} else {
                throw new PiccException(r.code);
			}
        }
        
        /// <summary>
        /// A null picc_para is replaced by a default instance, so a read needs no prepared object.
        /// Mode 'w' or 'W' sends the parameters. Any other mode sends only the mode byte and
        /// reserves room for a reply, which is parsed back only for 'r' or 'R'.
        /// </summary>
        public PICC_PARA piccSetup(byte mode, PICC_PARA picc_para)
        {
            RespCode r = new RespCode();
            if (picc_para == null)
            {
                picc_para = new PICC_PARA();
            }
            byte[] data = picc_para.serialToBuffer();
            byte[] sendData = null;
            byte[] recvData = null;

            if ((char)mode == 'w' || (char)mode == 'W')
            {
                // Write frame: mode byte, two-byte big-endian length, then the parameters. With
                // the 128-byte PICC_PARA block the length bytes are 0 and 128.
                sendData = new byte[1 + 2 + data.Length];
                sendData[1] = (byte)(data.Length / 256);
                sendData[2] = (byte)(data.Length % 256);
                Array.Copy(data, 0, sendData, 3, data.Length);
                recvData = new byte[0];
            }
            else
            {
                sendData = new byte[1];
                // The reply holds two leading bytes before the parameter block, which is why the
                // copy below starts at offset 2.
                recvData = new byte[2 + data.Length];
            }
            sendData[0] = mode;
            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_SETUP, sendData, r, recvData);
            }
            catch (Exception)
            {
                throw;
            }
            if (r.code == 0)
            {
                if (((char)mode == 'r' || (char)mode == 'R'))
                {
                    byte[] dt = new byte[data.Length];
                    Array.Copy(recvData, 2, dt, 0, data.Length);
                    picc_para.serialFromBuffer(dt);
                    return picc_para;
                }
                else
                {
                    // For a write, or a mode other than r/R, the object passed in (or the default
                    // one) is returned unchanged.
                    return picc_para;
                }
            }
            else
            {
                throw new PiccException(r.code);
            }
        }
        
        public PiccCardInfo piccDetect(byte Mode){
            RespCode r = new RespCode();
            byte[] t = new byte[1];
            t[0] = Mode;
            // Fixed 1024-byte reply buffer; the recvlen returned by sendRecv sets how many bytes
            // go into Other.
            byte[] recvData = new byte[1024];
            PiccCardInfo info = new PiccCardInfo();
            try
            {
                int recvlen = proto.sendRecv(Cmd.CmdType.PICC_DETECT, t, r, recvData);
                if (r.code == 0)
                {
                    info.CardType = recvData[0];
                    // Reply layout: byte 0 is the card type, byte 1 the serial length n, then n
                    // serial bytes, the CID and the remaining bytes. The copy includes the length
                    // byte, so SerialInfo[0] is n. For n = 4, SerialInfo gets bytes 1 to 5, CID is
                    // byte 6, and Other receives bytes 7 up to recvlen.
                    Array.Copy(recvData, 1, info.SerialInfo, 0, 1 + recvData[1]); //SerialNo Len
                    info.CID = recvData[2 + recvData[1]]; //Start of OtherInfo
                    Array.Copy(recvData, 2 + recvData[1] + 1, info.Other, 0, recvlen - (2 + recvData[1] + 1));//SerialNo Len
                    return info;
                }
                else if (r.code == 3)
                {
                    //card collision. move on.
                    return info;
                }
                else
                {
                    throw new PiccException(r.code);
                }
            }
            catch(Exception){
                throw;
            }
        }
        
        public APDU_RESP piccIsoCommand(byte cid, APDU_SEND ApduSend){
            APDU_RESP resp = new APDU_RESP();
            RespCode r = new RespCode();
            // Send frame: the CID byte followed by the serialized APDU_SEND.
            byte[] SendData = ApduSend.serialToBuffer();
            byte[] tSendData = new byte[1 + SendData.Length];
                    
            tSendData[0] = cid;
            Array.Copy(SendData, 0, tSendData, 1, SendData.Length);          
            // The reply buffer takes the length of a freshly serialized APDU_RESP, so the device
            // reply lands in a buffer shaped like the response object and is deserialized back
            // into it.
            byte[] recvData = resp.serialToBuffer();
            
            try{
                proto.sendRecv(Cmd.CmdType.PICC_ISOCOMMAND, tSendData, r, recvData);
            }catch(Exception){
                throw;
            }
            if (r.code == 0) // OK
            {
                resp.serialFromBuffer(recvData);
                return resp;
            }
            else
            {
                throw new PiccException(r.code);
            }
        }
        
        /// <summary>
        /// Sends mode and CID, with mode being one of the PICC_REMOVE_MODE_* letters. Status 0
        /// returns true, status 6 returns false, and any other status throws.
        /// </summary>
        public bool piccRemove(byte mode,byte cid)
        {
            RespCode r = new RespCode();
            byte[] data = new byte[2];
            data[0] = mode;
            data[1] = cid;
            try{
                proto.sendRecv(Cmd.CmdType.PICC_REMOVE, data, r, new byte[0]);
            }catch(Exception){
                throw;
            }
            
            if(r.code == 0)
            {
                return true;
            }else if(r.code == 6){//card still exist
                return false;
            }
            else
            {
                throw new PiccException(r.code);
            }
            
        }
        
        public void piccClose(){
            RespCode r = new RespCode();
			try{
                proto.sendRecv(Cmd.CmdType.PICC_CLOSE, new byte[0], r, new byte[0]);
			}catch(Exception){
				throw;
			}
            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PiccException(r.code);
            }
        }
        
        /// <summary>
        /// The LED selector and on/off byte are sent as given.
        /// </summary>
        public void piccLight(byte ucLedIndex,byte ucOnOff){
            RespCode r = new RespCode();
            byte[] sendData = new byte[2];
			sendData[0] = ucLedIndex;
			sendData[1] = ucOnOff;

			try{
                proto.sendRecv(Cmd.CmdType.PICC_LIGHT , sendData, r, new byte[0]);
			}catch(Exception){
				throw;
			}
            if (r.code == 0)
            {
                return; //OK
            }
            else
            {
                throw new PiccException(r.code);
            }
        }
        
        /// <summary>
        /// Holder for one detect result. piccDetect copies into the preallocated 11-byte SerialInfo
        /// and 300-byte Other arrays rather than replacing them.
        /// </summary>
        public class PiccCardInfo{
            /// <summary>
            /// Only the first byte of CardType and CID is kept; SerialNo and Other are stored as
            /// the given array references.
            /// </summary>
            public PiccCardInfo(byte[] CardType, byte[] SerialNo, byte[] CID, byte[] Other){
                this.CardType = CardType[0];
                this.SerialInfo = SerialNo;
                this.CID = CID[0];
                this.Other = Other;
            }
            public PiccCardInfo(){
            }
            public byte CardType;
            public byte[] SerialInfo = new byte[11];   
            public byte CID;
            public byte[] Other = new byte[300];
            
        }
    
        /// <summary>
        /// Each LED constant is a distinct bit value.
        /// </summary>
        public const byte PICC_LIGHT_RED    = 1;
        public const byte PICC_LIGHT_GREEN  = 2;
        public const byte PICC_LIGHT_YELLOW = 4;
        public const byte PICC_LIGHT_BLUE   = 8;
        
        public const byte PICC_DETECT_MODE_ISO14443 = 0;
        public const byte PICC_DETECT_MODE_EMV      = 1;
        public const byte PICC_DETECT_MODE_TYPE_A_ONLY = (byte)'A';
        public const byte PICC_DETECT_MODE_TYPE_B_ONLY = (byte)'B';
        public const byte PICC_DETECT_MODE_TYPE_M1_ONLY = (byte)'M';
        
        /// <summary>
        /// Card type letters have the same values as the matching type-only detect modes.
        /// </summary>
        public const byte PICC_CARD_TYPE_A = (byte)'A';
        public const byte PICC_CARD_TYPE_B = (byte)'B';
        public const byte PICC_CARD_TYPE_M = (byte)'M';
        
        public const byte PICC_REMOVE_MODE_HALT = (byte)'H';
        public const byte PICC_REMOVE_MODE_REMOVE = (byte)'R';
        public const byte PICC_REMOVE_MODE_EMV = (byte)'E';
        
        public const byte PICC_M1_OPERATE_INC_VALUE = (byte)'+';
        public const byte PICC_M1_OPERATE_DEC_VALUE = (byte)'-';
        public const byte PICC_M1_OPERATE_BACKUP    = (byte)'>';
        
        /// <summary>
        /// Set once in the constructor and used by every command method.
        /// </summary>
        Proto proto = null;
    }
}
