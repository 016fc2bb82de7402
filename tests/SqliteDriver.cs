/*
 * Sets up NHibernate's reflection-based driver to load the Mono.Data.Sqlite connection and command
 * types by name. It uses '@' as the named-parameter prefix in both SQL and parameters, and reports
 * that a connection cannot keep several readers open.
 */
using NHibernate.Driver;

namespace Tormera.Devices.DataCollection.Tests
{
    /// <summary>
    /// NHibernate driver for Mono's Mono.Data.Sqlite provider.
    /// </summary>
    public class SqliteDriver : ReflectionBasedDriver
    {
        public SqliteDriver()
            : base("Mono.Data.Sqlite", "Mono.Data.Sqlite.SqliteConnection", "Mono.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql => true;

        public override bool UseNamedPrefixInParameter => true;

        public override string NamedPrefix => "@";

        public override bool SupportsMultipleOpenReaders => false;
    }
}
