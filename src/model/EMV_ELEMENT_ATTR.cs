/*
 * Holds the attributes of one EMV data element as a fixed 13-byte big-endian record: MaxLen in
 * bytes 0-3, Tag in 4-5, Attr in 6-7, the two usTemplate values in 8-11 and ucSource at 12.
 */
namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// EMV元素属性 
    /// </summary>
    public class EMV_ELEMENT_ATTR
    {
        public int MaxLen;              //最大长度
        public short Tag;               //标签
        public short Attr;              //属性
        public short[] usTemplate;      //模板
        public byte ucSource;           //数据来源

        public  EMV_ELEMENT_ATTR() {
	    	usTemplate= new short[2];
	    }

		/// <summary>
		/// serial to buffer
		/// </summary>
        /// <returns></returns>
		public byte[] serialToBuffer() {
	    	
            byte[] buff = new byte[13];

	    	buff[0]=(byte)(MaxLen >> 24);
	    	buff[1]=(byte)(MaxLen >> 16) ;
		    buff[2]=(byte)(MaxLen >> 8) ;
		    buff[3]=(byte)(MaxLen & 0xFF);
		    // Shifting the signed short still leaves the right low byte, so a Tag of 0x9F02 yields
		    // 9F and then 02.
		    buff[4]=(byte)(Tag >> 8);
	        buff[5] = (byte)Tag;
		    buff[6]=(byte)(Attr >> 8);
	    	buff[7] = (byte)Attr;
		    buff[8]=(byte)(usTemplate[0] >> 8);
		    buff[9]= (byte)usTemplate[0];
		    buff[10]=(byte)(usTemplate[1] >> 8);
		    buff[11]= (byte)usTemplate[1];
		    buff[12]=ucSource;
	          
		    return buff;
	    }

		/// <summary>
		///  反串行化 
		/// </summary>
		/// <param name="bb"></param>
		public void serialFromBuffer(byte[] bb) {
	    	MaxLen=(bb[0] << 24) + (bb[1] << 16) +
	    			(bb[2] << 8) + bb[3] ;
			// The sum is an int of at most 0xFFFF, and the cast wraps it back into short range: 9F
			// 02 gives 40706, which becomes the same short as 0x9F02.
			Tag=(short)((bb[4]<<8)+bb[5]);
			Attr=(short)((bb[6]<<8)+bb[7]);
			usTemplate[0]=(short)((bb[8]<<8)+bb[9]);
			usTemplate[1]=(short)((bb[10]<<8)+bb[11]);
			ucSource=bb[12];
	    	
	    }
    }
}
