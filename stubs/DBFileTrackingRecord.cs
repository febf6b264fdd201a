// Stand-in for the platform's audit database service: a row of its file tracking table.
using System;

namespace BrimerelFisher.Foundation.Auditing.CFRDBResources
{
    /// <summary>
    /// One tracked file with its status, as the provider fills it.
    /// </summary>
    public class DBFileTrackingRecord
    {
        public string UserName { get; set; }

        public string UserFullName { get; set; }

        public string ComputerName { get; set; }

        public string ApplicationName { get; set; }

        public string DataSetName { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public DateTime DateTime { get; set; }

        public long FileStatusLong { get; set; }

        public string Comments { get; set; }
    }
}
