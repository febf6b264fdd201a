// Stand-in for the platform's audit database service: an event row of its events table.
using System;

namespace BrimerelFisher.Foundation.Auditing.CFRDBResources
{
    /// <summary>
    /// One audited event. The provider sets the dataset, application, event, response and comments;
    /// the service stamps the session's user and computer and the time when it writes the row.
    /// </summary>
    public class DBEventRecord
    {
        public string DataSetName { get; set; }

        public string ApplicationName { get; set; }

        public string Event { get; set; }

        public string UserResponse { get; set; }

        public string Comments { get; set; }

        public string ComputerName { get; set; }

        public string UserName { get; set; }

        public string UserFullName { get; set; }

        public DateTime DateTime { get; set; }

        public bool SystemEvent { get; set; }
    }
}
