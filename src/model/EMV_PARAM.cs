/*
 * Holds the merchant and terminal configuration for EMV processing as a fixed 306-byte record.
 * serialToBuffer and serialFromBuffer use the same offsets, copy every array at its allocated size
 * and store ReferCurrCon big-endian, so a record written by one is read back unchanged by the
 * other.
 */
using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// EMV商户参数配置
    /// </summary>
    public class EMV_PARAM
    {
        public byte[] MerchName;        //商品名称
        public byte[] MerchCateCode;    //商家类别代码
        public byte[] MerchId;          //商家标识
        public byte[] TermId;           //终端标识
        public byte TerminalType;       //终端类型 （参考EMVDefine.java）
        public byte[] Capability;       //终端性能
        public byte[] ExCapability;     //终端扩展性能
        public byte TransCurrExp;       //交易货币指数
        public byte ReferCurrExp;       //参考货币指数
        public byte[] ReferCurrCode;    //参考货币代码
        public byte[] CountryCode;      //国家代码
        public byte[] TransCurrCode;    //交易货币代码 
        public int ReferCurrCon;        //参考货币兑换因子 
        public byte TransType;          //交易类型 
        public byte ForceOnline;        //是否强制联机:0:不强制;1:强制联机
        public byte GetDataPIN;         //是否能输入联机PIN: 1:支持; 0：不支持
        public byte SurportPSESel;      //是否支持PSE: 1:支持;    0：不支持
        /// <summary>
        /// These array sizes set the copy lengths the serializers rely on; replacing an array with
        /// a shorter one makes Array.Copy throw.
        /// </summary>
        public EMV_PARAM() {
		MerchName = new byte[256];
		MerchCateCode = new byte[2];
		MerchId = new byte[15];
		TermId = new byte[8];
		Capability = new byte[3];
		ExCapability = new byte[5];
		ReferCurrCode = new byte[2];
		CountryCode = new byte[2];
		TransCurrCode = new byte[2];
    	}
      
        /// <summary>
        /// serial to buffer
        /// </summary>
        /// <returns></returns>
        public byte[] serialToBuffer() {

            // Layout: MerchName 0-255, MerchCateCode 256-257, MerchId 258-272, TermId 273-280,
            // TerminalType 281, Capability 282-284, ExCapability 285-289, the two exponents
            // 290-291, the three codes at 292, 294 and 296, and ReferCurrCon 298-301. TransType,
            // ForceOnline, GetDataPIN and SurportPSESel follow at 302-305.
            byte[] buff = new byte[306];

            // All 256 bytes of MerchName are written, so unused bytes go out as they are, which is
            // zero if they were never set.
            System.Array.Copy(MerchName,0,buff,0,256);
            System.Array.Copy(MerchCateCode,0,buff,256,2);
            System.Array.Copy(MerchId,0,buff,258,15);
            System.Array.Copy(TermId,0,buff,273,8);
            buff[281] = TerminalType;
            System.Array.Copy(Capability,0,buff,282,3);
            System.Array.Copy(ExCapability,0,buff,285,5);
            buff[290] = TransCurrExp;
            buff[291] = ReferCurrExp;
            System.Array.Copy(ReferCurrCode,0,buff,292,2);
            System.Array.Copy(CountryCode,0,buff,294,2);
            System.Array.Copy(TransCurrCode,0,buff,296,2);
            // Most significant byte first, so a ReferCurrCon of 1000 (0x3E8) becomes 00 00 03 E8.
            buff[298] = (byte)(ReferCurrCon >> 24);
            buff[299] = (byte)(ReferCurrCon >> 16);
            buff[300] = (byte)(ReferCurrCon >> 8);
            buff[301] = (byte)(ReferCurrCon & 0xFF);
            buff[302] = TransType;
            buff[303] = ForceOnline;
            buff[304] = GetDataPIN;
            buff[305] = SurportPSESel;
            return buff;
        }
        
        
      
        /// <summary>
        /// 反串行化 
        /// </summary>
        /// <param name="bb"></param>
        public void serialFromBuffer(byte[] bb) {
            // bb must hold at least 306 bytes.
            System.Array.Copy(bb,0,MerchName,0,256);
            System.Array.Copy(bb,256,MerchCateCode,0,2);
            System.Array.Copy(bb,258,MerchId,0,15);
            System.Array.Copy(bb,273,TermId,0,8);
            TerminalType = bb[281];
            System.Array.Copy(bb,282,Capability,0,3);
            System.Array.Copy(bb,285,ExCapability,0,5);
            TransCurrExp = bb[290];
            ReferCurrExp = bb[291];
            System.Array.Copy(bb,292,ReferCurrCode,0,2);
            System.Array.Copy(bb,294,CountryCode,0,2);
            System.Array.Copy(bb,296,TransCurrCode,0,2);
            // Reverses the big-endian packing; a first byte of 0x80 or more gives a negative int,
            // just as the value was before packing.
            ReferCurrCon = (bb[298] << 24) + (bb[299] << 16) + (bb[300] << 8) + bb[301];
            TransType = bb[302];
            ForceOnline = bb[303];
            GetDataPIN = bb[304];
            SurportPSESel = bb[305];
        }
    }
}
