/*
 * Converts pre-processing result flags for one AID to and from a 38-byte layout that holds only
 * single bytes and raw byte arrays, so no integer conversion takes place. Both methods use the
 * same offsets: AID at 0 to 16, its length at 17, the TTQ at 20 to 24, six single-byte flags at 25
 * to 30, and a 5-byte limit at 31 to 35.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_PRE_PROC_INTER_INFO
	{
		public byte[] aucAID;
		public byte ucAidLen;
		public byte ucZeroAmtFlg;
		public byte ucStatusCheckFlg;
		public byte[] aucReaderTTQ;
		public byte ucCLAppNotAllowed;
		public byte ucTermFLmtExceed;
		public byte ucRdCLTxnLmtExceed;
		public byte ucRdCVMLmtExceed;
		public byte ucRdCLFLmtExceed;
		public byte ucTermFLmtFlg;
		public byte[] aucTermFLmt;
		public byte[] aucRFU;
		public CLSS_PRE_PROC_INTER_INFO()
		{
			aucAID = new byte[17];
			aucReaderTTQ = new byte[5];
			aucTermFLmt = new byte[5];
			aucRFU = new byte[2];
		}
		public byte[] serialToBuffer()
		{
			// 17 + 3 + 5 + 6 + 5 + 2 = 38.
			byte[] buffer = new byte[38];
			System.Array.Copy(aucAID, 0, buffer, 0, 17);
			buffer[17] = ucAidLen;
			buffer[18] = ucZeroAmtFlg;
			buffer[19] = ucStatusCheckFlg;
			System.Array.Copy(aucReaderTTQ, 0, buffer, 20, 5);
			buffer[25] = ucCLAppNotAllowed;
			buffer[26] = ucTermFLmtExceed;
			buffer[27] = ucRdCLTxnLmtExceed;
			buffer[28] = ucRdCVMLmtExceed;
			buffer[29] = ucRdCLFLmtExceed;
			buffer[30] = ucTermFLmtFlg;
			// The limit is kept as raw bytes and copied verbatim, unlike the int limits in
			// CLSS_PRE_PROC_INFO.
			System.Array.Copy(aucTermFLmt, 0, buffer, 31, 5);
			System.Array.Copy(aucRFU, 0, buffer, 36, 2);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			System.Array.Copy(bb, 0, aucAID, 0, 17);
			ucAidLen = bb[17];
			ucZeroAmtFlg = bb[18];
			ucStatusCheckFlg = bb[19];
			System.Array.Copy(bb, 20, aucReaderTTQ, 0, 5);
			ucCLAppNotAllowed = bb[25];
			ucTermFLmtExceed = bb[26];
			ucRdCLTxnLmtExceed = bb[27];
			ucRdCVMLmtExceed = bb[28];
			ucRdCLFLmtExceed = bb[29];
			ucTermFLmtFlg = bb[30];
			System.Array.Copy(bb, 31, aucTermFLmt, 0, 5);
			System.Array.Copy(bb, 36, aucRFU, 0, 2);
		}
	}
}
