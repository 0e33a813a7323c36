/*
 * Runs the same ping and serial-number read over each link type, and tests the framing protocol
 * against a socket peer that the test itself scripts. LinkTests switches cfg.commType and, for
 * usb, builds a pty pair with socat; every test closes the Comm singleton at the end so the next
 * one connects fresh. ProtoTests listens on a loopback port and points cfg.serverPort at it. Each
 * of its tests runs a peer script on a background task while the client call blocks the test
 * thread. Frames are 0x02, header, code, a two-byte big-endian length, data and an XOR check byte;
 * the single bytes 0x06 and 0x15 acknowledge or reject a frame.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using com.jalrera.mposapi;
using com.jalrera.mposapi.comm;
using Xunit;

namespace MposApi.Tests
{
    public class LinkTests : TerminalTest
    {
        [Theory]
        [InlineData("ip")]
        [InlineData("bluetooth")]
        [InlineData("usb")]
        public void EachLinkCarriesCommandsToTheTerminal(string commType)
        {
            Process socat = null;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // For usb, socat links two raw ptys: the terminal serves one end and the host port is
            // set to the other.
            if (commType == "usb")
            {
                Directory.CreateDirectory(dir);
                socat = Process.Start("socat", "pty,raw,echo=0,link=" + dir + "/host pty,raw,echo=0,link=" + dir + "/terminal");
                // Waits up to 50 × 100 ms = 5 s for socat to create the terminal link.
                for (int i = 0; i < 50 && !File.Exists(dir + "/terminal"); i++) Thread.Sleep(100);
                terminal.StartSerial(dir + "/terminal");
                cfg.usbPort = dir + "/host";
            }
            cfg.commType = commType;
            try
            {
                BaseSystemManager baseSystem = new BaseSystemManager();
                // ping and readSN must both succeed over the chosen link, and the log must show
                // that the serial-number command went out.
                Assert.True(baseSystem.ping());
                Assert.Equal("STANDIN0001", baseSystem.readSN());
                Assert.Contains("BASE_READ_SN", log.ToString());
            }
            finally
            {
                // Closing the shared connection keeps the next test from reusing this link; the
                // pty pair and its directory are removed only when they were created.
                Comm.getInstance().close();
                if (socat != null)
                {
                    socat.Kill();
                    Directory.Delete(dir, true);
                }
            }
        }

        [Fact]
        public void BluetoothUsesTheDefaultAddressWhenTheSettingIsNoAddress()
        {
            cfg.commType = "bluetooth";
            // A setting of "no address" is expected to make the bluetooth link use its default
            // address and still ping.
            cfg.bluetoothMac = "no address";
            Assert.True(new BaseSystemManager().ping());
        }
    }

    // Proto against a small peer of the test's own, which answers each frame as it is told.
    public class ProtoTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free loopback port, which the constructor copies into
        /// cfg.serverPort.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly ConfigManager cfg = ConfigManager.getInstance();
        /// <summary>
        /// The accepted connection: set by Serve's task and used by Read and by the script that
        /// task runs.
        /// </summary>
        private Socket peer;

        public ProtoTests()
        {
            // Config is reloaded before the port is overwritten, and again in Dispose, so a
            // changed port does not carry over to other tests.
            cfg.load();
            listener.Start();
            cfg.serverPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            Comm.getInstance().close();
            // The Proto singleton keeps its handler across tests, so the handler is cleared here.
            Proto.getInstance().emvCallbackHandler = null;
            listener.Stop();
            cfg.load();
        }

        /// <summary>
        /// The LRC covers every byte after 0x02 up to the check byte itself. Example: Frame(0x90,
        /// 0x31) is 02 90 31 00 00 A1, since 0x90 ^ 0x31 = 0xA1.
        /// </summary>
        private static byte[] Frame(byte header, byte code, params byte[] data)
        {
            byte[] f = new byte[data.Length + 6];
            f[0] = 0x02;
            f[1] = header;
            f[2] = code;
            f[3] = (byte)(data.Length >> 8);
            f[4] = (byte)data.Length;
            data.CopyTo(f, 5);
            for (int i = 1; i < f.Length - 1; i++) f[f.Length - 1] ^= f[i];
            return f;
        }

        private byte[] Read(int n)
        {
            byte[] b = new byte[n];
            // Receive may return fewer bytes than asked for, so it loops until all n bytes are in.
            for (int got = 0; got < n; got += peer.Receive(b, got, n - got, SocketFlags.None))
            {
            }
            return b;
        }

        private byte[] ReadFrame()
        {
            byte[] head = Read(5);
            // The header's last two bytes give the data length; one more byte is read for the LRC.
            byte[] rest = Read((head[3] << 8 | head[4]) + 1);
            byte[] frame = new byte[head.Length + rest.Length];
            head.CopyTo(frame, 0);
            rest.CopyTo(frame, head.Length);
            return frame;
        }

        private Task Serve(Action script)
        {
            // The peer runs on its own task because the client call on the test thread blocks
            // until it is answered.
            return Task.Run(() =>
            {
                peer = listener.AcceptSocket();
                script();
            });
        }

        /// <summary>
        /// Answer to the beep command: the same header and code, with four zero data bytes.
        /// </summary>
        private static readonly byte[] BEEP_ANSWER = Frame(0x90, 0x31, 0, 0, 0, 0);

        [Fact]
        public async Task NakedFrameIsSentAgain()
        {
            byte[] first = null, second = null;
            Task peerTask = Serve(() =>
            {
                first = ReadFrame();
                // 0x15 rejects the first frame; the client must send the same frame again before
                // it gets 0x06 and the answer.
                peer.Send(new byte[] { 0x15 });
                second = ReadFrame();
                peer.Send(new byte[] { 0x06 });
                peer.Send(BEEP_ANSWER);
                Assert.Equal(0x06, Read(1)[0]);
            });
            new BaseSystemManager().beep();
            await peerTask;
            Assert.Equal(Frame(0x90, 0x31), first);
            Assert.Equal(first, second);
        }

        [Fact]
        public async Task AnswerWithBadLrcIsNakedAndReadAgainThenFailsAfterThreeTries()
        {
            byte[] bad = (byte[])BEEP_ANSWER.Clone();
            // Flipping all bits of the LRC makes the check fail while the length stays readable.
            bad[bad.Length - 1] ^= 0xFF;
            Task peerTask = Serve(() =>
            {
                ReadFrame();
                peer.Send(new byte[] { 0x06 });
                peer.Send(bad);
                // The client rejects the bad answer with 0x15 and accepts the good one sent next.
                Assert.Equal(0x15, Read(1)[0]);
                peer.Send(BEEP_ANSWER);
                Assert.Equal(0x06, Read(1)[0]);

                ReadFrame();
                peer.Send(new byte[] { 0x06 });
                // On the second beep every answer is bad: the first two are rejected with 0x15,
                // and the third ends the call with PROTO_ERR_CHKSUM, whose message ends with the
                // code in decimal and in hex.
                for (int i = 0; i < 3; i++)
                {
                    peer.Send(bad);
                    if (i < 2) Assert.Equal(0x15, Read(1)[0]);
                }
            });
            BaseSystemManager baseSystem = new BaseSystemManager();
            baseSystem.beep();
            ProtoException e = Assert.Throws<ProtoException>(() => baseSystem.beep());
            Assert.Equal(ProtoException.PROTO_ERR_CHKSUM, e.exceptionCode);
            Assert.EndsWith("(-5, -0x5)", e.Message);
            await peerTask;
        }

        [Fact]
        public async Task PassiveFrameIsHandledBeforeTheAnswer()
        {
            byte[] reply = null;
            Task peerTask = Serve(() =>
            {
                ReadFrame();
                peer.Send(new byte[] { 0x06 });
                // An unsolicited frame from the terminal arrives after the ack and before the
                // answer; the client acks it, calls onCertVerify and sends its own B0 B8 reply.
                peer.Send(Frame(0xB0, 0xB8));
                Assert.Equal(0x06, Read(1)[0]);
                reply = ReadFrame();
                peer.Send(new byte[] { 0x06 });
                peer.Send(BEEP_ANSWER);
                Assert.Equal(0x06, Read(1)[0]);
            });
            RecordingHandler handler = new RecordingHandler { CertVerifyResult = EmvManager.EMV_CERT_VERIFY_ERR };
            Proto.getInstance().emvCallbackHandler = handler;
            new BaseSystemManager().beep();
            await peerTask;
            Assert.Equal(new[] { "onCertVerify" }, handler.Calls);
            // The reply echoes the header and code and is expected to carry the four data bytes 00
            // 00 00 01 for the handler's EMV_CERT_VERIFY_ERR result.
            Assert.Equal(Frame(0xB0, 0xB8, 0, 0, 0, 1), reply);
        }
    }
}
