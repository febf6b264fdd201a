using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Brimerel.Xcalibur.Service.Contracts.Auditing;

namespace Brimerel.Xcalibur.Service.Auditing.Tests
{
    /// <summary>
    /// Builds the container as a host does and points the audit database at a fresh temporary folder.
    /// </summary>
    public abstract class AuditTestBase : IDisposable
    {
        protected AuditTestBase()
        {
            Folder = Path.Combine(Path.GetTempPath(), "audit-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("AUDIT_DATABASE_DIR", Folder);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
            builder.RegisterModule<Module>();
            Container = builder.Build();
        }

        protected string Folder { get; }

        protected IContainer Container { get; }

        /// <summary>
        /// The manager as a host starts it: resolved, initialized once, with a dataset name.
        /// </summary>
        protected IAuditTrailManager StartManager()
        {
            var auditTrailManager = Container.Resolve<IAuditTrailManager>();
            auditTrailManager.Initialize();
            auditTrailManager.DatasetName = "Study1";
            return auditTrailManager;
        }

        /// <summary>
        /// The rows of a table of the stand-in's database, none when it was never written.
        /// </summary>
        protected List<JsonElement> Rows(string table)
        {
            var path = Path.Combine(Folder, table);
            return File.Exists(path)
                ? File.ReadAllLines(path).Select(line => JsonDocument.Parse(line).RootElement).ToList()
                : new List<JsonElement>();
        }

        public void Dispose()
        {
            Container.Dispose();
            Environment.SetEnvironmentVariable("AUDIT_DATABASE_DIR", null);
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
