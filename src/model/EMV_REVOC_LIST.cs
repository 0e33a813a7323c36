/*
 * Holds a RID, an index and a certificate serial number as a fixed 9-byte record: the 5-byte RID
 * at 0-4, ucIndex at 5 and the 3-byte serial number at 6-8. Writing and reading use identical
 * offsets.
 */
using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// EMV发卡行证书列表
    /// </summary>
    public class EMV_REVOC_LIST
    {
        public byte[] ucRid;            //RID
        public byte ucIndex;            //index
        public byte[] ucCertSn;         //certificate serial number

        public  EMV_REVOC_LIST() {
		    ucRid = new byte[5] ;
		    ucCertSn = new byte[3];
	        }

	    /** 
         *serial to buffer
         */
        public byte[] serialToBuffer() {
            byte[] buff = new byte[9];
            System.Array.Copy(ucRid,0,buff,0,5);
            buff[5]=ucIndex;
            System.Array.Copy(ucCertSn,0,buff,6,3);
            return buff;
        }

        /// <summary>
        /// 反串行化 EMV_REVOC_LIST对象
        /// </summary>
        /// <param name="bb"></param>
        public void serialFromBuffer(byte[] bb) {
            // bb must hold at least 9 bytes.
            System.Array.Copy(bb,0,ucRid,0,5);
            ucIndex=bb[5];
            System.Array.Copy(bb,6,ucCertSn,0,3);			
	    }
    }
}
