/*
 * Tests that the audit trail manager refuses all work before a successful Initialize, rejects bad
 * log arguments, and diffs history items pair by pair. Each test gets a fresh temporary database
 * folder and container from AuditTestBase, and reads the written rows back with Rows.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;

using Autofac;
using Xunit;

using Brimerel.Xcalibur.Service.Contracts.Auditing;
using Brimerel.Xcalibur.Service.Contracts.Constants;
using Brimerel.Xcalibur.Service.Contracts.DataModel;

namespace Brimerel.Xcalibur.Service.Auditing.Tests
{
    /// <summary>
    /// The rules and error paths that the audit jobs rest on.
    /// </summary>
    public class AuditRuleTests : AuditTestBase
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FlagCheckedCalls_FailAndWriteNothing_WithoutInitializeOrService(bool serviceBlocked)
        {
            var auditTrailManager = Container.Resolve<IAuditTrailManager>();
            if (serviceBlocked)
            {
                Directory.CreateDirectory(Folder);
                // A plain file named blocker means no directory can be created beneath it, so the
                // database path set next cannot be created.
                File.WriteAllText(Path.Combine(Folder, "blocker"), string.Empty);
                // This overrides the folder the base constructor set, and it must happen before
                // Initialize for Initialize to use the unusable path.
                System.Environment.SetEnvironmentVariable("AUDIT_DATABASE_DIR", Path.Combine(Folder, "blocker", "db"));
                auditTrailManager.Initialize();
                // A manager whose initialization failed is expected to report non-compliance and
                // to refuse even a combined log-and-commit.
                Assert.False(auditTrailManager.CompliesWith21CfrPart11());
                Assert.False(await auditTrailManager.LogEventRecordAndCommit("Method saved"));
            }

            // When serviceBlocked is false, Initialize is never called, so every logging, commit
            // and discard call is expected to return false.
            Assert.False(await auditTrailManager.LogSystemEvent("Service started"));
            Assert.False(await auditTrailManager.LogEventRecord("Method saved"));
            Assert.False(await auditTrailManager.LogHistoryRecords(new[] { new HistoryRecord() }));
            Assert.False(await auditTrailManager.LogFileTracking("/data/run1.raw", FileTrackingStatus.Created));
            Assert.False(await auditTrailManager.LogFileTrackingAndCommit("/data/run1.raw", FileTrackingStatus.Created));
            Assert.False(await auditTrailManager.CommitFileTrackingRecords());
            Assert.False(await auditTrailManager.CommitHistoryRecords());
            Assert.False(await auditTrailManager.CommitAll());
            Assert.False(await auditTrailManager.DiscardAllUncommittedRecords());
            // Rows returns an empty list for a table file that was never created, so these checks
            // pass whether the file is missing or empty.
            Assert.Empty(Rows("events.jsonl"));
            Assert.Empty(Rows("history.jsonl"));
            Assert.Empty(Rows("filetracking.jsonl"));
        }

        [Fact]
        public async Task LogCalls_CheckTheirArguments()
        {
            var auditTrailManager = StartManager();

            Assert.False(await auditTrailManager.LogFileTracking(" ", FileTrackingStatus.Created));
            Assert.False(await auditTrailManager.LogHistoryRecords(null));
            // An empty array counts as success, unlike null.
            Assert.True(await auditTrailManager.LogHistoryRecords(new HistoryRecord[0]));
        }

        [Fact]
        public void ProduceHistoryDiffList_ComparesOrdinallyAndNeedsEnoughNewItems()
        {
            var auditTrailManager = StartManager();
            var oldItems = new ReadOnlyCollection<AuditItem>(new[] { new AuditItem { Data = "abc" }, new AuditItem { Data = null } });
            var newItems = new ReadOnlyCollection<AuditItem>(new[] { new AuditItem { Data = "ABC" }, new AuditItem { Data = string.Empty }, new AuditItem { Data = "extra" } });

            // The pairs "abc"/"ABC" and null/empty are expected to count as differences, which
            // gives 2.
            Assert.Equal(2, auditTrailManager.ProduceHistoryDiffList(oldItems, newItems).Length);
            // With fewer new items than old ones, no differences are returned.
            Assert.Empty(auditTrailManager.ProduceHistoryDiffList(newItems, oldItems));
        }
    }
}
