/*
 * Runs the database migration, repair and mapping code against a temporary SQLite file. Each test
 * opens its own session on a shared factory whose schema is created from the library's Fluent
 * NHibernate maps. Tests that simulate an older schema add the old columns and tables with raw SQL
 * first, then call the migration or repair, then read the results back with raw SQL or HQL.
 * Dispose removes the file after the factory is released.
 */
using System;
using System.IO;
using System.Linq;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Tool.hbm2ddl;
using Tormera.Communications;
using Tormera.Data;
using Tormera.Data.Binary;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;
using Tormera.Devices.DataCollection.DataMigration;
using Tormera.Devices.DataCollection.Sabre;
using Xunit;

namespace Tormera.Devices.DataCollection.Tests
{
    /// <summary>
    /// The database jobs on a temporary SQLite file whose schema comes from the library's maps.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file on disk, which SQLite then uses as its database.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();
        private readonly ISessionFactory _factory;

        public DatabaseTests()
        {
            // SchemaExport.Create(false, true) runs the generated DDL against the database without
            // printing the script, so every mapped table exists before any test opens a session.
            _factory = Fluently.Configure()
                .Database(SQLiteConfiguration.Standard.Driver<SqliteDriver>().ConnectionString("Data Source=" + _file))
                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<AdrDeviceMap>())
                .ExposeConfiguration(c => new SchemaExport(c).Create(false, true))
                .BuildSessionFactory();
        }

        public void Dispose()
        {
            // The factory is disposed before the file it uses is deleted.
            _factory.Dispose();
            File.Delete(_file);
        }

        private static void Sql(ISession session, string sql, params object[] values)
        {
            var query = session.CreateSQLQuery(sql);
            // The values bind in order to the '?' markers of the SQL, starting at index 0.
            for (var i = 0; i < values.Length; i++) query.SetParameter(i, values[i]);
            query.ExecuteUpdate();
        }

        private static int[] PollDataDeviceIds(ISession session)
        {
            // Ids come back as plain objects, so each is converted to int; sorting makes the
            // comparison with an expected array independent of row order.
            return session.CreateSQLQuery("SELECT Devices_Id FROM DevicePollData ORDER BY Devices_Id")
                .List<object>().Select(Convert.ToInt32).ToArray();
        }

        [Fact]
        public void MigrateDeletesOrphanedPollDataAndDropsLastUpdate()
        {
            using (var session = _factory.OpenSession())
            {
                var device = new AdrDevice();
                session.Save(device);
                session.Flush();
                // The LastUpdate column stands in for the older schema that the migration looks
                // for.
                Sql(session, "ALTER TABLE Devices ADD COLUMN LastUpdate DATETIME");
                Sql(session, "CREATE TABLE DevicePollData (Id INTEGER PRIMARY KEY, Devices_Id INT)");
                // One poll-data row points at the saved device and one at device.Id + 1, an id no
                // device has, so exactly one row is orphaned.
                Sql(session, "INSERT INTO DevicePollData (Devices_Id) VALUES (?), (?)", device.Id, device.Id + 1);

                // After the migration only the row whose device exists should remain, and the
                // LastUpdate column should be gone.
                DataMigrations.Migrate(session);

                Assert.Equal(new[] { device.Id }, PollDataDeviceIds(session));
                Assert.False(session.FieldExistsInTable("Devices", "LastUpdate"));
            }
        }

        [Fact]
        public void MigrateWithoutLastUpdateDoesNothing()
        {
            using (var session = _factory.OpenSession())
            {
                // No LastUpdate column is added here, so the migration is expected to leave even
                // the orphaned row with Devices_Id 5 alone.
                Sql(session, "CREATE TABLE DevicePollData (Id INTEGER PRIMARY KEY, Devices_Id INT)");
                Sql(session, "INSERT INTO DevicePollData (Devices_Id) VALUES (?)", 5);

                DataMigrations.Migrate(session);

                // The orphan row is still present, so orphan rows are deleted only when LastUpdate
                // is there.
                Assert.Equal(new[] { 5 }, PollDataDeviceIds(session));
            }
        }

        [Fact]
        public void RepairDeletesLogMessagesOfRemovedDevices()
        {
            using (var session = _factory.OpenSession())
            {
                var kept = new AdrDevice();
                var removed = new SabreDevice();
                session.Save(kept);
                session.Save(removed);
                session.Save(new DeviceLogMessage { Device = kept });
                session.Save(new DeviceLogMessage { Device = removed });
                session.Flush();
                // Deleting the device is expected to leave its log message behind, creating the
                // orphan that the repair must remove.
                session.Delete(removed);
                session.Flush();
                // Clearing the session detaches every entity, so the repair works only from what
                // is stored in the database.
                session.Clear();

                DataMigrations.RepairDeviceLogMessages(new NHibernateDataPersistence(session));

                // Clearing again makes the query load the rows from the database instead of the
                // session's cache.
                session.Clear();
                var left = session.CreateQuery("FROM DeviceLogMessage").List<DeviceLogMessage>();
                Assert.Equal(kept.Id, Assert.Single(left).Device.Id);
            }
        }

        [Fact]
        public void ForeignKeyTransformerGivesUpdatesForRowsWithoutTheKey()
        {
            using (var session = _factory.OpenSession())
            {
                // The added Device_id column stands in for the older foreign key that the
                // transformer reads.
                Sql(session, "ALTER TABLE DeviceLogMessages ADD COLUMN Device_id INT");
                // Row 1 has only the old key (7) and Devices_Id NULL; row 2 already has Devices_Id
                // 5.
                Sql(session, "INSERT INTO DeviceLogMessages (Id, Device_id, Devices_Id) VALUES (?, ?, NULL), (?, ?, ?)", 1, 7, 2, 5, 5);

                var updates = session.CreateSQLQuery("SELECT Id, Device_id, Devices_Id FROM DeviceLogMessages ORDER BY Id")
                    .SetResultTransformer(new ResultTransformerForeignKeyMigration("DeviceLogMessages"))
                    .List<string>();

                // The second row already has its key.
                Assert.Equal(new[] { "UPDATE DeviceLogMessages SET Devices_Id = 7 WHERE Id = 1", null }, updates);
                // Running the generated statement should copy 7 into Devices_Id of row 1.
                Sql(session, updates[0]);
                Assert.Equal(7, Convert.ToInt32(session.CreateSQLQuery("SELECT Devices_Id FROM DeviceLogMessages WHERE Id = 1").UniqueResult()));
            }
        }

        [Fact]
        public void ForeignKeyTransformerRefusesRowWithNoUsableKey()
        {
            var transformer = new ResultTransformerForeignKeyMigration("DeviceLogMessages");

            // With neither the old key nor Devices_Id set there is nothing to copy, so the
            // transformer throws a plain Exception instead of returning a statement.
            var error = Assert.Throws<Exception>(() => transformer.TransformTuple(new object[] { 3, null, null }, new[] { "Id", "Device_id", "Devices_Id" }));
            Assert.Contains("suitable foreign key", error.Message);
        }

        [Fact]
        public void DevicesAreSavedAndLoadedBackThroughTheirMaps()
        {
            int adrId, sabreId;
            using (var session = _factory.OpenSession())
            {
                var adr = new AdrDevice();
                // The board is stored through the device's BoardDetails collection, which checks
                // that the collection map saves its items.
                adr.BoardDetails.Add(new SensorBoard { BoardType = ADRSensorBoardType.Axle, Slot = 2 });
                adrId = (int) session.Save(adr);
                sabreId = (int) session.Save(new SabreDevice());
                session.Flush();
            }

            // A second session is used so the devices are loaded from the database and not
            // returned from the first session's cache.
            using (var session = _factory.OpenSession())
            {
                var board = Assert.Single(session.Get<AdrDevice>(adrId).BoardDetails);
                Assert.Equal((ADRSensorBoardType.Axle, 2), (board.BoardType, board.Slot));
                // Loading by the IDevice interface returns the concrete SabreDevice, so the maps
                // resolve the device type from the stored row.
                Assert.IsType<SabreDevice>(session.Get<IDevice>(sabreId));
            }
        }
    }
}
