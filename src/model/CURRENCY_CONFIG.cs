/*
 * Holds a currency setting as a fixed 10-byte record: the name in bytes 0-3, the currency code in
 * 4-5 and the country code in 6-7, followed by the decimal and ignore-digit bytes at 8 and 9.
 * serialToBuffer and serialFromBuffer use the same offsets, so a record read back matches the one
 * written.
 */
using System;


namespace com.jalrera.mposapi.model
{
    public class CURRENCY_CONFIG
    {
        public byte[] szName;
        public byte[] sCurrencyCode;
        public byte[] sCountryCode ;
        public byte ucDecimal ;
        public byte ucIgnoreDigit ;

        public CURRENCY_CONFIG() {
            this.szName = new byte[4];
            this.sCurrencyCode = new byte[2];
            this.sCountryCode = new byte[2];
        }

        /// <summary>
        /// 串行化指令
        /// </summary>
        /// <returns></returns>
        public byte[] serialToBuffer() {
            byte[] buff = new byte[10];
            System.Array.Copy(szName, 0, buff, 0, 4);
            System.Array.Copy(sCurrencyCode, 0, buff, 4, 2);
            System.Array.Copy(sCountryCode, 0, buff, 6, 2);
            buff[8] = ucDecimal;
            buff[9] = ucIgnoreDigit;
            return buff;
        }

        /// <summary>
        /// 反串行化指令
        /// </summary>
        /// <param name="bb"></param>
        public void serialFromBuffer(byte[] bb) {
            // bb must hold at least 10 bytes, and the arrays must keep their constructor sizes, or
            // Array.Copy throws.
            System.Array.Copy(bb, 0, szName, 0, 4);
            System.Array.Copy(bb, 4, sCurrencyCode, 0, 2);
            System.Array.Copy(bb, 6, sCountryCode, 0, 2);

            ucDecimal = bb[8];
            ucIgnoreDigit = bb[9];
        }

    }
}
