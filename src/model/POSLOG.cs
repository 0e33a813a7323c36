/*
 * Holds one POS log record as fixed-size byte fields and converts it to and from a flat byte
 * layout. serialToBuffer writes the fields in declaration order at fixed offsets, then the
 * currency config's own serialization from offset 92, then uiTimeOut. serialFromBuffer reads the
 * same offsets back, so these two methods and CURRENCY_CONFIG's layout must change together.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class POSLOG
    {
        public byte[] szAmount;             /* 授权金额 AMOUNT used	*/
        public byte[] ulAmntOther;          /* 小费金额 Amount,Other		*/
        public byte[] ulSTAN;               /* POS流水 System Trace Audit Number */
        public byte ucPreTransType;         /* 上笔交易类型 */
        public byte[] szDateTime;      
        public byte[] uPosTID;              /* 终端号 */
        public byte[] uMerchantID;          /* 商户号 */
        public byte[] ucPosTransType;       /* 交易类型 */
        public CURRENCY_CONFIG stTranCurrency; /* 交易货币，格式及显示 */

        public int uiTimeOut;               /* 离线批上送时判断交易是否超时。(单位:S)*/
        
        /// <summary>
        /// These sizes must match the copy lengths below; a field replaced by a shorter array makes
        /// serialization throw.
        /// </summary>
        public POSLOG()
        {
            szAmount = new byte[13];
            ulAmntOther = new byte[13];
            ulSTAN = new byte[12];
            szDateTime = new byte[15];
            uPosTID = new byte[12];
            uMerchantID = new byte[16];
            ucPosTransType = new byte[10];
            stTranCurrency = new CURRENCY_CONFIG();
        }

        public byte[] serialToBuffer(){
            byte[] tranCurrency=stTranCurrency.serialToBuffer();
            // 92 fixed bytes, plus the currency bytes, plus 4 for uiTimeOut; a 10-byte currency
            // block gives a 106-byte buffer.
            byte[] buffer = new byte[13 + 13 + 12 + 1 + 15 + 12 + 16 + 10+tranCurrency.Length +4];

            Array.Copy(szAmount, 0, buffer, 0, 13);
            Array.Copy(ulAmntOther, 0, buffer, 13, 13);
            Array.Copy(ulSTAN, 0, buffer, 26, 12);
            buffer[38] = ucPreTransType;
            Array.Copy(szDateTime, 0, buffer, 39, 15);
            Array.Copy(uPosTID, 0, buffer, 54, 12);
            Array.Copy(uMerchantID, 0, buffer, 66, 16);
            Array.Copy(ucPosTransType, 0, buffer, 82, 10);
            Array.Copy(tranCurrency, 0, buffer, 92, tranCurrency.Length);
            // uiTimeOut is stored big-endian, so 60 becomes 00 00 00 3C.
            buffer[92+tranCurrency.Length]=(byte)(uiTimeOut>>24);
            buffer[92 + tranCurrency.Length+1] = (byte)(uiTimeOut >> 16);
            buffer[92 + tranCurrency.Length + 2] = (byte)(uiTimeOut >> 8);
            buffer[92 + tranCurrency.Length + 3] = (byte)(uiTimeOut & 0x0ff);

            return buffer;
        }

        /// <summary>
        /// bb must hold at least 96 bytes plus the currency block length, or Array.Copy or indexing
        /// throws.
        /// </summary>
        public void serialFromBuffer(byte[] bb){
            Array.Copy(bb, 0, szAmount, 0, 13);
            Array.Copy(bb, 13, ulAmntOther, 0, 13);
            Array.Copy(bb, 26, ulSTAN, 0, 12);
            ucPreTransType=bb[38];
            Array.Copy(bb, 39, szDateTime, 0, 15);
            Array.Copy(bb, 54, uPosTID, 0, 12);
            Array.Copy(bb, 66, uMerchantID, 0, 16);
            Array.Copy(bb, 82, ucPosTransType, 0, 10);

            // Serializing the current config here only supplies its length; the array is then
            // overwritten with bytes from bb.
            byte[] tranCurrency = stTranCurrency.serialToBuffer();
            Array.Copy(bb, 92, tranCurrency, 0, tranCurrency.Length);
            stTranCurrency.serialFromBuffer(tranCurrency);
            uiTimeOut = ((bb[92 + tranCurrency.Length]) << 24) +
                        ((bb[92 + tranCurrency.Length +1]) << 16) +
                        ((bb[92 + tranCurrency.Length +2]) << 8) +((bb[92 + tranCurrency.Length + 3]));

        }
    }
}
