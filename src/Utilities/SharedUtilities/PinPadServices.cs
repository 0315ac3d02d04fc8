using System;
using NORDETRA.SharedInterfaces;

namespace NORDETRA.IO.Devices
{
    internal class EventLogMediator : IEventLogMediator
    {
        private string _deviceName = string.Empty;

        internal EventLogMediator(string deviceName)
        {
            _deviceName = deviceName;
        }

        public event LogEvent<PINPadLogEventArgs> LogEventHandler;

        
        /// <summary>
        /// Points to the Event Log that is to record the activity.
        /// </summary>
        public void  RaiseLogEvent(string message, PINPadLogEventArgs.SeverityLevel level)
        {
            try
            {
                // Any exception thrown by a handler is swallowed and never reaches the caller.
                // Handlers after the failing one in the invocation list are not called.
                if (this.LogEventHandler != null)
                {
                    // The device name is prefixed to the message, for example "Pad1: Timeout".
                    this.LogEventHandler(this, new PINPadLogEventArgs(string.Format("{0}: {1}", _deviceName, message), level));
                }
            }
            catch (Exception) { } //silently capture any message
        }
    }
}
