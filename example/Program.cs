/*
 * Builds an Autofac container with a console logger factory and the auditing module, then resolves
 * the audit trail manager and initializes it. It then sets the dataset from the first argument and
 * adds that name to the database. Each later argument is logged and committed as one event, in
 * order, and its true or false result is printed. Finally it prints the stored dataset names and
 * the database folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autofac;
using Microsoft.Extensions.Logging;

using Brimerel.Xcalibur.Service.Contracts.Auditing;
using BrimerelFisher.Foundation.Auditing.CFRUtil;

namespace Brimerel.Xcalibur.Service.Auditing.Example
{
    /// <summary>
    /// Does the hosting service's part: registers a logger factory and the auditing module,
    /// resolves the audit trail manager, initializes it once and logs the events it is given.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // A dataset name and at least one event text are needed; with fewer, the usage line is
            // printed and exit code 1 is returned.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <dataset name> <event text> [<event text> ...]");
                return 1;
            }

            var builder = new ContainerBuilder();
            builder.RegisterInstance(LoggerFactory.Create(logging => logging.AddConsole())).As<ILoggerFactory>();
            builder.RegisterModule<Module>();
            using var container = builder.Build();

            var auditTrailManager = container.Resolve<IAuditTrailManager>();
            auditTrailManager.Initialize();
            auditTrailManager.DatasetName = args[0];
            auditTrailManager.AddNewDataSetsToDb(new List<string> { args[0] });

            foreach (var eventText in args.Skip(1))
            {
                Console.WriteLine($"{eventText}: {await auditTrailManager.LogEventRecordAndCommit(eventText)}");
            }

            Console.WriteLine("Datasets: " + string.Join(", ", auditTrailManager.GetDbDatasetNames()));
            Console.WriteLine("Database folder (stand-in): " + CFRUtility.DatabaseFolder);
            return 0;
        }
    }
}
