/*
 * Declares the audit backend contract behind AuditTrailManager: records are added, then saved by a
 * commit call or dropped by a discard call. The manager treats an int result as success only when
 * it is 0.
 */
using System;
using System.Collections.Generic;

using BrimerelFisher.Foundation.Auditing.CFRDBResources;
using BrimerelFisher.Foundation.Auditing.CFRUtil;

using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;

namespace Brimerel.Xcalibur.Service.Auditing
{
    public interface IAuditingProvider
    {
        string DatasetName { get; set; }
        object ApplicationAuditSessionObject { get; }

        int GetDbDatasetNames(out List<string> names);
        int AddDataSetName(string name);
        /// <summary>
        /// Fills the ref string with the last backend error text; the manager calls this after a
        /// non-zero code and uses fixed text when it comes back blank.
        /// </summary>
        int GetLastDatabaseServiceError(ref string errorMessage);
        bool IsDatabaseServiceRunning();
        bool IsServiceRunning(string serviceName, bool start);
        /// <summary>
        /// The manager goes ahead with a commit only when this returns AdaptorResults.DoNothing,
        /// and treats CheckVerificationProbe as success without writing.
        /// </summary>
        int RegisterAppSession();
        /// <summary>
        /// The commit path registers and writes through a fresh clone on a background task instead
        /// of the shared instance.
        /// </summary>
        IAuditingProvider Clone();

        #region AuditOperations
        int AddEventRecords(string events, string useResponse = "", string comment = "");
        int AddEventRecords(IReadOnlyList<Tuple<string, string, string>> eventRecords);
        int LogSystemEvent(string events, string useResponse = "", string comment = "");
        int AddHistoryRecords(string oldValue, string newValue, string itemChanged, string changeType, string oldRow, string newRow,
                               string userLabel1, string userLabel2, string userLabel3, string userLabel4, string userLabel5);
        int AddHistoryRecords(HistoryRecord[] historyRecords);
        int AddFileTrackingRecord(string fullFilename, FileTrackingStatus fileStatus, string comments = "");
        #endregion AuditOperations

        #region CommitOperations
        int CommitEvent();
        int CommitFileTracking();
        int CommitHistory(string fileName, string filePath);
        int CommitAll(string fileName, string filePath);
        #endregion CommitOperations

        #region DiscardOperations
        int DiscardEvent();
        int DiscardFileTracking();
        int DiscardHistory();
        int DiscardAll();
        #endregion

        string GetFileTrackData();

        void Initialize();
    }
}
