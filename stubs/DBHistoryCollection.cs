// Stand-in for the platform's audit database service: a list of history records handed to it.
using System.Collections.Generic;

namespace BrimerelFisher.Foundation.Auditing.CFRDBResources
{
    /// <summary>
    /// The history records of one call to the service.
    /// </summary>
    public class DBHistoryCollection : List<DBHistoryRecord>
    {
    }
}
