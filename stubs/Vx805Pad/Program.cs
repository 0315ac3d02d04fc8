// Runs the stand-in Vx805 pad alone: Vx805Pad NAME [KEY...]. Keypad entries come from the arguments
// after NAME, then from standard input, a line each. It serves /dev/NAME until it is stopped.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Stubs;

var pad = new Vx805Pad(args[0]);
using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => pad.Dispose());
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => pad.Dispose());
for (int i = 1; i < args.Length; i++)
{
    pad.Enter(args[i]);
}
Console.WriteLine($"Vx805 stand-in pad on {pad.PortName}");
string line;
while ((line = Console.ReadLine()) != null)
{
    pad.Enter(line.Trim());
}
Thread.Sleep(Timeout.Infinite);
