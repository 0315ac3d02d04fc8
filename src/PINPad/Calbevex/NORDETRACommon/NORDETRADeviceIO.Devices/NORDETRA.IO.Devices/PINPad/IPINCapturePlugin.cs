/*
 * Holds the data for PIN pad initialization and PIN capture. The request classes expose settable
 * properties that their constructors fill. The response classes hold read-only results that are
 * set only through their constructors, with error codes typed as LegacyEnumerations.PPC_ERROR.
 */
using NORDETRA.Enumerations;
using NORDETRA.SharedInterfaces;

namespace NORDETRA.IO.Devices.PINPad.IPINCapturePlugin
{
    public class PINCaptureRequest : IPINCaptureRequest
    {
        public string PAN { get; set; }
        public int CaptureTimeout { get; set; }
        public string PromptText { get; set; }
        public int BeepCount { get; set; }
        public int MinPINLength { get; set; }
        public int MaxPINLength { get; set; }

        /// <summary>
        /// Stores the arguments as given, with no check that minPINLength is at most maxPINLength
        /// or that the timeout is positive.
        /// </summary>
        public PINCaptureRequest(string pan, int captureTimeout, string promptText, int beepCount, 
            int minPINLength, int maxPINLength)
        {
            PAN = pan;
            CaptureTimeout = captureTimeout;
            PromptText = promptText;
            BeepCount = beepCount;
            MinPINLength = minPINLength;
            MaxPINLength = maxPINLength;
        }
    }

    public class PINCaptureResponse : IPINCaptureResponse
    {
        private bool _hasError;
        private string _ksn = string.Empty;
        private string _pinBlock = string.Empty;
        private string _pan = string.Empty;
        private LegacyEnumerations.PPC_ERROR _pinCaptureCode;
        private string _errorMessage = string.Empty;

        public bool HasError
        {
            get { return _hasError; }
        }


        public string KSN
        {
            get { return _ksn; }
        }


        public string PINBlock
        {
            get { return _pinBlock; }
        }


        public string PAN
        {
            get { return _pan; }
        }


        public LegacyEnumerations.PPC_ERROR PINCaptureCode
        {
            get { return _pinCaptureCode; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }


        /// <summary>
        /// Leaves HasError false, PINCaptureCode at PPC_ERROR_NONE (0), and every string empty.
        /// </summary>
        public PINCaptureResponse()
        { }

        /// <summary>
        /// This is the error form: HasError is forced true, while KSN, PINBlock and PAN keep their
        /// empty defaults.
        /// </summary>
        public PINCaptureResponse(LegacyEnumerations.PPC_ERROR pinCaptureCode, string errorMessage)
        {
            _hasError = true;
            _pinCaptureCode = pinCaptureCode;
            _errorMessage = errorMessage;
        }

        /// <summary>
        /// HasError is taken as passed, not derived from pinCaptureCode, and null strings passed
        /// here replace the empty defaults.
        /// </summary>
        public PINCaptureResponse(bool hasError, string ksn, string pinBlock, string pan, LegacyEnumerations.PPC_ERROR pinCaptureCode, string errorMessage)
        {
            _hasError = hasError;
            _ksn = ksn;
            _pinBlock = pinBlock;
            _pan = pan;
            _pinCaptureCode = pinCaptureCode; 
            _errorMessage = errorMessage;
        }
    }

    public class PINInitRequest : IPINInitRequest
    {
        public string COMPort { get; set; }
        public int LogLevel { get; set; }


        /// <summary>
        /// Chains to the two-argument constructor with a log level of 0.
        /// </summary>
        public PINInitRequest(string comPort)
            : this(comPort, 0)
        { }

        public PINInitRequest(string comPort, int logLevel)
        {
            COMPort = comPort;
            LogLevel = logLevel;
        }
    }

    public class PINInitResponse : IPINInitResponse
    {
        private bool _hasError;
        private string _portAssigned = string.Empty;
        private LegacyEnumerations.PPC_ERROR _ppc;
        private string _errorMessage = string.Empty;

        public bool HasError
        {
            get { return _hasError; }
        }


        public LegacyEnumerations.PPC_ERROR PINCaptureCode
        {
            get { return _ppc; }
        }


        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public string PortAssigned
        {
            get { return _portAssigned; }
        }

        /// <summary>
        /// The int is cast to PPC_ERROR without a range check, so 13 becomes
        /// PPC_ERROR_INVALID_PIN_LENGTH and 42 becomes an unnamed value.
        /// </summary>
        public PINInitResponse(int ppcCode, string errorMessage)
        {
            _hasError = true;
            _ppc = (LegacyEnumerations.PPC_ERROR)ppcCode;
            _errorMessage = errorMessage;
        }

        /// <summary>
        /// This constructor never sets the code, so PINCaptureCode reads as PPC_ERROR_NONE even
        /// when hasError is true.
        /// </summary>
        public PINInitResponse(string portAssigned, bool hasError, string errorMessage)
        {
            _portAssigned = portAssigned;
            _hasError = hasError;
            _errorMessage = errorMessage;
        }

    }
}
