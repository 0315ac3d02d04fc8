using System;
using System.IO.Ports;
using NORDETRA.Enumerations;
using NORDETRA.Utilities;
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
	public partial class VerifonePinPadVx805 : PinPadBase
    {
        #region PUBLIC METHODS

        /// <summary>
        /// PIN verification is not supported by this PIN pad.
        /// </summary>
        public bool VerifyOldPIN(PinPadTypes PINPadType, string COMPort, string OldPIN, int SecondsToWait, int PINMininumLength, int PINMaximumLength, string PINEnterPrompt)
        {
            throw new NotImplementedException("VeriFone " + VerifonePinPadVx805.Verifone_Vx805 + " does not support this function for 6x.");
        }//end of "VerifyOldPIN"

        /// <summary>
        /// PIN reset is not supported by this PIN pad.
        /// </summary>
        public string EnterNewPIN(PinPadTypes PINPadType, string COMPort, int SecondsToWait, int PINMininumLength, int PINMaximumLength, bool VerifyPINEntry, string PINEnterPrompt, string PINReEnterPrompt)
        {
            throw new NotImplementedException("VeriFone " + VerifonePinPadVx805.Verifone_Vx805 + " does not support this function for 6x.");
        }

		/// <summary>
		/// Connects, writes the resolved port back to COMPort, then closes, so the port is never
		/// left open. After a successful connect, ClosePort's result is returned.
		/// </summary>
		public bool TestPINPad()
		{
			string COMPort = this.COMPort;
			
			bool bConnect = this.ConnectToCOMPort(ref COMPort);
			this.COMPort = COMPort;

			if (bConnect == true)
			{
				//Close Port to reset defaults
				return ClosePort();
			}
			return bConnect;
        }

        #endregion
    }
}
