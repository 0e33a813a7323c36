/*
 * Converts reader parameters for the kernel to and from a 52-byte layout made only of single bytes
 * and raw arrays. Merchant and terminal identity fields take offsets 0 to 39. Four optional values
 * follow, each stored directly after its own flag byte. Both methods share the same hard-coded
 * offsets and must change together.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_READER_PARAM_MC
	{
		public byte[] aucMerchCatCode;
		public byte[] aucMerchantID;
		public byte[] AcquierId;
		public byte[] aucTmID;
		public byte ucTmType;
		public byte[] aucTmCap;
		public byte[] aucTmCapAd;
		public byte ucTmCntrCodeFlg;
		public byte[] aucTmCntrCode;
		public byte ucTmTransCurFlg;
		public byte[] aucTmTransCur;
		public byte ucTransCurExpFlg;
		public byte ucTransCurExp;
		public byte ucTransCateCodeFlg;
		public byte ucTransCateCode;
		public byte[] aucRFU;
		public CLSS_READER_PARAM_MC()
		{
			aucMerchCatCode = new byte[2];
			aucMerchantID = new byte[15];
			AcquierId = new byte[6];
			aucTmID = new byte[8];
			aucTmCap = new byte[3];
			aucTmCapAd = new byte[5];
			aucTmCntrCode = new byte[2];
			aucTmTransCur = new byte[2];
			aucRFU = new byte[2];
		}
		public byte[] serialToBuffer()
		{
			// 2 + 15 + 6 + 8 + 1 + 3 + 5 + 3 + 3 + 2 + 2 + 2 = 52.
			byte[] buffer = new byte[52];
			System.Array.Copy(aucMerchCatCode, 0, buffer, 0, 2);
			System.Array.Copy(aucMerchantID, 0, buffer, 2, 15);
			System.Array.Copy(AcquierId, 0, buffer, 17, 6);
			System.Array.Copy(aucTmID, 0, buffer, 23, 8);
			buffer[31] = ucTmType;
			System.Array.Copy(aucTmCap, 0, buffer, 32, 3);
			System.Array.Copy(aucTmCapAd, 0, buffer, 35, 5);
			// The flag is written at 40 and its 2-byte value at 41 to 42. The currency pair (43 to
			// 45), exponent pair (46 to 47) and category pair (48 to 49) follow the same pattern.
			buffer[40] = ucTmCntrCodeFlg;
			System.Array.Copy(aucTmCntrCode, 0, buffer, 41, 2);
			buffer[43] = ucTmTransCurFlg;
			System.Array.Copy(aucTmTransCur, 0, buffer, 44, 2);
			buffer[46] = ucTransCurExpFlg;
			buffer[47] = ucTransCurExp;
			buffer[48] = ucTransCateCodeFlg;
			buffer[49] = ucTransCateCode;
			System.Array.Copy(aucRFU, 0, buffer, 50, 2);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			// bb must be at least 52 bytes, and each array field as long as its copy length, or
			// the copy throws.
			System.Array.Copy(bb, 0, aucMerchCatCode, 0, 2);
			System.Array.Copy(bb, 2, aucMerchantID, 0, 15);
			System.Array.Copy(bb, 17, AcquierId, 0, 6);
			System.Array.Copy(bb, 23, aucTmID, 0, 8);
			ucTmType = bb[31];
			System.Array.Copy(bb, 32, aucTmCap, 0, 3);
			System.Array.Copy(bb, 35, aucTmCapAd, 0, 5);
			ucTmCntrCodeFlg = bb[40];
			System.Array.Copy(bb, 41, aucTmCntrCode, 0, 2);
			ucTmTransCurFlg = bb[43];
			System.Array.Copy(bb, 44, aucTmTransCur, 0, 2);
			ucTransCurExpFlg = bb[46];
			ucTransCurExp = bb[47];
			ucTransCateCodeFlg = bb[48];
			ucTransCateCode = bb[49];
			System.Array.Copy(bb, 50, aucRFU, 0, 2);
		}
	}
}
