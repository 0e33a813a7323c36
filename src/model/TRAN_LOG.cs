/*
 * Holds one transaction record as fixed-size byte arrays and numeric fields, flattens it to a byte
 * layout and reads it back; SYS_PROC_INFO embeds this layout in its own. serialToBuffer writes a
 * 133-byte fixed header, the two currency serializations, an 80-byte block of status and EMV
 * fields, the whole sIccData array, three 4-byte big-endian ints and the merchant and terminal
 * IDs. serialFromBuffer mirrors those offsets. The variable parts take their lengths from the
 * object's current state, so writer and reader must agree on CURRENCY_CONFIG's layout and on
 * sIccData's length.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class TRAN_LOG
    {
        public byte ucTranType;             /* 交易类型 */
        public byte ucOrgTranType;          /* 原交易类型为做离线／预授权／脱机退货／PIN@HOST而存 */

        /**** Common, Online and Offline ****/
        public byte[] szPan;                        /* 主帐号 PAN, 字符串结尾 */
        public byte[] szExpDate;                    /* 卡有效期 YYMM, 字符串结尾 */
        public byte[] szAmount;                     /* 授权金额 */
        public byte[] szTipAmount;                  /* 小费 */
        public byte[] szOrgAmount;                  /* 原始交易金额 */
        public byte[] szDateTime;
        public byte[] szAuthCode;                   /* 授权码, null 结尾 */
        public byte[] szRspCode;                    /* 响应 ASCII, null 结尾 */
        public byte[] szRRN;                        /* Retrieval Reference number, null 结尾 */
        public byte[] szHolderName;                 /* 持卡人姓名 */

        public CURRENCY_CONFIG stTranCurrency;          /* 交易货币，格式及显示 */
        public CURRENCY_CONFIG stHolderCurrency;        /* 持卡人账户 */

        public short uiStatus; /* 交易状态，状态码 */
        public short uiEntryMode; /* 输入模式 */

        /**** EMV Data ****/
        public byte[] szAppLabel;
        public byte bPanSeqOK;
        public byte ucPanSeqNo;
        public byte ucAidLen;

        public byte[] sAppCrypto;           /* AC */
        public byte[] sTVR;
        public byte[] sTSI;
        public byte[] sATC;

        public short uiIccDataLen;
        public byte[] sAID;
        public byte[] szAppPreferName;

        /* IC卡数据域55域 */
        public byte[] sIccData;

        /* Terminal and host message related */
        public int ulInvoiceNo;                   /* 传票号Invoice( Transaction ) number, binary */
        public int ulSTAN;                        /* 系统跟踪号System Trace Audit Number, binary */
        public int ulOrgSTAN;                     /* Original STAN used when adjusting TIP or doing VOID, binary */
        public byte[] uMerchantID;                /* 商户号, ASCIIZ串 */
        public byte[] uPosTID;                    /* 终端号, ASCIIZ串 */

        /// <summary>
        /// Each size equals the fixed copy length used for that field in both methods. The
        /// exception is sIccData, whose current Length is used directly, so resizing it changes the
        /// layout.
        /// </summary>
        public TRAN_LOG()
        {
            szPan = new byte[20];
            szExpDate = new byte[5];
            szAmount = new byte[13];
            szTipAmount = new byte[13];
            szOrgAmount = new byte[13];
            szDateTime = new byte[16];
            szAuthCode = new byte[7];
            szRspCode = new byte[3];
            szRRN = new byte[14];
            szHolderName = new byte[27];
            stTranCurrency = new CURRENCY_CONFIG();
            stHolderCurrency = new CURRENCY_CONFIG();
            szAppLabel = new byte[17];
            sAppCrypto = new byte[8];
            sTVR = new byte[6];
            sTSI = new byte[3];
            sATC = new byte[3];
            sAID = new byte[17];
            szAppPreferName = new byte[17];
            sIccData = new byte[260];
            uMerchantID = new byte[16];
            uPosTID = new byte[9];
        }

        public byte[] serialToBuffer()
        {
            // The currencies are serialized first because their lengths T and H set every later
            // offset; below, B stands for 133+T+H.
            byte[] tranCur=stTranCurrency.serialToBuffer();
            byte[] holderCur = stHolderCurrency.serialToBuffer();
            // 133 header bytes, plus T and H, plus the 80-byte block, plus sIccData.Length, plus
            // 12 for three ints, plus 16 and 9 for the IDs. With T=H=10 and the default 260-byte
            // sIccData this is 530 bytes.
            byte[] buffer = new byte[133+ tranCur.Length+ holderCur.Length + 80+ sIccData.Length
                         + 4*3+16+9];
            
            buffer[0] = ucTranType;
            buffer[1] = ucOrgTranType;

            Array.Copy(szPan, 0, buffer, 2, 20);
            Array.Copy(szExpDate, 0, buffer, 22, 5);
            Array.Copy(szAmount, 0, buffer, 27, 13);
            Array.Copy(szTipAmount, 0, buffer, 40, 13);
	        Array.Copy(szOrgAmount, 0, buffer, 53, 13);
            Array.Copy(szDateTime, 0, buffer, 66, 16);
            Array.Copy(szAuthCode, 0, buffer, 82, 7);
            Array.Copy(szRspCode, 0, buffer, 89, 3);
            Array.Copy(szRRN, 0, buffer, 92, 14);
            Array.Copy(szHolderName, 0, buffer, 106, 27);
            // holderCur follows tranCur directly, so a change in either currency's serialized size
            // shifts everything after it.
            Array.Copy(tranCur, 0, buffer, 133, tranCur.Length);
            Array.Copy(holderCur, 0, buffer, 133+tranCur.Length, holderCur.Length);
            // uiStatus and uiEntryMode go out high byte first at B and B+2; for example, -1 is
            // written FF FF.
            buffer[133 + tranCur.Length + holderCur.Length] = (byte)(uiStatus >> 8);
            buffer[133 + tranCur.Length + holderCur.Length + 1] = (byte)(uiStatus & 0x0ff);
            buffer[133 + tranCur.Length + holderCur.Length + 2] = (byte)(uiEntryMode >> 8);
            buffer[133 + tranCur.Length + holderCur.Length + 3] = (byte)(uiEntryMode & 0x0ff);
            
            // The 80-byte block runs from B+4 to B+79, with each field directly after the previous
            // one and no padding.
            System.Array.Copy(szAppLabel, 0, buffer, 133 + tranCur.Length + holderCur.Length + 4, 17);
            buffer[133 + tranCur.Length + holderCur.Length + 21] = bPanSeqOK;
            buffer[133 + tranCur.Length + holderCur.Length + 22] = ucPanSeqNo;
            buffer[133 + tranCur.Length + holderCur.Length + 23] = ucAidLen;

            System.Array.Copy(sAppCrypto, 0, buffer, 133 + tranCur.Length + holderCur.Length + 24, 8);

            /* TVR */
            System.Array.Copy(sTVR, 0, buffer, 133 + tranCur.Length + holderCur.Length + 32, 6);

            /* TSI */
            System.Array.Copy(sTSI, 0, buffer, 133 + tranCur.Length + holderCur.Length + 38, 3);
            System.Array.Copy(sATC, 0, buffer, 133 + tranCur.Length + holderCur.Length + 41, 3);
            // Stored high byte first, so 300 becomes 0x01, 0x2C. The value is only recorded: the
            // full sIccData array is written whatever it says.
            buffer[133 + tranCur.Length + holderCur.Length + 44] = (byte)(uiIccDataLen / 256);
            buffer[133 + tranCur.Length + holderCur.Length + 45] = (byte)(uiIccDataLen%256);
            System.Array.Copy(sAID, 0, buffer, 133 + tranCur.Length + holderCur.Length + 46, 17);
            System.Array.Copy(szAppPreferName, 0, buffer, 133 + tranCur.Length + holderCur.Length + 63, 17);
            // sIccData is written in full at B+80, so C = B+80+sIccData.Length starts the trailing
            // fields.
            System.Array.Copy(sIccData, 0, buffer, 133 + tranCur.Length + holderCur.Length + 80, sIccData.Length);

            // Three ints follow big-endian at C, C+4 and C+8; for example, STAN 123456
            // (0x0001E240) becomes 00 01 E2 40. The merchant ID at C+12 and the terminal ID at
            // C+28 end the buffer at C+36.
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length] = (byte)(ulInvoiceNo >> 24);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length+1] = (byte)(ulInvoiceNo >> 16);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 2] = (byte)(ulInvoiceNo >> 8);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 3] = (byte)(ulInvoiceNo &0x0ff);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 4] = (byte)(ulSTAN >> 24);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 5] = (byte)(ulSTAN >> 16);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 6] = (byte)(ulSTAN >> 8);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 7] = (byte)(ulSTAN & 0x0ff);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 8] = (byte)(ulOrgSTAN >> 24);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 9] = (byte)(ulOrgSTAN >> 16);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 10] = (byte)(ulOrgSTAN >> 8);
            buffer[133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 11] = (byte)(ulOrgSTAN & 0x0ff);
            System.Array.Copy(uMerchantID, 0, buffer, 133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 12, 16);
            System.Array.Copy(uPosTID, 0, buffer, 133 + tranCur.Length + holderCur.Length + 80 + sIccData.Length + 28, 9);

            return buffer;
        }

        /// <summary>
        /// bb must follow the layout above and be at least as long as serialToBuffer's output for
        /// this object's current currency and sIccData sizes; shorter input throws during copying
        /// or indexing.
        /// </summary>
        public void serialFromBuffer(byte[] bb){
            ucTranType = bb[0];
            ucOrgTranType = bb[1];
            System.Array.Copy(bb, 2, szPan, 0, 20);
            System.Array.Copy(bb, 22, szExpDate, 0, 5);
            System.Array.Copy(bb, 27, szAmount, 0, 13);
            System.Array.Copy(bb, 40, szTipAmount, 0, 13);
            System.Array.Copy(bb, 53, szOrgAmount, 0, 13);
            System.Array.Copy(bb, 66, szDateTime, 0, 16);
            System.Array.Copy(bb, 82, szAuthCode, 0, 7);
            System.Array.Copy(bb, 89, szRspCode, 0, 3);
            System.Array.Copy(bb, 92, szRRN, 0, 14);
            System.Array.Copy(bb, 106, szHolderName, 0, 27);
            // A throwaway serialization gives each currency block's length, and the bytes taken
            // from bb are then parsed into the existing config objects.
            byte[] tran = new byte[stTranCurrency.serialToBuffer().Length];
            System.Array.Copy(bb, 133, tran, 0, tran.Length);
            stTranCurrency.serialFromBuffer(tran);
            byte[] holder = new byte[stHolderCurrency.serialToBuffer().Length];
            System.Array.Copy(bb, 133 + tran.Length, holder, 0, holder.Length);
            stHolderCurrency.serialFromBuffer(holder);
            // Each short is rebuilt high byte first, so 0x01 0x2C gives 300.
            uiStatus = (short)((bb[133 + tran.Length + holder.Length]<<8) +
			(bb[133 + tran.Length + holder.Length +1]<<0));
            
            uiEntryMode = (short)((bb[133 + tran.Length + holder.Length+2] << 8) +
			(bb[133 + tran.Length + holder.Length+3]<<0));
            System.Array.Copy(bb, 133 + tran.Length + holder.Length + 4, szAppLabel, 0, 17);
            bPanSeqOK = bb[133 + tran.Length + holder.Length + 21];
            ucPanSeqNo = bb[133 + tran.Length + holder.Length + 22];
            ucAidLen = bb[133 + tran.Length + holder.Length + 23];
            System.Array.Copy(bb, 133 + tran.Length + holder.Length + 24, sAppCrypto, 0, 8);
	        System.Array.Copy(bb, 133 + tran.Length + holder.Length + 32, sTVR, 0, 6);
            System.Array.Copy(bb, 133 + tran.Length + holder.Length + 38, sTSI, 0, 3);
	        System.Array.Copy(bb, 133 + tran.Length + holder.Length + 41, sATC, 0, 3);
            // The length read from B+44 and B+45 is kept only as a number; sIccData is still
            // copied at its full size below.
            uiIccDataLen = (short)((bb[133 + tran.Length + holder.Length + 44] << 8) +
			(bb[133 + tran.Length + holder.Length + 45]));
            System.Array.Copy(bb, 133 + tran.Length + holder.Length + 46, sAID, 0, 17);
            System.Array.Copy(bb, 133 + tran.Length + holder.Length + 63, szAppPreferName, 0, 17);
            // Copies sIccData.Length bytes, so the receiving object's array must be the same size
            // as the writer's, such as the default 260.
            System.Array.Copy(bb, 133 + tran.Length + holder.Length + 80, sIccData, 0, sIccData.Length);

	        // Rebuilds the three ints from C, C+4 and C+8; a first byte of 0x80 or more gives a
	        // negative int, the same value serialToBuffer started from.
	        ulInvoiceNo=((bb[133+tran.Length+holder.Length+80+sIccData.Length])<<24)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+1])<<16)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+2])<<8)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+3]));
	        ulSTAN=((bb[133+tran.Length+holder.Length+80+sIccData.Length+4])<<24)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+5])<<16)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+6])<<8)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+7]));
            ulOrgSTAN=((bb[133+tran.Length+holder.Length+80+sIccData.Length+8])<<24)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+9])<<16)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+10])<<8)+
	        ((bb[133+tran.Length+holder.Length+80+sIccData.Length+11]));
	        // The IDs are copied into the existing 16- and 9-byte arrays from C+12 and C+28.
	        System.Array.Copy(bb, 133+tran.Length+holder.Length+80+sIccData.Length+12, uMerchantID, 0, 16);
	        System.Array.Copy(bb, 133+tran.Length+holder.Length+80+sIccData.Length+28, uPosTID, 0, 9);
        }
    }
}
