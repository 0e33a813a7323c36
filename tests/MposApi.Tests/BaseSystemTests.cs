using System.Linq;
using com.jalrera.mposapi;
using Xunit;

namespace MposApi.Tests
{
    public class BaseSystemTests : TerminalTest
    {
        [Fact]
        public void BaseSystemCallsReachTheTerminal()
        {
            BaseSystemManager baseSystem = new BaseSystemManager();
            Assert.True(baseSystem.ping());
            baseSystem.beep();
            baseSystem.beepF(1, 300);
            baseSystem.sleep();
            baseSystem.reboot();
            baseSystem.setTime("20261210131500");
            Assert.Equal("20261210131500", baseSystem.getTime());
            Assert.Equal("STANDIN0001", baseSystem.readSN());
            Assert.Equal("STANDIN0001", baseSystem.exReadSN());
            Assert.Equal(8, baseSystem.pciGetRandom().Length);
            Assert.Equal(8, baseSystem.readVerInfo().Length);
            Assert.Equal(30, baseSystem.getTermInfo().Length);
            Assert.Equal(100, baseSystem.batteryCheck());
            Assert.False(baseSystem.kbhit());
            Press("1");
            Assert.True(baseSystem.kbhit());
            baseSystem.kbflush();
            Assert.False(baseSystem.kbhit());
            byte[] mac = baseSystem.calcCMAC(new byte[] { 1, 2, 3 });
            Assert.Equal(8, mac.Length);
            Assert.Equal(mac, baseSystem.calcCMAC(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void ExchangeDataGoesInBlocksOf1024()
        {
            byte[] data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            byte[] last = new BaseSystemManager().exchangeData(7, data);
            // Splitting 2500 bytes at 1024 gives frames of 1024, 1024 and 452 bytes, and each
            // frame logs one CMD_EXCHANGE_DATA line.
            Assert.Equal(3, log.ToString().Split('\n').Count(l => l.StartsWith("CMD_EXCHANGE_DATA")));
            Assert.Equal(data.Skip(2048).ToArray(), last);
        }

        [Fact]
        public void WrongMonthGivesBaseSystemException()
        {
            BaseSystemException e = Assert.Throws<BaseSystemException>(() => new BaseSystemManager().setTime("20261310131500"));
            Assert.Equal(BaseSystemException.BASE_ERR_DATEIME_FORMAT_MM, e.exceptionCode);
            Assert.StartsWith("datetime string format MONTH error", e.Message);
            Assert.EndsWith("(-524290, -0x80002)", e.Message);
        }
    }
}
