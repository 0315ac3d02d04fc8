/*
 * Runs one DUKPT PIN capture on the Vx805. It clamps the PIN length limits, sends a cancel and
 * issues the Z62 request through GetPin_Z62. It then turns the returned byte buffers into KSN and
 * PIN-block strings for the ref parameters, and finally cancels again and restores the idle
 * prompt.
 */
using System.IO.Ports;
using NORDETRA.Utilities;
using NORDETRA.Enumerations;

namespace NORDETRA.IO.Devices
{
    public partial class VerifonePinPadVx805 : PinPadBase
    {
        #region DUKPT METHODS

        // Requests a PIN
        internal void DukptPinRequest(ref string pin, ref string ksn, int timeoutSecs, string PAN, int minLength, int maxLength, bool allowNullPin, string message1, string message2, string processingMessage = "Processing")
        {
			string readPin = string.Empty;
			string readKSN = string.Empty;
            SendCancelMsg();

            byte[] pinBlockBuff = null;
			byte[] ksnBuff = null;

            // A zero minimum turns on empty-PIN entry before clamping; then the minimum is forced
            // into 4–12 and the maximum into minimum–12, e.g. min 2 and max 20 become 4 and 12.
            if (minLength == 0)
			{
				allowNullPin = true;
			}
			if (minLength < 4)
			{
				minLength = 4;
			}
			if (minLength > 12)
			{
				minLength = 12;

			}
			if (maxLength < minLength)
			{
				maxLength = minLength;
			}
			if (maxLength > 12)
			{
				maxLength = 12;
			}

            bool bTimeout = false;
            bool bRC = GetPin_Z62(timeoutSecs, PAN, minLength, maxLength, allowNullPin, message1, message2, processingMessage, ref ksnBuff, ref pinBlockBuff, ref bTimeout);

            if (bRC == true)
            {
                readKSN = Vx805Msg.BytesToAsciiString(ksnBuff, 0, ksnBuff.Length);

                // A short KSN is left-padded with F and a long one keeps its last 16 characters,
                // e.g. 14 characters gain "FF" in front.
                if (readKSN.Length != KeySerialNumberLength)
                {
                    if (readKSN.Length < KeySerialNumberLength)
                    {
                        readKSN = new string('F', KeySerialNumberLength - readKSN.Length) + readKSN;
                    }
                    else
                    {
                        readKSN = readKSN.Substring(readKSN.Length - KeySerialNumberLength);
                    }
                }

                readPin = Vx805Msg.BytesToAsciiString(pinBlockBuff, 0, pinBlockBuff.Length);
            }
			else if (ksnBuff != null && ksnBuff.Length > 0)
			{
                // On failure GetPin_Z62 leaves the device's status text in ksnBuff when there is
                // one, so ksn carries codes such as Z6206 back to the caller while pin stays
                // empty.
                readKSN = Vx805Msg.BytesToAsciiString(ksnBuff, 0, ksnBuff.Length);
            }
            SendCancelMsg();
            SetZ8IdlePromptDefaultValues();

			pin = readPin;
			ksn = readKSN;
        }//end of "DukptPinRequest"

        #endregion
    }
}
