// Stand-in for the platform's audit database service: a list of event records handed to it.
using System.Collections.Generic;

namespace BrimerelFisher.Foundation.Auditing.CFRDBResources
{
    /// <summary>
    /// The event records of one call to the service.
    /// </summary>
    public class DBEventCollection : List<DBEventRecord>
    {
    }
}
