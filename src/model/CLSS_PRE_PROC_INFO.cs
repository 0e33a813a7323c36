/*
 * Converts the contactless pre-processing limits and flags to and from a 50-byte big-endian
 * layout. Four ints fill offsets 0 to 15, the 17-byte AID and its length follow, then single-byte
 * options, the 5-byte TTQ, four limit flags and two reserved bytes. CLSS_APPLIST sizes and slices
 * its own buffer by this serialized length, so changing the 50 changes that layout too.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_PRE_PROC_INFO
	{
		public int ulTermFLmt;
		public int ulRdClssTxnLmt;
		public int ulRdCVMLmt;
		public int ulRdClssFLmt;
		public byte[] aucAID;
		public byte ucAidLen;
		public byte ucKernType;
		public byte ucSelFlg;
		public byte ucCrypto17Flg;
		public byte ucZeroAmtNoAllowed;
		public byte ucStatusCheckFlg;
		public byte[] aucReaderTTQ;
		public byte ucTermFLmtFlg;
		public byte ucRdClssTxnLmtFlg;
		public byte ucRdCVMLmtFlg;
		public byte ucRdClssFLmtFlg;
		public byte[] aucRFU;
		public CLSS_PRE_PROC_INFO()
		{
			aucAID = new byte[17];
			aucReaderTTQ = new byte[5];
			aucRFU = new byte[2];
		}
		public byte[] serialToBuffer()
		{
			// 16 + 17 + 6 + 5 + 4 + 2 = 50.
			byte[] buffer = new byte[50];
			// Big-endian, most significant byte first: a limit of 5000 (0x00001388) is written as
			// 00 00 13 88.
			buffer[0] = (byte)(ulTermFLmt >> 24);
			buffer[1] = (byte)(ulTermFLmt >> 16);
			buffer[2] = (byte)(ulTermFLmt >> 8);
			buffer[3] = (byte)(ulTermFLmt & 255);
			buffer[4] = (byte)(ulRdClssTxnLmt >> 24);
			buffer[5] = (byte)(ulRdClssTxnLmt >> 16);
			buffer[6] = (byte)(ulRdClssTxnLmt >> 8);
			buffer[7] = (byte)(ulRdClssTxnLmt & 255);
			buffer[8] = (byte)(ulRdCVMLmt >> 24);
			buffer[9] = (byte)(ulRdCVMLmt >> 16);
			buffer[10] = (byte)(ulRdCVMLmt >> 8);
			buffer[11] = (byte)(ulRdCVMLmt & 255);
			buffer[12] = (byte)(ulRdClssFLmt >> 24);
			buffer[13] = (byte)(ulRdClssFLmt >> 16);
			buffer[14] = (byte)(ulRdClssFLmt >> 8);
			buffer[15] = (byte)(ulRdClssFLmt & 255);
			// All 17 bytes are copied whatever ucAidLen says. The length byte comes after the AID
			// here, while CLSS_TM_AID_LIST stores it before.
			System.Array.Copy(aucAID, 0, buffer, 16, 17);
			buffer[33] = ucAidLen;
			buffer[34] = ucKernType;
			buffer[35] = ucSelFlg;
			buffer[36] = ucCrypto17Flg;
			buffer[37] = ucZeroAmtNoAllowed;
			buffer[38] = ucStatusCheckFlg;
			System.Array.Copy(aucReaderTTQ, 0, buffer, 39, 5);
			buffer[44] = ucTermFLmtFlg;
			buffer[45] = ucRdClssTxnLmtFlg;
			buffer[46] = ucRdCVMLmtFlg;
			buffer[47] = ucRdClssFLmtFlg;
			System.Array.Copy(aucRFU, 0, buffer, 48, 2);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			// bb must be at least 50 bytes. The sum of shifted bytes rebuilds each int exactly,
			// and a first byte of 0x80 or more gives a negative value.
			ulTermFLmt = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			ulRdClssTxnLmt = (bb[4] << 24) + (bb[5] << 16) + (bb[6] << 8) + bb[7];
			ulRdCVMLmt = (bb[8] << 24) + (bb[9] << 16) + (bb[10] << 8) + bb[11];
			ulRdClssFLmt = (bb[12] << 24) + (bb[13] << 16) + (bb[14] << 8) + bb[15];
			System.Array.Copy(bb, 16, aucAID, 0, 17);
			ucAidLen = bb[33];
			ucKernType = bb[34];
			ucSelFlg = bb[35];
			ucCrypto17Flg = bb[36];
			ucZeroAmtNoAllowed = bb[37];
			ucStatusCheckFlg = bb[38];
			System.Array.Copy(bb, 39, aucReaderTTQ, 0, 5);
			ucTermFLmtFlg = bb[44];
			ucRdClssTxnLmtFlg = bb[45];
			ucRdCVMLmtFlg = bb[46];
			ucRdClssFLmtFlg = bb[47];
			System.Array.Copy(bb, 48, aucRFU, 0, 2);
		}
	}
}
