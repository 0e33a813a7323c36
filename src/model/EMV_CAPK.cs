/*
 * Holds an EMV public key record as a fixed 284-byte layout that is written and read with
 * identical offsets: RID 0-4, KeyID 5, HashInd 6, ArithInd 7, ModulLen 8, Modul 9-256, ExpLen 257,
 * Exp 258-260, ExpDate 261-263 and CheckSum 264-283.
 */
using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// EMV公共密钥
    /// </summary>
    public class EMV_CAPK
    {
        public byte[] RID;          //注册应用提供商标识
        public byte KeyID;          //公钥索引
        public byte HashInd;        //HASH算法标识
        public byte ArithInd;       //公钥算法标识
        public byte ModulLen;       //公钥模长度
        public byte[] Modul;        //公钥模
        public byte ExpLen;         //公钥指数长度
        public byte[] Exp;          //公钥指数
        public byte[] ExpDate;      //失效时间
        public byte[] CheckSum;     //校验和



        public EMV_CAPK() {
            this.RID = new byte[5];
            this.Modul = new byte[248];
            this.Exp = new byte[3];
            this.ExpDate = new byte[3];
            this.CheckSum = new byte[20];
	    }
       /** 
         *serial to buffer
         */
	    public byte[] serialToBuffer() {
            byte[] buff = new byte[284];
	    	System.Array.Copy(RID,0,buff,0,5);
	    	buff[5]=KeyID;
	    	buff[6]=HashInd;
	    	buff[7]=ArithInd;
	    	buff[8]=ModulLen;
	    	// Modul is always copied as all 248 bytes and Exp as all 3. ModulLen and ExpLen are
	    	// carried as plain bytes and do not limit these copies.
	    	System.Array.Copy(Modul,0,buff,9,248);
	    	buff[257]=ExpLen;
	    	System.Array.Copy(Exp,0,buff,258,3);
	    	System.Array.Copy(ExpDate,0,buff,261,3);
	    	System.Array.Copy(CheckSum,0,buff,264,20);
	        return buff;
	    }

         /// <summary>
          ///  反串行化 EMV_CAPK对象
         /// </summary>
         /// <param name="bb"></param>
	    public void serialFromBuffer(byte[] bb) {
            // bb must hold at least 284 bytes.
            System.Array.Copy(bb, 0, RID, 0, 5);
            KeyID = bb[5];
            HashInd = bb[6];
            ArithInd = bb[7];
            ModulLen = bb[8];
            System.Array.Copy(bb, 9, Modul, 0, 248);
            ExpLen = bb[257];
            System.Array.Copy(bb, 258, Exp, 0, 3);
            System.Array.Copy(bb, 261, ExpDate, 0, 3);
            System.Array.Copy(bb, 264, CheckSum, 0, 20);
	    }
    }
}
