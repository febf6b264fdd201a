/*
 * Registers the auditing types with Autofac as single instances, so one provider, one trail
 * manager and one simple manager are shared by every resolve from the container.
 */
using System.Diagnostics.CodeAnalysis;

using Autofac;

using Brimerel.Xcalibur.Service.Contracts.Auditing;

namespace Brimerel.Xcalibur.Service.Auditing
{
    [ExcludeFromCodeCoverage]
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<SimpleAuditManager>().As<ISimpleAuditManager>().SingleInstance();
            // UsingConstructor picks the provider-and-logger-factory constructor, so the manager
            // shares the registered provider instead of building its own.
            builder.RegisterType<AuditTrailManager>().As<IAuditTrailManager>().UsingConstructor(typeof(IAuditingProvider), typeof(Microsoft.Extensions.Logging.ILoggerFactory)).SingleInstance();
            // Built with the application name constant and an empty dataset name, which callers
            // can set later through DatasetName.
            builder.RegisterType<AuditingProvider>().As<IAuditingProvider>().
                     UsingConstructor(typeof(string), typeof(string)).
                     WithParameters(new System.Collections.Generic.List<Autofac.Core.Parameter>
                     {
                         new Autofac.NamedParameter("applicationName", AuditTrailStrings.ApplicationName),
                         new Autofac.NamedParameter("datasetName", string.Empty)
                     }).SingleInstance();
        }
    }
}
