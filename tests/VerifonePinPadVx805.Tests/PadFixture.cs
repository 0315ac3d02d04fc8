using System;
using System.IO.Ports;
using Stubs;
using Xunit;

namespace NORDETRA.IO.Devices.Tests
{
    /// <summary>
    /// One stand-in pad for the tests that open ports: one port, and the driver's static timer state.
    /// </summary>
    public sealed class PadFixture : IDisposable
    {
        public Vx805Pad Pad { get; }

        public PadFixture()
        {
            // Any other listed port would also be tried by the AUTO scan in InitTests, so the
            // fixture refuses to start.
            string[] listed = SerialPort.GetPortNames();
            if (listed.Length > 0)
            {
                throw new InvalidOperationException("Ports are listed that no stand-in registered, run the tests under stubs/serial-ports: " + string.Join(", ", listed));
            }
            // The process id keeps two test runs from claiming the same /dev name.
            Pad = new Vx805Pad("ttyVx805T" + Environment.ProcessId);
        }

        public void Dispose()
        {
            Pad.Dispose();
        }
    }

    [CollectionDefinition("Vx805 pad")]
    public class PadCollection : ICollectionFixture<PadFixture>
    {
    }
}
