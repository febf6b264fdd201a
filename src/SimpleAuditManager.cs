/*
 * Provides fire-and-forget audit logging on top of IAuditTrailManager: each method starts the
 * manager's asynchronous call and hands FireAndForget an error callback that logs the exception
 * and a completion callback that raises AuditMethodCompleted with the method's name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Service.Contracts.Auditing;
using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Auditing
{
    internal class SimpleAuditManager : ISimpleAuditManager
    {
        private readonly IAuditTrailManager _auditTrailManager;
        private readonly ILogger _logger;

        /// <summary>
        /// Internal, so only this assembly can subscribe; the string argument tells a listener
        /// which audit method completed.
        /// </summary>
        internal event EventHandler<string> AuditMethodCompleted;

        public SimpleAuditManager(IAuditTrailManager auditTrailManager, ILoggerFactory loggerFactory)
        {
            _auditTrailManager = auditTrailManager;
            _logger = loggerFactory?.CreateLogger(typeof(SimpleAuditManager).Namespace);
        }

        public void LogEventRecord(string events, string useResponse = "", string comment = "")
        {
            // This path registers and writes through a cloned provider and passes the compliance
            // flag as true, so it does not rely on Initialize having run.
            _auditTrailManager.LogEventRecordAndCommit(events, useResponse, comment).FireAndForget(
                ex => _logger?.LogError(ex, ErrorMessageContainer.ErrorMessageDictionary[200]),
                false,
                () => AuditMethodCompleted?.Invoke(this, "LogEventRecord"));
        }

        public void LogEventRecords(IReadOnlyList<Tuple<string, string, string>> records)
        {
            _auditTrailManager.LogEventRecordsAndCommit(records).FireAndForget(
                ex => _logger?.LogError(ex, ErrorMessageContainer.ErrorMessageDictionary[200]),
                false,
                () => AuditMethodCompleted?.Invoke(this, "LogEventRecords"));
        }

        public void LogFileTracking(string fullFilename, FileTrackingStatus fileStatus, string comments = "")
        {
            // The manager skips the commit when logging the file record returns false.
            _auditTrailManager.LogFileTrackingAndCommit(fullFilename, fileStatus, comments).FireAndForget(
                ex => _logger?.LogError(ex, ErrorMessageContainer.ErrorMessageDictionary[200]),
                false,
                () => AuditMethodCompleted?.Invoke(this, "LogFileTracking"));
        }

        public void LogHistoryRecords(HistoryRecord[] historyRecords)
        {
            // ContinueWith runs the commit whether logging returned true, false or faulted; Unwrap
            // makes the chain end only when the commit task ends.
            _auditTrailManager.LogHistoryRecords(historyRecords)
                .ContinueWith((_) => _auditTrailManager.CommitHistoryRecords()).Unwrap()
                .FireAndForget(
                ex => _logger?.LogError(ex, ErrorMessageContainer.ErrorMessageDictionary[200]),
                false,
                () => AuditMethodCompleted?.Invoke(this, "LogHistoryRecords"));
        }

        public void LogSystemEvent(string events, string useResponse = "", string comment = "")
        {
            // There is no commit step here, and the manager reports false unless Initialize found
            // the backend service running.
            _auditTrailManager.LogSystemEvent(events, useResponse, comment).FireAndForget(
                ex => _logger?.LogError(ex, ErrorMessageContainer.ErrorMessageDictionary[200]),
                false,
                () => AuditMethodCompleted?.Invoke(this, "LogSystemEvent"));
        }
    }
}
