/*
 * Checks each audit job end to end. A test starts the manager, performs one job, then reads back
 * the JSON rows appended to the table files and compares their fields. The tests expect
 * StartManager to give an initialized manager on dataset Study1 under application XcaliburSession.
 * They also expect every table to start empty, which is why the single-row and empty assertions
 * hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using Autofac;
using Xunit;

using Brimerel.Xcalibur.Service.Contracts.Auditing;
using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;

namespace Brimerel.Xcalibur.Service.Auditing.Tests
{
    /// <summary>
    /// One test a job, through the module as a host registers it.
    /// </summary>
    public class AuditJobTests : AuditTestBase
    {
        [Fact]
        public void Initialize_RegistersSessionAndSharesOneProvider()
        {
            var auditTrailManager = StartManager();

            Assert.True(auditTrailManager.CompliesWith21CfrPart11());
            // Initialize must register one session row carrying the application name and the
            // process's user name.
            var session = Assert.Single(Rows("sessions.jsonl"));
            Assert.Equal("XcaliburSession", session.GetProperty("ApplicationName").GetString());
            Assert.Equal(Environment.UserName, session.GetProperty("UserName").GetString());

            // The container must hand out one shared instance of each service, and the manager and
            // provider must hold the same session object, so both work within one session.
            var auditingProvider = Container.Resolve<IAuditingProvider>();
            Assert.Same(auditTrailManager, Container.Resolve<IAuditTrailManager>());
            Assert.Same(Container.Resolve<ISimpleAuditManager>(), Container.Resolve<ISimpleAuditManager>());
            Assert.Same(auditingProvider, Container.Resolve<IAuditingProvider>());
            Assert.Same(auditingProvider.ApplicationAuditSessionObject, auditTrailManager.ApplicationAuditSessionObject);
            // The provider reports the same dataset, Study1, that the manager was started on.
            Assert.Equal("Study1", auditingProvider.DatasetName);
        }

        [Fact]
        public async Task LogEventRecord_LandsOnCommitAll()
        {
            var auditTrailManager = StartManager();

            // LogEventRecord only stages the event: the events table stays empty until CommitAll,
            // whose file name and path default to empty.
            Assert.True(await auditTrailManager.LogEventRecord("Method saved", "OK", "first"));
            Assert.Empty(Rows("events.jsonl"));
            Assert.True(await auditTrailManager.CommitAll());

            var row = Assert.Single(Rows("events.jsonl"));
            Assert.Equal("Method saved", row.GetProperty("Event").GetString());
            Assert.Equal("OK", row.GetProperty("UserResponse").GetString());
            Assert.Equal("first", row.GetProperty("Comments").GetString());
            Assert.Equal("Study1", row.GetProperty("DataSetName").GetString());
            Assert.Equal("XcaliburSession", row.GetProperty("ApplicationName").GetString());
            Assert.Equal(Environment.UserName, row.GetProperty("UserName").GetString());
        }

        [Fact]
        public async Task LogEventRecordsAndCommit_LandWithoutSeparateCommit()
        {
            var auditTrailManager = StartManager();

            // One event committed alone and two committed together must land in call order, each
            // with the dataset, without any CommitAll.
            Assert.True(await auditTrailManager.LogEventRecordAndCommit("Sequence started"));
            Assert.True(await auditTrailManager.LogEventRecordsAndCommit(new List<Tuple<string, string, string>>
            {
                Tuple.Create("Sample 1", "", ""),
                Tuple.Create("Sample 2", "", "")
            }));

            var rows = Rows("events.jsonl");
            Assert.Equal(new[] { "Sequence started", "Sample 1", "Sample 2" }, rows.ConvertAll(row => row.GetProperty("Event").GetString()));
            Assert.All(rows, row => Assert.Equal("Study1", row.GetProperty("DataSetName").GetString()));
        }

        [Fact]
        public async Task LogSystemEvent_LandsAtOnce()
        {
            var auditTrailManager = StartManager();

            // A system event is written at once, and CFRUtility.WriteEvents marks it with
            // SystemEvent true, unlike committed events.
            Assert.True(await auditTrailManager.LogSystemEvent("Service started"));

            var row = Assert.Single(Rows("events.jsonl"));
            Assert.Equal("Service started", row.GetProperty("Event").GetString());
            Assert.True(row.GetProperty("SystemEvent").GetBoolean());
        }

        [Fact]
        public async Task HistoryDiff_LandsOneRowPerChangedItemWithFile()
        {
            var auditTrailManager = StartManager();
            // Flow keeps its value 10 while Column goes from C18 to C8. The diff should therefore
            // hold exactly one record: old C18, new C8, change type Replace taken from the new
            // item, and OldRow set to NA.
            var oldItems = new ReadOnlyCollection<AuditItem>(new[]
            {
                new AuditItem { Data = "10", ItemChanged = "Flow", Type = "Edit" },
                new AuditItem { Data = "C18", ItemChanged = "Column", Type = "Edit" }
            });
            var newItems = new ReadOnlyCollection<AuditItem>(new[]
            {
                new AuditItem { Data = "10", ItemChanged = "Flow", Type = "Edit" },
                new AuditItem { Data = "C8", ItemChanged = "Column", Type = "Replace" }
            });

            var historyRecords = auditTrailManager.ProduceHistoryDiffList(oldItems, newItems);
            Assert.True(await auditTrailManager.LogHistoryRecords(historyRecords));
            // CFRUtility.CommitHistory stamps the given name and path on every pending row,
            // because both are non-empty here.
            Assert.True(await auditTrailManager.CommitHistoryRecords("method.meth", "/data/methods"));

            var row = Assert.Single(Rows("history.jsonl"));
            Assert.Equal("C18", row.GetProperty("OldValue").GetString());
            Assert.Equal("C8", row.GetProperty("NewValue").GetString());
            Assert.Equal("Column", row.GetProperty("ItemChanged").GetString());
            Assert.Equal("Replace", row.GetProperty("ChangeType").GetString());
            Assert.Equal("NA", row.GetProperty("OldRow").GetString());
            Assert.Equal("method.meth", row.GetProperty("FileName").GetString());
            Assert.Equal("/data/methods", row.GetProperty("FilePath").GetString());
            Assert.Equal("Study1", row.GetProperty("DataSetName").GetString());

            var auditingProvider = Container.Resolve<IAuditingProvider>();
            // The provider's own entry point takes eleven arguments, here seven of them null, and
            // returns 0, the service's success code.
            Assert.Equal(0, auditingProvider.AddHistoryRecords("1", "2", "Volume", "Edit", null, null, null, null, null, null, null));
            // With an empty name and path, CommitHistory keeps the row's own FileName. The test
            // expects the provider to have filled FileName and InstanceName with empty strings,
            // not null, and to have stamped a time. Index 1 is this second history row.
            Assert.Equal(0, auditingProvider.CommitHistory(string.Empty, string.Empty));
            var listed = Rows("history.jsonl")[1];
            Assert.NotEqual(default, listed.GetProperty("DateTime").GetDateTime());
            Assert.Equal(string.Empty, listed.GetProperty("FileName").GetString());
            Assert.Equal(string.Empty, listed.GetProperty("InstanceName").GetString());
        }

        [Fact]
        public async Task FileTracking_LandsOnCommitAndWithAndCommit()
        {
            var auditTrailManager = StartManager();

            // File tracking is staged like events: no row appears until CommitFileTrackingRecords,
            // while LogFileTrackingAndCommit writes at once.
            Assert.True(await auditTrailManager.LogFileTracking("/data/run1.raw", FileTrackingStatus.Created, "acquired"));
            Assert.Empty(Rows("filetracking.jsonl"));
            Assert.True(await auditTrailManager.CommitFileTrackingRecords());
            Assert.True(await auditTrailManager.LogFileTrackingAndCommit("/data/run1.raw", FileTrackingStatus.Deleted));

            var rows = Rows("filetracking.jsonl");
            Assert.Equal(2, rows.Count);
            // The full path is split into FileName run1.raw and a FilePath under /data. The status
            // is stored as the enum's long value: Created is 0, Deleted is 2.
            Assert.All(rows, row => Assert.Equal("run1.raw", row.GetProperty("FileName").GetString()));
            Assert.StartsWith("/data", rows[0].GetProperty("FilePath").GetString());
            Assert.Equal((long)FileTrackingStatus.Created, rows[0].GetProperty("FileStatusLong").GetInt64());
            Assert.Equal("acquired", rows[0].GetProperty("Comments").GetString());
            Assert.Equal((long)FileTrackingStatus.Deleted, rows[1].GetProperty("FileStatusLong").GetInt64());
        }

        [Fact]
        public async Task DiscardAllUncommittedRecords_LeavesNothingToCommit()
        {
            var auditTrailManager = StartManager();
            await auditTrailManager.LogEventRecord("Method saved");
            await auditTrailManager.LogFileTracking("/data/run1.raw", FileTrackingStatus.Modified);
            await auditTrailManager.LogHistoryRecords(new[] { new HistoryRecord { OldValue = "1", NewValue = "2" } });

            // Discarding clears all three pending lists, so the following CommitAll succeeds yet
            // appends no rows to any table.
            Assert.True(await auditTrailManager.DiscardAllUncommittedRecords());
            Assert.True(await auditTrailManager.CommitAll());

            Assert.Empty(Rows("events.jsonl"));
            Assert.Empty(Rows("history.jsonl"));
            Assert.Empty(Rows("filetracking.jsonl"));
        }

        [Fact]
        public void AddNewDataSetsToDb_NamesComeBack()
        {
            var auditTrailManager = StartManager();

            // The names come back in file order. CFRUtility.AddDataSetName skips a name already in
            // datasets.txt, so Study1 appears once even if it was added before.
            auditTrailManager.AddNewDataSetsToDb(new List<string> { "Study1", "Study2" });

            Assert.Equal(new[] { "Study1", "Study2" }, auditTrailManager.GetDbDatasetNames());
        }

        [Fact]
        public void GetFileTrackData_JoinsSessionFieldsByNewLine()
        {
            var auditTrailManager = StartManager();
            var session = Assert.Single(Rows("sessions.jsonl"));

            // The full name is read from the registered session row because it depends on the
            // machine.
            var expected = string.Join("\n", Environment.UserName, session.GetProperty("UserFullName").GetString(),
                Environment.MachineName, "XcaliburSession", "Study1");
            Assert.Equal(expected, auditTrailManager.GetFileTrackData());
        }

        [Fact]
        public void SimpleAuditManager_EachMethodLandsItsRows()
        {
            StartManager();
            // The cast reaches AuditMethodCompleted, which is on the class, not on
            // ISimpleAuditManager.
            var simpleAuditManager = (SimpleAuditManager)Container.Resolve<ISimpleAuditManager>();
            // One signal per call: each of the five methods must raise AuditMethodCompleted once,
            // with its name, after its background work.
            var completed = new CountdownEvent(5);
            var historyRowsAtCompletion = -1;
            simpleAuditManager.AuditMethodCompleted += (sender, method) =>
            {
                // Counting history rows inside the handler checks that the commit has already
                // happened when completion is reported, so the count must be 1.
                if (method == "LogHistoryRecords")
                {
                    historyRowsAtCompletion = Rows("history.jsonl").Count;
                }
                completed.Signal();
            };

            simpleAuditManager.LogEventRecord("Method saved");
            simpleAuditManager.LogEventRecords(new List<Tuple<string, string, string>> { Tuple.Create("Sample 1", "", "") });
            simpleAuditManager.LogFileTracking("/data/run1.raw", FileTrackingStatus.Created);
            simpleAuditManager.LogHistoryRecords(new[] { new HistoryRecord { OldValue = "1", NewValue = "2", ItemChanged = "Volume" } });
            simpleAuditManager.LogSystemEvent("Service started");

            // The calls return at once, so the test waits up to 30 seconds for all five
            // completions before reading the tables.
            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(1, historyRowsAtCompletion);
            Assert.Equal(3, Rows("events.jsonl").Count);
            Assert.Single(Rows("filetracking.jsonl"));
            Assert.Equal("Volume", Assert.Single(Rows("history.jsonl")).GetProperty("ItemChanged").GetString());
        }

        [Fact]
        public async Task OwnConstructor_WorksTheSameAfterInitialize()
        {
            // Built directly with application Review and dataset Study9 rather than resolved.
            // After Initialize its rows carry those two names, and using disposes it at the end.
            using var auditTrailManager = new AuditTrailManager("Review", "Study9");
            auditTrailManager.Initialize();

            Assert.True(await auditTrailManager.LogEventRecord("Method saved"));
            Assert.True(await auditTrailManager.CommitAll());

            var row = Assert.Single(Rows("events.jsonl"));
            Assert.Equal("Review", row.GetProperty("ApplicationName").GetString());
            Assert.Equal("Study9", row.GetProperty("DataSetName").GetString());
        }
    }
}
