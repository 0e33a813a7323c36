using System.Text;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;
using static com.jalrera.mposapi.DataModel;

namespace MposApi.Tests
{
    public class CardTests : TerminalTest
    {
        private static APDU_SEND Select()
        {
            return new APDU_SEND(new byte[] { 0x00, 0xA4, 0x04, 0x00 }, new byte[] { 0xA0, 0x00, 0x00, 0x03, 0x33 }, 5, 256);
        }

        [Fact]
        public void ContactCardAnswersApdus()
        {
            IccManager icc = new IccManager();
            Assert.Equal(new byte[] { 0x3B, 0x65, 0x00, 0x00, 0x9C, 0x11, 0x01, 0x01, 0x03 }, icc.iccInit(0));
            Assert.True(icc.iccDetect(0));
            icc.iccAutoResp(0, 1);
            APDU_RESP resp = icc.iccIsoCommand(0, Select());
            Assert.Equal(5, resp.LenOut);
            Assert.Equal(0x33, resp.DataOut[4]);
            Assert.Equal(0x90, resp.SWA);
            Assert.Equal(0x00, resp.SWB);
            icc.iccClose(0);
            IccException e = Assert.Throws<IccException>(() => icc.iccInit(1));
            Assert.Equal(IccException.ICC_ERR_CHANNEL, e.exceptionCode);
            Assert.EndsWith("(-196612, -0x30004)", e.Message);
        }

        [Fact]
        public void ContactlessCardIsDetectedAndAnswers()
        {
            PiccManager picc = new PiccManager();
            picc.piccOpen();
            PICC_PARA para = new PICC_PARA();
            para.a_conduct_w = 1;
            para.a_conduct_val = 0x3F;
            // Parameters written with 'w' are kept as raw bytes and returned as they are by 'r',
            // so the conduct value comes back as written.
            picc.piccSetup((byte)'w', para);
            Assert.Equal(0x3F, picc.piccSetup((byte)'r', null).a_conduct_val);
            PiccManager.PiccCardInfo card = picc.piccDetect(PiccManager.PICC_DETECT_MODE_ISO14443);
            Assert.Equal(PiccManager.PICC_CARD_TYPE_A, card.CardType);
            // SerialInfo starts with the UID length, here 4, followed by the UID bytes.
            Assert.Equal(new byte[] { 4, 0x04, 0xA2, 0x3C, 0x5D }, new byte[] { card.SerialInfo[0], card.SerialInfo[1], card.SerialInfo[2], card.SerialInfo[3], card.SerialInfo[4] });
            Assert.Equal(0x90, picc.piccIsoCommand(card.CID, Select()).SWA);
            Assert.True(picc.piccRemove(PiccManager.PICC_REMOVE_MODE_REMOVE, card.CID));
            picc.piccLight(PiccManager.PICC_LIGHT_GREEN, 1);
            terminal.UID = new byte[] { 0x04, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99 };
            Assert.Equal(new byte[] { 10, 0x04, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99 }, picc.piccDetect(PiccManager.PICC_DETECT_MODE_ISO14443).SerialInfo);
            picc.piccClose();
        }

        [Fact]
        public void MagReadParsesClearDukptAndMskeyLayouts()
        {
            MagManager mag = new MagManager();
            mag.magOpen();
            mag.magReset();
            Assert.True(mag.magSwiped());
            MagManager.TrackDataOutput clear = mag.magRead(EncryptionMode.CLEAR, 0);
            Assert.Equal("6222000012345678=29122011234567890", Encoding.ASCII.GetString(clear.track2));
            Assert.StartsWith("B6222000012345678^", Encoding.ASCII.GetString(clear.track1));
            Assert.Equal("201", Encoding.ASCII.GetString(clear.serviceCode));

            byte[] ksn = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, 0xE0, 0x00, 0x01 };
            // This writes TIK group 1 with this KSN. Without it, the DUKPT read below would carry
            // ten zero bytes in place of the KSN.
            new PedManager().pedWriteTIK(1, 0, 16, new byte[16], ksn, new ST_KCV_INFO());
            MagManager.TrackDataOutput dukpt = mag.magRead(EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, 1);
            Assert.Equal(EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, dukpt.encMode);
            Assert.Equal(ksn, dukpt.ksn);
            Assert.Equal(40, dukpt.track2.Length);
            Assert.Equal("622200******5678", dukpt.maskedPan);
            Assert.Equal("201", Encoding.ASCII.GetString(dukpt.serviceCode));

            MagManager.TrackDataOutput mskey = mag.magRead(EncryptionMode.SENSITIVE_CIPHER_MSKEY, 2);
            Assert.Equal(EncryptionMode.SENSITIVE_CIPHER_MSKEY, mskey.encMode);
            Assert.Null(mskey.ksn);
            // Track 1 has 44 characters, padded to 48.
            Assert.Equal(48, mskey.track1.Length);
            Assert.Equal("622200******5678", mskey.maskedPan);
            Assert.Equal("201", Encoding.ASCII.GetString(mskey.serviceCode));
            mag.magClose();
        }
    }
}
