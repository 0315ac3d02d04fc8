// Does a card-issuance host's part for the Vx805 PIN capture plug-in:
// CaptureHost PORT|AUTO [PAN...] initialises the plug-in on PORT, then captures a PIN for each PAN.
using System;
using NORDETRA.IO.Devices;
using NORDETRA.IO.Devices.PINPad.IPINCapturePlugin;
using NORDETRA.SharedInterfaces;

const int CaptureTimeout = 30;
const string PromptText = "Enter PIN";
const int MinPINLength = 4;
const int MaxPINLength = 12;

using var plugin = new VerifonePinPadVx805();
plugin.LogEventHandler += (sender, e) => Console.WriteLine($"log {e.Severity}: {e.Message}");
Console.WriteLine($"IsRunningLocally={plugin.IsRunningLocally()} TerminalServerClientName={plugin.TerminalServerClientName()}");

IPINInitResponse init = plugin.Init(new PINInitRequest(args[0]));
Console.WriteLine($"Init: HasError={init.HasError} PortAssigned={init.PortAssigned} ErrorMessage={init.ErrorMessage}");

for (int i = 1; i < args.Length; i++)
{
    IPINCaptureResponse response = plugin.Capture(new PINCaptureRequest(args[i], CaptureTimeout, PromptText, 1, MinPINLength, MaxPINLength));
    Console.WriteLine($"Capture: HasError={response.HasError} PINCaptureCode={response.PINCaptureCode} KSN={response.KSN} PINBlock={response.PINBlock} PAN={response.PAN} ErrorMessage={response.ErrorMessage}");
}
