/*
 * Sends smart-card reader commands through the shared Proto instance and turns the replies into
 * results. Each method packs the slot byte, plus any command data, into a parameter array and
 * passes a preallocated output buffer to proto.sendRecv. The buffer is read only when
 * respCode.code is 0; any other code becomes an IccException, and exceptions from sendRecv pass
 * through unchanged. iccIsoCommand serializes an APDU_SEND and parses the reply into an APDU_RESP.
 */
using System;
using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;


namespace com.jalrera.mposapi
{
    /// <summary>
    /// Icc操作相关类
    /// </summary>
    public class IccManager
    {
        /// <summary>
        /// 基座通道0
        /// </summary>
        public const byte ICC_SLOT_BIT_SLOT0 = 0x00;
        /// <summary>
        /// 基座通道1
        /// </summary>
        public const byte ICC_SLOT_BIT_SLOT1 = (1 << 0);
        /// <summary>
        /// 基座通道2
        /// </summary>
        public const byte ICC_SLOT_BIT_SLOT2 = (1 << 1);
        /// <summary>
        /// 基座通道3
        /// </summary>
        public const byte ICC_SLOT_BIT_SLOT3 = (1 << 0 | 1 << 1);
        /// <summary>
        /// 手持（放在射频头的卡座）
        /// </summary>
        public const byte ICC_SLOT_BIT_SLOT4 = (1 << 2);
        /// <summary>
        /// Slot numbers 0 to 7 fill bits 0-2, and the voltage, PPS, speed and protocol fields below
        /// use bits 3-4, 5, 6 and 7. Because the fields do not overlap, one value from each group
        /// can be OR-ed into a single slot byte, e.g. SLOT1 | 3V | PPS = 0x01 | 0x10 | 0x20 = 0x31.
        /// </summary>
        public const byte ICC_SLOT_BIT_SLOT5 = (1 << 0 | 1 << 2);
        public const byte ICC_SLOT_BIT_SLOT6 = (1 << 1 | 1 << 2);
        public const byte ICC_SLOT_BIT_SLOT7 = (1 << 0 | 1 << 1 | 1 << 2);

        /// <summary>
        /// Voltage field in bits 3-4, with the values 0x08, 0x10 or 0x18.
        /// </summary>
        public const byte ICC_SLOT_BIT_1_8V = (0x01 << 3);
        public const byte ICC_SLOT_BIT_3V = (0x02 << 3);
        public const byte ICC_SLOT_BIT_5V = (0x03 << 3);

        public const byte ICC_SLOT_BIT_NO_PPS = (0x00 << 5);
        public const byte ICC_SLOT_BIT_PPS = (0x01 << 5);

        public const byte ICC_SLOT_BIT_9600 = (0x00 << 6);
        public const byte ICC_SLOT_BIT_38400 = (0x01 << 6);

        public const byte ICC_SLOT_BIT_EMV = (0x00 << 7);
        public const byte ICC_SLOT_BIT_ISO7816_3 = (0x01 << 7);


        private Proto proto;

        /// <summary>
        /// 构造器
        /// </summary>
        public IccManager()
            : base() {
            this.proto = Proto.getInstance();
        }

        /// <summary>
        /// 初始化指定卡座的卡
        /// </summary>
        /// <param name="slot">卡座号</param>
        /// <returns>ATR数据</returns>
        public byte[] iccInit(byte slot) {
            RespCode respCode = new RespCode();
            byte[] param = { slot};
            // One length byte followed by room for up to 32 ATR bytes.
            byte[] buff = new byte[32 + 1];

            try {
                proto.sendRecv(Cmd.CmdType.ICC_INIT, param, respCode, buff);
            } catch {
                throw;
            }

            if (respCode.code == 0) {
                // buff[0] holds the ATR length, so when buff[0] = 11 the ATR is copied from
                // buff[1] through buff[11].
                byte[] atr=new byte[buff[0]];
                System.Array.Copy(buff,1,atr,0,buff[0]);
                return atr;
            } else {
                throw new IccException(respCode.code);
            }
        }

        /// <summary>
        /// 关闭某通道的卡
        /// </summary>
        public void iccClose(byte slot) {
            RespCode respCode = new RespCode();
            byte[] param = { slot };

	        try {
	            // No reply data is expected, so an empty output buffer is passed.
	            proto.sendRecv(Cmd.CmdType.ICC_CLOSE, param, respCode, new byte[0]);
	        } catch  {
	            throw;
	        }

	        if (respCode.code == 0) {
	            ;// ok
	        } else {
                throw new IccException(respCode.code);
		}
	    }

        /// <summary>
        /// Sends the slot and the autoresp byte as a two-byte parameter and expects no reply data.
        /// </summary>
        public void iccAutoResp(byte slot, byte autoresp) {
	        RespCode respCode = new RespCode();
            byte[] param = { slot, autoresp };
	        try {
	            proto.sendRecv(Cmd.CmdType.ICC_AUTO_RESP, param, respCode, new byte[0]);
	        } catch {
	            throw;
	        }
	    
	        if (respCode.code == 0) {
	            ; // ok
	        } else {
                throw new IccException(respCode.code);
            }
	    }


        /// <summary>
        /// 通过iso7816-4指令与指定卡座插入的卡进行一次数据交换
        /// </summary>
        /// <param name="slot">卡座号</param>
        /// <param name="ApduSend">APDU_SEND指令</param>
        /// <returns>APDU_RESP对象</returns>
        public APDU_RESP iccIsoCommand(byte slot, APDU_SEND ApduSend) {
            APDU_RESP ApduResp = new APDU_RESP();
            RespCode respCode = new RespCode();
            byte[] bb = ApduSend.serialToBuffer();
            // Parameter layout: the slot byte first, then the serialized APDU_SEND.
            byte[] param = new byte[1 + bb.Length];
            param[0] = slot;
	        System.Array.Copy(bb,0,param,1,bb.Length);
	    
            // The output buffer takes its size from a fresh APDU_RESP's serialized form, and
            // serialFromBuffer parses it back later, so the reply has to fit that layout.
            byte[] outBuf = ApduResp.serialToBuffer();

	        try {
                proto.sendRecv(Cmd.CmdType.ICC_ISOCOMMAND, param, respCode, outBuf);
	        } catch {
	            throw;
	        }

            if (respCode.code == 0) {
                ApduResp.serialFromBuffer(outBuf);
                return ApduResp;
            } else {
                throw new IccException(respCode.code);
            }
	    }

        /// <summary>
        /// 检测在卡座是否插入了卡片
        /// </summary>
        /// <param name="slot">卡座号</param>
        /// <returns>是否插入了卡片</returns>
        public bool iccDetect(byte slot) {
            RespCode respCode = new RespCode();
            byte[] param = { slot };
            // The reply is a single status byte.
            byte[] outBuf = new byte[1];

            try {
                proto.sendRecv(Cmd.CmdType.ICC_DETECT, param, respCode, outBuf);
            } catch  {
                throw;
            }

            if (respCode.code == 0) {
                // 0x00 means a card is present; any other value means there is none.
                if(outBuf[0] == 0x00) {
		   	        return true; // 插卡 exist
		        } else {
		 	        return false; // 无卡 non exist
		        }
            }else {
                throw new IccException(respCode.code);
            }	
	    }
    }
}
