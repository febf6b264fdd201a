// Stand-in for the platform's audit database service: a list of file tracking records handed to it.
using System.Collections.Generic;

namespace BrimerelFisher.Foundation.Auditing.CFRDBResources
{
    /// <summary>
    /// The file tracking records of one call to the service.
    /// </summary>
    public class DBFileTrackingCollection : List<DBFileTrackingRecord>
    {
    }
}
