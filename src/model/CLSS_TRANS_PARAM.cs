/*
 * Converts per-transaction data to and from a 21-byte big-endian layout: three ints at 0 to 11, a
 * type byte at 12, then 4-byte date and time arrays copied verbatim.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_TRANS_PARAM
	{
		public int ulAmntAuth;
		public int ulAmntOther;
		public int ulTransNo;
		public byte ucTransType;
		public byte[] aucTransDate;
		public byte[] aucTransTime;
		public CLSS_TRANS_PARAM()
		{
			aucTransDate = new byte[4];
			aucTransTime = new byte[4];
		}
		public byte[] serialToBuffer()
		{
			// 3 × 4 + 1 + 4 + 4 = 21.
			byte[] buffer = new byte[21];
			// Most significant byte first: an amount of 1234 (0x000004D2) is written as 00 00 04
			// D2.
			buffer[0] = (byte)(ulAmntAuth >> 24);
			buffer[1] = (byte)(ulAmntAuth >> 16);
			buffer[2] = (byte)(ulAmntAuth >> 8);
			buffer[3] = (byte)(ulAmntAuth & 255);
			buffer[4] = (byte)(ulAmntOther >> 24);
			buffer[5] = (byte)(ulAmntOther >> 16);
			buffer[6] = (byte)(ulAmntOther >> 8);
			buffer[7] = (byte)(ulAmntOther & 255);
			buffer[8] = (byte)(ulTransNo >> 24);
			buffer[9] = (byte)(ulTransNo >> 16);
			buffer[10] = (byte)(ulTransNo >> 8);
			buffer[11] = (byte)(ulTransNo & 255);
			buffer[12] = ucTransType;
			System.Array.Copy(aucTransDate, 0, buffer, 13, 4);
			System.Array.Copy(aucTransTime, 0, buffer, 17, 4);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			// bb must be at least 21 bytes. The shifted sum restores each int exactly, and a first
			// byte of 0x80 or more gives a negative value.
			ulAmntAuth = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			ulAmntOther = (bb[4] << 24) + (bb[5] << 16) + (bb[6] << 8) + bb[7];
			ulTransNo = (bb[8] << 24) + (bb[9] << 16) + (bb[10] << 8) + bb[11];
			ucTransType = bb[12];
			System.Array.Copy(bb, 13, aucTransDate, 0, 4);
			System.Array.Copy(bb, 17, aucTransTime, 0, 4);
		}
	}
}
