using System;


namespace NORDETRA.SharedInterfaces
{
    public class PINPadLogEventArgs : EventArgs
    {
        /// <summary>
        /// Log event information for the event log.
        /// </summary>
        /// <param name="Message">Message predefined needing applied</param>
        /// <param name="Severity">Severity level to send to the event log</param>
        /// <param name="ex">Exception needing handled.</param>
        public PINPadLogEventArgs(String Message, SeverityLevel Severity, Exception ex = null)
        {
            this.Message = Message;
            this.Severity = Severity;
            this.Exception = ex;
        }

        public String Message { get; set; }
        public SeverityLevel Severity { get; set; }
		public Exception Exception { get; set; }

		/// <summary>
		/// Only three levels exist, with Error as 0. There is no trace level like the one in
		/// LegacyEnumerations.LogSeverity.
		/// </summary>
		public enum SeverityLevel
		{
			Error,
			Warning,
			Information
		}
	}
}
