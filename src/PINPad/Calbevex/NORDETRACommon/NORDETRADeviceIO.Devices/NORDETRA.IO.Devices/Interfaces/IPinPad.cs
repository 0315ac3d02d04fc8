/*
 * Declares the device and plugin message contracts for PIN entry. IPINPad is disposable, holds a
 * port string and a device type, raises log and entry events, and has calls to enter a new PIN,
 * check an old one and test the device. The four request and response interfaces carry init and
 * capture data between the caller and the implementer.
 */
#define DEBUG
#define TRACE

using System;
using System.Linq;

using NORDETRA.Enumerations;

namespace NORDETRA.SharedInterfaces
{
    /// <summary>
    /// This is the interface for PIN Capture devices
    /// </summary>
    public interface IPINPad : IDisposable
    {
        String COMPort { get; set; }
        LegacyEnumerations.PinPadTypes PINPadType { get; set; }
        event PINPadLogEvent<PINPadLogEventArgs> PINPadLogEventHandler;
        event PINPadEntryEvent<PINPadEntryEventArgs> PINPadEntryEventHandler;

        /// <summary>
        /// This will capture new PIN from cardholder
        /// </summary>
        String EnterNewPIN(LegacyEnumerations.PinPadTypes PINPadType, 
                                           String COMPort, 
                                           int SecondsToWait, 
                                           int PINMininumLength, 
                                           int PINMaximumLength, 
                                            bool VerifyPINEntry, 
                                           String PINEnterPrompt,
                                           String PINReEnterPrompt);

        /// <summary>
        /// Receives OldPIN as plain text, with the same port, timeout, length and prompt inputs as
        /// EnterNewPIN but without the re-entry options.
        /// </summary>
        Boolean VerifyOldPIN(LegacyEnumerations.PinPadTypes PINPadType, 
                                            String COMPort, 
                                            String OldPIN , 
                                            int SecondsToWait, 
                                            int PINMininumLength, 
                                            int PINMaximumLength, 
                                            String PINEnterPrompt);

        Boolean TestPINPad();

    }

    public interface IPINInitRequest
    {
        String COMPort {get; set;}
        int LogLevel {get; set;}
    }

    public interface IPINCaptureRequest
    {
        String PAN { get; set;}
        int CaptureTimeout { get; set; }
        String PromptText {get; set;}
        int BeepCount {get; set;}
        int MinPINLength {get; set;}
        int MaxPINLength {get; set;}
    }

    public interface IPINInitResponse
    {
        /// <summary>
        /// Response members have only getters, so only the implementing class can set them.
        /// </summary>
        Boolean HasError {get;}
        /// <summary>
        /// Enumerations here resolves to NORDETRA.Enumerations through the enclosing NORDETRA
        /// namespace, which is the namespace the using directive also imports.
        /// </summary>
        Enumerations.LegacyEnumerations.PPC_ERROR PINCaptureCode { get;}
        String ErrorMessage { get;}
        String PortAssigned { get;}
    }

    public interface IPINCaptureResponse
    {
        Boolean HasError { get; }
        String KSN { get;}
        String PINBlock {get;}
        String PAN {get;}
        Enumerations.LegacyEnumerations.PPC_ERROR PINCaptureCode { get; }
        String ErrorMessage { get;}
    }

    /// <summary>
    /// The type parameters have the same names as the argument classes but are unbound, so each
    /// event declaration chooses the actual argument type.
    /// </summary>
    public delegate void PINPadLogEvent<PINPadLogEventArgs>(object sender, PINPadLogEventArgs args);
    public delegate void PINPadEntryEvent<PINPadEntryEventArgs>(object sender, PINPadEntryEventArgs args);
}
