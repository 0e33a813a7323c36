// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net), which NuGet does not serve here
// and which would need a Bluetooth radio. Only the members Comm calls: an address parses 12 hex
// digits, and the client reaches the terminal stand-in over TCP on this machine instead of RFCOMM.
using System;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        public static BluetoothAddress Parse(string s)
        {
            BluetoothAddress result;
            if (!TryParse(s, out result))
            {
                throw new FormatException("Invalid Bluetooth address: " + s);
            }
            return result;
        }

        public static bool TryParse(string s, out BluetoothAddress result)
        {
            result = null;
            string hex = s == null ? "" : s.Replace(":", "");
            ulong value;
            if (hex.Length != 12 || !ulong.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out value))
            {
                return false;
            }
            result = new BluetoothAddress();
            return true;
        }
    }
}

namespace InTheHand.Net.Bluetooth
{
    // Comm imports this namespace; nothing of it is called.
    internal static class BluetoothNamespace
    {
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothClient
    {
        public const string TERMINAL_HOST = "127.0.0.1";
        public const int TERMINAL_PORT = 10297;

        private TcpClient client;

        public void Connect(BluetoothAddress address, Guid service)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            // The parsed address and the service GUID are both ignored: every client reaches the
            // same local port, whereas 32feet connects to that device and service.
            client = new TcpClient(TERMINAL_HOST, TERMINAL_PORT);
        }

        public NetworkStream GetStream()
        {
            return client.GetStream();
        }

        public void Close()
        {
            if (client != null)
            {
                client.Close();
            }
        }
    }
}
