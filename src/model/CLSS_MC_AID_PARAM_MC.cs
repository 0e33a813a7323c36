/*
 * Converts a per-application contactless parameter set to and from an 819-byte big-endian layout.
 * Two ints lead, then a 2-byte length and three 256-byte DOL areas, several single-byte options,
 * four 6-byte arrays and two 3-byte arrays. serialToBuffer and serialFromBuffer use the same
 * hard-coded offsets, so moving a field means changing both methods and whatever reads the bytes
 * on the other side.
 */
namespace com.jalrera.mposapi.model
{
	public class CLSS_MC_AID_PARAM_MC
	{
		public int FloorLimit;
		public int Threshold;
		public short usUDOLLen;
		public byte[] uDOL;
		public byte TargetPer;
		public byte MaxTargetPer;
		public byte FloorLimitCheck;
		public byte RandTransSel;
		public byte VelocityCheck;
		public byte[] TACDenial;
		public byte[] TACOnline;
		public byte[] TACDefault;
		public byte[] AcquirerId;
		public byte[] dDOL;
		public byte[] tDOL;
		public byte[] Version;
		public byte ForceOnline;
		public byte[] MagAvn;
		public byte ucMagSupportFlg;
		public byte ucMagStrCVMCapWithCVM;
		public byte ucMagStrCVMCapNoCVM;
		public byte ucKernelConfig;
		public byte ucRFU;
		public CLSS_MC_AID_PARAM_MC()
		{
			uDOL = new byte[256];
			TACDenial = new byte[6];
			TACOnline = new byte[6];
			TACDefault = new byte[6];
			AcquirerId = new byte[6];
			dDOL = new byte[256];
			tDOL = new byte[256];
			Version = new byte[3];
			MagAvn = new byte[3];
		}
		public byte[] serialToBuffer()
		{
			// 4 + 4 + 2 + 256 + 5 + 24 + 256 + 256 + 3 + 1 + 3 + 5 = 819; the last field sits at
			// 818.
			byte[] buffer = new byte[819];
			buffer[0] = (byte)(FloorLimit >> 24);
			buffer[1] = (byte)(FloorLimit >> 16);
			buffer[2] = (byte)(FloorLimit >> 8);
			buffer[3] = (byte)(FloorLimit & 255);
			buffer[4] = (byte)(Threshold >> 24);
			buffer[5] = (byte)(Threshold >> 16);
			buffer[6] = (byte)(Threshold >> 8);
			buffer[7] = (byte)(Threshold & 255);
			// For a length from 0 to 32767 the quotient and remainder are the high and low bytes:
			// 300 is written as 01 2C.
			buffer[8] = (byte)(usUDOLLen / 256);
			buffer[9] = (byte)(usUDOLLen % 256);
			// All 256 bytes are always copied whatever usUDOLLen holds; the length travels
			// separately and nothing here checks it against the array.
			System.Array.Copy(uDOL, 0, buffer, 10, 256);
			buffer[266] = TargetPer;
			buffer[267] = MaxTargetPer;
			buffer[268] = FloorLimitCheck;
			buffer[269] = RandTransSel;
			buffer[270] = VelocityCheck;
			// Each array field must be at least as long as its fixed copy length or Array.Copy
			// throws; extra bytes are dropped.
			System.Array.Copy(TACDenial, 0, buffer, 271, 6);
			System.Array.Copy(TACOnline, 0, buffer, 277, 6);
			System.Array.Copy(TACDefault, 0, buffer, 283, 6);
			System.Array.Copy(AcquirerId, 0, buffer, 289, 6);
			System.Array.Copy(dDOL, 0, buffer, 295, 256);
			System.Array.Copy(tDOL, 0, buffer, 551, 256);
			System.Array.Copy(Version, 0, buffer, 807, 3);
			buffer[810] = ForceOnline;
			System.Array.Copy(MagAvn, 0, buffer, 811, 3);
			buffer[814] = ucMagSupportFlg;
			buffer[815] = ucMagStrCVMCapWithCVM;
			buffer[816] = ucMagStrCVMCapNoCVM;
			buffer[817] = ucKernelConfig;
			buffer[818] = ucRFU;
			return buffer;
		}
		public void serialFromBuffer(byte[] bb)
		{
			// bb must be at least 819 bytes; the shifts restore the int exactly, so a negative
			// limit written above reads back negative.
			FloorLimit = (bb[0] << 24) + (bb[1] << 16) + (bb[2] << 8) + bb[3];
			Threshold = (bb[4] << 24) + (bb[5] << 16) + (bb[6] << 8) + bb[7];
			// Rebuilds the length from its two bytes: 01 2C gives (1 << 8) + 44 = 300.
			usUDOLLen = (short)((bb[8] << 8) + bb[9]);
			System.Array.Copy(bb, 10, uDOL, 0, 256);
			TargetPer = bb[266];
			MaxTargetPer = bb[267];
			FloorLimitCheck = bb[268];
			RandTransSel = bb[269];
			VelocityCheck = bb[270];
			System.Array.Copy(bb, 271, TACDenial, 0, 6);
			System.Array.Copy(bb, 277, TACOnline, 0, 6);
			System.Array.Copy(bb, 283, TACDefault, 0, 6);
			System.Array.Copy(bb, 289, AcquirerId, 0, 6);
			System.Array.Copy(bb, 295, dDOL, 0, 256);
			System.Array.Copy(bb, 551, tDOL, 0, 256);
			System.Array.Copy(bb, 807, Version, 0, 3);
			ForceOnline = bb[810];
			System.Array.Copy(bb, 811, MagAvn, 0, 3);
			ucMagSupportFlg = bb[814];
			ucMagStrCVMCapWithCVM = bb[815];
			ucMagStrCVMCapNoCVM = bb[816];
			ucKernelConfig = bb[817];
			ucRFU = bb[818];
		}
	}
}
