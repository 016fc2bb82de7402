/*
 * An NHibernate result transformer that turns each query row into an UPDATE statement string. The
 * statement copies an older device key into Devices_Id for the configured table. It returns null
 * when the row already has Devices_Id and throws when no usable key exists. TransformList returns
 * the collection unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using NHibernate.Transform;

namespace Tormera.Devices.DataCollection.Common
{
    public class ResultTransformerForeignKeyMigration : IResultTransformer
    {
        public string TableName { get; private set; }
        private readonly ILog _logger = LogManager.GetLogger(typeof(ResultTransformerForeignKeyMigration));

        public ResultTransformerForeignKeyMigration(string tableName)
        {
            // The table name goes into every generated statement, so a blank name is rejected at
            // construction.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                _logger.ErrorFormat("TransformTuple - {0} ", "Data Transformation failed, Table name is blank or invalid.");
                throw new ArgumentException("Data Transformation failed, Table name is blank or invalid.");
            }
            TableName = tableName;
        }

        public object TransformTuple(object[] tuple, string[] aliases)
        {
            var aliasCount = aliases.Count();
            if (tuple.Count() != aliasCount)
            {
                var message = string.Format("Data Transformation failed, Invalid data counts. The count of tuple data, {0}, is different from the count of aliases data, {1}", tuple.Count(), aliases.Count());
                _logger.ErrorFormat("TransformTuple - {0}", message);
                throw new Exception(message);
            }

            // Rows are matched to columns by alias name. A duplicate alias makes Add throw
            // ArgumentException.
            var hash = new Dictionary<string, object>(aliasCount);
            for (var i = 0; i < aliasCount; i++)
            {
                hash.Add(aliases[i], tuple[i]);
            }

            if (!hash.ContainsKey("Devices_Id"))
            {
                _logger.ErrorFormat("TransformTuple - {0} {1}", "Data Transformation failed, Unable to find Foreign Key Column Named Devices_Id in the array of aliases.",
                    String.Join(", ", aliases));
                throw new Exception("Data Transformation failed, Unable to find Foreign Key Column Named Devices_Id in the array of aliases.");
            }

            // A non-null Devices_Id means the row needs no update, so null is returned instead of
            // SQL.
            if (hash["Devices_Id"] != null)
            {
                return null;
            }

            // Device takes priority over Device_id. E.g. table "Alarms" with Device=7 and Id=12
            // gives "UPDATE Alarms SET Devices_Id = 7 WHERE Id = 12". Values are formatted with
            // their default ToString, and a row with no "Id" alias throws KeyNotFoundException.
            if (hash.ContainsKey("Device") && hash["Device"] != null)
                return String.Format("UPDATE {0} SET Devices_Id = {1} WHERE Id = {2}", TableName, hash["Device"], hash["Id"]);

            if (hash.ContainsKey("Device_id") && hash["Device_id"] != null)
                return String.Format("UPDATE {0} SET Devices_Id = {1} WHERE Id = {2}", TableName, hash["Device_id"], hash["Id"]);

            // Reached when both Device and Device_id are absent or null.
            var error = String.Format("Data Transformation failed, Unable to find a suitable foreign key from aliases whose value is not null. Aliases: {0}", String.Join(", ", aliases));
            _logger.ErrorFormat("TransformTuple - {0}", error);
            throw new Exception(error);
        }

        public IList TransformList(IList collection)
        {
            return collection;
        }
    }
}
