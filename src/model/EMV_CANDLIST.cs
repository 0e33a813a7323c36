/*
 * Holds one candidate-list entry as a fixed 297-byte record: the preferred name at 0-16, the label
 * at 17-33, the issuer data at 34-277, the AID at 278-294, the AID length at 295 and the priority
 * at 296. The arrays are copied whole, regardless of ucAidLen.
 */
using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// 候选列表
    /// </summary>
    public class EMV_CANDLIST
    {
        public byte[] aucAppPreName;    //application preferred name
        public byte[] aucAppLabel;      //优先名称
        public byte[] aucIssDiscrData;  //发行方代码表
        public byte[] aucAID;           //应用标识符
        public byte ucAidLen;           //应用标识符长度
        public byte ucPriority;         //应用优先级


        public EMV_CANDLIST() {
            this.aucAppPreName = new byte[17];
            this.aucAppLabel = new byte[17];
            this.aucIssDiscrData = new byte[244];
            this.aucAID = new byte[17];
	    }

		/// <summary>
		/// 串行化EMV_CANDLIST结构
		/// </summary>
        /// <returns></returns>
	    public byte[] serialToBuffer() {
		  byte[] buff=new byte[297];
		  System.Array.Copy(aucAppPreName,0,buff,0,17);
		  System.Array.Copy(aucAppLabel,0,buff,17,17);
		  System.Array.Copy(aucIssDiscrData,0,buff,34,244);
		  System.Array.Copy(aucAID,0,buff,278,17);
		  buff[295]=ucAidLen;
		  buff[296]=ucPriority; 
		  return buff;
		}

		/// <summary>
        /// 反串行化EMV_CANDLIST数组
		/// </summary>
		/// <param name=" bb"></param>
		public void serialFromBuffer(byte[] bb, int offset) {
	    	// Reads from offset onward, so bb must hold at least offset + 297 bytes; with records
	    	// packed back to back, offset 297 reads the second one.
	    	System.Array.Copy(bb,offset,aucAppPreName,0,17);
			System.Array.Copy(bb,offset+17,aucAppLabel,0,17);
			System.Array.Copy(bb,offset+34,aucIssDiscrData,0,244);
			System.Array.Copy(bb,offset+278,aucAID,0,17);
			ucAidLen=bb[offset+295];
			ucPriority=bb[offset+296];
    	}
	
    }
}
