using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace NORDETRA.Utilities
{
    /// <summary>
    /// Handy class for whipping the exception and all innerexceptions into a language string.
    /// </summary>
    public class Exceptions
    {
        /// <summary>
        /// dig through all aggregrates, inner, and non~american exceptions, sifting out all the messages.
        /// </summary>
        /// <param name="ex">Exception we're to squash the contents from.</param>
        /// <param name="IsInnerException">If this is an inner exception, determines start of appended string text.</param>
        /// <param name="includeStackTrace">True to just return the ToString on the exception. Gives exception, inners, and stack trace.</param>
        /// <returns>string containing all the almighty wisdom embedded withIn a given exception.</returns>
        public static string RecurseMessages(Exception ex, bool IsInnerException = false, bool includeStackTrace = true)
        {
            // A null exception yields this fixed text instead of an exception.
            if (ex == null)
            {
                return "Exception is nothing.";
            }
            StringBuilder strBldr = new StringBuilder();

            if (IsInnerException)
            {
                strBldr.Append(Environment.NewLine).Append("[");
            }
            // Exception.ToString already includes the inner exceptions, so in this mode each inner
            // exception appears again through the recursion below.
            if (includeStackTrace)
            {
                strBldr.Append(ex.ToString());
            }
            else
            {
                strBldr.Append(ex.GetType().ToString()).Append(Environment.NewLine);
                strBldr.Append(ex.Message);
            }
            // Loader exceptions are not part of Message, so their messages are added explicitly. A
            // null entry adds an empty line.
            if (ex is ReflectionTypeLoadException)
            {
                StringBuilder msgLdr = new StringBuilder();
                msgLdr.Append(Environment.NewLine).Append("  LoaderExceptions=").Append(Environment.NewLine);
                Exception[] loaderExceptions = ((ReflectionTypeLoadException)ex).LoaderExceptions;
                if (loaderExceptions.Count() > 0)
                {
                    foreach (Exception exItem in loaderExceptions)
                    {
                        msgLdr.Append(exItem?.Message).Append(Environment.NewLine);
                    }
                }
                strBldr.Append(msgLdr.ToString()).Append("==End LoaderExceptions==").Append(Environment.NewLine);
            }
            if (ex is System.IO.FileNotFoundException)
            {
                // The fusion log is appended only when one is present.
                if (((System.IO.FileNotFoundException)ex).FusionLog!=null)
                {
                    strBldr.Append(Environment.NewLine).Append("  FusionLog=").Append(Environment.NewLine).Append(((System.IO.FileNotFoundException)ex).FusionLog).Append(Environment.NewLine).Append("==End FusionLog").Append(Environment.NewLine);
                }
            }
            if (ex.InnerException != null)
            {
                // Each inner level is wrapped in brackets, which nests the output, for example
                // "outer\n[inner\n[innermost]]".
                strBldr.Append(RecurseMessages(ex.InnerException, true, includeStackTrace));
            }
            if (IsInnerException)
            {
                strBldr.Append("]");
            }

            return strBldr.ToString();
        }

        /// <summary>
        /// dig through all aggregrates, inner, and yep non~american exceptions, siting all messages out Of
        /// exception type and appending to a string we will return.
        /// </summary>
        /// <param name="ex">Exception we're to squash the contents from.</param>
        /// <param name="IsInnerException">If this is an inner exception, determines start of appended string text.</param>
        /// <returns>string containing all the almighty wisdom embedded withIn a given exception.</returns>
        public static string XlateExceptionMsgs(Exception ex, bool IsInnerException = false)
        {
            // ex must not be null; unlike RecurseMessages, a null here throws a
            // NullReferenceException.
            StringBuilder strBldr = new StringBuilder();
            if (IsInnerException)
            {
                strBldr.Append("Inner");
            }
            strBldr.Append("Exception:=");
            // ToString already contains the inner chain, so every inner exception is repeated
            // under its own "InnerException:=" prefix.
            strBldr.Append(ex.ToString());

            if (ex.InnerException != null)
            {
                strBldr.Append(XlateExceptionMsgs(ex.InnerException, true));
            }

            return strBldr.ToString();
        }
    }
}
