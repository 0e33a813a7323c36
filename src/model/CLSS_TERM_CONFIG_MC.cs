/*
 * Converts kernel terminal configuration to and from a 34-byte layout of nine flag and value
 * pairs, each flag byte stored directly before its value. Values are single bytes or raw arrays of
 * 2, 3, 4 or 6 bytes, copied verbatim with no integer conversion. serialToBuffer and
 * serialFromBuffer share identical offsets, so a new pair must be added to both at the same place.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_TERM_CONFIG_MC
	{
		public byte ucMaxLifeTimeTornFlg;
		public byte[] aucMaxLifeTimeTorn;
		public byte ucMaxNumberTornFlg;
		public byte ucMaxNumberTorn;
		public byte ucBalanceBeforeGACFlg;
		public byte[] aucBalanceBeforeGAC;
		public byte ucBalanceAfterGACFlg;
		public byte[] aucBalanceAfterGAC;
		public byte ucMobileSupFlg;
		public byte ucMobileSup;
		public byte ucHoldTimeValueFlg;
		public byte ucHoldTimeValue;
		public byte ucInterDevSerNumFlg;
		public byte[] aucInterDevSerNum;
		public byte ucKernelIDFlg;
		public byte ucKernelID;
		public byte ucMsgHoldTimeFlg;
		public byte[] aucMsgHoldTime;
		public CLSS_TERM_CONFIG_MC()
		{
			aucMaxLifeTimeTorn = new byte[2];
			aucBalanceBeforeGAC = new byte[6];
			aucBalanceAfterGAC = new byte[6];
			aucInterDevSerNum = new byte[4];
			aucMsgHoldTime = new byte[3];
		}
		public byte[] serialToBuffer()
		{
			// 9 flags + (2 + 1 + 6 + 6 + 1 + 1 + 4 + 1 + 3) value bytes = 34.
			byte[] buffer = new byte[34];
			// The layout runs flag, value in turn: flag at 0 with value at 1 to 2, flag at 3 with
			// value at 4, and so on to the last flag at 30.
			buffer[0] = ucMaxLifeTimeTornFlg;
			System.Array.Copy(aucMaxLifeTimeTorn, 0, buffer, 1, 2);
			buffer[3] = ucMaxNumberTornFlg;
			buffer[4] = ucMaxNumberTorn;
			buffer[5] = ucBalanceBeforeGACFlg;
			System.Array.Copy(aucBalanceBeforeGAC, 0, buffer, 6, 6);
			buffer[12] = ucBalanceAfterGACFlg;
			System.Array.Copy(aucBalanceAfterGAC, 0, buffer, 13, 6);
			buffer[19] = ucMobileSupFlg;
			buffer[20] = ucMobileSup;
			buffer[21] = ucHoldTimeValueFlg;
			buffer[22] = ucHoldTimeValue;
			buffer[23] = ucInterDevSerNumFlg;
			System.Array.Copy(aucInterDevSerNum, 0, buffer, 24, 4);
			buffer[28] = ucKernelIDFlg;
			buffer[29] = ucKernelID;
			buffer[30] = ucMsgHoldTimeFlg;
			// The last value fills 31 to 33, the end of the buffer.
			System.Array.Copy(aucMsgHoldTime, 0, buffer, 31, 3);
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			// bb must be at least 34 bytes or the indexing and copies throw.
			ucMaxLifeTimeTornFlg = bb[0];
			System.Array.Copy(bb, 1, aucMaxLifeTimeTorn, 0, 2);
			ucMaxNumberTornFlg = bb[3];
			ucMaxNumberTorn = bb[4];
			ucBalanceBeforeGACFlg = bb[5];
			System.Array.Copy(bb, 6, aucBalanceBeforeGAC, 0, 6);
			ucBalanceAfterGACFlg = bb[12];
			System.Array.Copy(bb, 13, aucBalanceAfterGAC, 0, 6);
			ucMobileSupFlg = bb[19];
			ucMobileSup = bb[20];
			ucHoldTimeValueFlg = bb[21];
			ucHoldTimeValue = bb[22];
			ucInterDevSerNumFlg = bb[23];
			System.Array.Copy(bb, 24, aucInterDevSerNum, 0, 4);
			ucKernelIDFlg = bb[28];
			ucKernelID = bb[29];
			ucMsgHoldTimeFlg = bb[30];
			System.Array.Copy(bb, 31, aucMsgHoldTime, 0, 3);
		}
	}
}
