/*
 * Converts one terminal AID entry to and from a 20-byte layout: length at 0, 17-byte AID at 1 to
 * 17, then two option bytes.
 */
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
			byte[] buffer = new byte[20];
			// Here the length byte comes before the AID; in CLSS_PRE_PROC_INFO it comes after.
			buffer[0] = ucAidLen;
			Array.Copy(aucAID, 0, buffer, 1, 17);
			buffer[18] = ucSelFlg;
			buffer[19] = ucKernType;
			return buffer;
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
