using System;
namespace com.jalrera.mposapi.model
{
	public class CLSS_TM_AID_LIST
	{
		public byte ucAidLen;
		public byte[] aucAID;
		public byte ucSelFlg;
		public byte ucKernType;
		public CLSS_TM_AID_LIST()
		{
			aucAID = new byte[17];
		}
		public byte[] serialToBuffer()
		{
			byte[] bufferedStream = new byte[20];
			bufferedStream[0] = ucAidLen;
			Array.Copy(aucAID, 0, bufferedStream, 1, 17);
			bufferedStream[18] = ucSelFlg;
			bufferedStream[19] = ucKernType;
			return bufferedStream;
		}
		public void serialFromBuffer(byte[] bb)
		{
			ucAidLen = bb[0];
			Array.Copy(bb, 1, aucAID, 0, 17);
			ucSelFlg = bb[18];
			ucKernType = bb[19];
		}
	}
}
