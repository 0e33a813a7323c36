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
			byte[] bufferedStream = new byte[34];
			bufferedStream[0] = ucMaxLifeTimeTornFlg;
			System.Array.Copy(aucMaxLifeTimeTorn, 0, bufferedStream, 1, 2);
			bufferedStream[3] = ucMaxNumberTornFlg;
			bufferedStream[4] = ucMaxNumberTorn;
			bufferedStream[5] = ucBalanceBeforeGACFlg;
			System.Array.Copy(aucBalanceBeforeGAC, 0, bufferedStream, 6, 6);
			bufferedStream[12] = ucBalanceAfterGACFlg;
			System.Array.Copy(aucBalanceAfterGAC, 0, bufferedStream, 13, 6);
			bufferedStream[19] = ucMobileSupFlg;
			bufferedStream[20] = ucMobileSup;
			bufferedStream[21] = ucHoldTimeValueFlg;
			bufferedStream[22] = ucHoldTimeValue;
			bufferedStream[23] = ucInterDevSerNumFlg;
			System.Array.Copy(aucInterDevSerNum, 0, bufferedStream, 24, 4);
			bufferedStream[28] = ucKernelIDFlg;
			bufferedStream[29] = ucKernelID;
			bufferedStream[30] = ucMsgHoldTimeFlg;
			System.Array.Copy(aucMsgHoldTime, 0, bufferedStream, 31, 3);
			return bufferedStream;
		}
		public void serialFromBuffer(byte[] bb)
		{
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
