/*
 * Declares the audit trail's calls, and the tests show how records move through them. The Log
 * calls stage event, history and file tracking records, and only a Commit call writes them.
 * LogSystemEvent and the AndCommit calls write at once. DatasetName is stamped on the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;

namespace Brimerel.Xcalibur.Service.Contracts.Auditing
{
    /// <summary>
    /// The audit trail a host resolves from the container. Initialize turns auditing on once a
    /// session; the Log, Commit and Discard calls return false when the record could not be stored.
    /// </summary>
    public interface IAuditTrailManager : IDisposable
    {
        string DatasetName { get; set; }

        object ApplicationAuditSessionObject { get; }

        void Initialize();

        bool CompliesWith21CfrPart11();

        Task<bool> LogSystemEvent(string events, string useResponse = "", string comment = "");

        Task<bool> LogEventRecord(string events, string useResponse = "", string comment = "");

        Task<bool> LogEventRecordAndCommit(string events, string useResponse = "", string comment = "");

        /// <summary>
        /// The tests pass the event text as each tuple's first item, and the records land in list
        /// order.
        /// </summary>
        Task<bool> LogEventRecordsAndCommit(IReadOnlyList<Tuple<string, string, string>> records);

        Task<bool> LogHistoryRecords(HistoryRecord[] historyRecords);

        Task<bool> LogFileTracking(string fullFilename, FileTrackingStatus fileStatus, string comments = "");

        Task<bool> LogFileTrackingAndCommit(string fullFilename, FileTrackingStatus fileStatus, string comments = "");

        Task<bool> CommitFileTrackingRecords();

        Task<bool> CommitHistoryRecords(string fileName = "", string filePath = "");

        Task<bool> CommitAll(string fileName = "", string filePath = "");

        Task<bool> DiscardAllUncommittedRecords();

        /// <summary>
        /// In the tests, only items whose value changed give a record, with the old and new value
        /// and the new item's change type.
        /// </summary>
        HistoryRecord[] ProduceHistoryDiffList(ReadOnlyCollection<AuditItem> oldItems, ReadOnlyCollection<AuditItem> newItems);

        List<string> GetDbDatasetNames();

        void AddNewDataSetsToDb(List<string> studyList);

        /// <summary>
        /// The tests expect user name, full name, machine name, application and dataset, joined by
        /// newline characters in that order.
        /// </summary>
        string GetFileTrackData();
    }
}
