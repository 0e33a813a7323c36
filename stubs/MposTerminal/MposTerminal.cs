// Stand-in for the MPOS terminal. No device is here, so this console program answers each framed
// command the library sends, over TCP or a serial device file, with a well-formed answer computed
// from the request and from what earlier commands stored. It is not an EMV kernel, a PIN pad or a
// printer: what the terminal would show, beep or print goes to standard output.
//   mono MposTerminal.exe [--port N] [--serial PATH] [--reader]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using com.jalrera.mposapi.comm;

namespace MposTerminal
{
    public partial class Terminal
    {
        public const int DEFAULT_PORT = 10297;
        private const byte STX = 0x02;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CMD = 0x90;
        private const byte CMD_PASSIVE = 0xB0;
        private const int TRIES = 3;
        private const int UNSUPPORTED = -65535;
        private const int PED_ERR_NO_KEY = -301;
        private const int UI_ERR_PARAM = 1;
        private const int ICC_ERR_CHANNEL = 4;
        private const int KEY_ENTER = 0x0D;
        private const int KEY_CANCEL = 0x1B;
        private const int NO_KEY = 255;
        private const int STRING_TIMEOUT = 60000;
        private const byte STRING_TIMED_OUT = 1;
        private const byte STRING_CANCELLED = 2;
        private const byte STRING_SKIPPED = 255;

        // The stand-in card.
        private static readonly byte[] ATR = { 0x3B, 0x65, 0x00, 0x00, 0x9C, 0x11, 0x01, 0x01, 0x03 };
        public byte[] UID = { 0x04, 0xA2, 0x3C, 0x5D };
        private const string TRACK1 = "B6222000012345678^STANDIN/CARD^2912201000000";
        private const string TRACK2 = "6222000012345678=29122011234567890";
        private const string TRACK3 = "996222000012345678=156156000000";
        private const string MASKED_PAN = "622200******5678";
        private const string SERVICE_CODE = "201";

        public string SerialNumber = "STANDIN0001";
        public bool Reader;
        public TextWriter Out = Console.Out;
        public BlockingCollection<byte> Keys = new BlockingCollection<byte>();
        public List<string> Page = new List<string>();

        private TcpListener listener;
        private Stream input;
        private Stream output;
        private volatile bool stopped;
        private int respCode;
        private byte[] dateTime;
        private byte kbdLock;
        private byte[] iccSw = { 0x90, 0x00 };
        private byte[] piccPara = new byte[128];
        private Dictionary<int, byte[]> texts = new Dictionary<int, byte[]>();
        private Dictionary<string, byte[]> pedKeys = new Dictionary<string, byte[]>();
        private Dictionary<byte, byte[]> ksns = new Dictionary<byte, byte[]>();

        public static void Main(string[] args)
        {
            Terminal terminal = new Terminal();
            int port = DEFAULT_PORT;
            string serial = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--serial") serial = args[++i];
                else if (args[i] == "--reader") terminal.Reader = true;
            }
            terminal.Start(port);
            if (serial != null)
            {
                terminal.StartSerial(serial);
            }
            Console.WriteLine("MPOS terminal stand-in on 127.0.0.1:" + port + (serial != null ? " and " + serial : ""));
            int c;
            while ((c = Console.In.Read()) >= 0)
            {
                if (c == '\n') terminal.Keys.Add(KEY_ENTER);
                else if (c != '\r') terminal.Keys.Add((byte)c);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Run(() =>
            {
                while (!stopped)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        client.NoDelay = true;
                        Serve(client.GetStream(), client.GetStream());
                    }
                }
            });
        }

        public void StartSerial(string path)
        {
            Run(() =>
            {
                while (!stopped)
                {
                    try
                    {
                        // one stream each way: one read-write FileStream on a pty sent what it read back to the host
                        using (FileStream read = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
                        using (FileStream write = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
                        {
                            Serve(read, write);
                        }
                    }
                    catch (IOException)
                    {
                    }
                    Thread.Sleep(100);
                }
            });
        }

        public void Stop()
        {
            stopped = true;
            listener.Stop();
            if (input != null)
            {
                input.Close();
            }
        }

        private void Run(ThreadStart body)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    if (!stopped) Out.WriteLine("stand-in stopped: " + e.Message);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        // One connection: frames in, answers out, until the host closes it.
        private void Serve(Stream input, Stream output)
        {
            this.input = input;
            this.output = output;
            try
            {
                while (!stopped)
                {
                    byte code;
                    byte[] data = ReadFrame(out code);
                    Cmd.CmdType type;
                    byte[] answer = new byte[0];
                    respCode = 0;
                    if (CmdOf(code, out type))
                    {
                        Out.WriteLine(type + " " + Hex(data));
                        answer = Handle(type, data);
                    }
                    else
                    {
                        Out.WriteLine("UNKNOWN_" + code.ToString("X2") + " " + Hex(data));
                        respCode = UNSUPPORTED;
                    }
                    SendWaitAck(CMD, code, Cat(Int(respCode), answer));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private bool CmdOf(byte code, out Cmd.CmdType type)
        {
            foreach (Cmd.CmdType t in Enum.GetValues(typeof(Cmd.CmdType)))
            {
                string name = t.ToString();
                bool integrate = name.StartsWith("CLSS_INTEGRATE_");
                if (Cmd.getCmdCode(t) == code && !name.StartsWith("EMV_CALLBACK_")
                    && (integrate == Reader || code < 0x30 || code > 0x41))
                {
                    type = t;
                    return true;
                }
            }
            type = Cmd.CmdType.PED_GET_VER;
            return false;
        }

        private byte[] ReadExact(int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = input.Read(b, got, n - got);
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
            return b;
        }

        // Reads one frame; a bad LRC is NAK'd and the next frame read. Bytes before STX (the USB
        // link's wake-up 5A 5A 7B 7C) are echoed, which is what Comm's connect reads and drops.
        private byte[] ReadFrame(out byte code)
        {
            while (true)
            {
                for (byte[] b = ReadExact(1); b[0] != STX; b = ReadExact(1))
                {
                    Write(b);
                }
                byte[] head = ReadExact(4);
                byte[] data = ReadExact(head[2] << 8 | head[3]);
                byte lrc = ReadExact(1)[0];
                if (lrc != Lrc(head, data))
                {
                    Write(new byte[] { NAK });
                    continue;
                }
                Write(new byte[] { ACK });
                code = head[1];
                return data;
            }
        }

        private void SendWaitAck(byte header, byte code, byte[] data)
        {
            byte[] head = { header, code, (byte)(data.Length >> 8), (byte)data.Length };
            byte[] frame = Cat(new byte[] { STX }, head, data, new byte[] { Lrc(head, data) });
            for (int i = 0; i < TRIES; i++)
            {
                Write(frame);
                if (ReadExact(1)[0] != NAK) return;
            }
        }

        // A passive command: the host runs its callback and replies with ret(4) and its data.
        private byte[] Callback(Cmd.CmdType type, byte[] data)
        {
            Out.WriteLine(type + " " + Hex(data));
            byte code;
            SendWaitAck(CMD_PASSIVE, Cmd.getCmdCode(type), data);
            return ReadFrame(out code);
        }

        private void Write(byte[] b)
        {
            output.Write(b, 0, b.Length);
            output.Flush();
        }

        private byte[] Handle(Cmd.CmdType type, byte[] d)
        {
            switch (type)
            {
                // identity, time, random
                case Cmd.CmdType.BASE_READ_SN:
                case Cmd.CmdType.BASE_READ_EXSN:
                    return LenAscii(SerialNumber);
                case Cmd.CmdType.BASE_READ_VER_INFO:
                    return new byte[] { 1, 0, 6, 0, 0, 0, 0, 0 };
                case Cmd.CmdType.BASE_READ_TERM_INFO:
                    return Cat(Encoding.ASCII.GetBytes("STANDIN"), new byte[23]);
                case Cmd.CmdType.PED_GET_VER:
                    return LenAscii("PED-STANDIN-1.0");
                case Cmd.CmdType.BASE_BATTERY_CHECK:
                    // A fixed level of 100 on every call, whereas a real battery reading falls as
                    // the charge runs down.
                    return new byte[] { 100 };
                case Cmd.CmdType.BASE_BEEP:
                case Cmd.CmdType.BASE_BEEF:
                    Out.WriteLine("beep");
                    return new byte[0];
                case Cmd.CmdType.BASE_SET_DATETIME:
                    respCode = CheckDateTime(BitConverter.ToString(d).Replace("-", ""));
                    if (respCode == 0) dateTime = d;
                    return new byte[0];
                case Cmd.CmdType.BASE_GET_DATETIME:
                    // After a set, every read returns the stored time unchanged, so unlike a
                    // running clock it never advances. Only before any set does it give the host's
                    // current local time.
                    return dateTime ?? Bcd(DateTime.Now.ToString("yyyyMMddHHmmss"));
                case Cmd.CmdType.BASE_GET_RANDOM:
                    byte[] random = new byte[8];
                    new Random().NextBytes(random);
                    return random;
                case Cmd.CmdType.CMD_EXCHANGE_DATA:
                    return Sub(d, 13, d.Length - 13);
                case Cmd.CmdType.CMD_CALC_CMAC:
                    return Digest(new byte[0], d, 8);

                // keypad
                case Cmd.CmdType.KBD_HIT:
                    return new byte[] { (byte)(Keys.Count > 0 ? 0 : 1) };
                case Cmd.CmdType.KBD_FLUSH:
                    byte flushed;
                    while (Keys.TryTake(out flushed))
                    {
                    }
                    return new byte[0];
                case Cmd.CmdType.KBD_GET_KEY:
                    return new byte[] { (byte)NextKey(Be(d, 0, 4)) };
                case Cmd.CmdType.KBD_GET_STRING:
                    return ReadString(STRING_TIMEOUT);
                case Cmd.CmdType.KBD_GET_HZ_STRING:
                    return ReadString(Be(d, 1, 2) * 1000);
                case Cmd.CmdType.KBD_LOCK:
                    kbdLock = d[0];
                    return new byte[0];
                case Cmd.CmdType.KBD_CHECK:
                    return new byte[] { kbdLock };

                // screen
                case Cmd.CmdType.LCD_CLS:
                    Out.WriteLine("screen cleared");
                    return new byte[0];
                case Cmd.CmdType.LCD_SHOW_TEXT:
                    Out.WriteLine("screen: " + Gb(Sub(d, 1, d[0])));
                    return new byte[0];
                case Cmd.CmdType.LCD_SET_TEXT_BY_ID:
                    texts[d[0] << 8 | d[1]] = Sub(d, 3, d[2]);
                    return new byte[0];
                case Cmd.CmdType.LCD_GET_TEXT_BY_ID:
                case Cmd.CmdType.LCD_SHOW_TEXT_BY_ID:
                    byte[] text;
                    if (!texts.TryGetValue(d[0] << 8 | d[1], out text))
                    {
                        respCode = UI_ERR_PARAM;
                        return new byte[0];
                    }
                    if (type == Cmd.CmdType.LCD_GET_TEXT_BY_ID) return Cat(new byte[] { (byte)text.Length }, text);
                    Out.WriteLine("screen: " + Gb(text));
                    return new byte[0];

                // printer
                case Cmd.CmdType.PRN_STR:
                    Page.AddRange(Gb(Sub(d, 2, Be(d, 0, 2))).Split('\n'));
                    return new byte[0];
                case Cmd.CmdType.PRN_IMAGE:
                    for (int line = 0, at = 1; line < d[0]; line++, at += 2 + Be(d, at, 2))
                    {
                        StringBuilder row = new StringBuilder();
                        for (int bit = 0; bit < Be(d, at, 2) * 8; bit++)
                            row.Append((d[at + 2 + bit / 8] & (0x80 >> (bit % 8))) != 0 ? '#' : ' ');
                        Page.Add(row.ToString());
                    }
                    return new byte[0];
                case Cmd.CmdType.PRN_FEED:
                    for (int dots = Be(d, 0, 2); dots > 0; dots -= 24) Page.Add("");
                    return new byte[0];
                case Cmd.CmdType.PRN_START:
                    foreach (string line in Page) Out.WriteLine("print: " + line);
                    Page.Clear();
                    return new byte[0];
                case Cmd.CmdType.PRN_RESET:
                    Page.Clear();
                    return new byte[0];
                case Cmd.CmdType.PRN_GET_STATUS:
                    return new byte[] { 0 };

                // contact, contactless and magnetic stripe cards
                case Cmd.CmdType.ICC_INIT:
                    if (d[0] != 0) respCode = ICC_ERR_CHANNEL;
                    return d[0] == 0 ? Cat(new byte[] { (byte)ATR.Length }, ATR) : new byte[0];
                case Cmd.CmdType.ICC_DETECT:
                case Cmd.CmdType.MSR_IS_SWIPED:
                    // A card is reported present and swiped on every call, whether or not one was
                    // inserted or swiped.
                    return new byte[] { 0 };
                case Cmd.CmdType.ICC_ISOCOMMAND:
                case Cmd.CmdType.PICC_ISOCOMMAND:
                    // No card application runs here. The answer is the command's own data field
                    // followed by 9000, so a SELECT gets its AID back.
                    byte[] apdu = Sub(d, 7, Be(d, 5, 2));
                    iccSw = new byte[] { 0x90, 0x00 };
                    return Cat(new byte[] { (byte)(apdu.Length >> 8), (byte)apdu.Length }, apdu, iccSw);
                case Cmd.CmdType.PICC_SETUP:
                    if (d[0] == 'w' || d[0] == 'W')
                    {
                        piccPara = Sub(d, 3, Be(d, 1, 2));
                        return new byte[0];
                    }
                    return Cat(new byte[] { (byte)(piccPara.Length >> 8), (byte)piccPara.Length }, piccPara);
                case Cmd.CmdType.PICC_DETECT:
                    return Cat(new byte[] { (byte)'A', (byte)UID.Length }, UID, new byte[] { 0 });
                case Cmd.CmdType.MSR_READ:
                    return MagRead(d[0], d[1]);

                // PIN pad keys and crypto
                case Cmd.CmdType.PED_WRITE_KEY:
                    pedKeys[d[2] + ":" + d[3]] = Sub(d, 5, d[4]);
                    return new byte[0];
                case Cmd.CmdType.PED_WRITE_TIK:
                    pedKeys["6:" + d[0]] = Sub(d, 3, d[2]);
                    ksns[d[0]] = Sub(d, 3 + d[2], 10);
                    return new byte[0];
                case Cmd.CmdType.PED_WRITE_RSA_KEY:
                    pedKeys["rsa:" + d[0]] = Sub(d, 1, d.Length - 1);
                    return new byte[0];
                case Cmd.CmdType.PED_ERASE:
                    pedKeys.Clear();
                    ksns.Clear();
                    return new byte[0];
                case Cmd.CmdType.PED_GET_KCV:
                    return WithKey(d[0] + ":" + d[1], key => Digest(key, d, 4));
                case Cmd.CmdType.PED_MS_GET_MAC:
                    return WithKey("4:" + d[0], key => Digest(key, d, 8));
                case Cmd.CmdType.PED_MS_CALC_DES:
                    return WithKey("5:" + d[0], key => Cat(Sub(d, 1, 2), Digest(key, d, Be(d, 1, 2))));
                case Cmd.CmdType.PED_MS_GET_PIN:
                    return WithKey("3:" + d[0], key => Digest(key, Cat(d, ReadPin()), 8));
                case Cmd.CmdType.PED_DUKPT_GET_KSN:
                    return WithKey("6:" + d[0], key => ksns[d[0]]);
                case Cmd.CmdType.PED_DUKPT_INCREASE_KSN:
                    return WithKey("6:" + d[0], key =>
                    {
                        byte[] ksn = ksns[d[0]];
                        for (int i = ksn.Length - 1; i >= 0 && ++ksn[i] == 0; i--)
                        {
                        }
                        return new byte[0];
                    });
                case Cmd.CmdType.PED_DUKPT_GET_PIN:
                    return WithKey("6:" + d[0], key => Cat(Digest(key, Cat(d, ReadPin()), 8), ksns[d[0]]));
                case Cmd.CmdType.PED_DUKPT_GET_MAC:
                    return WithKey("6:" + d[0], key => Cat(Digest(key, d, 8), ksns[d[0]]));
                case Cmd.CmdType.PED_DUKPT_DES:
                    int padded = (Be(d, 10, 2) + 7) / 8 * 8;
                    return WithKey("6:" + d[0], key =>
                        Cat(new byte[] { (byte)(padded >> 8), (byte)padded }, Digest(key, d, padded), ksns[d[0]]));
                case Cmd.CmdType.PED_RSA_RECOVER:
                    return WithKey("rsa:" + d[0], key => Cat(Digest(key, d, Be(d, 1, 4)), Sub(key, 1032, 128)));
                case Cmd.CmdType.PED_ICC_VERIFY_PLAIN_PIN:
                case Cmd.CmdType.PED_ICC_VERIFY_CIPHER_PIN:
                    // Both verify commands answer 9000 without checking any PIN, whereas a real
                    // card checks the PIN and can reject it.
                    return new byte[] { 0x90, 0x00 };
            }
            return HandleEmv(type, d);
        }

        private byte[] WithKey(string name, Func<byte[], byte[]> use)
        {
            byte[] key;
            if (!pedKeys.TryGetValue(name, out key))
            {
                respCode = PED_ERR_NO_KEY;
                return new byte[0];
            }
            return use(key);
        }

        // Answers 1-6 for the first wrong field of YYYYMMDDhhmmss, as BaseSystemException decodes them.
        private static int CheckDateTime(string s)
        {
            int[] max = { 9999, 12, 31, 23, 59, 59 };
            int[] min = { 1, 1, 1, 0, 0, 0 };
            int[] field = new int[6];
            if (s.Length != 14) return 1;
            for (int i = 0; i < 6; i++)
            {
                string part = i == 0 ? s.Substring(0, 4) : s.Substring(2 + 2 * i, 2);
                if (!int.TryParse(part, out field[i]) || field[i] < min[i] || field[i] > max[i]
                    || (i == 2 && field[2] > DateTime.DaysInMonth(field[0], field[1])))
                {
                    return i + 1;
                }
            }
            return 0;
        }

        private int NextKey(int timeoutMs)
        {
            byte key;
            return Keys.TryTake(out key, timeoutMs) ? key : NO_KEY;
        }

        private byte[] ReadString(int timeoutMs)
        {
            List<byte> text = new List<byte>();
            while (true)
            {
                int key = NextKey(timeoutMs);
                if (key == KEY_ENTER && text.Count > 0)
                    return Cat(new byte[] { 0, (byte)text.Count }, text.ToArray());
                if (key == KEY_ENTER || key == KEY_CANCEL || key == NO_KEY)
                    return new byte[] { key == KEY_CANCEL ? STRING_CANCELLED : key == NO_KEY ? STRING_TIMED_OUT : STRING_SKIPPED };
                text.Add((byte)key);
            }
        }

        private byte[] ReadPin()
        {
            List<byte> pin = new List<byte>();
            for (int key = NextKey(STRING_TIMEOUT); key != KEY_ENTER && key != NO_KEY; key = NextKey(STRING_TIMEOUT))
            {
                pin.Add((byte)key);
            }
            return pin.ToArray();
        }

        // Mode 0 answers the tracks clear; 1 (DUKPT) and 2 (MSKEY) the cipher layouts MagManager reads.
        private byte[] MagRead(byte mode, byte keyIndex)
        {
            byte[] tracks = new byte[0];
            foreach (string track in new[] { TRACK1, TRACK2, TRACK3 })
            {
                byte[] t = Encoding.ASCII.GetBytes(track);
                if (mode != 0) t = Digest(new byte[] { keyIndex }, t, (t.Length + 7) / 8 * 8);
                tracks = Cat(tracks, new byte[] { (byte)t.Length }, t);
            }
            byte[] serviceCode = Encoding.ASCII.GetBytes(SERVICE_CODE);
            if (mode == 0) return Cat(tracks, serviceCode);
            respCode = mode == 1 ? CIPHER_DUKPTDES : CIPHER_MSKEY;
            return Cat(mode == 1 ? Ksn(keyIndex) : new byte[0], tracks, LenAscii(MASKED_PAN), serviceCode);
        }

        private byte[] Ksn(byte group)
        {
            return ksns.ContainsKey(group) ? ksns[group] : new byte[10];
        }

        private static byte[] Digest(byte[] key, byte[] data, int n)
        {
            byte[] result = new byte[0];
            using (SHA256 sha = SHA256.Create())
            {
                for (int i = 0; result.Length < n; i++)
                {
                    result = Cat(result, sha.ComputeHash(Cat(new byte[] { (byte)i }, key, data)));
                }
            }
            return Sub(result, 0, n);
        }

        private static byte Lrc(byte[] head, byte[] data)
        {
            byte lrc = 0;
            foreach (byte b in Cat(head, data)) lrc ^= b;
            return lrc;
        }

        private static byte[] Cat(params byte[][] parts)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] part in parts) all.AddRange(part);
            return all.ToArray();
        }

        private static byte[] Sub(byte[] b, int offset, int len)
        {
            byte[] sub = new byte[len];
            Array.Copy(b, offset, sub, 0, len);
            return sub;
        }

        private static int Be(byte[] b, int offset, int len)
        {
            int value = 0;
            for (int i = 0; i < len; i++) value = value << 8 | b[offset + i];
            return value;
        }

        private static byte[] Int(int value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] LenAscii(string s)
        {
            return Cat(new byte[] { (byte)s.Length }, Encoding.ASCII.GetBytes(s));
        }

        private static byte[] Bcd(string digits)
        {
            byte[] bcd = new byte[digits.Length / 2];
            for (int i = 0; i < bcd.Length; i++) bcd[i] = Convert.ToByte(digits.Substring(2 * i, 2), 16);
            return bcd;
        }

        private static string Gb(byte[] b)
        {
            return Encoding.GetEncoding("gb2312").GetString(b);
        }

        private static string Hex(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", " ");
        }
    }
}
