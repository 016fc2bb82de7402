using System.Collections;
using System.Collections.Generic;
using NHibernate;
using log4net;
using Tormera.Common.Data;
using Tormera.Devices.DataCollection.Properties;

namespace Tormera.Devices.DataCollection.DataMigration
{
    class Migration_2020_10_14_RemoveUpdateColumns : IDataMigration
    {
        /// <summary>
        /// EXCEPT gives the poll-data device ids that have no matching Devices row.
        /// </summary>
        private const string GetOrphanedDeviceIdQuery =
            "SELECT DISTINCT p.Devices_Id FROM DevicePollData AS p EXCEPT SELECT DISTINCT d.Id AS Devices_Id FROM Devices AS d";
        private const string DeleteRecordsForOrphanedDevice =
            "DELETE FROM DevicePollData WHERE Devices_Id = :deviceId";
        public int StepNumber => 4;

        public void Process(ISession session)
        {
            if (session.FieldExistsInTable("Devices", "LastUpdate"))
            {
                IList orphans = session.CreateSQLQuery(GetOrphanedDeviceIdQuery).List();
                foreach (var orphan in orphans)
                {
                    session.CreateSQLQuery(DeleteRecordsForOrphanedDevice).SetParameter("deviceId", orphan).ExecuteUpdate();
                }
                // Any pending session changes are written before the schema script alters the
                // columns.
                session.Flush();
                session.CreateSQLQuery(Resources.RemoveLegacyColumns).ExecuteUpdate();
            }
        }
    }

    static class SessionExtensions
    {
        public static bool FieldExistsInTable(this ISession session, string tableName, string fieldName)
        {
            var query = session.CreateSQLQuery("SELECT COUNT(*) AS CNTREC FROM pragma_table_info(:tableName) WHERE name=:fieldName");
            query.SetParameter("tableName", tableName);
            query.SetParameter("fieldName", fieldName);
            // SQLite returns COUNT(*) as a 64-bit integer, hence the long.
            var count = query.UniqueResult<long>();
            return count > 0;
        }
    }
}
