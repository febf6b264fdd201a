using System;
using System.Text;

namespace Brimerel.Xcalibur.Service.Utilities
{
    /// <summary>
    /// Extensions that describe an exception for the log.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message and stack trace of the exception and of each inner exception.
        /// </summary>
        public static string ToMessageAndCompleteStacktrace(this Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine(current.Message);
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }
    }
}
