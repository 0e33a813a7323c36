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
			byte[] bufferedStream = new byte[21];
			bufferedStream[0] = (byte)(ulAmntAuth >> 24);
			bufferedStream[1] = (byte)(ulAmntAuth >> 16);
			bufferedStream[2] = (byte)(ulAmntAuth >> 8);
			bufferedStream[3] = (byte)(ulAmntAuth & 255);
			bufferedStream[4] = (byte)(ulAmntOther >> 24);
			bufferedStream[5] = (byte)(ulAmntOther >> 16);
			bufferedStream[6] = (byte)(ulAmntOther >> 8);
			bufferedStream[7] = (byte)(ulAmntOther & 255);
			bufferedStream[8] = (byte)(ulTransNo >> 24);
			bufferedStream[9] = (byte)(ulTransNo >> 16);
			bufferedStream[10] = (byte)(ulTransNo >> 8);
			bufferedStream[11] = (byte)(ulTransNo & 255);
			bufferedStream[12] = ucTransType;
			System.Array.Copy(aucTransDate, 0, bufferedStream, 13, 4);
			System.Array.Copy(aucTransTime, 0, bufferedStream, 17, 4);
			return bufferedStream;
		}
		public void serialFromBuffer(byte[] bb)
		{
			ulAmntAuth = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			ulAmntOther = (bb[4] << 24) + (bb[5] << 16) + (bb[6] << 8) + bb[7];
			ulTransNo = (bb[8] << 24) + (bb[9] << 16) + (bb[10] << 8) + bb[11];
			ucTransType = bb[12];
			System.Array.Copy(bb, 13, aucTransDate, 0, 4);
			System.Array.Copy(bb, 17, aucTransTime, 0, 4);
		}
	}
}
