using System;
using System.Linq;
using log4net;
using NHibernate;
using Tormera.Common.Data;
using Tormera.Data;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.DataMigration
{
    /// <summary>
    /// Runs the library's migration steps and its data repair.
    /// </summary>
    public static class DataMigrations
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataMigrations));

        /// <summary>
        /// Runs every migration step of the library on the session in order of step number, each in
        /// its own transaction. Steps the database already has do nothing.
        /// </summary>
        public static void Migrate(ISession session)
        {
            var steps = typeof(DataMigrations).Assembly.GetTypes()
                .Where(type => typeof(IDataMigration).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                .Select(type => (IDataMigration) Activator.CreateInstance(type, true))
                .OrderBy(step => step.StepNumber);
            foreach (var step in steps)
            {
                Logger.InfoFormat("Running data migration step {0}", step.StepNumber);
                using (var transaction = session.BeginTransaction())
                {
                    step.Process(session);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes the stored log messages whose device no longer exists.
        /// </summary>
        public static void RepairDeviceLogMessages(IDataPersistence persistence)
        {
            new VerifyAndRepairDeviceLogMessages(persistence).VerifyAndRepair();
        }
    }
}
