/*
 * Converts general reader and terminal parameters to and from a 314-byte big-endian layout. A
 * 4-byte int and a 2-byte length come first, then a 257-byte name and location area and a run of
 * fixed-size merchant, terminal and currency fields. serialToBuffer and serialFromBuffer mirror
 * each other's offsets exactly, so both must change together.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_READER_PARAM
	{
		public int ulReferCurrCon;
		public short usMchLocLen;
		public byte[] aucMchNameLoc;
		public byte[] aucMerchCatCode;
		public byte[] aucMerchantID;
		public byte[] AcquierId;
		public byte[] aucTmID;
		public byte ucTmType;
		public byte[] aucTmCap;
		public byte[] aucTmCapAd;
		public byte[] aucTmCntrCode;
		public byte[] aucTmTransCur;
		public byte ucTmTransCurExp;
		public byte[] aucTmRefCurCode;
		public byte ucTmRefCurExp;
		public byte[] aucRFU;
		public CLSS_READER_PARAM()
		{
			aucMchNameLoc = new byte[257];
			aucMerchCatCode = new byte[2];
			aucMerchantID = new byte[15];
			AcquierId = new byte[6];
			aucTmID = new byte[8];
			aucTmCap = new byte[3];
			aucTmCapAd = new byte[5];
			aucTmCntrCode = new byte[2];
			aucTmTransCur = new byte[2];
			aucTmRefCurCode = new byte[2];
			aucRFU = new byte[3];
		}
		public byte[] serialToBuffer()
		{
			// 4 + 2 + 257 + 2 + 15 + 6 + 8 + 1 + 3 + 5 + 2 + 2 + 1 + 2 + 1 + 3 = 314.
			byte[] buffer = new byte[314];
			// Most significant byte first, so 1000 is written as 00 00 03 E8.
			buffer[0] = (byte)(ulReferCurrCon >> 24);
			buffer[1] = (byte)(ulReferCurrCon >> 16);
			buffer[2] = (byte)(ulReferCurrCon >> 8);
			buffer[3] = (byte)(ulReferCurrCon & 255);
			// For a length from 0 to 32767 this gives the high and low bytes: 40 is written as 00
			// 28.
			buffer[4] = (byte)(usMchLocLen / 256);
			buffer[5] = (byte)(usMchLocLen % 256);
			// The full 257 bytes go out whatever usMchLocLen holds; the length is not checked
			// against the array.
			System.Array.Copy(aucMchNameLoc, 0, buffer, 6, 257);
			System.Array.Copy(aucMerchCatCode, 0, buffer, 263, 2);
			System.Array.Copy(aucMerchantID, 0, buffer, 265, 15);
			System.Array.Copy(AcquierId, 0, buffer, 280, 6);
			System.Array.Copy(aucTmID, 0, buffer, 286, 8);
			buffer[294] = ucTmType;
			System.Array.Copy(aucTmCap, 0, buffer, 295, 3);
			System.Array.Copy(aucTmCapAd, 0, buffer, 298, 5);
			System.Array.Copy(aucTmCntrCode, 0, buffer, 303, 2);
			System.Array.Copy(aucTmTransCur, 0, buffer, 305, 2);
			buffer[307] = ucTmTransCurExp;
			System.Array.Copy(aucTmRefCurCode, 0, buffer, 308, 2);
			buffer[310] = ucTmRefCurExp;
			System.Array.Copy(aucRFU, 0, buffer, 311, 3);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			// bb must be at least 314 bytes or the indexing and copies throw.
			ulReferCurrCon = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			// Rebuilds the length from its two bytes: 00 28 gives 40.
			usMchLocLen = (short)((bb[4] << 8) + bb[5]);
			System.Array.Copy(bb, 6, aucMchNameLoc, 0, 257);
			System.Array.Copy(bb, 263, aucMerchCatCode, 0, 2);
			System.Array.Copy(bb, 265, aucMerchantID, 0, 15);
			System.Array.Copy(bb, 280, AcquierId, 0, 6);
			System.Array.Copy(bb, 286, aucTmID, 0, 8);
			ucTmType = bb[294];
			System.Array.Copy(bb, 295, aucTmCap, 0, 3);
			System.Array.Copy(bb, 298, aucTmCapAd, 0, 5);
			System.Array.Copy(bb, 303, aucTmCntrCode, 0, 2);
			System.Array.Copy(bb, 305, aucTmTransCur, 0, 2);
			ucTmTransCurExp = bb[307];
			System.Array.Copy(bb, 308, aucTmRefCurCode, 0, 2);
			ucTmRefCurExp = bb[310];
			System.Array.Copy(bb, 311, aucRFU, 0, 3);
		}
	}
}
