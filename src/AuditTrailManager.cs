using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

using Brimerel.Xcalibur.Service.Contracts.Auditing;
using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Auditing
{
    /// <summary>
    /// Implements events that can be audited.  
    /// Derived classes that implement more specific auditing need to be added after the semicolon in the
    /// class statement below.  
    /// Do not derive from SvcErrors unless the same instance of an object of the derived class can be expected to be
    /// used in several repeated service operations, and the behavior desired is that the errors collect
    /// across calls until explicitly cleared.  This is not always desirable.  For example, a single instance of the
    /// derived class may be defined at the service level in a service session, but it would be reasonable to use it
    /// anywhere in the service session.  However it would be better for the service client to know which command
    /// had an error associated with it, so the non-static error list in the base class wouldn't be desirable, and you
    /// should simply have an instance of a type that implements ISvcErrors.
    /// 
    /// Here's a typical example of a derived signature.
    /// 
    /// public class AUXObject : SvcErrors, IAUXObject, IDisposable
    /// </summary>
    public class AuditTrailManager : SvcErrors, IAuditTrailManager
    {
        // All the client classes call this class directly. Classes such as AuditingProvider are simply used indirectly by this class.
        private readonly IAuditingProvider _auditingProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Set only by Initialize. While it is false, every call routed through
        /// ExecuteAuditTrailOperationAsync fails with Title21CFRPart11Error and the provider is
        /// never called.
        /// </summary>
        private bool _isCfr21Part11On;
        private bool _disposed;

        /// <summary>
        /// Constructor to be used by the unit tests, other class usages and by the audit service when
        /// making a call from their namespace. Audit service callers have a namespace and this call prevents
        /// the logging from being written in the appdata/roaming/thermofisher/logging folder when it is called 
        /// by the audit service(that call is made from their namespace)
        /// </summary>
        /// <param name="applicationName">name of the application instance</param>
        /// <param name="datasetName">name of the study</param>
        /// <param name="logger"></param>
        public AuditTrailManager(string applicationName, string datasetName, ILogger logger = null)
        {
            // This instance builds its own provider rather than sharing the DI singleton. A null
            // logger turns all logging off, because every log call uses ?.
            _auditingProvider = new AuditingProvider(applicationName, datasetName);
            _logger = logger;
        }

        /// <summary>
        /// Constructor that would be used by the infrastructure using ServiceSingleton class factory responsible for the Autofac procves . 
        /// Created the ServiceSingleton Namespace to teell it this is Server level Client level Calls
        /// </summary>
        /// <param name="auditingProvider">name of singleton object of IAuditingProvider</param>
        /// <param name="loggerFactory">logger factory was passed through all the services </param>
        public AuditTrailManager(IAuditingProvider auditingProvider, ILoggerFactory loggerFactory)
        {
            _auditingProvider = auditingProvider;
            // The log category is the namespace, so this class and SimpleAuditManager log under
            // the same category. A null factory disables logging.
            _logger = loggerFactory?.CreateLogger(typeof(AuditTrailManager).Namespace);
        }

        /// <summary>
        /// Initialize Auditing Trail - needs to be executed only once in each Client session
        /// </summary>
        public void Initialize()
        {
            // Never throws. Any failure is logged, and if it happens before the flag is set, later
            // flag-checked audit calls keep failing as non-compliant.
            try
            {
                _auditingProvider.Initialize();
                var errorCode = RegisterAppSession();
                // DoNothing and CheckVerificationProbe both count as success. Any other code is
                // logged with the database service error, including -1 from RegisterAppSession
                // when the service is down or the call threw.
                if (errorCode != (int)AdaptorResults.DoNothing && errorCode != (int)AdaptorResults.CheckVerificationProbe)
                {
                    var error = string.Empty;
                    _auditingProvider.GetLastDatabaseServiceError(ref error);
                    _logger?.LogError("[AuditTrailManager.Initialize] {error}", error);
                }
                // This runs even when registration failed, so the flag reflects only whether the
                // service is running at this moment. Calling Initialize again registers again and
                // refreshes the flag.
                _isCfr21Part11On = CompliesWith21CfrPart11();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[AuditTrailManager.Initialize]");
            }
        }

        /// <summary>
        /// Gets or sets Dataset Name
        /// </summary>
        /// <remarks>
        /// This will be substituted into the Database name string by pattern matching the keyword $ApplicationName
        /// </remarks>
        public string DatasetName
        {
            // A null provider reads as an empty string and ignores writes.
            get { return _auditingProvider?.DatasetName ?? string.Empty; }
            set
            {
                if (_auditingProvider != null)
                    _auditingProvider.DatasetName = value;
            }
        }

        /// <summary>
        ///  Returns the session ID for the current appilcation.
        ///  
        ///  This function returns the value as a generic 'object'. This was needed to prevent having
        ///  to reference the COM interop nterface in this class.
        ///  The return value needs to be cast to ISessionID.
        /// </summary>
        public object ApplicationAuditSessionObject
        {
            get
            {
                return _auditingProvider?.ApplicationAuditSessionObject;
            }
        }

        /// <summary>
        ///   Chekcs if the Audit Backend is going on already
        /// </summary>
        public bool CompliesWith21CfrPart11()
        {
            string errorMessage;

            try
            {
                // Calls IsServiceRunning with start set to true. A null provider or a stopped
                // service gives Title21CFRPart11Error, and an exception gives its own message
                // instead.
                errorMessage = _auditingProvider == null
                    ? AuditTrailStrings.Title21CFRPart11Error
                    : _auditingProvider.IsServiceRunning("DaltelixDatabaseService", true)
                    ? string.Empty
                    : AuditTrailStrings.Title21CFRPart11Error;
            }
            catch (Exception ex) { errorMessage = "[AuditTrailManager.CompliesWith21CfrPart11] " + ex.Message; }

            // Returns true only when no error text was produced, and every false result is logged.
            if (string.IsNullOrWhiteSpace(errorMessage))
                return true;
            _logger?.LogError(errorMessage);
            return false;
        }

        /// <summary>
        ///  Logs system event
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LogSystemEvent(string events, string useResponse = "", string comment = "")
        {
            // Depends on _isCfr21Part11On, so this fails until Initialize has seen the database
            // service running.
            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.LogSystemEvent(events, useResponse, comment),
                _isCfr21Part11On);
        }

        /// <summary>
        ///  Logs an event record
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LogEventRecord(string events, string useResponse = "", string comment = "")
        {
            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.AddEventRecords(events, useResponse, comment),
                _isCfr21Part11On);
        }

        /// <summary>
        /// Shared body of the AndCommit methods. It ignores _isCfr21Part11On and checks the service
        /// on every call, so it works even if Initialize never ran or ran while the service was
        /// down.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> LogEventRecordAndCommitHelper(Func<IAuditingProvider, Func<int>, bool, System.Threading.CancellationToken, bool> executeAuditTrailOperation,
           Func<IAuditingProvider, int> func)
        {
            // The one-minute token only cancels a task that has not started yet. It is checked
            // again only after the operation returns, and a call in progress is not interrupted.
            // If Task.Run is cancelled before starting, the await throws instead of returning
            // false.
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(1));
            var ct = cts.Token;
            return await System.Threading.Tasks.Task.Run(() =>
            {
                var errorMessage = string.Empty;
                try
                {
                    // Session registration and the add/commit run on a clone, never on the shared
                    // provider. A null clone is treated like a stopped service.
                    var auditProvider = _auditingProvider.Clone();
                    if (!(auditProvider?.IsServiceRunning("DaltelixDatabaseService", true) ?? false))
                    {
                        _logger?.LogError("[AuditTrailManager.LogEventRecordAndCommit] " + AuditTrailStrings.AuditFailureWhileLoggingEvents);
                        return false;
                    }

                    var errorCode = auditProvider?.RegisterAppSession();
                    // DoNothing runs the operation with the compliance flag forced to true.
                    // CheckVerificationProbe returns success without calling the operation.
                    if (errorCode == (int)AdaptorResults.DoNothing)
                    {
                        return executeAuditTrailOperation(auditProvider, () => func(auditProvider), true, ct);
                    }
                    if (errorCode == (int)AdaptorResults.CheckVerificationProbe)
                    {
                        return true;
                    }
                    // Any other code reads the service error text, with fixed text when it is empty.
                    auditProvider?.GetLastDatabaseServiceError(ref errorMessage);
                    if (string.IsNullOrWhiteSpace(errorMessage))
                        errorMessage = "[AuditTrailManager.LogEventRecordAndCommit] Fail to register app session - unknown error";
                }
                catch (Exception ex) { errorMessage = "[AuditTrailManager.LogEventRecordAndCommit] " + ex.Message; }

                if (string.IsNullOrWhiteSpace(errorMessage))
                    return true;
                _logger?.LogError(errorMessage);
                return false;
            }, ct);
        }

        /// <summary>
        /// Asynchronous method to log event record(s) and commit data in database
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LogEventRecordAndCommit(string events, string useResponse = "", string comment = "")
        {
            // && short-circuits, so the commit runs only when the add returned 0. Both outcomes
            // collapse to 0 or -1, e.g. add 0 and commit 5 gives -1.
            Func<IAuditingProvider, int> func = auditProvider => auditProvider.AddEventRecords(events, useResponse, comment) == 0 && auditProvider.CommitEvent() == 0 ? 0 : -1;
            return await LogEventRecordAndCommitHelper(ExecuteAuditTrailOperation, func);
        }

        /// <summary>
        /// Asynchronous method to log event record(s) and commit data in database
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LogEventRecordsAndCommit(IReadOnlyList<Tuple<string, string, string>> records)
        {
            // All records are added before a single commit. Any nonzero result from either step
            // gives -1.
            Func<IAuditingProvider, int> func = auditProvider => auditProvider.AddEventRecords(records) == 0 && auditProvider.CommitEvent() == 0 ? 0 : -1;
            return await LogEventRecordAndCommitHelper(ExecuteAuditTrailOperation, func);
        }

        /// <summary>
        /// Asynchronous method called to audit a history diff record
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LogHistoryRecords(HistoryRecord[] historyRecords)
        {
            // Null is logged as an error. An empty array returns true at once without checking the
            // flag or the service.
            if (historyRecords == null)
            {
                _logger?.LogError("[AuditTrailManager.LogHistoryRecords] The historyRecords object cannot be null");
                return false;
            }
            if (historyRecords.Length == 0)
                return true;

            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.AddHistoryRecords(historyRecords),
                _isCfr21Part11On);
        }

        /// <summary>
        /// Asynchronous method called to audit a file track record
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LogFileTracking(string fullFilename, FileTrackingStatus fileStatus, string comments = "")
        {
            // Null, empty and whitespace-only names are rejected before the provider is touched.
            if (string.IsNullOrWhiteSpace(fullFilename))
            {
                _logger?.LogError("[AuditTrailManager.LogHistoryRecords] Full file name cannot be null/empt");
                return false;
            }

            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.AddFileTrackingRecord(fullFilename, fileStatus, comments),
                _isCfr21Part11On);
        }

        public async System.Threading.Tasks.Task<bool> LogFileTrackingAndCommit(string fullFilename, FileTrackingStatus fileStatus, string comments = "")
        {
            // The commit runs only if the tracking record was added, because && stops on a false
            // first Result.
            return await System.Threading.Tasks.Task.Run(() => LogFileTracking(fullFilename, fileStatus, comments).Result && CommitFileTrackingRecords().Result);
        }

        /// <summary>
        /// Asynchronous method called to commit previously call to LogFileTracking.  This saves the records into the database.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CommitFileTrackingRecords()
        {
            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.CommitFileTracking(),
                _isCfr21Part11On);
        }

        /// <summary>
        /// Asynchronous method called to commit previously call to LogHistoryRecord.  This saves the records into the database.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CommitHistoryRecords(string fileName = "", string filePath = "")
        {
            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.CommitHistory(fileName, filePath),
                _isCfr21Part11On);
        }

        /// <summary>
        /// Asynchronous method called to commit previously recorded audit records.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CommitAll(string fileName = "", string filePath = "")
        {
            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.CommitAll(fileName, filePath),
                _isCfr21Part11On);
        }

        /// <summary>
        /// Asynchronous method called to discard any audit records that are in a pending commit state
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DiscardAllUncommittedRecords()
        {
            return await ExecuteAuditTrailOperationAsync(_auditingProvider,
                () => _auditingProvider.DiscardAll(),
                _isCfr21Part11On);
        }

        /// <summary>
        /// Takes the AuditItemDataList object and compares each AuditItem (comprised of key/value pair) to determine if there was any change in the values.
        /// If the comparison is not the same, a HistoryRecord class is initialized and added to the return param list of HistoryRecords
        /// </summary>
        /// <param name="oldItems">The old set of AuditItems to be compared against</param>
        /// <param name="newItems">The vew set of AuditItems to compare against the old set</param>
        public HistoryRecord[] ProduceHistoryDiffList(ReadOnlyCollection<AuditItem> oldItems, ReadOnlyCollection<AuditItem> newItems)
        {
            // Items are paired by index for oldItems.Count entries, and extra new items are
            // ignored. A null list or fewer new items throws inside the try, so an empty array is
            // returned and any differences already found are dropped.
            try
            {
                var numItems = oldItems.Count;

                var historyRecordsList = new List<HistoryRecord>();

                for (var itemIdx = 0; itemIdx < numItems; itemIdx++)
                {
                    var oldItem = oldItems[itemIdx];
                    var newItem = newItems[itemIdx];

                    var oldItemData = oldItem.Data;
                    var newItemData = newItem.Data;

                    var newHistoryRecord = CreateDefaultHistoryRecord();
                    // Row fields are always NA here, overwriting the empty defaults from
                    // CreateDefaultHistoryRecord.
                    newHistoryRecord.OldRow = "NA";
                    newHistoryRecord.NewRow = "NA";

                    // The comparison is ordinal, so case matters and null against an empty string
                    // counts as a change. Example: old data 1, x and new data 1, y gives one
                    // record, with x as old and y as new.
                    if (string.CompareOrdinal(oldItemData, newItemData) != 0)
                    {
                        newHistoryRecord.OldValue = oldItemData;
                        newHistoryRecord.NewValue = newItemData;
                        // ItemChanged and ChangeType come from the new item only.
                        newHistoryRecord.ItemChanged = newItem.ItemChanged;
                        newHistoryRecord.ChangeType = newItem.Type;

                        historyRecordsList.Add(newHistoryRecord);
                    }
                }

                return historyRecordsList.ToArray();
            }
            catch (Exception ex)
            {
                _logger?.LogError("[AuditTrailManager.ProduceHistoryDiffList] " + ex.Message);
            }
            return new HistoryRecord[] { };
        }

        /// <summary>
        /// Dispose the class
        /// </summary>
        public void Dispose()
        {
            // Can be called more than once. It only sets the flag; the provider and everything
            // else are left as they are.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }

        /// <summary>
        /// Returns -1 when the service is not running or when the check or registration throws.
        /// Otherwise it returns the provider's code unchanged.
        /// </summary>
        private int RegisterAppSession()
        {
            var retVal = -1;
            try
            {
                var software21Cfr11 = _auditingProvider.IsServiceRunning("DaltelixDatabaseService", true);
                if (_auditingProvider != null & software21Cfr11)
                    retVal = _auditingProvider.RegisterAppSession();
            }
            catch (Exception ex)
            {
                _logger?.LogError("[AuditTrailManager.RegisterAppSession] " + ex.ToMessageAndCompleteStacktrace());
            }
            return retVal;
        }

        private async System.Threading.Tasks.Task<bool> ExecuteAuditTrailOperationAsync(IAuditingProvider auditingProvider, Func<int> method, bool isCfr21Part11On)
        {
            // The same one-minute token as the helper. It cancels a task that has not started and
            // turns a late result into a timeout.
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(1));
            var ct = cts.Token;
            return await System.Threading.Tasks.Task.Run(() => ExecuteAuditTrailOperation(auditingProvider, method, isCfr21Part11On, ct), ct);
        }

        private bool ExecuteAuditTrailOperation(IAuditingProvider auditingProvider, Func<int> method, bool isCfr21Part11On,
            System.Threading.CancellationToken ct)
        {
           var errorMessage = string.Empty;
            try
            {
                // The operation runs only when the flag is on, the provider exists and
                // IsDatabaseServiceRunning is true. Otherwise the compliance error is logged.
                if (!(isCfr21Part11On && auditingProvider != null && auditingProvider.IsDatabaseServiceRunning())) { errorMessage = AuditTrailStrings.Title21CFRPart11Error; }
                else if (method() != 0)
                {
                    var error = string.Empty;
                    auditingProvider.GetLastDatabaseServiceError(ref error);
                    // A nonzero result is always a failure. An empty service error is replaced by
                    // fixed text.
                    errorMessage = string.IsNullOrWhiteSpace(error) ? "Fail to execute audit operation - unknown error (it may be caused by DB service isn't configured)" : error;
                }
                // Checked after the operation, so a result that arrives after the deadline is
                // reported as a timeout even when it succeeded.
                ct.ThrowIfCancellationRequested();
            }
            catch(OperationCanceledException oex) 
            {
                errorMessage = "[AuditTrailManager.ExecuteAuditTrailOperation] " + oex.Message + " Timeout";
            }
            catch (Exception ex) { errorMessage = "[AuditTrailManager.ExecuteAuditTrailOperation] " + ex.Message; }

            if (string.IsNullOrWhiteSpace(errorMessage))
                return true;
            _logger?.LogError(errorMessage);
            return false;
        }

        private HistoryRecord CreateDefaultHistoryRecord()
        {
            return new HistoryRecord
            {
                OldValue = string.Empty,
                NewValue = string.Empty,
                ItemChanged = string.Empty,
                ChangeType = string.Empty,
                OldRow = string.Empty,
                NewRow = string.Empty,
            };
        }

        /// <summary>
        /// Gets a list of study names from the database.
        /// </summary>
        public List<string> GetDbDatasetNames()
        {
            var databaseList = new List<string>();
            try
            {
                // Starts as an empty list so a null provider returns an empty list, never null.
                // The provider's return code is ignored.
                _auditingProvider?.GetDbDatasetNames(out databaseList);
            }
            catch (Exception ex)
            {
                _logger?.LogError("[AuditTrailManager.GetDbDatasetNames] " + ex.Message);
            }

            return databaseList;
        }

        /// <summary>
        /// Add new studies to the database.
        /// </summary>
        public void AddNewDataSetsToDb(List<string> studyList)
        {
            try
            {
                // A null list is a no-op. An exception on one name skips the remaining names and
                // is only logged, and return codes are ignored.
                if (studyList == null) return;

                foreach (var studyName in studyList)
                {
                    _auditingProvider.AddDataSetName(studyName);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError("[AuditTrailManager.AddNewDataSetsToDb] " + ex.Message);
            }
        }
    public string GetFileTrackData()
    {
        try
        {
            // Any exception is logged and turns into an empty string.
            return _auditingProvider.GetFileTrackData();
                }
                catch (Exception ex)
                {
                    _logger?.LogError("[AuditTrailManager.AddNewDataSetsToDb] " + ex.Message);
                }

                return string.Empty;
            }
        }
}
