using System;
using System.Collections.Generic;
using System.IO;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;
using Brimerel.Xcalibur.Service.Utilities;
using BrimerelFisher.Foundation.Auditing.CFRDBResources;
using BrimerelFisher.Foundation.Auditing.CFRUtil;

namespace Brimerel.Xcalibur.Service.Auditing
{
	/// <summary>
	/// Auditing Provider for the auditing
	/// </summary>
	internal class AuditingProvider : IAuditingProvider
	{
		/// <summary>
		/// Kept only so Clone can hand the same user, full name and computer values to the new
		/// instance.
		/// </summary>
		private BaseAuditInformation _baseAuditInformation;
		/// <summary>
		/// Stays null until Initialize runs; every call that goes through it then returns -1, false
		/// or an empty list instead of throwing.
		/// </summary>
		private CFRUtility _cfrUtility;
		private string _userName;
		private string _computerName;
		private string _userFullName;
		private string _appName;

		#region Constructors

		/// <summary>
		/// Instantiate the Auditing Provider object for auditing methods.
		/// </summary>
		/// <param name="applicationName"></param>
		/// <param name="datasetName"></param>
		public AuditingProvider(string applicationName, string datasetName)
		{
			// setup default BaseAudit information
			Setup(applicationName, datasetName, new BaseAuditInformation());
		}

		/// <summary>
		/// Private constructor to create new objects of Auditing provider to clone the existing one.
		/// </summary>
		/// <param name="applicationName"></param>
		/// <param name="datasetName"></param>
		/// <param name="baseAuditInformation"></param>
		private AuditingProvider(string applicationName, string datasetName, BaseAuditInformation baseAuditInformation)
		{
			// update the internal variables on receiver instance from Sender instance provided from cloning.
			Setup(applicationName, datasetName, baseAuditInformation);
		}

		#endregion

		/// <summary>
		/// Dataset Name for the Audit trail
		/// </summary>
		public string DatasetName { get; set; }

		/// <summary>
		/// Object of the Auditing Utility instance.
		/// Audtiting provider will use this instance to make the operatin with auditing
		/// </summary>
		public object ApplicationAuditSessionObject => _cfrUtility;

		/// <summary>
		/// GetDBDatasetNames
		/// </summary>
		/// <returns></returns>
		public int GetDbDatasetNames(out List<string> names)
		{
			names = new List<string>();

			var arguments = new BrimerelXcaliburList();

			// add dummy argument to build correct parameter array for C++.
			arguments.Add(null);

			long size = 0;
			int returnValue = -1;

			if (_cfrUtility != null)
				returnValue = _cfrUtility.GetDBDataSetNames(ref size, ref arguments);

			// The array comes back in slot 0 of the list passed by ref; when _cfrUtility is null
			// the placeholder null stays there, so names is returned empty with -1.
			if (arguments[0] != null)
			{
				foreach (var datasetName in (string[])arguments[0])
				{
					names.Add(datasetName);
				}
			}

			return returnValue;
		}

		/// <summary>
		/// AddDataSetName
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public int AddDataSetName(string name)
		{
			return _cfrUtility?.AddDataSetName(name) ?? -1;
		}

		/// <summary>
		/// GetLastDBServiceError
		/// </summary>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		public int GetLastDatabaseServiceError(ref string errorMessage)
		{
			int returnValue = -1;
			if (_cfrUtility != null)
			{
				returnValue = _cfrUtility.GetLastDBServiceError(ref errorMessage);
			}
			else
			{
				// Without a utility there is no service error to read, so a fixed message is
				// returned with -1.
				errorMessage = "Not able to connect to Auditing service";
			}
			return returnValue;
		}

		/// <summary>
		/// IsDBServiceRunning
		/// </summary>
		/// <returns></returns>
		public bool IsDatabaseServiceRunning()
		{
			return _cfrUtility?.IsDBServiceRunning() ?? false;
		}

		/// <summary>
		/// IsServiceRunning
		/// </summary>
		/// <returns></returns>
		public bool IsServiceRunning(string serviceName, bool start)
		{
			// This is a static call, so it works before Initialize and on instances whose utility
			// is null.
			return CFRUtility.IsServiceRunning(serviceName, start);
		}

		/// <summary>
		/// RegisterAppSession
		/// </summary>
		public int RegisterAppSession()
		{
			return _cfrUtility?.RegisterAppSession(_computerName, _userName, _userFullName, _appName) ?? -1;
		}

		/// <summary>
		/// Add the event record to collection
		/// </summary>
		/// <param name="events"></param>
		/// <param name="useResponse"></param>
		/// <param name="comment"></param>
		/// <returns></returns>
		public int AddEventRecords(string events, string useResponse = "", string comment = "")
		{
			var eventCollection = CreateDbEventCollection(events, useResponse, comment);
			// The collection is built even when _cfrUtility is null, so nothing is sent and -1
			// comes back.
			return _cfrUtility?.AddEventRecords(eventCollection, eventCollection.Count) ?? -1;
		}

		/// <summary>
		/// Add a list of event records in one call
		/// </summary>
		/// <param name="records"></param>
		public int AddEventRecords(IReadOnlyList<Tuple<string, string, string>> records)
		{
			// An empty list still makes a call with a count of zero; a null list throws inside the
			// loop.
			var eventCollection = CreateDbEventCollection(records);
			return _cfrUtility?.AddEventRecords(eventCollection, eventCollection.Count) ?? -1;
		}

		/// <summary>
		/// LogSystemEvent
		/// </summary>
		/// <param name="events"></param>
		/// <param name="useResponse"></param>
		/// <param name="comment"></param>
		public int LogSystemEvent(string events, string useResponse = "", string comment = "")
		{
			var eventCollection = CreateDbEventCollection(events, useResponse, comment);

			return _cfrUtility?.LogSystemEvent(eventCollection) ?? -1;
		}

		/// <summary>
		/// Add the Filte tracking details
		/// </summary>
		/// <param name="fullFilename"></param>
		/// <param name="fileStatus"></param>
		/// <returns></returns>
		public int AddFileTrackingRecord(string fullFilename, FileTrackingStatus fileStatus, string comments = "")
		{
			var auditFileTrackingCollection = new DBFileTrackingCollection();
			var auditFileTrackingRecord = new DBFileTrackingRecord
			{
				UserName = _userName,
				UserFullName = _userFullName,
				ComputerName = _computerName,
				ApplicationName = _appName,
				DataSetName = DatasetName,
				FileName = Path.GetFileName(fullFilename),
				FilePath = Path.GetDirectoryName(fullFilename) + @"\",
				DateTime = DateTime.Now,
				FileStatusLong = (long)fileStatus,
				Comments = string.IsNullOrWhiteSpace(comments) ? string.Empty : comments,
			};

			// audit information
			auditFileTrackingCollection.Add(auditFileTrackingRecord);

			return _cfrUtility?.AddFileTrackingRecord(auditFileTrackingCollection) ?? -1;
		}

		/// <summary>
		/// Commit the event
		/// </summary>
		/// <returns></returns>
		public int CommitEvent()
		{
			return _cfrUtility?.CommitEvent() ?? -1;
		}

		/// <summary>
		/// Commit the entries in file tracking
		/// </summary>
		/// <returns></returns>
		public int CommitFileTracking()
		{
			return _cfrUtility?.CommitFileTracking() ?? -1;
		}

		/// <summary>
		/// Commit the History entries
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public int CommitHistory(string fileName, string filePath)
		{
			return _cfrUtility?.CommitHistory(fileName, filePath) ?? -1;
		}

		/// <summary>
		/// Commit all pending entries to the DB
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="filePath"></param>
		public int CommitAll(string fileName, string filePath)
		{
			return _cfrUtility?.CommitAll(fileName, filePath) ?? -1;
		}

		/// <summary>
		/// Discard Pending Event
		/// </summary>
		public int DiscardEvent()
		{
			return _cfrUtility?.DiscardEvent() ?? -1;
		}

		/// <summary>
		/// Discard Pending FileTracking
		/// </summary>
		public int DiscardFileTracking()
		{
			return _cfrUtility?.DiscardFileTracking() ?? -1;
		}

		/// <summary>
		/// Discard Pending History
		/// </summary>
		public int DiscardHistory()
		{
			return _cfrUtility?.DiscardHistory() ?? -1;
		}

		/// <summary>
		/// Discard all the pending records
		/// </summary>
		public int DiscardAll()
		{
			return _cfrUtility?.DiscardAll() ?? -1;
		}

		/// <summary>
		/// Clone the Auditing Provider instance and return cloned instance.
		/// </summary>
		/// <returns>New instance of the Auditing Provider</returns>
		public IAuditingProvider Clone()
		{
			// The clone shares the same BaseAuditInformation and copies the current DatasetName,
			// but gets its own CFRUtility from Initialize, so its pending entries are kept apart
			// from this instance's.
			AuditingProvider clonedAuditingProvider = new AuditingProvider(_appName, DatasetName, _baseAuditInformation);

			// initialize object for new instance 
			clonedAuditingProvider.Initialize();

			return clonedAuditingProvider;
		}

		private DBEventCollection CreateDbEventCollection(string events, string useResponse, string comment)
		{
			// Unlike the file tracking and history records, event records carry no user, computer
			// or time fields here.
			var eventRecord = new DBEventRecord { DataSetName = DatasetName, ApplicationName = _appName, Event = events, UserResponse = useResponse, Comments = comment };

			var eventCollection = new DBEventCollection();
			eventCollection.Add(eventRecord);
			return eventCollection;
		}

		private DBEventCollection CreateDbEventCollection(IReadOnlyList<Tuple<string, string, string>> records)
		{
			var eventCollection = new DBEventCollection();

			foreach (var record in records)
			{
				var eventRecord = new DBEventRecord { DataSetName = DatasetName, ApplicationName = _appName, Event = record.Item1, UserResponse = record.Item2, Comments = record.Item3 };
				eventCollection.Add(eventRecord);
			}

			return eventCollection;
		}

		/// <summary>
		/// Set Default attriubtes into a single history record to resolve JSON Parsing issues with DBHistoryRecord
		/// </summary>
		/// <returns>DBHistoryRecord</returns>
		private DBHistoryRecord CreateDefaultDbHistoryRecord()
		{
			return new DBHistoryRecord()
			{
				DateTime = DateTime.Now,
				ComputerName = _computerName,
				UserName = _userName,
				UserFullName = _userFullName,
				ApplicationName = _appName,
				DataSetName = DatasetName,
				FileName = string.Empty,
				FilePath = string.Empty,
				InstanceName = string.Empty,
				OldRow = string.Empty,
				NewRow = string.Empty,
				ChangeType = string.Empty,
				ItemChanged = string.Empty,
				OldValue = string.Empty,
				NewValue = string.Empty,
				UserData1 = string.Empty,
				UserData2 = string.Empty,
				UserData3 = string.Empty,
				UserData4 = string.Empty,
				UserData5 = string.Empty,
			};
		}

		/// <summary>
		/// Adds the history records
		/// </summary>
		/// <returns></returns>
		public int AddHistoryRecords(string oldValue, string newValue, string itemChanged, string changeType, string oldRow, string newRow, string userLabel1, string userLabel2, string userLabel3, string userLabel4, string userLabel5)
		{
			var historyRecords = new DBHistoryCollection();
			// Every string field is set to a non-null value; blank or whitespace-only user labels
			// become empty strings.
			var historyRecord = new DBHistoryRecord
			{
				DateTime = DateTime.Now,
				FileName = string.Empty,
				FilePath = string.Empty,
				InstanceName = string.Empty,
				ChangeType = changeType ?? string.Empty,
				ComputerName = _computerName ?? string.Empty,
				ItemChanged = itemChanged ?? string.Empty,
				NewRow = newRow ?? string.Empty,
				OldRow = oldRow ?? string.Empty,
				OldValue = oldValue ?? string.Empty,
				NewValue = newValue ?? string.Empty,
				UserName = _userName ?? string.Empty,
				UserFullName = _userFullName ?? string.Empty,
				ApplicationName = _appName ?? string.Empty,
				DataSetName = DatasetName ?? string.Empty,
				UserData1 = string.IsNullOrWhiteSpace(userLabel1) ? string.Empty : userLabel1,
				UserData2 = string.IsNullOrWhiteSpace(userLabel2) ? string.Empty : userLabel2,
				UserData3 = string.IsNullOrWhiteSpace(userLabel3) ? string.Empty : userLabel3,
				UserData4 = string.IsNullOrWhiteSpace(userLabel4) ? string.Empty : userLabel4,
				UserData5 = string.IsNullOrWhiteSpace(userLabel5) ? string.Empty : userLabel5,
			};
			historyRecords.Add(historyRecord);
			return _cfrUtility?.AddHistoryRecords(historyRecords, historyRecords.Count) ?? -1;
		}

		/// <summary>
		/// Adds the history records - overload - using HistoryRecord rather than parameter list
		/// </summary>
		/// <param name="historyRecords"></param>
		/// <returns></returns>
		public int AddHistoryRecords(HistoryRecord[] historyRecords)
		{
			var historyCollection = new DBHistoryCollection();

			// Null entries are skipped, so the count passed below can be smaller than the array
			// length; a null array throws.
			for (int i = 0, len = historyRecords.Length; i < len; i++)
			{
				if (historyRecords[i] != null)
				{
					var eachRecord = historyRecords[i];
					// Starting from the default record fills the user, computer, application,
					// dataset and file fields, so only the change fields are taken from each
					// entry.
					var dbHistoryRecord = CreateDefaultDbHistoryRecord();
					// OldRow and NewRow are copied as given and may be null, unlike the value
					// fields below, which fall back to empty strings.
					dbHistoryRecord.OldRow = eachRecord.OldRow;
					dbHistoryRecord.NewRow = eachRecord.NewRow;
					dbHistoryRecord.OldValue = eachRecord.OldValue ?? string.Empty;
					dbHistoryRecord.NewValue = eachRecord.NewValue ?? string.Empty;
					dbHistoryRecord.ItemChanged = eachRecord.ItemChanged ?? string.Empty;
					dbHistoryRecord.ChangeType = eachRecord.ChangeType ?? string.Empty;

					// push the record
					historyCollection.Add(dbHistoryRecord);
				}
			}

			return _cfrUtility?.AddHistoryRecords(historyCollection, historyCollection.Count) ?? -1;
		}

		/// <summary>
		/// Returns Audit Tracking File's FileInfo string for the new file
		/// </summary>
		/// <returns>Audit Tracking file string</returns>
		public string GetFileTrackData()
		{
			// Fields are joined by "\n" only, because the CRLF from Environment.NewLine is
			// replaced; for example user "a" and dataset "d" give "a\n" + full name + "\n" +
			// computer + "\n" + application + "\n" + "d".
			return (_userName + Environment.NewLine + _userFullName + Environment.NewLine + _computerName + Environment.NewLine + _appName + Environment.NewLine + DatasetName).Replace("\r\n", "\n");
		}

		/// <summary>
		/// Setup the default auditing parameters.
		/// </summary>
		private void Setup(string applicationName, string datasetName, BaseAuditInformation baseAuditInformation)
		{
			// update the auditing info
			_baseAuditInformation = baseAuditInformation;
			// A null BaseAuditInformation leaves the user, full name and computer fields as empty
			// strings, so later records never receive null for them.
			_userName = _baseAuditInformation?.UserName ?? string.Empty;
			_userFullName = _baseAuditInformation?.UserFullName ?? string.Empty;
			_computerName = _baseAuditInformation?.ComputerName ?? string.Empty;

			// update base provider infonrmation
			_appName = applicationName ?? string.Empty;
			// DatasetName can be changed later through its setter; records built afterwards use
			// the new value.
			DatasetName = datasetName ?? string.Empty;
		}

		#region IProvider Members

		/// <summary>
		/// Initialize the Xcalibur Auditing Service Provider
		/// </summary>
		public void Initialize()
		{
			// Calling this again replaces the utility, and any entries still pending on the old
			// one are no longer reachable through this instance.
			_cfrUtility = new CFRUtility();
		}
		#endregion
	}
}
