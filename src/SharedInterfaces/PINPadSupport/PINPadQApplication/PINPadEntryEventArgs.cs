/*
 * Carries one flag telling PinPadEntryEventHandler subscribers whether the pad is waiting for PIN
 * re-entry.
 */
using System;

namespace NORDETRA.SharedInterfaces
{
    public class PINPadEntryEventArgs : EventArgs
    {
        public PINPadEntryEventArgs(bool WaitingForPINReEntry)
        {
            this.WaitingForPINReEntry = WaitingForPINReEntry;
        }

        public bool WaitingForPINReEntry { get; set;  }  
    }
}
