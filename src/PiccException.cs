/*
 * Maps a raw error code to one of the negative PICC_ERR constants and builds the exception message
 * from it. The constructor and searchMessage do this mapping separately in the same way: -65535 is
 * kept as it is, and any other code is subtracted from PICC_ERR_START. The message is the matching
 * text followed by the mapped code in decimal and hex.
 */
using System;

namespace com.jalrera.mposapi
{
public class PiccException : Exception
{
	/// <summary>
	/// Each constant is this base minus a raw code, so subtracting a raw code from the base gives
	/// its constant.
	/// </summary>
	public const int PICC_ERR_START = (-0x50000);
	public const int PICC_ERR_PARAMETER = (PICC_ERR_START - 1);
	public const int PICC_ERR_NOT_OPEN = (PICC_ERR_START - 2);
	public const int PICC_ERR_NOT_SEARCH_CARD = (PICC_ERR_START - 3);
	public const int PICC_ERR_CARD_TOO_MANY = (PICC_ERR_START - 4);
	public const int PICC_ERR_PROTOCOL = (PICC_ERR_START - 5);
	public const int PICC_ERR_CARD_NO_ACTIVATION = (PICC_ERR_START - 19);		
	public const int PICC_ERR_MUTI_CARD = (PICC_ERR_START - 20);
	public const int PICC_ERR_TIMEOUT = (PICC_ERR_START - 21);
	public const int PICC_ERR_PROTOCOL2 = (PICC_ERR_START - 22);
	public const int PICC_ERR_IO = (PICC_ERR_START - 23);
	public const int PICC_ERR_M1_CARD_VERIFY = (PICC_ERR_START - 24);
	public const int PICC_ERR_FAN_NOT_VERIFY = (PICC_ERR_START - 25);
	public const int PICC_ERR_DATA_BLOCK = (PICC_ERR_START - 26);
	public const int PICC_ERR_CARD_SENSE = (PICC_ERR_START - 27);
	public const int PICC_ERR_CARD_STATUS = (PICC_ERR_START - 28);

	public const int PICC_ERR_NOT_CALL = (PICC_ERR_START - 255);
	/// <summary>
	/// Holds the mapped negative code, not the raw code passed to the constructor.
	/// </summary>
	public int exceptionCode;

	public PiccException(int code) :base(searchMessage(code))	
	{
		// -65535 passes through unchanged. Any other code c becomes PICC_ERR_START - c; for
		// example, 3 gives -0x50003, which is PICC_ERR_NOT_SEARCH_CARD.
		if(code == -65535)
			exceptionCode = -65535;
		else
			exceptionCode = (PICC_ERR_START - code);
	}

	private static String searchMessage(int messageId)
	{
		String message = "";
		
		// Repeats the constructor's mapping, so the switch sees the same value that ends up in
		// exceptionCode.
		if(messageId != -65535)
			messageId = (PICC_ERR_START - messageId);

		switch(messageId)
	        {                                                
			case PICC_ERR_PARAMETER: message = "Parameter error";
			break;
			case PICC_ERR_NOT_OPEN: message = "RF module close";
			break;
			case PICC_ERR_NOT_SEARCH_CARD: message = "No specific card in sensing area";
			break;
			case PICC_ERR_CARD_TOO_MANY: message = "Too much card in sensing area(communication conflict)";
			break;
			case PICC_ERR_PROTOCOL: message = "Protocol error(The data reeponse from card breaches the agreement)";
			break;
			case PICC_ERR_CARD_NO_ACTIVATION: message = "Card not activated";
			break;
			case PICC_ERR_MUTI_CARD: message = "Multi-card conflict";
			break;
			case PICC_ERR_TIMEOUT: message = "No response timeout";
			break;
			case PICC_ERR_PROTOCOL2: message = "Protocol error";
			break;
			case PICC_ERR_IO: message = "Communication transmission error";
			break;
			case PICC_ERR_M1_CARD_VERIFY: message = "M1 Card authentication failure.";
			break;
			case PICC_ERR_FAN_NOT_VERIFY: message = "Sector is not certified";
			break;
			case PICC_ERR_DATA_BLOCK: message = "The data format of value block is incorrect.";
			break;	
			case PICC_ERR_CARD_SENSE: message = "Card is still in sensing area.";
			break;	
			case PICC_ERR_CARD_STATUS: message = "Card status error(If A/B card call M1 card interface, or M1 card call PiccIsoCommand interface)";
			break;
			case PICC_ERR_NOT_CALL: message = "Interface chip does not exist or abnormal.";
			break;                                           
			case -65535:     message = "Unsupported function";                        
	    	        break;   		
			// Codes not listed here leave the text empty, so the message is only the numeric
			// suffix.
			default:
			break;
		};
				
		// Raw code 3 yields "No specific card in sensing area(-327683, -0x50003)". Raw code -65535
		// yields "Unsupported function(-65535, -0xffff)".
		message += String.Format("({0:d}, -0x{1:x})", messageId, -messageId);
		return message;
	}
}
}
