/*
 * Exposes the PIN pad through the capture-plugin interface. Init resolves and checks a port and
 * relays mediator log events to plugin listeners; Capture runs one DUKPT PIN entry and maps the
 * outcome to a PINCaptureResponse. CapturePIN_DUKPT opens the port, splits the prompt into display
 * lines, stores the device timers, calls DukptPinRequest and closes the port again, so each
 * capture is its own open–use–close cycle. The dt and dtto fields carry the capture deadline
 * between its steps.
 */
using System;
using NORDETRA.Enumerations;
using NORDETRA.SharedInterfaces;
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
	public partial class VerifonePinPadVx805 : PinPadBase, IPINPad, IPINCapturePlugin, IDisposable
    {
        public NORDETRA.Enumerations.LegacyEnumerations.PinPadTypes PINPadType { get { return mPINPadType; } set { mPINPadType = value; } }

        public event PINCapturePluginLogEvent<PINPadLogEventArgs> LogEventHandler;

        /// <summary>
        /// A null request throws; any exception from the capture becomes a PPC_ERROR_FAILED
        /// response carrying the exception message, so a failing capture comes back as a response
        /// rather than an exception.
        /// </summary>
        public IPINCaptureResponse Capture(IPINCaptureRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException();
            }

            IPINCaptureResponse captureResponse = null;

            try
            {
                captureResponse = this.CapturePIN_DUKPT(request);
            }
            catch (Exception ex)
            {
                captureResponse = new PINPad.IPINCapturePlugin.PINCaptureResponse(LegacyEnumerations.PPC_ERROR.PPC_ERROR_FAILED, $"Capture failed: {ex.Message}");
            }

            return captureResponse;
        }

        private IPINCaptureResponse CapturePIN_DUKPT(IPINCaptureRequest captureRequest)
        {
            string Prompt = !string.IsNullOrWhiteSpace(captureRequest.PromptText) ? captureRequest.PromptText : "Enter PIN";
            Int32 beeps = captureRequest.BeepCount >= 1 ? captureRequest.BeepCount : 0;

			IPINCaptureResponse response = null;

            string message1, message2 = string.Empty;
            string promptID = "Processing";

            // OpenPort may switch to the last known good port or detect one when COMPort is AUTO;
            // if it fails, PPC_PP_NOT_FOUND is returned before anything is sent to the pad.
            if (!OpenPort(COMPort))
            {
                response = new PINPad.IPINCapturePlugin.PINCaptureResponse(LegacyEnumerations.PPC_ERROR.PPC_PP_NOT_FOUND, $"Capture failed on port {COMPort}");
                return response;
            }

            // Prompts over 32 characters keep characters 0–31 as two 16-character lines, 17–32
            // characters split after the 16th, and shorter prompts use one line, e.g. a
            // 40-character prompt loses its last 8.
            if (Prompt.Length > 32)
            {
                //Split Plugin prompt in to two parts for DCCI.
                message1 = Prompt.Substring(0, KeySerialNumberLength);
                message2 = Prompt.Substring(KeySerialNumberLength, KeySerialNumberLength);
            }
            else
            {
                if (Prompt.Length > KeySerialNumberLength)
                {
                    message1 = Prompt.Substring(0, KeySerialNumberLength);
                    message2 = Prompt.Substring(KeySerialNumberLength);
                }
                else
                {
                    message1 = Prompt;
                    message2 = string.Empty;
                }
            }

            // All three device timers are set two seconds below the capture timeout, e.g. 30 gives
            // 28; StoreTimerValues skips the send when the prompt timer is unchanged.
            this.StoreTimerValues(captureRequest.CaptureTimeout - 2, captureRequest.CaptureTimeout - 2, captureRequest.CaptureTimeout - 2);
            LogOrRaiseEvent("VeriFone Vx805:CapturePIN_DUKPT");
            System.Threading.Thread.Sleep(300);

            dt = System.DateTime.Now;
            // The deadline is compared later with the time taken after DukptPinRequest returns, to
            // tell an expired wait from other failures.
            dtto = dt.AddSeconds(captureRequest.CaptureTimeout);
            string tempPIN = string.Empty;
            string tempKey = string.Empty;
            LegacyEnumerations.PPC_ERROR retErr = LegacyEnumerations.PPC_ERROR.PPC_ERROR_NONE;
            bool bFail = true;

            DukptPinRequest(ref tempPIN, ref tempKey, captureRequest.CaptureTimeout, captureRequest.PAN, captureRequest.MinPINLength, captureRequest.MaxPINLength, true
                , message1, message2, promptID);
            dt = System.DateTime.Now;
            // A non-empty PIN block is the success signal; tempKey then holds the KSN.
            if (tempPIN != string.Empty)
            {
                retErr = LegacyEnumerations.PPC_ERROR.PPC_ERROR_NONE;
                bFail = false;
            }
            else
            {
                // On failure tempKey holds the status text from GetPin_Z62, so Z6206 maps to a
                // timeout.
                switch (tempKey)
                {
                    case "Z6206":
                        retErr = LegacyEnumerations.PPC_ERROR.PPC_ERROR_TIME_OUT;
                        LogOrRaiseEvent("VeriFone Vx805:CapturePIN_DUKPT. PIN entry timeout.");
                        break;
                    default:
                        LogOrRaiseEvent(string.Format("VeriFone Vx805:CapturePIN_DUKPT error {0}", (string.IsNullOrEmpty(tempKey) ? string.Empty : tempKey)));
                        break;
                }

                // Later checks override the status mapping: a closed port gives PPC_PP_NOT_FOUND,
                // a passed deadline gives a timeout, and a failure still at PPC_ERROR_NONE becomes
                // a cancel, e.g. Z6203 ends as PPC_ERROR_CANCEL.
                if (!pp.IsOpen)
                {
                    retErr = LegacyEnumerations.PPC_ERROR.PPC_PP_NOT_FOUND;
                }
                else if (dt >= dtto)
                {
                    retErr = LegacyEnumerations.PPC_ERROR.PPC_ERROR_TIME_OUT;
                }

                else if (retErr == LegacyEnumerations.PPC_ERROR.PPC_ERROR_NONE)
                {
                    retErr = LegacyEnumerations.PPC_ERROR.PPC_ERROR_CANCEL;
                }
            }
            // ClosePort also cancels, restores the idle prompt and disposes the serial port, so
            // the next capture reopens it.
            this.ClosePort();

            if (bFail)
            {
                response = new PINPad.IPINCapturePlugin.PINCaptureResponse(retErr, $"PIN Capture failed on port {COMPort}");
            }
            else
            {
                // The success response carries the KSN, the PIN block text and the PAN.
                response = new PINPad.IPINCapturePlugin.PINCaptureResponse(bFail, tempKey, tempPIN, captureRequest.PAN, retErr, string.Empty);
            }

            return response;
        }

        public IPINInitResponse Init(IPINInitRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException();
            }

            // The mediator is created once per instance and forwards through
            // RaiseIPINCapturePluginLogEvent to LogEventHandler subscribers.
            if (this.EventLogMediator == null)
            {
                this.EventLogMediator = new EventLogMediator("VeriFoneVx805");
                this.EventLogMediator.LogEventHandler += new LogEvent<PINPadLogEventArgs>(this.RaiseIPINCapturePluginLogEvent);
            }

            bool retErr = false;
            string retMsg = string.Empty;
            try
            {
                this.EventLogMediator.RaiseLogEvent($"Init attempting connection on port {request.COMPort}", PINPadLogEventArgs.SeverityLevel.Information);

                // ConnectToCOMPort may replace the port name, e.g. AUTO with the detected port,
                // and the resolved name is written back into the request and COMPort.
                string tempComPort = request.COMPort;
                bool result = this.ConnectToCOMPort(ref tempComPort);
                request.COMPort = tempComPort;
                // The port is opened only to prove the pad answers and is then closed straight
                // away; a failure in either step sets the error flag and message.
                if (!result)
                {
                    retErr = true;
                    retMsg = $"Port {request.COMPort} could not be opened.";
                    this.EventLogMediator.RaiseLogEvent(retMsg, PINPadLogEventArgs.SeverityLevel.Error);
                }
                else if (!this.ClosePort())
                {
                    retErr = true;
                    retMsg = $"Port {request.COMPort} could not be closed.";
                    this.EventLogMediator.RaiseLogEvent(retMsg, PINPadLogEventArgs.SeverityLevel.Error);
                }
                this.COMPort = request.COMPort;
                this.EventLogMediator.RaiseLogEvent($"Init connected on port {this.COMPort}", PINPadLogEventArgs.SeverityLevel.Information);
            }
            catch (Exception ex)
            {
                retErr = true;
                retMsg = ex.Message;
                this.EventLogMediator.RaiseLogEvent(retMsg, PINPadLogEventArgs.SeverityLevel.Error);
            }
            this.EventLogMediator.RaiseLogEvent($"Init complete", PINPadLogEventArgs.SeverityLevel.Information);

            // retErr true means Init failed; COMPort is returned whether or not the connection
            // worked.
            return new PINPad.IPINCapturePlugin.PINInitResponse(this.COMPort, retErr, retMsg);
        }//end of "Init"

        /// <summary>
        /// Relays mediator events to plugin listeners; with no subscriber the event is dropped.
        /// </summary>
        private void RaiseIPINCapturePluginLogEvent(object sender, PINPadLogEventArgs logEvent)
        {
            if (this.LogEventHandler != null)
            {
                this.LogEventHandler(sender, logEvent);
            }
        }

        public event PINPadEntryEvent<PINPadEntryEventArgs> PINPadEntryEventHandler;

        public event PINPadLogEvent<PINPadLogEventArgs> PINPadLogEventHandler;

        #region EnterPIN Methods

        /// <summary>
        /// Not available on this pad; always throws.
        /// </summary>
        public override bool EnterPIN( ref PPC_ERROR iReturnCode, ref string sPIN, int iSeconds, int iMin, int iMax, bool bVerify, string sEnterPrompt, string sReenterPrompt )
        {
            throw new NotImplementedException( "VeriFone " + VerifonePinPadVx805.Verifone_Vx805 + " does not support this function for 6x." );
        }//end of "EnterPIN"
		#endregion
	}
}
