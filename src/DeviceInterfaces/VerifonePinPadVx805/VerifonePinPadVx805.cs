/*
 * Drives a Vx805 PIN pad over a serial port with framed messages. Vx805Msg builds a start byte,
 * body and end byte; SendMsg writes the frame with its LRC and waits for one ACK, NAK or EOT byte;
 * GetResponse collects the reply up to the end byte, checks its LRC and acknowledges it.
 * SendMsgAndGetResponse chains the two while the bMsgInProcess flag blocks overlapping sends.
 * OpenPort chooses a port, checks the link and reads version and serial data. ClosePort cancels,
 * resets the idle prompt and disposes the port, so OpenPort must run again before further
 * commands.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using NORDETRA.Enumerations;
using NORDETRA.SharedInterfaces;
using NORDETRA.Utilities;
using static NORDETRA.Enumerations.LegacyEnumerations;

namespace NORDETRA.IO.Devices
{
    /// <summary>
    /// VeriFone Vx805 PIN Pad
    /// VeriFone Host Interface Extensions
    /// VIPA - VeriFone IPP MIME Protocol Application (IPP_T version; HW_TYPE identifies the various platforms)
    /// API version 1.05.34
    ///     2018-10-10
    /// </summary>
    public partial class VerifonePinPadVx805 : PinPadBase
    {
        /// <summary>
        /// Filled by GetSN during a successful OpenPort; it is an empty string when the device
        /// reply does not carry status 00.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Forwards to the base property; Init and TestPINPad write the resolved port name back
        /// through it.
        /// </summary>
        public new string COMPort
        {
            get { return base.COMPort; }
            set { base.COMPort = value; }
        }

        public const string Version = "LDS 6.5.0";

        // Standard format data buffer characters
        public const byte STX = 0x02;
        /// <summary>
        /// ETX ends every STX-framed command and is the end byte GetResponse waits for.
        /// </summary>
        public const byte ETX = 0x03;
        public const byte EOT = 0x04;
        public const byte ENQ = 0x05;
        /// <summary>
        /// ACK, NAK and EOT are the single-byte replies SendMsg reacts to: ACK ends the send, NAK
        /// resends, and EOT fails it.
        /// </summary>
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte FS = 0x1c;
        /// <summary>
        /// SI and SO frame the connection test instead of STX and ETX.
        /// </summary>
        public const byte SI = 0x0F;
        public const byte SO = 0x0E;
        public const byte SUB = 0x1A;
        /// <summary>
        /// Also used as the PIN block length in GetPin_Z62 and as the width of each prompt line in
        /// CapturePIN_DUKPT.
        /// </summary>
        public const int KeySerialNumberLength = 16;  // The KSN has 20 digits (80-bits), the first 4 are removed, leaving this number of digits for 64-bits.

        char promptChar = '-';
        private string osVersion = "Unknown";
        private string camVersion = "Unknown";

        /// <summary>
        /// dt and dtto hold the time after PIN entry and the capture deadline; CapturePIN_DUKPT
        /// compares them to report a timeout.
        /// </summary>
        private DateTime dt;
        private DateTime dtto;
        /// <summary>
        /// Set while a send, or a send plus its response read, is under way; SendMsg refuses new
        /// messages while it is set.
        /// </summary>
        private bool bMsgInProcess;
        private PinPadTypes mPINPadType;
        private bool disposedValue;

        /// <summary>
        /// Values run from 1 to 6 in ascending speed, so OpenPort can step downward with the
        /// decrement operator.
        /// </summary>
        public enum baudRate
        {
            baud1200 = 1,
            baud2400 = 2,
            baud4800 = 3,
            baud9600 = 4,
            baud19200 = 5,
            baud115200 = 6
        }
        /// <summary>
        /// Lower bound of the OpenPort baud loop.
        /// </summary>
        private const baudRate firstBaudRate = baudRate.baud1200;
        private const baudRate lastBaudRate = baudRate.baud115200;
        private const double baudRateCheckInterval = 1;  // 1 seconds
        private static DateTime timeNextBaudRateCheck = DateTime.MinValue;
        /// <summary>
        /// These four lines are shown on the idle screen by SetZ8IdlePromptDefaultValues.
        /// </summary>
        private const string msg1 = "Contoso Cards";
        private const string msg2 = "Financial";
        private const string msg3 = "Instant Issuance";
        private const string msg4 = "CaptureManager";
        /// <summary>
        /// Static, so the last stored prompt timeout is shared by every instance; -1 forces the
        /// first StoreTimerValues call to send.
        /// </summary>
        private static int currentPromptTimeout = -1;

        public const string Verifone_Vx805 = "Vx805";
        public const string Verifone_standard_baudrate = "9600";
        #region CustomEvents
        /// <summary>
        /// Raised by OpenPort with the baud rate after a successful connection.
        /// </summary>
        public delegate void PortOpenedEventHandler(int BaudRate);
        public event PortOpenedEventHandler PortOpened;

        public delegate void DisplayMsgEventHandler(string Msg);
        public event DisplayMsgEventHandler DisplayMsg;

        /// <summary>
        /// Raised with the bMsgInProcess value whenever SendMsg or SendMsgAndGetResponse sets or
        /// releases it.
        /// </summary>
        public delegate void MsgInProcessEventHandler(bool flag);
        public event MsgInProcessEventHandler MsgInProcess;
        #endregion

        /// <summary>
        /// Only creates the port object and sets a default port name; nothing is opened until
        /// OpenPort runs.
        /// </summary>
        public VerifonePinPadVx805()
        {
            pp = new SerialPort();
            PPFound = false;
            COMPort = "COM7";
        }

        /// <summary>
        /// Reports the live baud rate, or 0 when the port is closed or was disposed by ClosePort.
        /// </summary>
        public int GetBuadRate
        {
            get
            {
                if (pp != null && pp.IsOpen)
                {
                    return pp.BaudRate;
                }
                return 0;
            }
        }

        /// <summary>
        /// Every enum value maps to 9600, so each attempt in the OpenPort loop opens at 9600.
        /// </summary>
        private int GetBaudRate(baudRate baudRate)
        {
            switch (baudRate)
            {
                case baudRate.baud1200:
                case baudRate.baud2400:
                case baudRate.baud4800:
                case baudRate.baud9600:
                    return 9600;
                case baudRate.baud19200:
                case baudRate.baud115200:
                default:
                    return 9600;
            }
        }

        /// <summary>
        /// Maps a numeric rate to the enum's integer value, e.g. 9600 gives 4; unlisted rates fall
        /// back to 1.
        /// </summary>
        private int GetBaudRateEnumVal(int br)
        {
            baudRate n = baudRate.baud1200;
            switch (br)
            {
                case 2400:
                    n = baudRate.baud2400;
                    break;

                case 4800:
                    n = baudRate.baud4800;
                    break;

                case 9600:
                    n = baudRate.baud9600;
                    break;

                case 19200:
                    n = baudRate.baud19200;
                    break;

                case 115200:
                    n = baudRate.baud115200;
                    break;

                default:
                    n = baudRate.baud1200;
                    break;
            }
            return (int)n;
        }

        /// <summary>
        /// Picks the port in this order: the last known good port if it still exists, then
        /// detection when aCOMPort is AUTO, then aCOMPort if the system lists it. It opens the port
        /// at 8N1 with 2 s timeouts and runs the connection test. On success it reads version info
        /// and the serial number, cancels, restores the idle prompt and records the port as last
        /// known good. An exception clears a remembered port and retries; once no remembered port
        /// is left, the next exception ends with false.
        /// </summary>
        internal bool OpenPort(string aCOMPort, baudRate startingIndex = baudRate.baud9600)
        {
            //Name of Port on PC we are connecting to. Also known as the Port PinPad is attached to
            string aPortName = "";

            bool bPinPadFound = false;  //Set to True if issuance station can talk to pinpad
            #region OpenPort
            while (true)
            {
                aPortName = string.Empty;

                bPinPadFound = false;
                try
                {
                    if (!string.IsNullOrWhiteSpace(LastKnownGoodCOMPort))
                    {
                        aPortName = LastKnownGoodCOMPort;
                        bPinPadFound = IsValidPort(aPortName);
                        LogOrRaiseEvent($"VeriFone OpenPort - Using LastKnowGoodCOMPort {aPortName} ValidPort {bPinPadFound}.");
                    }

                    if (!bPinPadFound)
                    {
                        // In AUTO mode DetectCOMPort calls OpenPort for each port, so the inner
                        // call has already opened and configured the pad and its result is
                        // returned directly; an empty name means the system lists no ports.
                        if (aCOMPort == "AUTO")
                        {
                            aPortName = DetectCOMPort(ref PPFound);
                            if (aPortName == string.Empty)
                            {
                                LogOrRaiseEvent($"VeriFone OpenPort - VeriFone PIN pad device is not detected on COM port configured as {aCOMPort}.", LogSeverity.ERROR);
                                return false;
                            }
                            else
                            {
                                return PPFound;
                            }
                        }
                        else
                        {
                            if (!IsValidPort(aCOMPort))
                            {
                                LogOrRaiseEvent($"VeriFone OpenPort - Configuration error. COM port {aCOMPort} is not a valid port.", LogSeverity.ERROR);
                                return false;
                            }
                            else
                            {
                                aPortName = aCOMPort;
                            }
                        }
                    }

                    LogOrRaiseEvent($"VeriFone OpenPort - Port={aPortName}.");

                    if (pp == null)
                    {
                        pp = new SerialPort();
                    }

                    SerialPort pinPad = pp;


                    // An open port is closed first, because SerialPort rejects a new PortName
                    // while it is open.
                    if (pp.IsOpen)
                    {
                        LogOrRaiseEvent($"VeriFone OpenPort -  Closing opened port={pp.PortName}.");

                        this.closeTheSerialPort();
                        LogOrRaiseEvent("VeriFone OpenPort - Opened port now closed.");
                    }
                    #region loop through the possible baud rates.
                    pinPad.PortName = aPortName;
                    LogOrRaiseEvent("Setting params 8, N, 1");
                    pinPad.DataBits = 8;
                    pinPad.Parity = Parity.None;
                    pinPad.StopBits = StopBits.One;
                    pinPad.WriteTimeout = 2000;
                    pinPad.ReadTimeout = 2000;
                    // Steps from startingIndex down to baud1200, which is up to four attempts with
                    // the default baud9600. A successful test breaks out with the port left open;
                    // otherwise the port is closed before the next attempt.
                    for (baudRate trythisMuchBaud = startingIndex; trythisMuchBaud >= firstBaudRate; trythisMuchBaud--)
                    {
                        pinPad.BaudRate = GetBaudRate(trythisMuchBaud);
                        LogOrRaiseEvent($"VeriFone OpenPort - opening port={pinPad.PortName} Baud={pinPad.BaudRate}");
                        pinPad.Open();

                        LogOrRaiseEvent("VeriFone OpenPort - Port opened");

                        pinPad.DiscardInBuffer();
                        try
                        {
                            // A timeout while waiting for a reply byte surfaces from SendMsg as
                            // InvalidOperationException and is treated like a failed test.
                            if (SendDeviceConnectionTest())
                            {
                                GetVersionInfo();
                                SerialNumber = GetSN();
                                break;
                            }
                        }
                        catch (InvalidOperationException) { }
                        if (pinPad.IsOpen)
                        {
                            this.closeTheSerialPort();
                        }
                    }

                    #endregion

                    // The port is still open here only when a test succeeded, since every failed
                    // attempt closes it.
                    if (pinPad.IsOpen)
                    {
                        LogOrRaiseEvent($"VeriFone OpenPort - Connected to port={aPortName} Baud={pinPad.BaudRate}");
                        this.SendCancelMsg();
                        SetZ8IdlePromptDefaultValues();

                        // ConnectToCOMPort reads this value back as the resolved port name.
                        LastKnownGoodCOMPort = aPortName;

                        PortOpened?.Invoke(pp.BaudRate);

                    }
                    return (pinPad.IsOpen);
                }
                catch (Exception ex)
                {
                    // On an exception the port is closed so the retry starts from a closed port.
                    var errMsg = Utilities.Exceptions.XlateExceptionMsgs(ex);
                    LogOrRaiseEvent("VeriFone OpenPort - Error" + Environment.NewLine + errMsg, LogSeverity.ERROR);

                    if (pp.IsOpen)
                    {
                        LogOrRaiseEvent("VeriFone OpenPort - Ex - Closing opened port.", LogSeverity.ERROR);

                        this.closeTheSerialPort();
                        LogOrRaiseEvent("VeriFone OpenPort - Ex - opened port now closed.", LogSeverity.ERROR);
                    }

                    if (!string.IsNullOrEmpty(LastKnownGoodCOMPort))
                    {
                        LastKnownGoodCOMPort = string.Empty;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            #endregion
            return false;
        }

        /// <summary>
        /// True only when the name appears in SerialPort.GetPortNames(); the comparison is exact,
        /// so case and spelling must match.
        /// </summary>
        private bool IsValidPort( string port )
        {
            var portNames = SerialPort.GetPortNames();
            return portNames.Contains(port);
        }

        private bool IsValidPort(ref SerialPort port)
        {
            return IsValidPort(port.PortName);
        }

        /// <summary>
        /// Formats bytes as two-digit hex followed by a space for logs, e.g. {0x02, 0x37} becomes
        /// "02 37 ".
        /// </summary>
        private string xlateBuff(byte[] buff, int index, int length)
        {
            var sb = new StringBuilder();

            for (int I = 0; I <= length - 1; I++)
            {
                sb.Append($"{buff[index + I]:X2} ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Polls the port about every 200 ms and appends the bytes that have arrived to a 256-byte
        /// buffer until endChar appears. If endChar is the last byte read, its LRC byte is read
        /// with a blocking ReadByte. A matching LRC is answered with ACK, and outBuff receives the
        /// frame from its first byte through endChar, without the LRC. A mismatch sends NAK, or EOT
        /// after more than three mismatches, and restarts from an empty buffer. Returns false with
        /// outBuff null when timeoutMS passes, and false on any exception.
        /// </summary>
        private bool GetResponse(int timeoutMS, byte endChar, ref byte[] outBuff, bool redactMsg = false)
        {
            // A reply longer than 256 bytes makes Read or the indexing throw, which the catch
            // below turns into false.
            byte[] buff = new byte[256];
            int buffIndex = 0;
            int invalidLRC = 0;

            DateTime timeoutDT = System.DateTime.Now.AddMilliseconds(timeoutMS);

            int numBytes;
            int IBuff;
            byte lrcByte;

            if (pp != null)
            {
                if (pp.IsOpen)
                {
                    while (true)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(100);
                            if (pp.BytesToRead > 0)
                            {
                                numBytes = pp.BytesToRead;
                                _ = pp.Read(buff, buffIndex, numBytes);

                                bool restartRead = false;
                                for (IBuff = buffIndex; IBuff <= buffIndex + numBytes; IBuff++)
                                {
                                    if (buff[IBuff] == endChar)
                                    {
                                        // need to check for LRC
                                        // wait for it
                                        if (IBuff == buffIndex + numBytes - 1)
                                        {
                                            lrcByte = Convert.ToByte(pp.ReadByte());
                                            buff[IBuff + 1] = lrcByte;
                                        }

                                        // The LRC byte is the one right after endChar; VerifyLRC
                                        // XORs bytes 1 through IBuff, so the leading start byte is
                                        // excluded.
                                        byte chkByte = buff[IBuff + 1];

                                        if (Vx805Msg.VerifyLRC(buff, IBuff, chkByte) == true)
                                        {
                                            LogOrRaiseEvent("ACK");
                                            pp.Write(new byte[] { ACK }, 0, 1);

                                            outBuff = new byte[IBuff + 1];
                                            Array.Copy(buff, outBuff, IBuff + 1);
                                            return true; // "OK";
                                        }
                                        else
                                        {
                                            // The mismatch count is not reset within a call, so
                                            // after three NAKs every further bad frame gets EOT.
                                            invalidLRC++;
                                            if (invalidLRC > 3)
                                            {
                                                pp.Write(new byte[] { EOT }, 0, 1);
                                                LogOrRaiseEvent("EOT");
                                            }
                                            else
                                            {
                                                pp.Write(new byte[] { NAK }, 0, 1);
                                                LogOrRaiseEvent("NAK msg lrc");
                                            }
                                            buffIndex = 0; // start taking data from the begining
                                            buff = new byte[256];
                                            restartRead = true; // try to get data again from the begining
                                            break;
                                        }
                                    }

                                    // An EOT at the start of the current chunk fails the call if
                                    // outBuff was already set by the caller. Otherwise true is
                                    // returned with outBuff still null, so callers check outBuff
                                    // as well as the result.
                                    if (buff[buffIndex] == EOT)
                                    {
                                        if (outBuff != null)
                                        {
                                            LogOrRaiseEvent("Unexpected EOT terminates communication. Return nothing.");
                                            outBuff = null;
                                            return false;
                                        }
                                        LogOrRaiseEvent("EOT Recv'd as only response.");
                                        return true;
                                    }
                                }

                                if (restartRead)
                                {
                                    continue;
                                }

                                // The next chunk is appended after the bytes already held, so a
                                // frame split across reads is rebuilt.
                                buffIndex += numBytes; // point to the next byte
                            }

                            // It seems, at least with the VX805, the last byte is not sent
                            // until this code runs.
                            // This causes a timeout, and a retry (buffer is cleared)
                            // that message, this time, is sent.
                            // Sleeping 100ms after reading seems to fix the issue
                            // Having data back from a read is not enough to ensure the
                            // last byte is sent. 
                            System.Threading.Thread.Sleep(100);
                        }
                        catch (Exception ex)
                        {
                            LogOrRaiseEvent($"Exception in GetResponse={Utilities.Exceptions.XlateExceptionMsgs(ex)}");
                            return false;
                        }
                        if (System.DateTime.Now >= timeoutDT)
                        {
                            break;
                        }
                    }
                    outBuff = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Computes the LRC, writes the frame and its LRC byte, waits a baud-dependent delay and
        /// then reads one reply byte for about 2 s. ACK returns true, and NAK resends the same
        /// frame with no retry limit. EOT, any other byte, a closed port or a failed LRC
        /// calculation are logged and return false. Only a read timeout escapes, as
        /// InvalidOperationException, because that exception is thrown from a catch block.
        /// </summary>
        private bool SendMsg(Vx805Msg msg, bool GetTheResponse = false)
        {
            int msDelay = 0;

            // Give pin pad 0.25-0.4 seconds for 1k byte PIN pad
            switch (pp.BaudRate)
            {
                case 1200:
                case 2400:
                    msDelay = 250;
                    break;
                case 4800:
                case 9600:
                    msDelay = 100;
                    break;
                default:
                    break;
            }

            byte[] temp = new byte[2001];

            // Overlap guard: a message sent while another exchange holds bMsgInProcess is dropped
            // with false, and redacted messages are not hex-dumped into the log.
            if (bMsgInProcess)
            {
                LogOrRaiseEvent($"Attempt to send message while another message is in process. Message discarded. {(msg.RedactMsg ? "[redacted]" : xlateBuff(msg.SendBuffBytes, 0, msg.SendBuffBytes.Length))}");
                return false;
            }
            try
            {
                bMsgInProcess = true;
                MsgInProcess?.Invoke(bMsgInProcess);

                bool calcLRCresult = msg.CalcLRC();

                while (true)
                {
                    try
                    {

                        SerialPort localPP = pp;
                        if (localPP.IsOpen)
                        {
                            if (calcLRCresult == true)
                            {
                                System.Threading.Thread.Sleep(100);
                                localPP.Write(msg.SendBuffBytes, 0, msg.SendBuffBytes.Length);
                                localPP.Write(msg.LRC, 0, 1);

                                localPP.ReadTimeout = 2000;
                                if (msDelay > 0)
                                {
                                    System.Threading.Thread.Sleep(msDelay);
                                }
                                DateTime timeoutDT = System.DateTime.Now.AddMilliseconds(localPP.ReadTimeout);
                                while (true)
                                {
                                    try
                                    {
                                        System.Threading.Thread.Sleep(100);
                                        localPP.Read(temp, 0, 1);
                                        break;
                                    }
                                    catch (TimeoutException)
                                    {
                                        // Read timeouts are retried until the deadline passes; the
                                        // rethrow then reaches the outer TimeoutException handler.
                                        if (System.DateTime.Now > timeoutDT)
                                        {
                                            throw;
                                        }
                                    }
                                };
                            }
                        }
                        else
                        {
                            throw new System.IO.IOException("Port is closed");
                        }

                        switch (temp[0])
                        {
                            case ACK:
                                //
                                // The message did go out
                                //
                                return true;

                            case NAK:
                                // Msg was NAK'd due to LRC issue, so retry
                                // The message did not go out Retry the message
                                continue;

                            case EOT:
                                // EOT was issued by another Comm script. Msg Tx Failed
                                throw new InvalidOperationException(string.Format("Unable to send msg to Pin Pad. Msg={0}", msg.RedactMsg ? "[redacted]" : msg.ToString()));

                            case ENQ:
                            default:
                                throw new InvalidOperationException(string.Format("Unexpected response={0}", Encoding.ASCII.GetString(new byte[] { temp[0] })));
                        }
                    }
                    catch (TimeoutException)
                    {
                        throw new InvalidOperationException("Timed out waiting for a response.");
                    }
                    catch (Exception ex)
                    {
                        LogOrRaiseEvent(string.Format("SendMsg Exception={0}", ex.Message), LogSeverity.ERROR);
                    }

                    break;
                }
                LogOrRaiseEvent(string.Format("SendMsg Returning false char=0x{0:X}", temp[0]));
                return false;
            }
            finally
            {
                // With GetTheResponse true the flag stays set, so no other send can slip in before
                // GetResponse; SendMsgAndGetResponse clears it afterwards.
                if (!GetTheResponse)
                {
                    bMsgInProcess = false;
                }

                MsgInProcess?.Invoke(bMsgInProcess);
            }
        }

        /// <summary>
        /// Returns false without reading when the send is not acknowledged; the finally block
        /// releases bMsgInProcess in every case, including exceptions.
        /// </summary>
        private bool SendMsgAndGetResponse(Vx805Msg msg, int timeoutMS, byte endChar, ref byte[] outBuff)
        {
            // SendMsg(). If SendMsg was succcess it waits for the response
            try
            {
                if (SendMsg(msg, true))
                {
                    return GetResponse(timeoutMS, endChar, ref outBuff, msg.RedactMsg);
                }
            }
            finally
            {
                bMsgInProcess = false;
                MsgInProcess?.Invoke(bMsgInProcess);
            }

            return false;
        }//end of "SendMsgAndGetResponse"

        private void closeTheSerialPort()
        {
            pp.Close();
        }

        //              Function "ClosePort"
        public bool ClosePort()
        {
            // While the port is open this cancels any command and restores the idle prompt,
            // ignoring errors, and then closes, disposes and nulls pp; OpenPort later creates a
            // fresh SerialPort. Returns true unless an exception escapes the inner handlers.
            try
            {
                string m;
                LogOrRaiseEvent("VeriFone ClosePort - ClosePort");
                if (pp != null)
                {
                    try
                    {
                        if (pp.IsOpen)
                        {
                            this.SendCancelMsg();

                            SetZ8IdlePromptDefaultValues();
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        if (pp != null)
                        {
                            if (pp.IsOpen)
                            {
                                this.closeTheSerialPort();
                                m = "Close Successful.";
                            }
                            else
                            {
                                m = "PortNot opened.";
                            }
                        }
                        else
                        {
                            m = "SerialPort is nothing.";
                        }

                        LogOrRaiseEvent($"VeriFone ClosePort - {m}");
                    }
                    catch (Exception)
                    {
                        m = "Exception";

                        LogOrRaiseEvent($"VeriFone ClosePort - {m}", LogSeverity.ERROR);
                    }
                    if (pp != null)
                    {
                        try
                        {
                            pp.Dispose();
                        }
                        catch (ObjectDisposedException) { }
                        // With pp null, GetBuadRate returns 0 and GetResponse returns false
                        // without reading until OpenPort runs again.
                        pp = null;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Prefixes a local timestamp in 12-hour format without AM/PM and maps the severity, so
        /// anything other than ERROR or WARNING becomes Information. It raises
        /// PINPadLogEventHandler, passes the same text to PluginLogEvent and then calls a DoEvents
        /// helper.
        /// </summary>
        internal void LogOrRaiseEvent(string msg, LogSeverity Severity = LogSeverity.INFORMATION)
        {
            var sb = new StringBuilder();
            var sTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.ffff   ");
            sb.Append(sTime).Append(msg);
            msg = sb.ToString();

            PINPadLogEventArgs.SeverityLevel evSeverity = PINPadLogEventArgs.SeverityLevel.Information;
            switch (Severity)
            {
                case LogSeverity.ERROR:
                    evSeverity = PINPadLogEventArgs.SeverityLevel.Error;
                    break;
                case LogSeverity.WARNING:
                    evSeverity = PINPadLogEventArgs.SeverityLevel.Warning;
                    break;
                //LogSeverity.INFORMATION.
                default:
                    evSeverity = PINPadLogEventArgs.SeverityLevel.Information;
                    break;
            }

            PINPadLogEventHandler?.Invoke(this, new PINPadLogEventArgs(msg, evSeverity, null));
            
            this.PluginLogEvent(msg, evSeverity);
            Calbevex.BELVIZA.Utilities.Utils.DoEvents();
        }

        /// <summary>
        /// Sends Z62 with the PAN, two-digit minimum and maximum lengths, Y or N for empty-PIN
        /// entry and three FS-separated prompt lines, e.g. lengths 4 and 12 with an empty PIN
        /// allowed give 0412Y. The message is marked redacted so logs hide it, and the reply is
        /// awaited for timeoutSecs seconds.
        /// </summary>
        public bool GetPin_Z62(int timeoutSecs, string accountNbr, int minLength, int maxLength, bool allowNullPin, string message1, string message2, string processingMessage, ref byte[] ksn, ref byte[] pinblock, ref bool bTimeout)
        {
            LogOrRaiseEvent("Z62 Accept and Encrypt PIN with custom prompts");
            //                                      delimited by STX
            Vx805Msg msg = new Vx805Msg(STX);

            msg.Append("Z62.");
            msg.Append(accountNbr);
            msg.Append(FS);
            msg.Append(string.Format("{0:00}", minLength));
            msg.Append(string.Format("{0:00}", maxLength));
            msg.Append((allowNullPin ? "Y" : "N"));
            msg.Append(message1);
            msg.Append(FS);
            msg.Append(message2);
            msg.Append(FS);
            msg.Append(processingMessage);
            msg.Append(ETX);
            msg.RedactMsg = true;

            byte[] buff = null;

            bool bRC = SendMsgAndGetResponse(msg, timeoutSecs * 1000, ETX, ref buff);

            if (bRC && buff != null)
            {
                try
                {
                    string s = string.Empty;
                    // s is the frame body without its first and last byte and serves as the status
                    // text.
                    if (buff.Length > 2)
                    {
                        s = Vx805Msg.BytesToAsciiString(buff, 1, buff.Length - 2);
                    }

                    // Replies shorter than 37 bytes are status replies whose body goes to ksn so
                    // callers can read the code. Z6206 also sets bTimeout, Z6203 and 710 return
                    // false without an error log, and every other code is logged as a failure.
                    if (buff.Length < 37)
                    {
                        //must have a PAN in the message to get a KSN
                        int Z2length = buff.Length - 2; // remove STX and ETX
                        ksn = new byte[Z2length];
                        Array.Copy(buff, 1, ksn, 0, Z2length);
                        switch (s)
                        {
                            case "Z6206":
                                bTimeout = true;
                                return false;
                            case "Z6203":
                                return false; // User pressed Cancel
                            case "710":
                                return false; // User pressed Cancel
                            case "711":
                                s = s + " NO keys";
                                break;
                            case "712":
                                s = s + " NO account #";
                                break;
                            case "713":
                                s = s + " IPP error, response length";
                                break;
                            case "719":
                                s = s + " invalid parameter";
                                break;
                        }

                        LogOrRaiseEvent(string.Format("VeriFone Vx805:Z62 Failed response buffer {0}.", s), LogSeverity.ERROR);
                        return false;
                    }
                    else if (buff.Length == 37)
                    {
                        // A 37-byte reply holds a 16-byte KSN at bytes 4–19, a 16-byte PIN block
                        // at 20–35 and ETX at 36, so 37 − 21 gives the KSN length.
                        int ksnLength = buff.Length - (4 + 17);
                        ksn = new byte[ksnLength];
                        Array.Copy(buff, 4, ksn, 0, ksnLength);
                        pinblock = new byte[KeySerialNumberLength];
                        Array.Copy(buff, 4 + ksnLength, pinblock, 0, KeySerialNumberLength);
                        return true;
                    }
                    else
                    {
                        LogOrRaiseEvent(string.Format("VeriFone Vx805:Z62 Oversized response buffer {0}.", s));
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogOrRaiseEvent(string.Format("VeriFone Vx805:Z62 Exception={0}", Exceptions.RecurseMessages(ex)));
                    return false;
                }
            }
            else { return false; }
        }

        /// <summary>
        /// Waits only for the ACK byte and reads no reply frame; it is called around PIN entry and
        /// by OpenPort and ClosePort.
        /// </summary>
        public void SendCancelMsg()
        {
            LogOrRaiseEvent("Send Cancel");
            Vx805Msg msg = new Vx805Msg(STX);   // STX "72" ETX

            msg.Append("72");
            msg.Append(ETX);
            SendMsg(msg);
        }

        /// <summary>
        /// Framed with SI and SO instead of STX and ETX; success means the pad returned ACK, which
        /// OpenPort uses to accept a port.
        /// </summary>
        private bool SendDeviceConnectionTest()
        {
            LogOrRaiseEvent("Send Device connection test");
            Vx805Msg msg = new Vx805Msg(SI); // SI

            msg.Append("11");
            msg.Append(SO);
            return SendMsg(msg);
        }

        /// <summary>
        /// Takes the reply body from byte 4 up to the first ETX and splits it on FS: the first
        /// field becomes osVersion and the second camVersion, e.g. A&lt;FS&gt;B gives A and B.
        /// </summary>
        private bool GetVersionInfo()
        {
            LogOrRaiseEvent("Get Version Info");
            Vx805Msg msg = new Vx805Msg(STX);   // STX "M01" ETX

            msg.Append("M01");      // M01 = get version info, M33 = get state, M34 = get transaction info
            msg.Append(ETX);
            byte[] buff = null;
            bool bRC = SendMsgAndGetResponse(msg, 5000, ETX, ref buff);

            string[] strArray = null;

            if (bRC && buff != null)
            {
                int ix = FindDelimiterInBuffer(buff, ETX);
                string s = Vx805Msg.BytesToAsciiString(buff, 4, ix - 4);
                char[] charSeparators = Encoding.ASCII.GetString(new byte[] { FS }).ToCharArray();
                strArray = s.Split(charSeparators);
                osVersion = strArray[0];
                camVersion = strArray[1];
            }
            return bRC;
        }

        /// <summary>
        /// Returns the first index of delim, or -1 when it is absent.
        /// </summary>
        private int FindDelimiterInBuffer(byte[] Buff, byte delim)
        {
            // set ix to value which indicates item not found in the array
            int ix = -1;
            for (int ixx = 0; ixx <= Buff.Length - 1; ixx++)
            {
                if (Buff[ixx] == delim)
                {
                    ix = ixx;
                    break;
                }
            }

            return ix;
        }

        public void SetZ8IdlePromptDefaultValues()
        {
            SetZ8IdlePrompt(VerifonePinPadVx805.msg1, VerifonePinPadVx805.msg2, VerifonePinPadVx805.msg3, VerifonePinPadVx805.msg4);
        }

        /// <summary>
        /// Sends Z8 with four FS-separated idle lines and waits up to 5 s for the reply, whose
        /// content and result are not checked.
        /// </summary>
        public void SetZ8IdlePrompt(string msg1 = "", string msg2 = "", string msg3 = "", string msg4 = "")
        {
            LogOrRaiseEvent("Set Z8 Idle message");
            Vx805Msg msg = new Vx805Msg(STX);

            msg.Append("Z8");
            msg.Append(msg1);
            msg.Append(FS);
            msg.Append(msg2);
            msg.Append(FS);
            msg.Append(msg3);
            msg.Append(FS);
            msg.Append(msg4);
            msg.Append(ETX);
            byte[] buff = null;
            SendMsgAndGetResponse(msg, 5000, ETX, ref buff);
        }

        /// <summary>
        /// Application specifications for this PIN pad shall be made available.
        /// </summary>
        /// <param name="PromptTimeout"></param>
        /// <param name="PINentryTimeout"></param>
        /// <param name="BalanceTimeout"></param>
        public void StoreTimerValues(int PromptTimeout = 60, int PINentryTimeout = 60, int BalanceTimeout = 60)
        {
            // Skips the send when PromptTimeout equals the stored static value. Each timer is
            // clamped to 0–99 and sent as two digits, e.g. 28, 28, 28 becomes S0728<FS>28<FS>28.
            // The cache is updated only after an ACK, and the one-second sleep runs either way.
            if( PromptTimeout == VerifonePinPadVx805.currentPromptTimeout)
            {
                return;
            }

            LogOrRaiseEvent("Store Timer Values");

            Vx805Msg msg = new Vx805Msg(STX);
            msg.Append("S07");

            if (PromptTimeout < 0)
                PromptTimeout = 00;
            if (PromptTimeout > 99)
                PromptTimeout = 99;
            msg.Append(PromptTimeout.ToString("00"));
            msg.Append(FS);

            if (PINentryTimeout < 0)
                PINentryTimeout = 00;
            if (PINentryTimeout > 99)
                PINentryTimeout = 99;
            msg.Append(PINentryTimeout.ToString("00"));
            msg.Append(FS);

            if (BalanceTimeout < 0)
                BalanceTimeout = 00;
            if (BalanceTimeout > 99)
                BalanceTimeout = 99;
            msg.Append(BalanceTimeout.ToString("00"));
            msg.Append(ETX);

            bool response = SendMsg(msg);

            // changes to the timers shouldn't happen super frequently.
            // we send the new value.
            // Then, we sleep to be sure the pinpad has received the message and updated.
            if (response)
            {
                VerifonePinPadVx805.currentPromptTimeout = PromptTimeout;
            }
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Requests S95 with field 10 and takes the body from byte 4 to ETX, whose first two
        /// characters are a status. For 00, the text after the status and one further character is
        /// split on FS, each field being a two-character code and a value. The value of code 10
        /// becomes the serial number, e.g. the field 10ABC gives ABC; any other status leaves the
        /// result empty.
        /// </summary>
        public string GetSN()
        {
            string SN = string.Empty;

            string[] strArray = null;
            char[] charSeparators = null;

            LogOrRaiseEvent("Get Serial Number");

            Vx805Msg msg = new Vx805Msg(STX); // STX "S95" delimited by FS "10" ETX (LRC)

            msg.Append("S95");
            msg.Append(FS);
            msg.Append("10");
            msg.Append(ETX);
            byte[] buff = null;
            string s;

            bool bRC = SendMsgAndGetResponse(msg, 5000, ETX, ref buff);

            if (bRC && buff != null)
            {
                int ix = FindDelimiterInBuffer(buff, ETX);
                s = Vx805Msg.BytesToAsciiString(buff, 4, ix - 4);

                switch (s.Substring(0, 2))
                {
                    case "01":
                        break;
                    case "02":
                        break;
                    case "00":  // ok
                        {
                            charSeparators = Encoding.UTF8.GetString(new byte[] { FS }).ToCharArray();
                            strArray = s.Substring(3).Split(charSeparators);
                            LogOrRaiseEvent("Verifone Vx805 SN info");
                            foreach (string IApp in strArray)
                            {
                                LogOrRaiseEvent(string.Format("Code {0} - {1}", IApp.Substring(0, 2), IApp.Substring(2)));
                                if (IApp.Substring(0, 2) == "10")
                                    SN = IApp.Substring(2);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }

            return SN;
        }
        /// <summary>
        /// Tries ports from the end of the system list toward the start, opening each with
        /// OpenPort, and stops at the first that connects, leaving it open. When none connects it
        /// still returns the last name tried, so PINPadFound, not the name, tells success; an empty
        /// name means no ports exist.
        /// </summary>
        public string DetectCOMPort(ref bool PINPadFound)
        {
            string Port = string.Empty;

            string[] theCOMPortnames = SerialPort.GetPortNames();

            // work our way backwards through the list
            for (int i = theCOMPortnames.Length - 1; i >= 0; i += -1)
            {
                Port = theCOMPortnames[i];
                LogOrRaiseEvent($"Trying port ={Port}");
                PINPadFound = OpenPort(Port);
                if (PINPadFound == true)
                    break;
            }

            return Port;
        }

        /// <summary>
        /// On success returns the name OpenPort stored as last known good, so AUTO or a stale name
        /// becomes the port actually used.
        /// </summary>
        public override bool ConnectToCOMPort(ref string ComPort)
        {

            bool connected = OpenPort(ComPort);
            if (connected)
                ComPort = LastKnownGoodCOMPort;

            return connected;
        }
    }
}
