/*
 * Holds one EMV application's parameters as a fixed 615-byte record that serialToBuffer writes and
 * serialFromBuffer reads back with matching offsets. Byte arrays are copied at their full
 * allocated size, whatever AidLen holds, and the two int fields are stored big-endian. Reading
 * takes an offset, so a record can be taken from any position in a larger buffer.
 */
using System;


namespace com.jalrera.mposapi.model
{
    /// <summary>
    /// EMV 应用列表
    /// </summary>
    public class EMV_APPLIST
    {
        public byte[] AppName;          //应用显示名称，例如VISA
        public byte[] AID;              //应用标识符
        public byte AidLen;             //应用标识符长度
        public byte SelFlag;            //0：部分名称选择；1；全名称匹配
        public byte Priority;           /**
                                        *	应用选择标识出位0-3: 
                                        *	0000b，无优先权
                                        *	0001b-1110b——优先权级别，1为最高，
                                        *	1111b——保留给发卡行使用
                                        *	应用选择标识位第4位：
                                        *   0：终端对应用的选择和卡片对应用支持相同的优先，
                                        *   1：顺序之内，卡片优先
                                        */
        public byte TargetPer;          //目标百分比
        public byte MaxTargetPer;       //最大目标百分比
        public byte FloorLimitCheck;    //1：需要终端风险管理，厂商实现
        public byte RandTransSel;       //1：需要做随机交易处理
        public byte VelocityCheck;      //1：需要做频率检测
        public int  FloorLimit;         //最低限额
        public int  Threshold;          //阈值
        public byte[] TACDenial;        //拒绝行为代码		TAC-Denial   	
        public byte[] TACOnline;        //联机行为代码		TAC-Online   	
        public byte[] TACDefault;       //默认行为代码		TAC-Default  	
        public byte[] AcquierId;        //收单行标识码高3字节+	此应用下的商户的本地值	安全机智卡F7
        public byte[] dDOL;             //缺省 DDOL	DDOL没有赋值时终端使用
        public byte[] tDOL;             //指定应用使用的 TDOL	TDOL没有赋值时终端使用
        public byte[] Version;          //应用版本
        /// <summary>
        /// Ten bytes carried at the end of the record, at offsets 605-614.
        /// </summary>
        public byte[] RiskManData;

        /// <summary>
        /// These sizes must match the copy lengths in both serialization methods; a shorter array
        /// makes Array.Copy throw.
        /// </summary>
        public EMV_APPLIST() {
            this.AppName = new byte[33];
            this.AID = new byte[17];
            this.TACDenial = new byte[6];
            this.TACOnline = new byte[6];
            this.TACDefault = new byte[6];
            this.AcquierId = new byte[6];
            this.dDOL = new byte[256];
            this.tDOL = new byte[256];
            this.Version = new byte[3];
            this.RiskManData = new byte[10];
        }

	    /** 
	     *serial to buffer
	     */
        public byte[] serialToBuffer() {
            // Layout: AppName 0-32, AID 33-49, the eight single-byte fields 50-57, FloorLimit
            // 58-61, Threshold 62-65, the three TACs at 66, 72 and 78, AcquierId 84-89, dDOL
            // 90-345, tDOL 346-601, Version 602-604 and RiskManData 605-614.
            byte[] buff = new byte[615];
            System.Array.Copy(AppName, 0, buff, 0, 33);
            System.Array.Copy(AID, 0, buff, 33, 17);
            buff[50] = (AidLen);
            buff[51] = (SelFlag);
            buff[52] = (Priority);
            buff[53] = (TargetPer);
            buff[54] = (MaxTargetPer);
            buff[55] = (FloorLimitCheck);
            buff[56] = (RandTransSel);
            buff[57] = (VelocityCheck);
            // Most significant byte first, so a FloorLimit of 5000 (0x1388) becomes 00 00 13 88.
            buff[58] = (byte)(FloorLimit >> 24);
            buff[59] = (byte)(FloorLimit >> 16);
            buff[60] = (byte)(FloorLimit >> 8);
            buff[61] = (byte)(FloorLimit & 0xFF);
            buff[62] = (byte)(Threshold >> 24);
            buff[63] = (byte)(Threshold >> 16);
            buff[64] = (byte)(Threshold >> 8);
            buff[65] = (byte)(Threshold & 0xFF);
            System.Array.Copy(TACDenial, 0, buff, 66, 6);
            System.Array.Copy(TACOnline, 0, buff, 72, 6);
            System.Array.Copy(TACDefault, 0, buff, 78, 6);
            System.Array.Copy(AcquierId, 0, buff, 84, 6);
            // Both DOL arrays are written in full, 256 bytes each, with no length prefix.
            System.Array.Copy(dDOL, 0, buff, 90, 256);
            System.Array.Copy(tDOL, 0, buff, 346, 256);
            System.Array.Copy(Version, 0, buff, 602, 3);
            System.Array.Copy(RiskManData, 0, buff, 605, 10);
            return buff;
        }

        /// <summary>
        /// 反串行化 EMV_APPLIST对象
        /// </summary>
        /// <param name="bb"></param>
        public void serialFromBuffer(byte[] bb, int offset) {
            // bb must hold at least offset + 615 bytes.
            System.Array.Copy(bb, offset, AppName, 0, 33);
            System.Array.Copy(bb, offset + 33, AID, 0, 17);

            AidLen = (byte)(bb[offset + 50]);
            SelFlag = (byte)(bb[offset + 51]);
            Priority = (byte)(bb[offset + 52]);
            TargetPer = (byte)(bb[offset + 53]);
            MaxTargetPer = (byte)(bb[offset + 54]);
            FloorLimitCheck = (byte)(bb[offset + 55]);
            RandTransSel = (byte)(bb[offset + 56]);
            VelocityCheck = (byte)(bb[offset + 57]);
            // Rebuilds the big-endian value. Because bb[offset + 58] << 24 reaches the sign bit,
            // the bytes FF FF FF FF give -1, which is what serialToBuffer wrote for -1.
            FloorLimit = (bb[offset + 58] << 24) + (bb[offset + 59] << 16) +
                    (bb[offset + 60] << 8) + bb[offset + 61];
            Threshold = (bb[offset + 62] << 24) + (bb[offset + 63] << 16) +
                    (bb[offset + 64] << 8) + bb[offset + 65];
            System.Array.Copy(bb, offset + 66, TACDenial, 0, 6);
            System.Array.Copy(bb, offset + 72, TACOnline, 0, 6);
            System.Array.Copy(bb, offset + 78, TACDefault, 0, 6);
            System.Array.Copy(bb, offset + 84, AcquierId, 0, 6);
            System.Array.Copy(bb, offset + 90, dDOL, 0, 256);
            System.Array.Copy(bb, offset + 346, tDOL, 0, 256);

            System.Array.Copy(bb, offset + 602, Version, 0, 3);
            System.Array.Copy(bb, offset + 605, RiskManData, 0, 10);
        }
    }
}
