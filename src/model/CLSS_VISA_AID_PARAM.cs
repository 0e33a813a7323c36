using System;
using System.Net.Sockets;

namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// Emv_ClssAidParam visa part
    /// </summary>
    public class CLSS_VISA_AID_PARAM
    {
        /// <summary>
        /// terminal floor limit
        /// </summary>
        public int ulTermFLmt;
        /// <summary>
        /// 0:International 1:Local 
        /// </summary>
        public byte ucDomesticOnly;
        /// <summary>
        /// How many entries are in the aucCvmReq[] to be effective.
        /// If those entries less than 5, the remaining entries will be padded with 0 automatically
        /// </summary>
        public byte ucCvmReqNum;
        /// <summary>
        /// TRESERVED...TRESERVED fo each entry
        /// index 0  :TRESERVED when TRESERVED
        /// index 1  :TRESERVED when TRESERVED
        /// index 2  :TRESERVED when TRESERVED
        /// index 3  :TRESERVED when TRESERVED
        /// index 4  :TRESERVED when TRESERVED
        /// </summary>
        public byte[] aucCvmReq;
        /// <summary>
        /// 1:Supports expanded DDA V1.0 0:Supports expanded DDA V0.75
        /// </summary>
        public byte ucEnDDAVerNo;


        /// <summary>
        /// aucCvmReq must keep five elements, because both serial methods copy exactly five and
        /// Array.Copy throws on a shorter array.
        /// </summary>
        public CLSS_VISA_AID_PARAM() {
	    	aucCvmReq = new byte[5];
	    }
	 
		/// <summary>
		/// serial to buffer
		/// </summary>
        /// <returns>serial buffer</returns>
		public byte[] serialToBuffer() {
			// 12 bytes: limit 0-3 big-endian, ucDomesticOnly 4, ucCvmReqNum 5, aucCvmReq 6-10,
			// ucEnDDAVerNo 11.
			byte[] buff = new byte[12];
	    	
	        buff[0] = (byte)(ulTermFLmt >> 24) ;
	        buff[1] = (byte)(ulTermFLmt >> 16) ;
	        buff[2] = (byte)(ulTermFLmt >> 8) ;
	        buff[3] = (byte)(ulTermFLmt & 0xFF);
	        buff[4] = ucDomesticOnly;
	        buff[5] = ucCvmReqNum;
            // All five entries are written whatever ucCvmReqNum says, and unused entries carry
            // whatever the array holds.
            System.Array.Copy(aucCvmReq, 0, buff, 6, 5);
	        buff[11] = ucEnDDAVerNo;
	        return buff;
	    }

		/// <summary>
		/// serial from buffer
		/// </summary>
		/// <param name="bb">buffer</param>
		public void serialFromBuffer(byte[] bb) {
	    	ulTermFLmt = (bb[0] << 24) + (bb[1] << 16) + 
					(bb[2] << 8) + bb[3];
			ucDomesticOnly = bb[4];
			ucCvmReqNum = bb[5];
            System.Array.Copy(bb, 6, aucCvmReq, 0, 5);
			ucEnDDAVerNo = bb[11];
	    }
    }
}
