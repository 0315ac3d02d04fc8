using System;
using System.Security.Cryptography;
using NORDETRA.Enumerations;
using NORDETRA.IO.Devices.PINPad.IPINCapturePlugin;
using NORDETRA.SharedInterfaces;
using Stubs;
using Xunit;

namespace NORDETRA.IO.Devices.Tests
{
    [Collection("Vx805 pad")]
    public class CaptureTests(PadFixture fixture)
    {
        private const string PAN = PinPadBase.PANwithCheckDigit;

        private VerifonePinPadVx805 InitOnThePad()
        {
            var plugin = new VerifonePinPadVx805();
            IPINInitResponse init = plugin.Init(new PINInitRequest(fixture.Pad.PortName));
            Assert.False(init.HasError, init.ErrorMessage);
            return plugin;
        }

        private static IPINCaptureResponse Capture(IPINCapturePlugin plugin, int minPINLength = 4, int maxPINLength = 12, string prompt = "Enter PIN")
        {
            return plugin.Capture(new PINCaptureRequest(PAN, 4, prompt, 0, minPINLength, maxPINLength));
        }

        [Fact]
        public void CaptureGivesTheKSNAndThePINBlockEncryptedByThePad()
        {
            using VerifonePinPadVx805 plugin = InitOnThePad();
            // Queued in order, so the first capture takes 1234 and the second takes 98765.
            fixture.Pad.Enter("1234");
            fixture.Pad.Enter("98765");

            IPINCaptureResponse first = Capture(plugin);
            IPINCaptureResponse second = Capture(plugin);

            Assert.False(first.HasError, first.ErrorMessage);
            Assert.Equal(LegacyEnumerations.PPC_ERROR.PPC_ERROR_NONE, first.PINCaptureCode);
            Assert.Equal(PAN, first.PAN);
            using TripleDES tdes = TripleDES.Create();
            tdes.Key = Vx805Pad.TestKey;
            // ISO 9564 format 0: 041234FFFFFFFFFF xor 0000554012345678
            Assert.Equal("041261BFEDCBA987", Convert.ToHexString(tdes.DecryptEcb(Convert.FromHexString(first.PINBlock), PaddingMode.None)));
            Assert.Equal(16, first.KSN.Length);
            Assert.False(second.HasError, second.ErrorMessage);
            Assert.NotEqual(first.KSN, second.KSN);
        }

        [Fact]
        public void CaptureReportsCancelTimeoutAndAPadThatIsNotFound()
        {
            using VerifonePinPadVx805 plugin = InitOnThePad();
            // The pad answers CANCEL with Z6203. For TIMEOUT it waits until its PIN-entry timer
            // runs out, then answers Z6206.
            fixture.Pad.Enter("CANCEL");
            fixture.Pad.Enter("TIMEOUT");

            IPINCaptureResponse cancelled = Capture(plugin);
            Assert.True(cancelled.HasError);
            Assert.Equal(LegacyEnumerations.PPC_ERROR.PPC_ERROR_CANCEL, cancelled.PINCaptureCode);

            IPINCaptureResponse timedOut = Capture(plugin);
            Assert.True(timedOut.HasError);
            Assert.Equal(LegacyEnumerations.PPC_ERROR.PPC_ERROR_TIME_OUT, timedOut.PINCaptureCode);

            using var missing = new VerifonePinPadVx805();
            Assert.True(missing.Init(new PINInitRequest("/dev/ttyVx805Missing")).HasError);
            IPINCaptureResponse notFound = Capture(missing);
            Assert.True(notFound.HasError);
            Assert.Equal(LegacyEnumerations.PPC_ERROR.PPC_PP_NOT_FOUND, notFound.PINCaptureCode);

            Assert.Throws<ArgumentNullException>(() => plugin.Capture(null));
        }

        [Fact]
        public void PINRequestCarriesTheLengthLimitsAndTheSplitPrompt()
        {
            using VerifonePinPadVx805 plugin = InitOnThePad();
            fixture.Pad.Enter("1234");
            const string prompt = "Please enter your PIN now, then press OK";

            // The expected text holds 04 and 12 even though 2 and 15 are asked for, so limits
            // outside 4 to 12 must reach the pad as 4 and 12.
            IPINCaptureResponse response = Capture(plugin, 2, 15, prompt);

            Assert.False(response.HasError, response.ErrorMessage);
            // The 40-character prompt fills two 16-character lines, the second ending at "then ".
            // The rest, "press OK", is dropped, and Processing is the third field.
            Assert.Equal("Z62." + PAN + "\x1c" + "0412Y" + "Please enter you" + "\x1c" + "r PIN now, then " + "\x1c" + "Processing", fixture.Pad.LastZ62);
        }
    }
}
