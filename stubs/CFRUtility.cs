// Stand-in for the platform's audit database service and its client. The database is a folder,
// named by AUDIT_DATABASE_DIR, whose tables are files: one JSON object a line for sessions,
// events, history and file tracking, and one name a line for the datasets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using BrimerelFisher.Foundation.Auditing.CFRDBResources;

namespace BrimerelFisher.Foundation.Auditing.CFRUtil
{
    /// <summary>
    /// Client of the audit database service. Each instance holds one application session and the
    /// records added to it until they are committed or discarded. Every call returns 0 on success;
    /// on failure it keeps an error text, read by GetLastDBServiceError, and returns -1.
    /// </summary>
    public class CFRUtility
    {
        /// <summary>
        /// One lock for all instances, since clones of the provider write at the same time.
        /// </summary>
        private static readonly object DatabaseLock = new object();

        private readonly List<DBEventRecord> _pendingEvents = new List<DBEventRecord>();
        private readonly List<DBHistoryRecord> _pendingHistory = new List<DBHistoryRecord>();
        private readonly List<DBFileTrackingRecord> _pendingFileTracking = new List<DBFileTrackingRecord>();
        private bool _sessionRegistered;
        private string _computerName;
        private string _userName;
        private string _userFullName;
        private string _lastError = string.Empty;

        /// <summary>
        /// The database folder: AUDIT_DATABASE_DIR, read at each call, else audit-database under the temp folder.
        /// </summary>
        public static string DatabaseFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("AUDIT_DATABASE_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "audit-database") : folder;
            }
        }

        /// <summary>
        /// True when the service runs, that is while its database folder exists. With start true it
        /// is started first by creating the folder, and false comes back when that fails.
        /// </summary>
        public static bool IsServiceRunning(string serviceName, bool start)
        {
            if (Directory.Exists(DatabaseFolder))
            {
                return true;
            }
            if (!start)
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(DatabaseFolder);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the service runs now.
        /// </summary>
        public bool IsDBServiceRunning()
        {
            return IsServiceRunning(string.Empty, false);
        }

        /// <summary>
        /// Remembers the session on this instance and appends it to the sessions table.
        /// </summary>
        public int RegisterAppSession(string computerName, string userName, string userFullName, string applicationName)
        {
            return Run(false, () =>
            {
                _computerName = computerName;
                _userName = userName;
                _userFullName = userFullName;
                _sessionRegistered = true;
                Append("sessions.jsonl", new[] { new { ComputerName = computerName, UserName = userName, UserFullName = userFullName, ApplicationName = applicationName, DateTime = DateTime.Now } });
            });
        }

        public int AddEventRecords(DBEventCollection events, int count)
        {
            return Run(true, () => _pendingEvents.AddRange(events.Take(count)));
        }

        public int AddHistoryRecords(DBHistoryCollection historyRecords, int count)
        {
            return Run(true, () => _pendingHistory.AddRange(historyRecords.Take(count)));
        }

        public int AddFileTrackingRecord(DBFileTrackingCollection fileTrackingRecords)
        {
            return Run(true, () => _pendingFileTracking.AddRange(fileTrackingRecords));
        }

        /// <summary>
        /// Writes the events at once, marked as system events, leaving the pending ones alone.
        /// </summary>
        public int LogSystemEvent(DBEventCollection events)
        {
            return Run(true, () => WriteEvents(events, true));
        }

        public int CommitEvent()
        {
            return Run(false, () =>
            {
                WriteEvents(_pendingEvents, false);
                _pendingEvents.Clear();
            });
        }

        public int CommitFileTracking()
        {
            return Run(false, () =>
            {
                Append("filetracking.jsonl", _pendingFileTracking);
                _pendingFileTracking.Clear();
            });
        }

        /// <summary>
        /// Writes the pending history records with the file name and path, where they are given.
        /// </summary>
        public int CommitHistory(string fileName, string filePath)
        {
            return Run(false, () =>
            {
                foreach (var record in _pendingHistory)
                {
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        record.FileName = fileName;
                    }
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        record.FilePath = filePath;
                    }
                }
                Append("history.jsonl", _pendingHistory);
                _pendingHistory.Clear();
            });
        }

        public int CommitAll(string fileName, string filePath)
        {
            lock (DatabaseLock)
            {
                return CommitEvent() == 0 && CommitHistory(fileName, filePath) == 0 && CommitFileTracking() == 0 ? 0 : -1;
            }
        }

        public int DiscardEvent()
        {
            return Discard(_pendingEvents);
        }

        public int DiscardFileTracking()
        {
            return Discard(_pendingFileTracking);
        }

        public int DiscardHistory()
        {
            return Discard(_pendingHistory);
        }

        public int DiscardAll()
        {
            return DiscardEvent() | DiscardHistory() | DiscardFileTracking();
        }

        /// <summary>
        /// Sets the last error text of this instance, empty when there is none.
        /// </summary>
        public int GetLastDBServiceError(ref string errorMessage)
        {
            errorMessage = _lastError;
            return 0;
        }

        /// <summary>
        /// Hands back the dataset names as a string[] in slot 0 of the list, and their count.
        /// </summary>
        public int GetDBDataSetNames(ref long size, ref BrimerelXcaliburList list)
        {
            var names = Array.Empty<string>();
            var result = Run(false, () => names = ReadDataSetNames());
            size = names.Length;
            list[0] = names;
            return result;
        }

        /// <summary>
        /// Adds a dataset name, once.
        /// </summary>
        public int AddDataSetName(string name)
        {
            return Run(false, () =>
            {
                if (!ReadDataSetNames().Contains(name))
                {
                    File.AppendAllLines(Path.Combine(DatabaseFolder, "datasets.txt"), new[] { name });
                }
            });
        }

        private static string[] ReadDataSetNames()
        {
            var path = Path.Combine(DatabaseFolder, "datasets.txt");
            return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
        }

        private static void Append<T>(string table, IEnumerable<T> rows)
        {
            File.AppendAllLines(Path.Combine(DatabaseFolder, table), rows.Select(row => JsonSerializer.Serialize(row)));
        }

        /// <summary>
        /// Stamps the events with the session's computer and user and the time, then writes them.
        /// </summary>
        private void WriteEvents(IEnumerable<DBEventRecord> events, bool systemEvent)
        {
            foreach (var record in events)
            {
                record.ComputerName = _computerName;
                record.UserName = _userName;
                record.UserFullName = _userFullName;
                record.DateTime = DateTime.Now;
                record.SystemEvent = systemEvent;
            }
            Append("events.jsonl", events);
        }

        private static int Discard<T>(List<T> pending)
        {
            lock (DatabaseLock)
            {
                pending.Clear();
            }
            return 0;
        }

        /// <summary>
        /// Runs an operation under the database lock once the service runs and, where it is
        /// needed, a session is registered.
        /// </summary>
        private int Run(bool needsSession, Action operation)
        {
            lock (DatabaseLock)
            {
                if (!IsDBServiceRunning())
                {
                    _lastError = "The audit database service is not running.";
                    return -1;
                }
                if (needsSession && !_sessionRegistered)
                {
                    _lastError = "No application session is registered.";
                    return -1;
                }
                try
                {
                    operation();
                    return 0;
                }
                catch (IOException ex)
                {
                    _lastError = ex.Message;
                    return -1;
                }
            }
        }
    }
}
