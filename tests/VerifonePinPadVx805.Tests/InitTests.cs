using System;
using System.Collections.Generic;
using NORDETRA.IO.Devices.PINPad.IPINCapturePlugin;
using NORDETRA.SharedInterfaces;
using Stubs;
using Xunit;

namespace NORDETRA.IO.Devices.Tests
{
    [Collection("Vx805 pad")]
    public class InitTests(PadFixture fixture)
    {
        [Fact]
        public void InitConnectsToThePadAndReadsItsSerialNumber()
        {
            using var plugin = new VerifonePinPadVx805();
            var log = new List<string>();
            plugin.LogEventHandler += (sender, e) => log.Add(e.Message);

            IPINInitResponse response = plugin.Init(new PINInitRequest(fixture.Pad.PortName));

            Assert.False(response.HasError, response.ErrorMessage);
            Assert.Equal(fixture.Pad.PortName, response.PortAssigned);
            Assert.Equal(Vx805Pad.SerialNumber, plugin.SerialNumber);
            // The pad's serial number reply puts 10 before the number, and the plug-in logs this
            // as Code 10.
            Assert.Contains(log, line => line.StartsWith("VeriFoneVx805: ") && line.EndsWith("Code 10 - " + Vx805Pad.SerialNumber));
        }

        [Fact]
        public void InitConnectsToAPadThatAnswersTheVersionAndSerialNumberWithEOT()
        {
            using var plugin = new VerifonePinPadVx805();
            // The flag lives on the pad shared by the whole collection, so finally clears it for
            // the tests that follow.
            fixture.Pad.AnswersVersionAndSerialNumberWithEOT = true;
            try
            {
                IPINInitResponse response = plugin.Init(new PINInitRequest(fixture.Pad.PortName));

                Assert.False(response.HasError, response.ErrorMessage);
                // With EOT in place of both answers, Init still succeeds and the serial number
                // stays empty.
                Assert.Equal(string.Empty, plugin.SerialNumber);
            }
            finally
            {
                fixture.Pad.AnswersVersionAndSerialNumberWithEOT = false;
            }
        }

        [Fact]
        public void InitReportsAPortThatIsNotListed()
        {
            using var plugin = new VerifonePinPadVx805();

            IPINInitResponse response = plugin.Init(new PINInitRequest("/dev/ttyVx805Missing"));

            Assert.True(response.HasError);
            Assert.Equal("Port /dev/ttyVx805Missing could not be opened.", response.ErrorMessage);
            Assert.Throws<ArgumentNullException>(() => plugin.Init(null));
        }

        [Fact]
        public void AutoFindsThePadAndTestPINPadConnectsToIt()
        {
            using var plugin = new VerifonePinPadVx805();
            var log = new List<string>();
            plugin.PINPadLogEventHandler += (sender, e) => log.Add(e.Message);

            IPINInitResponse response = plugin.Init(new PINInitRequest("AUTO"));

            Assert.False(response.HasError, response.ErrorMessage);
            Assert.Equal(fixture.Pad.PortName, response.PortAssigned);
            Assert.Contains(log, line => line.EndsWith("Trying port =" + fixture.Pad.PortName));
            // After a successful Init, TestPINPad reaches the pad. A plug-in with only an unlisted
            // COMPort set and no Init gets false.
            Assert.True(plugin.TestPINPad());

            using var unlisted = new VerifonePinPadVx805 { COMPort = "/dev/ttyVx805Missing" };
            Assert.False(unlisted.TestPINPad());
        }
    }
}
