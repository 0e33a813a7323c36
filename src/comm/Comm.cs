/*
 * Provides one shared byte channel to the device over TCP, Bluetooth or a serial port, and picks
 * the transport from ConfigManager's commType. connect opens the chosen transport and sets its
 * flag. send writes a whole buffer, recv blocks until an exact byte count arrives, and close
 * releases the link and clears the flag. Each method rereads commType, so it must stay unchanged
 * from connect to close; otherwise the calls act on a transport that was never opened. Sent and
 * received bytes are printed to the console as hex.
 */
using System.Net.Sockets;
using System.Net;
using System;
using System.IO.Ports;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.IO;

namespace com.jalrera.mposapi.comm
{
    public class Comm
    {
        /// <summary>
        /// 默认连接超时(设备连接超时时间),单位毫秒
        /// </summary>
        public const int CONN_TIMEOUT_DEFAULT = 10000;

        /// <summary>
        /// 默认接收超时(设备返回数据的超时时间),单位毫秒
        /// </summary>
        public const int READ_TIMEOUT_DEFAULT = 10000;

        /// <summary>
        /// The single instance, created on first getInstance call, shares its fields with every
        /// caller.
        /// </summary>
        private static Comm comm = null;
        private ConfigManager cfg;
        private Guid serviceId = new Guid("{00001101-0000-1000-8000-00805F9B34FB}"); // default service
        /// <summary>
        /// One flag per transport. connect skips opening when the configured transport's flag is
        /// already set, and close acts only when it is set.
        /// </summary>
        private Boolean isIpConnected = false;
        private Boolean isBTConnected = false;
        private Boolean isUSBConnected = false;

        private Socket client = null;
        private BluetoothClient blClient = null;
        private NetworkStream blStream = null;
        private SerialPort sp;

        private Comm()
        {
            cfg = ConfigManager.getInstance();
        }

        public static Comm getInstance()
        {
            if (comm == null)
            {
                comm = new Comm();
            }
            return comm;
        }
        public void connect()
        {
            String commType = cfg.commType;

            if (!isIpConnected && commType.Equals("ip"))
            {
                string serverAddr = cfg.serverAddr;             //连接的IP
                int serverPort = cfg.serverPort;				//端口号

                try
                {

                    // Only IPv4 TCP is used. A malformed serverAddr makes IPAddress.Parse throw,
                    // which lands in the catch below.
                    client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    client.Connect(new IPEndPoint(IPAddress.Parse(serverAddr), serverPort));
                    isIpConnected = true;
                }
                catch (Exception) {
                    // Releases the socket from the failed attempt. The flag stays false, so the
                    // next connect tries again.
                    client.Close();
                    throw;
                }
            }
            else if (!isBTConnected && commType.Equals("bluetooth")) 
            {
                try
                {
                    blClient = new BluetoothClient();
                    BluetoothAddress address = BluetoothAddress.Parse("002233445566");
                    // The fixed address above is used only when the configured MAC fails TryParse.
                    if (BluetoothAddress.TryParse(cfg.bluetoothMac, out BluetoothAddress parsed)) address = parsed;
                    blClient.Connect(address, serviceId);  
                    // The stream is kept for send and recv. The flag is set only after both
                    // Connect and GetStream succeed.
                    blStream = blClient.GetStream();
                    isBTConnected = true;
                }
                catch (Exception)
                {
                    blClient.Close();
                    throw;
                }
            }
            else if (!isUSBConnected && commType.Equals("usb"))
            {
                try
                {
                    // The port is opened at 115200 baud, 8 data bits, no parity, 1 stop bit. These
                    // four bytes are written right after opening.
                    byte[] usbBuf = { 0x5A, 0x5A, 0x7B, 0x7C };
                    sp = new SerialPort(cfg.usbPort);
                    sp.BaudRate = 115200;
                    sp.DataBits = 8;
                    sp.Parity = Parity.None;
                    sp.StopBits = StopBits.One;
                    sp.ReadTimeout = cfg.receiveTimeout; // 设置超时
                    sp.Open();
                    sp.Write(usbBuf, 0, 4);
                    Thread.Sleep(200);
                    // After the 200 ms pause, anything the port has buffered is read and
                    // discarded, so those bytes never reach recv.
                    sp.ReadExisting();
                    isUSBConnected = true;
                } 
                catch (Exception)
                {
                    if (sp != null) sp.Close();
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the client, stream or port field as it stands, so connect must have succeeded first
        /// for the current commType.
        /// </summary>
        public void send(byte[] buf)
        {
            String commType = cfg.commType;

            String str = "";
            for (int i = 0; i < buf.Length; i++)
            {
                // Each byte becomes two lowercase hex digits and a space; {0x02, 0xA0} prints
                // "Send:02 a0 ".
                str += System.String.Format("{0:x2} ", buf[i]);
            }
            System.Console.WriteLine("Send:" + str);

            if (commType.Equals("ip"))
            {
                try
                {
                    client.Send(buf, SocketFlags.None);
                }
                catch (Exception)
                {
                    throw;
                }
            } 
            else if(commType.Equals("bluetooth"))
            {
                try
                {
                    blStream.Write(buf, 0, buf.Length);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else if (commType.Equals("usb"))
            {
                try
                {
                    sp.Write(buf, 0, buf.Length);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Reads exactly exp bytes into buf starting at offset, and loops because one read may
        /// return fewer. For example, exp = 10 with reads of 4 and then 6 fills buf[offset] through
        /// buf[offset+9] and returns 10. If commType matches no transport, act stays 0 and the
        /// method returns 0.
        /// </summary>
        public int recv(byte[] buf, int offset, int exp)
        {
            int ret = 0;
            int act = 0;

            String commType = cfg.commType;


            if (commType.Equals("ip"))
            {
                // The timeout is reapplied on every recv, so a silent device raises a
                // SocketException after receiveTimeout ms instead of blocking indefinitely.
                client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, cfg.receiveTimeout);
                while (act < exp)
                {
                    try
                    {
                        ret = client.Receive(buf, offset + act, exp - act, SocketFlags.None);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // A zero-byte read means the peer closed the connection. It is raised as a
                    // SocketException, so callers handle a closed connection like other socket
                    // failures.
                    if (ret == 0)
                    {
                        throw new SocketException(10054);
                    }
                    act += ret;
                }
            }
            else if(commType.Equals("bluetooth"))
            {
                blStream.ReadTimeout = cfg.receiveTimeout;
                while (act < exp)
                {
                    try
                    {
                        ret = blStream.Read(buf, offset + act, exp - act);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    if (ret == 0)
                    {
                        throw new SocketException(10054);
                    }
                    act += ret;
                }
            }
            else if (commType.Equals("usb"))
            {
                // A timeout here surfaces from sp.Read as a TimeoutException.
                sp.ReadTimeout = cfg.receiveTimeout;
                while (act < exp)
                {
                    try
                    {
                        ret = sp.Read(buf, offset + act, exp - act);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    act += ret;
                }
            }

            // Dumps only the act bytes actually read, counted from offset rather than from the
            // start of buf.
            String str = "";
            for (int i = 0; i < act; i++)
            {
                str += System.String.Format("{0:x2} ", buf[offset + i]);
            }
            System.Console.WriteLine("Recv:" + str);


            return act;
        }

        public void reset()
        {
        }

        /// <summary>
        /// Closes only the transport named by commType, and only if its flag is set. Errors during
        /// teardown are swallowed, and the flag is cleared regardless, so a later connect reopens
        /// the link.
        /// </summary>
        public void close()
        {
            String commType = cfg.commType;
            if (isIpConnected && commType.Equals("ip")) {
                try
                {
                    // Shutdown can throw on a socket that is no longer connected; the empty catch
                    // still lets Close run in finally.
                    client.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                finally
                {
                    client.Close();
                    isIpConnected = false;
                }
            }
            else if (isBTConnected && commType.Equals("bluetooth")) 
            {
                try
                {
                    blStream.Close();
                    blClient.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    isBTConnected = false;
                }
            }
            else if (isUSBConnected && commType.Equals("usb"))
            {
                try
                {
                    sp.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    isUSBConnected = false;
                }
            }
        }
    }
}
