/*
 * Serves as the base for PIN pad drivers. Subclasses implement COM port connection and PIN entry,
 * while this class holds the serial port, the port and pad-type state, the logging hooks and the
 * Terminal Services helpers. The constructor derives PANnoCheckDigit and PINblockPAN from the
 * fixed PAN constant. During a port scan, CheckPortWait polls PPFound and reports found or timeout
 * through the PINPadBaseLogEventHandler event, whereas PluginLogEvent routes messages through
 * EventLogMediator. TerminalServerClientName relies on IsRunningLocally and the wtsapi32 calls to
 * return the remote client name, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using NORDETRA.Enumerations;
using NORDETRA.SharedInterfaces;

namespace NORDETRA.IO.Devices
{
    public abstract class PinPadBase : IDisposable
    {
        //
        // Declare API constants and variables
        //
        internal enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay
        }

        /// <summary>
        /// Traced through the constructor: dropping the last character gives "455554012345678", and
        /// its last 12 characters, "554012345678", padded on the left to 16 give PINblockPAN
        /// "0000554012345678".
        /// </summary>
        public const string PANwithCheckDigit = "4555540123456789";
        public string PANnoCheckDigit = string.Empty;
        public string PINblockPAN = string.Empty;
        /// <summary>
        /// The zero handle and session -1 are the values passed to WTSQuerySessionInformation to
        /// mean the current server and the current session.
        /// </summary>
        internal static readonly nint WTS_CURRENT_SERVER_HANDLE = System.IntPtr.Zero;
        internal const int WTS_CURRENT_SESSION = -1;

        /// <summary>
        /// These fields are static, so every pad instance in the process shares them.
        /// </summary>
        public static List<string> DebugStationList = [];
        public static bool ShowPinPadDebugMsgs = false;
        public static string PPBaseTerminalServerEnvVariable = "";

        //
        // API declarations

        //   WTSQuerySessionInformation
        //   WTSFreeMemory
        //   RtlMoveMemory
        //   WTSGetActiveConsoleSessionId

        [DllImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        internal static extern bool WTSQuerySessionInformation(nint hServer, int SessionID,
                                                               WTS_INFO_CLASS WTSInfoClass, ref nint pBuffer, ref uint pCount);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        internal static extern void WTSFreeMemory(nint pMemory);

        [DllImport("Kernel32", EntryPoint = "RtlMoveMemory", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        internal static extern void CopyMemory(byte Destination, int Source, int Length);

        /// <summary>
        /// Returns the session attached to the physical console; IsRunningLocally compares it with
        /// the current session id.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        internal static extern int WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Handles the port check during the port scan for PINpad
        /// </summary>
        /// <param name="ms">milliseconds to wait for check (ms)</param>
        internal void CheckPortWait(int ms)
        {
            DateTime dtNow = DateTime.Now;
            DateTime dtCheckTime = dtNow.AddMilliseconds(ms);

            // Polls every 100 ms until PPFound is true or ms milliseconds have passed, calling
            // Utils.DoEvents each round. Because the time check follows the sleep, the wait can
            // overrun by up to one interval; for example, ms = 500 gives about five polls.
            while ((dtNow < dtCheckTime) & (!this.PPFound))
            {
                Calbevex.BELVIZA.Utilities.Utils.DoEvents();
                System.Threading.Thread.Sleep(100);
                dtNow = DateTime.Now;
            }
            // The outcome is judged by PPFound after the loop, so a pad found during the final
            // sleep is still reported as found; with no subscriber, nothing is logged.
            if (this.PPFound)
            {
                if (PINPadBaseLogEventHandler != null)
                    PINPadBaseLogEventHandler(this, new PINPadLogEventArgs("CheckPortWait:PINPad Found", PINPadLogEventArgs.SeverityLevel.Information));
            }
            else
            {
                if (PINPadBaseLogEventHandler != null)
                    PINPadBaseLogEventHandler(this, new PINPadLogEventArgs("CheckPortWait:Timeout", PINPadLogEventArgs.SeverityLevel.Information));
            }
        }

        //Event Delegates
        public delegate void PINPadLogEventHandlerEventHandler(object sender, PINPadLogEventArgs e);

        public delegate void PinPadEntryEventHandlerEventHandler(object sender, PINPadEntryEventArgs e);

        /// <summary>
        /// To Trap an event. The event is raised but isn't trapped.
        /// </summary>
        /// <param name="message">The event message to display in the event log</param>
        /// <param name="level">The event error/info/warning level</param>
        protected void PluginLogEvent(String message, PINPadLogEventArgs.SeverityLevel level)
        {
            // Unlike CheckPortWait, which raises PINPadBaseLogEventHandler directly, this routes
            // through EventLogMediator and does nothing while it is null.
            if (EventLogMediator != null)
            {
                EventLogMediator.RaiseLogEvent(message, level);
            }
        }

        public PinPadBase()
        {
            // Order matters: PINblockPAN is built from PANnoCheckDigit, so the check digit is
            // removed before the last 12 characters are taken.
            PANnoCheckDigit = PANwithCheckDigit.Substring(0, PANwithCheckDigit.Length - 1);
            PINblockPAN = PANnoCheckDigit.Substring(PANnoCheckDigit.Length - 12).PadLeft(16, '0');
        }

        #region IDisposable Support

        private bool disposedValue; // To detect redundant calls

        // This code added by Visual Basic to correctly implement the disposable pattern.
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing, and the flag below is set even
            // when disposing is false.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (pp != null)
                    {
                        // Errors from Close are swallowed so that the finally block still disposes
                        // the port.
                        try
                        {
                            if (pp.IsOpen)
                            {
                                pp.Close();
                            }
                        }
                        catch (Exception) { }
                        finally
                        {
                            pp.Dispose();
                        }
                    }
                }
            }
            this.disposedValue = true;
        }
        #endregion


        //Event methods
        public event PINPadLogEventHandlerEventHandler PINPadBaseLogEventHandler;
        public event PinPadEntryEventHandlerEventHandler PinPadEntryEventHandler;

        //abstract methods for class
        public abstract bool ConnectToCOMPort(ref String ComPort);

        public abstract bool EnterPIN(ref LegacyEnumerations.PPC_ERROR iReturnCode, ref String sPIN, int iSeconds, int iMin, int iMax, bool bVerify,
                                      String sEnterPrompt, String sReenterPrompt);

        protected string LastKnownGoodCOMPort = string.Empty;
        /// <summary>
        /// Logging interface to communicate events.
        /// </summary>
        public IEventLogMediator EventLogMediator;

        public string COMPort
        {
            get { return this.mCOMPort; }
            set { this.mCOMPort = value; }
        }


        public LegacyEnumerations.PinPadTypes PINPadType
        {
            get { return this.mPINPadType; }
            set { this.mPINPadType = value; }

        }


        public bool PINPadInitialized
        {
            get { return this.mPINPadInitialized; }
        }


        internal bool PPFound = false;
        internal int portNum = 0;

        internal System.IO.Ports.SerialPort pp;
        private String mCOMPort;
        private LegacyEnumerations.PinPadTypes mPINPadType;
        private bool mPINPadInitialized = false;

        #region "Terminal Server Very important"
        /// <summary>
        /// Returns an empty string at the console or when the query fails. Otherwise it copies the
        /// ANSI client name out of the unmanaged buffer before freeing it.
        /// </summary>
        public String TerminalServerClientName()
        {

            String clientName = "";
            bool RetVal = false;
            uint byteCount = 0;
            IntPtr buf = IntPtr.Zero;

            if (IsRunningLocally())
            {
                return clientName;
            }

            RetVal = WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSClientName, ref buf, ref byteCount);

            if (RetVal)
            {
                clientName = Marshal.PtrToStringAnsi(buf) ?? ""; // we now have buf. Need to pass it to a proper string type
                WTSFreeMemory(buf); // free the memory
            }
            return clientName;
        }

        public bool IsRunningLocally()
        {
            IntPtr pBuffer = IntPtr.Zero;
            uint byteCount = 0;
            int ipSessionID = 0;

            bool RetVal = false;

            try
            {
                // The first four bytes of the returned buffer hold the session id as an int.
                RetVal = WTSQuerySessionInformation(System.IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, ref pBuffer, ref byteCount);
                ipSessionID = System.Runtime.InteropServices.Marshal.ReadInt32(pBuffer);
            }
            catch (Exception)
            {
                // Any exception while querying or reading the session id is treated as running
                // locally.
                return true;
            }
            finally
            {
                WTSFreeMemory(pBuffer);
                pBuffer = IntPtr.Zero;
            }

            // Running locally means the current session is the active console session; any other
            // session, such as a remote desktop one, returns false.
            var activeSessionId = WTSGetActiveConsoleSessionId();

            // Tell the user if hes is at the local console, else hes on a terminal server
            if (activeSessionId == ipSessionID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads bytes from StrPtr one at a time until a zero byte, appending each as ASCII. The
        /// pointer must reference a zero-terminated buffer, and a zero first byte returns an empty
        /// string.
        /// </summary>
        public String GetStringFromLP(nint StrPtr)
        {
            byte b = 0;
            string strTempVal = null;
            string strRetval = string.Empty;
            bool boolFinished = false;

            do
            {
                b = Marshal.ReadByte(StrPtr);
                if (b == 0)
                {
                    boolFinished = true;
                }
                else
                {
                    strTempVal = System.Text.Encoding.ASCII.GetString([b]);
                    strRetval = strRetval + strTempVal;
                    StrPtr = StrPtr + 1;
                }
            }
            while (!boolFinished);

            return strRetval;
        }
        #endregion
    }
}
