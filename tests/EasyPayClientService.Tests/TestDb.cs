/*
 * Gives tests direct SQL access to the payroll database through the same DSN and credentials as
 * the program. Rows runs any statement with positional parameters and returns every result row as
 * an object array. Execute, Details, BatchStatus and DeleteBatches are built on Rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using EasyPayConnectLib.Data;

namespace EasyPayClientService.Tests
{
    /// <summary>
    /// The payroll database through the same DSN as the program, with the values of db/settings.env.
    /// </summary>
    public static class TestDb
    {
        /// <summary>
        /// Lines split on the first '=', so a value may itself contain '='. Lines without '=' or
        /// starting with '#' are skipped, and a repeated key makes ToDictionary throw.
        /// </summary>
        public static readonly Dictionary<string, string> Settings = File
            .ReadAllLines(Path.Combine(CommandLineTests.RepoRoot, "db", "settings.env"))
            .Where(line => line.Contains("=") && !line.StartsWith("#"))
            .Select(line => line.Split(new[] { '=' }, 2))
            .ToDictionary(pair => pair[0], pair => pair[1]);

        /// <summary>
        /// Each read builds a new context, so callers can dispose what they get without affecting
        /// later reads.
        /// </summary>
        public static EasypayDbContext Context => new EasypayDbContext
        {
            DSN = Settings["EPE_DSN"],
            UserID = Settings["EPE_DB_USER"],
            Password = Settings["EPE_DB_PASS"]
        };

        public static List<object[]> Rows(string sql, params object[] args)
        {
            using (var connection = new OdbcConnection(Context.ConnectionString))
            using (var cmd = new OdbcCommand(sql, connection))
            {
                connection.Open();
                foreach (var arg in args)
                {
                    // ODBC binds by position to the ? markers, so arguments must come in marker
                    // order. The names p0, p1 and so on only keep the parameters distinct. A null
                    // argument becomes DBNull.Value.
                    cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, arg ?? DBNull.Value);
                }
                var rows = new List<object[]>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                // A statement that returns no rows gives an empty list. Callers that index [0]
                // then throw.
                return rows;
            }
        }

        public static void Execute(string sql, params object[] args)
        {
            // Going through Rows lets inserts with a "returning" clause and plain statements share
            // one path; any result rows are discarded.
            Rows(sql, args);
        }

        /// <summary>
        /// The status and message of each detail row of the batches of that ref id, by table name and id.
        /// </summary>
        public static List<object[]> Details(string refId)
        {
            // Columns are table name, sysid, status, message and detail id, ordered by detail id.
            // Tests rely on that order when they use [0] and Take.
            return Rows("select essbdtablename, essbdepesysid, essbdstatus, essbdmessage, essbatchdetailssysid " +
                "from essbatchdetails join essbatch on essbdbatchsysid = essbatchsysid where essbatchrefid = ? " +
                "order by essbatchdetailssysid", refId);
        }

        public static int BatchStatus(string refId)
        {
            // Single throws unless exactly one batch has that ref id.
            return Convert.ToInt32(Rows("select essbatchstatus from essbatch where essbatchrefid = ?", refId).Single()[0]);
        }

        public static void DeleteBatches(string refId)
        {
            // Details are deleted first because their batch ids are found through essbatch rows
            // that the next statement removes.
            Execute("delete from essbatchdetails where essbdbatchsysid in " +
                "(select essbatchsysid from essbatch where essbatchrefid = ?)", refId);
            Execute("delete from essbatch where essbatchrefid = ?", refId);
        }
    }
}
