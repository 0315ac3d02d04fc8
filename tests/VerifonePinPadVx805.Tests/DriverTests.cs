using System;
using System.IO;
using System.Runtime.InteropServices;
using NORDETRA.Enumerations;
using NORDETRA.SharedInterfaces;
using NORDETRA.Utilities;
using Xunit;

namespace NORDETRA.IO.Devices.Tests
{
    public class DriverTests
    {
        [Fact]
        public void PINChangeAndVerifyAreNotSupportedByTheVx805()
        {
            using var pad = new VerifonePinPadVx805();
            // EnterNewPIN and VerifyOldPIN are reached through the IPINPad interface, while
            // EnterPIN is called on the class itself.
            IPINPad device = pad;
            LegacyEnumerations.PPC_ERROR code = LegacyEnumerations.PPC_ERROR.PPC_ERROR_NONE;
            string pin = string.Empty;

            Exception[] thrown =
            [
                Assert.Throws<NotImplementedException>(() => device.EnterNewPIN(LegacyEnumerations.PinPadTypes.FIXED, "COM1", 30, 4, 12, true, "Enter PIN", "Re-enter PIN")),
                Assert.Throws<NotImplementedException>(() => device.VerifyOldPIN(LegacyEnumerations.PinPadTypes.FIXED, "COM1", "1234", 30, 4, 12, "Enter PIN")),
                Assert.Throws<NotImplementedException>(() => pad.EnterPIN(ref code, ref pin, 30, 4, 12, false, "Enter PIN", "Re-enter PIN")),
            ];
            Assert.All(thrown, ex => Assert.Equal("VeriFone Vx805 does not support this function for 6x.", ex.Message));
        }

        [Fact]
        public void TheTestRunIsInTheConsoleSession()
        {
            using var pad = new VerifonePinPadVx805();

            // The run is expected to be a local console session with no terminal-server client, so
            // the client name is empty.
            Assert.True(pad.IsRunningLocally());
            Assert.Equal("", pad.TerminalServerClientName());

            // GetStringFromLP reads an ANSI string at an unmanaged pointer. The block is freed in
            // finally, so a failed assertion does not leave it allocated.
            IntPtr clientName = Marshal.StringToHGlobalAnsi("BRANCH7");
            try
            {
                Assert.Equal("BRANCH7", pad.GetStringFromLP(clientName));
            }
            finally
            {
                Marshal.FreeHGlobal(clientName);
            }
        }

        [Fact]
        public void MessageLRCIsTheXorOfTheBytesAfterTheStartByte()
        {
            var msg = new VerifonePinPadVx805.Vx805Msg(VerifonePinPadVx805.STX);
            msg.Append("S95");
            msg.Append(VerifonePinPadVx805.FS);
            msg.Append("10");
            msg.Append(VerifonePinPadVx805.ETX);

            Assert.True(msg.CalcLRC());
            byte expected = (byte)('S' ^ '9' ^ '5' ^ 0x1c ^ '1' ^ '0' ^ 0x03);
            Assert.Equal(expected, msg.LRC[0]);

            byte[] frame = msg.SendBuffBytes;
            // VerifyLRC is given the frame length less its last byte, and a value with one bit
            // flipped must be rejected.
            Assert.True(VerifonePinPadVx805.Vx805Msg.VerifyLRC(frame, frame.Length - 1, expected));
            Assert.False(VerifonePinPadVx805.Vx805Msg.VerifyLRC(frame, frame.Length - 1, (byte)(expected ^ 0x01)));
        }

        [Fact]
        public void ExceptionTextCarriesTheInnerExceptionMessages()
        {
            var ex = new InvalidOperationException("outer failure", new IOException("port went away"));

            string recursed = Exceptions.RecurseMessages(ex, false, false);
            Assert.Contains("outer failure", recursed);
            // RecurseMessages puts each inner exception in brackets, as its type name, a newline,
            // then its message.
            Assert.Contains("[System.IO.IOException" + Environment.NewLine + "port went away]", recursed);

            string translated = Exceptions.XlateExceptionMsgs(ex);
            Assert.StartsWith("Exception:=System.InvalidOperationException: outer failure", translated);
            Assert.Contains("InnerException:=System.IO.IOException: port went away", translated);

            // A null exception gives a fixed text instead of an exception.
            Assert.Equal("Exception is nothing.", Exceptions.RecurseMessages(null));
        }
    }
}
