/*
 * Holds the device connection settings in one shared instance, read from and written to an INI
 * file through the Windows profile-string API. The first getInstance call builds the instance, and
 * its constructor runs load, so the public fields are filled before any caller sees them. Callers
 * such as Comm read the fields; code that changes them calls save to write them back. Keys missing
 * from the file fall back to the defaults passed in load.
 */
using com.jalrera.mposapi.comm;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.jalrera.mposapi
{
    public class ConfigManager
    {
        private const String CONFIG_FILE_NAME = ".\\mposSettings.ini";

        /// <summary>
        /// Comm compares this case-sensitively against "ip", "bluetooth" and "usb"; any other value
        /// makes its connect, send and recv do no I/O.
        /// </summary>
        public String commType;
        /// <summary>
        /// In milliseconds; Comm applies it as the read timeout on whichever transport is active.
        /// </summary>
        public int receiveTimeout;
        public String serverAddr;
        public int serverPort;
        public String bluetoothMac;
        public String usbPort;

        private static ConfigManager configManager = null;

        [DllImport("kernel32")]
        private static extern bool GetPrivateProfileString(String section, String key,
             String def, StringBuilder retVal, int size, String filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(String section, String key,
             int def, String filePath);

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(String section, String key,
             String val, String filePath);

        private ConfigManager()
        {
            load();
        }
        /// <summary>
        /// Creates the instance lazily on the first call. load runs only then, so later edits to
        /// the file are seen only after another explicit load call.
        /// </summary>
        public static ConfigManager getInstance()
        {
            if (configManager == null)
            {
                configManager = new ConfigManager();
            }
            return configManager;
        }

        public void load()
        {
            // The same 256-character buffer is reused for every string key. Each call overwrites
            // it, so each value is copied out with ToString before the next read.
            StringBuilder sb = new StringBuilder(256);

            GetPrivateProfileString("General", "commType", "ip", sb, 256, CONFIG_FILE_NAME);
            commType = sb.ToString();
            // When the key is absent, GetPrivateProfileInt returns the default, here Comm's 10000
            // ms.
            receiveTimeout = GetPrivateProfileInt("General", "receiveTimeout", Comm.READ_TIMEOUT_DEFAULT, CONFIG_FILE_NAME);
            GetPrivateProfileString("Ip", "serverAddr", "192.168.100.101", sb, 256, CONFIG_FILE_NAME);
            serverAddr = sb.ToString();
            serverPort = GetPrivateProfileInt("Ip", "serverPort", 10297, CONFIG_FILE_NAME);
            GetPrivateProfileString("Bluetooth", "bluetoothMac", "00:00:00:00:00:00", sb, 256, CONFIG_FILE_NAME);
            bluetoothMac = sb.ToString();
            GetPrivateProfileString("Usb", "usbPort", "COM7", sb, 256, CONFIG_FILE_NAME);
            usbPort = sb.ToString();

            // for debug
            System.Console.WriteLine("commType = " + commType);
            System.Console.WriteLine("recvTO = " + receiveTimeout.ToString());
            System.Console.WriteLine("sa = " + serverAddr);
            System.Console.WriteLine("sp = " + serverPort.ToString());
            System.Console.WriteLine("bm = " + bluetoothMac);
        }

        /// <summary>
        /// Writes every field back under the same section and key names that load reads. Integers
        /// are stored as text, which GetPrivateProfileInt parses on the next load.
        /// </summary>
        public void save()
        {
            WritePrivateProfileString("General", "commType", commType, CONFIG_FILE_NAME);
            WritePrivateProfileString("General", "receiveTimeout", receiveTimeout.ToString(), CONFIG_FILE_NAME);
            WritePrivateProfileString("Ip", "serverAddr", serverAddr, CONFIG_FILE_NAME);
            WritePrivateProfileString("Ip", "serverPort", serverPort.ToString(), CONFIG_FILE_NAME);
            WritePrivateProfileString("Bluetooth", "bluetoothMac", bluetoothMac, CONFIG_FILE_NAME);
            WritePrivateProfileString("Usb", "usbPort", usbPort, CONFIG_FILE_NAME);
        }
    }
}
