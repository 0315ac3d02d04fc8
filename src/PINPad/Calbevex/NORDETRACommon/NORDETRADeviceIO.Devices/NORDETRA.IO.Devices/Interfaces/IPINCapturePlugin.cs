/*
 * Declares a disposable PIN capture plugin that is set up through Init, captures through Capture,
 * and reports log messages through an event.
 */
#define DEBUG
#define TRACE

using System;

using NORDETRA.Enumerations;

namespace NORDETRA.SharedInterfaces
{
    public interface IPINCapturePlugin : IDisposable
    {
        event PINCapturePluginLogEvent<PINPadLogEventArgs> LogEventHandler;

        IPINInitResponse Init(IPINInitRequest request);
        IPINCaptureResponse Capture(IPINCaptureRequest request);

    }

    public delegate void PINCapturePluginLogEvent<PINPadLogEventArgs>(object sender, PINPadLogEventArgs args);
}
