/*
 * Checks the keyboard calls against keys fed with Press before each read. It covers single keys,
 * strings ended by a carriage return, and the status byte left after an empty or cancelled entry.
 */
using System;
using com.jalrera.mposapi;
using Xunit;

namespace MposApi.Tests
{
    public class KeyboardTests : TerminalTest
    {
        private readonly KeyboardManager keyboard = new KeyboardManager();

        [Fact]
        public void KeypadCallsReadTheKeysPressed()
        {
            Press("5");
            Assert.Equal('5', keyboard.kbGetkey(1000));
            byte[] status = new byte[1];
            // "1234" ended by a carriage return; the string comes back without it, and status is
            // 0.
            Press("1234\n".Replace('\n', '\r'));
            Assert.Equal("1234", keyboard.kbGetString(0, 1, 10, 0, 0, null, status));
            Assert.Equal(0, status[0]);
            Press("ab\r");
            Assert.Equal("ab", keyboard.kbGetHzString(10, 30, "", status));
            keyboard.kblight(1);
            keyboard.kbmute(0);
            keyboard.kbLock(1);
            // kbCheck reports the lock set just before it: 1 while locked, 0 after unlocking.
            Assert.Equal(1, keyboard.kbCheck(0));
            keyboard.kbLock(0);
            Assert.Equal(0, keyboard.kbCheck(0));
        }

        [Fact]
        public void NoKeyEnterAloneAndCancel()
        {
            // No key within 200 ms gives -1.
            Assert.Equal(-1, keyboard.kbGetkey(200));
            byte[] status = new byte[1];
            Press("\r");
            // A carriage return on an empty entry returns null with status 255; escape after
            // digits returns null with status 2.
            Assert.Null(keyboard.kbGetString(0, 1, 10, 0, 0, null, status));
            Assert.Equal(255, status[0]);
            Press("12\u001b");
            Assert.Null(keyboard.kbGetString(0, 1, 10, 0, 0, null, status));
            Assert.Equal(2, status[0]);
        }
    }
}
