using System.Collections.Generic;

namespace Brimerel.Xcalibur.Common.Models
{
    /// <summary>
    /// The service's error messages by number.
    /// </summary>
    public static class ErrorMessageContainer
    {
        public static readonly IReadOnlyDictionary<int, string> ErrorMessageDictionary = new Dictionary<int, string>
        {
            { 200, "Audit failure: the audit record could not be stored." }
        };
    }
}
