#define DEBUG
#define TRACE

using System;
using NORDETRA.SharedInterfaces;

namespace NORDETRA.IO.Devices
{
    /// <summary>
    /// This is event mediator mediates event notification to other objects in the system
    /// </summary>
    public interface IEventLogMediator
    {
        void RaiseLogEvent(String message, PINPadLogEventArgs.SeverityLevel level);
        event LogEvent<PINPadLogEventArgs> LogEventHandler;
    }

    public delegate void LogEventDelegate(String Msg);
    /// <summary>
    /// The type parameter's name hides the PINPadLogEventArgs class here, so this delegate accepts
    /// any argument type.
    /// </summary>
    public delegate void LogEvent<PINPadLogEventArgs>(Object sender, PINPadLogEventArgs args);
}
