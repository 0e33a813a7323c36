using System;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
public class PedManager
{
	public const byte PED_DECRYPT = 0;
	public const byte PED_ENCRYPT = 1;
				
	public const int PED_TLK = 1;
	public const int PED_TMK = 2;
	public const int PED_TPK = 3;
	public const int PED_TAK = 4;
	public const int PED_TDK = 5;
	public const int PED_TIK = 6;
		
	public const byte PED_MAC_MODE_ANSIX9_9 = 0;
	public const byte PED_MAC_MODE_1 = 1;
	public const byte PED_MAC_MODE_ANSIX9_19 = 2;
			
	public const byte PED_PINBLOCK_ISO9564_0 = 0;
	public const byte PED_PINBLOCK_ISO9564_1 = 1;
	public const byte PED_PINBLOCK_ISO9564_3 = 2;
	public const byte PED_PINBLOCK_HK_EPS = 3;
			
			
	/// <summary>
	/// These values are for the KeyVarType argument of pedDukptDes.
	/// </summary>
	public const byte PED_DUKPT_DES_WITH_MAC_KEY = 0;
	public const byte PED_DUKPT_DES_WITH_DES_KEY = 1;
	public const byte PED_DUKPT_DES_WITH_PIN_KEY = 2;
	/// <summary>
	/// These values are for its Mode argument, so they share numbers with the key variant constants
	/// above without clashing.
	/// </summary>
	public const byte PED_DUKPT_DES_EBC_DECRYPTION = 0;
	public const byte PED_DUKPT_DES_EBC_ENCRYPTION = 1;
	public const byte PED_DUKPT_DES_CBC_DECRYPTION = 2;
	public const byte PED_DUKPT_DES_CBC_ENCRYPTION = 3;
			
	private Proto proto;
			
	public PedManager()
	{
		// All PedManager instances share the single Proto instance.
		proto = Proto.getInstance();
	}
		
	public class RsaRecoverOutput
	{
		public byte[] pucData = null;
		public byte[] pucKeyInfo = null;
					
		public RsaRecoverOutput(int dataLen)
		{
			pucData = new byte[dataLen];
			pucKeyInfo = new byte[128];
		}
	}
		
	public class PinDukptOutput
	{
		public byte[] pinBlockOut = null;
		public byte[] ksnOut = null;
					
		public PinDukptOutput()
		{
			pinBlockOut = new byte[8];
			ksnOut = new byte[10];
		}
	}
		
	public class MacDukptOutput
	{
		public byte[] macOut = null;
		public byte[] ksnOut = null;
		
		public MacDukptOutput()
		{
			macOut = new byte[8];		
			ksnOut = new byte[10];
		}
	}
		
	public class DukptDesOutput
	{
		public byte[] dataOut = null;
		public byte[] ksnOut = null;
				
		public DukptDesOutput(int dataInLen)
		{
			dataOut = new byte[dataInLen];
			ksnOut = new byte[10];
		}
	}
			
	public void pedWriteKey(com.jalrera.mposapi.model.ST_KEY_INFO keyInfoIn, com.jalrera.mposapi.model.ST_KCV_INFO kcvInfoIn)
	{
		RespCode resp = new RespCode();
		// This changes the caller's object. It is set before serialising so the buffer is built
		// from the write-key form of the KCV info.
		kcvInfoIn.isForGetKcv = false;
		byte[] keyInfoBuffer = keyInfoIn.serialToBuffer();
		byte[] kcvInfoBuffer = kcvInfoIn.serialToBuffer();
		// The payload is the key info immediately followed by the KCV info, with no length between
		// them.
		byte[] inBuffer = new byte[keyInfoBuffer.Length + kcvInfoBuffer.Length];
		Array.Copy(keyInfoBuffer, 0, inBuffer, 0, keyInfoBuffer.Length);
		Array.Copy(kcvInfoBuffer, 0, inBuffer, keyInfoBuffer.Length, kcvInfoBuffer.Length);
					
		try
		{
			// Transport errors propagate unchanged. Only a nonzero device response code becomes a
			// PedException.
			proto.sendRecv(Cmd.CmdType.PED_WRITE_KEY, inBuffer, resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
							
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	public byte[] pedGetMac(byte KeyIdx, byte[] DataIn, int DataInLen, byte Mode)
	{
		RespCode resp = new RespCode();
		byte[] inBuffer = new byte[4 + DataInLen];
		inBuffer[0] = KeyIdx;
		// The data length is sent big-endian in 2 bytes, so it must stay at or below 65535. For
		// example, 300 is sent as 0x01, 0x2C. DataIn must hold at least DataInLen bytes.
		inBuffer[1] = (byte)(DataInLen / 256);
		inBuffer[2] = (byte)(DataInLen % 256);
		Array.Copy(DataIn, 0, inBuffer, 3, DataInLen);
		inBuffer[3 + DataInLen] = Mode;
		
		byte[] outBuffer = new byte[8];
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_MS_GET_MAC, inBuffer, resp, outBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
			return outBuffer;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	public byte[] pedCalcDES(byte KeyIdx, byte[] DataIn, int DataInLen, byte Mode)
	{
		RespCode resp = new RespCode();
		
		// Input is rounded up to whole 8-byte DES blocks and zero-padded, since the new buffer
		// starts as zeros. For example, 13 bytes become 16, and that padded length, not DataInLen,
		// is what goes on the wire.
		int dataPacket = (DataInLen + 7) / 8 * 8;
		byte[] inBuffer = new byte[4 + dataPacket];
		byte[] result = new byte[dataPacket];
		
		inBuffer[0] = KeyIdx;
		inBuffer[1] = (byte)(dataPacket/256);
		inBuffer[2] = (byte)(dataPacket%256);
		
		Array.Copy(DataIn, 0, inBuffer, 3, DataInLen);
		
		inBuffer[3+dataPacket] = Mode;
				
		byte[] buffer = new byte[2+dataPacket];
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_MS_CALC_DES, inBuffer, resp, buffer);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{	
			// The first 2 bytes of the reply are skipped. Only the padded data length after them
			// is returned.
			Array.Copy(buffer, 2, result, 0, dataPacket);
			return result;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
				
	public byte[] pedVerifyPlainPin(byte IccSlot, String ExpPinLenIn, byte Mode, int TimeoutMs)
	{
		byte[] resultBuffer = new byte[2];
		RespCode resp = new RespCode();		
		// Layout is [slot][n][ExpPinLen ASCII][Mode][timeout, 4 bytes big-endian], which is 7 + n
		// bytes.
		byte[] inBuffer = new byte[7 + ExpPinLenIn.Length];
		
		inBuffer[0] = IccSlot;
		inBuffer[1] = (byte)ExpPinLenIn.Length;
		Array.Copy(System.Text.Encoding.ASCII.GetBytes(ExpPinLenIn), 0, inBuffer, 2, ExpPinLenIn.Length);		
		inBuffer[2+ExpPinLenIn.Length] = Mode;
		inBuffer[2+ExpPinLenIn.Length+1] = (byte)(TimeoutMs>>24);
		inBuffer[2+ExpPinLenIn.Length+2] = (byte)(TimeoutMs>>16);
		inBuffer[2+ExpPinLenIn.Length+3] = (byte)(TimeoutMs>>8);
		inBuffer[2+ExpPinLenIn.Length+4] = (byte)(TimeoutMs);
		
		ConfigManager configManager = ConfigManager.getInstance();
		int oldReceiveTimeout = configManager.receiveTimeout;
		// The device waits for PIN entry for up to TimeoutMs, so the receive timeout is lengthened
		// by the same amount. The finally block restores it whether the call succeeds or throws.
		configManager.receiveTimeout += TimeoutMs;
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_ICC_VERIFY_PLAIN_PIN, inBuffer, resp, resultBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		finally
		{
			configManager.receiveTimeout = oldReceiveTimeout;
		}
		
		if(resp.code == 0)
		{
			// A 2-byte result is returned only when the response code is 0.
			return resultBuffer;
		}
		else
		{
			throw new PedException(resp.code);			
		}
		
	}

	public void pedGetKcv(byte KeyType, byte KeyIdx, com.jalrera.mposapi.model.ST_KCV_INFO KcvInfoInOut)
	{
				
		RespCode resp = new RespCode();
		
		// This changes the caller's object. The same object is serialised as the request and then
		// filled from the 4-byte reply.
		KcvInfoInOut.isForGetKcv = true;
		byte[] inBuffer = KcvInfoInOut.serialToBuffer();
		byte[] inputBuffer = new  byte[2+inBuffer.Length];
		inputBuffer[0] = KeyType;
		inputBuffer[1] = KeyIdx;		
		Array.Copy(inBuffer, 0, inputBuffer, 2, inBuffer.Length);
		
		byte[] kcvBuffer = new byte[4];
		
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_GET_KCV, inputBuffer, resp, kcvBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
			KcvInfoInOut.serialFromBuffer(kcvBuffer);
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	
			
	/**
	pedGetVer. Get PED version.

	Syntax:
	 public String pedGetVer()

	Return Value
	The PED version string.
	Throws PedException when the device reports an error.
	**/			
	public String pedGetVer()
	{
		byte[] verBuffer = new byte[17];
		string ver = "";
		RespCode resp = new RespCode();
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_GET_VER, new byte[0], resp, verBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
			// The first reply byte is the version length, and at most 16 ASCII characters follow
			// it in the 17-byte buffer.
			ver = System.Text.Encoding.ASCII.GetString(verBuffer, 1, verBuffer[0]);
			return ver;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
				
	/**
	pedErase. Destroy PED safe area memory's key data and key tag.

	Syntax:
	 public void pedErase()

	Return Value
	Throws PedException when the device reports an error.
	**/
	public void pedErase()
	{
		RespCode resp = new RespCode();
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_ERASE, new byte[0], resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
		
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}


			
	/**	
	pedSetKeyTag. Writing key tag in PED.
	Syntax:
		public void pedSetKeyTag(byte[] KeyTagIn)
	Arguments
		Argument	Description
		KeyTagIn[in]	Key tag data.
	Return Value
	Throws PedException when the device reports an error.
**/		
	public void pedSetKeyTag(byte[] KeyTagIn)
	{
		RespCode resp = new RespCode();
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_SET_KEY_TAG, KeyTagIn, resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
							
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	/**
	pedWriteRsaKey. Writing RSA key in PED.

	Syntax:
		public void pedWriteRsaKey(byte RSAKeyIndex, com.jalrera.mposapi.model.ST_RSA_KEY pstRsakeyIn)
	Arguments
		Argument	Description
		RSAKeyIndex[in]	RSA key index.
		pstRsakeyIn[in]	Data of RSA key.

	Return Value
	Throws PedException when the device reports an error.
**/			
	public void pedWriteRsaKey(byte RSAKeyIndex, com.jalrera.mposapi.model.ST_RSA_KEY pstRsakeyIn)
	{
		RespCode resp = new RespCode();
		byte[] serialRsaKey = pstRsakeyIn.serialToBuffer();
		// The RSA key index byte comes first, then the serialised key.
		byte[] serialBuf = new byte[1+serialRsaKey.Length];
		serialBuf[0] = RSAKeyIndex;
		
		Array.Copy(serialRsaKey, 0, serialBuf, 1, serialRsaKey.Length);

		try
		{
			proto.sendRecv(Cmd.CmdType.PED_WRITE_RSA_KEY, serialBuf, resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
							
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	/**
	pedRsaRecover. Calculate RSA recovery and read RSA key.

	Syntax:
	 public RsaRecoverOutput pedRsaRecover(byte RSAKeyIndex, byte[] pucDataIn, byte[] pucDataOut, byte[] pucKeyInfoOut)
	Arguments

		Argument	Description	
		RSAKeyIndex [in]	RSA key index.	
		pucDataIn [in]	Data input of the RSA algorithm.	
		pucDataOut [out]	Data output, receives as many bytes as pucDataIn holds.	
		pucKeyInfoOut [out]	The information of RSA key, 128 bytes are written when not null.

	Return Value
	Throws PedException when the device reports an error or the response length does not match.
**/					
	public RsaRecoverOutput pedRsaRecover(byte RSAKeyIndex, byte[] pucDataIn, byte[] pucDataOut, byte[] pucKeyInfoOut)
	{
		RespCode resp = new RespCode();
		byte[] buffer = new byte[5 + pucDataIn.Length];
		buffer[0] = RSAKeyIndex;
		// The input length is sent as 4 bytes, big-endian.
		buffer[1] = (byte)(pucDataIn.Length >> 24);
		buffer[2] = (byte)(pucDataIn.Length >> 16);
		buffer[3] = (byte)(pucDataIn.Length >> 8);
		buffer[4] = (byte)(pucDataIn.Length & 0xFF);
		
		Array.Copy(pucDataIn, 0, buffer, 5, pucDataIn.Length);


		// 640 bytes caps the reply at input length plus 128. For example, 256 bytes of input give
		// a 384-byte reply.
		byte[] outBuffer = new byte[640];

		RsaRecoverOutput rro = new RsaRecoverOutput(pucDataIn.Length);
		
		try
		{
			int respBufferLen = proto.sendRecv(Cmd.CmdType.PED_RSA_RECOVER, buffer, resp, outBuffer);
		 	

			// A zero response code alone is not accepted. The reply must be exactly the input
			// length plus 128 bytes of key info. If the lengths differ, this throws PedException
			// with whatever code came back, which may be 0.
			if(resp.code == 0 && respBufferLen-128 == pucDataIn.Length)
			{
				Array.Copy(outBuffer, 0, pucDataOut, 0, pucDataIn.Length);// dataout
		
				// Key info is optional for the caller, but pucDataOut must be non-null and hold
				// the input length.
				if(pucKeyInfoOut != null)
					Array.Copy(outBuffer, pucDataIn.Length, pucKeyInfoOut, 0, 128);// key info
				Array.Copy(outBuffer, 0, rro.pucData, 0, pucDataIn.Length);
				Array.Copy(outBuffer, pucDataIn.Length, rro.pucKeyInfo, 0, 128);

				return rro;
			}		
			else
			{
				throw new PedException(resp.code);			
			}
		}
		catch(Exception)
		{
			throw;
		}
	}
			
			
			
	/**
	pedSetFunctionKey. Configure specific key's function (enable or disable).

	Syntax:
	 public void pedSetFunctionKey(byte ucKey)
	Arguments
		ucKey[in]	Function key setting.
	Return Value
	Throws PedException when the device reports an error.
	*/
	public void pedSetFunctionKey(byte ucKey)
	{
		RespCode resp = new RespCode();
		byte[] inBuf = new byte[1];
		inBuf[0] = ucKey;
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_SET_FUNCKEY, inBuf, resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
							
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
			
			
		
	/**
	pedWriteTIK. Writing TIK in PED

	Syntax:
	 public void pedWriteTIK(byte GroupIdx, byte SrcKeyIdx, byte KeyLen,byte[] KeyValueIn, byte[] KsnIn, com.jalrera.mposapi.model.ST_KCV_INFO KcvInfoIn)
	Arguments
		Argument	Description
		GroupIdx[in]	Group index
		SrcKeyIdx[in]	Protection key index
		KeyLen[in]	Key length
		KeyValueIn[in]	Key data
		KsnIn[in]	Initial KSN, length 10 bytes
		KcvInfoIn[in]	KCV info structure.

	Return Value
	Throws PedException when the device reports an error.
	**/		
	public void pedWriteTIK(byte GroupIdx, byte SrcKeyIdx, byte KeyLen,byte[] KeyValueIn, byte[] KsnIn, com.jalrera.mposapi.model.ST_KCV_INFO KcvInfoIn)
	{
		RespCode resp = new RespCode();
		byte[] kcvInfo = KcvInfoIn.serialToBuffer();
		// Layout is [group][src key][KeyLen][key, KeyLen bytes][KSN, 10 bytes][KCV info]. KsnIn
		// must hold at least 10 bytes.
		byte[] inBuffer = new byte[3 + KeyLen + 10 + kcvInfo.Length];
		inBuffer[0] = GroupIdx;
		inBuffer[1] = SrcKeyIdx;
		inBuffer[2] = KeyLen;
		
		Array.Copy(KeyValueIn, 0, inBuffer, 3, KeyLen);
		Array.Copy(KsnIn, 0, inBuffer, 3+KeyLen, 10);
		Array.Copy(kcvInfo, 0, inBuffer, 3+KeyLen+10, kcvInfo.Length);
			
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_WRITE_TIK, inBuffer, resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
							
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	/**
	pedGetDukptKSN. Get current KSN.
	Syntax:
	 public byte[] pedGetDukptKSN(byte GroupIdx)
	Arguments
		Argument	Description
		GroupIdx[in]	Group index

	Return Value
		The 10-byte KSN.
	Throws PedException when the device reports an error.
	**/				
	public byte[] pedGetDukptKSN(byte GroupIdx)
	{
		byte[] ksn = new byte[10];
		RespCode resp = new RespCode();
		byte[] ksnIn = new byte[1];
		ksnIn[0] = GroupIdx;
			
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_DUKPT_GET_KSN, ksnIn, resp, ksn);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
			return ksn;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	/**
	pedDukptIncreaseKsn. Increase KSN.
	Syntax:
	 public void pedDukptIncreaseKsn(byte GroupIdx)
	Arguments
		Argument	Description
		GroupIdx[in]	Group index

	Return Value
	Throws PedException when the device reports an error.
	**/		
	public void pedDukptIncreaseKsn(byte GroupIdx)
	{
		RespCode resp = new RespCode();
		byte[] ksnIn = new byte[1];
		ksnIn[0] = GroupIdx;
	
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_DUKPT_INCREASE_KSN, ksnIn, resp, new byte[0]);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{
		
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	/**
	pedGetPinBlock. Get PinBlock
	Syntax:
	 public byte[] pedGetPinBlock(byte KeyIdx, String ExpPinLenIn, byte[] DataIn, byte Mode, int TimeOutMs)
	Arguments
		Argument	Description
		KeyIdx[in]	Key index
		ExpPinLenIn[in]	The expected PIN lengths.
		DataIn[in]	PAN No., may be null.
		Mode[in]	Block encryption mode.
		TimeOutMs[in]	Timeout in milliseconds, added to the receive timeout while waiting.
	Return Value
	The 8-byte PinBlock.
	Throws PedException when the device reports an error.
		*/		
	public byte[] pedGetPinBlock(byte KeyIdx, String ExpPinLenIn, byte[] DataIn, byte Mode, int TimeOutMs)
	{
		byte[] pinBlockOut = new byte[8];
		RespCode resp = new RespCode();
		byte panLen = 0;
		if(DataIn == null)
		{
			panLen = 0;
		}
		else
		{
			// The length is sent in one byte, so the PAN must be shorter than 256 bytes. A null
			// PAN is sent as length 0 with no PAN bytes.
			panLen = (byte)DataIn.Length;
		}
		
		// Layout is [KeyIdx][n][ExpPinLen ASCII, n bytes][panLen][PAN][Mode][timeout, 4 bytes
		// big-endian], which is 8 + n + panLen bytes. ASCII gives one byte per char, so n matches
		// the string length.
		byte[] inBuffer = new byte[8+ExpPinLenIn.Length+panLen];
		inBuffer[0] = KeyIdx;
		inBuffer[1] = (byte)ExpPinLenIn.Length;
		Array.Copy(System.Text.Encoding.ASCII.GetBytes(ExpPinLenIn), 0, inBuffer, 2, ExpPinLenIn.Length);
		inBuffer[2+ExpPinLenIn.Length] = panLen;
		
		if(DataIn != null)
		{
			Array.Copy(DataIn, 0, inBuffer, 2+ExpPinLenIn.Length+1, panLen);
		}
		
		inBuffer[2+ExpPinLenIn.Length+1+panLen] = Mode;
		
		inBuffer[2+ExpPinLenIn.Length+1+panLen+1] = (byte)(TimeOutMs>>24);
		inBuffer[2+ExpPinLenIn.Length+1+panLen+2] = (byte)(TimeOutMs>>16);
		inBuffer[2+ExpPinLenIn.Length+1+panLen+3] = (byte)(TimeOutMs>>8);
		inBuffer[2+ExpPinLenIn.Length+1+panLen+4] = (byte)(TimeOutMs);
		
		
		ConfigManager configManager = ConfigManager.getInstance();
		int oldReceiveTimeout = configManager.receiveTimeout;
		// Lengthened for the PIN-entry wait and restored in finally on every path.
		configManager.receiveTimeout += TimeOutMs;
		
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_MS_GET_PIN, inBuffer, resp, pinBlockOut);
		}
		catch(Exception)
		{
			throw;
		}
		finally
		{
			configManager.receiveTimeout = oldReceiveTimeout;
		}
		
		if(resp.code == 0)
		{
			return pinBlockOut;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
			
			
	/**
	Get PinBlock with DUKPT.
	Syntax:
	 public PinDukptOutput pedGetPinDukpt(byte GroupIdx, String ExpPinLenIn, byte[] DataIn, byte[] KsnOut, byte[] PinBlockOut, byte Mode, int TimeoutMs)
	Arguments
		Argument	Description
		GroupIdx[in]	Group index
		ExpPinLenIn[in]	The expected PIN lengths.
		DataIn[in]	PAN No., may be null.
		KsnOut[out]	Current KSN, 10 bytes
		PinBlockOut[out]	PIN Block, 8 bytes
		Mode[in]	Encryption mode
		TimeoutMs[in]	Timeout in milliseconds, added to the receive timeout while waiting.

	Return Value
	Throws PedException when the device reports an error.
	**/		
	public PinDukptOutput pedGetPinDukpt(byte GroupIdx, String ExpPinLenIn, byte[] DataIn, byte[] KsnOut, byte[] PinBlockOut, byte Mode, int TimeoutMs)
	{		
		RespCode resp = new RespCode();
		byte panLen = 0;
	
		if(DataIn == null)
		{
			panLen = 0;
		}
		else
		{
			// The length is sent in one byte, so the PAN must be under 256 bytes. A null PAN is
			// sent as length 0.
			panLen = (byte)DataIn.Length;
		}		
		
		byte[] inBuffer = new byte[8+ExpPinLenIn.Length+panLen];
		inBuffer[0] = GroupIdx;
		inBuffer[1] = (byte)ExpPinLenIn.Length;
		Array.Copy(System.Text.Encoding.ASCII.GetBytes(ExpPinLenIn), 0, inBuffer, 2, ExpPinLenIn.Length);
		inBuffer[2+ExpPinLenIn.Length] = panLen;
		if(DataIn != null)
		{
			Array.Copy(DataIn, 0, inBuffer, 2+ExpPinLenIn.Length+1, panLen);
		}
		
		inBuffer[2+ExpPinLenIn.Length+1+panLen] = Mode;
		
		inBuffer[2+ExpPinLenIn.Length+1+panLen+1] = (byte)(TimeoutMs>>24);
		inBuffer[2+ExpPinLenIn.Length+1+panLen+2] = (byte)(TimeoutMs>>16);
		inBuffer[2+ExpPinLenIn.Length+1+panLen+3] = (byte)(TimeoutMs>>8);
		inBuffer[2+ExpPinLenIn.Length+1+panLen+4] = (byte)(TimeoutMs);
		
		byte[] outBuffer = new byte[8+10];
		
		ConfigManager configManager = ConfigManager.getInstance();
		int oldReceiveTimeout = configManager.receiveTimeout;
		// Lengthened for the PIN-entry wait and restored in finally, including when sendRecv
		// throws.
		configManager.receiveTimeout += TimeoutMs;
	
		PinDukptOutput pdo = new PinDukptOutput();
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_DUKPT_GET_PIN, inBuffer, resp, outBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		finally
		{
		 	configManager.receiveTimeout = oldReceiveTimeout;
		}
		
		if(resp.code == 0)
		{
			// The reply is an 8-byte PIN block followed by a 10-byte KSN. Both go into the
			// caller's arrays, which must be non-null, and into the returned object.
			Array.Copy(outBuffer, 0, PinBlockOut, 0, 8);
			Array.Copy(outBuffer, 8, KsnOut, 0, 10);
			Array.Copy(outBuffer, 0, pdo.pinBlockOut, 0, 8);
			Array.Copy(outBuffer, 8, pdo.ksnOut, 0, 10);
		
			return pdo;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
			
	/**
	Get MAC with DUKPT.
	Syntax:
	 public MacDukptOutput pedGetMacDukpt(byte GroupIdx, byte[] DataIn, short DataInLen, byte[] MacOut, byte[] KsnOut, byte Mode)
	Arguments
		Argument	Description
		GroupIdx[in]	Group index
		DataIn[in]	Input data
		DataInLen[in]	Length of input data
		MacOut[out]	Output MAC value, 8 bytes.
		KsnOut[out]	Output KSN, 10 bytes
		Mode[in]	MAC mode

	Return Value
	Throws PedException when the device reports an error.
	**/		
	public MacDukptOutput pedGetMacDukpt(byte GroupIdx, byte[] DataIn, short DataInLen, byte[] MacOut, byte[] KsnOut, byte Mode)
	{
		RespCode resp = new RespCode();
		
		byte[] inBuffer = new byte[4+DataInLen];
		inBuffer[0] = GroupIdx;
		// The same 2-byte big-endian length framing as pedGetMac, with Mode after the data.
		inBuffer[1] = (byte)(DataInLen/256);
		inBuffer[2] = (byte)(DataInLen%256);
		
		Array.Copy(DataIn, 0, inBuffer, 3, DataInLen);
		
		inBuffer[3+DataInLen] = Mode;
		
		byte[] outBuffer = new byte[18];
		
		MacDukptOutput mdo = new MacDukptOutput();
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_DUKPT_GET_MAC, inBuffer, resp, outBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{		
			// The reply is an 8-byte MAC followed by a 10-byte KSN. It is copied to the caller's
			// arrays and to the returned object.
			Array.Copy(outBuffer, 0, MacOut, 0, 8);	
			Array.Copy(outBuffer, 8, KsnOut, 0, 10);				
			Array.Copy(outBuffer, 0, mdo.macOut, 0, 8);
			Array.Copy(outBuffer, 8, mdo.ksnOut, 0, 10);
			return mdo;
		}
		else
		{				
			throw new PedException(resp.code);			
		}
	}
			
	/**
	pedVerifyCipherPin
	
	Syntax:
	 public byte[] pedVerifyCipherPin(byte IccSlot, String ExpPinLenIn, com.jalrera.mposapi.model.RSA_PINKEY RsaPinKeyIn, byte Mode, int TimeoutMs)
	Arguments
		Argument	Description
		IccSlot[in]	Slot of ICC card.
		ExpPinLenIn[in]	The expected PIN lengths.
		RsaPinKeyIn[in]	Key information to encrypt the PIN.
		Mode[in]	Input mode.
		TimeoutMs[in]	Timeout in milliseconds, added to the receive timeout while waiting.

	Return Value
	The 2-byte card response.
	Throws PedException when the device reports an error.
		**/	
	public byte[] pedVerifyCipherPin(byte IccSlot, String ExpPinLenIn, com.jalrera.mposapi.model.RSA_PINKEY RsaPinKeyIn, byte Mode, int TimeoutMs)
	{
		byte[] resultBuffer = new byte[2];
		RespCode resp = new RespCode();		
		// The 284 is 7 framing bytes (slot, length, mode and 4 timeout bytes) plus 277 bytes for
		// the serialised RSA_PINKEY. A key that serialises to a different length changes where
		// Mode and the timeout land.
		byte[] inBuffer = new byte[284 + ExpPinLenIn.Length];
		
		inBuffer[0] = IccSlot;
		inBuffer[1] = (byte)ExpPinLenIn.Length;
		Array.Copy(System.Text.Encoding.ASCII.GetBytes(ExpPinLenIn), 0, inBuffer, 2, ExpPinLenIn.Length);		
		byte[] key = RsaPinKeyIn.serialToBuffer();
		Array.Copy(key, 0, inBuffer, 2+ExpPinLenIn.Length, key.Length);
		inBuffer[2+ExpPinLenIn.Length+key.Length] = Mode;
		inBuffer[2+ExpPinLenIn.Length+key.Length+1] = (byte)(TimeoutMs>>24);
		inBuffer[2+ExpPinLenIn.Length+key.Length+2] = (byte)(TimeoutMs>>16);
		inBuffer[2+ExpPinLenIn.Length+key.Length+3] = (byte)(TimeoutMs>>8);
		inBuffer[2+ExpPinLenIn.Length+key.Length+4] = (byte)(TimeoutMs);
		
		ConfigManager configManager = ConfigManager.getInstance();
		int oldReceiveTimeout = configManager.receiveTimeout;
		// Lengthened for the PIN-entry wait and restored in finally, including when sendRecv
		// throws.
		configManager.receiveTimeout += TimeoutMs;
		
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_ICC_VERIFY_CIPHER_PIN, inBuffer, resp, resultBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		finally
		{
			configManager.receiveTimeout = oldReceiveTimeout;
		}
		
		if(resp.code == 0)
		{
			return resultBuffer;
		}
		else
		{		
			throw new PedException(resp.code);			
		}	
	}
			
	/**
	pedDukptDes
	
	Syntax:
	 public DukptDesOutput pedDukptDes(byte GroupIdx, byte KeyVarType, byte[] pucIV, short DataInLen,byte[] DataIn, byte[] DataOut, byte[] KsnOut, byte Mode)
	Arguments
		Argument	Description
		GroupIdx[in]	Group index
		KeyVarType[in]	Key variant type.
				PED_DUKPT_DES_WITH_MAC_KEY
				PED_DUKPT_DES_WITH_DES_KEY
				PED_DUKPT_DES_WITH_PIN_KEY

		pucIV[in]	Initialization vector, 8 bytes.
		DataInLen[in]	Data length
		DataIn[in]	Input data
		DataOut[out]	Output data
		KsnOut[out]	Current KSN, 10 bytes
		Mode[in]	Encryption mode.
			PED_DUKPT_DES_CBC_DECRYPTION
			PED_DUKPT_DES_CBC_ENCRYPTION
			PED_DUKPT_DES_EBC_DECRYPTION
			PED_DUKPT_DES_EBC_ENCRYPTION

	Return Value
	Throws PedException when the device reports an error.
	**/		
	public DukptDesOutput pedDukptDes(byte GroupIdx, byte KeyVarType, byte[] pucIV, short DataInLen,byte[] DataIn, byte[] DataOut, byte[] KsnOut, byte Mode)
	{
		RespCode resp = new RespCode();
		
		// Layout is [group][KeyVarType][IV, 8 bytes][length, 2 bytes big-endian][data][Mode],
		// which is 13 + DataInLen bytes. pucIV must hold at least 8 bytes.
		byte[] inBuffer = new byte[13+DataInLen];
		inBuffer[0] = GroupIdx;
		inBuffer[1] = KeyVarType;
		Array.Copy(pucIV, 0, inBuffer, 2, 8);
		inBuffer[10] = (byte)(DataInLen/256);
		inBuffer[11] = (byte)(DataInLen%256);
		Array.Copy(DataIn, 0, inBuffer, 12, DataInLen);
		inBuffer[12+DataInLen] = Mode;
		
		// The reply is a 2-byte length, then the data rounded up to 8-byte blocks, then a 10-byte
		// KSN. For example, DataInLen 12 gives 2 + 16 + 10 = 28.
		byte[] outBuffer = new byte[2+(DataInLen + 7)/8 * 8 + 10];
		
		// Sized to the padded length, since the device works in whole 8-byte blocks.
		DukptDesOutput ddo = new DukptDesOutput((DataInLen + 7)/8 * 8);
				
		try
		{
			proto.sendRecv(Cmd.CmdType.PED_DUKPT_DES, inBuffer, resp, outBuffer);
		}
		catch(Exception)
		{
			throw;
		}
		
		if(resp.code == 0)
		{	
			// The reply holds a big-endian result length, then that many data bytes, then the
			// 10-byte KSN. The KSN offset depends on ret_len, not on the padded size used to
			// allocate the buffer.
			int ret_len = outBuffer[0]<<8 | outBuffer[1] & 0xFF;
			Array.Copy(outBuffer, 2, DataOut, 0, ret_len);
			Array.Copy(outBuffer, 2+ret_len, KsnOut, 0, 10);
			Array.Copy(outBuffer, 2, ddo.dataOut, 0, ret_len);
			Array.Copy(outBuffer, 2+ret_len, ddo.ksnOut, 0, 10);
			

			return ddo;
		}
		else
		{
			throw new PedException(resp.code);			
		}
	}
}
}
