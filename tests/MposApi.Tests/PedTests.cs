/*
 * Writes TPK, TAK and TDK keys to the PED and checks that the KCV, MAC, DES, PIN-block, RSA and
 * DUKPT calls use them. It also checks the errors after an erase or for a key that was never
 * written. Keys are written first in each test, and DUKPT outputs are compared with the KSN that
 * the PED keeps and advances.
 */
using System.Linq;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;

namespace MposApi.Tests
{
    public class PedTests : TerminalTest
    {
        private readonly PedManager ped = new PedManager();

        /// <summary>
        /// Writes a 16-byte key whose first byte is its type, so keys of different types differ in
        /// value.
        /// </summary>
        private void WriteKey(int type, byte index)
        {
            ST_KEY_INFO key = new ST_KEY_INFO();
            key.ucDstKeyType = (byte)type;
            key.ucDstKeyIdx = index;
            key.iDstKeyLen = 16;
            key.aucDstKeyValue[0] = (byte)type;
            ped.pedWriteKey(key, new ST_KCV_INFO());
        }

        [Fact]
        public void KeysAreWrittenAndUsed()
        {
            WriteKey(PedManager.PED_TPK, 1);
            WriteKey(PedManager.PED_TAK, 2);
            WriteKey(PedManager.PED_TDK, 3);
            ST_KCV_INFO kcv = new ST_KCV_INFO();
            ped.pedGetKcv(PedManager.PED_TAK, 2, kcv);
            // The first four KCV bytes must not all be zero once the TAK at index 2 exists.
            Assert.NotEqual(new byte[4], new[] { kcv.aucCheckBuf[0], kcv.aucCheckBuf[1], kcv.aucCheckBuf[2], kcv.aucCheckBuf[3] });
            Assert.Equal("PED-STANDIN-1.0", ped.pedGetVer());
            ped.pedSetKeyTag(new byte[] { 1, 2 });
            ped.pedSetFunctionKey(1);

            byte[] mac = ped.pedGetMac(2, new byte[16], 16, PedManager.PED_MAC_MODE_ANSIX9_19);
            Assert.Equal(8, mac.Length);
            // The same key and data under two MAC modes must give different 8-byte results.
            Assert.NotEqual(mac, ped.pedGetMac(2, new byte[16], 16, PedManager.PED_MAC_MODE_1));
            // 10 bytes of input come back as 16, the next multiple of 8.
            Assert.Equal(16, ped.pedCalcDES(3, new byte[10], 10, PedManager.PED_ENCRYPT).Length);
            Press("1234\r");
            // The PIN typed as "1234" followed by a carriage return yields an 8-byte block.
            Assert.Equal(8, ped.pedGetPinBlock(1, "4,5,6", new byte[16], PedManager.PED_PINBLOCK_ISO9564_0, 30000).Length);
            Assert.Equal(new byte[] { 0x90, 0x00 }, ped.pedVerifyPlainPin(0, "4", 0, 30000));
            RSA_PINKEY pinKey = new RSA_PINKEY();
            pinKey.modlen = 1024;
            pinKey.explen = 24;
            Assert.Equal(new byte[] { 0x90, 0x00 }, ped.pedVerifyCipherPin(0, "4", pinKey, 0, 30000));

            ST_RSA_KEY rsa = new ST_RSA_KEY();
            rsa.iModulusLen = 1024;
            rsa.iExponentLen = 24;
            rsa.aucExponent[0] = 0x01;
            rsa.aucExponent[2] = 0x01;
            rsa.aucKeyInfo[0] = 0x5A;
            ped.pedWriteRsaKey(1, rsa);
            string[] sent = log.ToString().Split('\n').First(l => l.StartsWith("PED_WRITE_RSA_KEY")).Trim().Split(' ');
            // Skips the command name, one more token and 1029 bytes to reach the exponent; its
            // bytes 0 and 2 were set to 1, which gives "01 00 01".
            Assert.Equal("01 00 01", string.Join(" ", sent, 2 + 1029, 3));
            byte[] dataOut = new byte[128], keyInfo = new byte[128];
            // pedRsaRecover fills the given buffers and also returns them in its result; keyInfo
            // starts with the 0x5A written into the key.
            PedManager.RsaRecoverOutput recovered = ped.pedRsaRecover(1, new byte[128], dataOut, keyInfo);
            Assert.Equal(0x5A, keyInfo[0]);
            Assert.Equal(dataOut, recovered.pucData);
            Assert.Equal(keyInfo, recovered.pucKeyInfo);

            ped.pedErase();
            // After pedErase no key is left, so the MAC call fails with PED_ERR_NO_KEY; the
            // message shows -65837 again as -0x1012d.
            PedException e = Assert.Throws<PedException>(() => ped.pedGetMac(2, new byte[8], 8, 0));
            Assert.Equal(PedException.PED_ERR_NO_KEY, e.exceptionCode);
            Assert.EndsWith("(-65837, -0x1012d)", e.Message);
        }

        [Fact]
        public void DukptCallsAnswerTheKeptKsn()
        {
            byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, 0xE0, 0x00, 0xFF };
            ped.pedWriteTIK(1, 0, 16, new byte[16], ksn, new ST_KCV_INFO());
            Assert.Equal(ksn, ped.pedGetDukptKSN(1));
            // Incrementing carries: the last two bytes 00 FF become 01 00.
            ped.pedDukptIncreaseKsn(1);
            byte[] next = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, 0xE0, 0x01, 0x00 };
            Assert.Equal(next, ped.pedGetDukptKSN(1));

            byte[] pinBlock = new byte[8], ksnOut = new byte[10];
            Press("1234\r");
            // Each DUKPT call writes the current KSN into ksnOut without advancing it, and returns
            // the same buffers in its output object.
            PedManager.PinDukptOutput pin = ped.pedGetPinDukpt(1, "4", new byte[16], ksnOut, pinBlock, 0, 30000);
            Assert.Equal(next, ksnOut);
            Assert.Equal(pinBlock, pin.pinBlockOut);
            Assert.Equal(ksnOut, pin.ksnOut);

            byte[] mac = new byte[8];
            PedManager.MacDukptOutput macOut = ped.pedGetMacDukpt(1, new byte[16], 16, mac, ksnOut, 0);
            Assert.NotEqual(new byte[8], mac);
            Assert.Equal(mac, macOut.macOut);
            Assert.Equal(next, macOut.ksnOut);

            byte[] data = new byte[16];
            PedManager.DukptDesOutput des = ped.pedDukptDes(1, PedManager.PED_DUKPT_DES_WITH_DES_KEY, new byte[8], 12, new byte[12], data, ksnOut, PedManager.PED_DUKPT_DES_CBC_ENCRYPTION);
            Assert.NotEqual(new byte[16], data);
            Assert.Equal(data, des.dataOut);
            Assert.Equal(next, des.ksnOut);

            // Index 2 was never written, so reading its KSN throws PED_ERR_NO_KEY.
            PedException e = Assert.Throws<PedException>(() => ped.pedGetDukptKSN(2));
            Assert.Equal(PedException.PED_ERR_NO_KEY, e.exceptionCode);
        }
    }
}
