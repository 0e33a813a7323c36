/*
 * Holds one application-label entry as a fixed 296-byte record: the preferred name at 0-16, the
 * label at 17-33, the issuer data at 34-277, the AID at 278-294 and the AID length at 295. Both
 * methods use the same offsets, and every array is copied at its full size, whatever ucAidLen
 * says.
 */
using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// 应用标识列表
    /// </summary>
    public class EMV_APPLABEL_LIST
    {
        public byte[] aucAppPreName;    // application preferred name
        public byte[] aucAppLabel;      //应用显示名称
        public byte[] aucIssDiscrData;  // Issuer code table of AppPreName
        public byte[] aucAID;           //aid 
        public byte ucAidLen;           //aid 长度

        public EMV_APPLABEL_LIST() {
            this.aucAppPreName = new byte[17];
            this.aucAppLabel = new byte[17];
            this.aucIssDiscrData = new byte[244];
            this.aucAID = new byte[17];
        }

        /// <summary>
        /// 串行化EMV_APPLABEL_LIST结构
        /// </summary>
        /// <returns></returns>
        public byte[] serialToBuffer() {
            byte[] buff = new byte[296];
            System.Array.Copy(aucAppPreName, 0, buff, 0, 17);
            System.Array.Copy(aucAppLabel, 0, buff, 17, 17);
            System.Array.Copy(aucIssDiscrData, 0, buff, 34, 244);
            System.Array.Copy(aucAID, 0, buff, 278, 17);
            buff[295] = ucAidLen;
            return buff;
        }

        /// <summary>
        /// 反串行化EMV_APPLABEL_LIST数组
        /// </summary>
        /// <param name=" bb"></param>
        public void serialFromBuffer(byte[] bb, int offset) {
            // offset picks where the record starts in bb, so records can be read from any position
            // in one buffer. For example, offset 592 reads bytes 592 to 887; bb must hold at least
            // offset + 296 bytes.
            System.Array.Copy(bb, offset, aucAppPreName, 0, 17);
            System.Array.Copy(bb, offset + 17, aucAppLabel, 0, 17);
            System.Array.Copy(bb, offset + 34, aucIssDiscrData, 0, 244);
            System.Array.Copy(bb, offset + 278, aucAID, 0, 17);
            ucAidLen = bb[offset + 295];
        }

    }
}
