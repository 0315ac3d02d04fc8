/*
 * Declares three public string constants, AUTO, SCAN and FIXED, grouped in a static class under
 * PinPadPort names.
 */
#define DEBUG
#define TRACE

using System;

namespace NORDETRA.Constants
{
    public static class PINPadConstants
    {
        public const String PinPadPort_AUTO = "AUTO";
        public const String PinPadPort_SCAN = "SCAN";
        public const String PinPadPort_FIXED = "FIXED";
    }
}
