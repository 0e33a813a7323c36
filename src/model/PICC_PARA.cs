/*
 * Holds reader parameters and converts them to and from the 128-byte block exchanged by
 * PiccManager.piccSetup. Most settings are single bytes in pairs named *_w and *_val at fixed
 * offsets. card_buffer_val and wait_retry_limit_val take two bytes each, high byte first.
 * serialToBuffer and serialFromBuffer use the same offsets.
 */
using System;

namespace com.jalrera.mposapi.model
{
    public class PICC_PARA
    {
        /// <summary>
        /// Array sizes match the slots these fields occupy in the block: 5, 12 and 76 bytes.
        /// </summary>
        public PICC_PARA(){
            drv_ver = new byte[5];
            drv_date = new byte[12];
            reserved = new byte[76];
        }

        public byte[] serialToBuffer()
        {
            // Layout: drv_ver at 0-4, drv_date at 5-16 and single bytes from 17 on. The two 16-bit
            // values sit at 24-25 and 27-28, and reserved at 47-122. Bytes 123-127 stay zero.
            byte[] bb = new byte[128];
            Array.Copy(drv_ver, 0, bb, 0, 5);
            Array.Copy(drv_date, 0, bb, 5, 12);
            bb[17] = a_conduct_w;
            bb[18] = a_conduct_val;
            bb[19] = m_conduct_w;
            bb[20] = m_conduct_val;
            bb[21] = b_modulate_w;
            bb[22] = b_modulate_val;
            bb[23] = card_buffer_w;
            // High byte first: 300 is stored as 1 and 44.
            bb[24] = (byte)(card_buffer_val / 256);
            bb[25] = (byte)(card_buffer_val % 256);
            bb[26] = wait_retry_limit_w;
            bb[27] = (byte)(wait_retry_limit_val / 256);
            bb[28] = (byte)(wait_retry_limit_val % 256);
            bb[29] = card_type_check_w;
            bb[30] = card_type_check_val;
            bb[31] = card_RxThreshold_w;
            bb[32] = card_RxThreshold_val;
            bb[33] = f_modulate_w;
            bb[34] = f_modulate_val;
            bb[35] = a_modulate_w;
            bb[36] = a_modulate_val;
            bb[37] = a_card_RxThreshold_w;
            bb[38] = a_card_RxThreshold_val;
            bb[39] = a_card_antenna_gain_w;
            bb[40] = a_card_antenna_gain_val;
            bb[41] = b_card_antenna_gain_w;
            bb[42] = b_card_antenna_gain_val;
            bb[43] = f_card_antenna_gain_w;
            bb[44] = f_card_antenna_gain_val;
            bb[45] = f_card_RxThreshold_w;
            bb[46] = f_card_RxThreshold_val;
            Array.Copy(reserved, 0, bb, 47, 76);
            return bb;
        }

        /// <summary>
        /// Needs at least 123 bytes and reads the offsets serialToBuffer writes; bytes 123-127 are
        /// ignored.
        /// </summary>
        public void serialFromBuffer(byte[] bb)
        {
            Array.Copy(bb, 0, drv_ver, 0, 5);
            Array.Copy(bb, 5, drv_date, 0, 12);
            a_conduct_w = bb[17];
            a_conduct_val = bb[18];
            m_conduct_w = bb[19];
            m_conduct_val = bb[20];
            b_modulate_w = bb[21];
            b_modulate_val = bb[22];
            card_buffer_w = bb[23];
            // The value is rebuilt from its high and low bytes and cast to short, so stored bytes
            // 0xFF 0xFF come back as -1.
            card_buffer_val = (short)(bb[24] * 256 + bb[25]);
            wait_retry_limit_w = bb[26];
            wait_retry_limit_val = (short)(bb[27] * 256 + bb[28]);
            card_type_check_w = bb[29];
            card_type_check_val = bb[30];
            card_RxThreshold_w = bb[31];
            card_RxThreshold_val = bb[32];
            f_modulate_w = bb[33];
            f_modulate_val = bb[34];
            a_modulate_w = bb[35];
            a_modulate_val = bb[36];
            a_card_RxThreshold_w = bb[37];
            a_card_RxThreshold_val = bb[38];
            a_card_antenna_gain_w = bb[39];
            a_card_antenna_gain_val = bb[40];
            b_card_antenna_gain_w = bb[41];
            b_card_antenna_gain_val = bb[42];
            f_card_antenna_gain_w = bb[43];
            f_card_antenna_gain_val = bb[44];
            f_card_RxThreshold_w = bb[45];
            f_card_RxThreshold_val = bb[46];
            Array.Copy(bb, 47, reserved, 0, 76);
        }
        /// <summary>
        /// Only the constructor assigns these arrays; serialFromBuffer copies into them, so
        /// references held elsewhere see the new contents.
        /// </summary>
        public byte[] drv_ver;
        public byte[] drv_date;
        public byte a_conduct_w;
        public byte a_conduct_val;
        public byte m_conduct_w;
        public byte m_conduct_val;
        public byte b_modulate_w;
        public byte b_modulate_val;
        public byte card_buffer_w;
        public Int16 card_buffer_val;
        public byte wait_retry_limit_w;
        public Int16 wait_retry_limit_val;
        public byte card_type_check_w;
        public byte card_type_check_val;
        public byte card_RxThreshold_w;
        public byte card_RxThreshold_val;
        public byte f_modulate_w;
        public byte f_modulate_val;
        public byte a_modulate_w;
        public byte a_modulate_val;
        public byte a_card_RxThreshold_w;
        public byte a_card_RxThreshold_val;
        public byte a_card_antenna_gain_w;
        public byte a_card_antenna_gain_val;
        public byte b_card_antenna_gain_w;
        public byte b_card_antenna_gain_val;
        public byte f_card_antenna_gain_w;
        public byte f_card_antenna_gain_val;
        public byte f_card_RxThreshold_w;
        public byte f_card_RxThreshold_val;
        public byte[] reserved;
    }
}
