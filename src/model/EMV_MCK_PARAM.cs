using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    ///  EMV MCK 参数 
    /// </summary>
    public class EMV_MCK_PARAM
    {
        public byte ucBypassPin;        //终端是否支持旁路PIN输入 1：支持 0：否
        public byte ucBatchCapture;     //终端是否支持批送科 1：支持 0：否
        public byte ucUseTermAIPFlg;    //交易处理过程采用终端本身的默认动作代码0：不采用;1：采用
        public byte[] aucTermAIP;       //默认TAC码
        public byte ucBypassAllFlg;

        public EMV_MCK_PARAM(){
		aucTermAIP=new byte[2];
	    }

		/// <summary>
		/// serial to buffer
		/// </summary>
		/// <returns></returns>
		public byte[] serialToBuffer() {
			// 6-byte layout: three flags at 0-2, aucTermAIP at 3-4, ucBypassAllFlg at 5.
			byte[]  buff=new byte[6];
			buff[0]=ucBypassPin;
			buff[1]=ucBatchCapture;
			buff[2]=ucUseTermAIPFlg;
			System.Array.Copy(aucTermAIP,0,buff,3,2);
			buff[5]=ucBypassAllFlg;
			return buff;
    		
		}
	 
		public void serialFromBuffer(byte[] bb) {
	    	// bb needs at least 6 bytes, read from index 0, and aucTermAIP must keep its length of
	    	// 2.
	    	ucBypassPin=bb[0];
	    	ucBatchCapture=bb[1];
	    	ucUseTermAIPFlg=bb[2];
	    	System.Array.Copy(bb,3,aucTermAIP,0,2);
	    	ucBypassAllFlg=bb[5];
	    }

    }
}
