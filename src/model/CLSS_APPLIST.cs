/*
 * Converts a contactless application record to and from a fixed big-endian byte layout: a 25-byte
 * head of three 6-byte TAC arrays, three single bytes and one 4-byte limit, followed by a nested
 * CLSS_PRE_PROC_INFO block. serialToBuffer writes the head and appends the nested block's own
 * bytes. serialFromBuffer reverses this and passes the tail to the nested object, so both classes
 * must agree on that block's length.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_APPLIST
	{
		public byte[] TACDenial;
		public byte[] TACOnline;
		public byte[] TACDefault;
		public byte ucCVMCap;
		public byte ucNoCVMCap;
		public byte ucRdClssTxnLmtFlg_McNoDeviceCvm;
		public int ulRdClssTxnLmt_McNoDeviceCvm;
		public CLSS_PRE_PROC_INFO stPreProcInfo;
		public CLSS_APPLIST()
		{
			TACDenial = new byte[6];
			TACOnline = new byte[6];
			TACDefault = new byte[6];
			stPreProcInfo = new CLSS_PRE_PROC_INFO();
		}
		public byte[] serialToBuffer()
		{
			// With the 50-byte CLSS_PRE_PROC_INFO layout this is 75 bytes; stPreProcInfo must not
			// be null here or below.
			byte[] buffer = new byte[25 + stPreProcInfo.serialToBuffer().Length];
			System.Array.Copy(TACDenial, 0, buffer, 0, 6);
			System.Array.Copy(TACOnline, 0, buffer, 6, 6);
			System.Array.Copy(TACDefault, 0, buffer, 12, 6);
			buffer[18] = ucCVMCap;
			buffer[19] = ucNoCVMCap;
			buffer[20] = ucRdClssTxnLmtFlg_McNoDeviceCvm;
			// Most significant byte first: 1000 (0x000003E8) is written as 00 00 03 E8 at offsets
			// 21 to 24.
			buffer[21] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm >> 24);
			buffer[22] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm >> 16);
			buffer[23] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm >> 8);
			buffer[24] = (byte)(ulRdClssTxnLmt_McNoDeviceCvm & 255);
			System.Array.Copy(stPreProcInfo.serialToBuffer(), 0, buffer, 25, stPreProcInfo.serialToBuffer().Length);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			int len = 0;
			System.Array.Copy(bb, 0, TACDenial, 0, 6);
			System.Array.Copy(bb, 6, TACOnline, 0, 6);
			System.Array.Copy(bb, 12, TACDefault, 0, 6);
			ucCVMCap = bb[18];
			ucNoCVMCap = bb[19];
			ucRdClssTxnLmtFlg_McNoDeviceCvm = bb[20];
			// Reversing the shifts returns every int unchanged, negatives included: FF FF FF FF
			// sums to -16777216 + 16711680 + 65280 + 255 = -1.
			ulRdClssTxnLmt_McNoDeviceCvm = (bb[21] << 24) + (bb[22] << 16) + (bb[23] << 8) + bb[24];
			// The slice length comes from serializing the nested object, not from bb, so bb must
			// hold at least 25 plus that many bytes or Array.Copy throws.
			len = stPreProcInfo.serialToBuffer().Length;
			byte[] preProcBuffer = new byte[len];
			// The slice goes into its own array because the nested reader takes its fields from
			// index 0.
			System.Array.Copy(bb, 25, preProcBuffer, 0, len);
			stPreProcInfo.serialFromBuffer(preProcBuffer);
		}
	}
}
