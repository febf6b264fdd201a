using System;
using System.Collections.Generic;

using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;

namespace Brimerel.Xcalibur.Service.Contracts.Auditing
{
    /// <summary>
    /// Fire-and-forget audit calls: each returns at once and commits what it logs in the background.
    /// </summary>
    public interface ISimpleAuditManager
    {
        void LogEventRecord(string events, string useResponse = "", string comment = "");

        void LogEventRecords(IReadOnlyList<Tuple<string, string, string>> records);

        void LogFileTracking(string fullFilename, FileTrackingStatus fileStatus, string comments = "");

        void LogHistoryRecords(HistoryRecord[] historyRecords);

        void LogSystemEvent(string events, string useResponse = "", string comment = "");
    }
}
