// Stand-in for the platform's audit database service: a row of its history table.
using System;

namespace BrimerelFisher.Foundation.Auditing.CFRDBResources
{
    /// <summary>
    /// One changed item with its old and new value, as the provider fills it.
    /// </summary>
    public class DBHistoryRecord
    {
        public DateTime DateTime { get; set; }

        public string ComputerName { get; set; }

        public string UserName { get; set; }

        public string UserFullName { get; set; }

        public string ApplicationName { get; set; }

        public string DataSetName { get; set; }

        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string InstanceName { get; set; }

        public string OldRow { get; set; }

        public string NewRow { get; set; }

        public string ChangeType { get; set; }

        public string ItemChanged { get; set; }

        public string OldValue { get; set; }

        public string NewValue { get; set; }

        public string UserData1 { get; set; }

        public string UserData2 { get; set; }

        public string UserData3 { get; set; }

        public string UserData4 { get; set; }

        public string UserData5 { get; set; }
    }
}
