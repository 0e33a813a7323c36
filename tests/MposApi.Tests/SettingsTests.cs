/*
 * Checks that ConfigManager reads mposSettings.ini from the current directory and writes edits
 * back. It does this by switching into a throwaway temp directory. Afterwards it restores the
 * directory and reloads the shipped settings, so the shared singleton holds those for later tests.
 */
using System;
using System.IO;
using com.jalrera.mposapi;
using Xunit;

namespace MposApi.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void LoadReadsTheIniAndSaveWritesItBack()
        {
            string home = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            ConfigManager cfg = ConfigManager.getInstance();
            try
            {
                // Load and save resolve the relative file name against the current directory, so
                // this points both of them at the temp folder.
                Environment.CurrentDirectory = dir;
                File.WriteAllText("mposSettings.ini",
                    "[General]\ncommType=bluetooth\nreceiveTimeout=1234\n" +
                    "[Ip]\nserverAddr=10.1.2.3\n" +
                    "[Bluetooth]\nbluetoothMac=11:22:33:44:55:66\n[Usb]\nusbPort=/dev/ttyS9\n");
                cfg.load();
                Assert.Equal("bluetooth", cfg.commType);
                Assert.Equal(1234, cfg.receiveTimeout);
                Assert.Equal("10.1.2.3", cfg.serverAddr);
                Assert.Equal(10297, cfg.serverPort); // missing key: the code's default
                Assert.Equal("11:22:33:44:55:66", cfg.bluetoothMac);
                Assert.Equal("/dev/ttyS9", cfg.usbPort);

                cfg.serverPort = 4321;
                cfg.usbPort = "/dev/ttyS1";
                cfg.save();
                cfg.load();
                Assert.Equal(4321, cfg.serverPort);
                Assert.Equal("/dev/ttyS1", cfg.usbPort);
                Assert.Equal("bluetooth", cfg.commType);
                string text = File.ReadAllText("mposSettings.ini");
                Assert.Contains("serverPort=4321", text);
                // Exactly one [Ip] header after save shows that the file is rewritten, not
                // appended to.
                Assert.Equal(1, text.Split(new[] { "[Ip]" }, StringSplitOptions.None).Length - 1);
            }
            finally
            {
                Environment.CurrentDirectory = home;
                Directory.Delete(dir, true);
                // Reloading after leaving the temp folder means the singleton no longer holds the
                // values written in this test.
                cfg.load();
            }
        }
    }
}
